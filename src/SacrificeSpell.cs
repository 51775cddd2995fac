using Lockstep;

// Sacrifices the seat's own units within its (level-scaled) radius and gives their energy back to the seat.
public class SacrificeSpell : Spell
{
    public override long GetRadius()
    {
        return BoostByLevel(radius, level);
    }

    protected override void OnCast()
    {
        long energy = 0;
        foreach (var m in FindInRadius(position, GetRadius(), true))
        {
            if (m is Unit)
            {
                energy += m.GetTokenValue();
                m.TakeDamage(m.health, team);
            }
        }
        if (energy > 0)
            GameContext.Instance.mc.players[team].AddEnergy(energy);
    }
}
