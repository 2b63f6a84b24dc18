using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Workflow entries in the order added, found by their key (PKID).</summary>
	public class WF_EntityCollection : KeyedCollection<string, WF_Entity>
	{
		protected override string GetKeyForItem(WF_Entity item)
		{
			return item.PKID;
		}
	}
}
