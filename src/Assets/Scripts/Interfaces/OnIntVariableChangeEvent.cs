/*
 * Handler signature for a named int variable's new value.
 */
namespace SOLNEVO
{
	public delegate void OnIntVariableChangeEvent(string name, int newValue);
}
