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

		/// <summary>The kind of budget body that draws up a budget: a unit, or a department.</summary>
		public enum DrawUpOrganizationEnum
		{
			ENTITYUNIT,
			DEPTUNIT
		}
	}
}
