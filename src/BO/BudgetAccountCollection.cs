using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Budget accounts in the order added, found by account id.</summary>
	public class BudgetAccountCollection : KeyedCollection<string, BudgetAccount>
	{
		protected override string GetKeyForItem(BudgetAccount item)
		{
			return item.AccountID;
		}
	}
}
