/*
 * Copies the main camera's local rotation onto this object on Awake and every frame.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private void Awake()
    {
        transform.localRotation = Camera.main.transform.localRotation;
    }

    void Update()
    {
        transform.localRotation = Camera.main.transform.localRotation;
    }
}
