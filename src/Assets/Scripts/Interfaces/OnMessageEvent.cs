/*
 * Handler signature for showing a plain message to a player.
 */
namespace SOLNEVO
{
	public delegate void OnMessageEvent(IDialogMessageForView messageForView, Player player);
}
