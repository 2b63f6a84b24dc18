using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A control object (BG_CtrlObject): a subsystem (SysId, two characters) whose business the budget
	/// controls, its style and name in the current language, whether it is started for the account it
	/// was read for (CtrlAccountId, "" when read without one), and the row's edit stamp as text ("" for
	/// an object not yet stored).
	/// </summary>
	public class CtrlObject
	{
		private string mSysId;
		private short mStyle;
		private bool mIsStart;
		private string mStamp = "";
		private string mName;
		private string mCtrlAccountId;

		public string SysId { get { return mSysId; } set { mSysId = value; } }
		public short Style { get { return mStyle; } set { mStyle = value; } }
		public bool IsStart { get { return mIsStart; } set { mIsStart = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string CtrlAccountId { get { return mCtrlAccountId; } set { mCtrlAccountId = value; } }
	}
}
