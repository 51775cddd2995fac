using Lockstep;

// A seat's crown building (headquarters or side tower) from the scene's "MapObjects". It shoots enemies within 7;
// when it falls, alive turns false and capturedBy names the seat that took it. Electrocution hurts it less.
public class CrownBuilding : Building
{
    public static readonly long SPELL_DAMAGE_REDUCTION = FixedMath.Create(0.35);

    public bool headquarters;
    public bool alive = true;
    public int capturedBy = -1;

    public override long GetMaxHealth()
    {
        return FixedMath.Create(headquarters ? 2400 : 1400);
    }

    public override long GetRadius()
    {
        return FixedMath.Create(1.5);
    }

    public override void Setup(Vector2d position, Map map, int team)
    {
        var module = GetComponent<AttackModule>();
        module.damage = FixedMath.Create(50);
        module.attackRange = FixedMath.Create(7);
        module.attackRate = FixedMath.Create(0.8);
        module.projectileSpeed = FixedMath.Create(14);
        base.Setup(position, map, team);
    }

    public override void TakeSpellDamage(long amount, int attacker)
    {
        TakeDamage(amount.Mul(SPELL_DAMAGE_REDUCTION), attacker);
    }

    public void OnCapture(int capturedBy)
    {
        if (!dead)
            Die(capturedBy);
    }

    public void DebugForceDie(int killer)
    {
        TakeDamage(health, killer);
    }

    // The ruin stays on the field (MatchController counts crown buildings through their objects).
    protected override void Die(int killer)
    {
        dead = true;
        health = 0;
        alive = false;
        capturedBy = killer;
        information.Hide();
    }
}
