/*
 * Creature entity on the hex map: the full constructor fills the inherited uid, id and position
 * fields, and Type always reports EntityType.Creature.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class HexCreatureModel : HexInteractableEntityModel
    {
        public override EntityType Type => EntityType.Creature;

        public HexCreatureModel()
        {
        }

        public HexCreatureModel(ulong uid, ulong id, Vector2Int position)
        {
            _uid = uid;
            _id = id;
            _position = position;
        }
    }
}
