using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>One caliber of a form: its archive, with the columns the form shows, and the archive's rows the form uses (the code in column 0).</summary>
	public class ArchiveContent
	{
		private Archive mArchive;
		private DataTable mColumnData;

		public Archive Archive { get { return mArchive; } set { mArchive = value; } }
		public DataTable ColumnData { get { return mColumnData; } set { mColumnData = value; } }
	}
}
