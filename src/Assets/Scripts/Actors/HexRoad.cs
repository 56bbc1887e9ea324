/*
 * Describes a road type: its movement costs, a type byte, and for each direction a set of sprite
 * lists keyed by terrain. GetSprite builds a direction lookup the first time it is called, picks
 * the terrain's sprite list, and clamps the requested index into it. GetAll loads every road asset
 * from the Terrains/Roads resources path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Road")]
    public class HexRoad : ScriptableObject
    {
        [SerializeField] private HexRoadInfo[] _roadInfos;
        [SerializeField] private byte _type = 1;
        [SerializeField] private byte _strategicMovementCost = 5;
        [SerializeField] private byte _tacticalMovementCost = 5;

        public byte Type => _type;

        public byte StrategicMovementCost => _strategicMovementCost;
        public byte TacticalMovementCost => _tacticalMovementCost;

        /// <summary>
        /// This lookup is not serialized, so it starts empty at runtime and is filled from
        /// _roadInfos on demand.
        /// </summary>
        private Dictionary<HexDirection, HexRoadInfo> _directionDict = new Dictionary<HexDirection, HexRoadInfo>();

        public Sprite GetSprite(HexDirection direction, int index, HexTerrain terrain = null)
        {
            // The lookup is rebuilt only while empty. A duplicate direction in _roadInfos makes
            // Dictionary.Add throw.
            if (_directionDict.Count == 0)
                foreach (var roadInfo in _roadInfos)
                    _directionDict.Add(roadInfo.Direction, roadInfo);
            
            if (_directionDict.TryGetValue(direction, out var info))
            {
                var sprites = info.GetSprites(terrain);
                // Out-of-range indices clamp to the ends. For example, index 7 on a three-sprite
                // list returns sprites[2], and -1 returns sprites[0].
                return sprites[Mathf.Clamp(index, 0, sprites.Length - 1)];
            }

            return null;
        }

        public static HexRoad[] GetAll()
        {
            return Resources.LoadAll<HexRoad>("Terrains/Roads");
        }
        
        [Serializable]
        private class HexRoadInfo
        {
            [SerializeField] private HexDirection _direction;
            [SerializeField] private KeyValue<HexTerrain, Sprite[]>[] _sprites;

            public HexDirection Direction => _direction;

            public Sprite[] GetSprites(HexTerrain terrain)
            {
                // A null terrain, which is GetSprite's default, matches an entry whose key is
                // null. Without a match, the first entry's sprites are used, so each road info
                // needs at least one entry.
                foreach (var sprite in _sprites)
                    if (sprite.Key == terrain)
                        return sprite.Value;

                return _sprites[0].Value;
            }
        }
    }
}
