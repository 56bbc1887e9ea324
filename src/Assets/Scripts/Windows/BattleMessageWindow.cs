using System;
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

		public static IBattleMessageWindow Create(Transform parent, Message message, float seconds)
		{
			throw new NotImplementedException();
		}

		public void Skip()
		{
			throw new NotImplementedException();
		}
	}
}
