/*
 * Six hex neighbour directions, each a single bit, so sets combine, e.g. East | West = 36.
 */
using System;

namespace SOLNEVO
{
	[Flags]
	public enum HexDirection
	{
		SouthWest	= 1 << 0,
		SouthEast	= 1 << 1,
		East		= 1 << 2,
		NorthEast	= 1 << 3,
		NorthWest	= 1 << 4,
		West		= 1 << 5,
	}
}
