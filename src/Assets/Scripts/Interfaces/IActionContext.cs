/*
 * Everything an action-graph node receives when it runs: the acting player, executor and
 * interactor objects, the map, savefile data, events and the controller locker.
 */
namespace SOLNEVO
{
	public interface IActionContext
	{
		Player Player { get; }
		object Executor { get; }
		object Interactor { get; }
		HexMapModel Map { get; }
		Savefile.MapData MapData { get; }
		Savefile Savefile { get; }
		ActionGraph Graph { get; }
		IEventManager EventManager { get; }
		IControllerLocker Locker { get; }
	}
}
