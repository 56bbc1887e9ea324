/*
 * Localized dialog message with speaker and background, which the view can Skip.
 */
using UnityEngine.Localization;

namespace SOLNEVO
{
	public interface IDialogMessageForView
	{
		LocalizedString Message { get; }
		HexCharacter Character { get; }
		HexBackground Background { get; }
		void Skip();
	}
}
