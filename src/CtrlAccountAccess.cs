/*
 * Reads and maintains the rows of table BG_CtrlAccount through lazily built, cached SqlCommand
 * objects that run on the TransactionWrapper held by AccessBase. Reads map each row onto a
 * CtrlAccount with BindCtrlAccount, which carries the row version as text in Stamp. Update saves a
 * whole collection in one serializable transaction. ValidityData first checks the stamps and
 * deletes any stored row missing from the collection. Rows that keep a stamp are then updated and
 * rows without one are inserted. Deleting one account is refused while
 * SubjectContradistinguish_MasterAccess returns records for it. Otherwise the delete also runs
 * BudgetAccountAccess.Delete() against the database named by that account's ConnString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// CtrlAccountAccess 的摘要说明。
	/// </summary>
	public class CtrlAccountAccess:AccessBase
	{

        #region 参数
        /// <summary>
        /// Parameter names are used both in the SQL text and by the Parameters[name] lookups in
        /// Update and the getters. A name must match in both places, or SqlParameterCollection
        /// throws IndexOutOfRangeException on the lookup.
        /// </summary>
        const string cAccountID_Parm = "@cAccountID";
        const string cServerCode_Parm = "@cServerCode";
        const string cDataSource_Parm = "@cDataSource";
        const string cUserName_Parm = "@cUserName";
        const string cUserPassword_Parm = "@cUserPassword";
        const string cConnString_Parm = "@cConnString";
        const string IsGroupVer_Parm = "@IsGroupVer";
        #endregion
        #region 字段
        /// <summary>
        /// Column names are used both to build the SQL and to read SqlDataReader columns in
        /// BindCtrlAccount. tStamp_Field names the computed alias produced by the load queries, not
        /// a stored column.
        /// </summary>
        const string cAccountID_Field = "cAccountID";
        const string cServerCode_Field = "cServerCode";
        const string cDataSource_Field = "cDataSource";
        const string cUserName_Field = "cUserName";
        const string cUserPassword_Field = "cUserPassword";
        const string tStamp_Field = "tStamp";
        const string cConnString_Field = "cConnString";
        const string IsGroupVer_Field = "IsGroupVer";
        #endregion
		#region Commmand
		/// <summary>
		/// Each command is created once per instance and then reused. Its getter rebuilds it when
		/// it is missing, or when it was built with no transaction but the wrapper now has one, so
		/// that work started after Begin runs on that transaction.
		/// </summary>
		private SqlCommand mLoadCmd;
        private SqlCommand mLoadByAccountIDCmd;
		private SqlCommand mInsertCmd;
		private SqlCommand mDeleteCmd;
		private SqlCommand mDeleteAllCmd;
		private SqlCommand mUpdateCmd;
        private SqlCommand GetLoadCmd()
        {
            if (mLoadCmd == null||mLoadCmd.Transaction==null&&Transaction.IsSqlTransactionExist)
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                string strSelect = "select ";
                strSelect += cAccountID_Field + ",";
                strSelect += cServerCode_Field + ",";
                strSelect += cDataSource_Field + ",";
                strSelect += cUserName_Field + ",";
                strSelect += cUserPassword_Field + ",";
                strSelect += cConnString_Field + ",";
                strSelect += IsGroupVer_Field + ",";
                // The row version is converted through money into text so it can be kept in
                // CtrlAccount.Stamp and compared as a string in ValidityData.
                strSelect += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS " + tStamp_Field + ",";
                // Remove drops the trailing comma left by the last appended column before the FROM
                // clause is added; the other builders use the same step.
                strSelect = strSelect.Remove(strSelect.Length-1, 1) + " from BG_CtrlAccount order by cAccountID";
                mLoadCmd.CommandText = strSelect;
            }            
            return mLoadCmd;
        }
        /// <summary>
        /// 获得以accountid为参数的查询的SQL语句
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetLoadCmd(string accountid)
        {
          // Uses the same column list as GetLoadCmd(), filtered on cAccountID through a
          // 36-character parameter.
          if (mLoadByAccountIDCmd == null || (mLoadByAccountIDCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                string strSelect = "select ";
                strSelect += cAccountID_Field + ",";
                strSelect += cServerCode_Field + ",";
                strSelect += cDataSource_Field + ",";
                strSelect += cUserName_Field + ",";
                strSelect += cUserPassword_Field + ",";
                strSelect += cConnString_Field + ",";
                strSelect += IsGroupVer_Field + ",";
                strSelect += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS " + tStamp_Field + ",";
                strSelect = strSelect.Remove(strSelect.Length-1, 1) + " from BG_CtrlAccount where " + cAccountID_Field + "=" + cAccountID_Parm + " order by cAccountID";
                mLoadByAccountIDCmd = Transaction.NewCommand();
                mLoadByAccountIDCmd.CommandType = CommandType.Text;
                mLoadByAccountIDCmd.CommandText = strSelect;
                mLoadByAccountIDCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);//帐套ID
            }            
            // The value is set on every call, so a reused cached command always queries the ID
            // passed in now rather than one from an earlier call.
            mLoadByAccountIDCmd.Parameters[cAccountID_Parm].Value = accountid;
            return mLoadByAccountIDCmd;
        }
        
        private SqlCommand GetInsertCmd()
		{
			if (mInsertCmd == null||mInsertCmd.Transaction==null&&Transaction.IsSqlTransactionExist)
			{
				mInsertCmd = Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;
                // The insert leaves cAccountID out, so a new row's ID is never taken from the
                // CtrlAccount object.
                string strInsert = "insert into BG_CtrlAccount(";                
                strInsert += cServerCode_Field + ",";
                strInsert += cDataSource_Field + ",";
                strInsert += cUserName_Field + ",";
                strInsert += cUserPassword_Field + ",";
                strInsert += cConnString_Field + ",";
                strInsert += IsGroupVer_Field + ",";
                strInsert = strInsert.Remove(strInsert.Length - 1, 1) + ") values(";
                strInsert += cServerCode_Parm + ",";
                strInsert += cDataSource_Parm + ",";
                strInsert += cUserName_Parm + ",";
                strInsert += cUserPassword_Parm + ",";
                strInsert += cConnString_Parm + ",";
                strInsert += IsGroupVer_Parm + ",";
                strInsert = strInsert.Remove(strInsert.Length-1, 1) + ")";

                mInsertCmd.CommandText = strInsert;
                // A string longer than the parameter Size is cut to that many characters when
                // sent, not rejected.
                mInsertCmd.Parameters.Add(cServerCode_Parm, SqlDbType.NVarChar, 50);//服务器名称
                mInsertCmd.Parameters.Add(cDataSource_Parm, SqlDbType.NVarChar, 400);//数据源名称
                mInsertCmd.Parameters.Add(cUserName_Parm, SqlDbType.NVarChar, 20);//登陆帐套用到的用户名
                mInsertCmd.Parameters.Add(cUserPassword_Parm, SqlDbType.NVarChar, 40);//登陆帐套用到的用户口令
                mInsertCmd.Parameters.Add(cConnString_Parm, SqlDbType.NVarChar, 400);//连接字符串
                mInsertCmd.Parameters.Add(IsGroupVer_Parm, SqlDbType.Bit );//是不是集团版
			}
			return mInsertCmd;
		}
        /// <summary>
        /// 生成删除指定ID的Access
        /// </summary>
        /// <returns></returns>
		private SqlCommand GetDeleteCmd()
		{
			if (mDeleteCmd == null||mDeleteCmd.Transaction==null&&Transaction.IsSqlTransactionExist)
			{
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "Delete from BG_CtrlAccount where " + cAccountID_Field + "=" + cAccountID_Parm;
                mDeleteCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);//帐套ID
			}
			return mDeleteCmd;
		}
        /// <summary>
        /// 生成删除所有Access
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetDeleteAllCmd()
        {
            if (mDeleteAllCmd == null || mDeleteAllCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mDeleteAllCmd = Transaction.NewCommand();
                mDeleteAllCmd.CommandType = CommandType.Text;
                // There is no WHERE clause, so every row of BG_CtrlAccount is removed.
                mDeleteAllCmd.CommandText = "Delete from BG_CtrlAccount";
            }
            return mDeleteAllCmd;
        }
		private SqlCommand GetUpdateCmd()
		{
            if (mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
				mUpdateCmd = Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;
                string strUpdate = "UPdate BG_CtrlAccount set ";
                strUpdate += cServerCode_Field + "=" + cServerCode_Parm + ",";
                strUpdate += cDataSource_Field + "=" + cDataSource_Parm + ",";
                strUpdate += cUserName_Field + "=" + cUserName_Parm + ",";
                strUpdate += cUserPassword_Field + "=" + cUserPassword_Parm + ",";
                strUpdate += cConnString_Field + "=" + cConnString_Parm + ",";
                strUpdate += IsGroupVer_Field + "=" + IsGroupVer_Parm + ",";
                // Rows are matched on cAccountID, and the update never changes that column.
                strUpdate = strUpdate.Remove(strUpdate.Length-1, 1) + " where " + cAccountID_Field + "=" + cAccountID_Parm;
                mUpdateCmd.CommandText = strUpdate;
                mUpdateCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);//帐套ID
                mUpdateCmd.Parameters.Add(cServerCode_Parm, SqlDbType.NVarChar, 50);//服务器名称
                mUpdateCmd.Parameters.Add(cDataSource_Parm, SqlDbType.NVarChar, 400);//数据源名称
                mUpdateCmd.Parameters.Add(cUserName_Parm, SqlDbType.NVarChar, 20);//登陆帐套用到的用户名
                mUpdateCmd.Parameters.Add(cUserPassword_Parm, SqlDbType.NVarChar, 40);//登陆帐套用到的用户口令
                mUpdateCmd.Parameters.Add(cConnString_Parm, SqlDbType.NVarChar, 400);//连接字符串
                mUpdateCmd.Parameters.Add(IsGroupVer_Parm, SqlDbType.Bit);//是不是集团版
			}
			return mUpdateCmd;
		}
		#endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public CtrlAccountAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
        {

        }

        /// <summary>
        /// 获得数据集
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private CtrlAccount BindCtrlAccount(SqlDataReader dr)
        {
            // Text columns pass through Convert.ToString, so NULL comes back as an empty string.
            // IsGroupVer goes through Convert.ToBoolean, which throws InvalidCastException on
            // NULL.
            CtrlAccount objCtrlAccount = new CtrlAccount();
            objCtrlAccount.AccountID = Convert.ToString(dr[cAccountID_Field]);
            objCtrlAccount.ServerCode = Convert.ToString(dr[cServerCode_Field]);
            objCtrlAccount.DataSource = Convert.ToString(dr[cDataSource_Field]);
            objCtrlAccount.UserName = Convert.ToString(dr[cUserName_Field]);
            objCtrlAccount.UserPassword = Convert.ToString(dr[cUserPassword_Field]);
            objCtrlAccount.Stamp = Convert.ToString(dr[tStamp_Field]);
            objCtrlAccount.ConnString = Convert.ToString(dr[cConnString_Field]);
            objCtrlAccount.IsGroupVer = Convert.ToBoolean(dr[IsGroupVer_Field]);
            return objCtrlAccount;
        }

        /// <summary>
        /// 获得指定Access
        /// </summary>
        /// <param name="accountid"></param>
        /// <returns></returns>
        public CtrlAccount GetCtrlAccount(string accountid)
        {
            // Opens the shared wrapper for the read and closes it in finally on every path.
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(accountid).ExecuteReader();
                // Returns null when no row has this ID. The reader is closed on both paths before
                // the return.
                if (dr.Read())
                {
                    CtrlAccount objCtrlAccount = BindCtrlAccount(dr);
                    dr.Close();
                    return objCtrlAccount;
                }
                else
                {
                    dr.Close();
                    return null;
                }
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
        /// 判断指定Access是否已存在
        /// </summary>
        /// <param name="accountid"></param>
        /// <returns></returns>
        public bool Contains(string accountid)
        {
            Transaction.Open();
            try
            {
                // Runs the same query as GetCtrlAccount but only tests whether a row came back.
                SqlDataReader dr = GetLoadCmd(accountid).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                else
                {
                    dr.Close();
                    return false;
                }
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

public bool IsHasChild(string accountid)
{
	   Transaction.Open();
		try
		{
			SqlCommand cmd = Transaction.NewCommand();
			// Counts the other rows whose ID begins with the given ID. For example, for 01 the IDs
			// 0101 and 012 are counted, but 01 itself is not.
			cmd.CommandText="select count(*) iCount from BG_CtrlAccount where cAccountID like "+ cAccountID_Parm + "+'%' and "+ cAccountID_Field+" <> "+ cAccountID_Parm;
			// Bound as nvarchar(36) like the other account ID parameters.
			cmd.Parameters.Add(cAccountID_Parm,SqlDbType.NVarChar,36);
			cmd.Parameters[cAccountID_Parm].Value=accountid;
			// Convert.ToInt16 throws OverflowException if the count exceeds 32767.
			if(Convert.ToInt16(cmd.ExecuteScalar())>0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		catch(Exception ex)
		{
			throw ex;
		}
		finally
		{
			Transaction.Close();
		}
}

        /// <summary>
        /// 获得所有Access
        /// </summary>
        /// <returns></returns>
        public CtrlAccountCollection GetCtrlAccounts()
        {
            // Rows come back ordered by cAccountID.
            Transaction.Open();
            try
            {
                CtrlAccountCollection objCtrlAccountCollection = new CtrlAccountCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    objCtrlAccountCollection.Add(BindCtrlAccount(dr));
                }
                dr.Close();
                return objCtrlAccountCollection;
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
        
        private bool ValidityData(CtrlAccountCollection objs)
        {
            CtrlAccountCollection objCtrlAccounts=new CtrlAccountCollection();
            // The stored rows are read once here and serve as the reference for every check below,
            // including the deletions at the end.
            objCtrlAccounts=this.GetCtrlAccounts();
            foreach(CtrlAccount objCtrlAccount in objs)
            {
                // An empty Stamp marks a new account, which is rejected with System.Err.Insert if
                // a stored row already has its AccountID. Stamp must not be null here, or ToString
                // throws.
                if(objCtrlAccount.Stamp.ToString()=="")
                {
                    if(objCtrlAccounts.Contains(objCtrlAccount.AccountID))
                    {
                        throw new AppException("System.Err.Insert");
                    }
                }
                else
                {
                    if(objCtrlAccounts.Contains(objCtrlAccount.AccountID)) 
                    {
                        // A different stamp means the stored row changed after this object was
                        // read, so the whole save stops with System.Err.Update.
                        if(objCtrlAccount.Stamp!=objCtrlAccounts[objCtrlAccount.AccountID].Stamp)
                        {
                            throw new AppException("System.Err.Update");
                        }
                    }
                    else
                    {
                        // The stored row no longer exists, so the stamp is cleared and Update
                        // takes the insert path for this object instead of updating no row.
                        objCtrlAccount.Stamp="";
                    }
                }
            }
            // Stored rows whose AccountID is absent from objs are removed through
            // Delete(accountid), so they also get its reference check and budget cleanup. For
            // example, stored 01 and 02 with incoming 01 deletes 02.
            foreach(CtrlAccount objCtrlAccount in objCtrlAccounts)
            {
                if(!objs.Contains(objCtrlAccount.AccountID))
                {
                    this.Delete(objCtrlAccount.AccountID);
                }
            }
            // When it returns, the result is always true; failures arrive only as exceptions.
            return true;
        }
        
        /// <summary>
        /// 维护数据
        /// </summary>
        /// <param name="objs"></param>
        public void Update(CtrlAccountCollection objs)
        {
            //建立事务
            Transaction.Open();
            // ValidityData runs inside this transaction before any write, so its checks and the
            // rows written afterwards share the same Commit or RollBack.
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                //检查数据,进行删除
                ValidityData(objs);
                // This loop must follow ValidityData, which clears the stamp of rows that were
                // deleted elsewhere so they reach the insert branch here.
                foreach (CtrlAccount objCtrlAccount in objs)
                {
                    if (objCtrlAccount.Stamp != "")
                    {
                        //更新
                        GetUpdateCmd().Parameters[cAccountID_Parm].Value = objCtrlAccount.AccountID;
                        // The values set on these lines reach the command that executes only if
                        // every GetUpdateCmd() call returns the same cached instance. The getter
                        // rebuilds only while its command has no transaction and one exists.
                        GetUpdateCmd().Parameters[cServerCode_Parm].Value = objCtrlAccount.ServerCode;
                        GetUpdateCmd().Parameters[cDataSource_Parm].Value = objCtrlAccount.DataSource;
                        GetUpdateCmd().Parameters[cUserName_Parm].Value = objCtrlAccount.UserName;
                        GetUpdateCmd().Parameters[cUserPassword_Parm].Value = objCtrlAccount.UserPassword;
                        GetUpdateCmd().Parameters[cConnString_Parm].Value = objCtrlAccount.ConnString;
                        GetUpdateCmd().Parameters[IsGroupVer_Parm].Value = objCtrlAccount.IsGroupVer;
                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        //插入
                        GetInsertCmd().Parameters[cServerCode_Parm].Value = objCtrlAccount.ServerCode;
                        // AccountID is not set for inserts because the insert command has no
                        // cAccountID parameter.
                        GetInsertCmd().Parameters[cDataSource_Parm].Value = objCtrlAccount.DataSource;
                        GetInsertCmd().Parameters[cUserName_Parm].Value = objCtrlAccount.UserName;
                        GetInsertCmd().Parameters[cUserPassword_Parm].Value = objCtrlAccount.UserPassword;
                        GetInsertCmd().Parameters[cConnString_Parm].Value = objCtrlAccount.ConnString;
                        GetInsertCmd().Parameters[IsGroupVer_Parm].Value = objCtrlAccount.IsGroupVer;
                        GetInsertCmd().ExecuteNonQuery();                        
                    }
                }
                //提交
                Transaction.Commit();
            }
            catch (Exception e)
            {
                //回滚
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                //关闭事务
                Transaction.Close();
            }
        }
        /// <summary>
        /// 删除指定Access
        /// </summary>
        /// <param name="accountid"></param>
		public void Delete(string accountid)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
                // Counts the SubjectContradistinguish_MasterAccess records for this account on the
                // same Transaction; any record at all blocks the delete.
                int count = new SubjectContradistinguish_MasterAccess(base.GetLoginData(), Transaction).GetSubjectContradistinguish_Masters(accountid).Count;
                if (count == 0)
                {
                    // The row is read before the delete so that ConnString is still available
                    // afterwards. If the row is missing, the delete affects no rows and throws
                    // System.Err.Delete before objBudget is used.
                    CtrlAccount objBudget = this.GetCtrlAccount(accountid);

                    GetDeleteCmd().Parameters[cAccountID_Parm].Value = accountid;
                    if (GetDeleteCmd().ExecuteNonQuery() <= 0)
                    {
                        throw new AppException("System.Err.Delete");
                    }
                    else
                    {
                        //同步删除数据库里对应的预算表项
                        LoginData objLogin = new LoginData();

                        objLogin.AccountDatabaseConnectionString = objBudget.ConnString;
                        // The account's own database is changed through a separate wrapper and
                        // transaction. That transaction commits before the outer
                        // Transaction.Commit, so a later rollback of the outer transaction does
                        // not undo it.
                        TransactionWrapper objTran = new TransactionWrapper(objBudget.ConnString, null);
                        try
                        {
                            objTran.Open();
                            objTran.Begin(IsolationLevel.Serializable);
                            (new BudgetAccountAccess(objLogin, objTran)).Delete();
                            objTran.Commit();
                        }
                        catch (Exception e)
                        {
                            objTran.RollBack();
                            throw e;
                        }
                        finally
                        { 
                            objTran.Close();
                        }
                    }
                }
                else
                {
                    // This exception is caught below and replaced with a message that names the
                    // account's server and data source.
                    throw new Exception("");
                }
				Transaction.Commit();
				
			}
            catch (Exception e)
			{
				//回滚
				Transaction.RollBack();
                // Any other failure than the blocking settings (the empty exception above) is
                // rethrown as it is.
                if (e.Message != "")
                    throw e;
                // After the rollback, the account is read again through a new access object built
                // with no transaction wrapper, to fill in the message.
                CtrlAccount objBudget = new CtrlAccountAccess(GetLoginData(), null).GetCtrlAccount(accountid);

                throw new Exception("您无法删除控制账套（服务器：" + objBudget.ServerCode + "，数据源：" + objBudget.DataSource + "），因为已经存在对该控制账套的相关设置！");
			}
			finally
			{
				//关闭事务
				Transaction.Close();
			}
		}
        /// <summary>
        /// Removes every row in one serializable transaction, without the
        /// SubjectContradistinguish_MasterAccess check or the BudgetAccountAccess cleanup that
        /// Delete(accountid) performs.
        /// </summary>
        public void Delete()
        {
            //建立事务
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                //执行删除
                GetDeleteAllCmd().ExecuteNonQuery();
                //提交
                Transaction.Commit();
            }
            catch (Exception e)
            {
                //回滚
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                //关闭事务
                Transaction.Close();
            }
        }


	}
}
