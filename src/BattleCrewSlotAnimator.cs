using UnityEngine;

// Wiggles a deck slot while the crew screen waits for the slot a card goes into.
public class BattleCrewSlotAnimator : MonoBehaviour
{
    public float angle = 3f;
    public float speed = 20f;

    private bool animating;
    private float time;

    void Update()
    {
        if (!animating)
        {
            return;
        }
        time += Time.deltaTime;
        transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Sin(time * speed) * angle);
    }

    public void StartAnim()
    {
        animating = true;
        time = 0f;
    }

    public void StopAnim()
    {
        animating = false;
        transform.localEulerAngles = Vector3.zero;
    }
}
