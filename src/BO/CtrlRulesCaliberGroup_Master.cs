using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A control rule's caliber group (BG_CtrlRulesCaliberGroup_Master): its code, name and the
	/// three caliber keys its details fill. Stamp is the row's timestamp as text, empty for a group
	/// not yet stored.
	/// </summary>
	public class CtrlRulesCaliberGroup_Master
	{
		private string mCode;
		private string mName;
		private string mCaliberKey1;
		private string mCaliberKey2;
		private string mCaliberKey3;
		private string mStamp = "";

		public string Code { get { return mCode; } set { mCode = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string CaliberKey1 { get { return mCaliberKey1; } set { mCaliberKey1 = value; } }
		public string CaliberKey2 { get { return mCaliberKey2; } set { mCaliberKey2 = value; } }
		public string CaliberKey3 { get { return mCaliberKey3; } set { mCaliberKey3 = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
