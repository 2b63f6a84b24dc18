using System;
using System.Collections;
using System.Text;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>Lists written as text for messages.</summary>
	public class SerializationFunction
	{
		/// <summary>The values joined by commas, e.g. "01,02"; "" for an empty list.</summary>
		public static string ArrayListToString(ArrayList values)
		{
			StringBuilder text = new StringBuilder();
			foreach (object value in values)
			{
				if (text.Length > 0)
					text.Append(",");
				text.Append(value);
			}
			return text.ToString();
		}
	}
}
