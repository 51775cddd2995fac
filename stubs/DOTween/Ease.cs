// Stand-in for DOTween's Ease (DG.Tweening): the ease types and their easing curves.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
    }

    internal static class EaseCurves
    {
        /// <summary>
        /// The Back eases' overshoot is fixed here, whereas DOTween lets each tween set it through
        /// SetEase(ease, overshoot) and a global default.
        /// </summary>
        const float Overshoot = 1.70158f;
        const double PI = Math.PI;

        // t is the elapsed share of the duration, 0 to 1.
        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Unset: return Evaluate(DOTween.DefaultEase, t);
                case Ease.Linear: return t;
                case Ease.InSine: return (float)(1 - Math.Cos(t * PI / 2));
                case Ease.OutSine: return (float)Math.Sin(t * PI / 2);
                case Ease.InOutSine: return (float)(-0.5 * (Math.Cos(PI * t) - 1));
                case Ease.InQuad: return In(t, 2);
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1 ? 1 : (float)(1 - Math.Pow(2, -10 * t));
                case Ease.InOutExpo:
                    if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                    return t < 0.5f ? (float)(0.5 * Math.Pow(2, 20 * t - 10)) : (float)(1 - 0.5 * Math.Pow(2, 10 - 20 * t));
                case Ease.InCirc: return (float)(1 - Math.Sqrt(Math.Max(0, 1 - t * t)));
                case Ease.OutCirc: return (float)Math.Sqrt(Math.Max(0, 1 - (t - 1) * (t - 1)));
                case Ease.InOutCirc:
                    return t < 0.5f ? (float)(0.5 * (1 - Math.Sqrt(Math.Max(0, 1 - 4 * t * t))))
                        : (float)(0.5 * (Math.Sqrt(Math.Max(0, 1 - (2 * t - 2) * (2 * t - 2))) + 1));
                case Ease.InElastic: return 1 - Elastic(1 - t, 0.3);
                case Ease.OutElastic: return Elastic(t, 0.3);
                case Ease.InOutElastic:
                    return t < 0.5f ? 0.5f * (1 - Elastic(1 - 2 * t, 0.45)) : 0.5f + 0.5f * Elastic(2 * t - 1, 0.45);
                case Ease.InBack: return t * t * ((Overshoot + 1) * t - Overshoot);
                case Ease.OutBack: { float u = t - 1; return u * u * ((Overshoot + 1) * u + Overshoot) + 1; }
                case Ease.InOutBack:
                    {
                        const float s = Overshoot * 1.525f;
                        float u = 2 * t;
                        if (u < 1) return 0.5f * u * u * ((s + 1) * u - s);
                        u -= 2;
                        return 0.5f * (u * u * ((s + 1) * u + s) + 2);
                    }
                case Ease.InBounce: return 1 - Bounce(1 - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1 - Bounce(1 - 2 * t)) : 0.5f + 0.5f * Bounce(2 * t - 1);
                case Ease.Flash: return Flash(t, Ease.Linear);
                case Ease.InFlash: return Flash(t, Ease.InQuad);
                case Ease.OutFlash: return Flash(t, Ease.OutQuad);
                case Ease.InOutFlash: return Flash(t, Ease.InOutQuad);
            }
            return t;
        }

        static float In(float t, int p) { return (float)Math.Pow(t, p); }
        static float Out(float t, int p) { return 1 - (float)Math.Pow(1 - t, p); }
        static float InOut(float t, int p) { return t < 0.5f ? 0.5f * In(2 * t, p) : 1 - 0.5f * In(2 - 2 * t, p); }

        /// <summary>
        /// The Elastic period is fixed by each caller (0.3, or 0.45 for InOut), whereas DOTween
        /// lets a tween pass its own amplitude and period to SetEase.
        /// </summary>
        static float Elastic(float t, double period)
        {
            if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
            return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - period / 4) * 2 * PI / period) + 1);
        }

        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }

        // Three flashes: to the end, back to the start, and to the end again.
        static float Flash(float t, Ease shape)
        {
            int k = Math.Min(2, Math.Max(0, (int)(t * 3)));
            float v = Evaluate(shape, t * 3 - k);
            return k == 1 ? 1 - v : v;
        }
    }
}
