/*
 * Animates a UI Text from its current number to a target over a set time, tinting it on the way.
 * AddValue and SubtractValue only reset the shared fields and start a coroutine if none of that
 * kind is running. A call made during an animation therefore restarts the running loop from the
 * new start toward the new target.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TextIncrementer : MonoBehaviour {

	public Color incrementingColor;
	public Color decrementingColor;

	Text label;

	string format;

	float initialValue;
	float duration;
	float currentValue;
	float finalValue;
	float timeElapsed;

	bool isIncrementing;
	bool isDecrementing;

	public void SetCurrentValue(float value) {
		currentValue = value;
	}

	public void SubtractValue(Text text, float val, float duration, string format = null) {
		label = text;
		finalValue = val;
		// Starts from the floored value, so 10.7 counts from 10.
		initialValue = Mathf.Floor(currentValue);
		this.duration = duration;
		this.format = format;
		timeElapsed = 0.0f;
		if (!isDecrementing) {
			StartCoroutine(DecrementValue());
		}
	}

	public void AddValue(Text text, float val, float duration, string format = null) {
		label = text;
		finalValue = val;
		initialValue = Mathf.Floor(currentValue);
		this.duration = duration;
		this.format = format;
		timeElapsed = 0.0f;
		if (!isIncrementing) {
			StartCoroutine(IncrementValue());
		}
	}

	IEnumerator IncrementValue() {
		isIncrementing = true;
		label.text = initialValue.ToString();
		Color initialColor = label.color;
		// If the target is not above the current value, the loop is skipped and the label just
		// shows the start value.
		while (currentValue < finalValue) {
			timeElapsed += Time.deltaTime;
			// Lerp clamps its fraction at 1, so the value reaches the target once the duration
			// passes. Adding 10 to 20 over 2 s shows 15 after 1 s.
			currentValue = Mathf.Floor(Mathf.Lerp(initialValue, finalValue, timeElapsed / duration));
			label.color = Color.Lerp(incrementingColor, initialColor, timeElapsed / duration);
			label.text = currentValue.ToString(format);
			yield return new WaitForEndOfFrame();
		}
		// The final text ignores the format string.
		label.text = currentValue.ToString();
		label.color = initialColor;
		isIncrementing = false;
		CenterChildren centerChildrenComponent = label.GetComponentInParent<CenterChildren>();
		if(centerChildrenComponent != null) {
			centerChildrenComponent.Align();
		}
		yield return null;
	}

	IEnumerator DecrementValue() {
		isDecrementing = true;
		label.text = initialValue.ToString();
		Color initialColor = label.color;
		while (currentValue > finalValue) {
			timeElapsed += Time.deltaTime;
			currentValue = Mathf.Floor(Mathf.Lerp(initialValue, finalValue, timeElapsed / duration));
			label.color = Color.Lerp(decrementingColor, initialColor, timeElapsed / duration);
			label.text = currentValue.ToString(format);
			yield return new WaitForEndOfFrame();
		}
		label.text = currentValue.ToString();
		label.color = initialColor;
		isDecrementing = false;
		yield return null;
	}

	/// <summary>
	/// Reset both flags so the next Add or Subtract call starts a new coroutine.
	/// </summary>
	void OnDisable() {
		isIncrementing = false;
		isDecrementing = false;
		if(label) {
			label.color = Color.white;
		}
		
	}
}
