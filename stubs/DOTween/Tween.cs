// Stand-in for DOTween's Tween, Tweener, LoopType and TweenCallback (DG.Tweening): a tween's timing, loops and callbacks.
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.Unset;
        internal bool autoKill = true, playing = true, active = true, started, completed;
        internal float position;
        internal Sequence parent;
        internal TweenCallback onComplete, onUpdate;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; } }

        internal abstract void Startup();
        internal abstract void Apply(float time);
        internal abstract void ApplyStart();

        // Moves the tween to pos seconds after its creation (delay included).
        internal void Goto(float pos)
        {
            position = pos;
            if (pos < delay && !started) return;
            if (!started) { started = true; Startup(); }
            float full = loops < 0 ? float.PositiveInfinity : duration * loops;
            float t = Math.Max(0f, pos - delay);
            bool end = t >= full;
            float local = duration;
            int loop = loops - 1;
            if (!end)
            {
                loop = duration > 0 ? (int)(t / duration) : 0;
                local = t - loop * duration;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) local = duration - local;
            Apply(local);
            if (onUpdate != null) onUpdate();
            if (!end || completed) return;
            completed = true;
            playing = false;
            if (onComplete != null) onComplete();
            if (autoKill && parent == null) Kill();
        }

        internal void Rewind()
        {
            position = 0;
            completed = false;
            if (started) ApplyStart();
        }

        public bool IsPlaying() { return active && playing && !completed; }

        /// <summary>
        /// DOTween's Restart takes includeDelay and changeDelayTo arguments; this stub takes none,
        /// and it always goes back to position 0, which lies before any delay.
        /// </summary>
        public void Restart()
        {
            if (!active || parent != null) return;
            Rewind();
            playing = true;
        }

        public void Complete()
        {
            if (!active || parent != null || completed || loops < 0) return;
            Goto(FullDuration);
        }

        public void Kill(bool complete = false)
        {
            if (!active || parent != null) return;
            if (complete) Complete();
            Deactivate();
            DOTween.Remove(this);
        }

        internal virtual void Deactivate()
        {
            active = false;
            playing = false;
        }
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;

        internal Tweener() { }

        internal override void Startup() { if (startup != null) startup(); }
        internal override void Apply(float time) { if (apply != null) apply(duration > 0 ? EaseCurves.Evaluate(ease, time / duration) : 1f); }
        internal override void ApplyStart() { Apply(0f); }
    }
}
