/*
 * Loads and saves the BG_MoneyAuth rows of MoneyAuthData through stored procedures and one
 * SqlDataAdapter. Each command is built lazily and cached. It is rebuilt when a SQL transaction is
 * open but the cached command was made without one, and GetAdapter reattaches the current commands
 * on every call. UpdateMoneyAuthData first checks that each keyed row the caller holds still
 * exists, then empties the table and writes the whole DataSet back as inserts and updates in one
 * transaction. DeleteMoneyAuthData removes a single row by key and reports a miss through
 * ShareString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using System.Collections;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 金额权限数据访问类
    /// </summary>
    public class MoneyAuthAccess : AccessBase
    {     

        #region  command 
        private SqlCommand mLoadCmd;
        private SqlCommand GetLoadCmd()
        {
            // The cached command is reused while it already carries a transaction or no SQL
            // transaction is open. One made before Begin is replaced, since SqlClient refuses to
            // run a command with no Transaction on a connection that has a pending local
            // transaction.
            if (this.mLoadCmd != null && (mLoadCmd.Transaction != null
                || !this.Transaction.IsSqlTransactionExist))
                return this.mLoadCmd;
            this.mLoadCmd = Transaction.NewCommand();
            string strSQL;
            strSQL = "[bg_ctrl_loadmoneyauth]";
            mLoadCmd.CommandText = strSQL;
            mLoadCmd.CommandType = CommandType.StoredProcedure;

            return this.mLoadCmd;
        }

        private SqlCommand mUpdateCmd = null;
        private SqlCommand GetUpdateCmd()
        {
            // Like the load command, this one is rebuilt once a SQL transaction has opened after
            // it was made.
            if (this.mUpdateCmd != null && (mUpdateCmd.Transaction != null
                || !this.Transaction.IsSqlTransactionExist))
                return this.mUpdateCmd;
            this.mUpdateCmd = Transaction.NewCommand();

            string strSQL = "[BG_Ctrl_UpdateMoneyAuth]";
            mUpdateCmd.CommandText = strSQL;
            mUpdateCmd.CommandType = System.Data.CommandType.StoredProcedure;

            // The key goes in as a uniqueidentifier bound to cAuthID, together with the four value
            // columns, so the adapter hands each Modified row's key and current values to the
            // procedure.
            mUpdateCmd.Parameters.Add(AuthID_Parm, System.Data.SqlDbType.UniqueIdentifier);
            mUpdateCmd.Parameters[AuthID_Parm].SourceColumn = "cAuthID";
            mUpdateCmd.Parameters.Add(UserCode_Parm, System.Data.SqlDbType.VarChar, 20, "cUserCode");
            mUpdateCmd.Parameters.Add(ItemCode_Parm, System.Data.SqlDbType.VarChar, 20, "cItemCode");
            mUpdateCmd.Parameters.Add(Money_Parm, System.Data.SqlDbType.Decimal, 13, "fMoney");
            mUpdateCmd.Parameters.Add(IsGroup_Parm, System.Data.SqlDbType.Bit);
            mUpdateCmd.Parameters[IsGroup_Parm].SourceColumn = "bIsGroup";

            return this.mUpdateCmd;
        }

        //将全部字段定义成参数
        private SqlCommand mInsertCmd = null;
        /// <summary>
        /// The insert has no key parameter, and the rows sent here are the ones whose cAuthID is
        /// DBNull, so no cAuthID value is passed for them.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if (this.mInsertCmd != null && (mInsertCmd.Transaction != null
                || !this.Transaction.IsSqlTransactionExist))
                return mInsertCmd;

            this.mInsertCmd = Transaction.NewCommand();
            this.mInsertCmd.CommandType = CommandType.StoredProcedure;
            this.mInsertCmd.CommandText = "[BG_Ctrl_InsertMoneyAuth]";
            mInsertCmd.Parameters.Add(UserCode_Parm, System.Data.SqlDbType.VarChar, 20, "cUserCode");
            mInsertCmd.Parameters.Add(ItemCode_Parm, System.Data.SqlDbType.VarChar, 20, "cItemCode");
            mInsertCmd.Parameters.Add(Money_Parm, System.Data.SqlDbType.Decimal, 13, "fMoney");
            mInsertCmd.Parameters.Add(IsGroup_Parm, System.Data.SqlDbType.Bit, 1, "bIsGroup");

            return mInsertCmd;
        }

        private SqlCommand mDeleteCmd=null;
        private SqlCommand GetDeleteCmd()
        {
            if (this.mDeleteCmd != null && (mDeleteCmd.Transaction != null
                || !this.Transaction.IsSqlTransactionExist))
                return mDeleteCmd;

            this.mDeleteCmd = Transaction.NewCommand();
            this.mDeleteCmd.CommandType = CommandType.StoredProcedure;
            this.mDeleteCmd.CommandText = "[BG_Ctrl_DeleteMoneyAuth]";
            // After UpdateMoneyAuthData calls AcceptChanges no row is Deleted, so the adapter
            // never sends this command there; only DeleteMoneyAuthData runs it, setting the value
            // by hand.
            this.mDeleteCmd.Parameters.Add(AuthID_Parm, System.Data.SqlDbType.VarChar, 50,"cAuthID");

            return this.mDeleteCmd;
        }

        private SqlDataAdapter mAdapter = null;
        /// <summary>
        /// The adapter is created once, with "Table" mapped to BG_MoneyAuth so that Fill loads into
        /// that table name. The four commands are reassigned on every call because any of them may
        /// have just been rebuilt for a new transaction.
        /// </summary>
        private SqlDataAdapter GetAdapter()
        {
            if (this.mAdapter == null)
            {
                this.mAdapter = new SqlDataAdapter();
                mAdapter.TableMappings.Add("Table", "BG_MoneyAuth");
            }
            mAdapter.SelectCommand = GetLoadCmd();
            mAdapter.UpdateCommand = GetUpdateCmd();
            mAdapter.DeleteCommand = GetDeleteCmd();
            mAdapter.InsertCommand = GetInsertCmd();

            return mAdapter;
        }
        #endregion
        #region 参数定义

        private const string AuthID_Parm = "@cAuthID";   //金额权限编码
        private const string UserCode_Parm = "@cUserCode"; //用户代码
        private const string ItemCode_Parm = "@cItemCode";//指标编号
        private const string Money_Parm = "@fMoney";     //金额
        private const string IsGroup_Parm = "@bIsGroup"; //是否集团管理员
        #endregion
        #region 构造函数
        public MoneyAuthAccess(LoginData objLogin, TransactionWrapper objTrans) :
            base(objLogin, objTrans)
        { }
        #endregion
        #region Transaction Method
        /// <summary>
        /// 取得对象
        /// </summary>
        /// <returns></returns>
        public MoneyAuthData GetMoneyAuthData()
        {
            // No Begin is called here, so the fill runs without a transaction.
            Transaction.Open();
            try
            {
                MoneyAuthData data = new MoneyAuthData();
                GetAdapter().Fill(data);
                Transaction.Close();
                return data;
            }
            catch (Exception exp)
            {
                Transaction.Close();
                throw exp;
            }

        }
       /// <summary>
       /// 获取唯一标识
       /// </summary>
       /// <param name="row"></param>
       /// <returns></returns>
        private string GetKey(DataRow row)
        {            
            // A DBNull key yields an empty string here.
            string strKey = row["cAuthID"].ToString() ;
            return strKey;
        }
        /// <summary>
        /// 数据完整性校验
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool ValidityCheck(MoneyAuthData data)
        {
            // Reads the stored rows into a separate DataSet after the caller's Begin, so the check
            // sees the state that the later wipe and rewrite act on.
            MoneyAuthData DBData = new MoneyAuthData();

            GetAdapter().Fill(DBData);
            Hashtable dt = new Hashtable();
            foreach (DataRow row in DBData.Tables[0].Rows)
            {
                // A second stored row with the same cAuthID makes Hashtable.Add throw
                // ArgumentException.
                dt.Add(GetKey(row), row);
            }

            foreach (DataRow row in data.Tables[0].Rows)
            {//新增的记录，不需要验证
                // A Deleted row's current values cannot be read, so it is skipped before
                // row["cAuthID"] is touched.
                if (row.RowState == DataRowState.Deleted)
                    continue;
                // Example: a row loaded earlier with key K, which another user has since removed,
                // is missing from dt. The method then sets ShareString and returns false, and the
                // caller rolls back without writing.
                if (row["cAuthID"].ToString() != "")
                {
                    if (!dt.ContainsKey(GetKey(row)))
                    {
                        this.ShareString = "记录已经被其他人修改或删除";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool UpdateMoneyAuthData(MoneyAuthData data)
        {
            Transaction.Open();
            Transaction.Begin();
            try
            {
                if (!ValidityCheck(data))
                {///数据完整性检查
                    Transaction.RollBack();
                    return false;
                }
                //------------删除原有数据--------------------//
                string MyString = "delete from bg_MoneyAuth";
                // Empties the whole table, not just the caller's rows. Because this runs inside
                // the transaction, a later failure restores the rows on rollback.
                SqlCommand StrCommd = Transaction.NewCommand();
                StrCommd.CommandText = MyString;
                StrCommd.CommandType = System.Data.CommandType.Text;
                StrCommd.ExecuteNonQuery();
                // AcceptChanges drops the rows marked Deleted and makes the rest Unchanged.
                // SetAdded and SetModified need that state and throw on rows that are already
                // Added or Modified.
                data.AcceptChanges();
                foreach (DataRow row in data.Tables[0].Rows)
                {
                    // Keyless rows go to the insert procedure and keyed rows to the update
                    // procedure, so the full set is written back after the wipe.
                    if (row["cAuthID"] == DBNull.Value)
                        row.SetAdded();
                    else
                        row.SetModified();
                }
                //----------------更新----------------------//
                GetAdapter().Update(data);
                Transaction.Commit();
                return true;
            }
            catch (Exception exp)
            {
                Transaction.RollBack();
                throw exp;
            }finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public bool DeleteMoneyAuthData(string sAuthId)
        {
            Transaction.Open();
            Transaction.Begin();
            try
            {
                //设置参数
                GetDeleteCmd().Parameters[AuthID_Parm].Value = sAuthId;
                // Zero affected rows means the key was not found, and the call reports a
                // concurrency failure. The value set on the line above only reaches SQL if this
                // second GetDeleteCmd call returns the same command, which the cache test does
                // once that command carries the transaction.
                if (GetDeleteCmd().ExecuteNonQuery() == 0)
                {
                    Transaction.RollBack();  
                    ShareString = "删除失败，并发错误"; 
                    return false;
                }

                Transaction.Commit();
                return true;
            }
            catch (Exception exp)
            {
                Transaction.RollBack();
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion
    }
}
