using Lockstep;
using UnityEngine;

// A building's summon interval, as the card stats show it.
public class SummonModule : MonoBehaviour
{
    public long summonInterval = FixedMath.Create(8);
}
