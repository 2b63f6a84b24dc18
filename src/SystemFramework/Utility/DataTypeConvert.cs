using System;
using System.Data;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>
	/// Conversions of values read from the database (or held by business objects) that take NULL
	/// (DBNull or null) as the type's empty value: 0 for numbers, "" for text, false for flags.
	/// </summary>
	public class DataTypeConvert
	{
		private static bool IsNull(object value)
		{
			return value == null || value == DBNull.Value;
		}

		public static decimal ConvertToDecimal(object value)
		{
			return IsNull(value) ? 0m : Convert.ToDecimal(value);
		}

		public static string ConvertToString(object value)
		{
			return IsNull(value) ? "" : Convert.ToString(value);
		}

		public static short ConvertToInt16(object value)
		{
			return IsNull(value) ? (short)0 : Convert.ToInt16(value);
		}

		public static int ConvertToInt32(object value)
		{
			return IsNull(value) ? 0 : Convert.ToInt32(value);
		}

		public static bool ConvertToBoolean(object value)
		{
			return IsNull(value) ? false : Convert.ToBoolean(value);
		}

		/// <summary>
		/// The key of a budget figure's row: item, target, the three caliber keys and codes, then the
		/// version, each followed by an apostrophe ("I1'T1'K1'C1'K2'C2'K3'C3'V01'"), NULL as "".
		/// </summary>
		public static string GetBudgetDataKey(DataRow row)
		{
			string key = "";
			foreach (string column in new string[] { "cItemCode", "cTargetCode", "cCaliberKey1", "cCaliberCode1",
				"cCaliberKey2", "cCaliberCode2", "cCaliberKey3", "cCaliberCode3", "cVersionCode" })
			{
				key += ConvertToString(row[column]) + "'";
			}
			return key;
		}
	}
}
