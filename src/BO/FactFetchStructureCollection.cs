using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Points whose actual figures are fetched, in the order added, found by PKID.</summary>
	public class FactFetchStructureCollection : KeyedCollection<string, FactFetchStructure>
	{
		protected override string GetKeyForItem(FactFetchStructure item)
		{
			return item.PKID;
		}
	}
}
