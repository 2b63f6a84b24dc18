using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A condition of an activity (BG_WF_ActivityCondition); Stamp is the row's timestamp as text.</summary>
	public class WF_ActivityCondition
	{
		private string mActPKID;
		private string mConditionID;
		private string mStamp = "";

		public string ActPKID { get { return mActPKID; } set { mActPKID = value; } }
		public string ConditionID { get { return mConditionID; } set { mConditionID = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
