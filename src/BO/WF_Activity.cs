using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An activity (step) of a workflow task (BG_WF_Activity), with its actors, conditions and
	/// definitions. Stamp is the row's timestamp as text, "" for an activity not stored yet.
	/// </summary>
	public class WF_Activity
	{
		private string mActPKID;
		private string mTaskID;
		private int mProIndex;
		private string mProName;
		private string mStamp = "";
		private WF_ActivityActorCollection mActors;
		private WF_ActivityConditionCollection mConditions;
		private WF_ActivityDefineCollection mDefines;

		public string ActPKID { get { return mActPKID; } set { mActPKID = value; } }
		public string TaskID { get { return mTaskID; } set { mTaskID = value; } }
		public int ProIndex { get { return mProIndex; } set { mProIndex = value; } }
		public string ProName { get { return mProName; } set { mProName = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public WF_ActivityActorCollection Actors { get { return mActors; } set { mActors = value; } }
		public WF_ActivityConditionCollection Conditions { get { return mConditions; } set { mConditions = value; } }
		public WF_ActivityDefineCollection Defines { get { return mDefines; } set { mDefines = value; } }
	}
}
