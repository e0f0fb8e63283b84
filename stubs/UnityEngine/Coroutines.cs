// Stand-in for UnityEngine (Unity engine core): coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>Polled by the coroutine runner once per frame (after Update) while a coroutine waits on
        /// this instruction; the coroutine resumes when it turns false. Stand-ins that return their own
        /// instruction (DOTween's WaitForCompletion, AsyncOperation) override it. False here: a plain
        /// instruction does not wait.</summary>
        internal virtual bool KeepWaiting => false;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>(2);
        internal bool done;
        internal Co.Wait wait;
        internal double until;
        internal int frame;
        internal object on;             // what it waits on
        internal List<Coroutine> waiters; // coroutines that yielded this one
        internal Coroutine() { }
        internal override bool KeepWaiting => !done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>Waits in unscaled time; the runner reads waitTime each time the instance is yielded.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_End = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0) m_End = Time._unscaled + waitTime;
                if (Time._unscaled + 1e-9 < m_End) return true;
                m_End = -1; return false;
            }
        }
    }

    /// <summary>The coroutine runner: every running coroutine in start order, plus pending Invoke calls.</summary>
    internal static class Co
    {
        internal enum Wait { Frame, Seconds, Realtime, Fixed, EndOfFrame, Custom, Instruction, Routine }
        static readonly List<Coroutine> All = new List<Coroutine>();
        static List<Coroutine> fixedWaiters = new List<Coroutine>(), eofWaiters = new List<Coroutine>();
        static bool anyDone;
        struct Inv { public MonoBehaviour b; public string name; public MethodInfo m; public double due; }
        static readonly List<Inv> Invokes = new List<Inv>();

        internal static void Reset() { All.Clear(); fixedWaiters.Clear(); eofWaiters.Clear(); Invokes.Clear(); anyDone = false; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator e)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Add(e);
            All.Add(c);
            (owner._routines ??= new List<Coroutine>()).Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c.done) return;
            c.done = true; anyDone = true;
            c.owner?._routines?.Remove(c);
        }

        internal static void StopAll(MonoBehaviour b)
        {
            var l = b._routines;
            if (l == null || l.Count == 0) return;
            foreach (var c in l) c.done = true;
            l.Clear(); anyDone = true;
        }

        static void Finish(Coroutine c)
        {
            Stop(c);
            var w = c.waiters;
            if (w == null) return;
            c.waiters = null;
            foreach (var p in w) if (!p.done && p.wait == Wait.Routine && p.on == c) Step(p);
        }

        /// <summary>Runs the coroutine until its next real wait.</summary>
        static void Step(Coroutine c)
        {
            for (int guard = 0; !c.done; guard++)
            {
                var top = c.stack[c.stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { StandIn.Engine.Report(e); Stop(c); return; }
                if (!more)
                {
                    c.stack.RemoveAt(c.stack.Count - 1);
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue; // the parent goes on at once
                }
                c.frame = Time._frames;
                c.on = null;
                // After 100000 steps without a real wait, this stub logs an error and forces a
                // one-frame wait. Unity has no such cap.
                if (guard > 100000) { Debug.LogError("Coroutine yields without waiting; deferring a frame"); c.wait = Wait.Frame; return; }
                switch (top.Current)
                {
                    case null: c.wait = Wait.Frame; return;
                    case WaitForSeconds w: c.wait = Wait.Seconds; c.until = Time._time + w.m_Seconds; return;
                    case WaitForSecondsRealtime r: c.wait = Wait.Realtime; c.until = Time._unscaled + r.waitTime; return;
                    case WaitForFixedUpdate _: c.wait = Wait.Fixed; fixedWaiters.Add(c); return;
                    case WaitForEndOfFrame _: c.wait = Wait.EndOfFrame; eofWaiters.Add(c); return;
                    case Coroutine r:
                        if (r.done) continue;
                        c.wait = Wait.Routine; c.on = r; (r.waiters ??= new List<Coroutine>()).Add(c); return;
                    case CustomYieldInstruction y:
                        if (!Keep(y)) continue;
                        c.wait = Wait.Custom; c.on = y; return;
                    case YieldInstruction y:
                        if (!y.KeepWaiting) continue;
                        c.wait = Wait.Instruction; c.on = y; return;
                    case IEnumerator sub: c.stack.Add(sub); continue;
                    default: c.wait = Wait.Frame; return;
                }
            }
        }

        static bool Keep(CustomYieldInstruction y)
        {
            try { return y.keepWaiting; }
            catch (Exception e) { StandIn.Engine.Report(e); return false; }
        }

        /// <summary>After Update: due Invoke calls, then coroutines waiting on frames, time or conditions.</summary>
        internal static void MainPhase()
        {
            if (Invokes.Count > 0)
            {
                var due = Invokes.FindAll(v => v.due <= Time._time + 1e-9);
                Invokes.RemoveAll(v => v.due <= Time._time + 1e-9);
                foreach (var v in due)
                {
                    if (v.b._destroyed) continue;
                    try { v.m.Invoke(v.b, null); }
                    catch (Exception e) { StandIn.Engine.Report(e); }
                }
            }
            int n = All.Count, f = Time._frames;
            for (int i = 0; i < n; i++)
            {
                var c = All[i];
                if (c.done || c.frame >= f) continue;
                bool go = c.wait switch
                {
                    Wait.Frame => true,
                    Wait.Seconds => Time._time + 1e-6 >= c.until,
                    Wait.Realtime => Time._unscaled + 1e-6 >= c.until,
                    Wait.Custom => !Keep((CustomYieldInstruction)c.on),
                    Wait.Instruction => !((YieldInstruction)c.on).KeepWaiting,
                    _ => false
                };
                if (go) Step(c);
            }
        }

        internal static void FixedPhase() => Resume(ref fixedWaiters, Wait.Fixed);
        internal static void EndOfFramePhase() => Resume(ref eofWaiters, Wait.EndOfFrame);
        static void Resume(ref List<Coroutine> l, Wait kind)
        {
            if (l.Count == 0) return;
            var batch = l; l = new List<Coroutine>();
            foreach (var c in batch) if (!c.done && c.wait == kind) Step(c);
        }

        internal static void Compact()
        {
            if (!anyDone) return;
            anyDone = false;
            All.RemoveAll(c => c.done);
        }

        internal static void Invoke(MonoBehaviour b, string name, float t)
        {
            var m = Msgs.Find(b.GetType(), name, Type.EmptyTypes);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called."); return; }
            Invokes.Add(new Inv { b = b, name = name, m = m, due = Time._time + Math.Max(0f, t) });
        }
        internal static void CancelInvoke(MonoBehaviour b, string name) => Invokes.RemoveAll(v => v.b == (object)b && (name == null || v.name == name));
        internal static bool IsInvoking(MonoBehaviour b, string name) => Invokes.Exists(v => v.b == (object)b && v.name == name);
    }
}
