using Lockstep;

// A fixed obstacle of the field (the non-crown objects under "MapObjects"); it counts in the positions checksum.
public class SimCollider : SimObject
{
    public void Setup(Vector2d position, Map map)
    {
        this.position = position;
    }
}
