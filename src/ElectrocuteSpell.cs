using Lockstep;

// Hits every enemy within its radius once; crown buildings take less (CrownBuilding.TakeSpellDamage).
public class ElectrocuteSpell : Spell
{
    public long damage = FixedMath.Create(120);

    protected override void OnCast()
    {
        foreach (var m in FindInRadius(position, GetRadius(), false))
            m.TakeSpellDamage(Boosted(damage), team);
    }
}
