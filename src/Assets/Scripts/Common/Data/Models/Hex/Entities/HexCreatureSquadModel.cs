/*
 * Squad of identical units owned by a player, each unit keeping its own health. Health sums the
 * current unit health, while MaxHealth multiplies the per-unit maximum by the unit count, so dead
 * units still count toward the maximum. Split builds new squads that copy unit health and keep the
 * uid, position, player and per-unit maximum, but take id 0 and default action, step and parent
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class HexCreatureSquadModel : HexEntityModel, ICreatureSquadModelForView
    {
        [Serializable]
        public class UnitData
        {
            [SerializeField] private float _health;

            public float Health
            {
                get => _health;
                set => _health = value;
            }

            public UnitData(float health)
            {
                _health = health;
            }
        }

        [SerializeField] private Player _player;
        [SerializeField] private ulong _parentSquadId;
        [SerializeField] private float _unitHealth;
        [SerializeField] private List<UnitData> _units = new();
        [SerializeField] private bool _hasAction;
        [SerializeField] private int _stepsMoved;

        public override EntityType Type => EntityType.CreatureSquad;

        public Player Player
        {
            get => _player;
            set => _player = value;
        }

        public ulong ParentSquadId
        {
            get => _parentSquadId;
            set => _parentSquadId = value;
        }

        public bool HasAction
        {
            get => _hasAction;
            set => _hasAction = value;
        }

        public int StepsMoved
        {
            get => _stepsMoved;
            set => _stepsMoved = value;
        }

        /// <summary>
        /// The live list is returned, so callers that change it change this squad.
        /// </summary>
        public List<UnitData> Units => _units;
        public float Health => _units.Sum(u => u.Health);
        public float MaxHealth => _unitHealth * _units.Count;
        public int AliveUnitCount => _units.Count(u => u.Health > 0);

        public HexCreatureSquadModel()
        {
        }

        public HexCreatureSquadModel(ulong uid, ulong id, Vector2Int position, Player player, int unitCount, float unitHealth)
        {
            _uid = uid;
            _id = id;
            _position = position;
            _player = player;
            _unitHealth = unitHealth;
            // Every unit starts at full health; unitCount 0 gives an empty squad whose Health and
            // MaxHealth are both 0.
            for (var i = 0; i < unitCount; i++)
            {
                _units.Add(new UnitData(unitHealth));
            }
        }

        // Splits the units evenly into as few squads as hold at most maxPerHex units each.
        public HexCreatureSquadModel[] Split(int maxPerHex)
        {
            // Rounds up: 7 units with maxPerHex 3 give (7 + 2) / 3 = 3 squads; an empty squad
            // gives an empty array, and maxPerHex must be positive.
            var count = (_units.Count + maxPerHex - 1) / maxPerHex;
            var result = new HexCreatureSquadModel[count];
            for (int i = 0, next = 0; i < count; i++)
            {
                // Created with no units so that only the copies added below go in; this squad's
                // own list is left unchanged.
                var squad = new HexCreatureSquadModel(_uid, 0, _position, _player, 0, _unitHealth);
                // Each squad takes an even share of what is left, so remainders land in later
                // squads: 7 units over 3 squads go 7/3 = 2, 5/2 = 2, then 3/1 = 3.
                for (var size = (_units.Count - next) / (count - i); size > 0; size--)
                {
                    squad._units.Add(new UnitData(_units[next++].Health));
                }

                result[i] = squad;
            }

            return result;
        }
    }
}
