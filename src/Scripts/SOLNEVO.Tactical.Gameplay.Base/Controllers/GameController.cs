/*
 * Runs a two-player hex battle as a sequence of commands: each public action method builds a turn
 * by pushing commands into CreateAndExecuteTurn, and each command reads or changes the shared map
 * data, may push sub-commands, and raises TacticalEvents, MapEvents or MapDataEvents so listeners
 * can follow. GameContext is the state the commands share: whose turn it is, how many players take
 * turns, and whether the battle is still on. SwitchTurnCommand advances that player and
 * TryToEndBattleCommand clears the battle flag. Initialize must run before any action or query,
 * because the queries read the stored savefile's tactical map directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO.Tactical
{
    public class GameController : BaseController<GameController.IGameContext>
    {
        public interface IGameContext
        {
            public Player Player { get; set; }
            public int PlayerCount { get; }
            public Player NextPlayer { get; }
            public bool BattleInProgress { get; set; }
        }

        /// <summary>
        /// Plain holder behind IGameContext. Its members are implemented explicitly, so other code
        /// reaches them only through the interface, as the controller's private Context property
        /// and the commands' CustomContext do.
        /// </summary>
        public class GameContext : IGameContext
        {
            /// <summary>
            /// Unknown means no turn has started yet; SwitchTurnCommand raises no end-turn event
            /// while the player is still Unknown.
            /// </summary>
            private Player _player = Player.Unknown;
            /// <summary>
            /// Fixed at two and left alone by Init; it is the modulus for every turn rotation, so
            /// both here and in SwitchTurnCommand the player value wraps into the range 0 to 1.
            /// </summary>
            private int _playerCount = 2;
            private bool _battleInProgress = true;

            Player IGameContext.Player 
            { 
                get => _player; 
                set => _player = value; 
            }

            int IGameContext.PlayerCount => _playerCount;
            /// <summary>
            /// Adds one to the numeric value of the current player and wraps it modulo PlayerCount,
            /// so the result depends on how the Player enum is numbered.
            /// </summary>
            Player IGameContext.NextPlayer => (Player)(((int)_player + 1) % _playerCount);

            bool IGameContext.BattleInProgress
            {
                get => _battleInProgress;
                set => _battleInProgress = value;
            }

            /// <summary>
            /// Resets the player and the battle flag for a fresh battle; the player count is kept.
            /// </summary>
            public void Init()
            {
                _player = Player.Unknown;
                _battleInProgress = true;
            }
        }

        /// <summary>
        /// Set only by Initialize; the reachability and squad queries below dereference it.
        /// </summary>
        private Savefile _savefile;
        /// <summary>
        /// Created with the controller and registered with the event groups in the constructor, so
        /// listeners can subscribe before Initialize hands it to InitContext.
        /// </summary>
        private EventManager _eventManager = new EventManager();
        private ControllerLocker _locker = new ControllerLocker();
        private GameContext _context = new GameContext();

        /// <summary>
        /// Red is the local side throughout: only Red's fog of war is revealed, and squads get
        /// their actions back at the start of Red's turn.
        /// </summary>
        public Player SelfPlayer => Player.Red;
        public Player EnemyPlayer => Player.Blue;
        public Player CurrentPlayer => Context.Player;

        public IEventManager EventManager => _eventManager;
        public IControllerLocker Locker => _locker;
        /// <summary>
        /// Typed as the interface so the controller can reach GameContext's explicitly implemented
        /// members.
        /// </summary>
        private IGameContext Context => _context;

        /// <summary>
        /// Spreads a damage amount over the living units of each target squad at random, then
        /// checks the whole group of the first target for surrender or rebalancing.
        /// </summary>
        private class DamageSquadsCommand : Command
        {
            private readonly List<HexCreatureSquadModel> _targetSquads;
            private readonly float _damage;
            /// <summary>
            /// Filled by DamageSquads from the first target's Id and then read by
            /// RegroupOrSurrender, so DamageSquads must run first.
            /// </summary>
            private List<HexCreatureSquadModel> _allSquads;

            public DamageSquadsCommand(List<HexCreatureSquadModel> targetSquads, float damage)
            {
                _targetSquads = targetSquads;
                _damage = damage;
            }

            /// <summary>
            /// Damage comes first so that the surrender and regroup checks count health after the
            /// hit.
            /// </summary>
            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                DamageSquads(context);
                RegroupOrSurrender(context);
                return CommandResult.Complete;
            }

            private void DamageSquads(IContext context)
            {
                // The group is looked up from the first target only; the callers pass targets
                // drawn from a single group, either from GetAllSquads or from one parent-id
                // bucket.
                if (_targetSquads.Count > 0)
                {
                    _allSquads = new List<HexCreatureSquadModel>();
                    SquadHelper.GetAllSquads(_targetSquads[0].Id, context.MapData.Map, _allSquads);
                }

                // Each target squad takes the full _damage; callers split a total among targets
                // before building this command.
                foreach (var squad in _targetSquads)
                {
                    var damageDone = 0f;
                    // The list is copied so that shuffling leaves the squad's own order alone.
                    // Health changes still reach the squad, because assigning unit.Health inside
                    // foreach compiles only when UnitData is a reference type.
                    var units = new List<HexCreatureSquadModel.UnitData>(squad.Units);

                    // Each pass shuffles the units and gives every living unit a random slice of
                    // up to a quarter of _damage, capped at its remaining health. Example: _damage
                    // 10, a unit at health 1.5 and a roll of 0.2 gives Min(1.5, 2) = 1.5, which
                    // kills it. Passes repeat until the total is reached or no unit has health
                    // left.
                    while (damageDone < _damage)
                    {
                        var hasDamaged = false;

                        ListHelper.Shuffle(units);
                        foreach (var unit in units)
                        {
                            if (unit.Health > 0)
                            {
                                hasDamaged = true;
                                // The last slice is not trimmed to what remains, so damageDone can
                                // end above _damage by less than a quarter of it; a roll of 0
                                // still counts as a hit and the pass goes on.
                                var damageToDo = Mathf.Min(unit.Health, Random.Range(0f, .25f) * _damage);
                                unit.Health -= damageToDo;
                                damageDone += damageToDo;
                            }

                            if (damageDone >= _damage)
                            {
                                break;
                            }
                        }

                        // All units are dead
                        if (!hasDamaged || damageDone >= _damage)
                        {
                            break;
                        }
                    }
                }

                // One hit event carries both the hit squads and their whole group, read after
                // every target has taken its damage.
                context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsHit(
                    _targetSquads.Select(s => (ICreatureSquadModelForView)s).ToList(),
                    _allSquads.Select(s => (ICreatureSquadModelForView)s).ToList()
                );
            }

            /// <summary>
            /// Either the whole group surrenders and leaves the field, or, if it has more than one
            /// squad, living units are swapped between its squads so that their living counts end
            /// up within one of each other.
            /// </summary>
            private void RegroupOrSurrender(IContext context)
            {
                if (SquadHelper.AreSurrendering(_allSquads))
                {
                    var surrenderingSquads = new List<(ICreatureSquadModelForView, Vector2Int)>();
                    var map = context.MapData.Map;

                    // Every squad in the group is disabled, not only the hit ones.
                    foreach (var surrenderedSquad in _allSquads)
                    {
                        surrenderedSquad.Enabled = false;
                        var leftPosition = surrenderedSquad.Position;
                        var rightPosition = surrenderedSquad.Position;
                        // Walks sideways along the squad's row in each direction until the first
                        // tile whose terrain value is 0, then picks the nearer side and steps one
                        // tile back inside. Example: a squad at (5,3) with 0 tiles at x 2 and x 9
                        // has distances 3 and 4, so it exits at (3,3). A tie goes to the right
                        // side.
                        while (map.GetTerrainTile(leftPosition.x, leftPosition.y) != 0)
                            leftPosition += Vector2Int.left;
                        while (map.GetTerrainTile(rightPosition.x, rightPosition.y) != 0)
                            rightPosition += Vector2Int.right;
                        surrenderingSquads.Add((
                            surrenderedSquad,
                            Vector2Int.Distance(leftPosition, surrenderedSquad.Position) < Vector2Int.Distance(rightPosition, surrenderedSquad.Position) ?
                            leftPosition + Vector2Int.right : rightPosition + Vector2Int.left
                        ));
                    }

                    // The obstacle mask is rebuilt after the Enabled flags change, and the
                    // map-data event tells listeners the mask was refreshed.
                    context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsSurrender(surrenderingSquads);
                    context.MapData.RefreshObstacleMask();
                    context.EventManager.Get<MapDataEvents>().CallOnRefreshObstacleMask();
                }
                else if (_allSquads.Count > 1)
                {
                    // Living units are counted per squad, parallel to _allSquads by index; the
                    // swaps below keep these counts current.
                    var unitsInSquadCount = new List<int>();
                    var squadsCountMin = int.MaxValue;
                    var squadsCountMax = int.MinValue;

                    foreach (var squad in _allSquads)
                    {
                        var unitsCount = 0;
                        foreach (var unit in squad.Units)
                        {
                            if (unit.Health > 0)
                            {
                                unitsCount++;
                            }
                        }

                        squadsCountMin = Mathf.Min(squadsCountMin, unitsCount);
                        squadsCountMax = Mathf.Max(squadsCountMax, unitsCount);
                        unitsInSquadCount.Add(unitsCount);
                    }
                    // There is a squad with too small count
                    if (squadsCountMax - squadsCountMin > 1)
                    {
                        // The floored mean is the target size. Example: living counts 5, 2 and 5
                        // sum to 12 over three squads, giving 4, so squad 1 needs 2 units.
                        var averageSquadCount = Mathf.FloorToInt(unitsInSquadCount.Sum() / (float)_allSquads.Count);
                        var regroups = new List<(ulong, ulong, int, int)>();

                        for (var i = 0; i < _allSquads.Count; i++)
                        {
                            var currentSquad = _allSquads[i];

                            // For each missing unit, the first dead slot of the short squad is
                            // filled by the last living unit of the first other squad still above
                            // the average, and the dead unit moves into the donor's slot. With
                            // counts 5, 2, 5 the first swap takes from squad 0 (giving 4, 3, 5)
                            // and the second from squad 2 (giving 4, 4, 4).
                            for (int j = 0, missingUnits = averageSquadCount - unitsInSquadCount[i]; j < missingUnits; j++)
                            {
                                var firstDeadUnitIndex = GetFirstDeadUnitIndex(currentSquad);
                                if (firstDeadUnitIndex < 0)
                                {
                                    // No dead slot means the squad cannot take more units, so its
                                    // remaining shortfall is skipped.
                                    break;
                                }

                                for (int k = 0; k < _allSquads.Count; k++)
                                {
                                    if (i != k)
                                    {
                                        var otherSquad = _allSquads[k];
                                        // A donor is above the average, and the average is never
                                        // negative, so it holds at least one living unit and
                                        // GetLastAliveUnitIndex returns a valid index.
                                        if (unitsInSquadCount[k] - averageSquadCount > 0)
                                        {
                                            var lastAliverUnitIndex = GetLastAliveUnitIndex(otherSquad);

                                            // Each entry records the donor Id, the receiver Id,
                                            // the donor slot and the receiver slot, in the order
                                            // the swaps happened.
                                            regroups.Add((otherSquad.Id, currentSquad.Id, lastAliverUnitIndex, firstDeadUnitIndex));
                                            var tmp = currentSquad.Units[firstDeadUnitIndex];
                                            currentSquad.Units[firstDeadUnitIndex] = otherSquad.Units[lastAliverUnitIndex];
                                            otherSquad.Units[lastAliverUnitIndex] = tmp;

                                            unitsInSquadCount[i]++;
                                            unitsInSquadCount[k]--;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsRegroup(regroups);
                    }
                }
            }

            /// <summary>
            /// Scans from the end; returns -1 when every unit has zero health or the list is empty.
            /// </summary>
            private int GetLastAliveUnitIndex(HexCreatureSquadModel squad)
            {
                for (int i = squad.Units.Count - 1; i >= 0; i--)
                {
                    if (squad.Units[i].Health > 0)
                    {
                        return i;
                    }
                }

                return -1;
            }

            /// <summary>
            /// Scans from the start; returns -1 when no unit is at zero health or below.
            /// </summary>
            private int GetFirstDeadUnitIndex(HexCreatureSquadModel squad)
            {
                for (int i = 0; i < squad.Units.Count; i++)
                {
                    if (squad.Units[i].Health <= 0)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Steps through an ActionGraph one node per execution, keeping its place in the graph's
        /// own CurrentNodeGuid. It returns Continue while more nodes remain and Complete at the end
        /// node, when there is no start node, or on a node of an unexpected type.
        /// </summary>
        private class ExecuteActionGraphCommand : Command
        {
            private readonly ActionGraph _graph;
            private readonly Player _player;
            private readonly object _executor;
            private readonly object _interactor;
            /// <summary>
            /// Built on the first execution and reused on later steps, so nodes of one run share a
            /// single action context.
            /// </summary>
            private IActionContext _context;

            public ExecuteActionGraphCommand(ActionGraph graph, Player player, object executor, object interactor)
            {
                _graph = graph;
                _player = player;
                _executor = executor;
                _interactor = interactor;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                if (_context == null)
                {
                    _context = new ActionContext(_player, context.MapData, context.Savefile, _executor, _interactor, _graph, context.EventManager, context.Locker);
                }

                // An empty guid means the run has not started: this step only moves to the start
                // node, and that node is executed on the next step.
                if (string.IsNullOrEmpty(_graph.CurrentNodeGuid))
                {
                    var startNode = _graph.GetAnyNodeOfType<ActionStartNode>();
                    if (startNode != null)
                    {
                        _graph.CurrentNodeGuid = startNode.Guid;
                        return CommandResult.Continue;
                    }
                    else
                    {
                        return CommandResult.Complete;
                    }
                }
                else
                {
                    var node = _graph.GetNode(_graph.CurrentNodeGuid);

                    // A command node's sub-commands are pushed before the node runs; a node can be
                    // both a command node and a flow node.
                    if (node is ICommandFlowNode)
                    {
                        HandleCommandNode(node);
                    }

                    if (node is IFlowNode currentNode)
                    {
                        currentNode.Execute(_context);
                        return CommandResult.Continue;
                    }
                    else if (node is ActionEndNode)
                    {
                        // Clearing the guid lets the same graph start again from its start node
                        // the next time it is run.
                        _graph.CurrentNodeGuid = null;
                        return CommandResult.Complete;
                    }
                    else
                    {
                        Debug.LogError(string.Format("Found the node of wrong type: {0}", node.GetType()));
                        return CommandResult.Complete;
                    }
                }
            }

            /// <summary>
            /// The two checks are independent, so a node matching both types would push both
            /// commands.
            /// </summary>
            private void HandleCommandNode(BaseNode node)
            {
                if (node is ActionSwitchTurnNode)
                {
                    PushSubCommand(new SwitchTurnCommand());
                }

                if (node is ActionEndBattletNode) 
                {
                    PushSubCommand(new TryToEndBattleCommand());
                }
            }
        }

        /// <summary>
        /// Carries out an AI task. Only AIMoveTowardsAndAttackTask is handled; any other task
        /// completes without doing anything.
        /// </summary>
        private class ExecuteAITaskCommand : Command
        {
            private readonly AITask _task;

            public ExecuteAITaskCommand(AITask task) 
            {
                _task = task;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                if (_task is AIMoveTowardsAndAttackTask moveTask)
                {
                    var squads = new List<HexCreatureSquadModel>();
                    var targetSquads = new List<HexCreatureSquadModel>();
                    // squads[0] is the lead of the moving group: its stats and position drive the
                    // pathfinding and the attack choice for all of them.
                    SquadHelper.GetAllSquads(moveTask.SquadId, context.MapData.Map, squads);
                    SquadHelper.GetAllSquads(moveTask.TargetSquadId, context.MapData.Map, targetSquads);
                    var squadPositions = squads.Select(s => s.Position).ToList();
                    var squadsPostionsMap = new Dictionary<ulong, Vector2Int>();

                    var targetPosition = context.MapData.Map.GetEntity(moveTask.TargetSquadId).Position;
                    // The group's own tiles and the target tile are passed as blocking tiles to
                    // FindPath.
                    var blockingTiles = new List<Vector2Int>(squadPositions);
                    blockingTiles.Add(targetPosition);
                    var squadStats = HexDatabase.Instance.GetCreature(squads[0].Uid);
                    var path = PathfindingHelper.FindPath(squads[0].Position, targetPosition, context.MapData.ObstacleMask, context.MapData.MovementCostMask, context.MapData.Map.InteractionMask, context.MapData.Map.Size, blockingTiles);

                    if (path != null)
                    {
                        // The path is cut at the first step, after the start, that lands on a tile
                        // that is neither empty nor held by the group, or whose cost exceeds
                        // StepsPerTurn; index 0 is never removed.
                        for (int i = 1; i < path.Count; i++)
                        {
                            if ((context.MapData.IsEmpty(path[i].pos) || squadPositions.Contains(path[i].pos)) && path[i].cost <= squadStats.StepsPerTurn)
                            {
                                continue;
                            }

                            path.RemoveRange(i, path.Count - i);
                            break;
                        }

                        if (path.Count > 0)
                        {
                            var targetSquadPosition = path.Last().pos;

                            // Hex distance from the lead's current position, not from the end of
                            // the path.
                            var distance = HexHelper.AxialDistance(HexHelper.OddToAxial(squads[0].Position), HexHelper.OddToAxial(targetPosition));
                            // A ranged unit already in range attacks without moving: at distance 1
                            // it uses melee, otherwise ranged.
                            if (squadStats is HexRangedCreature rangedCreature && rangedCreature.Range >= distance)
                            {
                                if (distance == 1)
                                {
                                    PushSubCommand(new MeleeAttackSquadsCommand(squads[0].Id, moveTask.TargetSquadId));
                                }
                                else
                                {
                                    PushSubCommand(new RangedAttackSquadsCommand(squads[0].Id, moveTask.TargetSquadId));
                                }
                            }
                            else
                            {
                                // The lead goes to the last reachable step, and each other squad
                                // takes the first neighbour of that hex, in AXIAL_DIRECTIONS
                                // order, that is empty and not already claimed. A squad with no
                                // such neighbour gets no entry and does not move.
                                var axial = HexHelper.OddToAxial(targetSquadPosition);

                                squadsPostionsMap.Add(squads[0].Id, targetSquadPosition);
                                for (int i = 1; i < squads.Count; i++)
                                {
                                    for (int j = 0; j < 6; j++)
                                    {
                                        var newPos = HexHelper.AxialToOdd(axial + HexHelper.AXIAL_DIRECTIONS[j]);
                                        if (!squadsPostionsMap.Values.Contains(newPos) && context.MapData.IsEmpty(newPos))
                                        {
                                            squadsPostionsMap.Add(squads[i].Id, newPos);
                                            break;
                                        }
                                    }
                                }

                                // The melee attack is pushed after the move. It does nothing if
                                // the group still ends up out of contact, because
                                // MeleeAttackSquadsCommand checks AreSquadsNearby first.
                                PushSubCommand(new MoveSquadsCommand(squadsPostionsMap));
                                PushSubCommand(new MeleeAttackSquadsCommand(squads[0].Id, moveTask.TargetSquadId));
                            }
                        }
                        else
                        {
                            PushSubCommand(new MeleeAttackSquadsCommand(squads[0].Id, moveTask.TargetSquadId));
                        }
                    }
                }

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// Melee between two squad groups: only attacker and target squads on adjacent hexes take
        /// part, and their combined damage is split evenly over the target squads in contact.
        /// </summary>
        private class MeleeAttackSquadsCommand : Command
        {
            private readonly ulong _id;
            private readonly ulong _targetId;

            public MeleeAttackSquadsCommand(ulong id, ulong targetId)
            {
                _id = id;
                _targetId = targetId;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                var squads = new List<HexCreatureSquadModel>();
                var targetSquads = new List<HexCreatureSquadModel>();
                var mapModel = context.MapData.Map;
                SquadHelper.GetAllSquads(_id, mapModel, squads);
                SquadHelper.GetAllSquads(_targetId, mapModel, targetSquads);

                // A group with no contact with the target group ends the command with no events
                // and no action spent.
                if (!SquadHelper.AreSquadsNearby(squads, targetSquads))
                {
                    return CommandResult.Complete;
                }

                // Every attacking squad uses the lead squad's creature stats.
                var squadStats = HexDatabase.Instance.GetCreature(squads[0].Uid);

                var attackingSquads = new HashSet<HexCreatureSquadModel>();
                var attackedSquads = new HashSet<HexCreatureSquadModel>();
                // Pairs at hex distance 1 are collected; sets keep each squad once even when it
                // touches several squads of the other group.
                foreach (var target in targetSquads)
                {
                    foreach (var squad in squads)
                    {
                        if (HexHelper.AxialDistance(HexHelper.OddToAxial(squad.Position), HexHelper.OddToAxial(target.Position)) == 1)
                        {
                            attackingSquads.Add(squad);
                            attackedSquads.Add(target);
                        }
                    }
                }

                var damage = 0.0f;
                foreach (var squad in attackingSquads)
                {
                    // A cavalry squad that has moved at least MinChargeSteps this turn deals
                    // ChargeDamage per unit instead of Damage. StepsMoved is added up by
                    // MoveSquadsCommand and reset at the start of Red's turn.
                    if (squadStats is HexCavalryCreature cav && squad.StepsMoved >= cav.MinChargeSteps)
                    {
                        damage += cav.ChargeDamage * squad.Units.Count;
                    }
                    else
                    {
                        damage += squadStats.Damage * squad.Units.Count;
                    }
                }

                PushSubCommand(new AttackSubCommand(squads, attackingSquads, attackedSquads));
                // Example: two attacking squads of 10 units at Damage 1.5 give 30, and three
                // attacked squads give 10 each. With no attacked squads this is 0f / 0, which is
                // NaN, so the check below fails and no damage command is pushed.
                damage /= attackedSquads.Count;

                if (damage > 0)
                {
                    PushSubCommand(new DamageSquadsCommand(attackedSquads.ToList(), damage));
                }

                // The start-attack event is raised during this step and names every squad of the
                // target group, not only those in contact.
                context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsStartAttack(targetSquads.Select(s => s.Id).ToList());

                return CommandResult.Complete;
            }

            /// <summary>
            /// Raises the melee event for the squads in contact, then spends the action of every
            /// squad in the attacking group.
            /// </summary>
            private class AttackSubCommand : Command
            {
                private readonly List<HexCreatureSquadModel> _squads;
                private readonly HashSet<HexCreatureSquadModel> _attackingSquads;
                private readonly HashSet<HexCreatureSquadModel> _attackedSquads;

                public AttackSubCommand(List<HexCreatureSquadModel> squads, HashSet<HexCreatureSquadModel> attackingSquads, HashSet<HexCreatureSquadModel> attackedSquads)
                {
                    _squads = squads;
                    _attackingSquads = attackingSquads;
                    _attackedSquads = attackedSquads;
                }

                protected override CommandResult ExecuteBeforeChilds(IContext context)
                {
                    context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsAttackMelee(
                        _attackingSquads.Select(s => s.Id).ToList(),
                        _attackedSquads.Select(s => s.Id).ToList()
                    );

                    foreach (var squad in _squads)
                    {
                        squad.HasAction = false;
                        // Only lead squads, those with ParentSquadId 0, get a view update event;
                        // split pieces follow their lead.
                        if (squad.ParentSquadId == 0)
                        {
                            context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadUpdate(squad.Id, false);
                        }
                    }

                    return CommandResult.Complete;
                }
            }
        }

        /// <summary>
        /// Moves several squads to target tiles along their paths in lockstep, one hex per
        /// sub-command, revealing fog after each step, and spends the action of the whole group.
        /// </summary>
        private class MoveSquadsCommand : Command
        {
            private readonly Dictionary<ulong, Vector2Int> _targets;

            public MoveSquadsCommand(Dictionary<ulong, Vector2Int> targets)
            {
                _targets = targets;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                var paths = new List<(HexCreatureSquadModel, List<(Vector2Int, int)>)>();

                foreach (var target in _targets)
                {
                    // Only squads owned by the player whose turn it is are moved; other keys are
                    // skipped with no message.
                    if (context.MapData.Map.GetEntity(target.Key) is HexCreatureSquadModel squad && squad.Player == context.CustomContext.Player)
                    {
                        // The current tiles of all squads in the request are passed to FindPath as
                        // blocking tiles, the moving squad's own start tile included.
                        var blockingTiles = _targets.Keys.ToList().ConvertAll(t => (context.MapData.Map.GetEntity(t) as HexCreatureSquadModel).Position);

                        var path = PathfindingHelper.FindPath(squad.Position, target.Value, context.MapData.ObstacleMask, context.MapData.MovementCostMask, context.MapData.Map.InteractionMask, context.MapData.Map.Size, blockingTiles);

                        // One missing path ends the whole command before any squad moves.
                        if (path == null)
                        {
                            Debug.LogError("No path");
                            return CommandResult.Complete;
                        }

                        paths.Add((squad, path));
                        // A path includes its start tile, so it takes Count - 1 steps; this total
                        // feeds the cavalry charge check.
                        squad.StepsMoved += path.Count - 1;
                    }
                }

                if (paths.Count == 0)
                {
                    Debug.LogError("No path");
                    return CommandResult.Complete;
                }

                var maxPathLength = 0;
                foreach (var mPath in paths)
                {
                    var path = mPath.Item2;

                    if (path == null)
                    {
                        return CommandResult.Complete;
                    }

                    maxPathLength = Mathf.Max(maxPathLength, path.Count);
                }

                var squadStats = HexDatabase.Instance.GetCreature(paths[0].Item1.Uid);
                // Step i holds every squad whose path is longer than i, moving from path[i - 1] to
                // path[i]. Example: paths of 4 and 2 tiles give three steps; only the first squad
                // moves in the second and third.
                for (int i = 1; i < maxPathLength; i++)
                {
                    var subPath = new List<(HexCreatureSquadModel, Vector2Int, Vector2Int)>();
                    foreach (var mPath in paths)
                    {
                        var squad = mPath.Item1;
                        var path = mPath.Item2;

                        if (i < path.Count)
                        {
                            subPath.Add((squad, path[i - 1].Item1, path[i].Item1));
                        }
                    }

                    PushSubCommand(new MoveSquadsSubCommand(subPath));
                    // subPath is never empty here, because the longest path reaches every i below
                    // maxPathLength. Fog is revealed only around the first entry's new tile, with
                    // the vision range of the first path's squad.
                    PushSubCommand(new RevealFogOfWarCommand(subPath[0].Item3, squadStats.VisionRange, (context.MapData.Map.GetEntity(subPath[0].Item1.Id) as HexCreatureSquadModel).Player));
                }

                // The whole group of the first requested squad loses its action, and this happens
                // during this step, before the step moves run.
                var squads = new List<HexCreatureSquadModel>();
                SquadHelper.GetAllSquads(_targets.First().Key, context.MapData.Map, squads);
                foreach (var squad in squads)
                {
                    squad.HasAction = false;
                    if (squad.ParentSquadId == 0)
                    {
                        context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadUpdate(squad.Id, false);
                    }
                }

                return CommandResult.Complete;
            }

            /// <summary>
            /// The step moves change entity positions without rebuilding the obstacle mask, so it
            /// is rebuilt here once after the last step.
            /// </summary>
            protected override void ExecuteAfterChilds(IContext context)
            {
                context.MapData.RefreshObstacleMask();
                context.EventManager.Get<MapDataEvents>().CallOnRefreshObstacleMask();
            }
        }

        private class MoveSquadsSubCommand : Command
        {
            private readonly List<(HexCreatureSquadModel, Vector2Int, Vector2Int)> _data;

            public MoveSquadsSubCommand(List<(HexCreatureSquadModel, Vector2Int, Vector2Int)> data)
            {
                _data = data;
            }

            /// <summary>
            /// Moves each squad to its next tile, then raises one event listing each squad with its
            /// from and to positions.
            /// </summary>
            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                foreach (var tpl in _data)
                {
                    var squad = tpl.Item1;
                    var nextSquadPosition = tpl.Item3;
                    context.MapData.Map.MoveEntity(nextSquadPosition, Vector2.zero, squad.Id);
                }

                context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsMove(_data.Select(d => ((ICreatureSquadModelForView)d.Item1, d.Item2, d.Item3)).ToList());

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// Splits each squad into pieces of at most MaxSoldiersPerHex soldiers and drops each set
        /// of pieces onto a random free cluster in the player's spawn area.
        /// </summary>
        private class PlaceCreatureSquadsRandomly : Command
        {
            private readonly HexCreatureSquadModel[] _squads;
            private readonly Player _player;

            public PlaceCreatureSquadsRandomly(HexCreatureSquadModel[] squads, Player player)
            {
                _squads = squads;
                _player = player;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                if (_squads == null || _squads.Length == 0)
                {
                    Debug.LogWarning("Player has no squads.");
                    return CommandResult.Complete;
                }

                HexSpawnAreaModel area = null;
                // The first spawn area owned by this player is used; with none, nothing is placed
                // and an error is logged.
                foreach (var hexArea in context.MapData.Map.GetEnumerable<HexSpawnAreaModel>(false))
                {
                    if (hexArea.Player == _player)
                    {
                        area = hexArea;
                        break;
                    }
                }

                if (area != null)
                {
                    for (int k = 0; k < _squads.Length; k++)
                    {
                        var split = _squads[k].Split(HexDatabase.Instance.GetCreature(_squads[k].Uid).MaxSoldiersPerHex);
                        var validPositions = new Vector2Int[split.Length];

                        // Randomly places a squad on a place around the point.
                        // If point is occupated - picks a new one and tries again
                        for (int locationI = 0; ; locationI++)
                        {
                            if (locationI > 150)
                            {
                                Debug.LogError("Can't place a squad.");
                                break;
                            }

                            bool isGood = true;

                            var pos = area.GetPosition(UnityEngine.Random.Range(0, area.Points.Count));
                            if (context.MapData.IsEmpty(pos))
                            {
                                var posAxial = HexHelper.OddToAxial(pos);
                                for (int i = 0, max = Mathf.Min(6, validPositions.Length); i < max; i++)
                                {
                                    // Slot 0 is the drawn point itself, so AXIAL_DIRECTIONS[0] is
                                    // never used and neighbours come from directions 1 to 5.
                                    var newPos = i == 0 ? pos : HexHelper.AxialToOdd(posAxial + HexHelper.AXIAL_DIRECTIONS[i]);
                                    if (context.MapData.IsEmpty(newPos))
                                    {
                                        validPositions[i] = newPos;
                                    }
                                    else
                                    {
                                        isGood = false;
                                    }
                                }

                                if (isGood)
                                {
                                    break;
                                }
                            }
                        }

                        for (int i = 0; i < split.Length; i++)
                        {
                            var squad = split[i];
                            // The first piece is the lead with ParentSquadId 0, and every other
                            // piece points at it; this is the parent link that lead-only events
                            // and the AOE grouping rely on.
                            squad.ParentSquadId = i == 0 ? 0 : split[0].Id;
                            squad.Position = validPositions[i];
                            squad.Player = _player;
                            squad.HasAction = true;
                            context.MapData.Map.AddEntity(squad);
                            context.EventManager.Get<MapEvents>().CallOnEntityCreate(squad);
                        }

                        // The mask is rebuilt after each original squad's pieces are added, before
                        // the next squad's placement tests run.
                        context.MapData.RefreshObstacleMask();
                        context.EventManager.Get<MapDataEvents>().CallOnRefreshObstacleMask();
                        context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsCreate(split.Select(s => (ICreatureSquadModelForView)s).ToList());
                    }
                }
                else
                {
                    Debug.LogError("Can't find area to place creatures.");
                }

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// Area attack: every hex within _radius of the target tile is hit, and each squad group
        /// found there takes the same damage share.
        /// </summary>
        private class RangedAttackAOECommand : Command
        {
            private readonly ulong _id;
            private readonly Vector2Int _target;
            private readonly int _radius;

            public RangedAttackAOECommand(ulong id, Vector2Int target, int radius)
            {
                _id = id;
                _target = target;
                _radius = radius;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                var squads = new List<HexCreatureSquadModel>();
                var mapModel = context.MapData.Map;
                SquadHelper.GetAllSquads(_id, mapModel, squads);

                var squadStats = HexDatabase.Instance.GetCreature(squads[0].Uid) as HexRangedCreature;

                var targets = new List<Vector2Int>();
                var targetCube = HexHelper.OddToCube(_target);
                // Cube coordinates with q + r + s = 0 cover exactly the hexes within the radius,
                // 3R(R + 1) + 1 of them, which is 7 for radius 1 and 19 for radius 2.
                for (int q = -_radius; q <= _radius; q++)
                {
                    for (int r = -_radius; r <= _radius; r++)
                    {
                        for (int s = -_radius; s <= _radius; s++)
                        {
                            if (q + r + s == 0)
                            {
                                targets.Add(HexHelper.CubeToOdd(targetCube + new Vector3Int(q, r, s)));
                            }
                        }
                    }
                }

                var damage = 0.0f;
                foreach (var squad in squads)
                {
                    damage += squadStats.RangedDamage * squad.Units.Count;
                }
                // The attack total is divided by twice the number of hexes in the area. Example: 2
                // squads of 10 units at RangedDamage 3 give 60; with radius 1, 60 / 14 is about
                // 4.29 per hit group.
                damage /= targets.Count * 2;

                // Squads are matched by position only, with no check on owner, so the attacker's
                // own squads inside the area are hit as well.
                var targetSquads = mapModel.GetEnumerable<HexCreatureSquadModel>(false);
                var targetSquadDict = new Dictionary<ulong, List<HexCreatureSquadModel>>();
                foreach (var target in targets)
                {
                    foreach (var squad in targetSquads)
                    {
                        if (squad.Position == target)
                        {
                            // Pieces are grouped under their lead's Id so that each group gets one
                            // DamageSquadsCommand and one regroup or surrender check.
                            var id = squad.ParentSquadId == 0 ? squad.Id : squad.ParentSquadId;
                            if (!targetSquadDict.TryGetValue(id, out var list))
                            {
                                list = new List<HexCreatureSquadModel>();
                                targetSquadDict[id] = list;
                            }
                            list.Add(squad);
                        }
                    }
                }

                PushSubCommand(new AttackSubCommand(squads, targets));

                foreach (var tpl in targetSquadDict)
                {
                    PushSubCommand(new DamageSquadsCommand(tpl.Value, damage));
                }

                // Only the first group the dictionary yields is named in the start-attack event.
                context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsStartAttack(targetSquadDict.Values.Take(1).SelectMany(l => l).Select(s => s.Id).ToList());

                return CommandResult.Complete;
            }

            /// <summary>
            /// Raises the ranged event with the affected tiles and spends the attackers' actions.
            /// </summary>
            private class AttackSubCommand : Command
            {
                private readonly List<HexCreatureSquadModel> _attackingSquads;
                private readonly List<Vector2Int> _targets;

                public AttackSubCommand(List<HexCreatureSquadModel> attackingSquads, List<Vector2Int> targets)
                {
                    _attackingSquads = attackingSquads;
                    _targets = targets;
                }

                protected override CommandResult ExecuteBeforeChilds(IContext context)
                {
                    context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsAttackRanged(_attackingSquads.Select(s => s.Id).ToList(), _targets);

                    foreach (var squad in _attackingSquads)
                    {
                        squad.HasAction = false;
                        if (squad.ParentSquadId == 0)
                        {
                            context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadUpdate(squad.Id, false);
                        }
                    }

                    return CommandResult.Complete;
                }
            }
        }

        /// <summary>
        /// Ranged attack on a whole target group: the attackers' RangedDamage times unit count,
        /// summed, is split evenly over every squad of the target group. This command itself checks
        /// neither range nor line of sight.
        /// </summary>
        private class RangedAttackSquadsCommand : Command
        {
            private readonly ulong _id;
            private readonly ulong _targetId;

            public RangedAttackSquadsCommand(ulong id, ulong targetId)
            {
                _id = id;
                _targetId = targetId;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                var squads = new List<HexCreatureSquadModel>();
                var targetSquads = new List<HexCreatureSquadModel>();
                var mapModel = context.MapData.Map;
                SquadHelper.GetAllSquads(_id, mapModel, squads);
                SquadHelper.GetAllSquads(_targetId, mapModel, targetSquads);

                var squadStats = HexDatabase.Instance.GetCreature(squads[0].Uid) as HexRangedCreature;

                var damage = 0.0f;
                foreach (var squad in squads)
                {
                    damage += squadStats.RangedDamage * squad.Units.Count;
                }

                PushSubCommand(new AttackSubCommand(squads, targetSquads));
                // Example: 30 total against a target group of three squads gives 10 to each squad.
                damage /= targetSquads.Count;

                if (damage > 0)
                {
                    PushSubCommand(new DamageSquadsCommand(targetSquads, damage));
                }

                context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsStartAttack(targetSquads.Select(s => s.Id).ToList());

                return CommandResult.Complete;
            }

            /// <summary>
            /// Raises the ranged event with the target squads' tiles and spends the attacking
            /// group's actions.
            /// </summary>
            private class AttackSubCommand : Command
            {
                private readonly List<HexCreatureSquadModel> _squads;
                private readonly List<HexCreatureSquadModel> _targetSquads;

                public AttackSubCommand(List<HexCreatureSquadModel> squads, List<HexCreatureSquadModel> targetSquads)
                {
                    _squads = squads;
                    _targetSquads = targetSquads;
                }

                protected override CommandResult ExecuteBeforeChilds(IContext context)
                {
                    context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadsAttackRanged(
                        _squads.Select(s => s.Id).ToList(),
                        _targetSquads.Select(s => s.Position).ToList()
                    );

                    foreach (var squad in _squads)
                    {
                        squad.HasAction = false;
                        if (squad.ParentSquadId == 0)
                        {
                            context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadUpdate(squad.Id, false);
                        }
                    }

                    return CommandResult.Complete;
                }
            }
        }

        /// <summary>
        /// Reveals fog of war in a hex radius around a tile, for Red only.
        /// </summary>
        private class RevealFogOfWarCommand : Command
        {
            private readonly Vector2Int _center;
            private readonly int _radius;
            private readonly Player _player;

            public RevealFogOfWarCommand(Vector2Int center, int radius, Player player)
            {
                _center = center;
                _radius = radius;
                _player = player;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                // Only Red has a fog mask to reveal; requests for other players complete with no
                // change and no event.
                if (_player != Player.Red)
                {
                    return CommandResult.Complete;
                }

                var centerAxial = HexHelper.OddToAxial(_center);
                var mapData = context.MapData;

                // Every map tile is checked by hex distance, so the cost grows with map size, not
                // with radius.
                for (int i = 0; i < mapData.Map.Size.x; i++)
                {
                    for (int j = 0; j < mapData.Map.Size.y; j++)
                    {
                        var pos = new Vector2Int(i, j);
                        if (HexHelper.AxialDistance(centerAxial, HexHelper.OddToAxial(pos)) <= _radius)
                        {
                            mapData.RevealFogOfWar(pos);
                        }
                    }
                }

                // The whole mask is sent after the scan, not only the tiles that changed.
                context.EventManager.Get<TacticalEvents>().CallOnUpdateFogOfWar(mapData.FogOfWarMask, mapData.Map.Size);

                return CommandResult.Complete;
            }
        }

        private class StartGameCommand : Command
        {
            /// <summary>
            /// Queues a fog reveal for every squad on the map, then announces the start with the
            /// position of Red's spawn area.
            /// </summary>
            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                foreach (var squad in context.MapData.Map.GetEnumerable<HexCreatureSquadModel>(false))
                {
                    var squadStats = HexDatabase.Instance.GetCreature(squad.Uid);
                    PushSubCommand(new RevealFogOfWarCommand(squad.Position, squadStats.VisionRange, squad.Player));
                }

                // First throws InvalidOperationException if the map has no spawn area owned by
                // Red.
                context.EventManager.Get<TacticalEvents>().CallOnStartGame(context.MapData.Map.GetEnumerable<HexSpawnAreaModel>(false).First(a => a.Player == Player.Red).Position);

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// Advances the turn by _count players, ends the old turn, runs the enabled global
        /// triggers, and then starts the new turn if the battle is still on.
        /// </summary>
        private class SwitchTurnCommand : Command
        {
            /// <summary>
            /// Kept in a field because the after-children hook announces the same player picked
            /// here.
            /// </summary>
            private Player _nextPlayer;
            private readonly int _count;

            public SwitchTurnCommand(int count = 1)
            {
                _count = count;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                // Adds _count to the current player's value and wraps it modulo PlayerCount;
                // StartGame uses a count of 1 or 2 to choose who begins.
                _nextPlayer = (Player)(((int)context.CustomContext.Player + _count) % context.CustomContext.PlayerCount);

                var currentPlayer = context.CustomContext.Player;
                if (currentPlayer != Player.Unknown)
                {
                    context.EventManager.Get<TacticalEvents>().CallOnEndTurn(currentPlayer);
                }

                // The new player is set before the triggers are queued, so their graphs see the
                // new turn.
                context.CustomContext.Player = _nextPlayer;

                foreach (var trigger in context.MapData.Map.GlobalTriggers)
                {
                    if (trigger.Enabled)
                    {
                        // Every trigger graph runs as Player.Red with the trigger itself as the
                        // executor.
                        PushSubCommand(new ExecuteActionGraphCommand(trigger.Graph, Player.Red, trigger, null));
                    }
                }

                return CommandResult.Complete;
            }

            /// <summary>
            /// Runs after the trigger graphs; they can push TryToEndBattleCommand, which is why
            /// BattleInProgress is checked here and not earlier.
            /// </summary>
            protected override void ExecuteAfterChilds(IContext context)
            {
                if (context.CustomContext.Player == Player.Red)
                {
                    // On Red's turn, every squad on the map, of every owner, gets its action back
                    // and its step count cleared.
                    foreach (var squad in context.MapData.Map.GetEnumerable<HexCreatureSquadModel>(false))
                    {
                        squad.HasAction = true;
                        squad.StepsMoved = 0;
                        if (squad.ParentSquadId == 0)
                        {
                            context.EventManager.Get<TacticalEvents>().CallOnCreatureSquadUpdate(squad.Id, true);
                        }
                    }
                }

                if (context.CustomContext.BattleInProgress)
                {
                    context.EventManager.Get<TacticalEvents>().CallOnStartTurn(_nextPlayer);
                }
            }
        }

        private class TryToEndBattleCommand : Command
        {
            /// <summary>
            /// Ends the battle when every squad found belongs to a single owner. With no squads at
            /// all, the winner stays Unknown and the battle still ends.
            /// </summary>
            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                var winner = Player.Unknown;
                foreach (var squad in context.MapData.Map.GetEnumerable<HexCreatureSquadModel>(false))
                {
                    if (winner == Player.Unknown)
                    {
                        winner = squad.Player;
                    }
                    else if (winner != squad.Player)
                    {
                        // A second owner means the battle goes on; no state changes.
                        return CommandResult.Complete;
                    }
                }

                context.CustomContext.BattleInProgress = false;
                context.EventManager.Get<TacticalEvents>().CallOnEndBattle(winner);

                return CommandResult.Complete;
            }
        }

        private class TryToEndTurnCommand : Command
        {
            /// <summary>
            /// Switches the turn once no squad of the current player has an action left.
            /// </summary>
            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                foreach (var squad in context.MapData.Map.GetEnumerable<HexCreatureSquadModel>(false))
                {
                    if (squad.Player == context.CustomContext.Player && squad.HasAction)
                    {
                        return CommandResult.Complete;
                    }
                }
                
                PushSubCommand(new SwitchTurnCommand());

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// Events are registered at construction so that listeners can subscribe before Initialize.
        /// </summary>
        public GameController()
        {
            RegisterEvents();
        }

        /// <summary>
        /// Must run before any turn or query: it stores the savefile the queries read, resets the
        /// context, and passes the map, savefile, events, locker and context to InitContext.
        /// </summary>
        public void Initialize(Savefile savefile)
        {
            _savefile = savefile;
            _context.Init();

            InitContext(savefile.TacticalMap, savefile, _eventManager, _locker, _context);
        }

        /// <summary>
        /// Both sides are placed in one turn, Red first and then Blue.
        /// </summary>
        public bool PlaceSquadsRandomly(HexCreatureSquadModel[] redSquads, HexCreatureSquadModel[] blueSquads)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new PlaceCreatureSquadsRandomly(redSquads, Player.Red));
                turn.Push(new PlaceCreatureSquadsRandomly(blueSquads, Player.Blue));
            });
        }

        /// <summary>
        /// Red begins with a step of one from the current player and any other choice with a step
        /// of two. After Init the current player is Unknown, so the outcome depends on the Player
        /// enum's numbering.
        /// </summary>
        public bool StartGame(Player beginer)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new StartGameCommand());
                turn.Push(new SwitchTurnCommand(beginer == Player.Red ? 1 : 2));
            });
        }

        /// <summary>
        /// Returns false with no turn built once the battle has ended.
        /// </summary>
        public bool StartNewTurn()
        {
            if (!Context.BattleInProgress)
            {
                return false;
            }

            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new SwitchTurnCommand());
            });
        }

        /// <summary>
        /// True when a path exists and the cost of its last step is within the squad's
        /// StepsPerTurn. False when the id is not a squad or no path is found.
        /// </summary>
        public bool IsReachableBySquad(ulong id, Vector2Int position, List<Vector2Int> squadsPositions)
        {
            if (_savefile.TacticalMap.Map.GetEntity(id) is HexCreatureSquadModel squad)
            {
                var squadStats = HexDatabase.Instance.GetCreature(squad.Uid);
                var path = PathfindingHelper.FindPath(squad.Position, position, _savefile.TacticalMap.ObstacleMask, _savefile.TacticalMap.MovementCostMask, _savefile.TacticalMap.Map.InteractionMask, _savefile.TacticalMap.Map.Size, squadsPositions);

                if (path != null && path[path.Count - 1].cost <= squadStats.StepsPerTurn)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the tiles the squad can reach within StepsPerTurn into resultPositions; nothing
        /// is written when the id is not a squad.
        /// </summary>
        public void GetReachableBySquadArea(ulong id, List<Vector2Int> resultPositions, List<Vector2Int> squadsPositions)
        {
            if (_savefile.TacticalMap.Map.GetEntity(id) is HexCreatureSquadModel squad)
            {
                var squadStats = HexDatabase.Instance.GetCreature(squad.Uid);
                PathfindingHelper.FindArea(squad.Position, squadStats.StepsPerTurn, _savefile.TacticalMap.ObstacleMask, _savefile.TacticalMap.MovementCostMask, _savefile.TacticalMap.Map.InteractionMask, _savefile.TacticalMap.Map.Size, resultPositions, squadsPositions);
            }
        }

        public bool AreSquadsNearby(ulong id, ulong targetId)
        {
            return SquadHelper.AreSquadsNearby(id, targetId, _savefile.TacticalMap.Map);
        }

        /// <summary>
        /// Appends only lead squads, those with ParentSquadId 0, owned by the player; the result
        /// list is not cleared first.
        /// </summary>
        public void GetAllSquads(Player player, List<ICreatureSquadModelForView> resultSquads)
        {
            foreach (var squad in _savefile.TacticalMap.Map.GetEnumerable<HexCreatureSquadModel>(false))
            {
                if (squad.ParentSquadId == 0 && squad.Player == player)
                {
                    resultSquads.Add(squad);
                }
            }
        }

        public void GetAllSquads(ulong id, List<ICreatureSquadModelForView> resultSquads)
        {
            SquadHelper.GetAllSquads(id, _savefile.TacticalMap.Map, resultSquads);
        }

        /// <summary>
        /// Moving deals no damage, so only the end-of-turn check follows.
        /// </summary>
        public bool MoveSquads(Dictionary<ulong, Vector2Int> targets)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new MoveSquadsCommand(targets));
                turn.Push(new TryToEndTurnCommand());
            });
        }

        /// <summary>
        /// After an attack, the turn may end and then the battle may end, in that order.
        /// </summary>
        public bool AttackSquadsMelee(ulong id, ulong targetId)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new MeleeAttackSquadsCommand(id, targetId));
                turn.Push(new TryToEndTurnCommand());
                turn.Push(new TryToEndBattleCommand());
            });
        }

        /// <summary>
        /// The first dictionary key is treated as the lead both for the move and for the melee
        /// attack.
        /// </summary>
        public bool MoveAndAttackSquadsMelee(Dictionary<ulong, Vector2Int> targets, ulong targetId)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new MoveSquadsCommand(targets));
                turn.Push(new MeleeAttackSquadsCommand(targets.First().Key, targetId));
                turn.Push(new TryToEndTurnCommand());
                turn.Push(new TryToEndBattleCommand());
            });
        }

        public bool AttackSquadsRanged(ulong id, ulong targetId)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new RangedAttackSquadsCommand(id, targetId));
                turn.Push(new TryToEndTurnCommand());
                turn.Push(new TryToEndBattleCommand());
            });
        }

        public bool AttackSquadsRangedAOE(ulong id, Vector2Int target, int radius)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new RangedAttackAOECommand(id, target, radius));
                turn.Push(new TryToEndTurnCommand());
                turn.Push(new TryToEndBattleCommand());
            });
        }

        public bool ExecuteAITask(AITask task)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new ExecuteAITaskCommand(task));
                turn.Push(new TryToEndTurnCommand());
                turn.Push(new TryToEndBattleCommand());
            });
        }

        /// <summary>
        /// Only the player whose turn it is can end it, and only while the battle is running.
        /// </summary>
        public bool EndTurn(Player player)
        {
            if (CurrentPlayer != player || !Context.BattleInProgress)
            {
                return false;
            }

            return StartNewTurn();
        }

        public bool Simulate()
        {
            return Execute();
        }

        /// <summary>
        /// Each group is registered under its interface and its concrete type; the commands fetch
        /// the concrete types, for example Get&lt;TacticalEvents&gt;().
        /// </summary>
        private void RegisterEvents()
        {
            _eventManager.Register<ITacticalEvents, TacticalEvents>(new TacticalEvents());
            _eventManager.Register<IMapEvents, MapEvents>(new MapEvents());
            _eventManager.Register<IMapDataEvents, MapDataEvents>(new MapDataEvents());
            _eventManager.Register<IInteractionEvents, InteractionEvents>(new InteractionEvents());
        }
    }
}
