using System;

// What a grid Node is: flags combine.
[Flags]
public enum NodeFlags
{
    None = 0,
    Walkable = 1 << 0,
    Blocked = 1 << 1,
    Placeable = 1 << 2
}
