using Lockstep;

// A lasting area's values, as the card stats show them (spell prefabs are not shipped: cast spells are DamageSpells).
public class AreaLastingSpell : Spell
{
    public long damagePerSecond = FixedMath.Create(40);
}
