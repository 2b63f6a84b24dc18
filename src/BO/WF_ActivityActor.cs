using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A user who acts on an activity (BG_WF_ActivityActor); Stamp is the row's timestamp as text.</summary>
	public class WF_ActivityActor
	{
		private string mActPKID;
		private string mUserID;
		private string mStamp = "";

		public string ActPKID { get { return mActPKID; } set { mActPKID = value; } }
		public string UserID { get { return mUserID; } set { mUserID = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
