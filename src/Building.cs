using Lockstep;
using UnityEngine;

// Stands where it is placed and works through its modules: an AttackModule shoots the nearest enemy in range; energy,
// summons and a speed aura come from the others.
public class Building : MapObject
{
    public long maxHealth = FixedMath.Create(800);
    public Vector2d halfSize = new Vector2d(1, 1);

    private EnergyModule energy;
    private SpeedModule speedModule;

    public override long GetMaxHealth()
    {
        return maxHealth;
    }

    public override long GetRadius()
    {
        return halfSize.x.Max(halfSize.y);
    }

    public EnergyModule GetEnergyModule()
    {
        return GetModule<EnergyModule>();
    }

    public SpeedModule GetSpeedModule()
    {
        return GetModule<SpeedModule>();
    }

    public override void Setup(Vector2d position, Map map, int team)
    {
        base.Setup(position, map, team);
        energy = GetEnergyModule();
        speedModule = GetSpeedModule();
    }

    protected override void Act(long delta)
    {
        if (attack)
            attack.Simulate(this, FindNearestEnemy(attack.attackRange), delta);
        if (energy)
            energy.Simulate(this, delta);
        if (speedModule)
            speedModule.Simulate(this, delta);
    }
}
