/*
 * Static form of the same id-set lock, shared by all code; duplicate ids collapse into one entry.
 */
using System.Collections.Generic;

namespace SOLNEVO
{
	public static class InputLock
	{
		private static readonly HashSet<string> _locks = new HashSet<string>();

		public static bool IsLock => _locks.Count > 0;

		public static void Lock(string id) => _locks.Add(id);

		public static void Unlock(string id) => _locks.Remove(id);
	}
}
