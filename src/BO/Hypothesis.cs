using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget hypothesis, an assumed value (BG_Hypothesis): its code, name, value, type and remark,
	/// whether it is of the last grade, where it comes from (iSource), and the row's edit stamp as
	/// text ("" for a hypothesis not yet stored).
	/// </summary>
	public class Hypothesis
	{
		private string mHypCode;
		private string mHypName;
		private bool mEnd;
		private double mHypValue;
		private short mSource;
		private short mHypType;
		private string mHypRemark;
		private string mStamp = "";

		public string HypCode { get { return mHypCode; } set { mHypCode = value; } }
		public string HypName { get { return mHypName; } set { mHypName = value; } }
		public bool End { get { return mEnd; } set { mEnd = value; } }
		public double HypValue { get { return mHypValue; } set { mHypValue = value; } }
		public short Source { get { return mSource; } set { mSource = value; } }
		public short HypType { get { return mHypType; } set { mHypType = value; } }
		public string HypRemark { get { return mHypRemark; } set { mHypRemark = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
