using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Target groups in the order added, found by group code.</summary>
	public class TargetGroupCollection : KeyedCollection<string, TargetGroup>
	{
		protected override string GetKeyForItem(TargetGroup item)
		{
			return item.Code;
		}
	}
}
