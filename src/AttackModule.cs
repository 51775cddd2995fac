using Lockstep;
using UnityEngine;

// Hits a target in range every AttackRate seconds for damage (scaled by the owner's level and boost); with a projectile
// speed the hit flies as a Bullet.
public class AttackModule : MonoBehaviour
{
    public long damage = FixedMath.Create(60);
    public long attackRange = FixedMath.One;
    public long attackRate = FixedMath.Create(1.2);
    public long projectileSpeed;

    private long cooldown;

    public long AttackRate
    {
        get { return attackRate; }
    }

    public bool InRange(MapObject owner, MapObject target)
    {
        return Vector2d.Distance(owner.position, target.position) <= attackRange + owner.GetRadius() + target.GetRadius();
    }

    // Returns whether the target is in range (the owner then stays to fight).
    public bool Simulate(MapObject owner, MapObject target, long delta)
    {
        if (cooldown > 0)
            cooldown -= delta;

        if (target == null || !InRange(owner, target))
            return false;

        if (cooldown <= 0)
        {
            cooldown += attackRate;
            long hit = owner.Boosted(damage);
            if (projectileSpeed > 0)
            {
                var bullet = new GameObject("Bullet").AddComponent<Bullet>();
                owner.simulator.CreateObject(bullet);
                bullet.Setup(owner.position, target, hit, projectileSpeed, owner.team);
            }
            else
            {
                target.TakeDamage(hit, owner.team);
            }
        }
        return true;
    }
}
