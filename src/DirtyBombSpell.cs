using Lockstep;

// A dirty bomb's values, as the card stats show them.
public class DirtyBombSpell : AreaLastingSpell
{
    public long damageOnImpact = FixedMath.Create(100);
}
