using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Where the input points stand on a form's sheet (BG_FormCoordinateConstitute): per row or
	/// column (iDirection) at a position, its item group, item, target, target column, period type,
	/// period and three caliber codes.
	/// </summary>
	public class CoordinateConstituteTable : DataTable
	{
		public CoordinateConstituteTable() : base("BG_FormCoordinateConstitute")
		{
			Columns.Add("cCaliberCode1", typeof(string));
			Columns.Add("cCaliberCode2", typeof(string));
			Columns.Add("cCaliberCode3", typeof(string));
			Columns.Add("cColumnCode", typeof(string));
			Columns.Add("cItemCode", typeof(string));
			Columns.Add("cItemGroup", typeof(string));
			Columns.Add("cTargetCode", typeof(string));
			Columns.Add("iDirection", typeof(short));
			Columns.Add("iPeriod", typeof(short));
			Columns.Add("iPeriodType", typeof(short));
			Columns.Add("iPosition", typeof(int));
		}
	}
}
