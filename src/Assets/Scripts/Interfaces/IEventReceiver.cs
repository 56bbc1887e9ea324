/*
 * A pair of hooks that subscribe and unsubscribe a receiver's events.
 */
namespace SOLNEVO
{
	public interface IEventReceiver
	{
		void AddEvents();
		void RemoveEvents();
	}
}
