using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Formulas of reference figures, in the order read or added.</summary>
	public class RefFormulaCollection : Collection<RefFormula>
	{
	}
}
