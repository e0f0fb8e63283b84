// Stand-in for UnityEngine (Unity engine core): Instantiate's deep clone and the serializer's "never null" rule.
//
// Which fields are "serialized" (copied by Instantiate):
// - game types (any assembly but Stubs): public or [SerializeField], not static/readonly/[NonSerialized], of a type
//   Unity serializes (primitives, enums, string, Object refs, engine structs, [Serializable] classes/structs,
//   T[] and List<T> of those). Dictionaries, delegates, interfaces etc. are not copied.
// - stand-in types (the Stubs assembly, e.g. Renderer, AudioSource): every instance field that is not
//   static/readonly/[NonSerialized]; stand-ins mark per-instance state [NonSerialized] and may override
//   Object.OnCloned.
// Object references into the cloned hierarchy are remapped; others are shared. Lists, arrays and
// [Serializable] classes/structs are deep-copied (System types are never deep-copied).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly Stubs = typeof(Object).Assembly;
        const BindingFlags Decl = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> Plans = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> Flat = new Dictionary<Type, bool>();
        const FieldAttributes NotSerialized = (FieldAttributes)0x0080; // [NonSerialized]

        /// <summary>A new instance through the parameterless constructor (field initialisers run), else uninitialised.</summary>
        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool IsSystem(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type Elem(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        /// <summary>Would Unity serialize a field of this type on a game class?</summary>
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t))
            {
                var e = Elem(t);
                return !(e.IsArray || IsList(e)) && Serializable(e);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || IsSystem(t)) return false;
            if (t.Assembly == Stubs && (IsFlat(t) || Fillable(t))) return true; // engine structs, UnityEvent, AnimationCurve...
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Class types Unity's deserializer always instantiates (never leaves null).</summary>
        static bool Fillable(Type t) =>
            t == typeof(string) || (t.IsArray && t.GetArrayRank() == 1) || IsList(t) ||
            (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !IsSystem(t) &&
             (t.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEventBase).IsAssignableFrom(t) ||
              t.FullName == "UnityEngine.AnimationCurve" || t.FullName == "UnityEngine.Gradient"));

        static bool Deep(Type t) => !IsSystem(t) && !typeof(Delegate).IsAssignableFrom(t) &&
            (t.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEventBase).IsAssignableFrom(t));

        static bool IsEngineBase(Type c) => c == null || c == typeof(object) || c == typeof(ValueType) || c == typeof(Object) ||
            c == typeof(Component) || c == typeof(Behaviour) || c == typeof(MonoBehaviour) || c == typeof(ScriptableObject);

        /// <summary>The serialized fields of a type (see the file comment).</summary>
        internal static FieldInfo[] Plan(Type t)
        {
            lock (Plans)
            {
                if (Plans.TryGetValue(t, out var p)) return p;
                var l = new List<FieldInfo>();
                for (var c = t; !IsEngineBase(c); c = c.BaseType)
                    foreach (var f in c.GetFields(Decl))
                    {
                        if ((f.Attributes & NotSerialized) != 0 || f.IsInitOnly || f.IsLiteral) continue;
                        if (c.Assembly != Stubs && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))) continue;
                        l.Add(f);
                    }
                return Plans[t] = l.ToArray();
            }
        }

        /// <summary>A value type with no reference inside (copying the box is a full copy).</summary>
        static bool IsFlat(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (!t.IsValueType) return false;
            lock (Flat)
            {
                if (Flat.TryGetValue(t, out var r)) return r;
                Flat[t] = true; // guards recursion
                r = true;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!IsFlat(f.FieldType)) { r = false; break; }
                return Flat[t] = r;
            }
        }

        sealed class Ctx { internal readonly Dictionary<Object, Object> Map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance); }

        static object Copy(object v, Ctx cx, int depth)
        {
            if (v == null || v is string) return v;
            if (v is Object o) return cx.Map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (IsFlat(t) || v is Delegate) return v;
            if (v is Array a)
            {
                var e = t.GetElementType();
                var r = Array.CreateInstance(e, a.Length);
                if (IsFlat(e)) Array.Copy(a, r, a.Length);
                else for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), cx, depth), i);
                return r;
            }
            if (IsList(t))
            {
                var src = (IList)v;
                var r = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var x in src) r.Add(Copy(x, cx, depth));
                return r;
            }
            if (t.IsValueType)
            {
                if (IsSystem(t)) return v;
                var r = RuntimeHelpers.GetObjectValue(v); // a fresh box
                CopyFields(v, r, cx, depth + 1, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
                return r;
            }
            if (!Deep(t) || depth > 10) return v;
            var n = New(t);
            CopyFields(v, n, cx, depth + 1, Plan(t));
            return n;
        }

        static void CopyFields(object src, object dst, Ctx cx, int depth, FieldInfo[] fields)
        {
            foreach (var f in fields)
            {
                if (f.IsStatic || f.IsLiteral) continue;
                var v = Copy(f.GetValue(src), cx, depth);
                if (v == null && depth < 8 && Fillable(f.FieldType)) v = Empty(f.FieldType, depth);
                f.SetValue(dst, v);
            }
        }

        static object Empty(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            var o = New(t);
            FillNulls(o, depth + 1);
            return o;
        }

        /// <summary>Gives null serialized string/list/array/[Serializable]/UnityEvent fields an empty instance.</summary>
        internal static void FillNulls(object o, int depth)
        {
            if (o == null || depth > 7) return;
            foreach (var f in Plan(o.GetType()))
            {
                var v = f.GetValue(o);
                var t = f.FieldType;
                if (v == null) { if (Fillable(t)) f.SetValue(o, Empty(t, depth)); }
                else if (!(v is Object) && !(v is string) && !(v is IList) && Deep(v.GetType()))
                {
                    FillNulls(v, depth + 1);
                    if (t.IsValueType) f.SetValue(o, v);
                }
            }
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool keepLocal, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (Object.Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?._go;
            if (go == null) return CloneAsset(original);

            var cx = new Ctx();
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneTree(go, cx, pairs);
            foreach (var (s, d) in pairs)
            {
                CopyFields(s, d, cx, 0, Plan(s.GetType()));
                if (s is Behaviour sb) ((Behaviour)d)._enabled = sb._enabled;
            }
            foreach (var (s, d) in pairs) d.OnCloned(s);
            root._name = go._name + "(Clone)";

            // place the root
            var rt = root._t; var st = go._t;
            if (parent != null) { rt._parent = parent; parent._children.Add(rt); }
            if (hasPose) { rt.rotation = rot; rt.position = pos; }
            else if (parent == null || !keepLocal) { rt.rotation = st.rotation; rt.position = st.position; }
            var scene = parent != null ? parent._go._scene : SceneRt.ForNew();
            Rt.SetSceneAndAsset(root, scene, parent != null && parent._go._asset);
            Rt.Reconcile(root); // Awake/OnEnable at once when active
            return original is GameObject ? root : cx.Map[original];
        }

        static GameObject CloneTree(GameObject src, Ctx cx, List<(Component, Component)> pairs)
        {
            var t = (Transform)New(src._t.GetType());
            var g = new GameObject(src._name, t) { _activeSelf = src._activeSelf, _running = false, _tag = src._tag, layer = src.layer };
            cx.Map[src] = g; cx.Map[src._t] = t;
            pairs.Add((src._t, t));
            for (int i = 1; i < src._comps.Count; i++)
            {
                var sc = src._comps[i];
                var c = (Component)New(sc.GetType());
                c.Attach(g);
                cx.Map[sc] = c;
                pairs.Add((sc, c));
            }
            foreach (var ch in src._t._children)
            {
                var cg = CloneTree(ch._go, cx, pairs);
                cg._t._parent = t; t._children.Add(cg._t);
            }
            return g;
        }

        /// <summary>Instantiate of a ScriptableObject (fresh instance, serialized fields copied) or of
        /// another asset (member-wise copy).</summary>
        static Object CloneAsset(Object src)
        {
            Object r;
            if (src is ScriptableObject)
            {
                r = (Object)New(src.GetType());
                CopyFields(src, r, new Ctx(), 0, Plan(src.GetType()));
            }
            else
            {
                // Assets other than ScriptableObjects get a shallow member-wise copy here, so any
                // reference-typed field stays shared with the source unless OnCloned replaces it.
                // Unity's Instantiate of such an asset produces an independent copy of its data.
                r = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(src, null);
                r._id = ++Rt.NextId; r._destroyed = r._destroyQueued = false;
            }
            r._name = src._name + "(Clone)";
            r.OnCloned(src);
            if (r is ScriptableObject so) Rt.AwakeAsset(so);
            return r;
        }
    }
}
