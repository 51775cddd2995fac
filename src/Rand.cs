// Deterministic random numbers (xorshift32), the same on every client for the same seed: the
// lockstep simulation and match rewards draw from it.
public static class Rand
{
    private static uint state = 2463534242;

    public static void Seed(uint seed)
    {
        state = seed == 0 ? 2463534242 : seed;
    }

    private static uint Next()
    {
        state ^= state << 13;
        state ^= state >> 17;
        state ^= state << 5;
        return state;
    }

    // 0 <= result < max; 0 when max <= 0.
    public static int Range(int max)
    {
        return max <= 0 ? 0 : (int)(Next() % (uint)max);
    }

    // min <= result < max; min when max <= min.
    public static int Range(int min, int max)
    {
        return max <= min ? min : min + Range(max - min);
    }
}
