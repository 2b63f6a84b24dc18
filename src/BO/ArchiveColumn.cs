using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A column of a budget archive, by name.</summary>
	public class ArchiveColumn
	{
		private string mColumnName;

		public string ColumnName { get { return mColumnName; } set { mColumnName = value; } }
	}
}
