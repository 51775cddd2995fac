/*
 * Shows a match-end message: ShowMatchResult instantiates the banner prefab under the scene's
 * Canvas, and Show sets its text, pops it in by scale and schedules its destruction.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The banner over the battlefield when a match ends ("You won!", ...), gone after its duration.
public class MatchResultNotification : MonoBehaviour
{
    public static void ShowMatchResult(string message, float duration)
    {
        GameObject canvas = GameObject.Find("Canvas");
        GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/Battle/MatchResultNotification");
        GameObject instance = Instantiate(prefab, canvas.transform, false);
        instance.GetComponent<MatchResultNotification>().Show(message, duration);
    }

    private void Show(string message, float duration)
    {
        GetComponentInChildren<Text>().text = message;
        transform.localScale = Vector3.zero;
        // Starts at zero scale and grows to full size over 0.3 seconds; OutBack overshoots a
        // little before settling.
        transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
        Destroy(gameObject, duration);
    }
}
