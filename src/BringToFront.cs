/*
 * Makes the object its parent's last child each time it is enabled.
 */
using UnityEngine;

public class BringToFront : MonoBehaviour
{
	private void OnEnable()
	{
		base.transform.SetAsLastSibling();
	}
}
