/*
 * Plain-text message exposed to the view through Text.
 */
using UnityEngine;

namespace SOLNEVO
{
	public interface IMessageInteractionForView
	{
		string Text { get; }
	}
}
