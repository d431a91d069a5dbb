using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared yield instructions for coroutines.
/// </summary>
public static class Yielders
{
    private static Dictionary<float, WaitForSeconds> secondsCache = new Dictionary<float, WaitForSeconds>();

    /// <summary>
    /// Waits for the end of the frame.
    /// </summary>
    public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();

    /// <summary>
    /// A cached WaitForSeconds (scaled time).
    /// </summary>
    public static WaitForSeconds Seconds(float seconds)
    {
        WaitForSeconds wait;
        if (!secondsCache.TryGetValue(seconds, out wait))
        {
            wait = new WaitForSeconds(seconds);
            secondsCache.Add(seconds, wait);
        }
        return wait;
    }

    /// <summary>
    /// Waits for seconds of real time, whatever the time scale.
    /// </summary>
    public static IEnumerator WaitForRealTime(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
    }

    /// <summary>
    /// Waits until InGameTime has advanced by seconds.
    /// </summary>
    public static IEnumerator WaitForInGameTime(float seconds)
    {
        float end = InGameTime.time + seconds;
        while (InGameTime.time < end)
        {
            yield return null;
        }
    }
}
