using Lockstep;
using UnityEngine;

// Gives the owner's seat one energy every interval seconds.
public class EnergyModule : MonoBehaviour
{
    public long interval = FixedMath.Create(5);

    private long elapsed;

    public void Simulate(MapObject owner, long delta)
    {
        elapsed += delta;
        if (elapsed < interval)
            return;
        elapsed -= interval;
        GameContext.Instance.mc.players[owner.team].AddEnergy(FixedMath.One);
    }
}
