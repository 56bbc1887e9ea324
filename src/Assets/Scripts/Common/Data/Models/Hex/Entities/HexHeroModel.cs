/*
 * Hero on the map with its owner, a starting creature list and the movement steps left for the
 * day, which the game controller refills daily and lowers for each step walked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class HexHeroModel : HexEntityModel, IHeroModelForView
    {
        [Serializable]
        public class CreatureData
        {
            [SerializeField] private HexCreature _creature;
            [SerializeField] private int _count;

            public HexCreature Creature => _creature;
            public int Count => _count;
        }

        [SerializeField] private Player _player;
        [SerializeField] private List<CreatureData> _startingCreatures = new();
        [SerializeField] private int _stepsLeft;

        /// <summary>
        /// Not serialized, so a pending stop is never saved; the move command clears it before a
        /// walk and each step checks it.
        /// </summary>
        private bool _stopRequested;

        public override EntityType Type => EntityType.Hero;

        public Player Player => _player;
        public List<CreatureData> StartingCreatures => _startingCreatures;

        public int StepsLeft
        {
            get => _stepsLeft;
            set => _stepsLeft = value;
        }

        public bool StopRequested
        {
            get => _stopRequested;
            set => _stopRequested = value;
        }

        public HexHeroModel()
        {
        }

        /// <summary>
        /// Leaves the player unset, so it keeps the enum's default value.
        /// </summary>
        public HexHeroModel(ulong uid, ulong id, Vector2Int position)
        {
            _uid = uid;
            _id = id;
            _position = position;
        }
    }
}
