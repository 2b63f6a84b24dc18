using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Formulas of actual figures, in the order read or added.</summary>
	public class FactFormulaCollection : Collection<FactFormula>
	{
	}
}
