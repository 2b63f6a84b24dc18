using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Formulas of budget figures, in the order read or added.</summary>
	public class BudgetFormulaCollection : Collection<BudgetFormula>
	{
	}
}
