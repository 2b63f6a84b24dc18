/*
 * Holds one parsed part of a budget formula as plain get/set properties over private fields, with
 * no logic of its own; the stamp alone starts as "" rather than null, and the other text values
 * stay null until set.
 */
using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One parsed part of a budget formula (BG_BudgetFormulaParse): its index in the formula, its
	/// expression, and the version, item, target, period and calibers it reads.
	/// </summary>
	public class BudgetFormulaParse
	{
		private int mIndex;
		private string mExpr;
		private string mVersion;
		private string mItem;
		private string mTarget;
		/// <summary>
		/// Kept as text; BGEnum.ToPeriodType(string) reads it with short.Parse, so it must hold the
		/// period type's stored number, such as "1", or that conversion throws.
		/// </summary>
		private string mPeriodType;
		private string mPeriod;
		/// <summary>
		/// Each caliber key goes with the code of the same number, as in BudgetFormula and the
		/// budget rows' cCaliberKeyN and cCaliberCodeN columns.
		/// </summary>
		private string mCaliberKey1;
		private string mCaliberCode1;
		private string mCaliberKey2;
		private string mCaliberCode2;
		private string mCaliberKey3;
		private string mCaliberCode3;
		private string mAccount;
		private string mYear;
		private string mStamp = "";

		public int Index { get { return mIndex; } set { mIndex = value; } }
		public string Expr { get { return mExpr; } set { mExpr = value; } }
		public string Version { get { return mVersion; } set { mVersion = value; } }
		public string Item { get { return mItem; } set { mItem = value; } }
		public string Target { get { return mTarget; } set { mTarget = value; } }
		public string PeriodType { get { return mPeriodType; } set { mPeriodType = value; } }
		public string Period { get { return mPeriod; } set { mPeriod = value; } }
		public string CaliberKey1 { get { return mCaliberKey1; } set { mCaliberKey1 = value; } }
		public string CaliberCode1 { get { return mCaliberCode1; } set { mCaliberCode1 = value; } }
		public string CaliberKey2 { get { return mCaliberKey2; } set { mCaliberKey2 = value; } }
		public string CaliberCode2 { get { return mCaliberCode2; } set { mCaliberCode2 = value; } }
		public string CaliberKey3 { get { return mCaliberKey3; } set { mCaliberKey3 = value; } }
		public string CaliberCode3 { get { return mCaliberCode3; } set { mCaliberCode3 = value; } }
		public string Account { get { return mAccount; } set { mAccount = value; } }
		public string Year { get { return mYear; } set { mYear = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
