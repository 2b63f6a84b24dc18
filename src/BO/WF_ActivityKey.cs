using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A menu key of a task's activities (BG_WF_ActivityKey): the key, how it shows (View), whether
	/// it must be given and whether it is made on the fly, and its place in the menu (Index).
	/// Stamp is the row's timestamp as text.
	/// </summary>
	public class WF_ActivityKey
	{
		private string mTaskID;
		private string mKey;
		private string mView;
		private bool mIsMustKey;
		private bool mIsDynamicCreate;
		private short mIndex;
		private string mStamp = "";

		public string TaskID { get { return mTaskID; } set { mTaskID = value; } }
		public string Key { get { return mKey; } set { mKey = value; } }
		public string View { get { return mView; } set { mView = value; } }
		public bool IsMustKey { get { return mIsMustKey; } set { mIsMustKey = value; } }
		public bool IsDynamicCreate { get { return mIsDynamicCreate; } set { mIsDynamicCreate = value; } }
		public short Index { get { return mIndex; } set { mIndex = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
