/*
 * Scene singleton that connects Unity views to a GameController. Awake creates the controller and
 * publishes the instance. Initialize must run before any map query, since it stores the savefile
 * and binds the map view to the controller's events and locker. Player actions that the controller
 * accepts start a coroutine that steps the simulation under an input lock. StartGame chains two
 * such runs: the opening simulation, then the first new turn.
 */
using HexPuzzle;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO.Strategic
{
    public class StrategicGameMediator : MonoBehaviour, IStrategicGameMediator
    {
        /// <summary>
        /// Key under which the simulation coroutine takes and releases the global input lock, so
        /// its Lock and Unlock calls pair with each other.
        /// </summary>
        private const string LOCKER = "StrategicGameMediator";
        private static StrategicGameMediator _instance;

        [SerializeField] private StrategicMapView _view;

        private Savefile _savefile;
        private GameController _controller;

        public static IStrategicGameMediator Instance => _instance;
        Player IStrategicGameMediator.SelfPlayer => _controller.SelfPlayer;
        Player IStrategicGameMediator.CurrentPlayer => _controller.CurrentPlayer;
        IEventManager IStrategicGameMediator.EventManager => _controller.EventManager;
        IControllerLocker IStrategicGameMediator.Locker => _controller.Locker;
        HexVariablesModel IStrategicGameMediator.Variables => _savefile.StrategicMap.Map.GlobalVariables;

        private void Awake()
        {
            // Assigned in Awake so that Instance is set before the Start methods of scene objects,
            // such as the end-turn button, read it.
            _instance = this;
            _controller = new GameController();
        }

        public void SetViewActive(bool active)
        {
            // Toggles each direct child, then adds or removes events on every receiver in the
            // subtree, inactive ones included because of the true flag.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(active);
            }

            var viewEvents = GetComponentsInChildren<IEventReceiver>(true);

            foreach (var viewEvent in viewEvents)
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
            // The view receives the controller's map events and locker, so the controller must be
            // initialized first.
            _view.SetMap(map, _controller.EventManager.Get<IMapEvents>(), _controller.Locker);
        }

        public void StartGame()
        {
            // The opening simulation runs only if the controller accepts the start. Its callback
            // then starts the first turn and, if that returns true, simulates once more with no
            // further callback.
            if (_controller.StartGame())
            {
                Simulate(() =>
                {
                    if (_controller.StartNewTurn())
                    {
                        Simulate(null);
                    }
                });
            }
        }

        public void ContinueGame()
        {
            _controller.ContinueGame();
        }

        bool IStrategicGameMediator.IsEmpty(Vector2Int position)
        {
            return _savefile.IsEmpty(position);
        }

        HexContent IStrategicGameMediator.GetContent(Vector2Int position)
        {
            return _savefile.GetContent(position);
        }

        void IStrategicGameMediator.GetAllSquads(ulong id, List<ICreatureSquadModelForView> resultSquads)
        {
            _controller.GetAllSquads(id, resultSquads);
        }

        (IReadOnlyList<(Vector2Int position, int cost)> path, int cost) IStrategicGameMediator.GetHeroPath(ulong id, Vector2Int target)
        {
            return _controller.GetHeroPath(id, target);
        }

        void IStrategicGameMediator.GetReachableByHeroArea(ulong id, List<Vector2Int> resultPositions)
        {
            _controller.GetReachableByHeroArea(id, resultPositions);
        }

        IHeroModelForView IStrategicGameMediator.GetAnyHero()
        {
            return _controller.GetAnyPlayerHero();
        }

        IHeroModelForView IStrategicGameMediator.TrySelectHero(Vector2Int position)
        {
            return _controller.TrySelectHero(position);
        }

        void IStrategicGameMediator.MoveHero(ulong id, Vector2Int target)
        {
            // Simulates only when the controller accepts the move; a rejected move starts no
            // coroutine and takes no lock.
            if (_controller.MoveHero(id, target))
            {
                Simulate();
            }
        }

        void IStrategicGameMediator.EndPlayerTurn()
        {
            if (_controller.EndPlayerTurn())
            {
                Simulate();
            }
        }

        private void Simulate(Action callback = null)
        {
            StartCoroutine(SimulationCoroutine(callback));
        }

        /// <summary>
        /// Holds the input lock for the whole run. Each pass advances the controller by one step,
        /// then waits frame by frame while the controller's locker is held, and the loop stops
        /// after the first step that returns false.
        /// </summary>
        private IEnumerator SimulationCoroutine(Action callback)
        {
            InputLock.Lock(LOCKER);

            while (true)
            {
                // If the result is true, the next action is simulated as well.
                bool result = _controller.Simulate();

                while (_controller.Locker.IsLock)
                {
                    yield return null;
                }

                if (!result)
                {
                    break;
                }
            }

            InputLock.Unlock(LOCKER);
            // Runs after unlocking, so a chained Simulate call in the callback takes the lock
            // again in its own coroutine.
            callback?.Invoke();
        }
    }
}
