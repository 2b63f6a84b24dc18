using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The budget's enumerations, with the numbers the database stores for them.</summary>
	public class BGEnum
	{
		/// <summary>Where a budget object comes from (iSource): sent down from the group, or defined here.</summary>
		public enum SourceEnum
		{
			集团 = 0,
			自定 = 1
		}

		/// <summary>
		/// The type of a budget form (BG_Form.iFormType, BG_FormData.iFormType; the release
		/// procedures take it as @formType). Names that stand for the same kind of form share its
		/// number: 0 the input (basic budget) forms, 1 the input-change forms of the execution
		/// stage (BG_Form.iFormType = 1 in the execution uploads), 4 the goal forms (the group's
		/// functionType 4 reads iFormType 4; the forms with organs are iFormType 0 and 4), 5 the
		/// custom query styles (the form search leaves iFormType 5 out). All is -1 (every form).
		/// AntetypeFact and AntetypeOpposeMakingSche name parameter layouts of the data saves, not
		/// stored types.
		/// </summary>
		public enum FormType
		{
			All = -1,
			InputForm = 0,
			Normal = 0,
			Basic = 0,
			BG = 0,
			InputChg = 1,
			AnalysisForm = 2,
			AuditTable = 3,
			Aim = 4,
			cBudgetContent = 4,
			FormStyle = 5,
			CustomQuery = 5,
			FreeQuery = 5,
			SynStyle = 6,
			DynamicForm = 7,
			QJ = 8,
			Monthly = 10,
			Quarter = 11,
			Inner = 12,
			Output = 13,
			Special = 14,
			NormalFreeList = 15,
			SpecialFreeList = 16,
			AntetypeFact = 20,
			AntetypeOpposeMakingSche = 21
		}

		/// <summary>
		/// The kind of budget figures a query or save works on: Number (BG_FormBGDatas, decimal
		/// periods) or Text (BG_FormBGTextDatas, text periods, targets whose 4th character is 7).
		/// Outturn is the numeric kind under the name the saves and group queries use.
		/// </summary>
		public enum BudgetDataType
		{
			Number = 0,
			Outturn = 0,
			Text = 1
		}
	}
}
