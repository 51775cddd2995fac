/*
 * Picks which of five directional move clips a bullet plays from its rotation, mirroring the
 * skeleton horizontally for negative angles; Setup reads the angle once, and
 * UpdateToClosestAnimation can be called again to re-aim.
 */
using UnityEngine;
using Spine.Unity;

public class BulletAnimator : MonoBehaviour
{
    public static readonly string[] MOVE_ANIMS = {
        "move_0",
        "move_45",
        "move_90",
        "move_135",
        "move_180",
    };

    private SkeletonAnimation skeletonAnimation;

    private void Awake()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();
    }

    public void Setup(Bullet bullet)
    {
        var unityDegrees = bullet.transform.rotation.eulerAngles.z;
        UpdateToClosestAnimation(unityDegrees);
    }

    public void UpdateToClosestAnimation(float unityDegrees)
    {
        var on5Degrees = UnitAnimator.ToOn5Degrees(unityDegrees);
        bool flipX = on5Degrees < 0;
        GenerateAnimation(flipX, on5Degrees);
    }

    private void GenerateAnimation(bool flipX, float on5Degrees)
    {
        var anims = MOVE_ANIMS;
        var degrees = Mathf.Abs(on5Degrees);
        // The five clips split 0 to 180 degrees into 45-degree steps, and the index rounds to the
        // nearest one: 100 degrees gives ceil((100 - 22.5) / 45) = ceil(1.72) = 2, which is
        // move_90.
        var segments = 180.0f / (anims.Length - 1);
        var anim = anims[Mathf.CeilToInt((degrees - segments / 2.0f) / segments)];
        if (HasAnimation(anim))
        {
            skeletonAnimation.state.SetAnimation(0, anim, true);
            skeletonAnimation.skeleton.flipX = flipX;
        }
        else
        {
            Debug.LogError("missing animation:" + anim);
        }
    }

    public bool HasAnimation(string anim)
    {
        return skeletonAnimation.skeleton.data.FindAnimation(anim) != null;
    }
}
