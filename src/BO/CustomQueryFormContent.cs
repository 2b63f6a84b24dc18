using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The content of a custom query form (iFormType 5), with its query condition
	/// (BG_QueryFormCondition): the version it reads, the period type, the first and last period,
	/// and the condition on the cells read, as the row filter that the query applies
	/// (ConditionExpressionSql, '' when there is none).
	/// </summary>
	public class CustomQueryFormContent : FormContent
	{
		private string mVersionCode;
		private BGEnum.PeriodType mPeriodType;
		private int mPeriodStart;
		private int mPeriodEnd;
		private string mConditionExpression;

		public string VersionCode { get { return mVersionCode; } set { mVersionCode = value; } }
		public BGEnum.PeriodType PeriodType { get { return mPeriodType; } set { mPeriodType = value; } }
		public int PeriodStart { get { return mPeriodStart; } set { mPeriodStart = value; } }
		public int PeriodEnd { get { return mPeriodEnd; } set { mPeriodEnd = value; } }
		public string ConditionExpression { get { return mConditionExpression; } set { mConditionExpression = value; } }

		public string ConditionExpressionSql
		{
			get { return mConditionExpression == null ? "" : mConditionExpression; }
		}
	}
}
