using UnityEngine;

// The layer of floating messages over the menu (UI.ShowMessage): a small pool of FloatingTexts.
public class InfoPanel : MonoBehaviour
{
    public int poolSize = 3;

    public void CreateFloatingTexts()
    {
        GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/FloatingText");
        for (int i = GetComponentsInChildren<FloatingText>(true).Length; i < poolSize; i++)
        {
            GameObject text = Instantiate(prefab, transform, false);
            text.GetComponent<FloatingText>().name = "FloatingText" + i;
            text.GetComponent<CanvasGroup>().alpha = 0f;
        }
    }
}
