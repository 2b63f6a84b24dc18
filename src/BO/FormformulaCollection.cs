using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Form formulas in the order added, found by id.</summary>
	public class FormformulaCollection : KeyedCollection<string, Formformula>
	{
		protected override string GetKeyForItem(Formformula item)
		{
			return item.ID;
		}
	}
}
