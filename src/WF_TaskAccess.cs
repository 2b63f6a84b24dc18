/*
 * Reads and writes BG_WF_Task rows as WF_Task objects through parameterized text SQL. It uses
 * lazily cached commands that are rebuilt when a SQL transaction has opened since they were made.
 * Reads bind each row with BindWF_Task, then fill TaskKeys and EntityKeys through WF_TaskKeyAccess
 * and WF_ActivityKeyAccess on the same Transaction. Update runs one serializable transaction. It
 * first validates the whole collection against the stored rows, using the string form of tStamp as
 * a concurrency token, then inserts or updates each task and saves its keys. Delete removes one
 * task and turns errors that mention BG_WF_Activity into a readable message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// WF_TaskAccess 的摘要说明。
	/// </summary>
	public class WF_TaskAccess:AccessBase
	{
        #region 参数定义
        private const string cTaskID_Parm="@cTaskID";
		private const string cTaskName_Parm="@cTaskName";
		private const string cObjID_Parm="@cObjID";
		private const string bIsStart_Parm="@bIsStart";
        private const string dStartTime_Parm = "@dStartTime";

        /// <summary>
        /// These are the column names BG_WF_Task rows are read by. tStamp has no matching parameter
        /// because the insert and update commands never write it.
        /// </summary>
        private const string cTaskID_Field="cTaskID";
		private const string cTaskName_Field="cTaskName";
		private const string cObjID_Field="cObjID";
		private const string bIsStart_Field="bIsStart";
        private const string dStartTime_Field = "dStartTime";
        private const string tStamp_Field = "tStamp";



        #endregion

        #region 命令定义

        private SqlCommand mLoadCmd;
		private SqlCommand GetLoadCmd()
		{
			// The cached command is kept while it already has a transaction or no SQL transaction
			// is open; otherwise Transaction.NewCommand builds a new one.
			if(this.mLoadCmd!=null && (mLoadCmd.Transaction!=null
				|| !this.Transaction.IsSqlTransactionExist))
				return this.mLoadCmd;
			mLoadCmd=Transaction.NewCommand();
			mLoadCmd.CommandType=CommandType.Text;
			string strSql ="SELECT ";
			strSql+="cTaskID,";
			strSql+="cTaskName,";
			strSql+="cObjID,";
			strSql+="bIsStart,";
            strSql += "dStartTime,";
            // tStamp is converted to money and then to nvarchar with style 2, so it arrives as a
            // string that ValidityData compares for equality.
            strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
            // Every column line ends with a comma, and Remove drops the last one before FROM is
            // appended, giving "... AS tStamp FROM BG_WF_Task ORDER BY cTaskName".
            strSql=strSql.Remove(strSql.Length-1,1)+" FROM BG_WF_Task ORDER BY cTaskName";
			mLoadCmd.CommandText=strSql;
			return this.mLoadCmd;
		}

        private SqlCommand mLoadByTaskIDCmd;
        private SqlCommand GetLoadCmd(string taskid)
        {
            // The test is written inverted but keeps the same rule: build when missing, or when a
            // SQL transaction is open and the cached command has none.
            if (this.mLoadByTaskIDCmd == null || (mLoadByTaskIDCmd.Transaction == null
                && this.Transaction.IsSqlTransactionExist))
            {
                string strSql = "SELECT ";
                strSql += "cTaskID,";
                strSql += "cTaskName,";
                strSql += "cObjID,";
                strSql += "bIsStart,";
                strSql += "dStartTime,";
                strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                strSql = strSql.Remove(strSql.Length - 1, 1) + " FROM BG_WF_Task WHERE cTaskID = @cTaskID ORDER BY cTaskID";
                mLoadByTaskIDCmd = Transaction.NewCommand();
                mLoadByTaskIDCmd.CommandType = CommandType.Text;
                mLoadByTaskIDCmd.CommandText = strSql;

                mLoadByTaskIDCmd.Parameters.Add(cTaskID_Parm, System.Data.SqlDbType.NVarChar, 36);
            }
            // The ID is set on every call, even when the cached command is returned, so Contains
            // and GetWF_Task always query the ID they were given.
            mLoadByTaskIDCmd.Parameters[cTaskID_Parm].Value = taskid;

            return this.mLoadByTaskIDCmd;
        }

        private SqlCommand mInsertCmd;
        private SqlCommand GetInsertCmd()
        {
            if (this.mInsertCmd != null && (mInsertCmd.Transaction != null
                || !this.Transaction.IsSqlTransactionExist))
                return this.mInsertCmd;
            mInsertCmd = Transaction.NewCommand();
            mInsertCmd.CommandType = CommandType.Text;
            string strSql = "INSERT INTO BG_WF_Task(";
            strSql += "cTaskID,";
            strSql += "cTaskName,";
            strSql += "cObjID,";
            strSql += "bIsStart,";
            strSql += "dStartTime,";
            // The same trailing-comma trim closes first the column list and then the VALUES list,
            // giving "INSERT INTO BG_WF_Task(cTaskID,...,dStartTime)
            // VALUES(@cTaskID,...,@dStartTime)".
            strSql = strSql.Remove(strSql.Length - 1, 1) + ") VALUES(";
            strSql += "@cTaskID,";
            strSql += "@cTaskName,";
            strSql += "@cObjID,";
            strSql += "@bIsStart,";
            strSql += "@dStartTime,";
            strSql = strSql.Remove(strSql.Length - 1, 1) + ")";
            mInsertCmd.CommandText = strSql;

            // Sizes are 36 for task IDs, 50 for names and 10 for object IDs. For these
            // variable-length types SqlClient cuts a longer input string to Size characters.
            mInsertCmd.Parameters.Add(cTaskID_Parm,System.Data.SqlDbType.NVarChar,36);
            mInsertCmd.Parameters.Add(cTaskName_Parm, System.Data.SqlDbType.NVarChar, 50);
            mInsertCmd.Parameters.Add(cObjID_Parm, System.Data.SqlDbType.NVarChar, 10);
            mInsertCmd.Parameters.Add(bIsStart_Parm,System.Data.SqlDbType.Bit);
            mInsertCmd.Parameters.Add(dStartTime_Parm, System.Data.SqlDbType.DateTime,16);

            return this.mInsertCmd;
        }

        private SqlCommand mDeleteCmd;
        private SqlCommand GetDeleteCmd()
        {
            if (this.mDeleteCmd != null && (mDeleteCmd.Transaction != null
                || !this.Transaction.IsSqlTransactionExist))
                return this.mDeleteCmd;
            mDeleteCmd = Transaction.NewCommand();
            mDeleteCmd.CommandType = CommandType.Text;
            mDeleteCmd.CommandText="DELETE FROM BG_WF_Task WHERE cTaskID = @cTaskID";

            mDeleteCmd.Parameters.Add(cTaskID_Parm, System.Data.SqlDbType.NVarChar, 36);

            return this.mDeleteCmd;
        }

        private SqlCommand mUpdateCmd;
        private SqlCommand GetUpdateCmd()
        {
            if (this.mUpdateCmd != null && (mUpdateCmd.Transaction != null
                || !this.Transaction.IsSqlTransactionExist))
                return this.mUpdateCmd;
            mUpdateCmd = Transaction.NewCommand();
            mUpdateCmd.CommandType = CommandType.Text;
            string strSql = "UPDATE BG_WF_Task SET ";

            strSql += "cTaskName = @cTaskName,";
            strSql += "cObjID = @cObjID,";
            strSql += "bIsStart = @bIsStart,";
            strSql += "dStartTime = @dStartTime,";
            // Rows are matched by cTaskID alone, with no tStamp test, so stale edits are caught
            // only by ValidityData before this runs.
            strSql = strSql.Remove(strSql.Length - 1, 1) + " WHERE cTaskID = @cTaskID";

            mUpdateCmd.CommandText=strSql;

            mUpdateCmd.Parameters.Add(cTaskID_Parm, System.Data.SqlDbType.NVarChar, 36);
            mUpdateCmd.Parameters.Add(cTaskName_Parm, System.Data.SqlDbType.NVarChar, 50);
            mUpdateCmd.Parameters.Add(cObjID_Parm, System.Data.SqlDbType.NVarChar, 10);
            mUpdateCmd.Parameters.Add(bIsStart_Parm, System.Data.SqlDbType.Bit);
            mUpdateCmd.Parameters.Add(dStartTime_Parm, System.Data.SqlDbType.DateTime,16);

            return this.mUpdateCmd;
        }

        #endregion
        #region 构造函数
        public WF_TaskAccess(LoginData objLogin, TransactionWrapper objTrans):
			base(objLogin,objTrans)
		{}
		#endregion
        #region Private Method
        /// <summary>
        /// Only dStartTime is checked for DBNull; when it is null, StartTime keeps WF_Task's
        /// default. A DBNull in bIsStart makes Convert.ToBoolean throw.
        /// </summary>
        private WF_Task BindWF_Task(SqlDataReader dr)
        {
            WF_Task wftask = new WF_Task();

            wftask.TaskID = Convert.ToString(dr[cTaskID_Field]);
            wftask.TaskName = Convert.ToString(dr[cTaskName_Field]);
            wftask.ObjID = Convert.ToString(dr[cObjID_Field]);
            wftask.IsStart = Convert.ToBoolean(dr[bIsStart_Field]);
            if(dr[dStartTime_Field]!=System.DBNull.Value)
                wftask.StartTime = Convert.ToDateTime(dr[dStartTime_Field]);
            wftask.Stamp = Convert.ToString(dr[tStamp_Field]);
            return wftask;
        }
        #endregion
        #region Transaction Method

        /// <summary>
        /// 读取指定任务数据
        /// </summary>
        /// <param name="taskid">编号</param>
        /// <returns>WF_Task</returns>
        public WF_Task GetWF_Task(string taskid)
        {
            try
            {
                Transaction.Open();
                SqlDataReader dr = this.GetLoadCmd(taskid).ExecuteReader();

                if (dr.Read())
                {
                    WF_Task task = BindWF_Task(dr);
                    // The reader is closed before the key lists load. The child accessors run on
                    // this.Transaction, and SqlClient refuses a new command on a connection that
                    // still has an open reader.
                    dr.Close();
                    task.TaskKeys = new WF_TaskKeyAccess(this.GetLoginData(), this.Transaction).GetWF_TaskKeys(task.TaskID);
                    task.EntityKeys = new WF_ActivityKeyAccess(this.GetLoginData(), this.Transaction).GetWF_ActivityKeys(task.TaskID);
                    return task;
                }
                else
                {
                    dr.Close();
                    // A missing task gives null rather than an exception.
                    return null;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// 是否存在此数据
        /// </summary>
        /// <param name="taskid">编号</param>
        /// <returns>true:存在 false:不存在</returns>
        public bool Contains(string taskid)
        {
            try
            {
                Transaction.Open();
                SqlDataReader dr = this.GetLoadCmd(taskid).ExecuteReader();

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
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// 判断是否有扩展活动存在
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public bool IsHasActivity(string taskid)
        {
            try
            {
                Transaction.Open();
                // This command is built fresh on every call and not cached, so it always matches
                // the current transaction state. CommandType stays at its default, Text.
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select count(*) from bg_wf_activity where ctaskid= @cTaskID";
                cmd.Parameters.Add(cTaskID_Parm, System.Data.SqlDbType.NVarChar, 36);
                cmd.Parameters[cTaskID_Parm].Value = taskid;
                // Convert.ToInt16 limits the count to 32767; a larger count raises
                // OverflowException instead of returning true.
                if (Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 读取多个数据
        /// </summary>
        /// <returns>WF_TaskCollection</returns>
        public WF_TaskCollection GetWF_Tasks()
        {
            try
            {
                Transaction.Open();
                WF_TaskCollection wftasks = new WF_TaskCollection();
                // Rows come ordered by cTaskName and are all read before the reader closes. Each
                // task then costs two further queries for its keys.
                SqlDataReader dr = this.GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    wftasks.Add(BindWF_Task(dr));
                }
                dr.Close();
                foreach (WF_Task task in wftasks)
                {
                    task.TaskKeys = new WF_TaskKeyAccess(this.GetLoginData(), this.Transaction).GetWF_TaskKeys(task.TaskID);
                    task.EntityKeys = new WF_ActivityKeyAccess(this.GetLoginData(), this.Transaction).GetWF_ActivityKeys(task.TaskID);
                }
                return wftasks;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 数据检查
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        private bool ValidityData(WF_TaskCollection objs)
        {
            // Update calls this after Begin(Serializable), so the stored rows are read through
            // that transaction's commands.
            WF_TaskCollection dbobjs = GetWF_Tasks();
            foreach (WF_Task wftask in objs)
            {
                // An empty Stamp marks a task that was never loaded from the database. If its ID
                // is already stored, another user inserted it first and System.Err.Insert is
                // thrown.
                if (wftask.Stamp.ToString() == "")
                {//为新增加的数据
                    if (dbobjs.Contains(wftask.TaskID))
                    {
                        throw new AppException("System.Err.Insert", new string[0]);
                    }
                }
                else
                {
                    if (dbobjs.Contains(wftask.TaskID))
                    {//是否修改
                        // Example: a task loaded with stamp S, whose stored row another user has
                        // since saved, now differs from the stored stamp, so System.Err.Update is
                        // thrown.
                        if (wftask.Stamp != dbobjs[wftask.TaskID].Stamp)
                        {
                            throw new AppException("System.Err.Update", new string[0]);
                        }
                    }
                    else
                    {
                        // A task that had a stamp but is no longer stored is treated as new.
                        // Clearing Stamp makes Update insert it rather than update a missing row.
                        wftask.Stamp = "";
                    }
                }
                //检查数据是否有重名
                foreach (WF_Task dbwftask in dbobjs)
                {
                    // Names are compared only with stored rows of another ID. Keeping a task's own
                    // name passes, and two tasks in objs that share a new name are not compared
                    // with each other.
                    if ((wftask.TaskName == dbwftask.TaskName) && (wftask.TaskID != dbwftask.TaskID))
                    {
                        throw new AppException("已经存在名称为[" + wftask.TaskName + "]的流程", 9999);
                    }
                }
            }
            // The method either returns true or throws, so Update ignores the result and relies on
            // the exception to reach its rollback.
            return true;
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="objs">WF_TaskCollection</param>
        public void Update(WF_TaskCollection objs)
        {
            Transaction.Open();
            // Validation and every task and key write share this serializable transaction, so the
            // whole collection commits or rolls back as one unit.
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                ValidityData(objs);
                foreach (WF_Task wftask in objs)
                {
                    // Stamp is read after ValidityData, which may have cleared it, so a task
                    // removed elsewhere is inserted again here.
                    if (wftask.Stamp != "")
                    {
                        this.GetUpdateCmd().Parameters[cTaskID_Parm].Value = wftask.TaskID;
                        this.GetUpdateCmd().Parameters[cTaskName_Parm].Value = wftask.TaskName;
                        this.GetUpdateCmd().Parameters[cObjID_Parm].Value = wftask.ObjID;
                        this.GetUpdateCmd().Parameters[bIsStart_Parm].Value = wftask.IsStart;
                        this.GetUpdateCmd().Parameters[dStartTime_Parm].Value = wftask.StartTime;
                        this.GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        this.GetInsertCmd().Parameters[cTaskID_Parm].Value = wftask.TaskID;
                        this.GetInsertCmd().Parameters[cTaskName_Parm].Value = wftask.TaskName;
                        this.GetInsertCmd().Parameters[cObjID_Parm].Value = wftask.ObjID;
                        this.GetInsertCmd().Parameters[bIsStart_Parm].Value = wftask.IsStart;
                        this.GetInsertCmd().Parameters[dStartTime_Parm].Value = wftask.StartTime;
                        this.GetInsertCmd().ExecuteNonQuery();
                    }
                    // Key lists are saved through the same Transaction right after each task row,
                    // so they are part of the same commit or rollback.
                    new WF_TaskKeyAccess(this.GetLoginData(), this.Transaction).Update(wftask.TaskKeys);
                    new WF_ActivityKeyAccess(this.GetLoginData(), this.Transaction).Update(wftask.EntityKeys);
                }
                Transaction.Commit();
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

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="taskid">编号</param>
        public void Delete(string taskid)
        {
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                this.GetDeleteCmd().Parameters[cTaskID_Parm].Value = taskid;
                // Zero rows means the ID was not found. The AppException thrown here lands in this
                // method's own catch, which rolls back and rethrows it.
                if (this.GetDeleteCmd().ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete", new string[0]);
                }
                Transaction.Commit();
            }
            catch (Exception exp)
            {
                Transaction.RollBack();
                // Any failure whose message contains BG_WF_Activity is replaced by code 9999 and a
                // message asking the user to delete the extended activity information first.
                if (exp.Message.IndexOf("BG_WF_Activity") >= 0)
                {
                    throw new AppException("该流程定义了扩展活动信息，请先删除扩展活动信息！", 9999);
                }
                else
                {
                    throw exp;
                }
            }
            finally
            {
                Transaction.Close();
            }
        }

        #endregion
    }
}
