using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The option settings of a function as a DataSet: "BG_FunctionConsult" holds the function's
	/// settings (Bg_FunctionConsult), "BG_DefConsult" the values each of those settings can take
	/// (Bg_DefConsult).
	/// </summary>
	public class FunctionConsultData : DataSet
	{
		public FunctionConsultData()
		{
			DataTable table = Tables.Add("BG_FunctionConsult");
			table.Columns.Add("cFuncName", typeof(string));
			table.Columns.Add("cConsultKey", typeof(string));
			table.Columns.Add("cConsultName", typeof(string));
			table.Columns.Add("cValue", typeof(string));
			table.Columns.Add("iOrder", typeof(int));

			table = Tables.Add("BG_DefConsult");
			table.Columns.Add("cConsultKey", typeof(string));
			table.Columns.Add("cName", typeof(string));
			table.Columns.Add("cValue", typeof(string));
			table.Columns.Add("cKey", typeof(string));
			table.Columns.Add("iOrder", typeof(int));
		}
	}
}
