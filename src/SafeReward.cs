/*
 * Named reward keys; each getter returns a new instance whose Value keys Safe.Open's reward
 * dictionary.
 */
using UnityEngine;

public class SafeReward {
	public string Value { get; set; }

	private SafeReward(string value) {
		this.Value = value;
	}

	public static SafeReward Cash {
		get {
			return new SafeReward("Cash");
		}
	}

	public static SafeReward Chips {
		get {
			return new SafeReward("Chips");
		}
	}
}
