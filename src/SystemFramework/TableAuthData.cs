using System;
using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// Function rights as a DataSet with one table, "AA_HoldAuth": the user or group id (isUserGroup
	/// tells which), the business object ('bg' for the budget), the form code the right is on
	/// (cACCode), the class code, the function id and the default flag.
	/// </summary>
	public class TableAuthData : DataSet
	{
		public TableAuthData()
		{
			DataTable table = Tables.Add("AA_HoldAuth");
			table.Columns.Add("cUserId", typeof(string));
			table.Columns.Add("cBusObId", typeof(string));
			table.Columns.Add("cACCode", typeof(string));
			table.Columns.Add("isUserGroup", typeof(bool));
			table.Columns.Add("cClassCode", typeof(string));
			table.Columns.Add("cFuncId", typeof(string));
			table.Columns.Add("isDefault", typeof(bool));
		}
	}
}
