using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Archive mappings in the order added, found by "AccountID#CtrlArchiveKey"; Values lists them by position.</summary>
	public class CtrlContradistinguish_MasterCollection : KeyedCollection<string, CtrlContradistinguish_Master>
	{
		public IList<CtrlContradistinguish_Master> Values
		{
			get { return Items; }
		}

		protected override string GetKeyForItem(CtrlContradistinguish_Master item)
		{
			return item.AccountID + "#" + item.CtrlArchiveKey;
		}
	}
}
