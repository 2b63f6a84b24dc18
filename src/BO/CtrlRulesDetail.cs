using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One line of a control rule (BG_CtrlRulesDetail), keyed by the rule's ID and a sequence
	/// number: the period and target it controls, how (type, sign, point, mode) and the caliber
	/// group it applies to. CtrlCaliberGroupName is not stored; callers fill it from the group.
	/// Stamp is the row's timestamp as text, empty for a line not yet stored.
	/// </summary>
	public class CtrlRulesDetail
	{
		private string mID;
		private int mSequenceNum;
		private int mPeriod;
		private string mTargetCode;
		private int mCtrlType;
		private string mCtrlSign;
		private double mCtrlPoint;
		private int mCtrlMode;
		private string mCtrlCaliberGroupCode;
		private string mCtrlCaliberGroupName;
		private string mStamp = "";

		public string ID { get { return mID; } set { mID = value; } }
		public int SequenceNum { get { return mSequenceNum; } set { mSequenceNum = value; } }
		public int Period { get { return mPeriod; } set { mPeriod = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public int CtrlType { get { return mCtrlType; } set { mCtrlType = value; } }
		public string CtrlSign { get { return mCtrlSign; } set { mCtrlSign = value; } }
		public double CtrlPoint { get { return mCtrlPoint; } set { mCtrlPoint = value; } }
		public int CtrlMode { get { return mCtrlMode; } set { mCtrlMode = value; } }
		public string CtrlCaliberGroupCode { get { return mCtrlCaliberGroupCode; } set { mCtrlCaliberGroupCode = value; } }
		public string CtrlCaliberGroupName { get { return mCtrlCaliberGroupName; } set { mCtrlCaliberGroupName = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
