using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An item and target that an inter-table audit formula checks (BG_ItemFormulaTarget): the row's
	/// id, the formula's id (held in Name), the item and target codes, the row's edit stamp as text
	/// ("" for a row not yet stored), and what is shown for them: the input form as "(code)name", the
	/// item as "(code)name" and the target's name.
	/// </summary>
	public class Itemformulatarget
	{
		private string mUID;
		private string mName;
		private string mItemCode;
		private string mTargetCode;
		private string mStamp = "";
		private string mFormName;
		private string mItemShow;
		private string mTargetShow;

		public string UID { get { return mUID; } set { mUID = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public string FormName { get { return mFormName; } set { mFormName = value; } }
		public string ItemShow { get { return mItemShow; } set { mItemShow = value; } }
		public string TargetShow { get { return mTargetShow; } set { mTargetShow = value; } }
	}
}
