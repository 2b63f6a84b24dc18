using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Target columns in the order added, found by code.</summary>
	public class TargetColumnCollection : KeyedCollection<string, TargetColumn>
	{
		protected override string GetKeyForItem(TargetColumn item)
		{
			return item.Code;
		}
	}
}
