using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The list rows of a list form as BG_MK_BudgetListQuery gives them (a typed DataSet of one
	/// table): each list row's budget row (id, form, item, target, period type, three caliber keys
	/// and codes, version), its period, organizer, submitter, state, auditor, whether the row is
	/// text, and its order.
	/// </summary>
	public class BudgetDataListCell : DataSet
	{
		public BudgetDataListCell()
		{
			DataTable table = Tables.Add("BG_FormListBGDatas");
			table.Columns.Add("cFBDId", typeof(string));
			table.Columns.Add("cFormCode", typeof(string));
			table.Columns.Add("cItemCode", typeof(string));
			table.Columns.Add("cTargetCode", typeof(string));
			table.Columns.Add("iPeriodType", typeof(short));
			table.Columns.Add("cCaliberKey1", typeof(string));
			table.Columns.Add("cCaliberCode1", typeof(string));
			table.Columns.Add("cCaliberKey2", typeof(string));
			table.Columns.Add("cCaliberCode2", typeof(string));
			table.Columns.Add("cCaliberKey3", typeof(string));
			table.Columns.Add("cCaliberCode3", typeof(string));
			table.Columns.Add("cVersionCode", typeof(string));
			table.Columns.Add("iPeriod", typeof(short));
			table.Columns.Add("cOrganizer", typeof(string));
			table.Columns.Add("cSubmitter", typeof(string));
			table.Columns.Add("iState", typeof(short));
			table.Columns.Add("cAuditor", typeof(string));
			table.Columns.Add("bIsText", typeof(bool));
			table.Columns.Add("iOrder", typeof(int));
		}
	}
}
