/*
 * Turns and shifts the camera so the view is oriented for a given player. Rotate sets a z rotation
 * from the player id, and Offset moves the camera along x or y by cameraOffset for the team id
 * that GameUtil returns. RotateCameraForPlayer applies both. ZoomCamera tweens the orthographic
 * size with DOTween.
 */
using UnityEngine;
using DG.Tweening;

public class CameraManager : MonoBehaviour
{
    public float targetFOV = 17;
    public float cameraOffset = 2.0f;

    public float playerRotation = 180.0f;

    public void RotateCameraForPlayer(int playerId, MatchController.GameType type)
    {
        Rotate(playerId, type);
        Offset(playerId, type);
    }

    public void Offset(int playerId, MatchController.GameType type)
    {
        // The switch uses the team id from GameUtil, not the raw player id. Id 1 moves the camera
        // to +x, 2 to -y, 3 to -x, and any other id to +y.
        playerId = GameUtil.Instance.GetTeamIdForCamera(playerId, type);
        switch (playerId)
        {
            case 1:
            {
                transform.position = new Vector3(cameraOffset, transform.position.y, transform.position.z);
            }
            break;

            case 2:
            {
                transform.position = new Vector3(transform.position.x, -cameraOffset, transform.position.z);
            }
            break;

            case 3:
            {
                transform.position = new Vector3(-cameraOffset, transform.position.y, transform.position.z);
            }
            break;

            default:
            {
                transform.position = new Vector3(transform.position.x, cameraOffset, transform.position.z);
            }
            break;
        }
    }

    public void Rotate(int playerId, MatchController.GameType type)
    {
        // In Coop, player 2 shares the angle of player 1 and player 3 shares the angle of player
        // 0.
        if (type == MatchController.GameType.Coop)
        {
            if (playerId == 2)
            {
                playerId = 1;
            }

            if (playerId == 3)
            {
                playerId = 0;
            }
        }

        // For example, with playerRotation 180, player 1 gives a z angle of 180 and player 0 gives
        // 360.
        transform.rotation = Quaternion.Euler(0.0f, 0.0f, 360.0f - playerRotation * playerId);
        MapObject.ResetDepthVector();
    }

    public static Vector2 RotateVector(Vector2 vector)
    {
        // Uses the main camera's current z Euler angle, so the result follows any rotation set by
        // Rotate.
        return vector.Rotate(Camera.main.transform.rotation.eulerAngles.z);
    }

    /// <summary>
    /// The value is passed to DOOrthoSize, so it is an orthographic size, not a field of view.
    /// </summary>
    public void ZoomCamera(float targetFov, float time, Ease easeType)
    {
        gameObject.GetComponent<Camera>().DOOrthoSize(targetFov, time).SetEase(easeType);
    }
}
