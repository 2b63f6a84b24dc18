using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>An organization (unit) of the budget: its code and name.</summary>
	public class Organ
	{
		private string mOrganCode;
		private string mOrganName;

		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public string OrganName { get { return mOrganName; } set { mOrganName = value; } }
	}
}
