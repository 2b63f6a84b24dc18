using System;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// Budget figures in text (BG_FormBGTextDatas): the same row shape as BudgetData, with text
	/// period values, in a table named BG_FormBGTextDatas that BG_FormBGDatas reaches.
	/// </summary>
	public class BudgetDataText : BudgetDataAntetype
	{
		public BudgetDataText() : base("BG_FormBGTextDatas", typeof(string))
		{
		}
	}
}
