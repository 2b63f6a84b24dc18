using System;
using System.Collections;
using System.Text;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>Helpers that write lists as text for messages.</summary>
	public class SerializationFunction
	{
		/// <summary>The values joined by commas, in order: ("01", "02") gives "01,02".</summary>
		public static string ArrayListToString(ArrayList values)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0)
					sb.Append(",");
				sb.Append(Convert.ToString(values[i]));
			}
			return sb.ToString();
		}
	}
}
