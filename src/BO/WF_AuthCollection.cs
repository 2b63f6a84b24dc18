using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Workflow rights in the order added, found by right code.</summary>
	public class WF_AuthCollection : KeyedCollection<string, WF_Auth>
	{
		protected override string GetKeyForItem(WF_Auth item)
		{
			return item.AuthID;
		}
	}
}
