using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A row of an ArchiveColumnData: the values of one item, and whether the item belongs to the account's own organization.</summary>
	public class ColumnDataRow : DataRow
	{
		private bool mIsOwnerOrgan;
		private string mOrganCode;

		protected internal ColumnDataRow(DataRowBuilder builder) : base(builder)
		{
		}

		public bool IsOwnerOrgan { get { return mIsOwnerOrgan; } set { mIsOwnerOrgan = value; } }

		/// <summary>The organization code of the item the row was made from (null for a row made otherwise).</summary>
		internal string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
	}
}
