using System;
using static SELSARO.U8.Budget.BO.BGEnum;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A code of an archive (BG_ArchiveData): its code, name, sort code and organization code, where
	/// it came from, and whether it belongs to the account's own organization (stored with
	/// organization code ""). An item not read from the database has organization code "" and an
	/// empty stamp.
	/// </summary>
	public class ArchiveItem
	{
		private string mItemCode;
		private string mItemName;
		private string mSortCode;
		private string mOrganCode = "";
		private SourceEnum mSource = SourceEnum.自定;
		private bool mIsOwnerOrgan;
		private string mTimeStamp = "";

		public ArchiveItem()
		{
		}

		public ArchiveItem(string itemCode)
		{
			mItemCode = itemCode;
		}

		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string ItemName { get { return mItemName; } set { mItemName = value; } }
		public string SortCode { get { return mSortCode; } set { mSortCode = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public SourceEnum Source { get { return mSource; } set { mSource = value; } }
		public bool IsOwnerOrgan { get { return mIsOwnerOrgan; } set { mIsOwnerOrgan = value; } }
		/// <summary>The stamp of the stored row, "" for a code to insert.</summary>
		public string TimeStamp { get { return mTimeStamp; } set { mTimeStamp = value; } }

		/// <summary>What tells the code apart in its archive: code and organization code, "ItemCode'OrganCode".</summary>
		public string UniqueCode
		{
			get { return mItemCode + "'" + mOrganCode; }
		}
	}
}
