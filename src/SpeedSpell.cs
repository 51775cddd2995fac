using Lockstep;

// While it lasts, the units within its radius move speedMultiplier times as fast: the seat's own (buff) or the enemies'.
public class SpeedSpell : Spell
{
    public bool buff = true;
    public bool displayStats = true;
    public long speedMultiplier = FixedMath.Create(1.4);

    protected override void OnTick(long delta)
    {
        foreach (var m in FindInRadius(position, GetRadius(), buff))
        {
            var unit = m as Unit;
            if (unit != null)
                unit.SetSpeedModifier(speedMultiplier, delta * 2);
        }
    }
}
