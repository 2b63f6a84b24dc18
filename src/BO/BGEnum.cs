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

		/// <summary>The source an iSource value stores: 0 the group, any other value custom.</summary>
		public static SourceEnum ToSourceEnum(short iSource)
		{
			return iSource == 0 ? SourceEnum.集团 : SourceEnum.自定;
		}
	}
}
