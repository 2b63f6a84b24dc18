using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Workflow keywords in the order added, found by key.</summary>
	public class WF_KeywordCollection : KeyedCollection<string, WF_Keyword>
	{
		protected override string GetKeyForItem(WF_Keyword item)
		{
			return item.Key;
		}
	}
}
