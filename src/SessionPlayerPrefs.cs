/*
 * Offers a player-prefs store for the session, passing every typed and generic read, write and
 * clear to an inner DefaultPlayerPrefs built with null arguments and a null storage provider. The
 * class holds no values itself, so what is kept and for how long depends entirely on that inner
 * object.
 */
using UnityEngine;
using GARNOVO;


public class SessionPlayerPrefs : BasePlayerPrefs<SessionPlayerPrefs>, IPlayerPrefs
{
    #region System

    protected DefaultPlayerPrefs playerPrefs;

    public SessionPlayerPrefs()
    {
        playerPrefs = DefaultPlayerPrefs.CreatePrefs(null, null) as DefaultPlayerPrefs;
        playerPrefs.SetStorageProvider(null);
    }

    ~SessionPlayerPrefs()
    {
        OnApplicationQuit();
    }

    /// <summary>
    /// Skips the call when the inner prefs are missing.
    /// </summary>
    public void OnApplicationExit()
    {
        if (playerPrefs != null)
        {
            playerPrefs.OnApplicationExit();
        }
    }

    public override void SaveData()
    {
        playerPrefs.SavePrefs(null);
    }

    #endregion


    public void SetGenericValue<T>(string key, T value)
    {
        playerPrefs.SetValue<T>(key, value);
    }

    public T GetGenericValue<T>(string key, T defaultValue)
    {
        return playerPrefs.GetValue<T>(key, defaultValue);
    }

    /// <summary>
    /// Removes every key through the inner prefs.
    /// </summary>
    public override void Reset()
    {
        playerPrefs.ClearAllKeys();
    }


    public override void Set(string key, int value)
    {
        playerPrefs.Set(key, value);
    }

    public override void Set(string key, float value)
    {
        playerPrefs.Set(key, value);
    }

    public override void Set(string key, bool value)
    {
        playerPrefs.Set(key, value);
    }

    public override void Set(string key, string value)
    {
        playerPrefs.Set(key, value);
    }


    /// <summary>
    /// When callers omit the default, these overloads pass 0, 0, false or the empty string to the
    /// inner prefs.
    /// </summary>
    public override int Get(string key, int defaultValue = 0)
    {
        return playerPrefs.Get(key, defaultValue);
    }

    public override float Get(string key, float defaultValue = 0)
    {
        return playerPrefs.Get(key, defaultValue);
    }

    public override bool Get(string key, bool defaultValue = false)
    {
        return playerPrefs.Get(key, defaultValue);
    }

    public override string Get(string key, string defaultValue = "")
    {
        return playerPrefs.Get(key, defaultValue);
    }
}
