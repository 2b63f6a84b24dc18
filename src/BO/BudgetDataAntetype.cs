using System;
using System.Data;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The shape every set of budget figures shares (a typed DataSet): one table of budget rows
	/// (BG_FormBGDatas's columns: the row's id, form, item, target, period type, three caliber
	/// keys and codes, version, list row id, dynamic flag and twelve period values), reached
	/// through BG_FormBGDatas whatever name the table carries, with typed rows
	/// (BG_FormBGDatasRow). The derived sets choose the table's name and the period values' type.
	/// </summary>
	public class BudgetDataAntetype : DataSet
	{
		private readonly BG_FormBGDatasDataTable mTable;

		protected BudgetDataAntetype(string tableName, Type periodType)
		{
			mTable = new BG_FormBGDatasDataTable(tableName, periodType);
			Tables.Add(mTable);
		}

		public BG_FormBGDatasDataTable BG_FormBGDatas
		{
			get { return mTable; }
		}

		/// <summary>The budget rows' table; its rows are BG_FormBGDatasRow.</summary>
		public class BG_FormBGDatasDataTable : DataTable
		{
			internal BG_FormBGDatasDataTable(string tableName, Type periodType) : base(tableName)
			{
				Columns.Add("cFBDId", typeof(string));
				Columns.Add("cFormCode", typeof(string));
				Columns.Add("cItemCode", typeof(string));
				Columns.Add("cTargetCode", typeof(string));
				Columns.Add("iPeriodType", typeof(short));
				Columns.Add("cCaliberKey1", typeof(string));
				Columns.Add("cCaliberCode1", typeof(string));
				Columns.Add("cCaliberKey2", typeof(string));
				Columns.Add("cCaliberCode2", typeof(string));
				Columns.Add("cCaliberKey3", typeof(string));
				Columns.Add("cCaliberCode3", typeof(string));
				Columns.Add("cVersionCode", typeof(string));
				Columns.Add("iRowID", typeof(int));
				Columns.Add("bDynamic", typeof(bool));
				for (int i = 1; i <= 12; i++)
					Columns.Add("fPeriod" + i, periodType);
			}

			/// <summary>For Clone and Copy, which make the table anew by its type.</summary>
			public BG_FormBGDatasDataTable()
			{
			}

			protected override DataTable CreateInstance()
			{
				return new BG_FormBGDatasDataTable();
			}

			protected override Type GetRowType()
			{
				return typeof(BG_FormBGDatasRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new BG_FormBGDatasRow(builder);
			}
		}

		/// <summary>
		/// One budget row. A property read of a NULL value throws StrongTypingException, as a
		/// typed row does; the Is...Null methods tell first.
		/// </summary>
		public class BG_FormBGDatasRow : DataRow
		{
			internal BG_FormBGDatasRow(DataRowBuilder builder) : base(builder)
			{
			}

			private object Value(string column)
			{
				object value = this[column];
				if (value == DBNull.Value)
					throw new StrongTypingException("The value for column '" + column + "' in table '" + Table.TableName + "' is DBNull.", null);
				return value;
			}

			public string cFBDId { get { return (string)Value("cFBDId"); } }
			public string cItemCode { get { return (string)Value("cItemCode"); } }
			public string cTargetCode { get { return (string)Value("cTargetCode"); } }
			public short iPeriodType { get { return (short)Value("iPeriodType"); } }
			public string cCaliberKey1 { get { return (string)Value("cCaliberKey1"); } }
			public string cCaliberCode1 { get { return (string)Value("cCaliberCode1"); } }
			public string cCaliberKey2 { get { return (string)Value("cCaliberKey2"); } }
			public string cCaliberCode2 { get { return (string)Value("cCaliberCode2"); } }
			public string cCaliberKey3 { get { return (string)Value("cCaliberKey3"); } }
			public string cCaliberCode3 { get { return (string)Value("cCaliberCode3"); } }
			public string cVersionCode { get { return (string)Value("cVersionCode"); } }

			public bool IscCaliberKey1Null() { return IsNull("cCaliberKey1"); }
			public bool IscCaliberCode1Null() { return IsNull("cCaliberCode1"); }
			public bool IscCaliberKey2Null() { return IsNull("cCaliberKey2"); }
			public bool IscCaliberCode2Null() { return IsNull("cCaliberCode2"); }
			public bool IscCaliberKey3Null() { return IsNull("cCaliberKey3"); }
			public bool IscCaliberCode3Null() { return IsNull("cCaliberCode3"); }
		}
	}
}
