/*
 * Spawns a battle banner from a Resources prefab, shows the text chosen by the Message value, and
 * destroys itself after the given seconds or on Skip.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace SOLNEVO
{
	public class BattleMessageWindow : MonoBehaviour, IBattleMessageWindow
	{
		public enum Message
		{
			StartTurn,
			EnemyTurn,
			Victory,
			Defeat
		}

		[SerializeField] private TMP_Text _text;
		[SerializeField] private string[] _messages;

		private Tween _timer;

		public static IBattleMessageWindow Create(Transform parent, Message message, float seconds)
		{
			var window = Instantiate(Resources.Load<GameObject>("Windows/BattleMessageWindow"), parent).GetComponent<BattleMessageWindow>();
			// _messages is indexed by the enum's integer value, so its order must match Message.
			window._text.text = window._messages[(int)message];
			window._timer = DOVirtual.DelayedCall(seconds, window.Skip, false);
			return window;
		}

		public void Skip()
		{
			if (this == null) return;
			_timer.Kill();
			Destroy(gameObject);
		}
	}
}
