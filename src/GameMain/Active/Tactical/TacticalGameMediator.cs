/*
 * Unity entry point for a tactical battle. It exposes itself through a static Instance and
 * forwards view requests (queries, moves, attacks, AI tasks and turn ends) to a GameController.
 * Each command the controller accepts starts a coroutine that keeps stepping the controller's
 * simulation, pausing while the controller's locker is held, with global input locked the whole
 * time. Initialize must run before queries and commands, since it hands the savefile to the
 * controller and the map, events and locker to the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO.Tactical
{
    public class TacticalGameMediator : MonoBehaviour
    {
        /// <summary>
        /// InputLock keeps a set of keys, so overlapping simulations share this one entry and the
        /// first to finish removes it.
        /// </summary>
        private const string LOCKER = "TacticalGameMediator";
        private static TacticalGameMediator _instance;

        [SerializeField] private TacticalMapView _view;

        private Savefile _savefile;
        private GameController _controller;

        public static TacticalGameMediator Instance => _instance;
        public Player SelfPlayer => _controller.SelfPlayer;
        public Player CurrentPlayer => _controller.CurrentPlayer;
        public IEventManager EventManager => _controller.EventManager;

        private void Awake()
        {
            // The last mediator to wake becomes Instance.
            _instance = this;
            _controller = new GameController();
        }

        public void SetViewActive(bool active)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(active);
            }

            // Passing true reaches inactive children too, which the loop above may just have
            // disabled.
            foreach (var viewEvent in GetComponentsInChildren<IEventReceiver>(true))
            {
                if (active)
                {
                    viewEvent.AddEvents();
                }
                else
                {
                    viewEvent.RemoveEvents();
                }
            }
        }

        public void Initialize(Savefile savefile, HexMap map)
        {
            _savefile = savefile;
            _controller.Initialize(_savefile);
            _view.SetMap(map, _controller.EventManager.Get<IMapEvents>(), _controller.Locker);
        }

        /// <summary>
        /// Placement is simulated to the end before StartGame is tried, and StartGame's own
        /// simulation runs only if it succeeds.
        /// </summary>
        public void StartGame(HexCreatureSquadModel[] redSquads, HexCreatureSquadModel[] blueSquads, Player beginer)
        {
            if (_controller.PlaceSquadsRandomly(redSquads, blueSquads))
            {
                Simulate(() =>
                {
                    if (_controller.StartGame(beginer))
                    {
                        Simulate();
                    }
                });
            }
        }

        public bool IsVisible(Vector2Int position)
        {
            return _savefile.TacticalMap.IsVisible(position);
        }

        public HexContent GetContent(Vector2Int position)
        {
            return _savefile.GetContent(position);
        }

        public void GetAllSquads(ulong id, List<ICreatureSquadModelForView> resultSquads)
        {
            _controller.GetAllSquads(id, resultSquads);
        }

        public void GetReachableBySquadArea(ulong id, List<Vector2Int> resultPositions, List<Vector2Int> squadsPositions)
        {
            _controller.GetReachableBySquadArea(id, resultPositions, squadsPositions);
        }

        public bool AreSquadsNearby(ulong id, ulong targetId)
        {
            return _controller.AreSquadsNearby(id, targetId);
        }

        public void MoveSquads(Dictionary<ulong, Vector2Int> targets)
        {
            if (_controller.MoveSquads(targets))
            {
                Simulate();
            }
        }

        public void MoveAndAttackSquadsMelee(Dictionary<ulong, Vector2Int> targets, ulong targetId)
        {
            if (_controller.MoveAndAttackSquadsMelee(targets, targetId))
            {
                Simulate();
            }
        }

        public void AttackSquadsMelee(ulong id, ulong targetId)
        {
            if (_controller.AttackSquadsMelee(id, targetId))
            {
                Simulate();
            }
        }

        public void AttackSquadsRanged(ulong id, ulong targetId)
        {
            if (_controller.AttackSquadsRanged(id, targetId))
            {
                Simulate();
            }
        }

        public void AttackSquadsRangedAOE(ulong id, Vector2Int target, int radius)
        {
            if (_controller.AttackSquadsRangedAOE(id, target, radius))
            {
                Simulate();
            }
        }

        /// <summary>
        /// The callback runs after the simulation when the task is accepted, or at once when it is
        /// rejected.
        /// </summary>
        public void ExecuteAITask(AITask task, Action callback)
        {
            if (_controller.ExecuteAITask(task))
            {
                Simulate(callback);
            }
            else
            {
                callback();
            }
        }

        public void EndTurn(Player player)
        {
            if (_controller.EndTurn(player))
            {
                Simulate();
            }
        }

        private void Simulate(Action callback = null)
        {
            StartCoroutine(SimulationCoroutine(callback));
        }

        private IEnumerator SimulationCoroutine(Action callback)
        {
            InputLock.Lock(LOCKER);

            while (true)
            {
                bool result = _controller.Simulate();

                // The result is acted on only once nothing holds the controller locker, which the
                // map view received in Initialize, so each step's effects play out before the next
                // step.
                while (_controller.Locker.IsLock)
                {
                    yield return null;
                }

                // False ends the loop, but only after the wait above, so the last step's effects
                // also finish first.
                if (!result)
                {
                    break;
                }
            }

            InputLock.Unlock(LOCKER);
            // Input is unlocked before the callback runs, so the callback can issue new commands.
            callback?.Invoke();
        }
    }
}
