/*
 * Serializable key-value pair stored by value, so it can stand in for dictionary entries in
 * inspector lists. It cannot change after construction.
 */
using System;
using UnityEngine;


namespace SOLNEVO
{
    [Serializable]
    public class KeyValue<TKey, TValue>
    {
        [SerializeField] private TKey _key;
        [SerializeField] private TValue _value;

        public TKey Key => _key;
        public TValue Value => _value;

        public KeyValue()
        { }

        public KeyValue(TKey key, TValue value)
        {
            _key = key;
            _value = value;
        }
    }
}
