using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One line of a subject mapping as a control rule's save takes it: its line number (ID), the
	/// control account and budget item, the accounting subject, up to three caliber types with their
	/// codes (a type without a code means "by the subject's own auxiliary item"), the control
	/// direction as text and an explanation.
	/// </summary>
	public class SubjectContradistinguish
	{
		private string mID = "";
		private string mAccountID = "";
		private string mItemCode = "";
		private string mSubjectCode = "";
		private string mCaliberType1 = "";
		private string mCaliberCode1 = "";
		private string mCaliberType2 = "";
		private string mCaliberCode2 = "";
		private string mCaliberType3 = "";
		private string mCaliberCode3 = "";
		private string mCtrlDirection = "";
		private string mExplain = "";

		public string ID { get { return mID; } set { mID = value; } }
		public string AccountID { get { return mAccountID; } set { mAccountID = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string SubjectCode { get { return mSubjectCode; } set { mSubjectCode = value; } }
		public string CaliberType1 { get { return mCaliberType1; } set { mCaliberType1 = value; } }
		public string CaliberCode1 { get { return mCaliberCode1; } set { mCaliberCode1 = value; } }
		public string CaliberType2 { get { return mCaliberType2; } set { mCaliberType2 = value; } }
		public string CaliberCode2 { get { return mCaliberCode2; } set { mCaliberCode2 = value; } }
		public string CaliberType3 { get { return mCaliberType3; } set { mCaliberType3 = value; } }
		public string CaliberCode3 { get { return mCaliberCode3; } set { mCaliberCode3 = value; } }
		public string CtrlDirection { get { return mCtrlDirection; } set { mCtrlDirection = value; } }
		public string Explain { get { return mExplain; } set { mExplain = value; } }
	}
}
