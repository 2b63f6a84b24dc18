using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// A form's cells with their figures (a typed DataSet of one table, BG_MKV_BudgetQuery): each
	/// cell's row and column position, form, item, period, period type, target, target column,
	/// three caliber keys and codes, whether it is an input cell and whether it is dynamic, and
	/// its value (fPeriod), as text, since number and text cells share the table.
	/// </summary>
	public class BudgetDataCell : DataSet
	{
		public BudgetDataCell()
		{
			DataTable table = Tables.Add("BG_MKV_BudgetQuery");
			table.Columns.Add("iRowPos", typeof(int));
			table.Columns.Add("iColPos", typeof(int));
			table.Columns.Add("cFormCode", typeof(string));
			table.Columns.Add("fPeriod", typeof(string));
			table.Columns.Add("cItemCode", typeof(string));
			table.Columns.Add("iPeriod", typeof(short));
			table.Columns.Add("iPeriodType", typeof(short));
			table.Columns.Add("cTargetCode", typeof(string));
			table.Columns.Add("cColumnCode", typeof(string));
			table.Columns.Add("cCaliberKey1", typeof(string));
			table.Columns.Add("cCaliberCode1", typeof(string));
			table.Columns.Add("cCaliberKey2", typeof(string));
			table.Columns.Add("cCaliberCode2", typeof(string));
			table.Columns.Add("cCaliberKey3", typeof(string));
			table.Columns.Add("cCaliberCode3", typeof(string));
			table.Columns.Add("bInput", typeof(bool));
			table.Columns.Add("bDynamic", typeof(bool));
		}
	}
}
