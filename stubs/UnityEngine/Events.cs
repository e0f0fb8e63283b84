// Stand-in for UnityEngine.Events (Unity engine core): UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// UnityAction delegates and UnityEvent types keep runtime listeners in a list; Invoke calls a
    /// snapshot of that list, so a listener added or removed during a call takes effect from the
    /// next Invoke.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Runtime listeners only; they are not copied by Instantiate (as in Unity).</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> _calls = new List<Delegate>();
        internal void Add(Delegate d) { if (d != null) (_calls ??= new List<Delegate>()).Add(d); }
        internal void Remove(Delegate d) { if (_calls == null) return; int i = _calls.LastIndexOf(d); if (i >= 0) _calls.RemoveAt(i); }
        public void RemoveAllListeners() => _calls?.Clear();
        internal void Each<D>(Action<D> call) where D : Delegate
        {
            if (_calls == null) return;
            foreach (var d in _calls.ToArray()) call((D)d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Each<UnityAction>(d => d());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Each<UnityAction<T0>>(d => d(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Each<UnityAction<T0, T1>>(d => d(arg0, arg1));
    }
}
