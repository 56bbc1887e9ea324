/*
 * Locked while any id is held; ids form a set, so repeated Lock calls with one id need just one
 * Unlock.
 */
using System.Collections.Generic;

namespace SOLNEVO
{
	public class ControllerLocker : IControllerLocker
	{
		private readonly HashSet<string> _locks = new HashSet<string>();

		public bool IsLock => _locks.Count > 0;

		public void Lock(string id) => _locks.Add(id);

		public void Unlock(string id) => _locks.Remove(id);
	}
}
