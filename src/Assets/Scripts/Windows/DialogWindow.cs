using System;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace SOLNEVO
{
	public class DialogWindow : MonoBehaviour
	{
		[SerializeField] private LocalizeStringEvent _message;
		[SerializeField] private AnimatedImage _character;
		[SerializeField] private AnimatedImage _background;
		[SerializeField] private Transform _choicesParent;
		[SerializeField] private Button _choiceButtonPrefab;
		[SerializeField] private Button _skipButton;

		public static void Create(Transform parent, IDialogMessageForView message, IDialogChoicesForView choices, Action<int> callback)
		{
			throw new NotImplementedException();
		}
	}
}
