using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Archives in the order added, found by key.</summary>
	public class ArchiveCollection : KeyedCollection<string, Archive>
	{
		protected override string GetKeyForItem(Archive item)
		{
			return item.Key;
		}
	}
}
