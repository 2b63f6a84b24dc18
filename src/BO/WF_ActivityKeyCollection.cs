using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The activity menu keys of one task; TaskID names the task, whose keys a save replaces.</summary>
	public class WF_ActivityKeyCollection : Collection<WF_ActivityKey>
	{
		private readonly string mTaskID;

		public WF_ActivityKeyCollection(string taskID)
		{
			mTaskID = taskID;
		}

		public string TaskID { get { return mTaskID; } }
	}
}
