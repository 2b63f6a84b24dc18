using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The values of an archive's columns as a table: a row (ColumnDataRow) per item, its key in
	/// column 0 (cCode), then a text column per archive column, by the column's name. Rows are found
	/// by key through an index: a row's column 0, and for a row made from an item also column 0
	/// joined to the item's organization code ("Key'OrganCode").
	/// </summary>
	public class ArchiveColumnData : DataTable
	{
		private Dictionary<string, DataRow> mIndex;

		protected override Type GetRowType()
		{
			return typeof(ColumnDataRow);
		}

		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return new ColumnDataRow(builder);
		}

		/// <summary>Makes the key column and a column for each of the names, in order.</summary>
		public void BuildTable(ArrayList columnNames)
		{
			Columns.Add("cCode", typeof(string));
			foreach (string name in columnNames)
			{
				Columns.Add(name, typeof(string));
			}
		}

		/// <summary>Makes the columns, then a row per item in the items' order, keyed by its code.</summary>
		public void BuildTable(ArchiveItemCollection items, ArrayList columnNames)
		{
			BuildTable(columnNames);
			foreach (ArchiveItem item in items)
			{
				ColumnDataRow row = (ColumnDataRow)NewRow();
				row[0] = item.ItemCode;
				row.OrganCode = item.OrganCode;
				row.IsOwnerOrgan = item.IsOwnerOrgan;
				Rows.Add(row);
			}
			mIndex = null;
		}

		/// <summary>Indexes the rows by their keys as they stand now (the first row of a key wins).</summary>
		public void BuildRowIndex()
		{
			mIndex = new Dictionary<string, DataRow>();
			foreach (ColumnDataRow row in Rows)
			{
				string key = Convert.ToString(row[0]);
				if (!mIndex.ContainsKey(key))
				{
					mIndex.Add(key, row);
				}
				if (row.OrganCode != null && !mIndex.ContainsKey(key + "'" + row.OrganCode))
				{
					mIndex.Add(key + "'" + row.OrganCode, row);
				}
			}
		}

		/// <summary>The row with the key, or null; indexes the rows first when they are not indexed.</summary>
		public DataRow GetDataRow(string key)
		{
			if (mIndex == null)
			{
				BuildRowIndex();
			}
			DataRow row;
			return key != null && mIndex.TryGetValue(key, out row) ? row : null;
		}

		/// <summary>Drops the index.</summary>
		public void ClearIndex()
		{
			mIndex = null;
		}
	}
}
