using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The conditions of one activity; ActPKID names the activity, whose conditions a save replaces.</summary>
	public class WF_ActivityConditionCollection : Collection<WF_ActivityCondition>
	{
		private readonly string mActPKID;

		public WF_ActivityConditionCollection(string actPKID)
		{
			mActPKID = actPKID;
		}

		public string ActPKID { get { return mActPKID; } }
	}
}
