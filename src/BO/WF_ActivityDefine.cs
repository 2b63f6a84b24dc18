using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A definition row of an activity (BG_WF_ActivityDefine): for one user, up to four object
	/// keys (Key1..Key4) each with the code it takes (Code1..Code4), and a right (AuthString).
	/// Stamp is the row's timestamp as text.
	/// </summary>
	public class WF_ActivityDefine
	{
		private string mPKID;
		private string mActPKID;
		private string mUserID;
		private string mKey1;
		private string mCode1;
		private string mKey2;
		private string mCode2;
		private string mKey3;
		private string mCode3;
		private string mKey4;
		private string mCode4;
		private string mAuthString;
		private string mStamp = "";

		public string PKID { get { return mPKID; } set { mPKID = value; } }
		public string ActPKID { get { return mActPKID; } set { mActPKID = value; } }
		public string UserID { get { return mUserID; } set { mUserID = value; } }
		public string Key1 { get { return mKey1; } set { mKey1 = value; } }
		public string Code1 { get { return mCode1; } set { mCode1 = value; } }
		public string Key2 { get { return mKey2; } set { mKey2 = value; } }
		public string Code2 { get { return mCode2; } set { mCode2 = value; } }
		public string Key3 { get { return mKey3; } set { mKey3 = value; } }
		public string Code3 { get { return mCode3; } set { mCode3 = value; } }
		public string Key4 { get { return mKey4; } set { mKey4 = value; } }
		public string Code4 { get { return mCode4; } set { mCode4 = value; } }
		public string AuthString { get { return mAuthString; } set { mAuthString = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
