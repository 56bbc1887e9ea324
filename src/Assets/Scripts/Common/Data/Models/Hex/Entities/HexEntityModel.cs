/*
 * Base of every map entity, holding a serialized uid, id, position and an enabled flag that starts
 * true. Uid is read-only and keys HexDatabase lookups; the settable Id keys map lookups such as
 * GetEntity.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public abstract class HexEntityModel : IEntityModelForView
    {
        [SerializeField] protected ulong _uid;
        [SerializeField] protected ulong _id;
        [SerializeField] protected Vector2Int _position;
        [SerializeField] protected bool _enabled = true;

        public ulong Uid => _uid;

        public ulong Id
        {
            get => _id;
            set => _id = value;
        }

        public Vector2Int Position
        {
            get => _position;
            set => _position = value;
        }

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public abstract EntityType Type { get; }
    }
}
