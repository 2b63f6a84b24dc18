using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Workflow objects in the order added, found by object code.</summary>
	public class WF_ObjectCollection : KeyedCollection<string, WF_Object>
	{
		protected override string GetKeyForItem(WF_Object item)
		{
			return item.ObjID;
		}
	}
}
