/*
 * Drives the Spine animations of a placed building: it plays the appear clip on setup and the
 * summon or token clip on those events, each time queueing a looping idle afterwards when the
 * skeleton has one.
 */
using UnityEngine;

public class BuildingAnimator : SpineAnimator
{
    public static readonly string ANIMATION_APPEAR = "appear";
    public static readonly string ANIMATION_IDLE = "idle";
    public static readonly string ANIMATION_DISAPPEAR = "disappear";
    public static readonly string ANIMATION_SUMMON = "spawn";
    public static readonly string ANIMATION_TOKEN = "token";

    public override void Setup(MapObject owner)
    {
        base.Setup(owner);

        SetAnimation(Tracks[Animations.Appear], ANIMATION_APPEAR, false);
        QueueIdleAnimation();
    }

    public virtual void OnSummon()
    {
        if (HasAnimation(ANIMATION_SUMMON))
        {
            skeletonAnimation.state.SetAnimation(Tracks[Animations.Summoning], ANIMATION_SUMMON, false);
            QueueIdleAnimation();
        }
    }

    public void OnToken()
    {
        if (HasAnimation(ANIMATION_TOKEN))
        {
            skeletonAnimation.state.SetAnimation(Tracks[Animations.Token], ANIMATION_TOKEN, false);
            QueueIdleAnimation();
        }
    }

    /// <summary>
    /// Plays the named clip looping on a caller-given track index, without the existence check the
    /// other calls make.
    /// </summary>
    public void SetAnimation(int track, string name)
    {
        skeletonAnimation.state.SetAnimation(track, name, true);
    }

    /// <summary>
    /// Idle is always queued on the appear track, even after summon or token clips that play on
    /// their own tracks.
    /// </summary>
    protected void QueueIdleAnimation()
    {
        if (HasAnimation(ANIMATION_IDLE))
        {
            skeletonAnimation.state.AddAnimation(Tracks[Animations.Appear], ANIMATION_IDLE, true, 0);
        }
    }
}
