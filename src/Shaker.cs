using UnityEngine;

// While enabled, shakes its object in short bursts (a safe that is ready to open).
public class Shaker : MonoBehaviour
{
    public float angle = 8f;
    public float speed = 40f;
    public float shakeTime = 0.5f;
    public float interval = 2f;

    private float time;

    void OnEnable()
    {
        time = 0f;
    }

    void Update()
    {
        time = (time + Time.deltaTime) % interval;
        float z = time < shakeTime ? Mathf.Sin(time * speed) * angle * (1f - time / shakeTime) : 0f;
        transform.localEulerAngles = new Vector3(0f, 0f, z);
    }

    void OnDisable()
    {
        transform.localEulerAngles = Vector3.zero;
    }
}
