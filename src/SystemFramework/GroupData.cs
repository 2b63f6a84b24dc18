using System;
using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// The groups of one account and year as a DataSet with one table, "Group": id, name and 'Admin'
	/// or '' as the right.
	/// </summary>
	public class GroupData : DataSet
	{
		public GroupData()
		{
			DataTable table = Tables.Add("Group");
			table.Columns.Add("cGroup_ID", typeof(string));
			table.Columns.Add("cGroup_Name", typeof(string));
			table.Columns.Add("cAuth_ID", typeof(string));
		}
	}
}
