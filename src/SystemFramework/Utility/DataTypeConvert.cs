using System;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>Reads database values (DBNull for NULL) as .NET values: NULL gives the type's empty value.</summary>
	public class DataTypeConvert
	{
		public static short ConvertToInt16(object value)
		{
			return value == null || value is DBNull ? (short)0 : Convert.ToInt16(value);
		}

		public static string ConvertToString(object value)
		{
			return value == null || value is DBNull ? "" : Convert.ToString(value);
		}
	}
}
