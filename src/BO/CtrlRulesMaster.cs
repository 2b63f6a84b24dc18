using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A control rule (BG_CtrlRulesMaster): the budget item and target group it controls, how a
	/// period's budget is spread (AverageFunction, 1 an even split), up to three caliber keys it
	/// controls by, and whether control is started. Stamp is the row's timestamp as text, empty for
	/// a rule not yet stored.
	/// </summary>
	public class CtrlRulesMaster
	{
		private string mID = "";
		private string mItemCode = "";
		private string mTargetGroup = "";
		private int mAverageFunction;
		private string mCaliberKey1 = "";
		private string mCaliberKey2 = "";
		private string mCaliberKey3 = "";
		private bool mStartCtrl;
		private string mStamp = "";

		public string ID { get { return mID; } set { mID = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetGroup { get { return mTargetGroup; } set { mTargetGroup = value; } }
		public int AverageFunction { get { return mAverageFunction; } set { mAverageFunction = value; } }
		public string CaliberKey1 { get { return mCaliberKey1; } set { mCaliberKey1 = value; } }
		public string CaliberKey2 { get { return mCaliberKey2; } set { mCaliberKey2 = value; } }
		public string CaliberKey3 { get { return mCaliberKey3; } set { mCaliberKey3 = value; } }
		public bool StartCtrl { get { return mStartCtrl; } set { mStartCtrl = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
