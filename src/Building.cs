using Lockstep;
using UnityEngine;

// Stands where it is placed and works through its modules: an AttackModule shoots the nearest enemy in range; energy,
// summons and a speed aura come from the others.
public class Building : MapObject
{
    public long maxHealth = FixedMath.Create(800);
    public Vector2d halfSize = new Vector2d(1, 1);

    protected AttackModule attack;
    private EnergyModule energy;
    private SummonModule summon;
    private SpeedModule speedModule;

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
        energy = GetEnergyModule();
        summon = GetSummonModule();
        speedModule = GetSpeedModule();
    }

    public override void Simulate(long delta)
    {
        if (!deployed || dead)
            return;

        if (attack)
            attack.Simulate(this, FindNearestEnemy(attack.attackRange), delta);
        if (energy)
            energy.Simulate(this, delta);
        if (summon)
            summon.Simulate(this, delta);
        if (speedModule)
            speedModule.Simulate(this, delta);
    }
}
