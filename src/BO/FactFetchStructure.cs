using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One point whose actual figure is fetched (BG_GetFactFetchStructure): a budget item and target
	/// with three caliber keys and codes, the period type it is drawn up in, and the expression that
	/// gives its figure. PKID names the point by all of these but the expression.
	/// </summary>
	public class FactFetchStructure
	{
		private string mItemCode;
		private string mTargetCode;
		private string mCaliberKey1;
		private string mCaliberCode1;
		private string mCaliberKey2;
		private string mCaliberCode2;
		private string mCaliberKey3;
		private string mCaliberCode3;
		private BGEnum.PeriodType mPeriodType;
		private string mExpr;

		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public string CaliberKey1 { get { return mCaliberKey1; } set { mCaliberKey1 = value; } }
		public string CaliberCode1 { get { return mCaliberCode1; } set { mCaliberCode1 = value; } }
		public string CaliberKey2 { get { return mCaliberKey2; } set { mCaliberKey2 = value; } }
		public string CaliberCode2 { get { return mCaliberCode2; } set { mCaliberCode2 = value; } }
		public string CaliberKey3 { get { return mCaliberKey3; } set { mCaliberKey3 = value; } }
		public string CaliberCode3 { get { return mCaliberCode3; } set { mCaliberCode3 = value; } }
		public BGEnum.PeriodType PeriodType { get { return mPeriodType; } set { mPeriodType = value; } }
		public string Expr { get { return mExpr; } set { mExpr = value; } }

		/// <summary>The item, target, caliber keys and codes and period type, joined by '#'.</summary>
		public string PKID
		{
			get
			{
				return mItemCode + "#" + mTargetCode + "#" + mCaliberKey1 + "#" + mCaliberCode1 + "#" + mCaliberKey2 + "#"
					+ mCaliberCode2 + "#" + mCaliberKey3 + "#" + mCaliberCode3 + "#" + (short)mPeriodType;
			}
		}
	}
}
