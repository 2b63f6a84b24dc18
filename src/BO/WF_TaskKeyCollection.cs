using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The keys of one workflow task; TaskID names the task, whose keys a save replaces.</summary>
	public class WF_TaskKeyCollection : Collection<WF_TaskKey>
	{
		private readonly string mTaskID;

		public WF_TaskKeyCollection(string taskID)
		{
			mTaskID = taskID;
		}

		public string TaskID { get { return mTaskID; } }
	}
}
