using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The files attached to a form of an organ (BG_Accessories) as a DataSet of one table: form,
	/// organ, file name, who uploaded it and when.
	/// </summary>
	public class AccessoriesData : DataSet
	{
		public AccessoriesData()
		{
			DataTable table = Tables.Add("BG_Accessories");
			table.Columns.Add("cFormCode", typeof(string));
			table.Columns.Add("cOrganCode", typeof(string));
			table.Columns.Add("cFileName", typeof(string));
			table.Columns.Add("cUpUserName", typeof(string));
			table.Columns.Add("dUpDate", typeof(DateTime));
		}
	}
}
