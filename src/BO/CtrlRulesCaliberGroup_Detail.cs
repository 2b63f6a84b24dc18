using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One caliber combination of a control rule's caliber group (BG_CtrlRulesCaliberGroup_Detail):
	/// the group's code and up to three caliber codes. Stamp is the row's timestamp as text, empty
	/// for a row not yet stored.
	/// </summary>
	public class CtrlRulesCaliberGroup_Detail
	{
		private string mCode;
		private string mCaliberCode1;
		private string mCaliberCode2;
		private string mCaliberCode3;
		private string mStamp = "";

		public string Code { get { return mCode; } set { mCode = value; } }
		public string CaliberCode1 { get { return mCaliberCode1; } set { mCaliberCode1 = value; } }
		public string CaliberCode2 { get { return mCaliberCode2; } set { mCaliberCode2 = value; } }
		public string CaliberCode3 { get { return mCaliberCode3; } set { mCaliberCode3 = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
