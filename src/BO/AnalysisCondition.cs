using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The analysis condition of a budget form, as AnalysisConditionAccess takes and gives it: the version compared, the period type and the first and last period.</summary>
	public class AnalysisCondition
	{
		private string mVersionCode;
		private BGEnum.PeriodType mPeriodType;
		private int mStartMonth;
		private int mEndMonth;

		public string VersionCode { get { return mVersionCode; } set { mVersionCode = value; } }
		public BGEnum.PeriodType PeriodType { get { return mPeriodType; } set { mPeriodType = value; } }
		public int StartMonth { get { return mStartMonth; } set { mStartMonth = value; } }
		public int EndMonth { get { return mEndMonth; } set { mEndMonth = value; } }
	}
}
