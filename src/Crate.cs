using Lockstep;

// A neutral crate in the middle of the versus field. Units leave it alone; the seat whose spell breaks it earns cash and chips.
public class Crate : MapObject
{
    public long maxHealth = FixedMath.Create(250);

    public override long GetMaxHealth()
    {
        return maxHealth;
    }

    public void Setup(Map map)
    {
        Setup(Vector2d.zero, map, -1);
        Deploy();
    }

    protected override void Die(int killer)
    {
        base.Die(killer);
        if (killer < 0)
            return;

        var player = GameContext.Instance.mc.players[killer];
        player.AddEarnedCash(player.RollCrateCash());
        player.AddEarnedChips(player.RollCrateChips());
    }
}
