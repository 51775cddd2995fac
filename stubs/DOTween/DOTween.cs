// Stand-in for DOTween's DOTween, DOVirtual and TweenSettingsExtensions (DG.Tweening): the tween list, run each frame from EngineHost.OnTweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal const Ease DefaultEase = Ease.OutQuad;
        static readonly List<Tween> tweens = new List<Tween>();

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            Add(s);
            return s;
        }

        /// <summary>
        /// Matches the target only, whereas DOTween's Kill also kills tweens whose id equals the
        /// given object.
        /// </summary>
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.active && Equals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }

        internal static void Add(Tween t)
        {
            EngineHost.OnTweens -= Update;
            EngineHost.OnTweens += Update;
            tweens.Add(t);
        }

        internal static void Remove(Tween t) { tweens.Remove(t); }

        internal static bool TargetGone(Tween t)
        {
            UnityEngine.Object o = t.target as UnityEngine.Object;
            return (object)o != null && o == null;
        }

        internal static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            Tweener t = new Tweener();
            T start = default(T);
            t.target = target;
            t.duration = duration;
            t.startup = () => start = get();
            t.apply = k => set(lerp(start, end, k));
            Add(t);
            return t;
        }

        static void Update(float deltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.parent != null) continue;
                if (TargetGone(t)) { t.Kill(); continue; }
                if (!t.playing || t.completed) continue;
                try { t.Goto(t.position + deltaTime); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.Kill();
                }
            }
        }
    }

    public static class DOVirtual
    {
        /// <summary>
        /// ignoreTimeScale is not used here; in DOTween, true makes the delay run on unscaled time.
        /// </summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Tweener t = new Tweener();
            t.duration = delay;
            t.ease = Ease.Linear;
            t.onComplete = callback;
            DOTween.Add(t);
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKill = true) where T : Tween { t.autoKill = autoKill; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && !t.completed) t.playing = true;
            return t;
        }
    }
}
