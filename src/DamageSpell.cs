using Lockstep;

// Hits every enemy within its radius once.
public class DamageSpell : Spell
{
    public long damage = FixedMath.Create(200);

    protected override void OnCast()
    {
        DamageEnemies(Boosted(damage));
    }
}
