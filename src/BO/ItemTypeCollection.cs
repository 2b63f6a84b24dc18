using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Item types in the order added, found by item type code.</summary>
	public class ItemTypeCollection : KeyedCollection<string, ItemType>
	{
		protected override string GetKeyForItem(ItemType item)
		{
			return item.ItemTypeCode;
		}

		/// <summary>The item types, in the same order, as a list.</summary>
		public ArrayList Values
		{
			get { return new ArrayList(this); }
		}
	}
}
