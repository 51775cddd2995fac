/*
 * Shows or hides one payline and dims it. Each line segment is set to white at half or full alpha,
 * while the number mask keeps its colour and changes only alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotLine : MonoBehaviour {

	public bool isTransparent;

	private GameObject lineObjects;
	private GameObject lineNumber;

	// Use this for initialization
	void Awake () {

		lineObjects = transform.Find("LineObjects").gameObject;
		lineNumber = transform.Find("NumberColorMask").gameObject;
		this.SetTransparent(this.isTransparent);
	}

	public void Show(){
		gameObject.SetActive(true);
	}

	public void Hide(){
		gameObject.SetActive(false);
	}

	public void SetTransparent(bool transparent) {

		foreach (Transform t in lineObjects.transform)
		{
			t.gameObject.GetComponent<SkewImage>().color = new Color(1f, 1f, 1f, transparent?0.5f:1f);
		}

		Image image = lineNumber.GetComponent<Image>();
		Color color = image.color;
		color.a = transparent?0.5f:1f;
		image.color = color;
	}

	public float GetVerticalPosition()
	{
		// Anchored y of the number mask, read as the line's vertical position.
		return this.lineNumber.GetComponent<RectTransform>().anchoredPosition.y;
	}
}
