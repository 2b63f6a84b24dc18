using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A right row (BG_AuthData): its id, the user or group (IsGroup) it belongs to, the controlled
	/// object (RelAuthID), the up to four keys with the code of each ("" where unused), and the
	/// right string: one '0'/'1' per end-grade right, at the right's iDigit.
	/// </summary>
	public class AuthData
	{
		private string mUID = "";
		private string mUserID = "";
		private bool mIsGroup;
		private string mRelAuthID = "";
		private string mAuthKey1 = "";
		private string mAuthCode1 = "";
		private string mAuthKey2 = "";
		private string mAuthCode2 = "";
		private string mAuthKey3 = "";
		private string mAuthCode3 = "";
		private string mAuthKey4 = "";
		private string mAuthCode4 = "";
		private string mAuths = "";

		public string UID { get { return mUID; } set { mUID = value; } }
		public string UserID { get { return mUserID; } set { mUserID = value; } }
		public bool IsGroup { get { return mIsGroup; } set { mIsGroup = value; } }
		public string RelAuthID { get { return mRelAuthID; } set { mRelAuthID = value; } }
		public string AuthKey1 { get { return mAuthKey1; } set { mAuthKey1 = value; } }
		public string AuthCode1 { get { return mAuthCode1; } set { mAuthCode1 = value; } }
		public string AuthKey2 { get { return mAuthKey2; } set { mAuthKey2 = value; } }
		public string AuthCode2 { get { return mAuthCode2; } set { mAuthCode2 = value; } }
		public string AuthKey3 { get { return mAuthKey3; } set { mAuthKey3 = value; } }
		public string AuthCode3 { get { return mAuthCode3; } set { mAuthCode3 = value; } }
		public string AuthKey4 { get { return mAuthKey4; } set { mAuthKey4 = value; } }
		public string AuthCode4 { get { return mAuthCode4; } set { mAuthCode4 = value; } }
		public string Auths { get { return mAuths; } set { mAuths = value; } }

		/// <summary>The code of key index + 1: 0 gives AuthCode1, ..., 3 gives AuthCode4.</summary>
		public string GetCodes(int index)
		{
			switch (index)
			{
				case 0:
					return mAuthCode1;
				case 1:
					return mAuthCode2;
				case 2:
					return mAuthCode3;
				case 3:
					return mAuthCode4;
				default:
					throw new ArgumentOutOfRangeException("index");
			}
		}
	}
}
