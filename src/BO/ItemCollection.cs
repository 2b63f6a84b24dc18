using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Budget items in the order added, found by item code.</summary>
	public class ItemCollection : KeyedCollection<string, Item>
	{
		protected override string GetKeyForItem(Item item)
		{
			return item.ItemCode;
		}

		/// <summary>The items, in the same order, as a list.</summary>
		public ArrayList Values
		{
			get { return new ArrayList(this); }
		}
	}
}
