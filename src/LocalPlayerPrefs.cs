/*
 * Keeps typed key-value settings in a GARNOVO DefaultPlayerPrefs object that is given a
 * LocalStorageProvider when this instance is constructed. Each typed Set and Get overload forwards
 * to SetGenericValue or GetGenericValue, which pass the key, value and default straight to that
 * object. Saving and clearing are likewise delegated to it.
 */
using UnityEngine;
using System;
using GARNOVO;
using GARNOVO.Storage;

public class LocalPlayerPrefs : BasePlayerPrefs<LocalPlayerPrefs>, IPlayerPrefs
{
    protected GARNOVO.DefaultPlayerPrefs playerPrefs;

    [Tooltip("Name of the file to store the data")]
    [SerializeField]
    protected string subDirName = string.Empty;

    [NonSerialized]
    protected string path;

    [Tooltip("Name of the file to store the data")]
    [SerializeField]
    protected string fileName = "localData.pref";

    public LocalPlayerPrefs()
    {
        // Field initializers run before a constructor body, so the subdirectory and file name used
        // here are the initializer values (an empty subdirectory and "localData.pref").
        playerPrefs = GARNOVO.DefaultPlayerPrefs.CreatePrefs(subDirName, fileName) as GARNOVO.DefaultPlayerPrefs;
        // Storage provider is attached right after creation, before any value can be read or
        // written through this instance.
        playerPrefs.SetStorageProvider(new LocalStorageProvider());
    }

    ~LocalPlayerPrefs() {
        OnApplicationQuit();
    }

    /// <summary>
    /// Forwards the exit notice only when the prefs object exists.
    /// </summary>
    public void OnApplicationExit() {
        if(playerPrefs != null) {
            playerPrefs.OnApplicationExit();
        }
    }

    public override void SaveData()
    {
        // Persists through the wrapped object; null is passed as its argument.
        playerPrefs.SavePrefs(null);
    }

    public void SetGenericValue<T>(string key, T value) {
        playerPrefs.SetValue<T>(key, value);
    }

    /// <summary>
    /// defaultValue is handed unchanged to the wrapped object's GetValue.
    /// </summary>
    public T GetGenericValue<T>(string key, T defaultValue) {
        return playerPrefs.GetValue<T>(key, defaultValue);
    }

    /// <summary>
    /// Removes every key held by the wrapped object.
    /// </summary>
    public override void Reset() {
        playerPrefs.ClearAllKeys();
    }

    #region IPlayerPrefs implementation

    public override void Set(string key, int value) {
        SetGenericValue<int>(key, value);
    }

    public override void Set(string key, float value) {
        SetGenericValue<float>(key, value);
    }

    public override void Set(string key, bool value) {
        SetGenericValue<bool>(key, value);
    }

    public override void Set(string key, string value) {
        SetGenericValue<string>(key, value);
    }

    public override int Get (string key, int defaultValue = 0) {
        return GetGenericValue<int>(key, defaultValue);
    }

    public override float Get (string key, float defaultValue = 0) {
        return GetGenericValue<float>(key, defaultValue);
    }

    public override bool Get (string key, bool defaultValue = false) {
        return GetGenericValue<bool>(key, defaultValue);
    }

    public override string Get (string key, string defaultValue = "") {
        return GetGenericValue<string>(key, defaultValue);
    }


    #endregion

}
