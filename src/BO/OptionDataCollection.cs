using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Options of the budget system in the order added, found by option id.</summary>
	public class OptionDataCollection : KeyedCollection<string, OptionData>
	{
		protected override string GetKeyForItem(OptionData item)
		{
			return item.UID;
		}
	}
}
