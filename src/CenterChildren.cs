/*
 * Align adds up the widths of the active RectTransform children with spacing between them, then
 * places them left to right starting at minus half of that total.
 */
using UnityEngine;

// Lays its active children out in a row centred on itself, by their widths.
public class CenterChildren : MonoBehaviour
{
    public float spacing = 5f;

    public void Align()
    {
        // Starting at -spacing leaves n-1 gaps for n children: widths 100 and 50 with spacing 5
        // give 155.
        float width = -spacing;
        foreach (Transform child in transform)
        {
            RectTransform rect = child as RectTransform;
            if (rect != null && child.gameObject.activeSelf)
            {
                width += rect.sizeDelta.x + spacing;
            }
        }

        float x = -width / 2f;
        foreach (Transform child in transform)
        {
            RectTransform rect = child as RectTransform;
            if (rect != null && child.gameObject.activeSelf)
            {
                // Adding width times pivot.x moves from the left edge to the pivot point, so
                // children line up whatever their pivot.
                rect.anchoredPosition = new Vector2(x + rect.sizeDelta.x * rect.pivot.x, rect.anchoredPosition.y);
                x += rect.sizeDelta.x + spacing;
            }
        }
    }
}
