using Lockstep;
using UnityEngine;

// A building's energy interval, as the card stats show it.
public class EnergyModule : MonoBehaviour
{
    public long interval = FixedMath.Create(5);
}
