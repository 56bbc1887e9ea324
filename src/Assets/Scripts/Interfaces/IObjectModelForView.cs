/*
 * Map object data for views, adding a Vector2 offset to the hex position.
 */
using UnityEngine;

namespace SOLNEVO
{
	public interface IObjectModelForView : IEntityModelForView
	{
		Vector2 Offset { get; }
	}
}
