/*
 * Two-bit hex occupancy mask; BlockVisitable equals Blocked | Visitable (0b11).
 */
namespace SOLNEVO
{
	public enum HexObjectMask
	{
		Empty			= 0b00,
		Blocked			= 0b01,
		Visitable		= 0b10,
		BlockVisitable	= 0b11,
	}
}
