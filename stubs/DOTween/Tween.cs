// Stand-in for DOTween (DG.Tweening): tweens, sequences and their timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum ShakeRandomnessMode { Full, Harmonic }

    /// <summary>A tween's timeline: delay, then `loops` runs of `duration` (-1 loops = endless).</summary>
    public abstract class Tween
    {
        internal object target, id;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal bool unscaled, nested, started, completed, alive = true;
        internal TweenCallback onComplete;
        internal double waited, position; // delay time waited; time after the delay (over all loops)
        internal Tween() { }

        /// <summary>Length of the delay plus all loops; an endless nested tween counts once.</summary>
        internal double Span => delay + (double)duration * (loops < 0 ? 1 : loops);
        /// <summary>Unity's "safe mode": a tween whose target was destroyed stops silently.</summary>
        internal virtual bool TargetGone => target is UnityEngine.Object o && o == null;
        internal virtual void Startup() { }
        /// <summary>Shows the state at local time `lp` (0..duration) of loop `loop`.</summary>
        internal abstract void Render(int loop, double lp);
        internal virtual void Die() => alive = false;

        /// <summary>Advances a top-level tween by dt; true once it reached its end.</summary>
        internal bool Advance(double dt)
        {
            if (!started)
            {
                waited += dt;
                if (waited < delay - 1e-7) return false;
                return Goto(waited - delay);
            }
            return Goto(position + dt);
        }

        /// <summary>Moves to `p` seconds after the delay (starting the tween first); true at the end.</summary>
        internal bool Goto(double p)
        {
            if (!started) { started = true; Startup(); }
            position = p;
            bool done = loops >= 0 && p >= (double)duration * loops - 1e-6;
            int loop; double lp;
            if (done) { loop = Math.Max(loops, 1) - 1; lp = duration; }
            else if (duration <= 0) { loop = 0; lp = 0; }
            else { loop = (int)(p / duration); lp = p - (double)loop * duration; }
            Render(loop, lp);
            return done;
        }

        /// <summary>Time inside a sequence, delay included; nested tweens don't start inside their delay.</summary>
        internal bool GotoNested(double p)
        {
            if (p < delay) { if (!started) return false; p = delay; }
            return Goto(p - delay);
        }

        internal bool Backwards(int loop) => loopType == LoopType.Yoyo && (loop & 1) == 1;
    }

    /// <summary>A single tween: start values captured when it starts, then an eased 0..1 factor applied.</summary>
    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;
        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target; this.duration = duration; this.startup = startup; this.apply = apply;
        }
        internal override void Startup() => startup?.Invoke();
        internal override void Render(int loop, double lp)
        {
            double t = duration > 0 ? lp / duration : 1;
            if (Backwards(loop)) t = 1 - t;
            float e = Easing.Evaluate(ease == Ease.Unset ? Ease.OutQuad : ease, (float)t);
            if (loopType == LoopType.Incremental) e += loop;
            apply(e);
        }
    }

    /// <summary>Tweens and callbacks placed one after the other; they play as the sequence passes them.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(double at, Tween tween, TweenCallback callback)> items = new();
        int curLoop;
        double cur;        // sequence-local time last shown
        bool fresh = true; // callbacks at `cur` still due (start of a loop)

        internal Sequence() { ease = Ease.Linear; }

        internal void Add(Tween t, TweenCallback cb)
        {
            if (started) return; // DOTween refuses to change a sequence that already runs
            if (t != null)
            {
                if (t.nested || t.started) return;
                t.nested = true;
                TweenRunner.Detach(t);
            }
            items.Add((duration, t, cb));
            if (t != null) duration = (float)(duration + t.Span);
        }

        internal override bool TargetGone
        {
            get { foreach (var it in items) if (it.tween != null && it.tween.TargetGone) return true; return false; }
        }

        internal override void Die()
        {
            base.Die();
            foreach (var it in items) it.tween?.Die();
        }

        internal override void Render(int loop, double lp)
        {
            while (curLoop < loop && alive)
            {
                double end = Backwards(curLoop) ? 0 : duration;
                Move(end);
                curLoop++;
                if (loopType != LoopType.Yoyo)
                {   // rewind for the next run
                    for (int i = items.Count - 1; i >= 0; i--) if (items[i].tween is { started: true } t) { t.GotoNested(0); t.completed = false; }
                    cur = 0; fresh = true;
                }
            }
            if (!alive) return;
            double s = Backwards(loop) ? duration - lp : lp;
            if (duration > 0) s = duration * Easing.Evaluate(ease == Ease.Unset ? Ease.Linear : ease, (float)(s / duration));
            Move(s);
        }

        void Move(double to)
        {
            double from = cur;
            bool first = fresh;
            cur = to; fresh = false;
            if (to >= from)
            {
                for (int i = 0; i < items.Count && alive; i++)
                {
                    var (at, t, cb) = items[i];
                    if (cb != null) { if ((first ? at >= from : at > from) && at <= to) TweenRunner.Call(cb); continue; }
                    double end = at + t.Span;
                    if (at <= to && (from < end || !t.started)) Step(t, to - at, end - at);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && alive; i--)
                {
                    var (at, t, cb) = items[i];
                    if (cb != null) { if (at < from && at >= to) TweenRunner.Call(cb); continue; }
                    double end = at + t.Span;
                    if (from > at && to < end && t.started) Step(t, to - at, end - at);
                }
            }
        }

        static void Step(Tween t, double p, double span)
        {
            p = Math.Clamp(p, 0, span);
            bool done = t.GotoNested(p);
            if (done && !t.completed) { t.completed = true; if (t.onComplete != null) TweenRunner.Call(t.onComplete); }
            else if (!done) t.completed = false;
        }
    }
}
