using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The numeric budget rows of a list form with their list rows (a typed DataSet): the budget
	/// rows in BG_FormBGDatas (as BudgetData) and, nested under each in its XML, its per-period
	/// list rows (BG_FormListBGDatas: the row's id, period and order), reached through
	/// DSBudgetDataLists.
	/// </summary>
	public class BudgetDataList : BudgetDataAntetype
	{
		private readonly DataTable mLists;

		public BudgetDataList() : base("BG_FormBGDatas", typeof(decimal))
		{
			mLists = AddListTable(this, BG_FormBGDatas);
		}

		public DataTable DSBudgetDataLists
		{
			get { return mLists; }
		}

		/// <summary>
		/// Adds the list rows' table to a set, nested under the budget rows by cFBDId (no
		/// constraint: a new budget row's list rows carry the id the caller gave it).
		/// </summary>
		internal static DataTable AddListTable(DataSet set, DataTable budgetRows)
		{
			DataTable lists = set.Tables.Add("BG_FormListBGDatas");
			lists.Columns.Add("cFBDId", typeof(string));
			lists.Columns.Add("iPeriod", typeof(short));
			lists.Columns.Add("iOrder", typeof(int));
			set.Relations.Add("BG_FormBGDatas_BG_FormListBGDatas", budgetRows.Columns["cFBDId"], lists.Columns["cFBDId"], false).Nested = true;
			return lists;
		}
	}
}
