using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An archive of graded sorts (departments, customer classes, ...): a sort's code starts with
	/// the code of the sort above it. It knows the detail archive that it sorts (OrgedArchive).
	/// </summary>
	public class SortArchive : Archive
	{
		private NonSortArchive mOrgedArchive;

		/// <param name="isExtend">whether the archive is an extended one; the standard archives pass false</param>
		public SortArchive(string keyWord, string name, bool isExtend, bool isCaliber, string connectionString, SqlCommand cmd)
			: base(keyWord, name, isCaliber, connectionString, cmd)
		{
		}

		public override bool IsSort
		{
			get { return true; }
		}

		/// <summary>The detail archive whose rows these sorts sort, or null.</summary>
		public NonSortArchive OrgedArchive
		{
			get { return mOrgedArchive; }
			set { mOrgedArchive = value; }
		}

		protected override string SortCodeField
		{
			get { return CodeField; }
		}

		protected virtual string SortTable
		{
			get { return TableName; }
		}

		protected virtual string SortCode
		{
			get { return CodeField; }
		}

		protected virtual string SortName
		{
			get { return NameField; }
		}

		protected virtual string SortIsEnd
		{
			get { return Config.GetIsEndField(KeyWord); }
		}

		/// <summary>
		/// The sorts found for an input (code starting with it, or name holding it; all for "") as
		/// &lt;Root&gt; with &lt;Sort code name bEnd&gt; elements, each inside the listed sort whose code
		/// starts its own. authCodes (comma-separated, "" for all) keeps the sorts under the codes
		/// the user holds a right to; neededEndGradeCodes (comma-separated, "" for none) keeps only
		/// the end-grade sorts under those codes.
		/// </summary>
		public string GetSortsByXml(string input, string neededEndGradeCodes, string authCodes)
		{
			DataTable rows = Match("select " + SortCode + " as code, " + SortName + " as name, " + SortIsEnd + " as bEnd from " + SortTable,
				SortCode, SortName, input);
			string[] auth = Codes(authCodes);
			string[] needed = Codes(neededEndGradeCodes);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Root/>");
			Stack<XmlElement> parents = new Stack<XmlElement>();
			foreach (DataRow row in rows.Rows)
			{
				string code = Convert.ToString(row["code"]);
				bool end = Convert.ToBoolean(row["bEnd"]);
				if ((auth.Length > 0 && !Under(code, auth)) || (needed.Length > 0 && !(end && Under(code, needed))))
				{
					continue;
				}
				XmlElement node = doc.CreateElement("Sort");
				node.SetAttribute("code", code);
				node.SetAttribute("name", Convert.ToString(row["name"]));
				node.SetAttribute("bEnd", end ? "1" : "0");
				while (parents.Count > 0 && !code.StartsWith(parents.Peek().GetAttribute("code"), StringComparison.Ordinal))
				{
					parents.Pop();
				}
				(parents.Count > 0 ? parents.Peek() : doc.DocumentElement).AppendChild(node);
				parents.Push(node);
			}
			return doc.OuterXml;
		}

		private static string[] Codes(string list)
		{
			return (list ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private static bool Under(string code, string[] codes)
		{
			foreach (string c in codes)
			{
				if (code.StartsWith(c, StringComparison.Ordinal))
				{
					return true;
				}
			}
			return false;
		}
	}
}
