/*
 * Runs a tactical AI turn by ranking this player's top-level squads by the distance to each one's
 * nearest enemy, then handing out move-and-attack tasks one squad at a time. PrepareTaskQueue
 * fills the shared queue first, and each GetNextTask call dequeues one squad and pathfinds from it
 * toward enemy positions. A call yields null once the queue is empty or no enemy is found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static SOLNEVO.Savefile;

namespace SOLNEVO.Tactical {
    public class TacticalAIController : AIController {
        private MapData _mapData;
        /// <summary>
        /// PrepareTaskQueue never clears this, so calling it twice before draining queues squads
        /// twice.
        /// </summary>
        private Queue<HexCreatureSquadModel> _squadQueue = new Queue<HexCreatureSquadModel>();

        public TacticalAIController(MapData mapData, Player player) : base(player) {
            _mapData = mapData;
        }

        public override void PrepareTaskQueue() {
            // Child squads, with a nonzero ParentSquadId, never get tasks of their own.
            var squads = _mapData.Map.GetEnumerable<HexCreatureSquadModel>().Where(s => s.Player == Player && s.ParentSquadId == 0);
            var enemies = _mapData.Map.GetEnumerable<HexCreatureSquadModel>().Where(s => s.Player != Player);
            var sortedSquads = new List<(HexCreatureSquadModel, int)>();
            foreach(var squad in squads) {
                var self = HexHelper.OddToAxial(squad.Position);
                // Take(1) keeps the nearest enemy distance. With no enemies, nothing is added and
                // the squad is never queued.
                sortedSquads.AddRange(enemies.Select(s => (squad, HexHelper.AxialDistance(HexHelper.OddToAxial(s.Position), self))).OrderBy(s => s.Item2).Take(1));
            }
            // Squads whose nearest enemies lie 2 and 5 hexes away are queued in that order.
            foreach(var squad in sortedSquads.OrderBy(s => s.Item2)) {
                _squadQueue.Enqueue(squad.Item1);
            }
        }

        public override AITask GetNextTask() {
            if(_squadQueue.Count == 0) return null;
            var squad = _squadQueue.Dequeue();
            var allies = _mapData.Map.GetEnumerable<HexCreatureSquadModel>().Where(s => s.Player == Player);
            var enemies = _mapData.Map.GetEnumerable<HexCreatureSquadModel>().Where(s => s.Player != Player);
            var targetPos = PathfindingHelper.FindEnemy(squad.Position, new HashSet<Vector2Int>(enemies.Select(e => e.Position)), _mapData.ObstacleMask, _mapData.Map.Size, new HashSet<Vector2Int>(allies.Select(e => e.Position)));
            if(targetPos != HexHelper.INVALID_POSITION) {
                // A null here means no enemy stands at the found position.
                var enemy = enemies.FirstOrDefault(s => s.Position == targetPos);
                if(enemy != null) {
                    return new AIMoveTowardsAndAttackTask(squad.Id, enemy.Id);
                }
            }
            return null;
        }
    }
}
