/*
 * Runs the strategic map for a save: each public action queues one command into a turn and
 * executes it, and commands push sub-commands that walk heroes, reveal fog, switch turns, run
 * action graphs and start interactions. State lives in the savefile and map models, and views
 * learn of changes only through the four event groups registered at construction. Initialize must
 * run before other calls, as it binds the savefile and builds the command context. A hero move
 * becomes per-step commands, an end-of-walk command and an optional interaction, each checking the
 * hero's position.
 */
using System.Collections.Generic;
using System.Linq;
using SOLNEVO;
using SOLNEVO.Strategic;
using UnityEngine;
using UnityEngine.Localization;

namespace HexPuzzle
{
    public class GameController : BaseController<Savefile>
    {
        /// <summary>
        /// Lock name taken while a message interaction is shown; DialogMessage.Skip releases it.
        /// </summary>
        private const string MESSAGE_LOCK = "MessageInteraction";

        /// <summary>
        /// Message for the dialog view: the text is a key in the Messages localization table, it
        /// has no character or background, and skipping releases the message lock.
        /// </summary>
        private class DialogMessage : IDialogMessageForView
        {
            private readonly LocalizedString _message;
            private readonly IControllerLocker _locker;

            public LocalizedString Message => _message;
            public HexCharacter Character => null;
            public HexBackground Background => null;

            public DialogMessage(string text, IControllerLocker locker)
            {
                _message = new LocalizedString("Messages", text);
                _locker = locker;
            }

            public void Skip() => _locker.Unlock(MESSAGE_LOCK);
        }

        /// <summary>
        /// Null until Initialize, so CurrentPlayer reports Unknown before then.
        /// </summary>
        private Savefile _savefile;
        private EventManager _eventManager = new EventManager();
        private ControllerLocker _locker = new ControllerLocker();

        /// <summary>
        /// The local player is always Red; several commands below also hard-code Red as the human
        /// side.
        /// </summary>
        public Player SelfPlayer => Player.Red;
        public Player CurrentPlayer => _savefile == null ? Player.Unknown : _savefile.Player;

        public IEventManager EventManager => _eventManager;
        public IControllerLocker Locker => _locker;

        private static int GetVisionRange(Savefile savefile, HexHeroModel hero)
        {
            // Largest vision range among the hero's squads; DefaultIfEmpty makes a hero with no
            // squads return 0, which reveals only its own tile. Squads with ranges 2 and 3 give 3.
            return savefile.GetHeroData(hero).Squads.Select(s => HexDatabase.Instance.GetCreature(s.Uid).VisionRange).DefaultIfEmpty().Max();
        }

        private static void ResetSteps(HexMapModel map)
        {
            // Every hero on the map, whatever its owner, is refilled to its database steps per
            // day.
            foreach (var hero in map.GetEnumerable<HexHeroModel>())
            {
                hero.StepsLeft = HexDatabase.Instance.GetHero(hero.Uid).StrategicMapStepsPerDay;
            }
        }

        // An interactable object or a creature at the position.
        private static HexInteractableEntityModel GetTargetEntity(HexMapModel map, Vector2Int position)
        {
            // Creatures count whether or not they have an interaction, objects only when
            // interactable; other interactable entities at the position are ignored.
            return map.GetEnumerable<HexInteractableEntityModel>().FirstOrDefault(e => e.Position == position && (e is HexCreatureModel || e is HexObjectModel { IsInteractable: true }));
        }

        private static List<(Vector2Int pos, int cost)> FindHeroPath(Savefile.MapData mapData, HexHeroModel hero, Vector2Int target)
        {
            // When something stands on the target, the target is passed as ignored so the path can
            // end on it; callers treat each cost as cumulative, with the first entry at the hero's
            // tile.
            var ignore = GetTargetEntity(mapData.Map, target) != null ? new List<Vector2Int> { target } : null;
            return PathfindingHelper.FindPath(hero.Position, target, mapData.ObstacleMask, mapData.MovementCostMask, mapData.Map.InteractionMask, mapData.Map.Size, ignore);
        }

        /// <summary>
        /// Walks an action graph one node per call, keeping the position in the graph's own
        /// CurrentNodeGuid, so a run can pause and resume and a finished run resets it for the next
        /// one.
        /// </summary>
        private class ExecuteActionGraphCommand : Command
        {
            private readonly ActionGraph _graph;
            private readonly Player _player;
            private readonly object _executor;
            private readonly object _interactor;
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
                // The context is built once, on the first call, and reused for every later node of
                // this run.
                if (_context == null)
                {
                    _context = new ActionContext(_player, context.MapData, context.Savefile, _executor, _interactor, _graph, context.EventManager, context.Locker);
                }

