using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Whether the figures of a unit in a version have been calculated (bg_calcflag).</summary>
	public class CalcFlag
	{
		private string mVersionCode;
		private string mOrganCode;
		private string mOrganName;
		private bool mBeCalced;

		public string VersionCode { get { return mVersionCode; } set { mVersionCode = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public string OrganName { get { return mOrganName; } set { mOrganName = value; } }
		public bool BeCalced { get { return mBeCalced; } set { mBeCalced = value; } }
	}
}
