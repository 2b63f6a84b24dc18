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
