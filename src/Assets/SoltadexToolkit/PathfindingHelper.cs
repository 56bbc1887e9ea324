/*
 * Searches a hex grid stored as flat row-major arrays indexed y * mapSize.x + x. Callers pass
 * positions in odd offset coordinates, and the searches step between neighbours in axial
 * coordinates through HexHelper. FindPath is a priority search that returns a route with running
 * costs, FindArea collects the cells reachable within a cost budget, FindEnemy searches
 * breadth-first for the nearest listed enemy, and CanMove checks whether a neighbour is cheap
 * enough to enter. The first three reuse static collections that each call clears before use, so
 * calls must not overlap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace SOLNEVO
{
    public static class PathfindingHelper
    {
        /// <summary>
        /// Reusable search buffers: FindArea and FindEnemy both use _queue, and FindPath and
        /// FindArea both use _costSoFar.
        /// </summary>
        private static Queue<Vector2Int> _queue = new Queue<Vector2Int>();
        private static PriorityQueue<Vector2Int, int> _frontier = new PriorityQueue<Vector2Int, int>();
        private static Dictionary<Vector2Int, int> _costSoFar = new Dictionary<Vector2Int, int>();
        private static Dictionary<Vector2Int, Vector2Int> _cameFrom = new Dictionary<Vector2Int, Vector2Int>();
        /// <summary>
        /// Six entries, one per hex side in AXIAL_DIRECTIONS order; _currentTilesData serves the
        /// cell being expanded and _tilesData the neighbour being entered.
        /// </summary>
        private static bool[] _currentTilesData = new bool[6];
        private static bool[] _tilesData = new bool[6];

        public static List<(Vector2Int pos, int cost)> FindPath(Vector2Int oddStart, Vector2Int oddEnd, bool[] obstacleMask, byte[] movementCostMask,
            int[] interactionMask, Vector2Int mapSize, List<Vector2Int> obstaclesToIgnore = null)
        {
            // An end outside the map returns null before any search begins.
            if (oddEnd.x < 0 || oddEnd.y < 0 || oddEnd.x >= mapSize.x || oddEnd.y >= mapSize.y)
                return null;

            List<(Vector2Int, int)> pathCells = new List<(Vector2Int, int)>();

            Vector2Int axialStart = HexHelper.OddToAxial(oddStart);
            Vector2Int axialEnd = HexHelper.OddToAxial(oddEnd);

            PriorityQueue<Vector2Int, int> frontier = _frontier;
            Dictionary<Vector2Int, int> costSoFar = _costSoFar;
            Dictionary<Vector2Int, Vector2Int> cameFrom = _cameFrom;

            frontier.Clear();
            frontier.Enqueue(axialStart, 0);
            costSoFar.Clear();
            costSoFar[axialStart] = 0;
            cameFrom.Clear();
            cameFrom[axialStart] = axialStart;

            while (frontier.Count > 0)
            {
                Vector2Int current = frontier.Dequeue();
                Vector2Int oddCurrent = HexHelper.AxialToOdd(current);
                int index = oddCurrent.y * mapSize.x + oddCurrent.x;

                // Stops when the goal is dequeued, leaving its cost and predecessor in place for
                // the walk back.
                if (current == axialEnd)
                    break;

                bool interactionHasInput = false;

                // A positive interaction value limits the sides this cell can be left through; a
                // value of zero leaves all six sides open.
                if (interactionMask[index] > 0)
                {
                    HexObjectMaskHelper.GetTilesData(interactionMask[index], false, _currentTilesData);

                    interactionHasInput = true;
                }

                for (int i = 0; i < 6; i++)
                {
                    if (interactionHasInput && !_currentTilesData[i])
                        continue;

                    Vector2Int next = current + HexHelper.AXIAL_DIRECTIONS[i];
                    Vector2Int oddNext = HexHelper.AxialToOdd(next);

                    int nextIndex = oddNext.y * mapSize.x + oddNext.x;

                    // Bounds are checked on the odd coordinates, because the flat index alone
                    // would wrap into another row or fall outside the arrays.
                    if (oddNext.x < 0 || oddNext.y < 0 || oddNext.x >= mapSize.x || oddNext.y >= mapSize.y)
                        continue;

                    // Obstacle cells are skipped unless the caller listed them in
                    // obstaclesToIgnore.
                    if (obstacleMask[nextIndex] && (obstaclesToIgnore == null || !obstaclesToIgnore.Contains(oddNext)))
                        continue;

                    if(interactionMask[nextIndex] > 0)
                    {
                        HexObjectMaskHelper.GetTilesData(interactionMask[nextIndex], true, _tilesData);

                        // The neighbour must be open on the side three directions around from i,
                        // the side facing back toward current; leaving by side 1 needs side 4 open
                        // on the neighbour.
                        if (!_tilesData[(i + 3) % 6])
                            continue;
                    }

                    // Entering a cell adds that cell's movementCostMask value, so a running cost
                    // of 3 into a cell of cost 2 gives 5.
                    int newCost = costSoFar[current] + movementCostMask[nextIndex];

                    // A cell is queued again whenever a cheaper cost to it appears, so it can sit
                    // in the frontier more than once.
                    if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                    {
                        costSoFar[next] = newCost;
                        // The priority adds the hex distance to the goal, so at equal cost the
                        // cells nearer the end are expanded first.
                        int priority = newCost + HexHelper.AxialDistance(axialEnd, next);

                        frontier.Enqueue(next, priority);
                        cameFrom[next] = current;
                    }
                }
            }

            Vector2Int currentPathCell = axialEnd;

            // Walks predecessors from the goal back to the start and inserts each at the front, so
            // the list runs from start to end with each cell's cumulative cost.
            while(currentPathCell != axialStart)
            {
                pathCells.Insert(0, (HexHelper.AxialToOdd(currentPathCell), costSoFar.ContainsKey(currentPathCell) ? costSoFar[currentPathCell] : int.MaxValue));

                Vector2Int cachedPathCell = currentPathCell;

                // A goal the search never reached has no predecessor, so an unreachable end
                // returns null.
                if (!cameFrom.TryGetValue(cachedPathCell, out currentPathCell))
                    return null;

                // Each link is removed once walked, so the loop cannot follow it a second time.
                cameFrom.Remove(cachedPathCell);
            }

            // The start is added last with cost 0; when the start equals the end, the path is this
            // single cell.
            pathCells.Insert(0, (HexHelper.AxialToOdd(axialStart), 0));

            return pathCells;
        }

        /// <summary>
        /// Appends reachable cells to the caller's result list, which is not cleared here and never
        /// receives the start cell.
        /// </summary>
        public static void FindArea(Vector2Int oddStart, int maxCost, bool[] obstacleMask, byte[] movementCostMask, int[] interactionMask, 
            Vector2Int mapSize, List<Vector2Int> result, List<Vector2Int> obstaclesToIgnore = null)
        {
            Vector2Int axialStart = HexHelper.OddToAxial(oddStart);

            Dictionary<Vector2Int, int> costSoFar = _costSoFar;
            Queue<Vector2Int> queue = _queue;

            queue.Clear();
            queue.Enqueue(axialStart);
            costSoFar.Clear();
            costSoFar[axialStart] = 0;

            // The queue re-enqueues a cell whenever a cheaper cost is found, so each cell ends
            // with its lowest cost within maxCost.
            while (queue.Count > 0)
            {
                Vector2Int current = queue.Dequeue();
                Vector2Int oddCurrent = HexHelper.AxialToOdd(current);

                int index = oddCurrent.y * mapSize.x + oddCurrent.x;

                bool interactionHasInput = false;

                if (interactionMask[index] > 0)
                {
                    HexObjectMaskHelper.GetTilesData(interactionMask[index], false, _currentTilesData);

                    interactionHasInput = true;
                }

                for (int i = 0; i < 6; i++)
                {
                    if (interactionHasInput && !_currentTilesData[i])
                        continue;

                    Vector2Int next = current + HexHelper.AXIAL_DIRECTIONS[i];
                    Vector2Int oddNext = HexHelper.AxialToOdd(next);

                    int nextIndex = oddNext.y * mapSize.x + oddNext.x;

                    if (oddNext.x < 0 || oddNext.y < 0 || oddNext.x >= mapSize.x || oddNext.y >= mapSize.y)
                        continue;

                    if (obstacleMask[nextIndex] && (obstaclesToIgnore == null || !obstaclesToIgnore.Contains(oddNext)))
                        continue;

                    if (interactionMask[nextIndex] > 0)
                    {
                        HexObjectMaskHelper.GetTilesData(interactionMask[nextIndex], true, _tilesData);

                        if (!_tilesData[(i + 3) % 6])
                            continue;
                    }

                    int newCost = costSoFar[current] + movementCostMask[nextIndex];

                    // Costs over the budget are dropped: with maxCost 3 and cells costing 1 then
                    // 2, the second is kept at 3, while a further cost-1 cell at 4 is not.
                    if (newCost <= maxCost)
                    {
                        if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                        {
                            // Only the first arrival adds a cell to result; a later, cheaper
                            // arrival updates the cost and expands the cell again without adding a
                            // duplicate.
                            if (!costSoFar.ContainsKey(next))
                                result.Add(oddNext);

                            costSoFar[next] = newCost;
                            queue.Enqueue(next);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Breadth-first, so the enemy returned is the one reached in the fewest steps; obstacles
        /// count here, but movement costs and interaction masks do not.
        /// </summary>
        public static Vector2Int FindEnemy(Vector2Int oddStart, HashSet<Vector2Int> enemyPositions, bool[] obstacleMask, Vector2Int mapSize, HashSet<Vector2Int> obstaclesToIgnore)
        {
            Vector2Int axialStart = HexHelper.OddToAxial(oddStart);

            HashSet<Vector2Int> reached = new HashSet<Vector2Int>();

            Queue<Vector2Int> queue = _queue;

            queue.Clear();
            queue.Enqueue(axialStart);

            while (queue.Count > 0)
            {
                Vector2Int current = queue.Dequeue();

                for (int i = 0; i < 6; i++)
                {
                    Vector2Int next = current + HexHelper.AXIAL_DIRECTIONS[i];

                    Vector2Int oddNext = HexHelper.AxialToOdd(next);

                    // Enemies are checked before the bounds and obstacle tests, so an enemy
                    // standing on an obstacle cell is still found.
                    if (enemyPositions.Contains(oddNext))
                        return oddNext;

                    int nextIndex = oddNext.y * mapSize.x + oddNext.x;

                    if (oddNext.x < 0 || oddNext.y < 0 || oddNext.x >= mapSize.x || oddNext.y >= mapSize.y)
                        continue;

                    if (obstacleMask[nextIndex] && (obstaclesToIgnore == null || !obstaclesToIgnore.Contains(oddNext)))
                        continue;

                    // reached keeps each cell from being queued twice; once no open cells remain
                    // without a match, INVALID_POSITION is returned.
                    if (!reached.Contains(next))
                    {
                        reached.Add(next);
                        queue.Enqueue(next);
                    }
                }
            }

            return HexHelper.INVALID_POSITION;
        }

        /// <summary>
        /// Reports whether at least one in-map neighbour has a movement cost no greater than
        /// maxCost; obstacles and interaction masks are not consulted.
        /// </summary>
        public static bool CanMove(Vector2Int oddStart, int maxCost, byte[] movementCostMask, Vector2Int mapSize)
        {
            Vector2Int axialStart = HexHelper.OddToAxial(oddStart);

            int index;
            bool isMoveable = false;

            for (int i = 0; i < 6; i++)
            {
                Vector2Int next = HexHelper.AxialToOdd(axialStart + HexHelper.AXIAL_DIRECTIONS[i]);

                if (next.x < 0 || next.y < 0 || next.x >= mapSize.x || next.y >= mapSize.y)
                    continue;

                // After a cheap enough neighbour is found, the loop ends at the next in-map
                // neighbour and isMoveable stays true, so maxCost 2 with neighbour costs 3 then 1
                // gives true.
                if (isMoveable)
                    break;

                index = next.y * mapSize.x + next.x;

                isMoveable = movementCostMask[index] <= maxCost;
            }

            return isMoveable;
        }
    }
}
