using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.SystemFramework.DataExchange
{
	/// <summary>Mail delivery settings in the order added, found by id.</summary>
	public class DataDeliverMailCollection : KeyedCollection<string, DataDeliverMail>
	{
		protected override string GetKeyForItem(DataDeliverMail item)
		{
			return item.ID;
		}
	}
}
