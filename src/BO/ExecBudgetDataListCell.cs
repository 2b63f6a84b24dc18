using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The execution list rows of a list form as BG_MK_ExecBudgetListQuery gives them (a typed
	/// DataSet of one table): each list row's execution row (id, form, item, target, three caliber
	/// keys and codes), its period type and period, whether the row is text, and its order.
	/// </summary>
	public class ExecBudgetDataListCell : DataSet
	{
		public ExecBudgetDataListCell()
		{
			DataTable table = Tables.Add("BG_FormFactListBGDatas");
			table.Columns.Add("cFFDId", typeof(string));
			table.Columns.Add("cFormCode", typeof(string));
			table.Columns.Add("cItemCode", typeof(string));
			table.Columns.Add("cTargetCode", typeof(string));
			table.Columns.Add("cCaliberKey1", typeof(string));
			table.Columns.Add("cCaliberCode1", typeof(string));
			table.Columns.Add("cCaliberKey2", typeof(string));
			table.Columns.Add("cCaliberCode2", typeof(string));
			table.Columns.Add("cCaliberKey3", typeof(string));
			table.Columns.Add("cCaliberCode3", typeof(string));
			table.Columns.Add("iPeriodType", typeof(short));
			table.Columns.Add("iPeriod", typeof(short));
			table.Columns.Add("bIsText", typeof(bool));
			table.Columns.Add("iOrder", typeof(int));
		}
	}
}
