using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The actors of one activity; ActPKID names the activity, whose actors a save replaces.</summary>
	public class WF_ActivityActorCollection : Collection<WF_ActivityActor>
	{
		private readonly string mActPKID;

		public WF_ActivityActorCollection(string actPKID)
		{
			mActPKID = actPKID;
		}

		public string ActPKID { get { return mActPKID; } }
	}
}
