/*
 * Shows the day number in a text and a localized label, fades the canvas in over half a second,
 * holds it one second, fades it out and then calls Close.
 */
using System;
using DG.Tweening;

namespace SOLNEVO.Strategic
{
	public partial class DayEndWindow
	{
		private const float FADE_TIME = 0.5f;
		private const float SHOW_TIME = 1f;

		private void Initialize(int day, Action callback)
		{
			_callback = callback;
			_dayText.text = day.ToString();
			_dayLabel.StringReference.Arguments = new object[] { day };
			_dayLabel.RefreshString();
			_canvasGroup.alpha = 0f;
			DOVirtual.Float(0f, 1f, FADE_TIME, a => _canvasGroup.alpha = a).OnComplete(() =>
				DOVirtual.Float(1f, 0f, FADE_TIME, a => _canvasGroup.alpha = a).SetDelay(SHOW_TIME).OnComplete(Close));
		}
	}
}
