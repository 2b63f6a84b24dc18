using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The content of an analysis form or audit table: a form's content with its target columns and analysis condition.</summary>
	public class AnalysisFormContent : FormContent
	{
		private TargetColumnCollection mTargetColumns;
		private AnalysisCondition mCondition;

		public TargetColumnCollection TargetColumns { get { return mTargetColumns; } set { mTargetColumns = value; } }
		public AnalysisCondition Condition { get { return mCondition; } set { mCondition = value; } }
	}
}
