using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The analysis condition of a budget form, as AnalysisConditionAccess takes and gives it.</summary>
	public class AnalysisCondition
	{
	}
}
