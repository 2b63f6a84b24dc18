using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A row of control facts (BG_CtrlFactDatas): the actual figures of a budget item and target
	/// (cTargetCode, whose third character is the target's kind and last three the target group) for
	/// up to three caliber keys and codes, the period type they are kept in (Period: "0" months, "1"
	/// quarters, "2"/"3" one amount) and one amount per month. Stamp is the row's timestamp as text,
	/// empty for a row not yet stored.
	/// </summary>
	public class CtrlFactDatas
	{
		private string mRowID = "";
		private string mItemCode = "";
		private string mTargetCode = "";
		private string mCaliberKey1 = "";
		private string mCaliberCode1 = "";
		private string mCaliberKey2 = "";
		private string mCaliberCode2 = "";
		private string mCaliberKey3 = "";
		private string mCaliberCode3 = "";
		private string mPeriod = "";
		private decimal mPeriod1;
		private decimal mPeriod2;
		private decimal mPeriod3;
		private decimal mPeriod4;
		private decimal mPeriod5;
		private decimal mPeriod6;
		private decimal mPeriod7;
		private decimal mPeriod8;
		private decimal mPeriod9;
		private decimal mPeriod10;
		private decimal mPeriod11;
		private decimal mPeriod12;
		private string mStamp = "";

		public string RowID { get { return mRowID; } set { mRowID = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public string CaliberKey1 { get { return mCaliberKey1; } set { mCaliberKey1 = value; } }
		public string CaliberCode1 { get { return mCaliberCode1; } set { mCaliberCode1 = value; } }
		public string CaliberKey2 { get { return mCaliberKey2; } set { mCaliberKey2 = value; } }
		public string CaliberCode2 { get { return mCaliberCode2; } set { mCaliberCode2 = value; } }
		public string CaliberKey3 { get { return mCaliberKey3; } set { mCaliberKey3 = value; } }
		public string CaliberCode3 { get { return mCaliberCode3; } set { mCaliberCode3 = value; } }
		public string Period { get { return mPeriod; } set { mPeriod = value; } }
		public decimal Period1 { get { return mPeriod1; } set { mPeriod1 = value; } }
		public decimal Period2 { get { return mPeriod2; } set { mPeriod2 = value; } }
		public decimal Period3 { get { return mPeriod3; } set { mPeriod3 = value; } }
		public decimal Period4 { get { return mPeriod4; } set { mPeriod4 = value; } }
		public decimal Period5 { get { return mPeriod5; } set { mPeriod5 = value; } }
		public decimal Period6 { get { return mPeriod6; } set { mPeriod6 = value; } }
		public decimal Period7 { get { return mPeriod7; } set { mPeriod7 = value; } }
		public decimal Period8 { get { return mPeriod8; } set { mPeriod8 = value; } }
		public decimal Period9 { get { return mPeriod9; } set { mPeriod9 = value; } }
		public decimal Period10 { get { return mPeriod10; } set { mPeriod10 = value; } }
		public decimal Period11 { get { return mPeriod11; } set { mPeriod11 = value; } }
		public decimal Period12 { get { return mPeriod12; } set { mPeriod12 = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
