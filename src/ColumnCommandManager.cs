/*
 * Builds SqlCommand objects for BG_ArchiveColumn, which holds the column definitions for each
 * cKey, and BG_ArchiveColumnData, which holds values per cItemCode, cOrganCode and column. It
 * overrides CommandManager's create methods for inserting, updating and deleting column
 * definitions. The select methods return a fresh command on each call, with parameters declared
 * but their values left to the caller. The data insert and update commands are cached and rebuilt
 * when they lack a transaction while the shared wrapper has one. Callers set values through the
 * public _Parm constants and read columns through the _Field constants.
 */
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Utility;


namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// The base class receives the shared TransactionWrapper that every command here is created
    /// from.
    /// </summary>
    internal class ColumnCommandManager : CommandManager
    {
        public const string cKey_Parm = "@cKey";
        public const string cItemCode_Parm = "@cItemCode";
        public const string cColumnCode_Parm = "@cColumnCode";
        public const string cOrganCode_Parm = "@cOrganCode";
        public const string cColumnValue_Parm = "@cColumnValue";
        public const string cColumnName_Parm = "@cColumnName";
        public const string cSpecialColumn_Parm = "@cSpecialColumn";
        public const string iDataType_Parm = "@iDataType";
        public const string iPrecision_Parm = "@Precision";
        public const string iDataLength_Parm = "@iDataLength";
        public const string cColumnType_Parm = "@cColumnType";
        public const string iOrder_Parm = "@iOrder";

        public const string cKey_Field = "cKey";
        public const string cColumnCode_Field = "cColumnCode";
        public const string cColumnName_Field = "cColumnName";
        public const string iDataType_Field = "iDataType";
        public const string iDataLength_Field = "iDataLength";
        public const string iOrder_Field = "iOrder";
        public const string cTimeStamp_Field = "cTimeStamp";

        private SqlCommand mInsertColumnDataCmd;
        private SqlCommand mUpdateColumnDataCmd;

        public ColumnCommandManager(TransactionWrapper transaction) :base(transaction)
		{
		}
		public SqlCommand GetSelectCommand()
		{
            SqlCommand cmd = this.Transaction.NewCommand();
			cmd.CommandType = CommandType.Text;
            cmd.CommandText = "select cKey, cColumnCode," +
                " cColumnName,cColumnType,iDataType,iDataLength,iPrecision,iOrder" +
                " from BG_ArchiveColumn where cKey=@cKey order by iOrder";
            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
            return cmd;
		}
        /// <summary>
        /// The inner join returns only data whose column code has a definition under the same cKey,
        /// and it yields cColumnName instead of cColumnCode.
        /// </summary>
        public SqlCommand GetSelectColumnDataCommand()
        {
            SqlCommand cmd = this.Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            string strsql = "select cItemCode, cOrganCode, cColumnName,cColumnValue"
                + " from BG_ArchiveColumnData"
                + " inner join BG_ArchiveColumn on BG_ArchiveColumnData.cKey = BG_ArchiveColumn.cKey and BG_ArchiveColumnData.cColumnCode=BG_ArchiveColumn.cColumnCode"
                + " where BG_ArchiveColumnData.cKey=@cKey";


            cmd.CommandText = strsql;
            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
            return cmd;
        }
        /// <summary>
        /// Selects data values for one cKey, narrowed to the given item and cOrganCode pairs and
        /// column codes. It throws AppException when columnCodes is empty, even if items is also
        /// empty.
        /// </summary>
        public SqlCommand GetSelectColumnDataCommand(ArchiveItemCollection items, ArrayList columnCodes)
        {
            if (columnCodes.Count == 0)
            {
                throw new AppException("columnCodes.Count must be > 0!");
            }
            SqlCommand cmd = this.Transaction.NewCommand();
            cmd.CommandText = "select cItemCode,cOrganCode,cColumnCode,cColumnValue"
                + " from BG_ArchiveColumnData where cKey=@cKey";
            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);

            string strWhere = "";
            // With no items, neither the pair filter nor the column filter is added, so the query
            // returns every data row for the cKey.
            if (items.Count > 0)
            {
                strWhere += " and (";
                for (int i = 0; i < items.Count; i++)
                {
                    // With two items this builds " and ((cItemCode=@cItemCode0 and
                    // cOrganCode=@cOrganCode0)or(cItemCode=@cItemCode1 and
                    // cOrganCode=@cOrganCode1)or". The Remove below then trims the final "or".
                    // Each indexed parameter is declared without a value, and the caller must set
                    // it.
                    strWhere += "(cItemCode=@cItemCode" + i.ToString() + " and "
                                 + " cOrganCode=@cOrganCode" + i.ToString() + ")" + "or";
                    cmd.Parameters.Add(cItemCode_Parm + i.ToString(), SqlDbType.NVarChar, 50);
                    cmd.Parameters.Add(cOrganCode_Parm + i.ToString(), SqlDbType.NVarChar, 18);
                }
                strWhere = strWhere.Remove(strWhere.Length - 2, 2);
                // The column filter appends whatever SqlFunction.ToInStatement produces for the
                // column codes after "cColumnCode".
                strWhere += ") and cColumnCode " + SqlFunction.ToInStatement(columnCodes);
                cmd.CommandText += strWhere;
            }

            return cmd;
        }
        protected override SqlCommand CreateInsertCmd()
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            string strSQL = "insert into BG_ArchiveColumn(";
            strSQL += "cKey,";
            strSQL += "cColumnCode,";
            strSQL += "cColumnName,";
            strSQL += "iDataType,";
            strSQL += "iDataLength,";
            strSQL += "iPrecision,";
            strSQL += "cColumnType,";
            strSQL += "iOrder,";
            strSQL = strSQL.Remove(strSQL.Length - 1, 1) + ") values(";
            strSQL += "@cKey,";
            strSQL += "@cColumnCode,";
            strSQL += "@cColumnName,";
            strSQL += "@iDataType,";
            strSQL += "@iDataLength,";
            strSQL += "@Precision,";
            strSQL += "@cColumnType,";
            strSQL += "@iOrder,";
            strSQL = strSQL.Remove(strSQL.Length - 1, 1) + ")";
            cmd.CommandText = strSQL;

            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
            cmd.Parameters.Add(cColumnCode_Parm, SqlDbType.NVarChar, 100);
            cmd.Parameters.Add(cColumnName_Parm, SqlDbType.NVarChar, 200);
            cmd.Parameters.Add(iDataType_Parm, SqlDbType.SmallInt);
            cmd.Parameters.Add(iDataLength_Parm, SqlDbType.SmallInt);
            cmd.Parameters.Add(iPrecision_Parm, SqlDbType.SmallInt);
            cmd.Parameters.Add(cColumnType_Parm, SqlDbType.NVarChar, 10);
            cmd.Parameters.Add(iOrder_Parm, SqlDbType.SmallInt);

            return cmd;
        }
        /// <summary>
        /// Updates only the name, data type, length and order of the definition matched by cKey and
        /// cColumnCode; cColumnType and iPrecision keep their stored values.
        /// </summary>
        protected override SqlCommand CreateUpdateCmd()
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            string strSQL = "update BG_ArchiveColumn set ";
            strSQL += "cColumnName=@cColumnName,";
            strSQL += "iDataType=@iDataType,";
            strSQL += "iDataLength=@iDataLength,";
            strSQL += "iOrder=@iOrder,";
            strSQL = strSQL.Remove(strSQL.Length - 1, 1) + " where cKey=@cKey and cColumnCode=@cColumnCode";
            cmd.CommandText = strSQL;

            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
            cmd.Parameters.Add(cColumnCode_Parm, SqlDbType.NVarChar, 100);
            cmd.Parameters.Add(cColumnName_Parm, SqlDbType.NVarChar, 200);
            cmd.Parameters.Add(iDataType_Parm, SqlDbType.SmallInt);
            cmd.Parameters.Add(iDataLength_Parm, SqlDbType.SmallInt);
            cmd.Parameters.Add(iOrder_Parm, SqlDbType.SmallInt);

            return cmd;
        }
        /// <summary>
        /// Deletes every column definition for a cKey at once; this command does not touch
        /// BG_ArchiveColumnData.
        /// </summary>
        protected override SqlCommand CreateDeleteCmd()
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "Delete from BG_ArchiveColumn where cKey=@cKey";
            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);

            return cmd;
        }


        #region  swap column

        /// <summary>
        /// Cached insert for one data value, keyed by cKey, cItemCode, cColumnCode and cOrganCode;
        /// the rebuild rule matches the load commands in AuthRelationAccess.
        /// </summary>
        public SqlCommand InsertColumnDataCmd
        {
            get
            {
                if (mInsertColumnDataCmd == null || mInsertColumnDataCmd.Transaction == null && Transaction.IsSqlTransactionExist)
                {
                    mInsertColumnDataCmd = Transaction.NewCommand();
                    mInsertColumnDataCmd.CommandType = CommandType.Text;

                    string sql = "insert into BG_ArchiveColumnData(";
                    sql += "cKey,";
                    sql += "cItemCode,";
                    sql += "cColumnCode,";
                    sql += "cOrganCode,";
                    sql += "cColumnValue,";
                    sql = sql.Remove(sql.Length - 1, 1) + ") values(";
                    sql += "@cKey,";
                    sql += "@cItemCode,";
                    sql += "@cColumnCode,";
                    sql += "@cOrganCode,";
                    sql += "@cColumnValue,";
                    sql = sql.Remove(sql.Length - 1, 1) + ")";

                    mInsertColumnDataCmd.CommandText = sql;

                    mInsertColumnDataCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
                    mInsertColumnDataCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 50);
                    mInsertColumnDataCmd.Parameters.Add(cColumnCode_Parm, SqlDbType.NVarChar, 50);
                    mInsertColumnDataCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);
                    mInsertColumnDataCmd.Parameters.Add(cColumnValue_Parm, SqlDbType.NVarChar, 200);
                }
                return mInsertColumnDataCmd;
            }
        }
        /// <summary>
        /// Cached update of one value, matched on all four key columns. When no row matches,
        /// ExecuteNonQuery reports zero rows and nothing is inserted.
        /// </summary>
        public SqlCommand UpdateColumnDataCmd
        {
            get
            {
                if (mUpdateColumnDataCmd == null || mUpdateColumnDataCmd.Transaction == null && Transaction.IsSqlTransactionExist)
                {
                    mUpdateColumnDataCmd = Transaction.NewCommand();
                    mUpdateColumnDataCmd.CommandType = CommandType.Text;

                    string sql = "update BG_ArchiveColumnData set cColumnValue=@cColumnValue";
                    sql += " where cKey=@cKey";
                    sql += " and cItemCode=@cItemCode";
                    sql += " and cOrganCode=@cOrganCode";
                    sql += " and cColumnCode=@cColumnCode";

                    mUpdateColumnDataCmd.CommandText = sql;

                    mUpdateColumnDataCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
                    mUpdateColumnDataCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 50);
                    mUpdateColumnDataCmd.Parameters.Add(cColumnCode_Parm, SqlDbType.NVarChar, 50);
                    mUpdateColumnDataCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);
                    mUpdateColumnDataCmd.Parameters.Add(cColumnValue_Parm, SqlDbType.NVarChar, 200);
                }
                return mUpdateColumnDataCmd;
            }
        }

       
        #endregion
    }
}
