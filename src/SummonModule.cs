using Lockstep;
using UnityEngine;

// Sends out a unit of the owner's seat and level every summonInterval seconds.
public class SummonModule : MonoBehaviour
{
    public long summonInterval = FixedMath.Create(8);

    private long elapsed;

    public void Simulate(Building owner, long delta)
    {
        elapsed += delta;
        if (elapsed < summonInterval)
            return;
        elapsed -= summonInterval;

        var unitObject = new GameObject("Summoned");
        var unit = unitObject.AddComponent<Unit>();
        unit.InitStats(owner.level);
        GameContext.Instance.mc.SpawnCardUnit(owner.team, unitObject, owner.position);
        unit.Deploy();
    }
}
