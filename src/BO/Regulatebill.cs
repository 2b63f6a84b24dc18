using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An adjustment bill (BG_RegulateBill) with its lines. Type 1 is an organisation's own bill, 2 a
	/// group bill that merges bills of type 1 (GroupBillCode is the group bill's code on them). Stamp is
	/// the row's timestamp as text. FormName, VersionName and MoneyUnit come from the form and version.
	/// </summary>
	public class Regulatebill
	{
		private string mBillCode = "";
		private DateTime mRegulateDate;
		private string mFormCode = "";
		private string mFormName = "";
		private string mVersionCode = "";
		private string mVersionName = "";
		private int mMoneyUnit;
		private string mOrganCode = "";
		private string mOrganizer = "";
		private string mSubmit = "";
		private string mAuditor = "";
		private string mAuditOpinion = "";
		private int mType;
		private int mState;
		private string mGroupBillCode = "";
		private string mUpOrganCode = "";
		private string mStamp = "";
		private RegulatebillsCollection mBills = new RegulatebillsCollection();

		public string BillCode { get { return mBillCode; } set { mBillCode = value; } }
		public DateTime RegulateDate { get { return mRegulateDate; } set { mRegulateDate = value; } }
		public string FormCode { get { return mFormCode; } set { mFormCode = value; } }
		public string FormName { get { return mFormName; } set { mFormName = value; } }
		public string VersionCode { get { return mVersionCode; } set { mVersionCode = value; } }
		public string VersionName { get { return mVersionName; } set { mVersionName = value; } }
		public int MoneyUnit { get { return mMoneyUnit; } set { mMoneyUnit = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public string Organizer { get { return mOrganizer; } set { mOrganizer = value; } }
		public string Submit { get { return mSubmit; } set { mSubmit = value; } }
		public string Auditor { get { return mAuditor; } set { mAuditor = value; } }
		public string AuditOpinion { get { return mAuditOpinion; } set { mAuditOpinion = value; } }
		public int Type { get { return mType; } set { mType = value; } }
		public int State { get { return mState; } set { mState = value; } }
		public string GroupBillCode { get { return mGroupBillCode; } set { mGroupBillCode = value; } }
		public string UpOrganCode { get { return mUpOrganCode; } set { mUpOrganCode = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public RegulatebillsCollection Bills { get { return mBills; } set { mBills = value; } }
	}
}
