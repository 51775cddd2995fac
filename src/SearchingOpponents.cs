using DG.Tweening;
using UnityEngine;

// The "searching for an opponent" overlay; leaving the search shrinks it away and hides it.
public class SearchingOpponents : MonoBehaviour
{
    public float exitTime = 0.3f;

    public void PlayExitAnimation()
    {
        GetComponent<Animator>().SetTrigger("Exit");
        transform.DOScale(Vector3.zero, exitTime).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            transform.localScale = Vector3.one;
        });
    }
}
