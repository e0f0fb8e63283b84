// Stand-in for DOTween (DG.Tweening): Ease values (DOTween's order) and the easing curves.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    /// <summary>Maps linear progress t (0..1) to eased progress (back and elastic overshoot outside 0..1).</summary>
    internal static class Easing
    {
        /// <summary>
        /// Back overshoot and elastic period are fixed constants in this stub. DOTween reads them
        /// from each tween's overshoot/amplitude and period settings, with a default overshoot of
        /// 1.70158.
        /// </summary>
        const float Back = 1.70158f, BackInOut = Back * 1.525f;
        const float ElasticP = 2 * MathF.PI / 3, ElasticInOutP = 2 * MathF.PI / 4.5f;

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0) t = 0; else if (t >= 1) t = 1;
            switch (ease)
            {
                case Ease.InSine: return 1 - MathF.Cos(t * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1) / 2;
                // The Flash eases are plain quadratic curves here, unlike DOTween, where they
                // flash back and forth a number of times set by the overshoot value.
                case Ease.InQuad: case Ease.InFlash: return t * t;
                case Ease.OutQuad: case Ease.Unset: case Ease.OutFlash: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: case Ease.InOutFlash: return InOutPow(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - MathF.Pow(1 - t, 3);
                case Ease.InOutCubic: return InOutPow(t, 3);
                case Ease.InQuart: return MathF.Pow(t, 4);
                case Ease.OutQuart: return 1 - MathF.Pow(1 - t, 4);
                case Ease.InOutQuart: return InOutPow(t, 4);
                case Ease.InQuint: return MathF.Pow(t, 5);
                case Ease.OutQuint: return 1 - MathF.Pow(1 - t, 5);
                case Ease.InOutQuint: return InOutPow(t, 5);
                case Ease.InExpo: return t == 0 ? 0 : MathF.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t == 1 ? 1 : 1 - MathF.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t == 0 || t == 1) return t;
                    return t < 0.5f ? MathF.Pow(2, 20 * t - 10) / 2 : (2 - MathF.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1 - MathF.Sqrt(1 - t * t);
                case Ease.OutCirc: return MathF.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1 - MathF.Sqrt(1 - 4 * t * t)) / 2 : (MathF.Sqrt(1 - MathF.Pow(-2 * t + 2, 2)) + 1) / 2;
                case Ease.InElastic:
                    if (t == 0 || t == 1) return t;
                    return -MathF.Pow(2, 10 * t - 10) * MathF.Sin((10 * t - 10.75f) * ElasticP);
                case Ease.OutElastic:
                    if (t == 0 || t == 1) return t;
                    return MathF.Pow(2, -10 * t) * MathF.Sin((10 * t - 0.75f) * ElasticP) + 1;
                case Ease.InOutElastic:
                    if (t == 0 || t == 1) return t;
                    return t < 0.5f
                        ? -(MathF.Pow(2, 20 * t - 10) * MathF.Sin((20 * t - 11.125f) * ElasticInOutP)) / 2
                        : MathF.Pow(2, -20 * t + 10) * MathF.Sin((20 * t - 11.125f) * ElasticInOutP) / 2 + 1;
                case Ease.InBack: return t * t * ((Back + 1) * t - Back);
                case Ease.OutBack: { float u = t - 1; return 1 + u * u * ((Back + 1) * u + Back); }
                case Ease.InOutBack:
                    return t < 0.5f
                        ? 4 * t * t * ((BackInOut + 1) * 2 * t - BackInOut) / 2
                        : (MathF.Pow(2 * t - 2, 2) * ((BackInOut + 1) * (2 * t - 2) + BackInOut) + 2) / 2;
                case Ease.InBounce: return 1 - OutBounce(1 - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2;
                case Ease.INTERNAL_Zero: return 1;
                default: return t; // Linear, Flash (approximated as linear), INTERNAL_Custom
            }
        }

        static float InOutPow(float t, int n) =>
            t < 0.5f ? MathF.Pow(2, n - 1) * MathF.Pow(t, n) : 1 - MathF.Pow(-2 * t + 2, n) / 2;

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d; return n * t * t + 0.984375f;
        }
    }
}
