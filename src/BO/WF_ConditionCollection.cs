using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Workflow conditions in the order added, found by condition code.</summary>
	public class WF_ConditionCollection : KeyedCollection<string, WF_Condition>
	{
		protected override string GetKeyForItem(WF_Condition item)
		{
			return item.ConditionID;
		}
	}
}
