using System;
using System.Collections.Generic;
using System.Linq;


namespace EvvoMex.Utilities
{
    /// <summary>
    /// XML serializable key and value pair
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "KeyValuePairSerializable")]
    public struct KeyValueSerial<K, V>
    {
        /// <summary>
        /// Public get/set properties are kept so XmlSerializer can read and write both fields.
        /// </summary>
        private K k;
        public K Key { get { return k; } set { k = value; } }
        private V v;
        public V Value { get { return v; } set { v = value; } }

        public KeyValueSerial(K key, V value)
        {
            k = key;
            v = value;
        }
}

/// <summary>
/// List that allows retrieval of elements by key
/// </summary>
public class KeyedList<TKey, TValue> : List<KeyValueSerial<TKey, TValue>>
{
    /// <summary>
    /// get the value for a key
    /// </summary>
    /// <param name="Key">the requested key</param>
    public TValue GetValue(TKey Key)
    {
        foreach (KeyValueSerial<TKey, TValue> kvp in this)
        {
            // A null key in an entry throws NullReferenceException here, because Equals is called
            // on it.
            if (kvp.Key.Equals(Key))
                return kvp.Value;
        }
        // Unlike InternalDictionaySettings, a missing key throws instead of returning null.
        throw new KeyNotFoundException("Key not found");
    }

    /// <summary>
    /// Removes the first entry in the list whose key matches the given key
    /// </summary>
    public void RemoveValue(TKey Key)
    {
        foreach (KeyValueSerial<TKey, TValue> kvp in this)
        {
            if (kvp.Key.Equals(Key))
            {
                // Returning right after Remove is required, because continuing the foreach over a
                // changed list would throw.
                Remove(kvp);
                return;
            }
        }
        throw new KeyNotFoundException("Key not found");
    }

    /// <summary>
    /// Returns the list of distinct keys.
    /// If there are multiple entries with the same key, only one
    /// instance of the key value will be returned
    /// </summary>
    public List<TKey> GetKeys()
    {
        // Distinct keeps first-seen order, so keys [a, b, a] give [a, b].
        return this.Select(kvp => kvp.Key).Distinct().ToList();
    }

    /// <summary>
    /// Returns true if the given key is in the list and false if not
    /// </summary>
    public bool ContainsKey(TKey Key)
    {
        // The same null-key rule as GetValue applies to each entry's key.
        return this.Any(o => o.Key.Equals(Key));
    }
    }
}
