using Lockstep;

// A speed spell's values, as the card stats show them (spell prefabs are not shipped: cast spells are DamageSpells).
public class SpeedSpell : Spell
{
    public bool buff = true;
    public bool displayStats = true;
    public long speedMultiplier = FixedMath.Create(1.4);
}
