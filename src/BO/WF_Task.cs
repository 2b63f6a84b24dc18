using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A workflow task (BG_WF_Task) on an object type (ObjID), whether it is started and since
	/// when, with its task keys and its activity menu keys (EntityKeys). Stamp is the row's
	/// timestamp as text, "" for a task not stored yet.
	/// </summary>
	public class WF_Task
	{
		private string mTaskID;
		private string mTaskName;
		private string mObjID;
		private bool mIsStart;
		private DateTime mStartTime;
		private string mStamp = "";
		private WF_TaskKeyCollection mTaskKeys;
		private WF_ActivityKeyCollection mEntityKeys;

		public string TaskID { get { return mTaskID; } set { mTaskID = value; } }
		public string TaskName { get { return mTaskName; } set { mTaskName = value; } }
		public string ObjID { get { return mObjID; } set { mObjID = value; } }
		public bool IsStart { get { return mIsStart; } set { mIsStart = value; } }
		public DateTime StartTime { get { return mStartTime; } set { mStartTime = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public WF_TaskKeyCollection TaskKeys { get { return mTaskKeys; } set { mTaskKeys = value; } }
		public WF_ActivityKeyCollection EntityKeys { get { return mEntityKeys; } set { mEntityKeys = value; } }
	}
}
