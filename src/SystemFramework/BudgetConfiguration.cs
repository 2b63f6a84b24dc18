using System;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>The budget system's fixed settings: its system id, under which its options are kept in AccInformation.</summary>
	public static class BudgetConfiguration
	{
		public const string SysID = "BG";
	}
}
