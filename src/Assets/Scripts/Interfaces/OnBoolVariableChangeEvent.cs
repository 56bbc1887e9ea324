/*
 * Handler signature for a named bool variable's new value.
 */
namespace SOLNEVO
{
	public delegate void OnBoolVariableChangeEvent(string name, bool newValue);
}
