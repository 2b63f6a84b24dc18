using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A budget item of a form as an organization makes it (BG_FormOrganItem): the row's key, form, organization, item, and whether the item is shown.</summary>
	public class FormOrganItem
	{
		private string mPKID;
		private string mFormCode;
		private string mOrganCode;
		private string mItemCode;
		private bool mBShow;

		public string PKID { get { return mPKID; } set { mPKID = value; } }
		public string FormCode { get { return mFormCode; } set { mFormCode = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public bool BShow { get { return mBShow; } set { mBShow = value; } }
	}
}
