/*
 * Event hub for interaction messages; CallOnMessage raises OnMessage with the message and player,
 * and does nothing without subscribers.
 */
namespace SOLNEVO
{
    public class InteractionEvents : IInteractionEvents
    {
	    public event OnMessageEvent OnMessage;
	    public event OnDialogEvent OnDialog;

	    public void CallOnMessage(IDialogMessageForView messageForView, Player player) => OnMessage?.Invoke(messageForView, player);
    }
}
