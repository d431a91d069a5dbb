// Stand-in for the Google Analytics for Unity client (GoogleAnalyticsV4, EventHitBuilder): sends nothing, writes each hit to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoogleAnalyticsV4
{
    private static GoogleAnalyticsV4 instance;

    public static GoogleAnalyticsV4 getInstance()
    {
        // In this stub the instance is made on first call as a plain object; in the Google
        // Analytics plugin, GoogleAnalyticsV4 is a MonoBehaviour component set up in the scene.
        return instance ?? (instance = new GoogleAnalyticsV4());
    }

    public void StartSession()
    {
        Debug.Log("[Analytics] session started");
    }

    public void LogEvent(EventHitBuilder builder)
    {
        Debug.Log(builder.ToString());
    }
}

/// <summary>
/// An event hit: category, action, label, value, and custom dimensions and metrics by index.
/// </summary>
public class EventHitBuilder
{
    private string category = "";
    private string action = "";
    private string label = "";
    private long value;
    private readonly Dictionary<int, string> customDimensions = new Dictionary<int, string>();
    private readonly Dictionary<int, string> customMetrics = new Dictionary<int, string>();

    public EventHitBuilder SetEventCategory(string category)
    {
        this.category = category;
        return this;
    }

    public EventHitBuilder SetEventAction(string action)
    {
        this.action = action;
        return this;
    }

    public EventHitBuilder SetEventLabel(string label)
    {
        this.label = label;
        return this;
    }

    public EventHitBuilder SetEventValue(long value)
    {
        this.value = value;
        return this;
    }

    public EventHitBuilder SetCustomDimension(int index, string value)
    {
        customDimensions[index] = value;
        return this;
    }

    public EventHitBuilder SetCustomMetric(int index, string value)
    {
        customMetrics[index] = value;
        return this;
    }

    public Dictionary<int, string> GetCustomDimensions()
    {
        return customDimensions;
    }

    public Dictionary<int, string> GetCustomMetrics()
    {
        return customMetrics;
    }

    public override string ToString()
    {
        return string.Format("[Analytics] event {0}/{1}/{2} value {3} dimensions [{4}] metrics [{5}]",
            category, action, label, value, Join(customDimensions), Join(customMetrics));
    }

    private static string Join(Dictionary<int, string> values)
    {
        return string.Join(", ", values.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
    }
}
