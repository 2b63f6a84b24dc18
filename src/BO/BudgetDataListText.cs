using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The text budget rows of a list form with their list rows (a typed DataSet): the budget rows
	/// in BG_FormBGTextDatas (as BudgetDataText) and, nested under each, its per-period list rows
	/// (BG_FormListBGDatas), reached through DSBudgetDataLists.
	/// </summary>
	public class BudgetDataListText : BudgetDataAntetype
	{
		private readonly DataTable mLists;

		public BudgetDataListText() : base("BG_FormBGTextDatas", typeof(string))
		{
			mLists = BudgetDataList.AddListTable(this, BG_FormBGDatas);
		}

		public DataTable DSBudgetDataLists
		{
			get { return mLists; }
		}
	}
}
