/*
 * Builds the SqlCommands for BG_Archive rows keyed by cKey, each created through the shared
 * TransactionWrapper. The select command is cached and is rebuilt only when it was created without
 * a transaction while a SqlTransaction now exists. The insert, update and delete commands are
 * built anew on each Create call. The field and parameter names are public constants so that other
 * code can set parameters by name.
 */
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 参照的CommandManager
	/// </summary>
	internal class HeadCommandManager : CommandManager
	{
		//数据库字段
		public const string cKey_Field			= "cKey";
		public const string cName_Field			= "cName";
		public const string cSortKey_Field		= "cSortKey";
		public const string cTimeStamp_Field	= "cTimeStamp";
		//参数
		public const string cKey_Parm			= "@cKey";
		public const string cName_Parm			= "@cName";
		public const string cSortKey_Parm		= "@cSortKey";
		public const string iSource_Parm		= "@iSource";
		public const string cTimeStamp_Parm		= "@cTimeStamp";

		//属性
		private SqlCommand mSelectCommand;

        	/// <summary>
			/// 构造函数
			/// </summary>
			/// <param name="transaction">TransactionWrapper对象</param>
        	public HeadCommandManager(TransactionWrapper transaction): base(transaction)
        	{
        	}
		/// <summary>
		/// Select命令
		/// </summary>
        	public SqlCommand SelectCommand
        {
            				
            get
            {
                if ((mSelectCommand == null) ||
                    ((mSelectCommand.Transaction == null) && (Transaction.IsSqlTransactionExist)))
                {
								mSelectCommand = Transaction.NewCommand();
								// cTimeStamp comes back as text through the same money conversion
								// that GenreAccess uses for tStamp. @cKey is the only parameter
								// and must be set before execution.
								mSelectCommand.CommandText = "select cKey,cName,cSortKey,iSource,CONVERT(nvarchar, CONVERT(money, cTimeStamp), 2) AS cTimeStamp from BG_Archive where cKey=@cKey";
								mSelectCommand.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
                }

                return mSelectCommand;
            }
        }

		/// <summary>
		/// 创建Insert命令
		/// </summary>
		/// <returns>Insert命令</returns>
		protected override SqlCommand CreateInsertCmd()
		{
        			SqlCommand mInsertCmdTemp = Transaction.NewCommand();
			mInsertCmdTemp.CommandType = CommandType.Text;

			// The column and value lists are built with trailing commas that Remove strips, giving
			// insert into BG_Archive(cKey,cName,cSortKey,iSource)
			// values(@cKey,@cName,@cSortKey,@iSource).
			string sql = "insert into BG_Archive(";

			sql += cKey_Field+",";
			sql += cName_Field+",";
			sql += cSortKey_Field+",";
			sql += "iSource,";

			sql = sql.Remove(sql.Length - 1, 1) + ") values(";

			sql += cKey_Parm+",";
			sql += cName_Parm+",";
			sql += cSortKey_Parm+",";
			sql += iSource_Parm+",";

			sql = sql.Remove(sql.Length - 1, 1) + ")";

			mInsertCmdTemp.CommandText = sql;
			// The key holds up to 40 Unicode characters, the name 200, and the sort key 20
			// non-Unicode characters.
			mInsertCmdTemp.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
			mInsertCmdTemp.Parameters.Add(cName_Parm, SqlDbType.NVarChar, 200);
			mInsertCmdTemp.Parameters.Add(cSortKey_Parm, SqlDbType.VarChar, 20);
			mInsertCmdTemp.Parameters.Add(iSource_Parm, SqlDbType.SmallInt, 2);

			return mInsertCmdTemp;
		}

		/// <summary>
		/// 创建SqlUpdateCommand 对象
		/// </summary>
		/// <returns>SqlUpdateCommand </returns>
		protected override SqlCommand CreateUpdateCmd()
		{
	
			SqlCommand mUpdateCmdTemp = Transaction.NewCommand();
			mUpdateCmdTemp.CommandType = CommandType.Text;

			// Sets the name, sort key and source of the row with the given key; neither the key
			// nor cTimeStamp is written.
			string sql = "UPdate BG_Archive set ";

			sql += cName_Field+"="+cName_Parm+",";
			sql += cSortKey_Field+"="+cSortKey_Parm+",";
			sql += "iSource="+iSource_Parm;
			sql += " where "+cKey_Field+"="+cKey_Parm;

			mUpdateCmdTemp.CommandText = sql;
			mUpdateCmdTemp.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
			mUpdateCmdTemp.Parameters.Add(cName_Parm, SqlDbType.NVarChar, 200);
			mUpdateCmdTemp.Parameters.Add(cSortKey_Parm, SqlDbType.VarChar, 20);
			mUpdateCmdTemp.Parameters.Add(iSource_Parm, SqlDbType.SmallInt, 2);

			return mUpdateCmdTemp;
		}

       /// <summary>
		/// 创建SqlDeleteCommand 对象
		/// </summary>
		/// <returns>SqlDeleteCommand</returns>
		protected override SqlCommand CreateDeleteCmd()
		{
	
			SqlCommand mDeleteCmdTemp = Transaction.NewCommand();
			mDeleteCmdTemp.CommandType = CommandType.Text;
			// Deletes by key alone, with no stamp comparison.
			mDeleteCmdTemp.CommandText = "Delete from BG_Archive where "+cKey_Field+"="+cKey_Parm;
			mDeleteCmdTemp.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);

			return mDeleteCmdTemp;
		}
	}
}
