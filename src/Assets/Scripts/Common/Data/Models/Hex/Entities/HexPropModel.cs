/*
 * Holds a placed object entity with its ids, its grid position and a free Vector2 offset that can
 * be read or replaced after construction.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace SOLNEVO
{
    /// <summary>
    /// MovedFrom lets serialized data naming the type HexPropModel load into this class.
    /// </summary>
    [MovedFrom(false, null, null, "HexPropModel")]
    public class HexObjectModel : HexInteractableEntityModel, IObjectModelForView, IEntityModelForView
    {
        [SerializeField, HideInInspector] private Vector2 _offset;

        public Vector2 Offset
        {
            get => _offset;
            set => _offset = value;
        }

        public override EntityType Type => EntityType.Object;

        public HexObjectModel()
        {
        }

        /// <summary>
        /// Sets _uid as well as _id, unlike the other entity constructors here.
        /// </summary>
        public HexObjectModel(ulong uid, ulong id, Vector2Int position, Vector2 offset)
        {
            _uid = uid;
            _id = id;
            _position = position;
            _offset = offset;
        }
    }
}
