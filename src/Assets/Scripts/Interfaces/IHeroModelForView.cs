/*
 * Hero data for views: owning player, remaining steps and a writable stop-request flag.
 */
using UnityEngine;

namespace SOLNEVO
{
	public interface IHeroModelForView : IEntityModelForView
	{
		Player Player { get; }
		int StepsLeft { get; }
		bool StopRequested { get; set; }
	}
}
