using System;
using System.Collections.Generic;
using SOLNEVO;
using SOLNEVO.Strategic;
using UnityEngine;

namespace HexPuzzle
{
    public class GameController : BaseController<Savefile>
    {
        private Savefile _savefile;
        private EventManager _eventManager = new EventManager();
        private ControllerLocker _locker = new ControllerLocker();

        public Player SelfPlayer => Player.Red;
        public Player CurrentPlayer => _savefile == null ? Player.Unknown : _savefile.Player;

        public IEventManager EventManager => _eventManager;
        public IControllerLocker Locker => _locker;

        public GameController()
        {
            RegisterEvents();
        }

        public void Initialize(Savefile savefile)
        {
            throw new NotImplementedException();
        }

        public bool StartGame()
        {
            throw new NotImplementedException();
        }

        public void ContinueGame()
        {
            throw new NotImplementedException();
        }

        public bool StartNewTurn()
        {
            throw new NotImplementedException();
        }

        public void GetAllSquads(ulong id, List<ICreatureSquadModelForView> resultSquads)
        {
            throw new NotImplementedException();
        }

        public (IReadOnlyList<(Vector2Int position, int cost)> path, int cost) GetHeroPath(ulong id, Vector2Int target)
        {
            throw new NotImplementedException();
        }

        public void GetReachableByHeroArea(ulong id, List<Vector2Int> resultPositions)
        {
            throw new NotImplementedException();
        }

        public IHeroModelForView GetAnyPlayerHero()
        {
            throw new NotImplementedException();
        }

        public IHeroModelForView TrySelectHero(Vector2Int position)
        {
            throw new NotImplementedException();
        }

        public bool MoveHero(ulong id, Vector2Int target)
        {
            throw new NotImplementedException();
        }

        public bool EndPlayerTurn()
        {
            throw new NotImplementedException();
        }

        public bool Simulate()
        {
            return Execute();
        }

        private void RegisterEvents()
        {
            _eventManager.Register<IStrategicEvents, StrategicEvents>(new StrategicEvents());
            _eventManager.Register<IMapEvents, MapEvents>(new MapEvents());
            _eventManager.Register<IMapDataEvents, MapDataEvents>(new MapDataEvents());
            _eventManager.Register<IInteractionEvents, InteractionEvents>(new InteractionEvents());
        }
    }
}
