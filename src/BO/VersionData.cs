using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Budget versions (BG_Version) as a DataSet with one table, "Version".</summary>
	public class VersionData : DataSet
	{
		public VersionData()
		{
			DataTable table = Tables.Add("Version");
			table.Columns.Add("cVersionCode", typeof(string));
			table.Columns.Add("cVersionName", typeof(string));
			table.Columns.Add("iVersionState", typeof(short));
			table.Columns.Add("iSource", typeof(short));
			table.Columns.Add("cVersionRemark", typeof(string));
		}
	}
}
