/*
 * Kinds of variable: bool, int, or Unknown.
 */
namespace SOLNEVO
{
	public enum VariableType
	{
		Bool,
		Int,
		Unknown,
	}
}
