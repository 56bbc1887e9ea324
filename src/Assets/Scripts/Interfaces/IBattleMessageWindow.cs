/*
 * Single-member interface exposing Skip for a battle message window.
 */
namespace SOLNEVO
{
	public interface IBattleMessageWindow
	{
		void Skip();
	}
}
