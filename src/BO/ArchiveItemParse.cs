using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Reads the composite caliber codes of archives that have a sort archive: the sort code, the
	/// item's own code and the organization's code joined by apostrophes (sort'code'organ). A plain
	/// code has no apostrophe.
	/// </summary>
	public class ArchiveItemParse
	{
		private const char Separator = '\'';

		public static bool HasCodeSeparatorChar(string code)
		{
			return code.IndexOf(Separator) != -1;
		}

		/// <summary>The sort code: the part before the first apostrophe (the whole of a plain code).</summary>
		public static string GetSortCode(string code)
		{
			return code.Split(Separator)[0];
		}

		/// <summary>The item's own code: the part after the first apostrophe (the whole of a plain code).</summary>
		public static string GetCode(string code)
		{
			string[] parts = code.Split(Separator);
			return parts.Length > 1 ? parts[1] : code;
		}

		/// <summary>
		/// The code as it is stored and sent as a parameter: a doubled apostrophe (as a code written
		/// for SQL text carries it) made single again, as the rights save stores its codes.
		/// </summary>
		public static string GetParaName(string code)
		{
			return code.Replace("''", "'");
		}

		/// <summary>The organization's code: the part after the second apostrophe ("" when there is none).</summary>
		public static string GetOrganCode(string code)
		{
			string[] parts = code.Split(Separator);
			return parts.Length > 2 ? parts[2] : "";
		}
	}
}
