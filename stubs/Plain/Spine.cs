// Stand-in for the Spine runtime (Spine, Spine.Unity.SkeletonAnimation): keeps the skin, flips and animations set; animates and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public string Name { get; private set; }
        public Animation(string name) { Name = name; }
    }

    public class SkeletonData
    {
        /// <summary>
        /// Any name gives a new Animation here; Spine returns null for a name the skeleton data
        /// lacks.
        /// </summary>
        public Animation FindAnimation(string animationName) { return new Animation(animationName); }
    }

    public class Skin
    {
        public string Name { get; private set; }
        public Skin(string name) { Name = name; }
    }

    public class Skeleton
    {
        public SkeletonData data = new SkeletonData();
        public bool flipX;
        public Skin Skin { get; private set; }
        public void SetSkin(string skinName) { Skin = skinName == null ? null : new Skin(skinName); }
    }

    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; }
    }

    public class AnimationState
    {
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            // Any name is accepted here; Spine's SetAnimation throws for an animation the skeleton
            // data lacks.
            TrackEntry e = new TrackEntry { TrackIndex = trackIndex, Animation = new Animation(animationName), Loop = loop, TimeScale = 1 };
            tracks[trackIndex] = e;
            return e;
        }

        // Nothing plays out in the stand-in, so a queued animation takes over at once.
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return SetAnimation(trackIndex, animationName, loop);
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry e;
            return tracks.TryGetValue(trackIndex, out e) ? e : null;
        }

        public void ClearTrack(int trackIndex) { tracks.Remove(trackIndex); }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public Skeleton skeleton = new Skeleton();
        public Spine.AnimationState state = new Spine.AnimationState();
        public float timeScale = 1;
        public bool loop;

        public string AnimationName
        {
            get { TrackEntry e = state.GetCurrent(0); return e == null ? null : e.Animation.Name; }
            set
            {
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }
    }
}
