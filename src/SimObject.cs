using Lockstep;
using UnityEngine;

// An object of the lockstep simulation: it lives at a fixed-point position and acts only in Simulate.
public abstract class SimObject : MonoBehaviour
{
    public int id;
    public bool removed;
    public Vector2d position;
    public Simulator simulator;

    public void Register(Simulator simulator, int id)
    {
        this.simulator = simulator;
        this.id = id;
    }

    public virtual void Simulate(long delta)
    {
    }

    public virtual long GetChecksum()
    {
        return unchecked(position.x * 7919 + position.y * 31 + id);
    }

    // Leaves the simulation at the end of the step; the object itself is dropped with it.
    public void Remove(bool destroy = true)
    {
        removed = true;
        if (destroy)
            Destroy(gameObject);
    }

    protected void UpdateTransform()
    {
        var d = MapObject.depthVector;
        float x = position.x.ToFloat(), y = position.y.ToFloat();
        transform.position = new Vector3(x, y, (x * d.x + y * d.y) * 0.01f);
    }

    // Moves from a toward b by at most step; deterministic.
    public static Vector2d MoveTowards(Vector2d a, Vector2d b, long step)
    {
        long distance = Vector2d.Distance(a, b);
        if (distance <= step || distance == 0)
            return b;
        return new Vector2d(a.x + (b.x - a.x) * step / distance, a.y + (b.y - a.y) * step / distance);
    }
}
