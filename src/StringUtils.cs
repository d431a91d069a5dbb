using System.Globalization;

/// <summary>
/// Number and time texts for the UI.
/// </summary>
public static class StringUtils
{
    /// <summary>
    /// The number in plain digits: -12 gives "-12".
    /// </summary>
    public static string IntToString(int value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// At least two digits: 5 gives "05".
    /// </summary>
    public static string IntToTwoDigitString(int value)
    {
        return value.ToString("00", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Whole minutes and seconds: 75.6 gives "01:15"; a countdown run past zero gives "00:00".
    /// </summary>
    public static string TimeToMMSS(float seconds)
    {
        int total = (int)System.Math.Floor(System.Math.Max(0f, seconds));
        return IntToTwoDigitString(total / 60) + ":" + IntToTwoDigitString(total % 60);
    }

    /// <summary>
    /// Minutes, seconds and hundredths: 75.6 gives "01:15.60".
    /// </summary>
    public static string TimeToMMSSss(float seconds)
    {
        int hundredths = (int)System.Math.Floor(seconds * 100f);
        return TimeToMMSS(hundredths / 100) + "." + IntToTwoDigitString(hundredths % 100);
    }

    /// <summary>
    /// With thousands separators: 12345 gives "12,345".
    /// </summary>
    public static string FormatIntForUI(int value)
    {
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// FormatIntForUI in an NGUI colour tag, rgbaHex being "RRGGBBAA".
    /// </summary>
    public static string FormatIntForUI_NGUI(int value, string rgbaHex)
    {
        return "[" + rgbaHex + "]" + FormatIntForUI(value) + "[-]";
    }

    /// <summary>
    /// The distance followed by its unit: 120 and "m" give "120m".
    /// </summary>
    public static string DistanceIntToString(int distance, string suffix)
    {
        return IntToString(distance) + suffix;
    }
}
