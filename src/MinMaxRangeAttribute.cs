/*
 * Attribute that carries a min and max float, set only through the constructor. BattleSoundEvent
 * applies it to pitch with 0 to 2.
 */
using System;

public class MinMaxRangeAttribute : Attribute
{
    public float Min { get; private set; }
    public float Max { get; private set; }

    public MinMaxRangeAttribute(float min, float max)
    {
        this.Min = min;
        this.Max = max;
    }
}
