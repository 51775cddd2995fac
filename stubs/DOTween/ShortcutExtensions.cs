// Stand-in for DOTween's shortcut extensions (DG.Tweening): the DO... methods on engine objects that src/ calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float F(float a, float b, float k) { return a + (b - a) * k; }
        static Vector2 V2(Vector2 a, Vector2 b, float k) { return new Vector2(F(a.x, b.x, k), F(a.y, b.y, k)); }
        static Vector3 V3(Vector3 a, Vector3 b, float k) { return new Vector3(F(a.x, b.x, k), F(a.y, b.y, k), F(a.z, b.z, k)); }
        static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.position, v => target.position = v, endValue, duration, V3);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, V3);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.localPosition.x, v => { Vector3 p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration, F);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration, F);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, V3);
        }

        // Turns each axis the short way round from the current local euler angles.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            // DOTween's DOLocalRotate also takes a RotateMode argument, Fast by default, and other
            // modes can turn the long way or beyond 360 degrees; this stub has no mode and always
            // takes the short way, as Fast does.
            return DOTween.Make(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration,
                (a, b, k) => V3(a, new Vector3(a.x + Turn(b.x - a.x), a.y + Turn(b.y - a.y), a.z + Turn(b.z - a.z)), k));
        }

        static float Turn(float d)
        {
            d %= 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = new Vector2(Snap(v.x, snapping), Snap(v.y, snapping)), endValue, duration, V2);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(target, () => target.anchoredPosition.y, v => { Vector2 p = target.anchoredPosition; p.y = Snap(v, snapping); target.anchoredPosition = p; }, endValue, duration, F);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, F);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, F);
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration, F);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = Snap(v, snapping), endValue, duration, F);
        }

        // Swings the scale by punch and back, vibrato half-swings beyond the first, dying out by the end; elasticity scales the back-swings.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = Vector3.zero;
            Tweener t = DOTween.Make(target, () => 0f, k =>
            {
                double w = Math.Sin(k * Math.PI * (Math.Max(0, vibrato) + 1));
                float f = (float)(w < 0 ? w * Math.Min(1f, Math.Max(0f, elasticity)) : w) * (1f - k);
                target.localScale = new Vector3(start.x + punch.x * f, start.y + punch.y * f, start.z + punch.z * f);
            }, 1f, duration, F);
            t.startup = () => start = target.localScale;
            return t;
        }

        // Moves the position through vibrato-per-second random points within strength around the start (fading if fadeOut), back to the start.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = Vector3.zero;
            Vector2[] points = null;
            Tweener t = DOTween.Make(target, () => 0f, k =>
            {
                float s = Math.Min(1f, Math.Max(0f, k)) * (points.Length - 1);
                int i = Math.Min((int)s, points.Length - 2);
                Vector2 o = V2(points[i], points[i + 1], s - i);
                target.position = new Vector3(Snap(start.x + o.x, snapping), Snap(start.y + o.y, snapping), start.z);
            }, 1f, duration, F);
            t.startup = () =>
            {
                start = target.position;
                int n = Math.Max(2, (int)(vibrato * duration));
                points = new Vector2[n + 2];
                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 1; i <= n; i++)
                {
                    float m = strength * (fadeOut ? 1f - (i - 1f) / n : 1f);
                    angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                    double r = angle * Math.PI / 180;
                    points[i] = new Vector2(m * (float)Math.Cos(r), m * (float)Math.Sin(r));
                }
            };
            return t;
        }
    }
}
