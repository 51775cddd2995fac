using Lockstep;

// A sacrifice spell, as the card stats tell it apart (spell prefabs are not shipped: cast spells are DamageSpells).
public class SacrificeSpell : Spell
{
}
