// Stand-in for UnityEngine (Unity engine core): Object with Unity's null, Destroy, Instantiate; ScriptableObject.
using System;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal int _id;
        [NonSerialized] internal bool _destroyed;     // gone: compares equal to null
        [NonSerialized] internal bool _destroyQueued; // Destroy() called; goes at the end of the frame
        [NonSerialized] internal string _name = "";

        public Object()
        {
            _id = ++Rt.NextId;
            if (this is GameObject || this is Component || this is ScriptableObject) Rt.Tracked.Add(this);
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string v) => _name = v ?? "";

        public int GetInstanceID() => _id;
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Called on a fresh copy after Instantiate copied its fields from <paramref name="original"/>;
        /// stand-ins override it to fix per-instance state.</summary>
        internal virtual void OnCloned(Object original) { }

        internal static bool Dead(Object o) => (object)o == null || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = Dead(a), bn = Dead(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other)
        {
            if (other == null) return _destroyed;
            return other is Object o && this == o;
        }

        // Destroy: at the end of the frame, or after t scaled seconds.
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!Dead(obj)) Rt.QueueDestroy(obj, t); }

        // Instantiate: deep clone (see Cloner).
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, true, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloner.Instantiate(original, parent, !instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Instantiate(original, null, false, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Cloner.Instantiate(original, parent, false, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        // FindObjectsOfType: the live objects of type T that are active, prefab assets left out.
        public static T[] FindObjectsOfType<T>() where T : Object => System.Linq.Enumerable.ToArray(StandIn.Engine.Live<T>());
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Cloner.New(type);
            Cloner.FillNulls(so, 0);
            Rt.AwakeAsset(so);
            return so;
        }
    }
}
