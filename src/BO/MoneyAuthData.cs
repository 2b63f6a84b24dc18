using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Amount rights (BG_MoneyAuth) as a DataSet with one table, "BG_MoneyAuth": the right's id
	/// (null for a row not stored yet), the user or group it is given to, the budget item and the
	/// amount.
	/// </summary>
	public class MoneyAuthData : DataSet
	{
		public MoneyAuthData()
		{
			DataTable table = Tables.Add("BG_MoneyAuth");
			table.Columns.Add("cAuthID", typeof(Guid));
			table.Columns.Add("cUserCode", typeof(string));
			table.Columns.Add("cItemCode", typeof(string));
			table.Columns.Add("fMoney", typeof(decimal));
			table.Columns.Add("bIsGroup", typeof(bool));
		}
	}
}
