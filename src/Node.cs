/*
 * Holds coordinates X and Y, a flag bitmask with three mask tests, and a penalty defaulting to
 * 0x010000 (65536).
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Node {	

	public int X;
	public int Y;

	public NodeFlags flags;

    public long penalty = 0x010000;
	public Node () {
	}

	/// <summary>
	/// With flags A|B, HasAny(A|C) is true, IsSet(A|C) false and NotSet(C) true; an empty mask
	/// gives false, true and true.
	/// </summary>
	public Boolean HasAny ( NodeFlags flags ) {
		return    ( (this.flags & flags) != 0 );
	}

	public Boolean IsSet ( NodeFlags flags ) {
		return    ( (this.flags & flags) == flags );
	}

    public Boolean NotSet(NodeFlags flags)
    {
        return ((this.flags & flags) == 0);
    }

	public override string ToString () {		
		return "x: "+X+" y: "+Y+" flags: "+flags;
	}
}
