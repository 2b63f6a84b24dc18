using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An organization (unit) of the budget (a row of BG_Organ): its code and name, whether it is the
	/// account's own unit (Owner), the unit above it (Parent), a unit that reports upwards (UpOrgan)
	/// or one with the right to audit (AuditAuth), its class, contact and data source, and the row's
	/// stamp as text ("" for an organization not yet saved).
	/// </summary>
	public class Organ
	{
		private string mOrganCode;
		private string mOrganName;
		private string mEMail = "";
		private string mServer = "";
		private string mMark = "";
		private string mTel = "";
		private bool mOwner;
		private bool mParent;
		private bool mUpOrgan;
		private bool mAuditAuth;
		private string mYear = "";
		private short mSource = 1;
		private string mOrganClass = "";
		private string mDataSource = "";
		private string mStamp = "";

		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public string OrganName { get { return mOrganName; } set { mOrganName = value; } }
		public string EMail { get { return mEMail; } set { mEMail = value; } }
		public string Server { get { return mServer; } set { mServer = value; } }
		public string Mark { get { return mMark; } set { mMark = value; } }
		public string Tel { get { return mTel; } set { mTel = value; } }
		public bool Owner { get { return mOwner; } set { mOwner = value; } }
		public bool Parent { get { return mParent; } set { mParent = value; } }
		public bool UpOrgan { get { return mUpOrgan; } set { mUpOrgan = value; } }
		public bool AuditAuth { get { return mAuditAuth; } set { mAuditAuth = value; } }
		public string Year { get { return mYear; } set { mYear = value; } }
		/// <summary>Where the row comes from (iSource, smallint): 0 sent down from the group, 1 defined here.</summary>
		public short Source { get { return mSource; } set { mSource = value; } }
		public string OrganClass { get { return mOrganClass; } set { mOrganClass = value; } }
		public string DataSource { get { return mDataSource; } set { mDataSource = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
