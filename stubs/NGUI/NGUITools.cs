// Stand-in for NGUI (NGUITools, NGUIMath, NGUIText): the helper functions the game calls.
using System.Globalization;
using UnityEngine;

public static class NGUITools
{
    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
            comp = go.AddComponent<T>();
        return comp;
    }

    /// <summary>The project renders in gamma colour space, so colours pass through unchanged.</summary>
    public static Color GammaToLinearSpace(Color c)
    {
        return c;
    }
}

public static class NGUIMath
{
    /// <summary>Turns a pixel rectangle (y running down from the top) into texture coordinates (y running up).</summary>
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        if (width == 0 || height == 0)
            return rect;
        return new Rect(rect.xMin / width, 1f - rect.yMax / height, rect.width / width, rect.height / height);
    }
}

public static class NGUIText
{
    /// <summary>"RRGGBB" hex of the colour, for [RRGGBB]…[-] markup.</summary>
    public static string EncodeColor(Color c)
    {
        Color32 c32 = c;
        return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
    }

    /// <summary>Reads "RRGGBB" or "RRGGBBAA" hex at offset; white for anything else.</summary>
    public static Color ParseColor(string text, int offset = 0)
    {
        Color32 c = new Color32(255, 255, 255, 255);
        if (text == null || text.Length - offset < 6)
            return c;
        int digits = text.Length - offset >= 8 && IsHex(text.Substring(offset, 8)) ? 8 : 6;
        string hex = text.Substring(offset, digits);
        if (!IsHex(hex))
            return c;
        c.r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        c.g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        c.b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        if (digits == 8)
            c.a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        return c;
    }

    static bool IsHex(string s)
    {
        foreach (char ch in s)
        {
            if (!System.Uri.IsHexDigit(ch))
                return false;
        }
        return true;
    }
}
