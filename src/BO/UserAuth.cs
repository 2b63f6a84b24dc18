using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One authorization of a user or group (BG_UserAuth): the row's key (UID), the user's or group's
	/// id (IsGroup tells which), the form and organization it covers, and its right string (Auth, one
	/// '0'/'1' per right). Stamp is the row's timestamp as text.
	/// </summary>
	public class UserAuth
	{
		private string mUID = "";
		private string mUserID = "";
		private bool mIsGroup;
		private string mFormCode = "";
		private string mDeptCode = "";
		private string mAuth = "";
		private string mStamp = "";

		public string UID { get { return mUID; } set { mUID = value; } }
		public string UserID { get { return mUserID; } set { mUserID = value; } }
		public bool IsGroup { get { return mIsGroup; } set { mIsGroup = value; } }
		public string FormCode { get { return mFormCode; } set { mFormCode = value; } }
		public string DeptCode { get { return mDeptCode; } set { mDeptCode = value; } }
		public string Auth { get { return mAuth; } set { mAuth = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
