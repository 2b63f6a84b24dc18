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

		/// <summary>
		/// The kind of a budget form (BG_Form.iFormType, smallint), kept as its stored number. The
		/// code shows 0 and 4 (cBudgetContent) among the numbers; the members are written with the
		/// callers that name them.
		/// </summary>
		public enum FormType
		{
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
	}
}
