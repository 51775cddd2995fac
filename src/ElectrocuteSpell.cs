using Lockstep;

// An electrocuting spell's values, as the card stats show them (spell prefabs are not shipped: cast spells are DamageSpells).
public class ElectrocuteSpell : Spell
{
    public long damage = FixedMath.Create(120);
}
