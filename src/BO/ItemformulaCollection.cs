using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Item formulas in the order added, found by their id (Code).</summary>
	public class ItemformulaCollection : KeyedCollection<string, Itemformula>
	{
		protected override string GetKeyForItem(Itemformula item)
		{
			return item.Code;
		}

		/// <summary>Whether a formula with another id already has the name.</summary>
		public bool ContainsName(string code, string name)
		{
			foreach (Itemformula formula in this)
			{
				if (formula.Name == name && formula.Code != code)
				{
					return true;
				}
			}
			return false;
		}
	}
}
