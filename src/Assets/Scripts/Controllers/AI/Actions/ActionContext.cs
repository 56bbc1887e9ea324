/*
 * Bundles everything an action needs to run: the acting player, the executor and interactor
 * objects, the map data and savefile, the action graph, the event manager and the controller
 * locker. All values are fixed at construction. They are exposed only through explicit
 * IActionContext members, so callers must hold the object as IActionContext to read them.
 */
namespace SOLNEVO
{
    public class ActionContext : IActionContext
    {
        private Player _player;
        private object _executor;
        private object _interactor;
        private Savefile.MapData _mapData;
        private Savefile _savefile;
        private ActionGraph _graph;
        private IEventManager _eventManager;
        private IControllerLocker _locker;

        Player IActionContext.Player => _player;
        object IActionContext.Executor => _executor;
        object IActionContext.Interactor => _interactor;
        /// <summary>
        /// Map is read through _mapData on every access rather than stored, so it follows the
        /// current map of the map data passed in.
        /// </summary>
        HexMapModel IActionContext.Map => _mapData.Map;
        Savefile.MapData IActionContext.MapData => _mapData;
        Savefile IActionContext.Savefile => _savefile;
        ActionGraph IActionContext.Graph => _graph;
        IEventManager IActionContext.EventManager => _eventManager;
        IControllerLocker IActionContext.Locker => _locker;

        public ActionContext(
            Player player,
            Savefile.MapData mapData,
            Savefile savefile,
            object executor,
            object interactor,
            ActionGraph graph,
            IEventManager eventManager,
            IControllerLocker locker
            )
        {
            _player = player;
            _executor = executor;
            _interactor = interactor;
            _mapData = mapData;
            _savefile = savefile;
            _graph = graph;
            _eventManager = eventManager;
            _locker = locker;
        }
    }
}
