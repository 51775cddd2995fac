// Stand-in for the Lockstep framework's Vector2d: a 2D vector of 16.16 fixed point numbers in Unity's XY plane.
using System;
using UnityEngine;

namespace Lockstep
{
    [Serializable]
    public struct Vector2d
    {
        public long x;
        public long y;

        public static readonly Vector2d zero = new Vector2d(0L, 0L);

        public Vector2d(long xFixed, long yFixed) { x = xFixed; y = yFixed; }
        public Vector2d(int xInt, int yInt) { x = FixedMath.Create(xInt); y = FixedMath.Create(yInt); }
        public Vector2d(Vector2 v) { x = FixedMath.Create(v.x); y = FixedMath.Create(v.y); }
        public Vector2d(Vector3 v) { x = FixedMath.Create(v.x); y = FixedMath.Create(v.y); }

        public long sqrMagnitude { get { return x.Mul(x) + y.Mul(y); } }
        public long magnitude { get { return sqrMagnitude.Sqrt(); } }

        public static long Distance(Vector2d a, Vector2d b) { return (a - b).magnitude; }

        public Vector3 ToVector3(float z = 0f) { return new Vector3(x.ToFloat(), y.ToFloat(), z); }

        public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.x + b.x, a.y + b.y); }
        public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.x - b.x, a.y - b.y); }
        public static Vector2d operator *(Vector2d a, long f) { return new Vector2d(a.x.Mul(f), a.y.Mul(f)); }
        public static Vector2d operator /(Vector2d a, long f) { return new Vector2d(a.x.Div(f), a.y.Div(f)); }
        public static bool operator ==(Vector2d a, Vector2d b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2d a, Vector2d b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector2d && this == (Vector2d)obj; }
        public override int GetHashCode() { return x.GetHashCode() * 31 + y.GetHashCode(); }
        public override string ToString() { return "(" + x.ToFloat() + ", " + y.ToFloat() + ")"; }
    }
}
