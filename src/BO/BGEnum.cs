using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The budget's enumerations, with the numbers the database stores for them.</summary>
	public class BGEnum
	{
		/// <summary>Where a budget object comes from (iSource): sent down from the group, or defined here (自定, also named Self).</summary>
		public enum SourceEnum
		{
			集团 = 0,
			自定 = 1,
			Self = 1
		}

		/// <summary>
		/// Who has the final approval (option 01 of AccInformation, stored as its number). 部门审批,
		/// approval by the department, is what holds when the option is not configured.
		/// </summary>
		public enum AuditAuthEnum
		{
			部门审批 = 0
		}

		/// <summary>The source an iSource value stores: 0 the group, any other value custom.</summary>
		public static SourceEnum ToSourceEnum(short iSource)
		{
			return iSource == 0 ? SourceEnum.集团 : SourceEnum.自定;
		}

		/// <summary>The kind of budget body that draws up a budget: a unit, or a department.</summary>
		public enum DrawUpOrganizationEnum
		{
			ENTITYUNIT,
			DEPTUNIT
		}

		/// <summary>A form's money unit (BG_Form.iMoneyUnit, smallint), kept as its stored number.</summary>
		public enum MoneyUnitEnum
		{
		}

		/// <summary>
		/// The period type of a budget item's target group (iPeriodType, smallint), kept as its stored
		/// number: 0 gives 12 periods (months), 1 gives 4 (quarters), 2 and 3 one period.
		/// </summary>
		public enum PeriodType
		{
		}

		public static FormType ToFormType(short iFormType)
		{
			return (FormType)iFormType;
		}

		public static MoneyUnitEnum ToMoneyUnit(short iMoneyUnit)
		{
			return (MoneyUnitEnum)iMoneyUnit;
		}

		public static PeriodType ToPeriodType(short iPeriodType)
		{
			return (PeriodType)iPeriodType;
		}

		/// <summary>The period type stored as the text of its number.</summary>
		public static PeriodType ToPeriodType(string iPeriodType)
		{
			return (PeriodType)short.Parse(iPeriodType);
		}

		/// <summary>How often a fetch plan's job runs (BG_FetchJobs.iFrequency).</summary>
		public enum JobFrequencyEnum
		{
			Daily = 0,
			Weekly = 1,
			Monthly = 2,
			Yearly = 3
		}

		/// <summary>A stored iFrequency as the fetch plan's frequency.</summary>
		public static JobFrequencyEnum ToJobFrequency(short value)
		{
			return (JobFrequencyEnum)value;
		}

		/// <summary>
		/// The type of a budget form (BG_Form.iFormType, BG_FormData.iFormType; the release
		/// procedures take it as @formType). Names that stand for the same kind of form share its
		/// number: 0 the input (basic budget) forms, 1 the input-change forms of the execution
		/// stage (BG_Form.iFormType = 1 in the execution uploads), 4 the goal forms (the group's
		/// functionType 4 reads iFormType 4; the forms with organs are iFormType 0 and 4), 5 the
		/// custom query styles (the form search leaves iFormType 5 out). All is -1 (every form).
		/// AntetypeFact names the parameter layout of the actual-data saves, not a stored type;
		/// AntetypeOpposeMakingSche is the goal forms' number, which takes the basic forms' layout
		/// of the data saves (the group goal import's rows carry version, form and row).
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
			AntetypeOpposeMakingSche = 4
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

		/// <summary>How a hypothesis placed on a form applies (BG_FormHypothesis.iDirection, stored as its number): to its row, to its column, or to the cell where both meet.</summary>
		public enum HypothesisDimension
		{
			ByRow = 0,
			ByColumn = 1,
			ByRowAndColumn = 2
		}

		/// <summary>
		/// The state of a list form's row in a period (BG_FormListBGDatas.iState, smallint): 0 being
		/// made, then 1 submitted and 2 audited.
		/// </summary>
		public enum BudgetDataState
		{
			编制中 = 0
		}

		/// <summary>
		/// What an archive column holds (BG_ArchiveColumn.cColumnType, stored by name): the code, the
		/// name, the sort's code and name, the organization's code and name, or a value of its own
		/// (General, kept in BG_ArchiveColumnData). 编码, 名字 and 分类 are the code, name and sort
		/// columns under the names the organization archive gives them.
		/// </summary>
		public enum ColumnType
		{
			Code = 0,
			Name = 1,
			SortCode = 2,
			SortName = 3,
			OrganCode = 4,
			OrganName = 5,
			General = 6,
			编码 = Code,
			名字 = Name,
			分类 = SortCode
		}

		/// <summary>The column type stored under the name (either name of an aliased one); General for an empty or unknown name.</summary>
		public static ColumnType ToColumnType(string cColumnType)
		{
			foreach (string name in Enum.GetNames(typeof(ColumnType)))
			{
				if (string.Equals(name, cColumnType, StringComparison.OrdinalIgnoreCase))
				{
					return (ColumnType)Enum.Parse(typeof(ColumnType), name);
				}
			}
			return ColumnType.General;
		}

		/// <summary>The type of an archive column's values (BG_ArchiveColumn.iDataType, smallint). 字符 is Str under the organization archive's name.</summary>
		public enum ColumnDataType
		{
			Str = 0,
			Int = 1,
			Mon = 2,
			Qty = 3,
			Date = 4,
			Bool = 5,
			字符 = Str
		}

		public static ColumnDataType ToColumnDataType(int iDataType)
		{
			return (ColumnDataType)iDataType;
		}

		/// <summary>
		/// Where a code change (an archive, item or hypothesis code renamed) is carried: into the stored
		/// data (Data), the forms' cells (Cel) or the formulas (Expression). UpdateCodeFactory hands out
		/// the class for each.
		/// </summary>
		public enum UpdateCodeEnum
		{
			Data,
			Cel,
			Expression
		}

		/// <summary>How a user's authorizations are ordered: by form then organization (Form), or by organization then form.</summary>
		public enum AuthOrder
		{
			Form,
			Dept
		}
	}
}
