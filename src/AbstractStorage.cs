using System;
using System.Collections;
using System.Collections.Generic;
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
/// nested IAbstractStorageDataClass objects, List&lt;T&gt; and arrays of supported values, enums (by
/// name), bool, int, long, float, double and string. Load tolerates members added or removed since the
/// save: unknown names are skipped, members not in the file keep the value their constructor gave them.
/// </summary>
public class AbstractStorage
{
    const int Magic = 0x31534241; // "ABS1"
    enum Tag : byte { Null, Bool, Int, Long, Float, Double, String, Enum, Object, List }

    /// <summary>Returned by ReadValue when a value was consumed for no target.</summary>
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
    /// constructor). Null when the data is not an AbstractStorage file.
    /// </summary>
    public static object Load(byte[] data)
    {
        if (data == null) return null;
        using (var reader = new BinaryReader(new MemoryStream(data, false)))
        {
            if (reader.ReadInt32() != Magic) return null;
            return ReadValue(reader, typeof(IAbstractStorageDataClass));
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
                // By name, so reordering an enum keeps saved values.
                w.Write((byte)Tag.Enum);
                w.Write(e.ToString());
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
    /// Reads one tagged value as <paramref name="target"/>. A null target (a member no longer in the
    /// class) only consumes the value and returns Skip.
    /// </summary>
    static object ReadValue(BinaryReader r, Type target)
    {
        var tag = (Tag)r.ReadByte();
        object value;
        switch (tag)
        {
            case Tag.Null: value = null; break;
            case Tag.Bool: value = r.ReadBoolean(); break;
            case Tag.Int: value = r.ReadInt32(); break;
            case Tag.Long: value = r.ReadInt64(); break;
            case Tag.Float: value = r.ReadSingle(); break;
            case Tag.Double: value = r.ReadDouble(); break;
            case Tag.String: value = r.ReadString(); break;
            case Tag.Enum:
                string name = r.ReadString();
                value = target == null ? null : Enum.Parse(target, name);
                break;
            case Tag.Object: return ReadObject(r, target);
            case Tag.List: return ReadList(r, target);
            default: throw new InvalidDataException("Unknown tag " + tag);
        }
        return target == null ? Skip : value;
    }

    static object ReadObject(BinaryReader r, Type target)
    {
        Type type = typeof(AbstractStorage).Assembly.GetType(r.ReadString());
        object obj = target == null ? null : Activator.CreateInstance(type, true);

        var members = new Dictionary<string, MemberInfo>();
        if (obj != null)
        {
            foreach (MemberInfo m in StoredMembers(type)) members.TryAdd(m.Name, m);
        }
        int count = r.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            members.TryGetValue(r.ReadString(), out MemberInfo m);
            var field = m as FieldInfo;
            var setter = (m as PropertyInfo)?.GetSetMethod(true); // read-only properties: skipped
            object value = ReadValue(r, field?.FieldType ?? (setter != null ? ((PropertyInfo)m).PropertyType : null));
            if (value == Skip) continue;
            if (field != null) field.SetValue(obj, value);
            else setter.Invoke(obj, new[] { value });
        }
        return obj ?? Skip;
    }

    static object ReadList(BinaryReader r, Type target)
    {
        Type element = target == null ? null : target.IsArray ? target.GetElementType() : target.GetGenericArguments()[0];
        int count = r.ReadInt32();
        var items = new List<object>(count);
        for (int i = 0; i < count; i++)
        {
            items.Add(ReadValue(r, element));
        }
        if (element == null) return Skip;
        IList result = target.IsArray ? Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(target);
        for (int i = 0; i < count; i++)
        {
            if (target.IsArray) result[i] = items[i]; else result.Add(items[i]);
        }
        return result;
    }

    // ---------- helpers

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
