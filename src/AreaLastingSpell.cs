using Lockstep;

// Hurts the enemies within its radius by damagePerSecond for as long as it lasts.
public class AreaLastingSpell : Spell
{
    public long damagePerSecond = FixedMath.Create(40);
    public long duration = FixedMath.Create(5);

    protected override long GetDuration()
    {
        return duration;
    }

    protected override void OnTick(long delta)
    {
        DamageEnemies(Boosted(damagePerSecond).Mul(delta));
    }
}
