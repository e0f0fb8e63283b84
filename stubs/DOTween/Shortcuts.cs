// Stand-in for DOTween (DG.Tweening): shortcut extensions on Transform, RectTransform, Image, TMP_Text and Material.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---- Transform: scale
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            Vector3 s = default;
            return Make(t, duration, () => s = t.localScale, e => t.localScale = s + (endValue - s) * e);
        }
        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleX(this Transform t, float endValue, float duration) => Axis(t, 0, endValue, duration);
        public static Tweener DOScaleY(this Transform t, float endValue, float duration) => Axis(t, 1, endValue, duration);
        public static Tweener DOScaleZ(this Transform t, float endValue, float duration) => Axis(t, 2, endValue, duration);

        static Tweener Axis(Transform t, int axis, float end, float duration)
        {
            float s = 0;
            return Make(t, duration, () => s = t.localScale[axis], e => { var v = t.localScale; v[axis] = s + (end - s) * e; t.localScale = v; });
        }

        // ---- Transform: position and rotation
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 s = default;
            return Make(t, duration, () => s = t.position, e => t.position = Snap(s + (endValue - s) * e, snapping));
        }
        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration, bool snapping = false)
        {
            float s = 0;
            return Make(t, duration, () => s = t.localPosition.z, e =>
            {
                var p = t.localPosition; p.z = s + (endValue - s) * e;
                if (snapping) p.z = Mathf.Round(p.z);
                t.localPosition = p;
            });
        }

        /// <summary>Fast: shortest way per axis; FastBeyond360: straight to the given angles, full turns included;
        /// WorldAxisAdd/LocalAxisAdd: endValue is added around world/local axes.</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 s = default, change = default;
            Quaternion q = default;
            return Make(t, duration, () =>
            {
                q = t.rotation; s = t.eulerAngles;
                change = endValue - s;
                if (mode == RotateMode.Fast)
                    change = new Vector3(Mathf.DeltaAngle(s.x, endValue.x), Mathf.DeltaAngle(s.y, endValue.y), Mathf.DeltaAngle(s.z, endValue.z));
                else if (mode != RotateMode.FastBeyond360) change = endValue;
            }, e =>
            {
                if (mode == RotateMode.WorldAxisAdd) t.rotation = Quaternion.Euler(change * e) * q;
                else if (mode == RotateMode.LocalAxisAdd) t.rotation = q * Quaternion.Euler(change * e);
                else t.rotation = Quaternion.Euler(s + change * e);
            });
        }

        // ---- Transform: shakes and punches (random offsets that decay and end at the start value)
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
            t.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut, randomnessMode);

        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            Vector3 s = default; Func<float, Vector3> shake = null;
            return Make(t, duration, () => { s = t.localPosition; shake = Shake(strength, duration, vibrato, randomness, fadeOut, randomnessMode); },
                e => t.localPosition = Snap(s + shake(e), snapping));
        }

        public static Tweener DOShakeScale(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90,
            bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            Vector3 s = default; Func<float, Vector3> shake = null;
            return Make(t, duration, () => { s = t.localScale; shake = Shake(strength, duration, vibrato, randomness, fadeOut, randomnessMode); },
                e => t.localScale = s + shake(e));
        }

        /// <summary>Swings towards punch and back past the start (by `elasticity`), damped, ending at the start value.</summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Vector3 s = default;
            int swings = Math.Max(2, (int)(vibrato * duration));
            return Make(t, duration, () => s = t.localScale, e =>
            {
                float p = Mathf.Clamp01(e), w = MathF.Sin(p * swings * MathF.PI) * (1 - p);
                if (w < 0) w *= Mathf.Clamp01(elasticity);
                t.localScale = s + punch * w;
            });
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // ---- Material
        public static Tweener DOFloat(this Material m, float endValue, string property, float duration)
        {
            float s = 0;
            return Make(m, duration, () => s = m.GetFloat(property), e => m.SetFloat(property, s + (endValue - s) * e));
        }

        // ---- helpers
        internal static Tweener Make(object target, float duration, Action startup, Action<float> apply) =>
            TweenRunner.Add(new Tweener(target, duration, startup, apply));

        static Vector3 Snap(Vector3 v, bool snapping) =>
            snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        /// <summary>Waypoints about `vibrato` a second, each turned away from the last by up to `randomness`
        /// degrees' worth of noise; shrinking to zero when fadeOut; the curve starts and ends at zero.</summary>
        static Func<float, Vector3> Shake(Vector3 strength, float duration, int vibrato, float randomness, bool fadeOut, ShakeRandomnessMode mode)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var pts = new Vector3[n + 1];
            float jitter = Mathf.Clamp(randomness, 0, 180) / 90f * (mode == ShakeRandomnessMode.Harmonic ? 0.25f : 1f);
            Vector3 dir = RandomDir();
            for (int i = 1; i < n; i++)
            {
                var r = RandomDir();
                dir = -dir + r * jitter;
                float len = dir.magnitude;
                dir = len > 1e-5f ? dir / len : r;
                float k = fadeOut ? 1 - (float)i / n : 1;
                pts[i] = new Vector3(dir.x * strength.x, dir.y * strength.y, dir.z * strength.z) * k;
            }
            return e =>
            {
                float x = Mathf.Clamp01(e) * n;
                int k = Math.Min((int)x, n - 1);
                return pts[k] + (pts[k + 1] - pts[k]) * (x - k);
            };
        }

        static Vector3 RandomDir()
        {
            var v = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            float len = v.magnitude;
            return len > 1e-5f ? v / len : new Vector3(1, 0, 0);
        }
    }

    /// <summary>DOTween's UI module.</summary>
    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 s = default;
            return ShortcutExtensions.Make(t, duration, () => s = t.anchoredPosition, e =>
            {
                var p = s + (endValue - s) * e;
                t.anchoredPosition = snapping ? new Vector2(Mathf.Round(p.x), Mathf.Round(p.y)) : p;
            });
        }

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false)
        {
            float s = 0;
            return ShortcutExtensions.Make(t, duration, () => s = t.anchoredPosition.y, e =>
            {
                var p = t.anchoredPosition; p.y = s + (endValue - s) * e;
                if (snapping) p.y = Mathf.Round(p.y);
                t.anchoredPosition = p;
            });
        }

        public static Tweener DOFade(this Image target, float endValue, float duration) => Fade(target, endValue, duration);

        /// <summary>Tweens a Graphic's colour alpha.</summary>
        internal static Tweener Fade(Graphic g, float endValue, float duration)
        {
            float s = 0;
            return ShortcutExtensions.Make(g, duration, () => s = g.color.a, e => { var c = g.color; c.a = s + (endValue - s) * e; g.color = c; });
        }
    }

    /// <summary>DOTween Pro's TextMeshPro module.</summary>
    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOFade(this TMPro.TMP_Text target, float endValue, float duration) => DOTweenModuleUI.Fade(target, endValue, duration);
    }
}
