/*
 * Shows a tax deduction as a floating label. Play sets the text and the starting transform, then
 * runs one DOTween sequence: the label rises by rise and scales to one, the text fades over the
 * second half, and the object is switched off at the end.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The godfather's cut flying off a safe's cash card: "-amount" rises from the card, shrinks and fades.
public class GodfatherTaxTrigger : MonoBehaviour
{
    public float duration = 1f;
    public float rise = 1.5f;

    public void Play(int tax, Vector3 position, Vector3 scale)
    {
        Text text = GetComponentInChildren<Text>();
        text.text = "-" + tax;
        // Restores full alpha, since the previous play faded the text to zero.
        text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
        gameObject.SetActive(true);
        transform.position = position;
        transform.localScale = scale;

        Sequence sequence = DOTween.Sequence();
        sequence.Append(transform.DOMove(position + Vector3.up * rise, duration).SetEase(Ease.OutQuad));
        sequence.Insert(0f, transform.DOScale(Vector3.one, duration));
        sequence.Insert(duration * 0.5f, text.DOFade(0f, duration * 0.5f));
        sequence.OnComplete(() => gameObject.SetActive(false));
        sequence.Play();
    }
}
