using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A subject mapping (BG_SubjectContradistinguish_Master): in a control account, the accounting
	/// subject that a budget item and target group are checked against, with up to three caliber
	/// types and codes, the control direction and an explanation. Stamp is the row's timestamp as
	/// text, empty for a mapping not yet stored.
	/// </summary>
	public class SubjectContradistinguish_Master
	{
		private string mID;
		private string mAccountID;
		private string mItemCode;
		private string mTargetGroup;
		private string mSubjectCode;
		private string mCaliberType1;
		private string mCaliberCode1;
		private string mCaliberType2;
		private string mCaliberCode2;
		private string mCaliberType3;
		private string mCaliberCode3;
		private int mCtrlDirection;
		private string mExplain;
		private string mStamp = "";

		public string ID { get { return mID; } set { mID = value; } }
		public string AccountID { get { return mAccountID; } set { mAccountID = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetGroup { get { return mTargetGroup; } set { mTargetGroup = value; } }
		public string SubjectCode { get { return mSubjectCode; } set { mSubjectCode = value; } }
		public string CaliberType1 { get { return mCaliberType1; } set { mCaliberType1 = value; } }
		public string CaliberCode1 { get { return mCaliberCode1; } set { mCaliberCode1 = value; } }
		public string CaliberType2 { get { return mCaliberType2; } set { mCaliberType2 = value; } }
		public string CaliberCode2 { get { return mCaliberCode2; } set { mCaliberCode2 = value; } }
		public string CaliberType3 { get { return mCaliberType3; } set { mCaliberType3 = value; } }
		public string CaliberCode3 { get { return mCaliberCode3; } set { mCaliberCode3 = value; } }
		public int CtrlDirection { get { return mCtrlDirection; } set { mCtrlDirection = value; } }
		public string Explain { get { return mExplain; } set { mExplain = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
