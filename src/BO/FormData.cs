using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// Forms' states (BG_FormData rows) as a typed DataSet of one table, BG_State: form, its name,
	/// version, organ, who made, submitted and audited it, the auditor's opinion, the form's source,
	/// its state and its type.
	/// </summary>
	public class FormData : DataSet
	{
		private readonly DataTable mState;

		public FormData()
		{
			mState = Tables.Add("BG_State");
			mState.Columns.Add("cFormCode", typeof(string));
			mState.Columns.Add("cFormName", typeof(string));
			mState.Columns.Add("cVersionCode", typeof(string));
			mState.Columns.Add("cOrganCode", typeof(string));
			mState.Columns.Add("cOrganizer", typeof(string));
			mState.Columns.Add("cSubmit", typeof(string));
			mState.Columns.Add("cAuditor", typeof(string));
			mState.Columns.Add("cAuditOpinion", typeof(string));
			mState.Columns.Add("iSource", typeof(short));
			mState.Columns.Add("iState", typeof(short));
			mState.Columns.Add("iFormType", typeof(short));
		}

		public DataTable BG_State
		{
			get { return mState; }
		}
	}
}
