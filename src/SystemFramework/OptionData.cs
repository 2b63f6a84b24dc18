using System;
using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// The options of a system (AccInformation) as a DataSet with one table, "AccInformation":
	/// option id, name, caption, type, value and default, and the row's timestamp (pubufts).
	/// </summary>
	public class OptionData : DataSet
	{
		public OptionData()
		{
			DataTable table = Tables.Add("AccInformation");
			table.Columns.Add("cSysID", typeof(string));
			table.Columns.Add("cID", typeof(string));
			table.Columns.Add("cName", typeof(string));
			table.Columns.Add("cCaption", typeof(string));
			table.Columns.Add("cType", typeof(string));
			table.Columns.Add("cValue", typeof(string));
			table.Columns.Add("cDefault", typeof(string));
			table.Columns.Add("pubufts", typeof(byte[]));
		}
	}
}
