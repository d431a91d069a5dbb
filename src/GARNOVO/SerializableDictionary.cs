/*
 * Lets Unity serialize a Dictionary. Before serializing, its pairs are copied into two parallel
 * lists; after deserializing, the dictionary is rebuilt from those lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GARNOVO {
    [System.Serializable]
    [System.Diagnostics.DebuggerDisplayAttribute("Count = {Count}")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver {
        [SerializeField] private List<TKey> keys = new List<TKey>();
        [SerializeField] private List<TValue> vals = new List<TValue>();

        //constructors
        public SerializableDictionary() { }
        public SerializableDictionary(int capacity) : base(capacity) { }
        public SerializableDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer) { }

        //callbacks
        public void OnBeforeSerialize() {
            // The lists are cleared first so entries from an earlier pass are not added twice.
            keys.Clear();
            vals.Clear();
            using (var x = (this as Dictionary<TKey, TValue>).GetEnumerator()) {
                while (x.MoveNext()) {
                    keys.Add(x.Current.Key);
                    vals.Add(x.Current.Value);
                }
            }
        }
        public void OnAfterDeserialize() {
            (this as Dictionary<TKey, TValue>).Clear();
            // Pairs are rebuilt only up to the length of the shorter list; for example, 3 keys and
            // 2 values restore just the first two pairs. A repeated key keeps its last value
            // because the indexer overwrites it.
            int c = keys.Count <= vals.Count ? keys.Count : vals.Count;
            for (int i = 0; i < c; i++) {
                (this as Dictionary<TKey, TValue>)[keys[i]] = vals[i];
            }
        }
    }
}
