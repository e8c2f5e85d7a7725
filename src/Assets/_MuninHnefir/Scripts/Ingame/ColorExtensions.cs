/*
 * Converts between Color and HSV with hue, saturation and value all in 0..1. ToHSV works from the
 * largest and smallest channel, and HSV.ToColor rebuilds the channels from one of six hue sectors.
 * For example, (1, 0.5, 0) gives hue 0.5 / 6 ≈ 0.083, saturation 1 and value 1, and ToColor turns
 * that back into (1, 0.5, 0). Alpha passes through unchanged.
 */
using UnityEngine;

/// <summary>
/// Colour conversions: RGB to HSV (hue, saturation and value in 0..1) and back.
/// </summary>
public static class ColorExtensions
{
    public class HSV
    {
        public float Hue;
        public float Saturation;
        public float Value;
        public float Alpha = 1f;

        public Color ToColor()
        {
            // Hue wraps, so 1.25 acts as 0.25. Scaled by six, its whole part picks the sector and
            // its fraction f the place inside it.
            float h = Mathf.Repeat(Hue, 1f) * 6f;
            float s = Mathf.Clamp01(Saturation);
            float v = Mathf.Clamp01(Value);
            int sector = Mathf.FloorToInt(h) % 6;
            float f = h - Mathf.FloorToInt(h);
            float p = v * (1f - s);
            float q = v * (1f - s * f);
            float t = v * (1f - s * (1f - f));

            switch (sector)
            {
                case 0: return new Color(v, t, p, Alpha);
                case 1: return new Color(q, v, p, Alpha);
                case 2: return new Color(p, v, t, Alpha);
                case 3: return new Color(p, q, v, Alpha);
                case 4: return new Color(t, p, v, Alpha);
                default: return new Color(v, p, q, Alpha);
            }
        }
    }

    public static HSV ToHSV(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float delta = max - min;

        // Greys, where all channels match, keep hue 0 and get saturation 0.
        float hue = 0f;
        if (delta > 0f)
        {
            // Repeat keeps a red-peak hue non-negative: (1, 0, 0.5) gives -0.5, which wraps to
            // 5.5.
            if (max == color.r)
                hue = Mathf.Repeat((color.g - color.b) / delta, 6f);
            else if (max == color.g)
                hue = (color.b - color.r) / delta + 2f;
            else
                hue = (color.r - color.g) / delta + 4f;
        }

        return new HSV
        {
            Hue = hue / 6f,
            Saturation = max > 0f ? delta / max : 0f,
            Value = max,
            Alpha = color.a
        };
    }
}
