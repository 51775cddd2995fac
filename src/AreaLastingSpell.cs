using Lockstep;

// Hurts the enemies within its radius by damagePerSecond for as long as it lasts.
public class AreaLastingSpell : Spell
{
    public long damagePerSecond = FixedMath.Create(40);

    protected override void OnTick(long delta)
    {
        DamageEnemies(Boosted(damagePerSecond).Mul(delta));
    }
}
