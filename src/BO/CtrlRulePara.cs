using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A control rule as it is edited and saved: the master's fields (item, target group, average
	/// function, caliber keys, started, stamp), its lines (CtrlRulesDetail) and the caliber keys that
	/// the item's input forms share, with their names.
	/// </summary>
	public class CtrlRulePara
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
		private CtrlRulesDetailCollection mCtrlRulesDetail = new CtrlRulesDetailCollection();

		public string ID { get { return mID; } set { mID = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetGroup { get { return mTargetGroup; } set { mTargetGroup = value; } }
		public int AverageFunction { get { return mAverageFunction; } set { mAverageFunction = value; } }
		public string CaliberKey1 { get { return mCaliberKey1; } set { mCaliberKey1 = value; } }
		public string CaliberKey2 { get { return mCaliberKey2; } set { mCaliberKey2 = value; } }
		public string CaliberKey3 { get { return mCaliberKey3; } set { mCaliberKey3 = value; } }
		public bool StartCtrl { get { return mStartCtrl; } set { mStartCtrl = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public CtrlRulesDetailCollection CtrlRulesDetail { get { return mCtrlRulesDetail; } set { mCtrlRulesDetail = value; } }
		public string DesignCaliberKey1 { get; set; }
		public string DesignCaliberKey2 { get; set; }
		public string DesignCaliberKey3 { get; set; }
		public string DesignCaliberKey1Name { get; set; }
		public string DesignCaliberKey2Name { get; set; }
		public string DesignCaliberKey3Name { get; set; }
	}
}
