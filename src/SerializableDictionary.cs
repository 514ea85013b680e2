using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;

/// <summary>
/// Base class for creating concrete implementations of SerializableDictionary that include custom inspector editors.
/// </summary>
/// <typeparam name="TValueStorage">Storage container for the values. Must inherit from SerializableDictionary.Storage</typeparam>
public abstract class SerializableDictionaryBase<TKey, TValue, TValueStorage> :
    Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    #region ISerializationCallbackReceiver
    public void OnAfterDeserialize()
    {
        #region Sanity Check
        // Missing or mismatched arrays leave the dictionary unchanged rather than pairing keys
        // with the wrong values.
        if (m_keys == null || m_values == null || (m_keys.Length != m_values.Length))
            return;
        #endregion
        this.Clear();
        int n = m_keys.Length;
        for (int i = 0; i < n; ++i)
        {
            // The indexer is used instead of Add, so a duplicate key keeps its last value instead
            // of throwing.
            this[m_keys[i]] = GetValue(m_values, i);
        }

        //The key and value arrays are released after the first use so that a later
        //deserialization cannot wipe the dictionary with stale or empty arrays.
        m_keys = null;
        m_values = null;
    }

    public void OnBeforeSerialize()
    {
        // Entries are written to parallel arrays in enumeration order. Index i in m_keys and
        // m_values always belongs to the same entry.
        int n = Count;
        m_keys = new TKey[n];
        m_values = new TValueStorage[n];

        int i = 0;
        foreach (var kvp in this)
        {
            m_keys[i] = kvp.Key;
            SetValue(m_values, i, kvp.Value);
            ++i;
        }
    }
    #endregion

    /// <summary>
    /// Assign the given value to the given storage.
    /// </summary>
    protected abstract void SetValue(TValueStorage[] storage, int i, TValue value);
    /// <summary>
    /// Reads the value stored at index i. This is the counterpart of SetValue.
    /// </summary>
    protected abstract TValue GetValue(TValueStorage[] storage, int i);

#pragma warning disable 414
    [SerializeField]
    private TKey[] m_keys;
    [SerializeField]
    private TValueStorage[] m_values;
#pragma warning restore 414

    #region ctos
    public SerializableDictionaryBase() { }
    public SerializableDictionaryBase(IDictionary<TKey, TValue> dict)
        : base(dict.Count)
    {
        foreach (var kvp in dict)
        {
            this[kvp.Key] = kvp.Value;
        }
    }
    /// <summary>
    /// Lets Dictionary's serialization-info constructor path reach the base class.
    /// </summary>
    protected SerializableDictionaryBase(SerializationInfo info, StreamingContext context) : base(info, context) { }
    #endregion
    public void CopyFrom(IDictionary<TKey, TValue> dict)
    {
        // The existing contents are replaced, not merged. Source keys are unique, so every entry
        // is kept.
        this.Clear();
        foreach (var kvp in dict)
        {
            this[kvp.Key] = kvp.Value;
        }
    }
}

public static class SerializableDictionary
{
    /// <summary>
    /// Default implementation for storage of a value.
    /// </summary>
    /// <remarks>
    /// Making %Storage a nested class protects users from Unity serialization bug case 390167
    /// by preventing them from creating their own subclass of %Storage (Unity currently does not
    /// support serializing derived types).  They must instead use SerializableDictionary.Storage.
    /// </remarks>
    public class Storage<T> { public T data; }
}

/// <summary>
/// A dictionary whose values are serialized as they are.
/// </summary>
public class SerializableDictionary<TKey, TValue> : SerializableDictionaryBase<TKey, TValue, TValue>
{
    public SerializableDictionary() { }
    public SerializableDictionary(IDictionary<TKey, TValue> dict) : base(dict) { }

    protected override TValue GetValue(TValue[] storage, int i)
    {
        return storage[i];
    }

    protected override void SetValue(TValue[] storage, int i, TValue value)
    {
        storage[i] = value;
    }
}

/// <summary>
/// A dictionary whose values are wrapped in a SerializableDictionary.Storage, for values such as
/// arrays that Unity cannot serialize directly.
/// </summary>
public class SerializableDictionary<TKey, TValue, TValueStorage> : SerializableDictionaryBase<TKey, TValue, TValueStorage>
    where TValueStorage : SerializableDictionary.Storage<TValue>, new()
{
    public SerializableDictionary() { }
    public SerializableDictionary(IDictionary<TKey, TValue> dict) : base(dict) { }

    protected override TValue GetValue(TValueStorage[] storage, int i)
    {
        return storage[i].data;
    }

    protected override void SetValue(TValueStorage[] storage, int i, TValue value)
    {
        storage[i] = new TValueStorage();
        storage[i].data = value;
    }
}
