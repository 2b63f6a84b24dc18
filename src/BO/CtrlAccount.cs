using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A controlled accounting database (BG_CtrlAccount): its id, server, data source, login, connection
	/// string, whether it is a group version, and the row's edit stamp as text ("" for a row not yet stored).
	/// </summary>
	public class CtrlAccount
	{
		private string mAccountID;
		private string mServerCode;
		private string mDataSource;
		private string mUserName;
		private string mUserPassword;
		private string mStamp;
		private string mConnString;
		private bool mIsGroupVer;

		public string AccountID { get { return mAccountID; } set { mAccountID = value; } }
		public string ServerCode { get { return mServerCode; } set { mServerCode = value; } }
		public string DataSource { get { return mDataSource; } set { mDataSource = value; } }
		public string UserName { get { return mUserName; } set { mUserName = value; } }
		public string UserPassword { get { return mUserPassword; } set { mUserPassword = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public string ConnString { get { return mConnString; } set { mConnString = value; } }
		public bool IsGroupVer { get { return mIsGroupVer; } set { mIsGroupVer = value; } }
	}
}
