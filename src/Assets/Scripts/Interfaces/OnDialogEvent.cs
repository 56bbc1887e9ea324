/*
 * Handler signature for showing a choice dialog to a player.
 */
namespace SOLNEVO
{
    public delegate void OnDialogEvent(IDialogChoicesForView dialogChoicesForView, Player player);
}
