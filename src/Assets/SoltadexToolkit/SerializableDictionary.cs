/*
 * Lets Unity serialize a Dictionary by copying its pairs into parallel key and value lists before
 * serialization, then rebuilding the dictionary from those lists after deserialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> _keys = new();
        [SerializeField] private List<TValue> _values = new();

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            _keys.Clear();
            _values.Clear();
            foreach (var pair in this)
            {
                _keys.Add(pair.Key);
                _values.Add(pair.Value);
            }
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            Clear();
            for (var i = 0; i < _keys.Count; i++)
            {
                // The indexer lets a repeated key keep its last value instead of throwing; _values
                // needs at least as many entries as _keys.
                this[_keys[i]] = _values[i];
            }
        }
    }
}
