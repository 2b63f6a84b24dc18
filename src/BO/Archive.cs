using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One of the account's archives that budgets may take their calibers from (a row of
	/// BG_CaliberType, or a project class of fitem): its key and name, and the reads of its data
	/// from the account database's own tables, on the command it was given or, without one, on a
	/// connection of its own. A sort code restricts the data to the sort (and, when asked, its
	/// sub-sorts) for the archives that are sorted. An archive the budget keeps itself (a row of
	/// BG_Archive, its codes in BG_ArchiveData) carries its coding rule, sort archive, source and stamp.
	/// </summary>
	public class Archive
	{
		/// <summary>The tables and fields of the standard archives.</summary>
		protected static readonly ArchiveConfig Config = new ArchiveConfig();

		private string mKeyWord;
		private string mName;
		private readonly bool mIsCaliber;
		private readonly string mConnectionString;
		private readonly SqlCommand mCommand;
		private ArchiveColumnCollection mColumns = new ArchiveColumnCollection();
		private string mCodingRule = "";
		private string mSortKey = "";
		private BGEnum.SourceEnum mSource = BGEnum.SourceEnum.自定;
		private string mTimeStamp = "";

		/// <summary>An archive as the forms and calibers hold it: its key and columns set by the caller.</summary>
		public Archive()
		{
		}

		protected Archive(string keyWord, string name, bool isCaliber, string connectionString, SqlCommand cmd)
		{
			mKeyWord = keyWord;
			mName = name;
			mIsCaliber = isCaliber;
			mConnectionString = connectionString;
			mCommand = cmd;
		}

		public string KeyWord
		{
			get { return mKeyWord; }
		}

		/// <summary>The archive's key: the same as KeyWord, under the name the forms and calibers use.</summary>
		public string Key
		{
			get { return mKeyWord; }
			set { mKeyWord = value; }
		}

		public ArchiveColumnCollection Columns
		{
			get { return mColumns; }
			set { mColumns = value; }
		}

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		/// <summary>
		/// True for the archives whose codes are graded sorts: of the archives the budget keeps
		/// itself, the ones with a coding rule and no sort archive of their own.
		/// </summary>
		public virtual bool IsSort
		{
			get { return !HasSortArchive && !string.IsNullOrEmpty(mCodingRule); }
		}

		/// <summary>The coding rule of the archive's codes (BG_CodeRule.cRule), "" when it has none.</summary>
		public string CodingRule
		{
			get { return mCodingRule; }
			set { mCodingRule = value; }
		}

		/// <summary>The key of the archive that sorts this one's codes, "" when there is none.</summary>
		public string SortKey
		{
			get { return mSortKey; }
			set { mSortKey = value; }
		}

		/// <summary>True when another archive sorts this one's codes (SortKey is set).</summary>
		public bool HasSortArchive
		{
			get { return !string.IsNullOrEmpty(mSortKey); }
		}

		public BGEnum.SourceEnum Source
		{
			get { return mSource; }
			set { mSource = value; }
		}

		/// <summary>The stored row's stamp as text, "" for an archive not yet saved.</summary>
		public string TimeStamp
		{
			get { return mTimeStamp; }
			set { mTimeStamp = value; }
		}

		/// <summary>True when budgets may use the archive as a caliber.</summary>
		public bool IsCaliber
		{
			get { return mIsCaliber; }
		}

		protected virtual string TableName
		{
			get { return Config.GetDataTable(mKeyWord); }
		}

		protected virtual string CodeField
		{
			get { return Config.GetCodeField(mKeyWord); }
		}

		protected virtual string NameField
		{
			get { return Config.GetNameField(mKeyWord); }
		}

		/// <summary>The field of TableName that sort codes restrict, or null when the archive is not sorted.</summary>
		protected virtual string SortCodeField
		{
			get { return null; }
		}

		/// <summary>Code and name of every row (of the given sorts), by code.</summary>
		public DataSet GetBasicData(string[] sortCodes, bool withSubSorts)
		{
			List<SqlParameter> parameters = new List<SqlParameter>();
			string sql = "select " + CodeField + " as code, " + NameField + " as name from " + TableName
				+ SortFilter(sortCodes, withSubSorts, parameters) + " order by " + CodeField;
			return Fill(sql, parameters);
		}

		/// <summary>The named columns of every row (of the given sorts), by code.</summary>
		public DataSet GetArchiveColumnData(string[] columnNames, string[] sortCodes, bool withSubSorts)
		{
			StringBuilder columns = new StringBuilder();
			foreach (string column in columnNames)
			{
				columns.Append(columns.Length == 0 ? "" : ", ").Append("[").Append(column.Replace("]", "]]")).Append("]");
			}
			List<SqlParameter> parameters = new List<SqlParameter>();
			string sql = "select " + columns + " from " + TableName
				+ SortFilter(sortCodes, withSubSorts, parameters) + " order by " + CodeField;
			return Fill(sql, parameters);
		}

		/// <summary>The names of the columns of the archive's table.</summary>
		public string[] GetColumnNames()
		{
			DataColumnCollection columns = Fill("select * from " + TableName + " where 1=0", new List<SqlParameter>()).Tables[0].Columns;
			string[] names = new string[columns.Count];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = columns[i].ColumnName;
			}
			return names;
		}

		/// <summary>A table (code, name) with a row for each of the codes that the archive holds, the code as given.</summary>
		public DataTable GetArchiveItemName(string[] codes)
		{
			DataTable table = new DataTable("ArchiveItem");
			table.Columns.Add("code", typeof(string));
			table.Columns.Add("name", typeof(string));
			foreach (string code in codes)
			{
				string name = FindName(code);
				if (name != null)
				{
					table.Rows.Add(code, name);
				}
			}
			return table;
		}

		/// <summary>The name of the row with the code, or "" when there is none.</summary>
		public string GetArchiveItemName(string code)
		{
			return FindName(code) ?? "";
		}

		/// <summary>The name of the row with the code, or null.</summary>
		protected virtual string FindName(string code)
		{
			return FindName(TableName, CodeField, NameField, code);
		}

		protected string FindName(string table, string codeField, string nameField, string code)
		{
			List<SqlParameter> parameters = new List<SqlParameter>();
			parameters.Add(new SqlParameter("@code", code ?? ""));
			DataTable rows = Fill("select " + nameField + " as name from " + table + " where " + codeField + "=@code", parameters).Tables[0];
			return rows.Rows.Count == 0 ? null : Convert.ToString(rows.Rows[0]["name"]);
		}

		/// <summary>" where ..." for the rows of the given sorts, or "" when no sort restricts them.</summary>
		private string SortFilter(string[] sortCodes, bool withSubSorts, List<SqlParameter> parameters)
		{
			string field = SortCodeField;
			if (field == null || sortCodes == null || sortCodes.Length == 0)
			{
				return "";
			}
			StringBuilder filter = new StringBuilder();
			for (int i = 0; i < sortCodes.Length; i++)
			{
				filter.Append(i == 0 ? " where (" : " or ").Append(field)
					.Append(withSubSorts ? " like @sort" + i + "+'%'" : " = @sort" + i);
				parameters.Add(new SqlParameter("@sort" + i, sortCodes[i] ?? ""));
			}
			return filter.Append(")").ToString();
		}

		/// <summary>Runs a query with its parameters.</summary>
		protected DataSet Fill(string sql, List<SqlParameter> parameters)
		{
			SqlConnection conn = null;
			SqlCommand cmd = mCommand;
			if (cmd == null)
			{
				conn = new SqlConnection(mConnectionString);
				cmd = conn.CreateCommand();
			}
			try
			{
				if (conn != null)
				{
					conn.Open();
				}
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = sql;
				cmd.Parameters.Clear();
				cmd.Parameters.AddRange(parameters.ToArray());
				DataSet ds = new DataSet();
				new SqlDataAdapter(cmd).Fill(ds);
				cmd.Parameters.Clear();
				return ds;
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
		}

		/// <summary>The rows found for an input: code starting with it, or name holding it; all for "".</summary>
		protected DataTable Match(string sql, string codeField, string nameField, string input)
		{
			List<SqlParameter> parameters = new List<SqlParameter>();
			parameters.Add(new SqlParameter("@input", input ?? ""));
			return Fill(sql + " where (" + codeField + " like @input+'%' or " + nameField + " like '%'+@input+'%')"
				+ " order by " + codeField, parameters).Tables[0];
		}

		/// <summary>&lt;Root&gt; with one element (code and name attributes) per row.</summary>
		protected static string ToXml(DataTable rows, string element)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Root/>");
			foreach (DataRow row in rows.Rows)
			{
				XmlElement node = doc.CreateElement(element);
				node.SetAttribute("code", Convert.ToString(row["code"]));
				node.SetAttribute("name", Convert.ToString(row["name"]));
				doc.DocumentElement.AppendChild(node);
			}
			return doc.OuterXml;
		}
	}
}
