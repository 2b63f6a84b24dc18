using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The budget version that control works on (BG_CtrlVersion), with the row's edit stamp as text ("" for a new row).</summary>
	public class CtrlVersion
	{
		private string mVersionCode;
		private string mStamp;

		public string VersionCode { get { return mVersionCode; } set { mVersionCode = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
