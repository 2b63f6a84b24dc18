using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Controlled accounting databases in the order added, found by account id.</summary>
	public class CtrlAccountCollection : KeyedCollection<string, CtrlAccount>
	{
		protected override string GetKeyForItem(CtrlAccount item)
		{
			return item.AccountID;
		}
	}
}
