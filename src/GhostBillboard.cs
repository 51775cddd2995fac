using UnityEngine;

// The info billboard of a dragged card's ghost (prefab "Prefabs/UI/GhostBillboard"): the end of its "Released"
// clip removes the whole ghost, the played card's preview.
public class GhostBillboard : MonoBehaviour
{
    private void OnReleased()
    {
        Destroy(transform.parent.gameObject);
    }
}
