using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A user of an account: id, name, and "Admin" or "" as the right.</summary>
	public class User
	{
		private string mUserID;
		private string mUserName;
		private string mAuthID;

		public string UserID { get { return mUserID; } set { mUserID = value; } }
		public string UserName { get { return mUserName; } set { mUserName = value; } }
		public string AuthID { get { return mAuthID; } set { mAuthID = value; } }
		/// <summary>Whether the user is an administrator of the account (AuthID "Admin").</summary>
		public bool IsAdmin { get { return mAuthID == "Admin"; } }
	}
}
