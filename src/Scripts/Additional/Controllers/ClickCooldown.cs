using UnityEngine;

namespace SOLNEVO
{
	public static class ClickCooldown
	{
		private static int _lastClickFrame = -1000;

		// False when a click was taken within the last `frames` frames.
		public static bool TryClick(int frames = 1)
		{
			var frame = Time.frameCount;
			if (frame >= _lastClickFrame && frame - _lastClickFrame < frames)
			{
				return false;
			}

			_lastClickFrame = frame;
			return true;
		}
	}
}
