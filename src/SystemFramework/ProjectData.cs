using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// Budget items (projects, BG_Item) as a table, "BG_Item": code, name, type, department flag,
	/// last-level flag, grade, quantity and foreign-currency flags, currency, the three caliber
	/// keys and the source.
	/// </summary>
	public class ProjectData : DataTable
	{
		/// <summary>The name of the column that identifies a row (the item code) first.</summary>
		public static readonly string[] c_strDataID = { "cItemCode" };

		public ProjectData() : base("BG_Item")
		{
			Columns.Add("cItemCode", typeof(string));
			Columns.Add("cItemName", typeof(string));
			Columns.Add("iItemType", typeof(int));
			Columns.Add("bDepartment", typeof(bool));
			Columns.Add("bEnd", typeof(bool));
			Columns.Add("iGrade", typeof(int));
			Columns.Add("bQuantity", typeof(bool));
			Columns.Add("bForeignCurrency", typeof(bool));
			Columns.Add("cForeignCurrency", typeof(string));
			Columns.Add("cCaliberKey1", typeof(string));
			Columns.Add("cCaliberKey2", typeof(string));
			Columns.Add("cCaliberKey3", typeof(string));
			Columns.Add("iSource", typeof(short));
		}
	}
}
