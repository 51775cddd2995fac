// Sacrifices the seat's own units within its (level-scaled) radius and gives the seat back the energy they cost.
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
            if (m is Unit && m.team == team)
            {
                energy += m.GetTokenValue();
                m.TakeDamage(m.health, team);
            }
        }
        GameContext.Instance.mc.players[team].AddEnergy(energy);
    }
}
