/*
 * Builds parameterized SqlCommand objects for BG_ArchiveData, and on delete also
 * BG_ArchiveColumnData, all created through a shared TransactionWrapper. CommandManager caches one
 * insert, one update and one delete command. It asks its virtual factory methods for a new one
 * when the cache is empty, or when the cached command has no transaction while the wrapper now
 * holds one. ItemCommandManager supplies those factories plus three select builders, which build a
 * new command on every call. Most parameters are only declared here, so callers must set their
 * values before executing; only the QueryCondition overload fills its own.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using System.Text;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// A subclass overrides the Create methods, and each public property returns either the cached
    /// command or a freshly built one.
    /// </summary>
    internal class CommandManager
    {
        private SqlCommand mInsertCmd;
        private SqlCommand mUpdateCmd;
        private SqlCommand mDeleteCmd;

        private TransactionWrapper mTransaction;

        protected TransactionWrapper Transaction
        {
            get
            {
                return mTransaction;
            }
        }

        public CommandManager(TransactionWrapper transaction)
        {
            mTransaction = transaction;
        }

        #region public command property

        public SqlCommand InsertCommnad
        {
            get
            {
                // Parsed as null || (no transaction && transaction open): a command built before
                // Begin is rebuilt once a SQL transaction exists, so it runs inside it, and is
                // reused until this condition holds again.
                if (mInsertCmd == null || mInsertCmd.Transaction == null &&
                    Transaction.IsSqlTransactionExist)
                {
                    mInsertCmd = CreateInsertCmd();
                }

                return mInsertCmd;
            }
        }

        /// <summary>
        /// Returns null in the base, so InsertCommnad yields null and retries creation on every
        /// access unless overridden; CreateUpdateCmd and CreateDeleteCmd behave the same way.
        /// </summary>
        protected virtual SqlCommand CreateInsertCmd()
        {
            return null;
        }


        public SqlCommand UpdateCommand
        {
            get
            {
                if (mUpdateCmd == null || mUpdateCmd.Transaction == null &&
                    Transaction.IsSqlTransactionExist)
                {
                    mUpdateCmd = CreateUpdateCmd();
                }

                return mUpdateCmd;
            }
        }

        protected virtual SqlCommand CreateUpdateCmd()
        {
            return null;
        }


        public SqlCommand DeleteCommand
        {
            get
            {
                if (mDeleteCmd == null || mDeleteCmd.Transaction == null &&
                    Transaction.IsSqlTransactionExist)
                {
                    mDeleteCmd = CreateDeleteCmd();
                }

                return mDeleteCmd;
            }
        }

        protected virtual SqlCommand CreateDeleteCmd()
        {
            return null;
        }
        #endregion
    }

    internal class ItemCommandManager : CommandManager
    {
        #region fields
        public const string cKey_Field = "cKey";
        public const string cItemCode_Field = "cItemCode";
        public const string cItemName_Field = "cItemName";
        public const string cSortCode_Field = "cSortCode";
        public const string cOrganCode_Field = "cOrganCode";
        public const string cTimeStamp_Field = "cTimeStamp";
        public const string cMatchText_Field = "cMatchText";
        #endregion

        #region parameters
        public const string cKey_Parm = "@cKey";
        public const string cItemCode_Parm = "@cItemCode";
        public const string cItemName_Parm = "@cItemName";
        public const string cSortCode_Parm = "@cSortCode";
        public const string cOrganCode_Parm = "@cOrganCode";
        public const string iSource_Parm = "@iSource";
        public const string cTimeStamp_Parm = "@cTimeStamp";
        public const string cMatchText_Parm = "@cMatchText";
        #endregion

        public ItemCommandManager(TransactionWrapper transaction)
            : base(transaction)
        {
        }

        internal SqlCommand GetSelectCommand(ArchiveItemCollection items)
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            StringBuilder sqlText = new StringBuilder("select cItemCode,cItemName,cSortCode,cOrganCode,iSource"
                                                        + " from BG_ArchiveData where " + cKey_Field + "=" + cKey_Parm);
            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
            if (items != null)
            {
                if (items.Count == 0)
                    throw new System.ApplicationException("ArchiveItemCollection::Count == 0");
                if (items.Count < 50)
                {
                    sqlText.Append(" and (");
                    int i = 0;
                    // Parameters are numbered from 1 in enumeration order. For example, two items
                    // give (cItemCode=@cItemCode1 and cOrganCode=@cOrganCode1)
                    // or(cItemCode=@cItemCode2 and cOrganCode=@cOrganCode2), so the caller must
                    // fill values in that same order.
                    foreach (ArchiveItem item in items)
                    {
                        i++;
                        string paramName = cItemCode_Parm + i.ToString();
                        string orgCodeparam = cOrganCode_Parm + i.ToString();
                        sqlText.Append("(" + cItemCode_Field + "=" + paramName
                            + " and " + cOrganCode_Field + "=" + orgCodeparam + ")");
                        sqlText.Append(" or");
                        cmd.Parameters.Add(paramName, SqlDbType.NVarChar, 100);
                        cmd.Parameters.Add(orgCodeparam,SqlDbType.NVarChar,18);
                    }
                    // Strips the "or" of the last " or", leaving a space before the closing
                    // parenthesis.
                    sqlText.Remove(sqlText.Length - 2, 2);
                    sqlText.Append(")");
                }
            }
            sqlText.Append(" order by cItemCode");
            cmd.CommandText = sqlText.ToString();

            return cmd;
        }

        public SqlCommand GetSelectCommand(ArrayList itemCodes,ArrayList columnNames)
        {
            if (columnNames == null)
            {
                throw new AppException("没有指定栏目名称！");
            }
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            string sqlText = "select cItemCode,cItemName"
                + " from BG_ArchiveData where " + cKey_Field + "=" + cKey_Parm;

            if (itemCodes != null)
            {
                sqlText += " and " + cItemCode_Field + " in(";
                foreach (string itemCode in itemCodes)
                {
                    // Single quotes are doubled and a null code becomes an empty literal, so codes
                    // A and O'B give in('A','O''B').
                    sqlText += "'" + (itemCode ?? "").Replace("'", "''") + "',";
                }
                // Drops the trailing comma only when at least one code was written.
                if (itemCodes.Count > 0)
                {
                    sqlText = sqlText.Remove(sqlText.Length - 1, 1);
                }
                sqlText += ")";
            }
            cmd.CommandText = sqlText;
            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);

            return cmd;
        }

        /// <summary>
        /// Builds the insert with columns and parameters in the same order: cKey, cItemCode,
        /// cItemName, cSortCode, cOrganCode, iSource. Each Remove strips the comma left by the last
        /// append.
        /// </summary>
        protected override SqlCommand CreateInsertCmd()
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            string sqlText = "insert into BG_ArchiveData(";
            sqlText += cKey_Field + ",";
            sqlText += cItemCode_Field + ",";
            sqlText += cItemName_Field + ",";
            sqlText += cSortCode_Field + ",";
            sqlText += cOrganCode_Field + ",";
            sqlText += "iSource,";
            sqlText = sqlText.Remove(sqlText.Length - 1, 1) + ") values(";
            sqlText += cKey_Parm + ",";
            sqlText += cItemCode_Parm + ",";
            sqlText += cItemName_Parm + ",";
            sqlText += cSortCode_Parm + ",";
            sqlText += cOrganCode_Parm + ",";
            sqlText += iSource_Parm + ",";
            sqlText = sqlText.Remove(sqlText.Length - 1, 1) + ")";
            cmd.CommandText = sqlText;

            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
            cmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 100);
            cmd.Parameters.Add(cItemName_Parm, SqlDbType.NVarChar, 200);
            cmd.Parameters.Add(cSortCode_Parm, SqlDbType.NVarChar, 50);
            cmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,50);
            cmd.Parameters.Add(iSource_Parm,SqlDbType.SmallInt,2);
            return cmd;
        }

        /// <summary>
        /// Changes name, sort code and iSource of the row matched on cKey, cItemCode and cOrganCode
        /// together; the three key columns are never rewritten.
        /// </summary>
        protected override SqlCommand CreateUpdateCmd()
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            string sqlText = "Update BG_ArchiveData set ";
            sqlText += "cItemName=@cItemName,";
            sqlText += "cSortCode=@cSortCode,";
            sqlText += "iSource=@iSource,";
            sqlText = sqlText.Remove(sqlText.Length - 1, 1)
                + " where " + cKey_Field + "=" + cKey_Parm
                + " and " + cItemCode_Field + "=" + cItemCode_Parm 
                + " and " + cOrganCode_Field + "=" + cOrganCode_Parm;
            cmd.CommandText = sqlText;

            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
            cmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 100);
            cmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,18);
            cmd.Parameters.Add(cItemName_Parm, SqlDbType.NVarChar, 200);
            cmd.Parameters.Add(cSortCode_Parm, SqlDbType.VarChar, 50);
            cmd.Parameters.Add(iSource_Parm, SqlDbType.SmallInt, 2);

            return cmd;
        }

        /// <summary>
        /// Sends two delete statements in one batch, removing the archive row and its
        /// BG_ArchiveColumnData rows through the same three parameters. CommandType is left at its
        /// default, which for SqlCommand is Text.
        /// </summary>
        protected override SqlCommand CreateDeleteCmd()
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "delete from BG_ArchiveData where " + cKey_Field
                + "=" + cKey_Parm + " and " + cItemCode_Field
                + "=" + cItemCode_Parm + " and "+cOrganCode_Field+"="+cOrganCode_Parm;
            cmd.CommandText += " delete from BG_ArchiveColumnData where " + cKey_Field + "=" + cKey_Parm
                + " and " + cItemCode_Field + "=" + cItemCode_Parm + " and "
                + cOrganCode_Field + "=" + cOrganCode_Parm;
            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
            cmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 100);

            cmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,18);
            return cmd;
        }

        /// <summary>
        /// 按条件查询预算档案
        /// </summary>
        /// <param name="cKey">预算档案索引</param>
        /// <param name="condition">查询条件</param>
        /// <returns>命令对象</returns>
        public SqlCommand GetSelectCommand(string cKey, QueryCondition condition)
        {
            // Unlike the other selects, this overload assigns its own parameter values from cKey
            // and the condition, so the command can be executed as returned.
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "select  " + cItemCode_Field
                + "," + cItemName_Field + "," + cSortCode_Field + "," + cOrganCode_Field + ",iSource "
                + " from BG_ArchiveData where " + cKey_Field + "=" + cKey_Parm;
            cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 40);
            cmd.Parameters[cKey_Parm].Value = cKey;
            // One parameter is matched as a substring of either code or name. An empty string
            // yields like '%%', which keeps every row whose code or name is non-null.
            if (condition.MatchCodeOrName != null)
            {
                cmd.CommandText += " and ((cItemCode like '%'+" + cItemCode_Parm + "+'%') or       "
                    + "(cItemName like '%'+" + cItemCode_Parm + "+'%'))";
                cmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 100);
                cmd.Parameters[cItemCode_Parm].Value = condition.MatchCodeOrName;
            }

            return cmd;
        }
        //end function GetSelectCommand
    }
    //end class ItemCommandManager
}
//end namespace SELSARO.U8.Budget.Access
