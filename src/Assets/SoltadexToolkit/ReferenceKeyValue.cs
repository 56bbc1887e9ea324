/*
 * Pair like KeyValue, but serialized with SerializeReference, so key and value are stored as
 * managed references that can hold subclasses or null. Unity accepts such fields only for
 * reference types.
 */
using System;
using UnityEngine;


namespace SOLNEVO
{
    [Serializable]
    public class ReferenceKeyValue<TKey, TValue>
    {
        [SerializeReference] private TKey _key;
        [SerializeReference] private TValue _value;

        public TKey Key => _key;
        public TValue Value => _value;

        public ReferenceKeyValue()
        { }

        public ReferenceKeyValue(TKey key, TValue value)
        {
            _key = key;
            _value = value;
        }
    }
}
