using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One figure of a control report: the budget and the actual amount, and whether the user may
	/// see the actual one.
	/// </summary>
	public class CtrlReport
	{
		private bool mFactShowAuth = true;

		public decimal dBudgetValue { get; set; }
		public decimal dFactValue { get; set; }
		public bool FactShowAuth { get { return mFactShowAuth; } set { mFactShowAuth = value; } }
	}
}
