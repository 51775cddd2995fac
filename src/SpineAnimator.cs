/*
 * Wraps the SkeletonAnimation on the same object: Awake caches it, Setup picks the skin "team"
 * plus the owner seat's team index, and SetAnimation plays a named animation on a track. Tracks
 * maps each animation kind to a track, so Summoning (1) and Token (2) play on tracks of their own
 * beside the base animations on track 0.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

// The Spine skeleton of a map object's "Visual": animations by track, the seat's skin. It draws nothing here.
public class SpineAnimator : MonoBehaviour
{
    public enum Animations
    {
        Idle,
        Appear,
        Move,
        Attack,
        Summoning,
        Token
    }

    public static readonly Dictionary<Animations, int> Tracks = new Dictionary<Animations, int>
    {
        { Animations.Idle, 0 }, { Animations.Appear, 0 }, { Animations.Move, 0 }, { Animations.Attack, 0 }, { Animations.Summoning, 1 }, { Animations.Token, 2 }
    };

    public Material ghostMaterial;

    protected SkeletonAnimation skeletonAnimation;

    protected virtual void Awake()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();
    }

    public virtual void Setup(MapObject owner)
    {
        SetSkin(owner.team);
    }

    public Renderer GetRenderer()
    {
        return GetComponent<MeshRenderer>();
    }

    public void SetSkin(int playerId)
    {
        skeletonAnimation.skeleton.SetSkin("team" + GameUtil.Instance.GetTeamIndex(playerId));
    }

    public bool HasAnimation(string animation)
    {
        return skeletonAnimation.skeleton.data.FindAnimation(animation) != null;
    }

    public void SetAnimation(int track, string animation, bool loop)
    {
        // A name the skeleton data lacks is ignored instead of being passed to the animation
        // state.
        if (HasAnimation(animation))
            skeletonAnimation.state.SetAnimation(track, animation, loop);
    }
}
