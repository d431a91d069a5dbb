// Stand-in for NGUI (EventDelegate): lists of callbacks that a widget runs when its value changes.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    protected Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    /// <summary>Adds the callback unless it is already in the list.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
            return null;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].mCallback == callback)
                return list[i];
        }
        EventDelegate del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
            return false;
        return list.RemoveAll(d => d.mCallback == callback) > 0;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del.mCallback != null)
                del.mCallback();
        }
    }
}
