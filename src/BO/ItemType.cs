using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An item type (BG_ItemType): its code and name, whether it is of the last grade, where it comes
	/// from (iSource), and the row's edit stamp as text ("" for a type not yet stored).
	/// </summary>
	public class ItemType
	{
		private string mItemTypeCode;
		private string mItemTypeName;
		private bool mEnd;
		private short mSource;
		private string mStamp = "";

		public string ItemTypeCode { get { return mItemTypeCode; } set { mItemTypeCode = value; } }
		public string ItemTypeName { get { return mItemTypeName; } set { mItemTypeName = value; } }
		public bool End { get { return mEnd; } set { mEnd = value; } }
		public short Source { get { return mSource; } set { mSource = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
