using Lockstep;
using UnityEngine;

// Stands where it is placed; with an AttackModule it shoots the nearest enemy in range. Its modules hold what the card stats show.
public class Building : MapObject
{
    public long maxHealth = FixedMath.Create(800);
    public Vector2d halfSize = new Vector2d(1, 1);

    protected AttackModule attack;

    public override long GetMaxHealth()
    {
        return maxHealth;
    }

    public override long GetRadius()
    {
        return halfSize.x.Max(halfSize.y);
    }

    public AttackModule GetAttackModule()
    {
        AttackModule module;
        TryGetComponent(out module);
        return module;
    }

    public EnergyModule GetEnergyModule()
    {
        EnergyModule module;
        TryGetComponent(out module);
        return module;
    }

    public SummonModule GetSummonModule()
    {
        SummonModule module;
        TryGetComponent(out module);
        return module;
    }

    public SpeedModule GetSpeedModule()
    {
        SpeedModule module;
        TryGetComponent(out module);
        return module;
    }

    public override void Setup(Vector2d position, Map map, int team)
    {
        base.Setup(position, map, team);
        attack = GetAttackModule();
    }

    public override void Simulate(long delta)
    {
        if (!deployed || dead)
            return;

        if (attack)
            attack.Simulate(this, FindNearestEnemy(attack.attackRange), delta);
    }
}
