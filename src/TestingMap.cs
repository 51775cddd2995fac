/*
 * Picks the field background from the saved map index and puts that sprite on this object's
 * SpriteRenderer.
 */
using UnityEngine;

public class TestingMap : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		int index = PlayerPrefs.GetInt("mapIndex", 0);

		string name = string.Empty;

		switch (index)
		{
		case 0:
			name = "gameField";
			break;
		case 1:
			name = "ChinaTown";
			break;
		// Unknown indexes get the same sprite as index 0.
		default:
			name = "gameField";
			break;
		}
		GetComponent<SpriteRenderer>().sprite = GSResources.Load<Sprite>("Textures/misc/GameField/" + name);
	}
}
