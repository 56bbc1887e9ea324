/*
 * Locks and unlocks controllers under a string id; IsLock reports the locked state.
 */
namespace SOLNEVO
{
	public interface IControllerLocker
	{
		void Lock(string id);
		void Unlock(string id);
		bool IsLock { get; }
	}
}
