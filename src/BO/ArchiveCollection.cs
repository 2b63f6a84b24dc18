using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Archives in the order added, found by key; Values lists them by position.</summary>
	public class ArchiveCollection : KeyedCollection<string, Archive>
	{
		public IList<Archive> Values
		{
			get { return Items; }
		}

		protected override string GetKeyForItem(Archive item)
		{
			return item.Key;
		}
	}
}
