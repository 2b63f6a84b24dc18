using System;
using System.Collections;
using System.Text;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>Helpers that write pieces of SQL text.</summary>
	public class SqlFunction
	{
		/// <summary>
		/// An IN list of the values as Unicode string literals, quotes doubled: ("a", "b'c") gives
		/// "in (N'a',N'b''c')". The list must not be empty.
		/// </summary>
		public static string ToInStatement(ArrayList values)
		{
			StringBuilder sb = new StringBuilder("in (");
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0)
					sb.Append(",");
				sb.Append("N'").Append(Convert.ToString(values[i]).Replace("'", "''")).Append("'");
			}
			return sb.Append(")").ToString();
		}
	}
}
