/*
 * Enumerates the selection and hover states, with enemy variants, for a squad.
 */
using UnityEngine;

namespace SOLNEVO
{
	public enum SquadSelectionState
	{
		None,
		Enemy,
		AttackableEnemy,
		Hovered,
		HoveredEnemy,
		Selected,
	}
}
