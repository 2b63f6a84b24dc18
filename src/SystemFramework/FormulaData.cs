using System;
using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// Base formulas (BG_Formula) as a DataSet with one table, "Bg_formula", with BG_Formula's
	/// columns in its order (rows are copied between sets by position): the formula's id, item,
	/// target, three caliber keys and codes, expression, class and type flag (true for the
	/// formulas of item relations). Reads that join more columns add them.
	/// </summary>
	public class FormulaData : DataSet
	{
		public FormulaData()
		{
			DataTable table = Tables.Add("Bg_formula");
			table.Columns.Add("cFormulaId", typeof(Guid));
			table.Columns.Add("cItemCode", typeof(string));
			table.Columns.Add("cTargetCode", typeof(string));
			table.Columns.Add("cCaliberKey1", typeof(string));
			table.Columns.Add("cCaliberCode1", typeof(string));
			table.Columns.Add("cCaliberKey2", typeof(string));
			table.Columns.Add("cCaliberCode2", typeof(string));
			table.Columns.Add("cCaliberKey3", typeof(string));
			table.Columns.Add("cCaliberCode3", typeof(string));
			table.Columns.Add("cExpression", typeof(string));
			table.Columns.Add("cClassID", typeof(string));
			table.Columns.Add("bTypeFlag", typeof(bool));
		}
	}
}
