using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A workflow keyword (BG_WF_Keyword), graded by the WF_Keyword coding rule: its key and name,
	/// the table it takes its codes from with that table's code and name fields, and whether it
	/// is created dynamically. Stamp is the row's timestamp as text, "" for a keyword not stored
	/// yet.
	/// </summary>
	public class WF_Keyword
	{
		private string mKey;
		private string mName;
		private string mTable;
		private string mCodeField;
		private string mNameField;
		private bool mIsDynamicCreate;
		private string mStamp = "";

		public string Key { get { return mKey; } set { mKey = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string Table { get { return mTable; } set { mTable = value; } }
		public string CodeField { get { return mCodeField; } set { mCodeField = value; } }
		public string NameField { get { return mNameField; } set { mNameField = value; } }
		public bool IsDynamicCreate { get { return mIsDynamicCreate; } set { mIsDynamicCreate = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
