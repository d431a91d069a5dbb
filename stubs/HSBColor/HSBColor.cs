// Stand-in for the community colour script HSBColor: a colour as hue, saturation, brightness and alpha (each 0..1), converted for real.
using UnityEngine;

public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b, float a)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public static HSBColor FromColor(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float chroma = max - min;
        float hue = 0f;
        if (chroma > 0f)
        {
            if (max == color.r)
            {
                hue = (color.g - color.b) / chroma;
            }
            else if (max == color.g)
            {
                hue = 2f + (color.b - color.r) / chroma;
            }
            else
            {
                hue = 4f + (color.r - color.g) / chroma;
            }
            hue /= 6f;
            if (hue < 0f)
            {
                hue += 1f;
            }
        }
        return new HSBColor(hue, max > 0f ? chroma / max : 0f, max, color.a);
    }

    public static Color ToColor(HSBColor hsb)
    {
        float hue = Mathf.Repeat(hsb.h, 1f) * 6f;
        float chroma = hsb.b * hsb.s;
        float x = chroma * (1f - Mathf.Abs(hue % 2f - 1f));
        float r, g, bl;
        switch ((int)hue)
        {
            case 0: r = chroma; g = x; bl = 0f; break;
            case 1: r = x; g = chroma; bl = 0f; break;
            case 2: r = 0f; g = chroma; bl = x; break;
            case 3: r = 0f; g = x; bl = chroma; break;
            case 4: r = x; g = 0f; bl = chroma; break;
            default: r = chroma; g = 0f; bl = x; break;
        }
        float m = hsb.b - chroma;
        return new Color(r + m, g + m, bl + m, hsb.a);
    }

    public Color ToColor()
    {
        return ToColor(this);
    }

    /// <summary>Blends the hue the short way round the wheel; a grey or black end takes the other end's hue.</summary>
    public static HSBColor Lerp(HSBColor from, HSBColor to, float t)
    {
        float h0 = from.h;
        float h1 = to.h;
        if (from.s == 0f || from.b == 0f)
        {
            h0 = h1;
        }
        else if (to.s == 0f || to.b == 0f)
        {
            h1 = h0;
        }
        else if (h1 - h0 > 0.5f)
        {
            h0 += 1f;
        }
        else if (h0 - h1 > 0.5f)
        {
            h1 += 1f;
        }
        return new HSBColor(Mathf.Repeat(Mathf.Lerp(h0, h1, t), 1f), Mathf.Lerp(from.s, to.s, t), Mathf.Lerp(from.b, to.b, t), Mathf.Lerp(from.a, to.a, t));
    }
}
