/*
 * Builds a DataSet that holds one table, "BG_MutualLog", with thirteen typed columns and no rows.
 */
using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Exchange logs (BG_MutualLog) as a DataSet with one table, "BG_MutualLog".</summary>
	public class MutualLogData : DataSet
	{
		public MutualLogData()
		{
			DataTable table = Tables.Add("BG_MutualLog");
			table.Columns.Add("cGLId", typeof(Guid));
			table.Columns.Add("cOrganCode", typeof(string));
			// cLoginDate is stored as text, while dOperateDate holds a DateTime.
			table.Columns.Add("cLoginDate", typeof(string));
			table.Columns.Add("dOperateDate", typeof(DateTime));
			table.Columns.Add("cEmail", typeof(string));
			table.Columns.Add("cOpType", typeof(string));
			// iAuditAuth is a short, so its values must fit the Int16 range.
			table.Columns.Add("iAuditAuth", typeof(short));
			table.Columns.Add("FilesName", typeof(string));
			table.Columns.Add("cVersion", typeof(string));
			table.Columns.Add("cOperater", typeof(string));
			table.Columns.Add("cNote", typeof(string));
			table.Columns.Add("cNowToken", typeof(string));
			table.Columns.Add("cNewToken", typeof(string));
		}
	}
}
