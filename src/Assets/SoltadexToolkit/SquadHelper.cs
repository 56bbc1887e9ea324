/*
 * Helpers for squad groups, where a group is a parent squad plus the squads whose ParentSquadId
 * names it. They collect a group, test two groups for adjacency and check for no living units.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOLNEVO
{
    public static class SquadHelper
    {
        // The squad's group: its parent first, then the parent's enabled children.
        public static void GetAllSquads<T>(ulong id, HexMapModel map, List<T> resultSquads) where T : ICreatureSquadModelForView
        {
            if (map.GetEntity(id) is not HexCreatureSquadModel squad)
            {
                // An id that is not a creature squad leaves the list untouched; results are
                // appended and never cleared first.
                return;
            }

            // A ParentSquadId of 0 means the squad is itself the parent.
            var parentId = squad.ParentSquadId == 0 ? squad.Id : squad.ParentSquadId;
            resultSquads.Add((T)(ICreatureSquadModelForView)map.GetEntity(parentId));
            resultSquads.AddRange(map.GetEnumerable<HexCreatureSquadModel>().Where(s => s.ParentSquadId == parentId).Cast<T>());
        }

        public static bool AreSquadsNearby(ulong id, ulong targetId, HexMapModel map)
        {
            var squads = new List<HexCreatureSquadModel>();
            var targetSquads = new List<HexCreatureSquadModel>();
            GetAllSquads(id, map, squads);
            GetAllSquads(targetId, map, targetSquads);
            return AreSquadsNearby(squads, targetSquads);
        }

        public static bool AreSquadsNearby(List<HexCreatureSquadModel> squads, List<HexCreatureSquadModel> targetSquads)
        {
            // True when any member of one group is exactly one hex from any member of the other;
            // odd offset positions are converted to axial first.
            return squads.Any(s => targetSquads.Any(t =>
                HexHelper.AxialDistance(HexHelper.OddToAxial(s.Position), HexHelper.OddToAxial(t.Position)) == 1));
        }

        public static bool AreSurrendering(List<HexCreatureSquadModel> squads)
        {
            return squads.All(s => s.AliveUnitCount == 0);
        }
    }
}
