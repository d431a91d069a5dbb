/*
 * Provides one shared store of typed key/value settings. Static Set, Get, Save and ResetData calls
 * forward to the virtual overloads of a single instance, and a subclass T overrides those
 * overloads. The constraint T : BasePlayerPrefs<T>, new() lets the static getter build the
 * concrete subclass itself. Every Set and Get goes through instance and creates the object on
 * first use. Save and ResetData check instanceAvailable first, so they never create one.
 */
using UnityEngine;

public class BasePlayerPrefs<T> where T : BasePlayerPrefs<T>, IPlayerPrefs, new()
{
    protected static BasePlayerPrefs<T> mInstance;

    protected BasePlayerPrefs()
    {
        // The first instance made becomes the singleton.
        if (mInstance == null)
        {
            // This also runs for the object the getter builds, so mInstance gets the same
            // reference twice: once here and once in the getter's assignment.
            instance = this;
        }
    }

    public static BasePlayerPrefs<T> instance
    {
        get
        {
            if (mInstance == null)
            {
                // The new() constraint guarantees that T has a parameterless constructor. If T
                // overrides none of the virtual members, the first Get or Set still throws.
                mInstance = new T();
            }
            return mInstance;
        }
        protected set
        {
            mInstance = value;
        }
    }

    public static bool instanceAvailable
    {
        get
        {
            return (mInstance != null);
        }
    }

    /// <summary>
    /// On finalization the object saves through OnApplicationQuit. Save returns at once if
    /// mInstance has already been cleared.
    /// </summary>
    ~BasePlayerPrefs()
    {
        OnApplicationQuit();
    }

    public void OnApplicationQuit()
    {
        Save();
    }

    public static void Save()
    {
        // Returning here keeps a save request from building a new, empty instance just to save it.
        if (!instanceAvailable)
        {
            return;
        }

        instance.SaveData();
    }

    public static void SetInt(string key, int value)
    {
        // Overload resolution on the value's static type picks Set(string, int). Each typed
        // wrapper, Get included, reaches its matching virtual overload the same way.
        instance.Set(key, value);
    }

    public static void SetFloat(string key, float value)
    {
        instance.Set(key, value);
    }

    public static void SetBool(string key, bool value)
    {
        instance.Set(key, value);
    }

    public static void SetString(string key, string value)
    {
        instance.Set(key, value);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return instance.Get(key, defaultValue);
    }

    public static float GetFloat(string key, float defaultValue = 0)
    {
        return instance.Get(key, defaultValue);
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        return instance.Get(key, defaultValue);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return instance.Get(key, defaultValue);
    }

    public static void ResetData()
    {
        // As with Save, a reset with no live instance does nothing, rather than creating one to
        // reset.
        if (!instanceAvailable)
        {
            return;
        }

        instance.Reset();
    }

    /// <summary>
    /// Every virtual member below throws in the base class, so a subclass must override each one it
    /// expects to be called.
    /// </summary>
    public virtual void SaveData()
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual void Set(string key, int value)
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual void Set(string key, float value)
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual void Set(string key, bool value)
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual void Set(string key, string value)
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual int Get(string key, int defaultValue = 0)
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual float Get(string key, float defaultValue = 0)
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual bool Get(string key, bool defaultValue = false)
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual string Get(string key, string defaultValue = "")
    {
      throw new System.NotImplementedException("Not implemented");
    }

    public virtual void Reset()
    {
        throw new System.NotImplementedException("Not implemented");
    }
}
