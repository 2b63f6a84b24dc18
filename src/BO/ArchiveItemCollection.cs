using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Archive codes in the order added, found by item code.</summary>
	public class ArchiveItemCollection : KeyedCollection<string, ArchiveItem>
	{
		protected override string GetKeyForItem(ArchiveItem item)
		{
			return item.ItemCode;
		}
	}
}
