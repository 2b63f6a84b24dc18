using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A formula of a budget form (BG_FormFormula): its id, the form's code, its type, the message shown when
	/// it fails, the formula's text, and the row's edit stamp as text ("" for a row not yet stored).
	/// </summary>
	public class Formformula
	{
		private string mID;
		private string mFormCode;
		private int mType;
		private string mErrInfo;
		private string mFormula;
		private string mStamp = "";

		public string ID { get { return mID; } set { mID = value; } }
		public string FormCode { get { return mFormCode; } set { mFormCode = value; } }
		public int Type { get { return mType; } set { mType = value; } }
		public string ErrInfo { get { return mErrInfo; } set { mErrInfo = value; } }
		public string Formula { get { return mFormula; } set { mFormula = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
