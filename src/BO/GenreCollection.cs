using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Form genres in the order added, found by genre code.</summary>
	public class GenreCollection : KeyedCollection<string, Genre>
	{
		protected override string GetKeyForItem(Genre item)
		{
			return item.GenreCode;
		}
	}
}
