using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Input points of budget figures, one a row under the caller's id: item, target, period type
	/// and period, up to three calibers (key and code, the first the organ), and whether the figure
	/// comes from a dynamic (growing) row.
	/// </summary>
	public class ConstituteTable : DataTable
	{
		public ConstituteTable()
		{
			Columns.Add("id", typeof(int));
			Columns.Add("ItemCode", typeof(string));
			Columns.Add("TargetCode", typeof(string));
			Columns.Add("PeriodType", typeof(short));
			Columns.Add("Period", typeof(short));
			Columns.Add("CaliberKey1", typeof(string));
			Columns.Add("CaliberCode1", typeof(string));
			Columns.Add("CaliberKey2", typeof(string));
			Columns.Add("CaliberCode2", typeof(string));
			Columns.Add("CaliberKey3", typeof(string));
			Columns.Add("CaliberCode3", typeof(string));
			Columns.Add("bDynamic", typeof(bool));
		}
	}
}
