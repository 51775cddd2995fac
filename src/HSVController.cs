/*
 * Recolours the attached Image by turning its base colour into hue, saturation and value, adding
 * the hue offset, scaling the other two, and turning the result back into RGB. SetHSV stores the
 * adjustment and applies it once. With CycleHue on, Update advances the hue every frame and
 * applies it again. Apply records the Image's colour only on its first call, so every later
 * recolour starts from that colour and the changes do not stack.
 */
using UnityEngine;
using UnityEngine.UI;

// Shifts the colour of its graphic in HSV: hue turned by hue (0..1), saturation and value scaled.
// With CycleHue the hue turns continuously (the slot machine's glowing buttons).
public class HSVController : MonoBehaviour
{
    public bool CycleHue;
    public float cycleSpeed = 0.5f;

    private float hue;
    private float saturation = 1f;
    private float value = 1f;
    private Graphic graphic;
    private Color baseColor;

    void Update()
    {
        if (CycleHue)
        {
            // The % 1f wraps the hue, so 0.98 plus 0.04 gives 0.02. A cycleSpeed of 0.5 turns the
            // hue through one full circle every 2 seconds.
            hue = (hue + Time.deltaTime * cycleSpeed) % 1f;
            Apply();
        }
    }

    public void SetHSV(float h, float s, float v)
    {
        hue = h;
        saturation = s;
        value = v;
        Apply();
    }

    // The graphic's own colour is taken on first use (SetHSV may come before the object is shown).
    private void Apply()
    {
        if (graphic == null)
        {
            graphic = GetComponent<Image>();
            baseColor = graphic.color;
        }
        float h, s, v;
        float max = Mathf.Max(baseColor.r, baseColor.g, baseColor.b);
        float delta = max - Mathf.Min(baseColor.r, baseColor.g, baseColor.b);
        v = max;
        s = max > 0f ? delta / max : 0f;
        if (delta <= 0f)
        {
            h = 0f;
        }
        else if (max == baseColor.r)
        {
            // Adding 6 and taking % 6 keeps the hue positive when g is below b. For example, (0 -
            // 0.5) / 1 + 6 = 5.5, and 5.5 / 6 gives about 0.92.
            h = ((baseColor.g - baseColor.b) / delta + 6f) % 6f / 6f;
        }
        else if (max == baseColor.g)
        {
            h = ((baseColor.b - baseColor.r) / delta + 2f) / 6f;
        }
        else
        {
            h = ((baseColor.r - baseColor.g) / delta + 4f) / 6f;
        }
        // Clamp01 keeps the scaled saturation and value inside 0..1 even when the factors are
        // above 1.
        graphic.color = FromHSV((h + hue) % 1f, Mathf.Clamp01(s * saturation), Mathf.Clamp01(v * value), baseColor.a);
    }

    private static Color FromHSV(float h, float s, float v, float a)
    {
        float sector = h * 6f;
        // A hue of exactly 1 gives sector 6, and % 6 folds it back to sector 0, which is red.
        int i = Mathf.FloorToInt(sector) % 6;
        float f = sector - Mathf.Floor(sector);
        float p = v * (1f - s);
        float q = v * (1f - s * f);
        float t = v * (1f - s * (1f - f));
        switch (i)
        {
            case 0: return new Color(v, t, p, a);
            case 1: return new Color(q, v, p, a);
            case 2: return new Color(p, v, t, a);
            case 3: return new Color(p, q, v, a);
            case 4: return new Color(t, p, v, a);
            default: return new Color(v, p, q, a);
        }
    }
}
