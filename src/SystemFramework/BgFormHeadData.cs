using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// The heads of free budget forms (BG_Form) as a table, "BG_Form": code, name, genre, period,
	/// type, designer, auditor, unit, department flag, source, state (1 designed, 2 audited), the
	/// zipped style, consult year and build time. A style is stored zipped: its XML as UTF-8, GZip
	/// compressed, in Base64 text.
	/// </summary>
	public class BgFormHeadData : DataTable
	{
		public BgFormHeadData() : base("BG_Form")
		{
			Columns.Add("cFormCode", typeof(string));
			Columns.Add("cFormName", typeof(string));
			Columns.Add("cGenreCode", typeof(string));
			Columns.Add("cPeriod", typeof(string));
			Columns.Add("iFormType", typeof(short));
			Columns.Add("cDesign", typeof(string));
			Columns.Add("cAudit", typeof(string));
			Columns.Add("cUnit", typeof(string));
			Columns.Add("bDepartment", typeof(bool));
			Columns.Add("iSource", typeof(short));
			Columns.Add("iState", typeof(short));
			Columns.Add("cStyle", typeof(string));
			Columns.Add("iConsultYear", typeof(int));
			Columns.Add("tBuildTime", typeof(DateTime));
		}

		/// <summary>A stored (zipped) style as its XML; an empty style stays empty.</summary>
		public static string DoUnZip(string zipped)
		{
			if (zipped == null || zipped.Length == 0)
				return "";
			using (GZipStream zip = new GZipStream(new MemoryStream(Convert.FromBase64String(zipped)), CompressionMode.Decompress))
			using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
