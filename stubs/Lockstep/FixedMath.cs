// Stand-in for the Lockstep framework's FixedMath: 16.16 fixed point numbers held in a long.
using System;

namespace Lockstep
{
    public static class FixedMath
    {
        public const int SHIFT_AMOUNT = 16;
        public const long One = 1L << SHIFT_AMOUNT;
        public const long Half = One >> 1;

        public static long Create(int i) { return (long)i << SHIFT_AMOUNT; }
        public static long Create(float f) { return (long)Math.Round(f * (double)One); }
        public static long Create(double d) { return (long)Math.Round(d * One); }

        public static long Mul(this long a, long b) { return (a * b) >> SHIFT_AMOUNT; }
        public static long Div(this long a, long b) { return (a << SHIFT_AMOUNT) / b; }
        public static long Floor(this long a) { return (a >> SHIFT_AMOUNT) << SHIFT_AMOUNT; }
        public static long Min(this long a, long b) { return a < b ? a : b; }
        public static long Max(this long a, long b) { return a > b ? a : b; }
        public static long Clamp(this long a, long min, long max) { return a < min ? min : a > max ? max : a; }
        public static long Lerp(long from, long to, long t) { return from + Mul(to - from, t); }

        public static long Sqrt(this long a)
        {
            if (a <= 0) return 0;
            ulong n = (ulong)a << SHIFT_AMOUNT, r = 0, bit = 1UL << 62;
            while (bit > n) bit >>= 2;
            while (bit != 0)
            {
                if (n >= r + bit) { n -= r + bit; r = (r >> 1) + bit; }
                else r >>= 1;
                bit >>= 2;
            }
            return (long)r;
        }

        public static float ToFloat(this long a) { return (float)((double)a / One); }
        public static double ToDouble(this long a) { return (double)a / One; }
        public static int ToInt(this long a) { return (int)(a >> SHIFT_AMOUNT); }
        public static double ToFormattedDouble(this long a) { return Math.Round(ToDouble(a), 2, MidpointRounding.AwayFromZero); }

        public static string GetString(this long a, int decimals = 2)
        {
            return Math.Round(ToDouble(a), decimals, MidpointRounding.AwayFromZero).ToString();
        }
    }
}

// The long extensions are visible without `using Lockstep`, as CrewPanel calls them.
public static class FixedMathExtensions
{
    public static float ToFloat(this long a) { return Lockstep.FixedMath.ToFloat(a); }
    public static int ToInt(this long a) { return Lockstep.FixedMath.ToInt(a); }
}
