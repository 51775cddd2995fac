/*
 * Tells a quick tap from a long press by how long the pointer stays down, timed in Update. A
 * release before holdTime invokes onClick; holding past it starts a long press, sends a 0 to 1
 * pressure value every frame and ends the press on release or exit. Optional Animator triggers
 * follow enter, exit and press.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PressureButton : MonoBehaviour,
	IPointerDownHandler, 
	IPointerEnterHandler, 
	IPointerExitHandler, 
	IPointerUpHandler {

	public string normalTrigger;
	public string highlightedTrigger;
	public string pressedTrigger;

	/// <summary>
	/// Long press begins once time reaches this many seconds.
	/// </summary>
	[SerializeField]
	[Tooltip("How long must pointer be down on this object to trigger a long press")]
	private float holdTime = 0.2f;

	public UnityEvent onClick = new UnityEvent();
	public UnityEvent onLongPressStart = new UnityEvent();
	public UnityEvent onLongPressEnd = new UnityEvent();
	[System.Serializable] 
	public class PressureEvent : UnityEvent<float> { }

	[SerializeField]
	public PressureEvent onLongPressUpdate = new PressureEvent();

	/// <summary>
	/// Seconds since pointer down, advanced only while isPressed.
	/// </summary>
	private float time;
	private bool isPressed;
	private bool isLongPressStartInvoked;

	public void OnPointerEnter(PointerEventData eventData) {
		if (highlightedTrigger.Length > 0) 	GetComponent<Animator>().SetTrigger(highlightedTrigger);
	}

	public void OnPointerDown(PointerEventData eventData) {
		time = 0;
		isLongPressStartInvoked = false;
		isPressed = true;
	}

	public void OnPointerUp(PointerEventData eventData) {
		// With holdTime 0.2, a 0.15 second press clicks, while a 0.3 second press ends the long
		// press instead.
		if (time < holdTime) {
			onClick.Invoke();

			if (pressedTrigger.Length > 0)  GetComponent<Animator>().SetTrigger(pressedTrigger);
		} else {
			if (isLongPressStartInvoked) {
				onLongPressEnd.Invoke();
			}
		}
		isPressed = false;
	}

	public void OnPointerExit(PointerEventData eventData) {
		if (normalTrigger.Length > 0) 	GetComponent<Animator>().SetTrigger(normalTrigger);

		// Leaving the button ends any long press that started and stops timing.
		if (isLongPressStartInvoked) {
			onLongPressEnd.Invoke();
		}

		isPressed = false;
		isLongPressStartInvoked = false;
	}

	void Update()
	{
		if (!isPressed) {
			return;
		}
		time += Time.deltaTime;

		if (time >= holdTime) {
			if (!isLongPressStartInvoked) {
				onLongPressStart.Invoke();
				isLongPressStartInvoked = true;
			} 

			var pressure = 1f;

			// Device touch pressure is divided by its maximum; without it, pressure follows hold
			// time capped at 1, so it starts at holdTime, e.g. 0.2, and reaches 1 after a second.
			if (Input.touchPressureSupported && Input.touchCount > 0) {
				var touch = Input.GetTouch(0);
				pressure = touch.pressure / Input.GetTouch(0).maximumPossiblePressure;
			} else  {
				pressure = Mathf.Min(time, 1f);
			}

			Debug.Log("Invoking Update " + pressure);

			onLongPressUpdate.Invoke(pressure);
		}
	}
}
