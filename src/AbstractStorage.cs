using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

/// <summary>
/// Marks a class whose [AbstractStorageField] members AbstractStorage saves and loads. It needs a
/// parameterless constructor (public or not), so loading runs its field initialisers.
/// </summary>
public interface IAbstractStorageDataClass { }

/// <summary>
/// Marks a field or property for AbstractStorage. Read-only properties are written but skipped on load.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class AbstractStorageFieldAttribute : Attribute { }

/// <summary>
/// In-house binary serializer for data classes. The file is a magic number followed by the root as an
/// object value: its type name, then each marked member as (name, type tag, value). Supported values:
/// nested IAbstractStorageDataClass objects, List&lt;T&gt; and arrays of supported values, enums (name and
/// value), bool, int, long, float, double and string. Load tolerates members added or removed since the
/// save: unknown names are skipped, members not in the file keep the value their constructor gave them.
/// </summary>
public class AbstractStorage
{
    const int Magic = 0x31534241; // "ABS1"
    enum Tag : byte { Null, Bool, Int, Long, Float, Double, String, Enum, Object, List }

    /// <summary>Returned by ReadValue when a value was consumed but can't go into the target type.</summary>
    static readonly object Skip = new object();

    readonly IAbstractStorageDataClass _root;

    public AbstractStorage(IAbstractStorageDataClass root)
    {
        _root = root ?? throw new ArgumentNullException(nameof(root));
    }

