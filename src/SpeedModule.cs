using Lockstep;
using UnityEngine;

// A building's speed aura values (buff for the owner's units, else a slow for enemies), as the card stats show them.
public class SpeedModule : MonoBehaviour
{
    public long range = FixedMath.Create(4);
    public bool buff = true;
    public long modifier = FixedMath.Create(1.3);

    public long GetBoostedModifier(int level)
    {
        return FixedMath.One + MapObject.BoostByLevel(modifier - FixedMath.One, level);
    }
}
