using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The state list of a version's forms (a typed DataSet of one table, BG_State): each form of
	/// each organ with its name, the organ's name, its state and type, and who made, submitted and
	/// audited it.
	/// </summary>
	public class StateData : DataSet
	{
		private readonly BG_StateDataTable mState;

		public StateData()
		{
			mState = new BG_StateDataTable();
			Tables.Add(mState);
		}

		public BG_StateDataTable BG_State
		{
			get { return mState; }
		}

		/// <summary>The state rows' table.</summary>
		public class BG_StateDataTable : DataTable
		{
			public BG_StateDataTable() : base("BG_State")
			{
				Columns.Add("cFormCode", typeof(string));
				Columns.Add("cFormName", typeof(string));
				Columns.Add("cVersionCode", typeof(string));
				Columns.Add("cOrganCode", typeof(string));
				Columns.Add("cOrganName", typeof(string));
				Columns.Add("iState", typeof(short));
				Columns.Add("iFormType", typeof(short));
				Columns.Add("cOrganizer", typeof(string));
				Columns.Add("cSubmit", typeof(string));
				Columns.Add("cAuditor", typeof(string));
			}

			protected override DataTable CreateInstance()
			{
				return new BG_StateDataTable();
			}
		}
	}
}
