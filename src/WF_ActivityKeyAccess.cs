/*
 * Loads and saves the menu keys of workflow tasks kept in BG_WF_ActivityKey, one row per key,
 * ordered by iIndex. Commands are built lazily and cached, and are rebuilt when a transaction
 * exists but the cached command was created without one. Reading a task returns its keys in a
 * collection tagged with the task ID. Saving replaces all rows of that task by deleting them and
 * then inserting the collection's items inside a Serializable transaction.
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
    /// 工作流活动菜单项访问类
    /// </summary>
    public class WF_ActivityKeyAccess : AccessBase
    {
        #region private variable
        private const string cTaskID_Parm = "@cTaskID";
        private const string cKey_Parm = "@cKey";
        private const string cView_Parm = "@cView";
        private const string bIsMustKey_Parm = "@bIsMustKey";
        private const string bIsDynamicCreate_Parm = "@bIsDynamicCreate";

        /// <summary>
        /// Column names read by BindWF_ActivityKey; tStamp is the alias of the converted row
        /// version.
        /// </summary>
        private const string cTaskID_Field = "cTaskID";
        private const string cKey_Field = "cKey";
        private const string cView_Field = "cView";
        private const string bIsMustKey_Field = "bIsMustKey";
        private const string bIsDynamicCreate_Field = "bIsDynamicCreate";
        private const string tStamp_Field = "tStamp";


        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByTaskIDCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mUpdateCmd;

        /// <summary>
        /// 取得装载命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetLoadCmd()
        {
            // A command built without a transaction is rebuilt once the wrapper has one; otherwise
            // the cached command is returned.
            if (this.mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mLoadCmd = Transaction.NewCommand();
                this.mLoadCmd.CommandType = CommandType.Text;

                String strSql = "SELECT ";
                strSql += "cTaskID,";
                strSql += "cKey,";
                strSql += "cView,";
                strSql += "bIsMustKey,";
                strSql += "bIsDynamicCreate,iIndex,";
                strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                // The trailing comma is removed before FROM. Rows come back sorted by iIndex, so
                // the collection keeps menu order.
                strSql = strSql.Remove(strSql.Length - 1, 1) + " FROM BG_WF_ActivityKey ORDER BY iIndex";

                this.mLoadCmd.CommandText = strSql;
            }
            return this.mLoadCmd;
        }

        /// <summary>
        /// 取得装载命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetLoadCmd(String taskid)
        {
            if (this.mLoadByTaskIDCmd == null || mLoadByTaskIDCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                String strSql = "SELECT ";
                strSql += "cTaskID,";
                strSql += "cKey,";
                strSql += "cView,";
                strSql += "bIsMustKey,";
                strSql += "bIsDynamicCreate,iIndex,";
                strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                strSql = strSql.Remove(strSql.Length - 1, 1) + " FROM BG_WF_ActivityKey WHERE cTaskID = @cTaskID ORDER BY iIndex";

                this.mLoadByTaskIDCmd = Transaction.NewCommand();
                this.mLoadByTaskIDCmd.CommandType = CommandType.Text;
                this.mLoadByTaskIDCmd.CommandText = strSql;

                this.mLoadByTaskIDCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
            }
            // The value is bound on every call, so a reused command always filters on the current
            // taskid.
            mLoadByTaskIDCmd.Parameters[cTaskID_Parm].Value = taskid;
            return this.mLoadByTaskIDCmd;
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

                String strSql = "INSERT INTO BG_WF_ActivityKey(";
                strSql += "cTaskID,";
                strSql += "cKey,";
                strSql += "cView,";
                strSql += "bIsMustKey,";
                strSql += "bIsDynamicCreate,iIndex,";
                // The column list and the value list are built the same way, each losing its final
                // comma before the closing parenthesis.
                strSql = strSql.Remove(strSql.Length - 1, 1) + ") VALUES(";
                strSql += "@cTaskID,";
                strSql += "@cKey,";
                strSql += "@cView,";
                strSql += "@bIsMustKey,";
                strSql += "@bIsDynamicCreate,@iIndex,";
                strSql = strSql.Remove(strSql.Length - 1, 1) + ")";

                this.mInsertCmd.CommandText = strSql;

                this.mInsertCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
                this.mInsertCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
                this.mInsertCmd.Parameters.Add(cView_Parm, SqlDbType.NVarChar, 1000);
                // bIsMustKey and bIsDynamicCreate are sent as bit, so the bool values map to 0 or
                // 1.
                this.mInsertCmd.Parameters.Add(bIsMustKey_Parm, SqlDbType.Bit);
                this.mInsertCmd.Parameters.Add(bIsDynamicCreate_Parm, SqlDbType.Bit);
                this.mInsertCmd.Parameters.Add("@iIndex", SqlDbType.Int);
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

                // Removes every key row of the task, not a single key; zero matching rows is not
                // treated as an error here.
                this.mDeleteCmd.CommandText = "DELETE FROM BG_WF_ActivityKey WHERE cTaskID = @cTaskID";
                this.mDeleteCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
            }
            return this.mDeleteCmd;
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

                String strSql = "UPDATE BG_WF_ActivityKey SET ";
                strSql += "cKey = @cKey,";
                strSql += "cView = @cView,";
                strSql += "bIsMustKey = @bIsMustKey,";
                strSql += "bIsDynamicCreate = @bIsDynamicCreate,";
                strSql += "iIndex = @iIndex,";
                strSql = strSql.Remove(strSql.Length - 1, 1) + " WHERE cTaskID = @cTaskID";

                this.mUpdateCmd.CommandText = strSql;

                this.mUpdateCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
                this.mUpdateCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
                this.mUpdateCmd.Parameters.Add(cView_Parm, SqlDbType.NVarChar, 1000);
                this.mUpdateCmd.Parameters.Add(bIsMustKey_Parm, SqlDbType.Bit);
                this.mUpdateCmd.Parameters.Add(bIsDynamicCreate_Parm, SqlDbType.Bit);

            }
            return this.mUpdateCmd;
        }
        #endregion

        #region construct
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="objLogin">用户标志</param>
        public WF_ActivityKeyAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }
        #endregion

        #region private method
        /// <summary>
        /// 实例化一个新的BG_WF_ActivityKey实体对象
        /// </summary>
        /// <param name="dr">SqlDataReader</param>
        /// <returns>BO.BG_WF_ActivityKey</returns>
        private WF_ActivityKey BindWF_ActivityKey(SqlDataReader dr)
        {
            // Convert.ToString turns DBNull into empty text for the string columns. Index uses
            // Convert.ToInt16, which throws OverflowException for iIndex values outside -32768 to
            // 32767.
            WF_ActivityKey objWF_ActivityKey = new WF_ActivityKey();

            objWF_ActivityKey.TaskID = System.Convert.ToString(dr[cTaskID_Field]);
            objWF_ActivityKey.Key = System.Convert.ToString(dr[cKey_Field]);
            objWF_ActivityKey.View = System.Convert.ToString(dr[cView_Field]);
            objWF_ActivityKey.IsMustKey = System.Convert.ToBoolean(dr[bIsMustKey_Field]);
            objWF_ActivityKey.IsDynamicCreate = System.Convert.ToBoolean(dr[bIsDynamicCreate_Field]);
            objWF_ActivityKey.Stamp = System.Convert.ToString(dr[tStamp_Field]);
            objWF_ActivityKey.Index = System.Convert.ToInt16(dr["iIndex"]);
            return objWF_ActivityKey;
        }
        #endregion

        #region public method
        /// <summary>
        /// 得到一般按钮按钮
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <returns>BO.WF_ActivityKeyCollection</returns>
        public WF_ActivityKeyCollection GetWF_ActivityKeys(string taskID)
        {
            try
            {
                Transaction.Open();                
                // The collection is created with taskID, so it carries the task even when no rows
                // match and it comes back empty.
                WF_ActivityKeyCollection objWF_BgButtons = new WF_ActivityKeyCollection(taskID);

                SqlDataReader dr = this.GetLoadCmd(taskID).ExecuteReader();

                while (dr.Read())
                {
                    objWF_BgButtons.Add(this.BindWF_ActivityKey(dr));
                }

                dr.Close();

                return objWF_BgButtons;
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
        /// 更新WF_ActivityKeys
        /// </summary>
        /// <param name="objs">WF_ActivityKeyCollection</param>
        public void Update(WF_ActivityKeyCollection objs)
        {
            this.Transaction.Open();
            // The delete and the inserts run after this Serializable transaction begins. An
            // exception in any of them reaches the catch, which rolls the transaction back.
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // All existing keys of objs.TaskID are removed first, so the saved set becomes
                // exactly the collection's items; an empty collection clears the task.
                Delete(objs.TaskID);

                #region add
                foreach (WF_ActivityKey o in objs)
                {
                    // Each row takes its TaskID from the item itself, not from objs.TaskID.
                    // GetInsertCmd returns the same cached command on every call, so all values
                    // are bound before ExecuteNonQuery.
                    GetInsertCmd().Parameters[cTaskID_Parm].Value = o.TaskID;
                    GetInsertCmd().Parameters[cKey_Parm].Value = o.Key;
                    GetInsertCmd().Parameters[cView_Parm].Value = o.View;
                    GetInsertCmd().Parameters[bIsMustKey_Parm].Value = o.IsMustKey;
                    GetInsertCmd().Parameters[bIsDynamicCreate_Parm].Value = o.IsDynamicCreate;
                    GetInsertCmd().Parameters["@iIndex"].Value = o.Index;
                    GetInsertCmd().ExecuteNonQuery();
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
        /// 删除WF_ActivityKeys
        /// </summary>
        /// <param name="taskid">任务ID</param>
        /// <returns>void</returns>
        public void Delete(String taskid)
        {
            // Opens and begins its own Serializable transaction, committing on success and rolling
            // back on any exception.
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                this.GetDeleteCmd().Parameters[cTaskID_Parm].Value = taskid;
                this.GetDeleteCmd().ExecuteNonQuery();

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
        #endregion
    }
}
