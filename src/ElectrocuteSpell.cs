using Lockstep;

// Hits every enemy within its radius and stops the units among them for half a second.
public class ElectrocuteSpell : Spell
{
    public long damage = FixedMath.Create(120);

    protected override void OnCast()
    {
        foreach (var m in FindInRadius(position, radius, false))
        {
            var unit = m as Unit;
            if (unit != null)
                unit.SetSpeedModifier(0, FixedMath.Half);
        }
        DamageEnemies(Boosted(damage));
    }
}
