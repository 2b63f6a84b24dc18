using System;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The value a hypothesis (HypCode) had when a form (FormCode) of an organ (OrganCode) was
	/// submitted in a version (VersionCode), as BG_FormHypothesisValue keeps it. Two values are
	/// equal when they are of the same hypothesis on the same version, form and organ.
	/// </summary>
	public class FormHypothesisValue
	{
		private string mVersionCode;
		private string mFormCode;
		private string mOrganCode;
		private string mHypCode;
		private double mHypValue;

		public string VersionCode { get { return mVersionCode; } set { mVersionCode = value; } }
		public string FormCode { get { return mFormCode; } set { mFormCode = value; } }
		public string OrganCode { get { return mOrganCode; } set { mOrganCode = value; } }
		public string HypCode { get { return mHypCode; } set { mHypCode = value; } }
		public double HypValue { get { return mHypValue; } set { mHypValue = value; } }

		public override bool Equals(object obj)
		{
			FormHypothesisValue other = obj as FormHypothesisValue;
			return other != null && other.mVersionCode == mVersionCode && other.mFormCode == mFormCode
				&& other.mOrganCode == mOrganCode && other.mHypCode == mHypCode;
		}

		public override int GetHashCode()
		{
			return (mVersionCode + "'" + mFormCode + "'" + mOrganCode + "'" + mHypCode).GetHashCode();
		}
	}
}
