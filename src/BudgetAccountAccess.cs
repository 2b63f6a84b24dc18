/*
 * Reads and writes rows of BG_BudgetAccount and maps each row to a BudgetAccount. Each row holds
 * an account's server code, data source, user name, password, connection string and control
 * account. Each SQL statement is built once by a Get...Cmd helper and kept in a field, and it is
 * rebuilt only when it was made without a transaction and one now exists. Reads open and close the
 * shared Transaction around a single reader. Writes also begin a Serializable transaction and roll
 * it back on any exception. Update first runs ValidityData, which compares each object's
 * row-version text with the stored one to choose between insert and update, and to refuse stale or
 * duplicate saves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 预算账套访问类
    /// </summary>
    public class BudgetAccountAccess : AccessBase
    {
        #region private variable
        private const string cAccountID_Parm = "@cAccountID";
        private const string cServerCode_Parm = "@cServerCode";
        private const string cDataSource_Parm = "@cDataSource";
        private const string cUserName_Parm = "@cUserName";
        private const string cUserPassword_Parm = "@cUserPassword";
        private const string cConnString_Parm = "@cConnString";
        private const string cCtrlAccountID_Parm = "@cCtrlAccountID";
        
        /// <summary>
        /// Column names read back in BindBudgetAccount; tStamp is the alias given to the converted
        /// row version in the select.
        /// </summary>
        private const string cAccountID_Field = "cAccountID";
        private const string cServerCode_Field = "cServerCode";
        private const string cDataSource_Field = "cDataSource";
        private const string cUserName_Field = "cUserName";
        private const string cUserPassword_Field = "cUserPassword";
        private const string tStamp_Field = "tStamp";
        private const string cConnString_Field = "cConnString";
        private const string cCtrlAccountID_Field = "cCtrlAccountID";

        /// <summary>
        /// Cached commands, one per statement. Each is created lazily by its Get...Cmd method and
        /// reused while its transaction state still fits.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByAccountIDCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mDeleteAllCmd;
        private SqlCommand mUpdateCmd;

        /// <summary>
        /// 取得装载命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetLoadCmd()
        {
            // The command is rebuilt when none exists yet, or when the cached one carries no
            // SqlTransaction but the wrapper now has one. Because && binds tighter than ||, a
            // command built outside a transaction is not reused once a transaction exists.
            if (mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;

                String strSql = "select ";
                strSql += "cAccountID,";
                strSql += "cServerCode,";
                strSql += "cDataSource,";
                strSql += "cUserName,";
                strSql += "cUserPassword,";
                strSql += "cConnString,";
                strSql += "cCtrlAccountID,";
                // The row version is converted to money and then to nvarchar with style 2, so it
                // arrives as plain text. BindBudgetAccount stores that text as Stamp, and
                // ValidityData compares it as a string.
                strSql += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
                // Every column piece ends with a comma, so the last one is cut before the FROM
                // clause is appended, e.g. '...AS tStamp,' becomes '...AS tStamp from
                // BG_BudgetAccount order by cAccountID'.
                strSql = strSql.Remove(strSql.Length - 1, 1) + " from BG_BudgetAccount order by cAccountID";

                this.mLoadCmd.CommandText = strSql;
            }
            return this.mLoadCmd;
        }

        /// <summary>
        /// 取得装载命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetLoadCmd(String accountid)
        {
            if (this.mLoadByAccountIDCmd == null || mLoadByAccountIDCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                String strSql = "select ";
                strSql += "cAccountID,";
                strSql += "cServerCode,";
                strSql += "cDataSource,";
                strSql += "cUserName,";
                strSql += "cUserPassword,";
                strSql += "cConnString,";
                strSql += "cCtrlAccountID,";
                strSql += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
                strSql = strSql.Remove(strSql.Length - 1, 1) + " from BG_BudgetAccount where cAccountID=@cAccountID order by cAccountID";

                this.mLoadByAccountIDCmd = Transaction.NewCommand();
                this.mLoadByAccountIDCmd.CommandType = CommandType.Text;
                this.mLoadByAccountIDCmd.CommandText = strSql;

                this.mLoadByAccountIDCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
            }
            // The value is set on every call, even when the cached command is reused, so callers
            // receive the command already bound to accountid.
            mLoadByAccountIDCmd.Parameters[cAccountID_Parm].Value = accountid;
            return this.mLoadByAccountIDCmd;
        }

        /// <summary>
        /// 取得插入命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetInsertCmd()
        {
            if (this.mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mInsertCmd = Transaction.NewCommand();
                this.mInsertCmd.CommandType = CommandType.Text;

                String strSql = "insert into BG_BudgetAccount(cAccountID,";
                strSql += "cServerCode,";
                strSql += "cDataSource,";
                strSql += "cUserName,";
                strSql += "cUserPassword,";
                strSql += "cConnString,";
                strSql += "cCtrlAccountID,";
                // cAccountID is filled by newid() on the server, so the inserted row gets a fresh
                // identifier and the object's AccountID is never sent. The six parameters that
                // follow are in column order.
                strSql = strSql.Remove(strSql.Length - 1, 1) + ") values(newid(),";
                strSql += "@cServerCode,";
                strSql += "@cDataSource,";
                strSql += "@cUserName,";
                strSql += "@cUserPassword,";
                strSql += "@cConnString,";
                strSql += "@cCtrlAccountID,";
                strSql = strSql.Remove(strSql.Length - 1, 1) + ")";

                this.mInsertCmd.CommandText = strSql;

                // The declared sizes fix the nvarchar length each value is sent with.
                this.mInsertCmd.Parameters.Add(cServerCode_Parm, SqlDbType.NVarChar, 50);
                this.mInsertCmd.Parameters.Add(cDataSource_Parm, SqlDbType.NVarChar, 400);
                this.mInsertCmd.Parameters.Add(cUserName_Parm, SqlDbType.NVarChar, 20);
                this.mInsertCmd.Parameters.Add(cUserPassword_Parm, SqlDbType.NVarChar, 40);
                this.mInsertCmd.Parameters.Add(cConnString_Parm, SqlDbType.NVarChar, 400);
                this.mInsertCmd.Parameters.Add(cCtrlAccountID_Parm, SqlDbType.NVarChar, 36);
            }
            return this.mInsertCmd;
        }

        /// <summary>
        /// 取得删除命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetDeleteCmd()
        {
            if (this.mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mDeleteCmd = Transaction.NewCommand();
                this.mDeleteCmd.CommandType = CommandType.Text;

                this.mDeleteCmd.CommandText = "Delete from BG_BudgetAccount where cAccountID=@cAccountID";

                // Only the key parameter is declared; Delete(String) fills it before each run.
                this.mDeleteCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
            }
            return this.mDeleteCmd;
        }

        /// <summary>
        /// 取得删除命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetDeleteAllCmd()
        {
            if (this.mDeleteAllCmd == null || mDeleteAllCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mDeleteAllCmd = Transaction.NewCommand();
                this.mDeleteAllCmd.CommandType = CommandType.Text;

                // There is no WHERE clause, so every row of BG_BudgetAccount is removed. Only the
                // parameterless Delete uses this command.
                mDeleteAllCmd.CommandText = "Delete from BG_BudgetAccount";
            }
            return this.mDeleteAllCmd;
        }

        /// <summary>
        /// 取得修改命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetUpdateCmd()
        {
            if (this.mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mUpdateCmd = Transaction.NewCommand();
                this.mUpdateCmd.CommandType = CommandType.Text;

                String strSql = "UPdate BG_BudgetAccount set ";
                strSql += "cServerCode=@cServerCode,";
                strSql += "cDataSource=@cDataSource,";
                strSql += "cUserName=@cUserName,";
                strSql += "cUserPassword=@cUserPassword,";
                strSql += "cConnString=@cConnString,";
                strSql += "cCtrlAccountID=@cCtrlAccountID,";
                // The row is found by @cAccountID and its other six columns are overwritten from
                // the object; tstamp is not set here.
                strSql = strSql.Remove(strSql.Length - 1, 1) + " where cAccountID=@cAccountID";

                this.mUpdateCmd.CommandText = strSql;

                this.mUpdateCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
                this.mUpdateCmd.Parameters.Add(cServerCode_Parm, SqlDbType.NVarChar, 50);
                this.mUpdateCmd.Parameters.Add(cDataSource_Parm, SqlDbType.NVarChar, 400);
                this.mUpdateCmd.Parameters.Add(cUserName_Parm, SqlDbType.NVarChar, 20);
                this.mUpdateCmd.Parameters.Add(cUserPassword_Parm, SqlDbType.NVarChar, 40);
                this.mUpdateCmd.Parameters.Add(cConnString_Parm, SqlDbType.NVarChar, 400);
                this.mUpdateCmd.Parameters.Add(cCtrlAccountID_Parm, SqlDbType.NVarChar, 36);
            }
            return this.mUpdateCmd;
        }
        #endregion

        #region construct
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="objLogin">用户标志</param>
        public BudgetAccountAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }
        #endregion

        #region private method
        /// <summary>
        /// 实例化一个新的BudgetAccount实体对象
        /// </summary>
        /// <param name="dr">SqlDataReader</param>
        /// <returns>BO.BudgetAccount</returns>
        private BudgetAccount BindBudgetAccount(SqlDataReader dr)
        {
            // Every column goes through Convert.ToString, so a DBNull column yields an empty
            // string rather than null.
            BudgetAccount objBgHeader = new BudgetAccount();

            objBgHeader.AccountID = System.Convert.ToString(dr[cAccountID_Field]);
            objBgHeader.ServerCode = System.Convert.ToString(dr[cServerCode_Field]);
            objBgHeader.DataSource = System.Convert.ToString(dr[cDataSource_Field]);
            objBgHeader.UserName = System.Convert.ToString(dr[cUserName_Field]);
            objBgHeader.UserPassword = System.Convert.ToString(dr[cUserPassword_Field]);
            objBgHeader.Stamp = System.Convert.ToString(dr[tStamp_Field]);
            objBgHeader.ConnString = System.Convert.ToString(dr[cConnString_Field]);
            objBgHeader.CtrlAccountID = System.Convert.ToString(dr[cCtrlAccountID_Field]);

            return objBgHeader;
        }
        #endregion

        #region public method
        /// <summary>
        /// 取得一个BudgetAccount
        /// </summary>
        /// <param name="accountid">账套ID</param>
        /// <returns>BO.BudgetAccount</returns>
        public BudgetAccount GetBudgetAccount(String accountid)
        {
            // Returns the first row matching accountid, or null when none matches. The reader is
            // closed on both paths before Transaction.Close runs in finally.
            Transaction.Open();
            try
            {
                SqlDataReader dr = this.GetLoadCmd(accountid).ExecuteReader();

                if (dr.Read())
                {
                    BudgetAccount objBgHeader = this.BindBudgetAccount(dr);

                    // The reader is closed before returning, so the connection is free for the
                    // next command.
                    dr.Close();

                    return objBgHeader;
                }

                dr.Close();
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }


        /// <summary>
        /// 是否包含
        /// </summary>
        /// <param name="accountid">账套ID</param>
        /// <returns>true/false</returns>
        public Boolean Contains(String accountid)
        {
            // Runs the same keyed select as GetBudgetAccount but only checks whether a first row
            // exists.
            Transaction.Open();
            try
            {
                SqlDataReader dr = this.GetLoadCmd(accountid).ExecuteReader();

                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }

                dr.Close();
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }


        /// <summary>
        /// 取得BudgetAccounts
        /// </summary>
        /// <returns>BO.BudgetAccountCollection</returns>
        public BudgetAccountCollection GetBudgetAccounts()
        {
            Transaction.Open();
            try
            {
                // Rows arrive ordered by cAccountID; an empty table yields an empty collection,
                // not null.
                BudgetAccountCollection objs = new BudgetAccountCollection();

                SqlDataReader dr = this.GetLoadCmd().ExecuteReader();

                while (dr.Read())
                {
                    objs.Add(this.BindBudgetAccount(dr));
                }

                dr.Close();

                return objs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 有效性检查
        /// </summary>
        /// <param name="objs">BudgetAccountCollection</param>
        /// <returns>Boolean</returns>
        private Boolean ValidityData(BudgetAccountCollection objs)
        {            
            // With exactly one object, only that account is loaded. With zero or several objects,
            // the whole table is read, so the checks below always compare against the stored rows.
            BudgetAccountCollection olds = new BudgetAccountCollection();

            if (objs.Count == 1)
            {
                foreach (BudgetAccount o in objs)
                {
                    BudgetAccount pNew = GetBudgetAccount(o.AccountID);

                    if (null != pNew) olds.Add(pNew);
                }
            }
            else
            {
                olds = GetBudgetAccounts();
            }

            foreach (BudgetAccount o in objs)
            {
                // An empty Stamp marks a new object. If its AccountID already exists among the
                // stored rows, the save is refused with System.Err.Insert.
                if (o.Stamp.ToString() == ""){
                    if (olds.Contains(o.AccountID)){
                        throw new AppException("System.Err.Insert");
                    }
                }
                else{
                    if (olds.Contains(o.AccountID)){
                        // A non-empty Stamp must equal the stored text. For example, if a Stamp
                        // was read before another save changed the row, the two texts differ and
                        // System.Err.Update is thrown.
                        if (o.Stamp != olds[o.AccountID].Stamp){
                            throw new AppException("System.Err.Update");
                        }
                    }else{
                        // The stamp refers to a row that is no longer stored, so it is cleared.
                        // Update then sends this object down the insert path, where it gets a new
                        // identifier.
                        o.Stamp = "";
                    }
                }
            }

            // Failures are reported only by exception; the return value is always true.
            return true;
        }
        
        /// <summary>
        /// 更新BudgetAccounts
        /// </summary>
        /// <param name="objs">BudgetAccountCollection</param>
        public void Update(BudgetAccountCollection objs)
        {
            this.Transaction.Open();
            // Validation and all writes share one Serializable transaction. An exception from
            // ValidityData or from any command reaches the catch, which rolls back every row
            // written so far.
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                ValidityData(objs);
                #region update
                foreach (BudgetAccount o in objs)
                {
                    // The stamp, possibly cleared by ValidityData, selects the statement. A
                    // non-empty stamp updates the row with this AccountID; an empty stamp inserts
                    // a new row.
                    if (o.Stamp != "")
                    {
                        // GetUpdateCmd returns the same cached command on each of these calls, so
                        // the values set across them all land on the command executed below.
                        this.GetUpdateCmd().Parameters[cAccountID_Parm].Value = o.AccountID;
                        this.GetUpdateCmd().Parameters[cServerCode_Parm].Value = o.ServerCode;
                        this.GetUpdateCmd().Parameters[cDataSource_Parm].Value = o.DataSource;
                        this.GetUpdateCmd().Parameters[cUserName_Parm].Value = o.UserName;
                        this.GetUpdateCmd().Parameters[cUserPassword_Parm].Value = o.UserPassword;
                        this.GetUpdateCmd().Parameters[cConnString_Parm].Value = o.ConnString;
                        this.GetUpdateCmd().Parameters[cCtrlAccountID_Parm].Value = o.CtrlAccountID;
                        this.GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        this.GetInsertCmd().Parameters[cServerCode_Parm].Value = o.ServerCode;
                        this.GetInsertCmd().Parameters[cDataSource_Parm].Value = o.DataSource;
                        this.GetInsertCmd().Parameters[cUserName_Parm].Value = o.UserName;
                        this.GetInsertCmd().Parameters[cUserPassword_Parm].Value = o.UserPassword;
                        this.GetInsertCmd().Parameters[cConnString_Parm].Value = o.ConnString;
                        this.GetInsertCmd().Parameters[cCtrlAccountID_Parm].Value = o.CtrlAccountID;
                        this.GetInsertCmd().ExecuteNonQuery();
                    }
                }
                #endregion

                this.Transaction.Commit();
            }
            catch (Exception ex)
            {
                this.Transaction.RollBack();
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// 删除账套
        /// </summary>
        /// <param name="accountid">账套ID</param>
        /// <returns>void</returns>
        public void Delete(String accountid)
        {
            this.Transaction.Open();
            // Deletes a single account inside its own Serializable transaction.
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                this.GetDeleteCmd().Parameters[cAccountID_Parm].Value = accountid;
                // Zero affected rows means the account was not stored; throwing sends control to
                // the rollback, so nothing is committed.
                if (this.GetDeleteCmd().ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete");
                }

                this.Transaction.Commit();
            }
            catch (Exception ex)
            {
                this.Transaction.RollBack();
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// 删除账套
        /// </summary>
        /// <returns>void</returns>
        public void Delete()
        {
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            // A second connection is opened from the login's account-database connection string.
            // The view statements below run on it rather than through Transaction.
            SqlConnection conn = new SqlConnection(GetLoginData().AccountDatabaseConnectionString);
            conn.Open();
            try
            {
                // The accounts are read before the table is emptied, and their count decides how
                // many times the view statement runs.
                BudgetAccountCollection objs = GetBudgetAccounts();

                GetDeleteAllCmd().ExecuteNonQuery();

                foreach (BudgetAccount obj in objs)
                {
                    SqlCommand command = new SqlCommand();
                    command.Connection = conn;

                    // 更新自定义视图BG_V_CtrlItem
                    command.CommandText = "ALTER view BG_V_CtrlItem as select distinct b.cItemCode,b.cItemName from BG_CtrlRulesMaster a inner join BG_Item b on b.cItemCode = a.cItemCode ";
                    // The same ALTER VIEW text runs once per deleted account. It redefines
                    // BG_V_CtrlItem as the distinct item codes and names referenced by
                    // BG_CtrlRulesMaster. When the table was already empty, it does not run at
                    // all.
                    command.ExecuteNonQuery();
                }

                this.Transaction.Commit();
            }
            catch (Exception ex)
            {
                this.Transaction.RollBack();
                throw ex;
            }
            finally
            {
                // Both the extra connection and the wrapped transaction are closed whether or not
                // the delete succeeded.
                conn.Close();
                this.Transaction.Close();
            }
        }
        #endregion
    }
}
