/*
 * Stores fetch-job plans in BG_FetchJobs, with their item codes in BG_FetchJobsItem, and keeps a
 * SQL Server Agent job in msdb for each plan by name. Every public method opens the inherited
 * Transaction, builds its commands through it and closes it in finally. Write methods also call
 * Begin, then Commit on success or RollBack when a step throws. Saving a plan first rebuilds its
 * Agent job (delete, add job, add step, schedule, register server) and then replaces the plan
 * rows, using the tStamp text as a concurrency check. Reads bind rows to FetchJobData and then ask
 * msdb whether the named job is enabled or missing.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Utility;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Data access for fetch-job plans, built on AccessBase, which supplies the Transaction and
    /// ShareString members used throughout.
    /// </summary>
    public class FetchJobAccess : AccessBase
    {

        #region 数据库表名和字段名
        /// <summary>
        /// Column names used as indexers on SqlDataReader when binding a BG_FetchJobs row; they
        /// must match the aliases produced by selectCmd.
        /// </summary>
        private const string cJobID_Field = "cJobID";
        private const string cPlanID_Field = "cPlanID";
        private const string cPlanName_Field = "cPlanName";
        private const string iBeginPeriod_Field = "iBeginPeriod";
        private const string iEndPeriod_Field = "iEndPeriod";
        private const string iFrequency_Field = "iFrequency";
        private const string iSpace_Field = "iSpace";
        private const string iLocation_Field = "iLocation";
        private const string cUserName_Field = "cUserName";
        private const string dPlanDate_Field = "dPlanDate";
        private const string dStartup_Field = "dStartup";
        private const string tStamp_Field = "tStamp";
        private const string cRID_Field = "cRID";

        /// <summary>
        /// Column read from BG_FetchJobsItem rows when collecting a plan's item codes.
        /// </summary>
        private const string cItemCode_Field = "cItemCode";

        #endregion

        #region 字段
        /// <summary>
        /// Login context kept from the constructor; its AccountID and YearID are passed to every
        /// FetchJobData built by BindFetchJobData.
        /// </summary>
        private LoginData mLogin;
        /// <summary>
        /// These command fields are overwritten on every call to their builder method, so each
        /// holds only the most recently built command.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mSelectPlanCmd;
        private SqlCommand mSelectItemsCmd;
        #endregion

        #region SQL
        #region 查询所有
        /// <summary>
        /// Shared column list without a FROM clause. tStamp is turned into text by converting it to
        /// money and then to nvarchar with style 2, and that text is what the update and delete
        /// paths later compare against.
        /// </summary>
        private const string selectCmd = "select cJobID,cPlanID,cPlanName,iBeginPeriod,iEndPeriod,iFrequency,iSpace,iLocation,cUserName,dPlanDate,dStartup,CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp";
        #endregion
        #region 查询所有

        /// <summary>
        /// Builds the query that lists every plan ordered by dPlanDate; a new command is taken from
        /// Transaction on each call.
        /// </summary>
        private SqlCommand GetLoadCmd()
        {
            mLoadCmd = Transaction.NewCommand();
            mLoadCmd.CommandType = CommandType.Text;
            string sqlCmd = selectCmd + " from BG_FetchJobs order by dPlanDate";

            mLoadCmd.CommandText = sqlCmd;
            return mLoadCmd;
        }
        #endregion

        #region  根据方案ID查询

        /// <summary>
        /// Selects the plans with a given cPlanID; a null id is sent as an empty string, which then
        /// matches only rows whose cPlanID is empty.
        /// </summary>
        private SqlCommand GetLoadPlanCmdbyPlanID(string planID)
        {
            mSelectPlanCmd = Transaction.NewCommand();
            mSelectPlanCmd.CommandType = CommandType.Text;
            string sqlCmd = selectCmd + " from BG_FetchJobs where cPlanID = @PlanID order by dPlanDate";

            mSelectPlanCmd.CommandText = sqlCmd;
            mSelectPlanCmd.Parameters.AddWithValue("@PlanID", planID ?? string.Empty);
            return mSelectPlanCmd;
        }
        #endregion
        #region 根据方案名查询

        /// <summary>
        /// Same query shape as the id lookup but filtered on cPlanName; IsPlanNameExist only checks
        /// whether it returns any row.
        /// </summary>
        private SqlCommand GetLoadPlanCmdbyPlanName(string planName)
        {
            mSelectPlanCmd = Transaction.NewCommand();
            mSelectPlanCmd.CommandType = CommandType.Text;
            string sqlCmd = selectCmd + " from BG_FetchJobs where cPlanName = @PlanName order by dPlanDate";

            mSelectPlanCmd.CommandText = sqlCmd;
            mSelectPlanCmd.Parameters.AddWithValue("@PlanName", planName ?? string.Empty);
            return mSelectPlanCmd;
        }
        #endregion

        #region 根据方案ID查询，通用控件历史例子ID
        /// <summary>
        /// Selects every item row of a plan ordered by cItemCode; GetFetchPlanDataByPlanID reads
        /// only the cItemCode column from it.
        /// </summary>
        private SqlCommand GetLoadItemsCmdbyPlanID(string planID)
        {
            mSelectItemsCmd = Transaction.NewCommand();
            mSelectItemsCmd.CommandType = CommandType.Text;
            string sqlCmd = "select * from BG_FetchJobsItem ";
            sqlCmd += " where cPlanID = @PlanID order by cItemCode";
            mSelectItemsCmd.CommandText = sqlCmd;
            mSelectItemsCmd.Parameters.AddWithValue("@PlanID", planID ?? string.Empty);
            return mSelectItemsCmd;
        }
        #endregion
        #endregion

        #region 构造函数
        /// <summary>
        /// The base class receives the login and transaction wrapper; the login is also kept
        /// locally for binding.
        /// </summary>
        public FetchJobAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
            mLogin = objLogin;
        }
        #endregion

        #region 方法
        #region 填充BO的方法

        /// <summary>
        /// Maps the current reader row to a new FetchJobData. The reader must already be positioned
        /// by Read, and every column named here must be present in the row, which selectCmd
        /// guarantees.
        /// </summary>
        private FetchJobData BindFetchJobData(SqlDataReader dr)
        {
            FetchJobData data = new FetchJobData(mLogin.AccountID, mLogin.YearID);
            data.JobID = Convert.ToString(dr[cJobID_Field]);
            data.PlanID = Convert.ToString(dr[cPlanID_Field]);
            data.PlanName = Convert.ToString(dr[cPlanName_Field]);

            // Integer columns go through ConvertToInt16 and are then widened to int, so each
            // stored value has to fit in a 16-bit integer.
            data.BeginPeriod = (int)DataTypeConvert.ConvertToInt16(dr[iBeginPeriod_Field]);
            data.EndPeriod = (int)DataTypeConvert.ConvertToInt16(dr[iEndPeriod_Field]);

            // The stored frequency number is mapped back to the enum through
            // BGEnum.ToJobFrequency; CreateJobs switches on this value to pick the schedule
            // parameters.
            data.Frequency = BGEnum.ToJobFrequency(DataTypeConvert.ConvertToInt16(dr[iFrequency_Field]));
            data.Space = (int)DataTypeConvert.ConvertToInt16(dr[iSpace_Field]);
            data.Location = (int)DataTypeConvert.ConvertToInt16(dr[iLocation_Field]);
            data.UserName = Convert.ToString(dr[cUserName_Field]);

            // Both date columns are kept as text, in whatever format Convert.ToString gives a
            // DateTime under the current culture. CreateJobs later parses Startup back with
            // Convert.ToDateTime.
            data.PlanDate = Convert.ToString(dr[dPlanDate_Field]);
            data.Startup = Convert.ToString(dr[dStartup_Field]);

            // The money-formatted stamp text is kept as is; UpdateFetchJobData and DeleteFetchPlan
            // send it back unchanged as @Stamp.
            data.Stamp = Convert.ToString(dr[tStamp_Field]);
            return data;
        }

        /// <summary>
        /// Sets IsStart from the enabled flag of the msdb job named obj.JobName and sets IsDelete
        /// when no such job is found. A null obj is ignored.
        /// </summary>
        private void BindFetchJobIsStart(FetchJobData obj)
        {
            if (obj != null)
            {
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "SELECT enabled FROM msdb.dbo.sysjobs WHERE (name = @JobName)";
                cmd.Parameters.AddWithValue("@JobName", obj.JobName ?? string.Empty);
                try
                {
                    // ExecuteScalar returns null when no job has that name.
                    // Convert.ToBoolean(null) gives false, so a missing job reads as not started
                    // and is also marked deleted.
                    object tempObj = cmd.ExecuteScalar();
                    obj.IsStart = Convert.ToBoolean(tempObj);
                    // An enabled value of 0 leaves IsDelete unchanged, so a job that exists but is
                    // disabled is shown only as not started.
                    if (tempObj == null)
                        obj.IsDelete = true;
                }
                catch
                {
                    // Any failure of the msdb query is treated the same way as a missing job
                    // instead of being raised.
                    obj.IsStart = false;
                    obj.IsDelete = true;
                }
            }
        }

        #endregion

        #region 查询作业方案

        #region 方案查询
        /// <summary>
        /// Returns all plans with their job status. An empty table gives an empty collection, not
        /// null.
        /// </summary>
        public FetchJobDataCollection GetAllFetchPlans()
        {
            Transaction.Open();
            try
            {
                FetchJobDataCollection coll = new FetchJobDataCollection();

                // All rows are read and the reader is closed before any status query runs, because
                // SqlClient by default allows only one open reader per connection.
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    FetchJobData data = BindFetchJobData(dr);
                    coll.Add(data);
                }
                dr.Close();
                // Makes one msdb query per plan, so the number of round trips grows with the
                // number of plans.
                foreach (FetchJobData item in coll)
                {
                    BindFetchJobIsStart(item);
                }
                return coll;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        /// <summary>
        /// Returns the first plan with the given id, together with its job status and item codes,
        /// or null when no plan matches. Only the first row is bound if several rows share the id.
        /// </summary>
        public FetchJobData GetFetchPlanDataByPlanID(String planID)
        {
            Transaction.Open();
            try
            {
                FetchJobData data = new FetchJobData();
                SqlDataReader dr = GetLoadPlanCmdbyPlanID(planID).ExecuteReader();
                // The FetchJobData created above is replaced here, so it is never returned; a
                // missing plan returns null instead.
                if (dr.Read())
                {
                    data = BindFetchJobData(dr);
                    // The plan reader is closed before the status and item queries run on the same
                    // transaction.
                    dr.Close();
                    BindFetchJobIsStart(data);
                    //查询抓取的例子
                    SqlDataReader dr2 = GetLoadItemsCmdbyPlanID(planID).ExecuteReader();
                    // Item codes are appended to the ItemCodes already present on the bound
                    // object, in cItemCode order.
                    while (dr2.Read())
                    {
                        string itemCode = DataTypeConvert.ConvertToString(dr2[cItemCode_Field]);
                        data.ItemCodes.Add(itemCode);
                    }
                    dr2.Close();
                    return data;
                }
                dr.Close();
                // No plan matched: the reader is closed and null is returned, not an empty object.
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// True when at least one plan already uses this exact name. The comparison follows the
        /// database collation, for example on case.
        /// </summary>
        public bool IsPlanNameExist(string planName)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadPlanCmdbyPlanName(planName).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Reuses the caller's command, so the lookup runs inside the caller's open transaction.
        /// Its parameters are cleared first because the command still carries the previous batch's
        /// parameters.
        /// </summary>
        private string GetJobIDByName(string sName, SqlCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = "select job_id from msdb..sysjobs where name = @JobName";
            cmd.Parameters.AddWithValue("@JobName", sName ?? string.Empty);

            // Expects the job to exist. When no row matches, ExecuteScalar returns null and the
            // ToString call throws, and the exception reaches the caller's catch.
            return cmd.ExecuteScalar().ToString();
        }

        /// <summary>
        /// Standalone variant that opens and closes the transaction itself. Convert.ToString turns
        /// a missing row into an empty string instead of throwing.
        /// </summary>
        private string GetJobIDByName(string sName)
        {
            Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select job_id from msdb..sysjobs where name = @JobName";
                cmd.Parameters.AddWithValue("@JobName", sName ?? string.Empty);
                string str =  Convert.ToString(cmd.ExecuteScalar());
                return str;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region 操作作业方案
        #region 保存作业方案
        /// <summary>
        /// Saves a plan in one transaction: it rebuilds the Agent job, deletes the old rows if the
        /// plan was loaded before, and inserts the plan row and one item row per code. It returns
        /// true on commit. Any exception rolls back and is rethrown.
        /// </summary>
        public bool UpdateFetchJobData(FetchJobData data)
        {
            Transaction.Open();
            Transaction.Begin();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                // CreateJobs fills data.JobID, which the insert below stores in cJobID; that is
                // why the ref parameter and this order are needed.
                if (CreateJobs(ref data, cmd))
                {
                    // An empty stamp means the plan has never been loaded from the table, so there
                    // are no old rows to delete and the code goes straight to the inserts.
                    if (data.Stamp != "")
                    {
                        cmd.Parameters.Clear();
                        // Items are deleted only when the plan row still has the stamp the caller
                        // loaded, and the plan row is deleted under the same condition. If the row
                        // was changed since it was read, neither delete matches.
                        cmd.CommandText = "delete from BG_FetchJobsItem where cPlanID = @PlanID and exists (select 1 from bg_fetchjobs where cPlanID = @PlanID and RTRIM(CONVERT(nchar,CONVERT(money,tStamp),2)) = @Stamp) ";
                        cmd.CommandText = cmd.CommandText + "delete from bg_fetchjobs where cPlanID = @PlanID ";
                        cmd.CommandText = cmd.CommandText + " and RTRIM(CONVERT(nchar,CONVERT(money,tStamp),2)) = @Stamp";
                        cmd.Parameters.AddWithValue("@PlanID", data.PlanID ?? string.Empty);
                        cmd.Parameters.AddWithValue("@Stamp", data.Stamp ?? string.Empty);
                        // ExecuteNonQuery counts the rows affected by both statements. Zero means
                        // the stamp no longer matches, so an AppException is raised and the whole
                        // save, including the new Agent job, is rolled back.
                        if (cmd.ExecuteNonQuery() <= 0) throw new AppException("System.Err.Update", new string[0]);
                    }
                    cmd.Parameters.Clear();
                    // The numeric fields are written straight into the SQL text, while the string
                    // fields are sent as parameters. Frequency is stored as its Int16 enum value,
                    // which is what BindFetchJobData reads back.
                    cmd.CommandText = "insert into bg_fetchjobs(cJobID,cPlanID,cPlanName,iBeginPeriod,iEndPeriod,iFrequency,iSpace,iLocation,cUserName,dPlanDate,dStartup) "
                                    + " values(@JobID,@PlanID,@PlanName,"
                                    + data.BeginPeriod + "," + data.EndPeriod + "," + Convert.ToInt16(data.Frequency)
                                    + "," + data.Space + "," + data.Location + ",@UserName,@PlanDate,@Startup)";
                    cmd.Parameters.AddWithValue("@JobID", data.JobID ?? string.Empty);
                    cmd.Parameters.AddWithValue("@PlanID", data.PlanID ?? string.Empty);
                    cmd.Parameters.AddWithValue("@PlanName", data.PlanName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@UserName", data.UserName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@PlanDate", data.PlanDate ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Startup", data.Startup ?? string.Empty);
                    cmd.ExecuteNonQuery();
                    // Each item code gets its own insert on the same command, with parameters
                    // cleared between rows. An empty ItemCodes list inserts only the plan row.
                    for (int i = 0; i < data.ItemCodes.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "insert into BG_FetchJobsItem(cPlanID,cItemCode) "
                                    + " values(@PlanID,@ItemCode)";
                        cmd.Parameters.AddWithValue("@PlanID", data.PlanID ?? string.Empty);
                        cmd.Parameters.AddWithValue("@ItemCode", data.ItemCodes[i].ToString());
                        cmd.ExecuteNonQuery();
                    }
                    // Commit happens only after the job and every row have been written.
                    Transaction.Commit();
                }
                else
                {
                    Transaction.RollBack();
                    ShareString = "作业创建失败";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }

        }
        #endregion

        #region 删除方案
        /// <summary>
        /// 删除方案
        /// </summary>
        /// <param name="data"></param>
        public void DeleteFetchPlan(FetchJobData data)
        {
            // Removes a plan's Agent job and then its rows in one transaction. It throws
            // AppException when the job does not exist, and rolls back on any failure.
            Transaction.Open();
            Transaction.Begin();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                // Creates the local job category when it is missing; CreateJobs runs the same
                // statement before adding a job.
                string str = " IF (SELECT COUNT(*) FROM msdb..syscategories WHERE name = N'[Uncategorized (Local)]') < 1\n";
                str += "  EXECUTE msdb..sp_add_category @name = N'[Uncategorized (Local)]'";
                cmd.CommandText = str;
                cmd.ExecuteNonQuery();

                // DeleteJobs returns false when no job has this name, which sends control to the
                // AppException below, so a plan whose job is already gone cannot be deleted here.
                if (DeleteJobs(data.JobName, cmd))
                {
                    // With an empty stamp only the job is removed; the plan rows are left in
                    // place.
                    if (data.Stamp != "")
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "delete from BG_FetchJobsItem where cPlanID = @PlanID and exists (select 1 from bg_fetchjobs where cPlanID = @PlanID and RTRIM(CONVERT(nchar,CONVERT(money,tStamp),2)) = @Stamp) ";
                        cmd.CommandText = cmd.CommandText + "delete from bg_fetchjobs where cPlanID = @PlanID ";
                        cmd.CommandText = cmd.CommandText + " and RTRIM(CONVERT(nchar,CONVERT(money,tStamp),2)) = @Stamp";
                        cmd.Parameters.AddWithValue("@PlanID", data.PlanID ?? string.Empty);
                        cmd.Parameters.AddWithValue("@Stamp", data.Stamp ?? string.Empty);
                        // Zero affected rows means the stamp no longer matches, so the job
                        // deletion made above is rolled back together with everything else.
                        if (cmd.ExecuteNonQuery() <= 0) throw new AppException("System.Err.Update", new string[0]);
                    }
                    Transaction.Commit();
                }
                else
                {
                    // The message contains the plan name; the exception is caught below, which
                    // rolls back and rethrows it.
                    throw new AppException("方案(" + data.PlanName + ")的作业删除失败", 0);
                }

            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region 改变作业状态
        /// <summary>
        /// 改变作业状态
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="isStartUp"></param>
        /// <returns></returns>
        public bool UpdateJobState(string jobName, bool isStartUp)
        {
            // Enables or disables an Agent job by name: the bool becomes 1 or 0 and is written
            // into the sp_update_job call. It returns true once committed, and any exception is
            // rolled back and rethrown.
            Transaction.Open();
            Transaction.Begin();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                string str;
                string Value = Convert.ToInt16(isStartUp).ToString();
                str = "DECLARE @JobID BINARY(16)\n";
                // The job id is looked up inside the same batch, so the name goes to msdb only as
                // the @JobName parameter.
                str = str + " SELECT @JobID = job_id From msdb..sysjobs WHERE (name = @JobName)\n";
                str = str + " EXECUTE msdb..sp_update_job @job_id = @JobID, @enabled = " + Value + "\n";
                cmd.CommandText = str;
                cmd.Parameters.AddWithValue("@JobName", jobName ?? string.Empty);
                cmd.ExecuteNonQuery();
                Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion
        #endregion

        #region 创建作业
        /// <summary>
        /// 创建作业
        /// </summary>
        /// <param name="data">作业数据</param>
        /// <param name="cmd">sql指令</param>
        /// <returns></returns>
        private bool CreateJobs(ref FetchJobData data, SqlCommand cmd)
        {
            // Replaces the Agent job named data.JobName, using the caller's command and therefore
            // its transaction. It ensures the category exists, deletes any job of that name, adds
            // the job, its ActiveScripting step and its schedule, and registers it with the local
            // server. On success it returns true and fills data.JobID; errors are rethrown.
            try
            {
                string str;
                // The job is created enabled or disabled according to data.IsStart, written as 1
                // or 0.
                string Value = Convert.ToInt16(data.IsStart).ToString();
                str = " IF (SELECT COUNT(*) FROM msdb..syscategories WHERE name = N'[Uncategorized (Local)]') < 1\n";
                str += "  EXECUTE msdb..sp_add_category @name = N'[Uncategorized (Local)]'";
                cmd.CommandText = str;
                cmd.ExecuteNonQuery();
                // The result is ignored, so a plan without an existing job can still be saved. As
                // a side effect, ShareString is set when no job was found.
                DeleteJobs(data.JobName, cmd);
                str = "DECLARE @JobID BINARY(16)\n";
                str += " DECLARE @ReturnCode INT\n";
                str += " SELECT @ReturnCode = 0\n";
                // The job was just deleted, so this lookup normally finds no row and @JobID stays
                // NULL until sp_add_job fills it through its OUTPUT parameter.
                str += " SELECT @JobID = job_id\n";
                str += " From msdb..sysjobs\n";
                str = str + " WHERE (name = @JobName)\n";
                //注:先添加作业（无作业步骤），
                str += " EXECUTE @ReturnCode = msdb..sp_add_job @job_id = @JobID OUTPUT , @job_name = @JobName, @owner_login_name = N'sa', @description = N'没有可用的描述。', @category_name = N'[Uncategorized (Local)]', @enabled = " + Value + ", @notify_level_email = 0, @notify_level_page = 0, @notify_level_netsend = 0, @notify_level_eventlog = 2, @delete_level= 0\n";
                str += " SELECT @JobID = job_id\n";
                str += " From msdb..sysjobs\n";
                str = str + " WHERE (name = @JobName)\n";
                // The step's command text comes from data.Script as a parameter, with a single
                // space added in front (see the @Command line below).
                str = str + " EXECUTE @ReturnCode = msdb..sp_add_jobstep @job_id = @JobID, @step_id = 1, @step_name = @StepName, @command = @Command, @database_name = N'VBScript', @server = N'', @database_user_name = N'', @subsystem = N'ActiveScripting', @cmdexec_success_code = 0, @flags = 0, @retry_attempts = 0, @retry_interval = 1, @output_file_name = N'', @on_success_step_id = 0, @on_success_action = 1, @on_fail_step_id = 0, @on_fail_action = 2\n";
                str += " EXECUTE @ReturnCode = msdb..sp_update_job @job_id = @JobID, @start_step_id = 1\n";
                cmd.Parameters.Clear();
                cmd.CommandText = str;
                cmd.Parameters.AddWithValue("@JobName", data.JobName ?? string.Empty);
                cmd.Parameters.AddWithValue("@StepName", data.StepName ?? string.Empty);
                cmd.Parameters.AddWithValue("@Command", " " + data.Script);
                cmd.ExecuteNonQuery();
                // Reads the new job's id back into data; the schedule and server statements below
                // embed it as a quoted string.
                data.JobID = GetJobIDByName(data.JobName, cmd);
                //注:再添加作业日程 
                switch (data.Frequency)
                {
                    case BGEnum.JobFrequencyEnum.Daily:
                        // For Daily, data.Space is sent as freq_interval and the recurrence factor
                        // is 0.
                        str = "EXECUTE msdb..sp_add_jobschedule @job_id = N'" + data.JobID + "', @name = @ScheName, @enabled = 1, @freq_type = " + data.FreqTypeValue + ", @active_start_date =" + Convert.ToDateTime(data.Startup).ToString("yyyyMMdd") + ", @active_start_time = " + Convert.ToInt64(Convert.ToDateTime(data.Startup).ToString("HHmmss")) + ", @freq_interval = " + data.Space
                        + ", @freq_subday_type = 1,@freq_subday_interval = 0, @freq_relative_interval = 0,@freq_recurrence_factor = 0, @active_end_date = 99991231,@active_end_time = 235959\n";
                        break;
                    case BGEnum.JobFrequencyEnum.Weekly:
                        // For Weekly and Monthly, data.Location is sent as freq_interval and
                        // data.Space as freq_recurrence_factor.
                        str = "EXECUTE msdb..sp_add_jobschedule @job_id = N'" + data.JobID + "', @name = @ScheName, @enabled = 1, @freq_type = " + data.FreqTypeValue + ", @active_start_date =" + Convert.ToDateTime(data.Startup).ToString("yyyyMMdd") + ", @active_start_time = " + Convert.ToInt64(Convert.ToDateTime(data.Startup).ToString("HHmmss")) + ", @freq_interval = " + data.Location
                        + ", @freq_subday_type = 1,@freq_subday_interval = 0, @freq_relative_interval = 0,@freq_recurrence_factor = " + data.Space + ", @active_end_date = 99991231,@active_end_time = 235959\n";
                        break;
                    case BGEnum.JobFrequencyEnum.Monthly:
                        str = "EXECUTE msdb..sp_add_jobschedule @job_id = N'" + data.JobID + "', @name = @ScheName, @enabled = 1, @freq_type = " + data.FreqTypeValue + ", @active_start_date =" + Convert.ToDateTime(data.Startup).ToString("yyyyMMdd") + ", @active_start_time = " + Convert.ToInt64(Convert.ToDateTime(data.Startup).ToString("HHmmss")) + ", @freq_interval = " + data.Location
                        + ", @freq_subday_type = 1,@freq_subday_interval = 0, @freq_relative_interval = 0,@freq_recurrence_factor = " + data.Space + ", @active_end_date = 99991231,@active_end_time = 235959\n";
                        break;
                    case BGEnum.JobFrequencyEnum.Yearly:
                        // For Yearly, the same mapping is used as for Monthly, except that
                        // freq_relative_interval is 16 instead of 0.
                        str = "EXECUTE msdb..sp_add_jobschedule @job_id = N'" + data.JobID + "', @name = @ScheName, @enabled = 1, @freq_type = " + data.FreqTypeValue + ", @active_start_date =" + Convert.ToDateTime(data.Startup).ToString("yyyyMMdd") + ", @active_start_time = " + Convert.ToInt64(Convert.ToDateTime(data.Startup).ToString("HHmmss")) + ", @freq_interval = " + data.Location
                        + ", @freq_subday_type = 1,@freq_subday_interval = 0, @freq_relative_interval = 16,@freq_recurrence_factor = " + data.Space + ", @active_end_date = 99991231,@active_end_time = 235959\n";
                        break;
                }
                cmd.Parameters.Clear();
                cmd.CommandText = str;
                cmd.Parameters.AddWithValue("@ScheName", data.ScheName ?? string.Empty);
                cmd.ExecuteNonQuery();
                //注:将作业加入作业服务器 
                str = "EXECUTE msdb..sp_add_jobserver @job_id = N'" + data.JobID + "', @server_name = N'(local)'\n";
                cmd.Parameters.Clear();
                cmd.CommandText = str;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region 删除作业
        /// <summary>
        /// 删除作业
        /// </summary>
        /// <param name="JobName"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private bool DeleteJobs(string JobName, SqlCommand cmd)
        {
            // Deletes the Agent job with this name when one exists, using the caller's command and
            // transaction. It returns false and sets ShareString when no such job is found.
            try
            {
                int iCount = 0;
                cmd.Parameters.Clear();
                cmd.CommandText = "select count(name) as iCount from msdb.dbo.sysjobs where name = @JobName";
                cmd.Parameters.AddWithValue("@JobName", JobName ?? string.Empty);
                // The count is narrowed to Int16; at most one job can have a given name here,
                // because sp_delete_job is called by name.
                iCount = Convert.ToInt16(cmd.ExecuteScalar());
                if (iCount > 0)
                {
                    // @JobName is not cleared, so the delete statement reuses the parameter added
                    // for the count query.
                    cmd.CommandText = "EXECUTE msdb..sp_delete_job @job_name = @JobName";
                    cmd.ExecuteNonQuery();
                    return true;
                }
                ShareString = "作业不存在！";
                return false;
            }
            catch (SqlException se)
            {
                throw se;
            }
        }

        /// <summary>
        /// Standalone job deletion with its own transaction. It commits and returns true when the
        /// job existed. When it did not, it rolls back, sets ShareString and returns false. SQL
        /// errors are rolled back and rethrown.
        /// </summary>
        public bool DeleteJobs(string JobName)
        {
            Transaction.Open();
            Transaction.Begin();
            try
            {

                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select count(name) as iCount from msdb.dbo.sysjobs where name = @JobName";
                cmd.Parameters.AddWithValue("@JobName", JobName ?? string.Empty);
                int iCount = 0;
                iCount = Convert.ToInt16(cmd.ExecuteScalar());
                if (iCount > 0)
                {
                    // As in the private overload, the @JobName parameter stays on the command and
                    // is reused by the delete statement.
                    cmd.CommandText = "EXECUTE msdb..sp_delete_job @job_name = @JobName";
                    cmd.ExecuteNonQuery();
                    Transaction.Commit();
                    return true;
                }
                else
                {
                    Transaction.RollBack();
                    ShareString = "作业不存在！";
                    return false;
                }
            }
            catch (SqlException se)
            {
                Transaction.RollBack();
                throw se;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion
        #endregion
    }


}
