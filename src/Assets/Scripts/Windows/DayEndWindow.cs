/*
 * Instantiates the day-end window prefab from Resources under the given parent. Closing destroys
 * it and runs the optional callback.
 */
using SOLNEVO;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace SOLNEVO.Strategic
{
	public partial class DayEndWindow : MonoBehaviour
	{
		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private TMP_Text _dayText;
		[SerializeField] private LocalizeStringEvent _dayLabel;

		private Action _callback;

		public static void Create(Transform parent, int day, Action callback = null)
		{
			var go = Instantiate(Resources.Load("Windows/DayEndWindow") as GameObject, parent);
			var window = go.GetComponent<DayEndWindow>();
			window.Initialize(day, callback);
		}

		/// <summary>
		/// Unity defers Destroy to the end of the frame, so the callback still runs after it.
		/// </summary>
		private void Close()
		{
			Destroy(gameObject);
			_callback?.Invoke();
		}
	}
}
