/*
 * Deactivates its object after autoDisableSeconds of being enabled. OnEnable resets the timer, so
 * each activation gets the full time.
 */
using UnityEngine;

public class SpinnerAutoDisable : MonoBehaviour {

	private float timer;
	public float autoDisableSeconds = 40f;

	void Update () {
		timer += Time.deltaTime;
		if (timer >= autoDisableSeconds) {
			this.gameObject.SetActive (false);
		}
	}

	void OnEnable () {
		timer = 0f;
	}
}
