using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An item formula, an inter-table audit formula (BG_ItemFormula): its id (Code), name, type,
	/// error text and formula, the row's edit stamp as text (Stampe, "" for a formula not yet
	/// stored), and the items and targets it checks.
	/// </summary>
	public class Itemformula
	{
		private string mCode;
		private string mName;
		private int mType;
		private string mErrInfo;
		private string mFormula;
		private string mStampe;
		private ItemformulatargetCollection mTargetAndItem = new ItemformulatargetCollection();

		public string Code { get { return mCode; } set { mCode = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public int Type { get { return mType; } set { mType = value; } }
		public string ErrInfo { get { return mErrInfo; } set { mErrInfo = value; } }
		public string Formula { get { return mFormula; } set { mFormula = value; } }
		public string Stampe { get { return mStampe; } set { mStampe = value; } }
		public ItemformulatargetCollection TargetAndItem { get { return mTargetAndItem; } set { mTargetAndItem = value; } }
	}
}
