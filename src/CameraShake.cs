/*
 * Shakes the camera's position with DOTween, using either preset strengths from the inspector or
 * explicit values. Pressing T triggers the Small preset and Y the Big preset. Starting a new shake
 * first completes any shake still running. Each shake restores the position captured at its start
 * when it ends.
 */
using DG.Tweening;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    [HideInInspector]
    public Vector3 initialCameraPosition;
    public CameraShakeSettings[] shakeSettings;

    private Tweener shakeTween;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            ShakeCamera(ShakeType.Small);
        }

        if (Input.GetKeyDown(KeyCode.Y))
        {
            ShakeCamera(ShakeType.Big);
        }
    }

    public void ShakeCamera(ShakeType type)
    {
        // shakeSettings needs at least two entries: index 0 for Small and 1 for Big. An unhandled
        // type logs an error and falls back to index 0.
        CameraShakeSettings desiredSettings = shakeSettings[0];
        
        switch (type)
        {
            case ShakeType.Small:
                {
                    desiredSettings = shakeSettings[0];
                }
                break;

            case ShakeType.Big:
                {
                    desiredSettings = shakeSettings[1];
                }
                break;

            default:
                {
                    Debug.LogError("ShakeType not implemented.");
                }
                break;
        }

        ShakeCamera(desiredSettings.duration, desiredSettings.strength, desiredSettings.vibrato);
    }

    public void ShakeCamera(float duration, float strength, int vibrato, float randomness = 90.0f)
    {
        // Completing the running tween fires its OnComplete, which puts the camera back at its old
        // start position before the new start is captured. Without this, the new shake would start
        // from an offset point.
        if (shakeTween != null && shakeTween.IsPlaying())
        {
            shakeTween.Complete();
        }

        initialCameraPosition = transform.position;
        // snapping is false and fadeOut is true, so the shake eases out toward the end.
        shakeTween = transform.DOShakePosition(duration, strength, vibrato, randomness, false, true)
                        .OnComplete(() =>
                        {
                            transform.position = initialCameraPosition;
                        });
    }

    [System.Serializable]
    public struct CameraShakeSettings
    {
        [SerializeField]
        public float strength;
        [SerializeField]
        public float duration;
        [SerializeField]
        public int vibrato;
    }

    public enum ShakeType
    {
        Small, Big
    }
}
