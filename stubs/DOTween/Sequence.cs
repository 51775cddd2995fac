// Stand-in for DOTween's Sequence (DG.Tweening): tweens, intervals and callbacks placed on one timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        class Item { public float at; public Tween tween; public TweenCallback callback; }

        readonly List<Item> items = new List<Item>();
        float lastInsert, last = -1f;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence Join(Tween t) { return Insert(lastInsert, t); }

        /// <summary>
        /// DOTween refuses, with a warning, to add to a sequence that has already started or to
        /// nest a tween that is already in a sequence; this stub checks for neither case.
        /// </summary>
        public Sequence Insert(float at, Tween t)
        {
            DOTween.Remove(t);
            t.parent = this;
            Add(new Item { at = at, tween = t });
            duration = Math.Max(duration, at + t.FullDuration);
            lastInsert = at;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence InsertCallback(float at, TweenCallback callback)
        {
            Add(new Item { at = at, callback = callback });
            duration = Math.Max(duration, at);
            return this;
        }

        void Add(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].at > item.at) i--;
            items.Insert(i, item);
        }

        internal override void Startup() { }

        internal override void Apply(float time)
        {
            float p = duration > 0 ? EaseCurves.Evaluate(ease, time / duration) * duration : time;
            if (p < last) ApplyStart();
            foreach (Item item in items)
            {
                if (item.callback != null)
                {
                    if (last < item.at && item.at <= p) item.callback();
                    continue;
                }
                Tween t = item.tween;
                float tp = p - item.at;
                if (tp < 0 || (t.completed && tp >= t.FullDuration) || DOTween.TargetGone(t)) continue;
                t.Goto(tp);
            }
            last = p;
        }

        internal override void ApplyStart()
        {
            for (int i = items.Count - 1; i >= 0; i--)
                if (items[i].tween != null) items[i].tween.Rewind();
            last = -1f;
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (Item item in items)
                if (item.tween != null) item.tween.Deactivate();
        }
    }
}
