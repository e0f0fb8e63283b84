// Stand-in for DOTween (DG.Tweening): the DOTween static API, tween settings and the frame-driven runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0;
            return TweenRunner.Add(new Tweener(null, duration, () => start = getter(), e => setter(start + (endValue - start) * e)));
        }

        public static Sequence Sequence() => TweenRunner.Add(new Sequence());

        /// <summary>Kills the running tweens whose target or id equals targetOrId; completes them first if asked.</summary>
        public static int Kill(object targetOrId, bool complete = false) => TweenRunner.Kill(targetOrId, complete, false);
        public static int KillAll(bool complete = false) => TweenRunner.Kill(null, complete, true);
        public static bool IsTweening(object targetOrId) => TweenRunner.Find(targetOrId);
        /// <summary>
        /// Empty in this stub, so capacities are never set; DOTween uses these values to size its
        /// tween pools.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        /// <summary>isIndependentUpdate: run on unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = Math.Max(0, delay); return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t.started) return t;
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { if (t != null) s.Add(t, null); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { if (callback != null) s.Add(null, callback); return s; }
    }

    public static class TweenExtensions
    {
        /// <summary>Keeps a coroutine waiting until the tween completes or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);
    }

    internal sealed class TweenWait : YieldInstruction
    {
        readonly Tween tween;
        internal TweenWait(Tween t) { tween = t; }
        internal override bool KeepWaiting => tween != null && tween.alive && !tween.completed;
    }

    /// <summary>Runs the top-level tweens once a frame after LateUpdate (StandIn.Engine.AfterLateUpdate).</summary>
    internal static class TweenRunner
    {
        static readonly List<Tween> running = new();

        [StandIn.ModuleInit]
        static void Init()
        {
            foreach (var t in running) t.Die();
            running.Clear();
            StandIn.Engine.AfterLateUpdate += Update;
        }

        internal static T Add<T>(T t) where T : Tween { running.Add(t); return t; }
        internal static void Detach(Tween t) => running.Remove(t);

        /// <summary>
        /// Every tween advances after LateUpdate here, whatever its update type. DOTween runs
        /// tweens with the default UpdateType.Normal during Update.
        /// </summary>
        static void Update()
        {
            if (running.Count == 0) return;
            foreach (var t in running.ToArray())
            {
                if (!t.alive) continue;
                if (t.TargetGone) { Remove(t); continue; }
                bool done;
                try { done = t.Advance(t.unscaled ? Time._udt : Time._dt); }
                catch (Exception e) { Remove(t); SafeModeStop(e); continue; }
                if (done && t.alive) Finish(t);
            }
        }

        /// <summary>Safe mode: a getter/setter that throws (a missing target) stops its tween with a warning line.</summary>
        static void SafeModeStop(Exception e) => StandIn.Engine.Log("[DOTween] safe mode stopped a tween: " + e.GetType().Name + ": " + e.Message);

        static void Remove(Tween t) { t.Die(); running.Remove(t); }

        /// <summary>Marks a tween complete, removes it and fires OnComplete.</summary>
        static void Finish(Tween t)
        {
            t.completed = true;
            Remove(t);
            if (t.onComplete != null) Call(t.onComplete);
        }

        internal static void Call(TweenCallback cb)
        {
            try { cb(); }
            catch (Exception e) { StandIn.Engine.Report(e); } // logged and counted like any game exception
        }

        static bool Matches(Tween t, object o) => t.alive && (ReferenceEquals(t.target, o) || Equals(t.id, o));

        internal static int Kill(object targetOrId, bool complete, bool all)
        {
            if (!all && targetOrId is null) return 0;
            int n = 0;
            foreach (var t in running.ToArray())
            {
                if (!(all ? t.alive : Matches(t, targetOrId))) continue;
                n++;
                if (complete && t.loops >= 0 && !t.TargetGone)
                {
                    bool ok = true;
                    try { t.Goto(Math.Max(0, t.Span - t.delay)); }
                    catch (Exception e) { SafeModeStop(e); ok = false; }
                    if (ok && t.alive) { Finish(t); continue; }
                }
                Remove(t);
            }
            return n;
        }

        internal static bool Find(object targetOrId)
        {
            if (targetOrId is null) return false;
            foreach (var t in running) if (Matches(t, targetOrId)) return true;
            return false;
        }
    }
}
