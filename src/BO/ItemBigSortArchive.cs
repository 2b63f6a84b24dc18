using System;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A project class of the account (a row of fitem, its key the class code): its projects are in
	/// fitemss&lt;key&gt; (citemcode, citemname, and citemccode, the code of the project's sort) and its
	/// graded sorts in fitemss&lt;key&gt;class (citemccode, citemcname, bitemcend). A code "sort@item"
	/// names a project, a code without '@' a sort.
	/// </summary>
	public class ItemBigSortArchive : SortArchive
	{
		public ItemBigSortArchive(string keyWord, string name, string connectionString, SqlCommand cmd)
			: base(keyWord, name, false, true, connectionString, cmd)
		{
		}

		protected override string TableName
		{
			get { return "fitemss" + KeyWord; }
		}

		protected override string CodeField
		{
			get { return "citemcode"; }
		}

		protected override string NameField
		{
			get { return "citemname"; }
		}

		protected override string SortCodeField
		{
			get { return "citemccode"; }
		}

		protected override string SortTable
		{
			get { return "fitemss" + KeyWord + "class"; }
		}

		protected override string SortCode
		{
			get { return "citemccode"; }
		}

		protected override string SortName
		{
			get { return "citemcname"; }
		}

		protected override string SortIsEnd
		{
			get { return "bitemcend"; }
		}

		public string GetItemDataTable()
		{
			return TableName;
		}

		public string GetItemCodeField()
		{
			return CodeField;
		}

		public string GetItemNameField()
		{
			return NameField;
		}

		public string GetSortDataTable()
		{
			return SortTable;
		}

		public string GetSortCodeField()
		{
			return SortCode;
		}

		public string GetSortNameField()
		{
			return SortName;
		}

		public string GetSortIsEndField()
		{
			return SortIsEnd;
		}

		/// <summary>A project by the part after '@', a sort otherwise.</summary>
		protected override string FindName(string code)
		{
			int pos = (code ?? "").IndexOf('@');
			return pos == -1 ? FindName(SortTable, SortCode, SortName, code) : FindName(TableName, CodeField, NameField, code.Substring(pos + 1));
		}

		/// <summary>The projects found for an input (code starting with it, or name holding it; all for "") as &lt;Root&gt; with &lt;Item code="sort@item" name&gt; elements.</summary>
		public string GetItemsByXml(string input)
		{
			return ToXml(Match("select (citemccode+'@'+citemcode) as code, citemname as name from " + TableName, CodeField, NameField, input), "Item");
		}
	}
}
