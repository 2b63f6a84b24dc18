using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Control objects in the order added, found by their subsystem id.</summary>
	public class CtrlObjectCollection : KeyedCollection<string, CtrlObject>
	{
		protected override string GetKeyForItem(CtrlObject item)
		{
			return item.SysId;
		}
	}
}
