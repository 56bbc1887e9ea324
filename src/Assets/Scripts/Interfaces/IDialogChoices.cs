/*
 * Dialog message that also offers choices; SelectChoice takes an index into Choices.
 */
using System.Collections.Generic;
using UnityEngine.Localization;

namespace SOLNEVO
{
	public interface IDialogChoicesForView : IDialogMessageForView
	{
		IReadOnlyList<ChoiceLineData> Choices { get; }
		void SelectChoice(int index);
	}
}
