/*
 * Fog update signature: a flat fog mask plus the map size it spans.
 */
namespace SOLNEVO
{
	public delegate void OnUpdateFogOfWarEvent(bool[] mask, UnityEngine.Vector2Int size);
}