                // No current node means a fresh run: a graph with no start node completes without
                // doing anything, otherwise the start node becomes current for the next call.
                if (string.IsNullOrEmpty(_graph.CurrentNodeGuid))
                {
                    var startNode = _graph.GetAnyNodeOfType<ActionStartNode>();
                    if (startNode == null)
                    {
                        return CommandResult.Complete;
                    }

                    _graph.CurrentNodeGuid = startNode.Guid;
                    return CommandResult.Continue;
                }

                var node = _graph.GetNode(_graph.CurrentNodeGuid);

                // A switch-turn node queues a turn switch as a sub-command, then still goes
                // through the checks below.
                if (node is ActionSwitchTurnNode)
                {
                    PushSubCommand(new SwitchTurnCommand());
                }

                // Flow nodes set the next current node themselves, so the command continues with
                // that node.
                if (node is IFlowNode currentNode)
                {
                    currentNode.Execute(_context);
                    return CommandResult.Continue;
                }

                if (node is not ActionEndNode)
                {
                    Debug.LogError(string.Format("Found the node of wrong type: {0}", node.GetType()));
                }

                // Clearing the guid lets the same graph start again from its start node next time,
                // e.g. a global trigger on the next turn switch.
                _graph.CurrentNodeGuid = null;
                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// Reveals every tile within a hex radius of a center and sends the whole fog mask to
        /// views; other players' heroes reveal nothing.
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
                if (_player != Player.Red)
                {
                    return CommandResult.Complete;
                }

                var centerAxial = HexHelper.OddToAxial(_center);
                var mapData = context.MapData;

                // Every tile is checked by axial distance, so radius 1 reveals the center and
                // those of its six neighbours on the map, and radius 0 only the center.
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

                context.EventManager.Get<StrategicEvents>().CallOnUpdateFogOfWar(mapData.FogOfWarMask, mapData.Map.Size);

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// First turn: each hero's vision is queued, steps are refilled and the day set to 1; game
        /// start and day 1 are announced only after the reveals run.
        /// </summary>
        private class StartGameCommand : Command
        {
            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                foreach (var hero in context.MapData.Map.GetEnumerable<HexHeroModel>())
                {
                    PushSubCommand(new RevealFogOfWarCommand(hero.Position, GetVisionRange(context.Savefile, hero), hero.Player));
                }

                ResetSteps(context.MapData.Map);
                context.Savefile.Day = 1;

                return CommandResult.Complete;
            }

            protected override void ExecuteAfterChilds(IContext context)
            {
                var events = context.EventManager.Get<StrategicEvents>();
                events.CallOnStartGame();
                events.CallOnStartDay(context.Savefile.Day);
            }
        }

        private class SwitchTurnCommand : Command
        {
            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                var savefile = context.Savefile;
                var map = context.MapData.Map;
                var events = context.EventManager.Get<StrategicEvents>();
                // Turn order is the distinct owners of heroes in ascending enum order; at least
                // one hero is needed for the wrap to players[0].
                var players = map.GetEnumerable<HexHeroModel>().Select(h => h.Player).Distinct().OrderBy(p => p).ToList();

                // A player with no AI here ends its turn at once.
                do
                {
                    // If Red sorts before Blue and it is Red's turn, one call ends Red, starts and
                    // ends Blue, opens a new day and stops on Red; with no Red hero the loop runs
                    // once.
                    if (savefile.Player != Player.Unknown)
                    {
                        events.CallOnEndTurn(savefile.Player);
                    }

                    // Moves to the first player after the current one; past the last, a new day
                    // starts and order wraps to the first.
                    var nextPlayer = players.FirstOrDefault(p => p > savefile.Player, Player.Unknown);
                    if (nextPlayer == Player.Unknown)
                    {
                        StartNewDay(context);
                        nextPlayer = players[0];
                    }

                    savefile.Player = nextPlayer;

                    // Red's turn start is announced once, after the triggers, by
                    // ExecuteAfterChilds; other players are announced here and ended on the next
                    // loop pass.
                    if (nextPlayer != Player.Red)
                    {
                        events.CallOnStartTurn(nextPlayer);
                    }
                }
                while (savefile.Player != Player.Red && players.Contains(Player.Red));

