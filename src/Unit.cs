using Lockstep;

// Walks to the nearest enemy in sight, else to the nearest standing enemy crown building, and hits it with its AttackModule;
// with a SummonModule it sends out units on its way.
public class Unit : MapObject
{
    public long maxHealth = FixedMath.Create(450);
    public long speed = FixedMath.Create(1.2);
    public long sightRange = FixedMath.Create(6);

    private long speedModifier = FixedMath.One;
    private long speedModifierTime;

    public override long GetMaxHealth()
    {
        return maxHealth;
    }

    public override AttackModule GetAttackModule()
    {
        return GetComponent<AttackModule>();
    }

    // Speed times multiplier for a while (buffs, slows).
    public void SetSpeedModifier(long multiplier, long duration)
    {
        speedModifier = multiplier;
        speedModifierTime = duration;
    }

    protected override void Act(long delta)
    {
        if (speedModifierTime > 0)
        {
            speedModifierTime -= delta;
            if (speedModifierTime <= 0)
                speedModifier = FixedMath.One;
        }

        var target = FindNearestEnemy(sightRange) ?? FindNearestEnemy(0, true);
        if (attack.Simulate(this, target, delta) || target == null)
            return;

        long reach = attack.attackRange + GetRadius() + target.GetRadius();
        long step = speed.Mul(speedModifier).Mul(delta);
        long gap = Vector2d.Distance(position, target.position) - reach;
        // A hair past the gap: fixed-point rounding would otherwise leave it short of range for good.
        position = MoveTowards(position, target.position, step.Min(gap + FixedMath.One / 32));
        UpdateTransform();
    }
}
