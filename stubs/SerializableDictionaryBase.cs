// Stand-in for the serializable dictionary plug-in's SerializableDictionaryBase: holds pairs in two
// serialised lists, so Instantiate copies them as Unity's serialiser would.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SerializableDictionaryBase<TKey, TValue> : DrawableDictionary
{
    [SerializeField] private List<TKey> m_keys = new List<TKey>();
    [SerializeField] private List<TValue> m_values = new List<TValue>();

    public void Add(TKey key, TValue value)
    {
        if (m_keys.Contains(key)) throw new System.ArgumentException("An item with the same key has already been added: " + key);
        m_keys.Add(key);
        m_values.Add(value);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        int index = m_keys.IndexOf(key);
        value = index >= 0 ? m_values[index] : default(TValue);
        return index >= 0;
    }
}
