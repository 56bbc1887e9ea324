using System;

namespace SOLNEVO.Strategic
{
	public partial class DayEndWindow
	{
		private void Initialize(int day, Action callback)
		{
			throw new NotImplementedException();
		}
	}
}
