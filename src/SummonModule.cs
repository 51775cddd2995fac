using Lockstep;
using UnityEngine;

// Sends out the unit of prefab, of the owner's seat and level, every summonInterval seconds.
public class SummonModule : MonoBehaviour
{
    public long summonInterval = FixedMath.Create(8);
    public GameObject prefab;

    private long elapsed;

    public void Simulate(MapObject owner, long delta)
    {
        if (!MapObject.IntervalPassed(ref elapsed, summonInterval, delta))
            return;

        var unitObject = Instantiate(prefab);
        var unit = unitObject.GetComponent<Unit>();
        unit.InitStats(owner.level);
        GameContext.Instance.mc.SpawnCardUnit(owner.team, unitObject, owner.position);
        unit.Deploy();
    }
}
