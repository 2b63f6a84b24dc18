using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An option of the budget system (BG_Information): its id, name, caption, type, value and
	/// default, whether it is shown and may be changed, and the row's edit stamp as text ("" for an
	/// option not yet stored).
	/// </summary>
	public class OptionData
	{
		private string mUID;
		private string mName;
		private string mCaption;
		private string mType;
		private string mValue;
		private string mDefault;
		private bool mVisible;
		private bool mEnable;
		private string mStamp = "";

		public string UID { get { return mUID; } set { mUID = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string Caption { get { return mCaption; } set { mCaption = value; } }
		public string Type { get { return mType; } set { mType = value; } }
		public string Value { get { return mValue; } set { mValue = value; } }
		public string Default { get { return mDefault; } set { mDefault = value; } }
		public bool Visible { get { return mVisible; } set { mVisible = value; } }
		public bool Enable { get { return mEnable; } set { mEnable = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
