using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Coding rules in the order added, found by object key.</summary>
	public class CodeRuleCollection : KeyedCollection<string, CodeRule>
	{
		protected override string GetKeyForItem(CodeRule item)
		{
			return item.ObjectKey;
		}
	}
}
