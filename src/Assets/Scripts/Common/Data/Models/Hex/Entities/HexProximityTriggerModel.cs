/*
 * Describes a trigger entity at a grid position with a range; the range is serialized, and no
 * setter is shown.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class HexProximityTriggerModel : HexInteractableEntityModel
    {
        public int Range => _range;

        public override EntityType Type => EntityType.ProximityTrigger;

        /// <summary>
        /// Defaults to 5 when no serialized value overrides it.
        /// </summary>
        [SerializeField] private int _range = 5;

        public HexProximityTriggerModel()
        {
        }

        public HexProximityTriggerModel(ulong id, Vector2Int position)
        {
            _id = id;
            _position = position;
        }
    }
}
