using System;

// What a grid Node is; flags combine. The game names no flag but None.
[Flags]
public enum NodeFlags
{
    None = 0
}
