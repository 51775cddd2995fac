using System.Collections.Generic;
using Lockstep;
using UnityEngine;

// Something of a seat on the field: health scaled by level and godfather boost, damage, death. Acts once deployed.
// What has health shows it in the bars of its child "UnitInformation".
public abstract class MapObject : SimObject
{
    public static Vector3 depthVector = Vector3.up;

    public int team = -1;
    public int level = 1;
    public float ghostInfoOffset;
    public long health;
    public bool deployed;
    public bool dead;

    protected long boost = FixedMath.One;
    protected long tokenValue;
    protected SpineAnimator animator;
    protected UnitInformation information;
    protected AttackModule attack;
    protected SummonModule summon;

    public AudioSource audioSource
    {
        get { return GetComponent<AudioSource>(); }
    }

    // +10% per level above the first.
    public static long BoostByLevel(long value, int level)
    {
        return value.Mul(FixedMath.One + (level - 1) * FixedMath.One / 10);
    }

    // Screen up in the world, for depth ordering; it turns with the camera.
    public static void ResetDepthVector()
    {
        depthVector = Camera.main.transform.rotation * Vector3.up;
    }

    public abstract long GetMaxHealth();

    public virtual long GetRadius()
    {
        return FixedMath.Half;
    }

    public void InitStats(int level)
    {
        InitStats(level, FixedMath.One);
    }

    public virtual void InitStats(int level, long boost)
    {
        this.level = level;
        this.boost = boost;
        health = Boosted(GetMaxHealth());
    }

    public long Boosted(long value)
    {
        return BoostByLevel(value, level).Mul(boost);
    }

    public virtual void Setup(Vector2d position, Map map, int team)
    {
        this.position = position;
        this.team = team;
        if (health <= 0)
            health = Boosted(GetMaxHealth());
        UpdateTransform();
        if (GetMaxHealth() > 0)
        {
            information = transform.Find("UnitInformation").GetComponent<UnitInformation>();
            information.Init(this);
        }

        var animators = GetComponentsInChildren<SpineAnimator>(true);
        if (animators.Length > 0)
        {
            animator = animators[0];
            animator.Setup(this);
        }
        attack = GetAttackModule();
        summon = GetSummonModule();
    }

    // The modules its prefab holds.
    public virtual AttackModule GetAttackModule()
    {
        return GetModule<AttackModule>();
    }

    public SummonModule GetSummonModule()
    {
        return GetModule<SummonModule>();
    }

    protected T GetModule<T>()
    {
        T module;
        TryGetComponent(out module);
        return module;
    }

    // Adds delta to elapsed; true once a whole interval has gone by, which is taken off.
    public static bool IntervalPassed(ref long elapsed, long interval, long delta)
    {
        elapsed += delta;
        if (elapsed < interval)
            return false;
        elapsed -= interval;
        return true;
    }

    // Once deployed and until it dies: its summons, then what it does itself.
    public override void Simulate(long delta)
    {
        if (!deployed || dead)
            return;

        if (summon)
            summon.Simulate(this, delta);
        Act(delta);
    }

    protected virtual void Act(long delta)
    {
    }

    public virtual void Deploy()
    {
        deployed = true;
    }

    public void SetTokenValue(long value)
    {
        tokenValue = value;
    }

    public long GetTokenValue()
    {
        return tokenValue;
    }

    public SpriteRenderer GetRenderer()
    {
        return GetComponent<SpriteRenderer>();
    }

    public bool IsOnSameTeam(int playerId)
    {
        return GameUtil.Instance.AreTeammates(team, playerId);
    }

    public bool IsEnemy(MapObject other)
    {
        return team >= 0 && other.team >= 0 && !GameUtil.Instance.AreTeammates(team, other.team);
    }

    public virtual bool IsTargetable()
    {
        return deployed && !dead;
    }

    public void TakeDamage(long amount, int attacker)
    {
        if (dead)
            return;
        health -= amount;
        if (health <= 0)
            Die(attacker);
        else if (information)
            information.UpdateHealth(health.Div(Boosted(GetMaxHealth())).ToFloat(), health.ToInt());
    }

    public virtual void TakeSpellDamage(long amount, int attacker)
    {
        TakeDamage(amount, attacker);
    }

    protected virtual void Die(int killer)
    {
        dead = true;
        health = 0;
        if (information)
            information.Hide();
        Remove();
    }

    // The nearest enemy within range (edge to edge), or with crownsOnly the nearest standing enemy crown building anywhere.
    public MapObject FindNearestEnemy(long range, bool crownsOnly = false)
    {
        MapObject best = null;
        long bestDistance = long.MaxValue;
        foreach (var o in simulator.Objects)
        {
            var m = o as MapObject;
            if (m == null || m == this || !m.IsTargetable() || !IsEnemy(m) || (crownsOnly && !(m is CrownBuilding)))
                continue;
            long d = Vector2d.Distance(position, m.position) - m.GetRadius() - GetRadius();
            if ((crownsOnly || d <= range) && d < bestDistance)
            {
                best = m;
                bestDistance = d;
            }
        }
        return best;
    }

    // Targetable objects whose edge is within radius of center; enemies of this one (and neutral ones) or its allies.
    public List<MapObject> FindInRadius(Vector2d center, long radius, bool allies)
    {
        var list = new List<MapObject>();
        foreach (var o in simulator.Objects)
        {
            var m = o as MapObject;
            if (m == null || m == this || !m.IsTargetable())
                continue;
            bool ally = m.team >= 0 && IsOnSameTeam(m.team);
            if (ally != allies)
                continue;
            if (Vector2d.Distance(center, m.position) - m.GetRadius() <= radius)
                list.Add(m);
        }
        return list;
    }

}
