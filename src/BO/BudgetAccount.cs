using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget account (BG_BudgetAccount): its id, the server and database it is on, the login to
	/// it, its connection string, the control account it belongs to, and the row's stamp as text
	/// ("" for an account not stored yet).
	/// </summary>
	public class BudgetAccount
	{
		private string mAccountID;
		private string mServerCode;
		private string mDataSource;
		private string mUserName;
		private string mUserPassword;
		private string mStamp;
		private string mConnString;
		private string mCtrlAccountID;

		public string AccountID { get { return mAccountID; } set { mAccountID = value; } }
		public string ServerCode { get { return mServerCode; } set { mServerCode = value; } }
		public string DataSource { get { return mDataSource; } set { mDataSource = value; } }
		public string UserName { get { return mUserName; } set { mUserName = value; } }
		public string UserPassword { get { return mUserPassword; } set { mUserPassword = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public string ConnString { get { return mConnString; } set { mConnString = value; } }
		public string CtrlAccountID { get { return mCtrlAccountID; } set { mCtrlAccountID = value; } }
	}
}
