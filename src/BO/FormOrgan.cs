using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// That a budget form applies to an organization: the pair's key, the form's code and the organization's code.
	/// Stamp is the pair's stamp as text, "" for a pair never saved.
	/// </summary>
	public class FormOrgan
	{
		private string mPKID;
		private string mFormCode;
		private string mOrganCode;
		private string mStamp = "";

		public string PKID { get { return mPKID; } set { mPKID = value; } }
		public string FormCode { get { return mFormCode; } set { mFormCode = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
