/*
 * Parameterless handler signature signalling a hex terrain change.
 */
namespace SOLNEVO
{
	public delegate void OnHexTerrainChangedEvent();
}
