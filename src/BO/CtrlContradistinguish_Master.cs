using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An archive mapping (BG_CtrlContradistinguish_Master): in a control account, the budget archive
	/// (BudgetArchiveKey) that a control archive (CtrlArchiveKey) stands for. Stamp is the row's
	/// timestamp as text, empty for a mapping not yet stored.
	/// </summary>
	public class CtrlContradistinguish_Master
	{
		private string mID = "";
		private string mAccountID = "";
		private string mCtrlArchiveKey = "";
		private string mBudgetArchiveKey = "";
		private string mStamp = "";

		public string ID { get { return mID; } set { mID = value; } }
		public string AccountID { get { return mAccountID; } set { mAccountID = value; } }
		public string CtrlArchiveKey { get { return mCtrlArchiveKey; } set { mCtrlArchiveKey = value; } }
		public string BudgetArchiveKey { get { return mBudgetArchiveKey; } set { mBudgetArchiveKey = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
