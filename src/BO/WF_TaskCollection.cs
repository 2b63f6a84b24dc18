using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Workflow tasks in the order added, found by task id.</summary>
	public class WF_TaskCollection : KeyedCollection<string, WF_Task>
	{
		protected override string GetKeyForItem(WF_Task item)
		{
			return item.TaskID;
		}
	}
}
