using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The formula of an item's actual figure (BG_FactFormula): its key (cPKID), the item and
	/// target it gives, the three caliber keys and codes it is set for, its expression, and the
	/// row's edit stamp as text.
	/// </summary>
	public class FactFormula
	{
		private string mPKID;
		private string mItemCode;
		private string mTargetCode;
		private string mCaliberKey1;
		private string mCaliberCode1;
		private string mCaliberKey2;
		private string mCaliberCode2;
		private string mCaliberKey3;
		private string mCaliberCode3;
		private string mExpr;
		private string mStamp = "";

		public string PKID { get { return mPKID; } set { mPKID = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public string CaliberKey1 { get { return mCaliberKey1; } set { mCaliberKey1 = value; } }
		public string CaliberCode1 { get { return mCaliberCode1; } set { mCaliberCode1 = value; } }
		public string CaliberKey2 { get { return mCaliberKey2; } set { mCaliberKey2 = value; } }
		public string CaliberCode2 { get { return mCaliberCode2; } set { mCaliberCode2 = value; } }
		public string CaliberKey3 { get { return mCaliberKey3; } set { mCaliberKey3 = value; } }
		public string CaliberCode3 { get { return mCaliberCode3; } set { mCaliberCode3 = value; } }
		public string Expr { get { return mExpr; } set { mExpr = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
