using Lockstep;

// A shot on its way: it follows its target and hits it on arrival; it is lost if the target dies first.
public class Bullet : SimObject
{
    private MapObject target;
    private long damage;
    private long speed;
    private int team;

    public void Setup(Vector2d from, MapObject target, long damage, long speed, int team)
    {
        position = from;
        this.target = target;
        this.damage = damage;
        this.speed = speed;
        this.team = team;
        UpdateTransform();
    }

    public override void Simulate(long delta)
    {
        if (target.dead)
        {
            Remove();
            return;
        }

        position = MoveTowards(position, target.position, speed.Mul(delta));
        UpdateTransform();
        if (position == target.position)
        {
            target.TakeDamage(damage, team);
            Remove();
        }
    }
}
