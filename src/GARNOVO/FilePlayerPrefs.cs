/*
 * Caches typed preference values in memory by string key, and reads and writes them through a
 * key/pair provider. A cache entry is SERIALIZED when its data still has to be decoded from the
 * provider, or READY when the cached data is current. Reads decode a key on first access and then
 * serve it from the cache. Writes change only the cache until SavePrefs rewrites the provider from
 * it. Initialize registers the exit hook that ends the provider.
 */
using System.Collections.Generic;
using System.IO;

namespace GARNOVO {
    public class FilePlayerPrefs : IKeyValueStorage {
        public const int SERIALIZED = 0;
        public const int READY = 1;
        /// <summary>
        /// Cached value with its state
        /// </summary>
        public class ValueStruct<T> where T : System.Runtime.Serialization.ISerializable {
            /// <summary>
            /// Holds SERIALIZED or READY.
            /// </summary>
            public int state;
            public T data;
            public long ID;
            public ValueStruct(T value_, int state_) { state = state_; data = value_; ID = 0; }
        }
        protected Dictionary<string, ValueStruct<IPrefsData>> values = new Dictionary<string, ValueStruct<IPrefsData>>(20);
        protected IKeyPairProvider storageProvider = null;
        protected FileStream fileStream = null;
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        protected FilePlayerPrefs(IKeyPairProvider storageProvider_) {
            // A null provider is accepted: reads then return their defaults, and saves only invoke
            // the callback.
            storageProvider = storageProvider_;
        }
        ~FilePlayerPrefs() {
            PlayerPrefsWatchDog.UnregisterCallback(OnApplicationExit);
        }
        #endregion
        #region API
        /// <summary>
        /// Create a default prefs
        /// </summary>
        public static IKeyValueStorage CreatePrefs(IKeyPairProvider provider) {
            return new FilePlayerPrefs(provider);
        }

        /// <summary>
        /// Initialize our file prefs
        /// </summary>
        public void Initialize() {
            PlayerPrefsWatchDog.RegisterCallback(OnApplicationExit);
            // Emptying the cache makes every key decode from the provider on its next read.
            values.Clear();
        }

        /// <summary>
        /// Ends the storage provider on application exit
        /// </summary>
        public void OnApplicationExit() {
            if (storageProvider != null)
                storageProvider.End();
        }
        #region Key values
        /// <summary>
        /// Set key/value. 
        /// </summary>
        public void SetValue<T>(string keyID, T value) {
            // if id exists
            if (values.ContainsKey(keyID)) {
                // Marking the entry READY stops a later GetValue from decoding over the value just
                // written.
                values[keyID].state = READY;
                values[keyID].data.value = value;
            } else {
                ValueStruct<IPrefsData> vs = new ValueStruct<IPrefsData>(new PrefsData<T>(value), READY);
                values.Add(keyID, vs);
            }
        }

        /// <summary>
        /// Returns key/value
        /// </summary>
        public T GetValue<T>(string keyID, T defaultValue = default(T)) {
            ValueStruct<IPrefsData> valueStruct;
            bool decodeData = true;
            // Decoding runs for a missing key or a SERIALIZED entry, while a READY entry is served
            // from the cache. For example, a first GetValue("volume", 1f) adds an entry, asks the
            // provider for the key with 1f as the fallback, and stores the result as READY; later
            // calls skip the provider.
            if (values.TryGetValue(keyID, out valueStruct)) {
                decodeData = valueStruct.state != READY;
            } else {
                valueStruct = new ValueStruct<IPrefsData>(new PrefsData<T>(defaultValue), SERIALIZED);
                values.Add(keyID, valueStruct);
            }
            if (decodeData) {
                valueStruct.data = DecodeValue<IPrefsData>(keyID, new PrefsData<T>(defaultValue));
                valueStruct.state = READY;
            }

            if (valueStruct.data.value == null)
                return (defaultValue);
            else {
                // If a cached value has another type, for example one set as a string and read as
                // an int, the cast fails and the default is returned; the cache is left unchanged.
                try {
                    return (T)valueStruct.data.value;
                } catch (System.InvalidCastException) {
                    /* Cache data not compatible */
                    return (defaultValue);
                }
            }
        }

        /// <summary>
        /// Deletes the key
        /// </summary>
        public void DeleteKey(string keyID) {
            // Deleting only drops the cached entry. The provider still holds the key until
            // SavePrefs rewrites it, and a read before then decodes it again.
            ClearKey(keyID);
        }

        /// <summary>
        /// Set key/value to default
        /// </summary>
        public void ClearKey(string keyID) {
            if (values.ContainsKey(keyID)) {
                values.Remove(keyID);
            }
        }

        /// <summary>
        /// Deletes all the keys
        /// </summary>
        public void DeleteAllKeys() {
            ClearAllKeys();
        }

        /// <summary>
        /// Set all keys to default
        /// </summary>
        public void ClearAllKeys() {
            // As with ClearKey, only the cache is emptied.
            values.Clear();
        }

        public void RevertKey(string keyID) {
        }

        /// <summary>
        /// Reverts all keys
        /// </summary>
        public void RevertAllKeys() {
            // Without a provider the cache is the only copy of the values, so it is kept.
            // Otherwise, clearing it makes each key be read from storage again.
            if (storageProvider == null)
                return;

            values.Clear();
        }
        /// <summary>
        /// Save changes to a file
        /// </summary>
        public void SavePrefs(System.Action callOnEnd = null) {
            /* No IO operations without a storage provider */
            if (storageProvider == null) {
                // The callback runs even though nothing is written.
                if (callOnEnd != null) callOnEnd();
                return;
            }

            // The provider is emptied and refilled from the cache, so only the keys cached this
            // session, whether read or written, end up in storage.
            storageProvider.Clear();

            using (Dictionary<string, ValueStruct<IPrefsData>>.Enumerator e = values.GetEnumerator()) {
                while (e.MoveNext()) {
                    KeyValuePair<string, ValueStruct<IPrefsData>> item = e.Current;
                    storageProvider.Append(item.Key, item.Value.data);
                }
            }
            // Flush is called once, after every entry has been appended.
            storageProvider.Flush();
            if (callOnEnd != null) callOnEnd();
        }
        #endregion
        #region Protected functions
        /// <summary>
        /// Decodes a value
        /// </summary>
        protected T DecodeValue<T>(string key, T defaultValue) {
            // Without a provider the supplied default is returned, and GetValue then caches it as
            // READY.
            if (storageProvider == null) {
                return (defaultValue);
            } else {
                T value = storageProvider.GetDataForKey<T>(key, defaultValue);
                return (value);
            }
        }
        #endregion
        #endregion
    }
}
