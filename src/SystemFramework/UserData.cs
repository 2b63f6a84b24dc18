using System;
using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// The users of one account and year as a DataSet with one table, "User": id, name, 'Admin' or ''
	/// as the right, the account and the year.
	/// </summary>
	public class UserData : DataSet
	{
		public UserData()
		{
			DataTable table = Tables.Add("User");
			table.Columns.Add("cUser_Id", typeof(string));
			table.Columns.Add("cUser_Name", typeof(string));
			table.Columns.Add("cAuth_Id", typeof(string));
			table.Columns.Add("cAcc_Id", typeof(string));
			table.Columns.Add("iYear", typeof(string));
		}
	}
}
