using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.Alert
{
	/// <summary>
	/// The actual-spending rows (BG_CtrlFactDatas) of a budget item and target as a DataSet with one
	/// table, "FactData": the row's id, item, three caliber keys and codes, target, period and the
	/// twelve period amounts (fPeriod1 to fPeriod12).
	/// </summary>
	public class FactDataStructure : DataSet
	{
		public FactDataStructure()
		{
			DataTable table = Tables.Add("FactData");
			table.Columns.Add("cRowID", typeof(string));
			table.Columns.Add("cItemCode", typeof(string));
			table.Columns.Add("cCaliberKey1", typeof(string));
			table.Columns.Add("cCaliberCode1", typeof(string));
			table.Columns.Add("cCaliberKey2", typeof(string));
			table.Columns.Add("cCaliberCode2", typeof(string));
			table.Columns.Add("cCaliberKey3", typeof(string));
			table.Columns.Add("cCaliberCode3", typeof(string));
			table.Columns.Add("cTargetCode", typeof(string));
			table.Columns.Add("cPeriod", typeof(string));
			for (int i = 1; i <= 12; i++)
				table.Columns.Add("fPeriod" + i, typeof(decimal));
		}
	}
}
