/*
 * Graph node that answers true or false against an action context.
 */
namespace SOLNEVO
{
	public interface IConditionNode
	{
		bool Evaluate(IActionContext context);
	}
}
