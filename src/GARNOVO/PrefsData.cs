using System;
using System.Runtime.Serialization;

namespace GARNOVO
{
    /// <summary>
    /// One prefs value. T is the type it was made with; the value may later be replaced by one of another type,
    /// and readers cast it to the type they ask for.
    /// </summary>
    [Serializable]
    public class PrefsData<T> : IPrefsData
    {
        /// <summary>
        /// Holds value_.
        /// </summary>
        public PrefsData(T value_)
        {
            value = value_;
        }

        /// <summary>
        /// The stored value.
        /// </summary>
        public object value { get; set; }

        /// <summary>
        /// Writes the value under the name "value".
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("value", value);
        }
    }
}
