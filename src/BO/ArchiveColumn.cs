/*
 * Holds one archive column's settings with no checks; a new column defaults to a General column of
 * type Str.
 */
using System;
using static SELSARO.U8.Budget.BO.BGEnum;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A column of an archive (BG_ArchiveColumn): code, name, what it holds, value type, length, precision and place.</summary>
	public class ArchiveColumn
	{
		/// <summary>
		/// ArchiveColumnCollection keys on this code, so changing it after the column is added
		/// leaves lookups under the old code.
		/// </summary>
		private string mColumnCode;
		private string mColumnName;
		private int mDataLength;
		private int mPrecision;
		/// <summary>
		/// Only stored here; ArchiveColumnCollection keeps columns in the order added, not by this
		/// value.
		/// </summary>
		private int mOrder;
		private ColumnType mType = ColumnType.General;
		private ColumnDataType mDataType = ColumnDataType.Str;

		public string ColumnCode { get { return mColumnCode; } set { mColumnCode = value; } }
		public string ColumnName { get { return mColumnName; } set { mColumnName = value; } }
		public int DataLength { get { return mDataLength; } set { mDataLength = value; } }
		public int Precision { get { return mPrecision; } set { mPrecision = value; } }
		public int Order { get { return mOrder; } set { mOrder = value; } }
		public ColumnType Type { get { return mType; } set { mType = value; } }
		public ColumnDataType DataType { get { return mDataType; } set { mDataType = value; } }
	}
}