    public void Save(string path)
    {
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(Magic);
            WriteValue(writer, _root, "root");
        }
        string folder = Path.GetDirectoryName(Path.GetFullPath(path));
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(path, stream.ToArray());
    }

    /// <summary>
    /// Rebuilds the saved root (an instance of the saved type, made through its parameterless
    /// constructor). Null when the data is not an AbstractStorage file or its root can't be read.
    /// </summary>
    public static object Load(byte[] data)
    {
        if (data == null) return null;
        try
        {
            using (var reader = new BinaryReader(new MemoryStream(data, false)))
            {
                if (reader.ReadInt32() != Magic) return null;
                object root = ReadValue(reader, typeof(IAbstractStorageDataClass));
                return root == Skip ? null : root;
            }
        }
        catch (Exception e) when (e is IOException || e is FormatException || e is InvalidDataException || e is ArgumentException)
        {
            return null; // truncated or corrupt data
        }
    }

    // ---------- writing

    static void WriteValue(BinaryWriter w, object value, string member)
    {
        switch (value)
        {
            case null: w.Write((byte)Tag.Null); break;
            case bool b: w.Write((byte)Tag.Bool); w.Write(b); break;
            case int i: w.Write((byte)Tag.Int); w.Write(i); break;
            case long l: w.Write((byte)Tag.Long); w.Write(l); break;
            case float f: w.Write((byte)Tag.Float); w.Write(f); break;
            case double d: w.Write((byte)Tag.Double); w.Write(d); break;
            case string s: w.Write((byte)Tag.String); w.Write(s); break;
            case Enum e:
                // Name for readability across reorders, underlying value as the fallback.
                w.Write((byte)Tag.Enum);
                w.Write(e.ToString());
                w.Write(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                break;
            case IAbstractStorageDataClass obj:
                w.Write((byte)Tag.Object);
                w.Write(obj.GetType().FullName); // nested types as "Outer+Inner"
                var members = StoredMembers(obj.GetType());
                w.Write(members.Count);
                foreach (MemberInfo m in members)
                {
                    w.Write(m.Name);
                    WriteValue(w, m is FieldInfo f ? f.GetValue(obj) : ((PropertyInfo)m).GetValue(obj), m.Name);
                }
                break;
            case IList list when value is Array || IsList(value.GetType()):
                w.Write((byte)Tag.List);
                w.Write(list.Count);
                foreach (object item in list) WriteValue(w, item, member);
                break;
            default:
                throw new NotSupportedException("AbstractStorage can't store " + value.GetType() + " (member " + member + ")");
        }
    }

    // ---------- reading

    /// <summary>
    /// Reads one tagged value and converts it to <paramref name="target"/>. A null target only
    /// consumes the value. Returns Skip when the value does not fit the target.
    /// </summary>
    static object ReadValue(BinaryReader r, Type target)
    {
        var tag = (Tag)r.ReadByte();
        switch (tag)
        {
            case Tag.Null: return target == null || target.IsValueType ? Skip : null;
            case Tag.Bool: return Coerce(r.ReadBoolean(), target);
            case Tag.Int: return Coerce(r.ReadInt32(), target);
            case Tag.Long: return Coerce(r.ReadInt64(), target);
            case Tag.Float: return Coerce(r.ReadSingle(), target);
            case Tag.Double: return Coerce(r.ReadDouble(), target);
            case Tag.String: return Coerce(r.ReadString(), target);
            case Tag.Enum:
            {
                string name = r.ReadString();
                long number = r.ReadInt64();
                if (target == null || !target.IsEnum) return Coerce(number, target);
                if (Enum.TryParse(target, name, false, out object byName)) return byName;
                object byValue = Enum.ToObject(target, number);
                return Enum.IsDefined(target, byValue) ? byValue : Skip; // renamed and renumbered: keep default
            }
            case Tag.Object: return ReadObject(r, target);
            case Tag.List: return ReadList(r, target);
            default: throw new InvalidDataException("Unknown tag " + tag);
        }
    }

    static object ReadObject(BinaryReader r, Type target)
    {
        // The saved type if it still exists and fits, else the member's declared type (type renamed).
        Type type = typeof(AbstractStorage).Assembly.GetType(r.ReadString());
        if (target != null && (type == null || !target.IsAssignableFrom(type))) type = target;
        object obj = null;
        if (target != null && typeof(IAbstractStorageDataClass).IsAssignableFrom(type) && !type.IsAbstract)
        {
            try { obj = Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { obj = null; } // no parameterless constructor
        }

        var members = new Dictionary<string, MemberInfo>();
        if (obj != null)
        {
            foreach (MemberInfo m in StoredMembers(type)) members.TryAdd(m.Name, m);
        }
        int count = ReadCount(r);
        for (int i = 0; i < count; i++)
        {
            members.TryGetValue(r.ReadString(), out MemberInfo m);
            var field = m as FieldInfo;
            var setter = (m as PropertyInfo)?.GetSetMethod(true); // read-only properties: skipped
            object value = ReadValue(r, field?.FieldType ?? (setter != null ? ((PropertyInfo)m).PropertyType : null));
            if (value == Skip) continue;
            if (field != null) field.SetValue(obj, value);
            else setter?.Invoke(obj, new[] { value });
        }
        return obj ?? Skip;
    }

    static object ReadList(BinaryReader r, Type target)
    {
        Type element = target == null ? null
            : target.IsArray ? target.GetElementType()
            : IsList(target) ? target.GetGenericArguments()[0]
            : null;
        int count = ReadCount(r);
        var items = new List<object>(count);
        for (int i = 0; i < count; i++)
        {
            object item = ReadValue(r, element);
            if (item != Skip) items.Add(item); // unreadable elements are dropped
        }
        if (element == null) return Skip;
        IList result = target.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(target);
        for (int i = 0; i < items.Count; i++)
        {
            if (target.IsArray) result[i] = items[i]; else result.Add(items[i]);
        }
        return result;
    }

    // ---------- helpers

    /// <summary>Converts a stored primitive to the target type (e.g. an int field that became a float).</summary>
    static object Coerce(object value, Type target)
    {
        if (target == null) return Skip;
        if (target.IsInstanceOfType(value)) return value;
        if (target.IsEnum || !(target.IsPrimitive || target == typeof(string))) return Skip;
        try { return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture); }
        catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException) { return Skip; }
    }

    static int ReadCount(BinaryReader r)
    {
        int count = r.ReadInt32();
        // Every entry takes at least one byte, so a larger count means corrupt data.
        if (count < 0 || count > r.BaseStream.Length - r.BaseStream.Position) throw new InvalidDataException("Bad count " + count);
        return count;
    }

    static bool IsList(Type t)
    {
        return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
    }

    /// <summary>
    /// Fields and readable properties marked [AbstractStorageField], including inherited ones, in
    /// declaration order, most derived class first.
    /// </summary>
    static List<MemberInfo> StoredMembers(Type type)
    {
        var result = new List<MemberInfo>();
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (MemberInfo m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!m.IsDefined(typeof(AbstractStorageFieldAttribute), false)) continue;
                if (m is FieldInfo || (m is PropertyInfo p && p.GetGetMethod(true) != null && p.GetIndexParameters().Length == 0)) result.Add(m);
            }
        }
        return result;
    }
}
