/*
 * Looks up an event source by its reference type T.
 */
namespace SOLNEVO
{
	public interface IEventManager
	{
		T Get<T>() where T : class;
	}
}
