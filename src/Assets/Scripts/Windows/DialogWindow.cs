/*
 * Spawns a dialog window from a Resources prefab and fills in the localized message and the
 * character and background animations. It offers either a skip button or one button per choice.
 * Pressing any button destroys the window and passes the chosen index to the callback; skip passes
 * 0.
 */
using System;
using TMPro;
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

		private Action<int> _callback;

		public static void Create(Transform parent, IDialogMessageForView message, IDialogChoicesForView choices, Action<int> callback)
		{
			var window = Instantiate(Resources.Load<GameObject>("Windows/DialogWindow"), parent).GetComponent<DialogWindow>();
			window.Initialize(message, choices, callback);
		}

		private void Initialize(IDialogMessageForView message, IDialogChoicesForView choices, Action<int> callback)
		{
			_callback = callback;
			_message.StringReference = message.Message;
			_message.RefreshString();

			// A missing character or background gives that image null sprites and a frame rate of
			// 0.
			var animation = message.Character != null ? message.Character.GetAnimation(CharacterEmotion.Default) : null;
			_character.Initialize(animation?.Sprites, animation?.FramesPerSecond ?? 0f);
			var background = message.Background != null ? message.Background.Animation : null;
			_background.Initialize(background?.Sprites, background?.FramesPerSecond ?? 0f);

			// The skip button is shown only when there are no choices, but its listener is added
			// either way.
			_skipButton.gameObject.SetActive(choices == null);
			_skipButton.onClick.AddListener(() => Close(0));
			for (int i = 0; choices != null && i < choices.Choices.Count; i++)
			{
				// Copying the loop variable gives each button's lambda its own index instead of
				// the final value of i.
				int index = i;
				var button = Instantiate(_choiceButtonPrefab, _choicesParent);
				button.gameObject.SetActive(true);
				button.GetComponentInChildren<TMP_Text>().text = choices.Choices[i].Text.GetLocalizedString();
				button.onClick.AddListener(() => Close(index));
			}
		}

		private void Close(int index)
		{
			Destroy(gameObject);
			_callback(index);
		}
	}
}
