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
	}
}
