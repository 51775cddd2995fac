using Lockstep;

// A lasting area that first hits for damageOnImpact when it lands.
public class DirtyBombSpell : AreaLastingSpell
{
    public long damageOnImpact = FixedMath.Create(100);

    protected override void OnCast()
    {
        DamageEnemies(Boosted(damageOnImpact));
    }
}
