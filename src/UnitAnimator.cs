using System.Collections.Generic;
using UnityEngine;

// A unit's Spine animations: each kind has one per facing, 0 to 180 degrees by 45 (mirrored for the other side).
public class UnitAnimator : SpineAnimator
{
    public static readonly Dictionary<Animations, string[]> AnimationArrays = new Dictionary<Animations, string[]>
    {
        { Animations.Idle, new[] { "idle_0", "idle_45", "idle_90", "idle_135", "idle_180" } },
        { Animations.Move, new[] { "move_0", "move_45", "move_90", "move_135", "move_180" } },
        { Animations.Attack, new[] { "attack_0", "attack_45", "attack_90", "attack_135", "attack_180" } }
    };

    // Unity degrees as -180..180, rounded to 5 degrees.
    public static float ToOn5Degrees(float unityDegrees)
    {
        float degrees = unityDegrees % 360f;
        if (degrees > 180f)
            degrees -= 360f;
        else if (degrees < -180f)
            degrees += 360f;
        return Mathf.Round(degrees / 5f) * 5f;
    }
}
