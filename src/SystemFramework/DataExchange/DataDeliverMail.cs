using System;

namespace SELSARO.U8.Budget.SystemFramework.DataExchange
{
	/// <summary>
	/// The mail settings that data exchange delivers through (BG_DataDeliverMail): the row's id, the mail
	/// server and its port, the login, and the row's edit stamp as text ("" for a row not yet stored).
	/// </summary>
	public class DataDeliverMail
	{
		private string mID;
		private string mMailServer;
		private int mPort;
		private string mUserName;
		private string mPassWord;
		private string mStamp = "";

		public string ID { get { return mID; } set { mID = value; } }
		public string MailServer { get { return mMailServer; } set { mMailServer = value; } }
		public int Port { get { return mPort; } set { mPort = value; } }
		public string UserName { get { return mUserName; } set { mUserName = value; } }
		public string PassWord { get { return mPassWord; } set { mPassWord = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
