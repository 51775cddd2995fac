// Stand-in for the Lockstep framework's FixedNumberAttribute: marks a long field as fixed point (inspector only, no behaviour).
using System;

namespace Lockstep
{
    public class FixedNumberAttribute : Attribute
    {
        public FixedNumberAttribute() { }
        public FixedNumberAttribute(bool timescaled, bool ranged, long min, long max) { }
    }
}
