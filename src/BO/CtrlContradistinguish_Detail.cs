using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One pair of a control/budget archive mapping (BG_CtrlContradistinguish_Detail): the mapping's id, the
	/// control archive code, the budget archive code, and the row's edit stamp as text ("" for a new row).
	/// </summary>
	public class CtrlContradistinguish_Detail
	{
		private string mID;
		private string mCtrlArchiveCode;
		private string mBudgetArchiveCode;
		private string mStamp;

		public string ID { get { return mID; } set { mID = value; } }
		public string CtrlArchiveCode { get { return mCtrlArchiveCode; } set { mCtrlArchiveCode = value; } }
		public string BudgetArchiveCode { get { return mBudgetArchiveCode; } set { mBudgetArchiveCode = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
