using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Control rule lines in the order added, found by "ID#SequenceNum" (e.g. "A1#3").</summary>
	public class CtrlRulesDetailCollection : KeyedCollection<string, CtrlRulesDetail>
	{
		protected override string GetKeyForItem(CtrlRulesDetail item)
		{
			return item.ID + "#" + item.SequenceNum;
		}
	}
}
