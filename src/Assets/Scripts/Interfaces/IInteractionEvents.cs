/*
 * Events raised to show a message or a dialog to a player.
 */
namespace SOLNEVO
{
    public interface IInteractionEvents
    {
		event OnMessageEvent OnMessage;
        event OnDialogEvent OnDialog;
	}
}
