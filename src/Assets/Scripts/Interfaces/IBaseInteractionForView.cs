/*
 * Empty marker interface with no members.
 */
namespace SOLNEVO
{
	public interface IBaseInteractionForView
	{
	}
}
