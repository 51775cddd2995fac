/*
 * Deactivates the GameObject it sits on when SelfDisable is called.
 */
using UnityEngine;

public class SelfDisableTrigger : MonoBehaviour
{
    public void SelfDisable()
    {
        gameObject.SetActive(false);
    }
}
