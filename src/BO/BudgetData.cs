using System;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>Budget figures in numbers (BG_FormBGDatas): the period values are decimals.</summary>
	public class BudgetData : BudgetDataAntetype
	{
		public BudgetData() : base("BG_FormBGDatas", typeof(decimal))
		{
		}
	}
}
