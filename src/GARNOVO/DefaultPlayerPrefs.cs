using System;
using System.Collections.Generic;
using System.Globalization;
using GARNOVO.Storage;
using UnityEngine;

namespace GARNOVO
{
    /// <summary>
    /// FilePlayerPrefs whose whole table is one file of a storage provider: the file is read into the cache when
    /// the provider is set, and written by SavePrefs and at application exit. With no provider or no file name
    /// the values live in memory only.
    /// </summary>
    public class DefaultPlayerPrefs : FilePlayerPrefs, IKeyPairProvider, IStorageProviderDelegate
    {
        /// <summary>
        /// A value as written to the file: its type's name and its invariant text.
        /// </summary>
        [Serializable]
        class StoredValue
        {
            public string type;
            public string value;
        }

        readonly string subDirName;
        readonly string fileName;
        readonly SerializableDictionary<string, StoredValue> table = new SerializableDictionary<string, StoredValue>();
        IStorageProvider fileStorage;

        protected DefaultPlayerPrefs(string subDirName_, string fileName_) : base(null)
        {
            subDirName = subDirName_;
            fileName = fileName_;
        }

        /// <summary>
        /// Prefs kept in fileName under subDirName through the platform's storage provider; a null fileName keeps
        /// them in memory only.
        /// </summary>
        public static IKeyValueStorage CreatePrefs(string subDirName, string fileName)
        {
            DefaultPlayerPrefs prefs = new DefaultPlayerPrefs(subDirName, fileName);
            prefs.Initialize();
            if (fileName != null)
            {
                prefs.SetStorageProvider(PlatformSpecifics.instance.GetNewStorageProvider());
            }
            return prefs;
        }

        /// <summary>
        /// Uses provider for the file and reads the file's values into the cache, keeping the keys already set;
        /// null keeps the values in memory only.
        /// </summary>
        public void SetStorageProvider(IStorageProvider provider)
        {
            fileStorage = fileName != null ? provider : null;
            storageProvider = fileStorage != null ? this : null;
            if (fileStorage != null)
            {
                fileStorage.LoadData(subDirName, fileName, this);
            }
        }

        /// <summary>
        /// Sets key to value.
        /// </summary>
        public void Set(string key, int value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// Sets key to value.
        /// </summary>
        public void Set(string key, float value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// Sets key to value.
        /// </summary>
        public void Set(string key, bool value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// Sets key to value.
        /// </summary>
        public void Set(string key, string value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// The int stored under key, or defaultValue.
        /// </summary>
        public int Get(string key, int defaultValue)
        {
            return GetValue(key, defaultValue);
        }

        /// <summary>
        /// The float stored under key, or defaultValue.
        /// </summary>
        public float Get(string key, float defaultValue)
        {
            return GetValue(key, defaultValue);
        }

        /// <summary>
        /// The bool stored under key, or defaultValue.
        /// </summary>
        public bool Get(string key, bool defaultValue)
        {
            return GetValue(key, defaultValue);
        }

        /// <summary>
        /// The string stored under key, or defaultValue.
        /// </summary>
        public string Get(string key, string defaultValue)
        {
            return GetValue(key, defaultValue);
        }

        /// <summary>
        /// Adds the file's values (data, null when there is no file) for the keys not in the cache.
        /// </summary>
        public void OnDataLoaded(string data, int requestID)
        {
            table.Clear();
            JsonUtility.FromJsonOverwrite(data, table);
            foreach (KeyValuePair<string, StoredValue> pair in table)
            {
                if (!values.ContainsKey(pair.Key))
                {
                    SetValue(pair.Key, Convert.ChangeType(pair.Value.value, Type.GetType(pair.Value.type), CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Nothing waits for the save.
        /// </summary>
        public void OnDataSaved(int requestID)
        {
        }

        // FilePlayerPrefs saves through these: Clear, Append for each cached key, Flush.
        void IKeyPairProvider.Clear()
        {
            table.Clear();
        }

        void IKeyPairProvider.Append(string key, object value)
        {
            object v = ((IPrefsData)value).value;
            if (v != null)
            {
                table[key] = new StoredValue { type = v.GetType().FullName, value = Convert.ToString(v, CultureInfo.InvariantCulture) };
            }
        }

        void IKeyPairProvider.Flush()
        {
            fileStorage.SaveData(subDirName, fileName, JsonUtility.ToJson(table, true), this);
        }

        // OnApplicationExit ends the provider: the table is saved.
        void IKeyPairProvider.End()
        {
            SavePrefs();
        }

        // Every stored key is in the cache since the load, so a key missing there has its default.
        U IKeyPairProvider.GetDataForKey<U>(string key, U defaultValue)
        {
            return defaultValue;
        }

        void IKeyPairProvider.Initialize(IStreamWrapper stream)
        {
            throw new NotSupportedException("DefaultPlayerPrefs reads whole files through its IStorageProvider.");
        }

        void IKeyPairProvider.Replace(object data)
        {
            throw new NotSupportedException("DefaultPlayerPrefs reads whole files through its IStorageProvider.");
        }
    }
}
