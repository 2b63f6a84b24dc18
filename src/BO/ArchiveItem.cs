using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A code of an archive (BG_ArchiveData): its code, name, sort code and organization code.</summary>
	public class ArchiveItem
	{
		private string mItemCode;
		private string mItemName;
		private string mSortCode;
		private string mOrganCode;

		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string ItemName { get { return mItemName; } set { mItemName = value; } }
		public string SortCode { get { return mSortCode; } set { mSortCode = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
	}
}
