using System;

// A range of floats set in the inspector (see MinMaxRangeAttribute).
[Serializable]
public struct RangedFloat
{
    public float minValue;
    public float maxValue;
}
