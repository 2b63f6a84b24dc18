using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A key of a workflow task (BG_WF_TaskKey) with the code it takes and how it shows; Stamp is the row's timestamp as text.</summary>
	public class WF_TaskKey
	{
		private string mTaskID;
		private string mKey;
		private string mCode;
		private string mView;
		private string mStamp = "";

		public string TaskID { get { return mTaskID; } set { mTaskID = value; } }
		public string Key { get { return mKey; } set { mKey = value; } }
		public string Code { get { return mCode; } set { mCode = value; } }
		public string View { get { return mView; } set { mView = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
