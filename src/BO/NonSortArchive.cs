using System;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// An archive of detail rows (persons, customers, ...). When it is sorted, OrgingArchive is the
	/// sort archive, and a sort code restricts its rows by their sort field.
	/// </summary>
	public class NonSortArchive : Archive
	{
		private SortArchive mOrgingArchive;

		/// <param name="isExtend">whether the archive is an extended one; the standard archives pass false</param>
		public NonSortArchive(string keyWord, string name, bool isExtend, bool isCaliber, string connectionString, SqlCommand cmd)
			: base(keyWord, name, isCaliber, connectionString, cmd)
		{
		}

		/// <summary>The sort archive that sorts these rows, or null when they are not sorted.</summary>
		public SortArchive OrgingArchive
		{
			get { return mOrgingArchive; }
			set { mOrgingArchive = value; }
		}

		protected override string SortCodeField
		{
			get { return mOrgingArchive == null ? null : Config.GetSortField(KeyWord); }
		}

		/// <summary>The rows found for an input (code starting with it, or name holding it; all for "") as &lt;Root&gt; with &lt;NoSort code name&gt; elements.</summary>
		public string GetIndividualsByXml(string input)
		{
			return ToXml(Match("select " + CodeField + " as code, " + NameField + " as name from " + TableName, CodeField, NameField, input), "NoSort");
		}
	}
}
