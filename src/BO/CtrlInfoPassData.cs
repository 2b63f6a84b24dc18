using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Who reviews what a control rule holds back (BG_CtrlInfoPass): for one budget item and target, the
	/// organ and user, whether the user is a group, how the notice goes out (mail, note, portal), the
	/// waiting and done messages, and the assign mode.
	/// </summary>
	public class CtrlInfoPassData
	{
		private string mID;
		private string mItemCode;
		private string mTargetCode;
		private string mOrganCode;
		private string mUserID;
		private bool mGroup;
		private bool mEmail;
		private bool mNote;
		private bool mPortal;
		private string mWaitAuditInfo;
		private string mAuditInfo;
		private short mAssignMode;

		public string ID { get { return mID; } set { mID = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public string UserID { get { return mUserID; } set { mUserID = value; } }
		public bool Group { get { return mGroup; } set { mGroup = value; } }
		public bool Email { get { return mEmail; } set { mEmail = value; } }
		public bool Note { get { return mNote; } set { mNote = value; } }
		public bool Portal { get { return mPortal; } set { mPortal = value; } }
		public string WaitAuditInfo { get { return mWaitAuditInfo; } set { mWaitAuditInfo = value; } }
		public string AuditInfo { get { return mAuditInfo; } set { mAuditInfo = value; } }
		public short AssignMode { get { return mAssignMode; } set { mAssignMode = value; } }
	}
}
