using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>That a budget form applies to an organization: the pair's key, the form's code and the organization's code.</summary>
	public class FormOrgan
	{
		private string mPKID;
		private string mFormCode;
		private string mOrganCode;

		public string PKID { get { return mPKID; } set { mPKID = value; } }
		public string FormCode { get { return mFormCode; } set { mFormCode = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
	}
}
