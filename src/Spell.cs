using Lockstep;

// A card's effect on an area: it acts on what is within its radius when cast, and for its duration if it lasts.
public abstract class Spell : MapObject
{
    public long radius = FixedMath.Create(3);
    public long duration;

    private long elapsed;

    public override long GetMaxHealth()
    {
        return 0;
    }

    public override long GetRadius()
    {
        return radius;
    }

    public override bool IsTargetable()
    {
        return false;
    }

    public override void Setup(Vector2d position, Map map, int team)
    {
        base.Setup(position, map, team);
        Deploy();
    }

    public override void Simulate(long delta)
    {
        if (dead)
            return;

        if (elapsed == 0)
            OnCast();
        elapsed += delta;

        if (elapsed > duration)
            Die(team);
        else
            OnTick(delta);
    }

    protected virtual void OnCast()
    {
    }

    protected virtual void OnTick(long delta)
    {
    }

    protected void DamageEnemies(long amount)
    {
        foreach (var m in FindInRadius(position, GetRadius(), false))
            m.TakeDamage(amount, team);
    }
}
