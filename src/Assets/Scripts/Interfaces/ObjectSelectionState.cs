/*
 * Highlight state of a map object: none, reachable or hovered.
 */
using UnityEngine;

namespace SOLNEVO
{
	public enum ObjectSelectionState
	{
		None,
		Reachable,
		Hovered,
	}
}
