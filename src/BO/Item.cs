using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget item (BG_Item): its code, name and item type, whether it is a last-level item, where
	/// it comes from (iSource), and the row's edit stamp as text ("" for an item not yet stored).
	/// </summary>
	public class Item
	{
		private string mItemCode;
		private string mItemName;
		private string mItemTypeCode;
		private bool mEnd;
		private short mSource;
		private string mStamp = "";

		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string ItemName { get { return mItemName; } set { mItemName = value; } }
		public string ItemTypeCode { get { return mItemTypeCode; } set { mItemTypeCode = value; } }
		public bool End { get { return mEnd; } set { mEnd = value; } }
		public short Source { get { return mSource; } set { mSource = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
