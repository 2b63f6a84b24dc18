using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Caliber groups in the order added, found by code.</summary>
	public class CtrlRulesCaliberGroup_MasterCollection : KeyedCollection<string, CtrlRulesCaliberGroup_Master>
	{
		protected override string GetKeyForItem(CtrlRulesCaliberGroup_Master item)
		{
			return item.Code;
		}
	}
}
