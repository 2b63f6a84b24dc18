using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Item target groups in the order added, found by HashKey or by item code and target group.</summary>
	public class ItemTargetGroupCollection : KeyedCollection<string, ItemTargetGroup>
	{
		public bool Contain(string itemCode, string targetGroup)
		{
			return Contains(ItemTargetGroup.GetHashKey(itemCode, targetGroup));
		}

		/// <summary>The group of the item and target group, or null.</summary>
		public ItemTargetGroup GetItemTargetGroup(string itemCode, string targetGroup)
		{
			string key = ItemTargetGroup.GetHashKey(itemCode, targetGroup);
			return Contains(key) ? this[key] : null;
		}

		protected override string GetKeyForItem(ItemTargetGroup item)
		{
			return item.HashKey;
		}
	}
}
