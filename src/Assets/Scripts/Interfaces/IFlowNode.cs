/*
 * Graph node that performs its step against an action context.
 */
namespace SOLNEVO
{
	public interface IFlowNode
	{
		void Execute(IActionContext context);
	}
}
