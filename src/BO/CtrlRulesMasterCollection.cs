using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Control rules in the order added, found by "ItemCode#TargetGroup" (e.g. "I01#001").</summary>
	public class CtrlRulesMasterCollection : KeyedCollection<string, CtrlRulesMaster>
	{
		protected override string GetKeyForItem(CtrlRulesMaster item)
		{
			return item.ItemCode + "#" + item.TargetGroup;
		}
	}
}
