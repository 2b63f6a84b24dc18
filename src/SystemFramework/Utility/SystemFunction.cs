using System;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>Helpers about the budget year.</summary>
	public class SystemFunction
	{
		/// <summary>
		/// How many periods a year has for a period type: 0 months (12), 1 quarters (4), 2 or 3 one
		/// amount for the year (1).
		/// </summary>
		public static int GetPeriodCount(int periodType)
		{
			switch (periodType)
			{
				case 1:
					return 4;
				case 2:
				case 3:
					return 1;
				default:
					return 12;
			}
		}
	}
}
