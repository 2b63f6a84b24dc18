using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A business entry going through a workflow task (BG_WF_Entity): its key (PKID), task and data
	/// key, whether it is joined, the activity and user it stands at now (CurActPKID, CurUserID)
	/// and those it came from (SrcActPKID, SrcUserID), up to four object keys each with the code it
	/// takes, and its state. An empty activity or user is stored as NULL. Stamp is the row's
	/// timestamp as text, "" for an entry not stored yet.
	/// </summary>
	public class WF_Entity
	{
		private string mPKID;
		private string mTaskID;
		private string mDataKey;
		private bool mIsJoin;
		private string mCurActPKID = "";
		private string mCurUserID = "";
		private string mSrcActPKID = "";
		private string mSrcUserID = "";
		private string mKey1;
		private string mCode1;
		private string mKey2;
		private string mCode2;
		private string mKey3;
		private string mCode3;
		private string mKey4;
		private string mCode4;
		private short mState;
		private string mStamp = "";

		public string PKID { get { return mPKID; } set { mPKID = value; } }
		public string TaskID { get { return mTaskID; } set { mTaskID = value; } }
		public string DataKey { get { return mDataKey; } set { mDataKey = value; } }
		public bool IsJoin { get { return mIsJoin; } set { mIsJoin = value; } }
		public string CurActPKID { get { return mCurActPKID; } set { mCurActPKID = value; } }
		public string CurUserID { get { return mCurUserID; } set { mCurUserID = value; } }
		public string SrcActPKID { get { return mSrcActPKID; } set { mSrcActPKID = value; } }
		public string SrcUserID { get { return mSrcUserID; } set { mSrcUserID = value; } }
		public string Key1 { get { return mKey1; } set { mKey1 = value; } }
		public string Code1 { get { return mCode1; } set { mCode1 = value; } }
		public string Key2 { get { return mKey2; } set { mKey2 = value; } }
		public string Code2 { get { return mCode2; } set { mCode2 = value; } }
		public string Key3 { get { return mKey3; } set { mKey3 = value; } }
		public string Code3 { get { return mCode3; } set { mCode3 = value; } }
		public string Key4 { get { return mKey4; } set { mKey4 = value; } }
		public string Code4 { get { return mCode4; } set { mCode4 = value; } }
		public short State { get { return mState; } set { mState = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
