using Lockstep;

// For four seconds the seat's units within its radius move speedMultiplier times as fast (buff), or the enemy's (not buff).
public class SpeedSpell : Spell
{
    public bool buff = true;
    public bool displayStats = true;
    public long speedMultiplier = FixedMath.Create(1.4);
    public long duration = FixedMath.Create(4);

    protected override void OnCast()
    {
        foreach (var m in FindInRadius(position, radius, buff))
        {
            var unit = m as Unit;
            if (unit != null)
                unit.SetSpeedModifier(speedMultiplier, duration);
        }
    }
}
