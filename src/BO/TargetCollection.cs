using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Budget targets in the order added, found by target code.</summary>
	public class TargetCollection : KeyedCollection<string, BudgetTarget>
	{
		protected override string GetKeyForItem(BudgetTarget item)
		{
			return item.Code;
		}
	}
}
