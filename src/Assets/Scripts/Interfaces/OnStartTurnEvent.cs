/*
 * Turn start signature carrying the player whose turn begins.
 */
namespace SOLNEVO
{
	public delegate void OnStartTurnEvent(Player player);
}
