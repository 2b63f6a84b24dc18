using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Caliber items in the order added (or sorted by code), found by code.</summary>
	public class CaliberItemCollection : KeyedCollection<string, CaliberItem>
	{
		protected override string GetKeyForItem(CaliberItem item)
		{
			return item.CaliberCode;
		}

		/// <summary>Whether an item has the code.</summary>
		public bool Contain(string caliberCode)
		{
			return Contains(caliberCode);
		}

		/// <summary>Puts the items in the order of their codes.</summary>
		public void Sort()
		{
			((List<CaliberItem>)Items).Sort((a, b) => string.CompareOrdinal(a.CaliberCode, b.CaliberCode));
		}
	}
}
