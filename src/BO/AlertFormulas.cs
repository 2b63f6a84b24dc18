using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO.Alert
{
	/// <summary>
	/// Alert rules in the order read. A rule read through several of its items stands here once for
	/// each, so the rules are a list; Contains finds one by id.
	/// </summary>
	public class AlertFormulas : Collection<AlertFormula>
	{
		public bool Contains(string alertID)
		{
			foreach (AlertFormula formula in this)
			{
				if (formula.AlertID == alertID)
					return true;
			}
			return false;
		}
	}
}
