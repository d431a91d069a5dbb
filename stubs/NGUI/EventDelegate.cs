// Stand-in for NGUI (EventDelegate): lists of callbacks that a widget runs when its value changes or it is clicked;
// a callback is a code delegate, or one wired in a prefab (a target component, a method name and an optional object
// argument, called by reflection).
using System;
using System.Collections.Generic;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    protected Callback mCallback;

    public UnityEngine.MonoBehaviour target;
    public string methodName;
    public UnityEngine.Object argument;

    public EventDelegate()
    {
    }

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
            else if (del.target != null && !string.IsNullOrEmpty(del.methodName))
            {
                System.Reflection.MethodInfo m = UnityEngine.Messages.Find(del.target.GetType(), del.methodName, del.argument);
                if (m != null)
                    m.Invoke(del.target, m.GetParameters().Length == 0 ? null : new object[] { del.argument });
            }
        }
    }
}
