/*
 * Game start signature with no arguments.
 */
namespace SOLNEVO
{
	public delegate void OnStartGameEvent();
}