                // Each enabled global trigger runs for Red with itself as executor and no
                // interactor, on every switch.
                foreach (var trigger in map.GlobalTriggers)
                {
                    if (trigger.Enabled)
                    {
                        PushSubCommand(new ExecuteActionGraphCommand(trigger.Graph, Player.Red, trigger, null));
                    }
                }

                return CommandResult.Complete;
            }

            protected override void ExecuteAfterChilds(IContext context)
            {
                context.EventManager.Get<StrategicEvents>().CallOnStartTurn(context.Savefile.Player);
            }

            /// <summary>
            /// Ends the day, advances the counter, refills steps and pays out resources from
            /// buildings Red owns.
            /// </summary>
            private void StartNewDay(IContext context)
            {
                var map = context.MapData.Map;
                var events = context.EventManager.Get<StrategicEvents>();

                events.CallOnEndDay(context.Savefile.Day);
                context.Savefile.Day++;
                events.CallOnStartDay(context.Savefile.Day);
                ResetSteps(map);

                foreach (var entity in map.GetEnumerable<HexInteractableEntityModel>())
                {
                    if (entity.Interaction is CapturableBuildingInteraction building && building.Player == Player.Red)
                    {
                        foreach (var resource in building.ResourcesGeneration)
                        {
                            // Each resource adds its amount to the variable of that name: 100 gold
                            // plus 25 gives 125, which is stored and announced.
                            var value = map.GlobalVariables.GetInt(resource.Name) + resource.Amount;
                            map.GlobalVariables.SetInt(resource.Name, value);
                            context.EventManager.Get<MapEvents>().CallOnIntVariableChange(resource.Name, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a move order into sub-commands: one per path step, an end-of-walk command, then an
        /// interaction with whatever stands on the target.
        /// </summary>
        private class MoveHeroCommand : Command
        {
            private readonly ulong _id;
            private readonly Vector2Int _target;

            public MoveHeroCommand(ulong id, Vector2Int target)
            {
                _id = id;
                _target = target;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                var mapData = context.MapData;
                var hero = mapData.Map.GetHero(_id);
                var path = FindHeroPath(mapData, hero, _target);

                // No path means nothing is queued, including any interaction.
                if (path == null)
                {
                    return CommandResult.Complete;
                }

                var entity = GetTargetEntity(mapData.Map, _target);

                // An object or creature on an obstacle is met from the tile before it.
                if (_target != hero.Position && !mapData.IsEmpty(_target))
                {
                    // Path [(A,0),(B,1),(C,3)] with a creature on C becomes [(A,0),(B,1)]: one
                    // step of cost 1, and the interaction happens from B.
                    path.RemoveAt(path.Count - 1);
                }

                // Cleared before queuing so a stop left from an earlier walk does not cancel this
                // one.
                hero.StopRequested = false;

                if (path.Count > 1)
                {
                    context.EventManager.Get<StrategicEvents>().CallOnHeroStartWalk(hero.Id, hero.Player);

                    // Each step costs the difference of cumulative costs, so the hero pays per
                    // tile and can run out mid-path.
                    for (int i = 1; i < path.Count; i++)
                    {
                        PushSubCommand(new MoveHeroSubCommand(hero, path[i - 1].pos, path[i].pos, path[i].cost - path[i - 1].cost));
                    }

                    // Queued after the steps and not conditional on them, so obstacles are
                    // refreshed once per walk.
                    PushSubCommand(new EndWalkCommand(hero));
                }

                if (entity != null)
                {
                    // The interaction is tied to the last path position; InteractCommand skips it
                    // if the hero did not get there.
                    PushSubCommand(new InteractCommand(hero, entity, path[path.Count - 1].pos));
                }

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// One tile of a walk: it pays the cost, moves the hero, reveals fog around the new tile
        /// and fires proximity triggers in range.
        /// </summary>
        private class MoveHeroSubCommand : Command
        {
            private readonly HexHeroModel _hero;
            private readonly Vector2Int _from;
            private readonly Vector2Int _to;
            private readonly int _cost;

            public MoveHeroSubCommand(HexHeroModel hero, Vector2Int from, Vector2Int to, int cost)
            {
                _hero = hero;
                _from = from;
                _to = to;
                _cost = cost;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                // A stop, a missed step or steps run out end the walk here.
                if (_hero.StopRequested || _hero.Position != _from || _hero.StepsLeft < _cost)
                {
                    // Because each step checks that the hero is on its start tile, one skipped
                    // step skips all later ones: with 2 steps left and costs 1, 1, 2, the hero
                    // moves twice and stops.
                    return CommandResult.Complete;
                }

                _hero.StepsLeft -= _cost;
                context.MapData.Map.MoveEntity(_to, Vector2.zero, _hero.Id);
                context.EventManager.Get<StrategicEvents>().CallOnHeroWalk(_hero.Id, _from, _to);

                PushSubCommand(new RevealFogOfWarCommand(_to, GetVisionRange(context.Savefile, _hero), _hero.Player));

                var heroAxial = HexHelper.OddToAxial(_to);
                foreach (var trigger in context.MapData.Map.GetEnumerable<HexProximityTriggerModel>())
                {
                    // Each trigger in range is disabled as it fires, then interacts with the hero
                    // at this tile.
                    if (trigger.IsInteractable && HexHelper.AxialDistance(heroAxial, HexHelper.OddToAxial(trigger.Position)) <= trigger.Range)
                    {
                        trigger.Enabled = false;
                        PushSubCommand(new InteractCommand(_hero, trigger, _to));
                    }
                }

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// Recomputes the obstacle mask after the hero's walk and tells views, then reports the end
        /// of the walk.
        /// </summary>
        private class EndWalkCommand : Command
        {
            private readonly HexHeroModel _hero;

            public EndWalkCommand(HexHeroModel hero)
            {
                _hero = hero;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                context.MapData.RefreshObstacleMask();
                context.EventManager.Get<MapDataEvents>().CallOnRefreshObstacleMask();
                context.EventManager.Get<StrategicEvents>().CallOnHeroEndWalk(_hero.Id, _hero.Player);

                return CommandResult.Complete;
            }
        }

        /// <summary>
        /// Applies the target's interaction once the hero stands at the expected tile; interaction
        /// types not matched below only raise the interact event.
        /// </summary>
        private class InteractCommand : Command
        {
            private readonly HexHeroModel _hero;
            private readonly HexInteractableEntityModel _entity;
            private readonly Vector2Int _position;

            public InteractCommand(HexHeroModel hero, HexInteractableEntityModel entity, Vector2Int position)
            {
                _hero = hero;
                _entity = entity;
                _position = position;
            }

            protected override CommandResult ExecuteBeforeChilds(IContext context)
            {
                if (_hero.Position != _position)
                {
                    return CommandResult.Complete;
                }

                context.EventManager.Get<StrategicEvents>().CallOnHeroInteract(_hero.Id, _entity.Id);

                switch (_entity.Interaction)
                {
                    case MessageInteraction message:
                        // The lock is held until the player skips the message through
                        // DialogMessage.
                        context.Locker.Lock(MESSAGE_LOCK);
                        context.EventManager.Get<InteractionEvents>().CallOnMessage(new DialogMessage(message.Text, context.Locker), _hero.Player);
                        break;

                    case CapturableBuildingInteraction building:
                        // Capture hands the building to the hero's owner; StartNewDay pays out
                        // only for buildings Red owns.
                        building.Player = _hero.Player;
                        context.EventManager.Get<MapEvents>().CallOnEntityChange(_entity);
                        break;

                    case ActionInteraction action:
                        PushSubCommand(new ExecuteActionGraphCommand(action.Graph, _hero.Player, _entity, _hero));
                        break;

                    case StartBattleInteraction battle:
                        StartBattle(context, battle);
                        break;
                }

                return CommandResult.Complete;
            }

            // The battle runs outside this simulation: its callback applies the result.
            private void StartBattle(IContext context, StartBattleInteraction battle)
            {
                // Each enemy group becomes one Blue squad with at most SoldiersPerUnit units at
                // full health: 15 enemies with a cap of 10 give one squad of 10.
                var enemySquads = battle.Enemies.Select(e => new HexCreatureSquadModel(
                    e.Creature.Uid,
                    0,
                    Vector2Int.zero,
                    Player.Blue,
                    Mathf.Min(e.Count, e.Creature.SoldiersPerUnit),
                    e.Creature.Health
                )).ToArray();

                // Red starts the battle and retry is allowed; on any result other than a Red win
                // the callback leaves the map unchanged.
                context.EventManager.Get<StrategicEvents>().CallOnStartBattle(battle.Map, _hero.Id, _entity.Id, enemySquads, true, Player.Red, data =>
                {
                    if (data.Winner != Player.Red)
                    {
                        return;
                    }

                    // On a win the hero's squads are replaced by the battle's own squads, the
                    // enemy is disabled and both masks are rebuilt before views are told.
                    context.Savefile.GetHeroData(_hero).Squads = data.SelfSquads;
                    _entity.Enabled = false;
                    context.MapData.Map.RefreshInteractionMask();
                    context.MapData.RefreshObstacleMask();
                    context.EventManager.Get<MapDataEvents>().CallOnRefreshObstacleMask();
                    context.EventManager.Get<MapEvents>().CallOnEntitySetActive(_entity.Id, false);
                    context.EventManager.Get<StrategicEvents>().CallOnHeroModifyCreatureSquads(_hero.Id);
                });
            }
        }

        public GameController()
        {
            // Event groups must exist before any command can fetch them.
            RegisterEvents();
        }

        public void Initialize(Savefile savefile)
        {
            _savefile = savefile;
            // The map is initialized before the context is built around the strategic map data.
            _savefile.StrategicMap.Map.Initialize();

            InitContext(savefile.StrategicMap, savefile, _eventManager, _locker, savefile);
        }

        public bool StartGame()
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new StartGameCommand());
            });
        }

        public void ContinueGame()
        {
            // Resumes a loaded save without running commands: replays game start, the current fog
            // and the current player's turn start to views.
            var events = EventManager.Get<StrategicEvents>();
            events.CallOnStartGame();
            events.CallOnUpdateFogOfWar(_savefile.StrategicMap.FogOfWarMask, _savefile.StrategicMap.Map.Size);
            events.CallOnStartTurn(_savefile.Player);
        }

        public bool StartNewTurn()
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new SwitchTurnCommand());
            });
        }

        /// <summary>
        /// Appends to the list without clearing it.
        /// </summary>
        public void GetAllSquads(ulong id, List<ICreatureSquadModelForView> resultSquads)
        {
            resultSquads.AddRange(_savefile.GetHeroData(_savefile.StrategicMap.Map.GetHero(id)).Squads);
        }

        public (IReadOnlyList<(Vector2Int position, int cost)> path, int cost) GetHeroPath(ulong id, Vector2Int target)
        {
            var hero = _savefile.StrategicMap.Map.GetHero(id);
            // The second value is the hero's steps left, for comparing with the path's cumulative
            // costs.
            return (FindHeroPath(_savefile.StrategicMap, hero, target), hero.StepsLeft);
        }

        public void GetReachableByHeroArea(ulong id, List<Vector2Int> resultPositions)
        {
            var mapData = _savefile.StrategicMap;
            var hero = mapData.Map.GetHero(id);
            PathfindingHelper.FindArea(hero.Position, hero.StepsLeft, mapData.ObstacleMask, mapData.MovementCostMask, mapData.Map.InteractionMask, mapData.Map.Size, resultPositions);
        }

        public IHeroModelForView GetAnyPlayerHero()
        {
            // Null when Red has no hero on the map.
            return _savefile.StrategicMap.Map.GetEnumerable<HexHeroModel>().FirstOrDefault(h => h.Player == SelfPlayer);
        }

        public IHeroModelForView TrySelectHero(Vector2Int position)
        {
            // Only Red's heroes are selectable; null if none stands there.
            return _savefile.StrategicMap.Map.GetEnumerable<HexHeroModel>().FirstOrDefault(h => h.Player == SelfPlayer && h.Position == position);
        }

        public bool MoveHero(ulong id, Vector2Int target)
        {
            return CreateAndExecuteTurn(turn =>
            {
                turn.Push(new MoveHeroCommand(id, target));
            });
        }

        public bool EndPlayerTurn()
        {
            // Only the local player may end its turn; otherwise nothing runs and false is
            // returned.
            if (CurrentPlayer != SelfPlayer)
            {
                return false;
            }

            return StartNewTurn();
        }

        public bool Simulate()
        {
            return Execute();
        }

        private void RegisterEvents()
        {
            // Each group is keyed by its interface and concrete type; commands fetch the concrete
            // types to raise events.
            _eventManager.Register<IStrategicEvents, StrategicEvents>(new StrategicEvents());
            _eventManager.Register<IMapEvents, MapEvents>(new MapEvents());
            _eventManager.Register<IMapDataEvents, MapDataEvents>(new MapDataEvents());
            _eventManager.Register<IInteractionEvents, InteractionEvents>(new InteractionEvents());
        }
    }
}
