using System;
using System.Text;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>Helpers on plain strings.</summary>
	public class StringFunction
	{
		/// <summary>
		/// Every occurrence of oldValue in source replaced by newValue, left to right; the case of
		/// letters counts only when matchCase is true. An empty oldValue leaves source as it is.
		/// </summary>
		public static string ReplaceA(string source, string oldValue, string newValue, bool matchCase)
		{
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(oldValue))
			{
				return source;
			}
			StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			StringBuilder result = new StringBuilder();
			int start = 0;
			int found;
			while ((found = source.IndexOf(oldValue, start, comparison)) >= 0)
			{
				result.Append(source, start, found - start).Append(newValue);
				start = found + oldValue.Length;
			}
			return result.Append(source, start, source.Length - start).ToString();
		}
	}
}
