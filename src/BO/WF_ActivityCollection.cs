using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Activities in the order added, found by activity id (ActPKID).</summary>
	public class WF_ActivityCollection : KeyedCollection<string, WF_Activity>
	{
		protected override string GetKeyForItem(WF_Activity item)
		{
			return item.ActPKID;
		}
	}
}
