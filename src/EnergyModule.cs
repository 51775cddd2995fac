using Lockstep;
using UnityEngine;

// Gives the owner's seat one energy every interval seconds.
public class EnergyModule : MonoBehaviour
{
    public long interval = FixedMath.Create(5);

    private long elapsed;

    public void Simulate(MapObject owner, long delta)
    {
        if (MapObject.IntervalPassed(ref elapsed, interval, delta))
            GameContext.Instance.mc.players[owner.team].AddEnergy(FixedMath.One);
    }
}
