using Lockstep;
using UnityEngine;

// Speeds up (buff) the owner's units, or slows the enemies' units, within range: speed times the level-scaled modifier.
public class SpeedModule : MonoBehaviour
{
    public long range = FixedMath.Create(4);
    public bool buff = true;
    public long modifier = FixedMath.Create(1.3);

    public long GetBoostedModifier(int level)
    {
        return FixedMath.One + MapObject.BoostByLevel(modifier - FixedMath.One, level);
    }

    public void Simulate(MapObject owner, long delta)
    {
        foreach (var m in owner.FindInRadius(owner.position, range, buff))
        {
            var unit = m as Unit;
            if (unit != null)
                unit.SetSpeedModifier(GetBoostedModifier(owner.level), delta * 2);
        }
    }
}
