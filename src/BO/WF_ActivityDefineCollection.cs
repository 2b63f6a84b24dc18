using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The definition rows of one activity; ActPKID names the activity, whose rows a save replaces.</summary>
	public class WF_ActivityDefineCollection : Collection<WF_ActivityDefine>
	{
		private readonly string mActPKID;

		public WF_ActivityDefineCollection(string actPKID)
		{
			mActPKID = actPKID;
		}

		public string ActPKID { get { return mActPKID; } }
	}
}
