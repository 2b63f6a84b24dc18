/*
 * Reads, saves and deletes budget-making data for a version, form and organ through the base
 * class's transaction wrapper, using stored procedures and inline SQL. Most methods open the
 * wrapper, build a command (often in the shared cmd and da fields, which most calls replace) and
 * close the wrapper in a finally block. Saves push DataSet rows through a SqlDataAdapter whose
 * insert and update commands are the same stored procedure, with parameters bound to row columns
 * by AddCmdParam. The main save runs, between one Begin and one Commit, an optional DelOldData,
 * the numeric and text updates, SetFormOrganizer and, for dynamic forms, ClearDynamicWasteData.
 * Failures are handled per method: some map SQL message fragments to resource strings in
 * ShareString and return false or null, others rethrow.
 */
#region Using Directives

using System;
using System.Text;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.MakingData;
using System.Data.SqlClient;
using System.Data;
using static SELSARO.U8.Budget.BO.BGEnum;
using SELSARO.U8.Budget.SystemFramework.Resources;
using System.Collections;

#endregion
namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 编制模块的数据库访问类
    /// </summary>
    public class  MakingAccess : AccessBase
    {
        #region 类变量
        /// <summary>
        /// Adapter shared by the methods below; nearly every method assigns a new SqlDataAdapter
        /// here, so it only ever holds the one from the most recent call.
        /// </summary>
        private SqlDataAdapter da;
        /// <summary>
        /// Command shared the same way; SetFormOrganizer and most other methods overwrite it, so a
        /// caller must finish all work on it before calling one of them.
        /// </summary>
        private SqlCommand cmd;
        /// <summary>
        /// Backing field for IsSaveAndDelOldData; it starts false, so old rows are kept unless a
        /// caller sets the property.
        /// </summary>
        private bool mIsDelOldData = false;
        #endregion

        # region 构造函数

        /// <summary>
        /// MakingAccess 的构造函数
        /// </summary>
        public MakingAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }

        #endregion

        #region 保存 方法
        /// <summary>
        /// 保存预算数据 （基础预算表）
        /// </summary>
        /// <param name="budgetData">预算数据</param>
        /// <param name="budgetDataText">预算数据</param>
        /// <param name="versionCode">版本代码</param>
        /// <param name="formCode">预算表代码</param>
        /// <param name="organCode">单位代码</param>
        /// <param name="formType">预算表类型</param>
        /// <param name="organizer">预算编制人</param>
        /// <returns></returns>
        public bool SaveBudgetData(BudgetData budgetData, BudgetDataText budgetDataText, string versionCode, string formCode, string organCode, int formType, string organizer)
        {
            // The outer try exists so that Close runs after the inner catch has rolled back,
            // whether that catch returns false or rethrows.
            try
            {
                try
                {
                    // Begin is called once here and Commit once below; DelOldData and
                    // SetFormOrganizer, called in between, use the same wrapper and neither begin
                    // nor commit it themselves.
                    base.Transaction.Open();
                    base.Transaction.Begin();

                    cmd = base.Transaction.NewCommand();
                    cmd.CommandText = "[BG_MK_SaveBudgetData]";
                    // The timeout is taken from SqlCommandTimeOut.NeedOneHour and is read by
                    // SqlCommand as seconds.
                    cmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                    // When the flag is set, numeric rows that line up with this version, form and
                    // organ are deleted before the new ones are written; DelOldData uses its own
                    // local command, so cmd keeps the state built here.
                    if (IsSaveAndDelOldData)
                    {
                        DelOldData(versionCode, formCode, organCode);
                    }
                    // Text and type are set again after the optional delete so cmd is a
                    // stored-procedure call whichever branch ran.
                    cmd.CommandText = "[BG_MK_SaveBudgetData]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    // AddCmdParam only appends, so clearing first keeps any earlier parameters out
                    // of the list.
                    cmd.Parameters.Clear();
                    // Parameters are bound to DataRow columns by source-column name, so each
                    // changed row supplies its own values when the adapter calls the procedure.
                    AddCmdParam(cmd, BudgetDataType.Outturn, FormType.Basic);
                    da = new SqlDataAdapter();
                    // Added and Modified rows both go to the one procedure; no DeleteCommand is
                    // set, so a row in the Deleted state makes Update throw.
                    da.InsertCommand = cmd;
                    da.UpdateCommand = cmd;
                    // Only Added and Modified rows of the BG_FormBGDatas table are sent; Unchanged
                    // rows are skipped and sent rows are accepted after a successful update.
                    da.Update(budgetData, "BG_FormBGDatas");
                    // The adapter still points at this same command object, so changing its text
                    // and rebuilding its parameters is enough to aim the next Update at the text
                    // procedure; the period parameters change from Decimal to NVarChar.
                    cmd.CommandText = "[BG_MK_SaveBudgetDataText]";
                    cmd.Parameters.Clear();
                    AddCmdParam(cmd, BudgetDataType.Text, FormType.Basic);
                    da.Update(budgetDataText, "BG_FormBGTextDatas");

                    // Runs only after both adapter updates because it replaces the shared cmd
                    // field.
                    SetFormOrganizer(versionCode, formCode, organCode, formType, organizer);

                    //动态预算表 一个表的动态行 只编制了一部分 造成一个表不同行的行数不一样
                    FormAccess formAccess = new FormAccess(this.GetLoginData(), this.Transaction);
                    // FormAccess is given this wrapper, and the form definition it returns decides
                    // whether the dynamic cleanup runs.
                    BO.Form form = formAccess.GetForm(formCode);
                    if (form.IsDynamic)
                    {
                        // Runs for numeric then text rows, before the commit, so a failure here
                        // still reaches the rollback below.
                        ClearDynamicWasteData(versionCode, formCode, organCode);
                    }

                    // Reached only when every step above succeeded; any exception skips it and
                    // goes to the rollback.
                    base.Transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Rollback runs before the message is examined, for mapped and rethrown errors
                    // alike.
                    base.Transaction.RollBack();
                    // Known SQL error text becomes a resource message in ShareString and the
                    // method returns false; the fragment "ecimal" leaves off its first letter so
                    // both "Decimal" and "decimal" match. Any other error is rethrown after the
                    // rollback.
                    if (ex.Message.IndexOf("BG_Version") > 0) base.ShareString = BudgetResMgr.GetResString("Making.5009");
                    else if (ex.Message.IndexOf("ecimal") > 0) base.ShareString = BudgetResMgr.GetResString("Making.5101");
                    else if (ex.Message.IndexOf("IX_BG_FormBgDatas") > 0
                        || ex.Message.IndexOf("IX_BG_FormBgTextDatas") > 0
                        || ex.Message.IndexOf("IX_BG_CalcFlag") > 0
                        || ex.Message.IndexOf("lock") > 0)
                        base.ShareString = BudgetResMgr.GetResString("Making.5555");
                    //正有其他用户编制指定的预算表，请稍候重新发起保存操作
                    else throw ex;
                    // Reached only by the mapped branches; the caller reads the reason from
                    // ShareString.
                    return false;
                }
            }
            finally
            {
                // Close runs on every path, including a rethrow from the inner catch.
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 保存预算编制数据 (SQL 事务)(调用存储过程)
        /// </summary>
        /// <param name="budgetData">年度预算值</param>
        /// <returns>成功:true 失败:false</returns>
        public bool SaveBudgetData(BudgetData budgetData)
        {
            // Numeric-only save: one procedure serves as both insert and update command, inside a
            // single Begin/Commit pair.
            da = new SqlDataAdapter();
            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_SaveBudgetData]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                AddCmdParam(cmd, BudgetDataType.Outturn, FormType.Basic);
                da.InsertCommand = cmd;
                da.UpdateCommand = cmd;
                // Begin comes after the command is built but before any row is sent, so the
                // adapter update is what runs inside the transaction.
                base.Transaction.Begin();
                da.Update(budgetData, "BG_FormBGDatas");
                cmd.Parameters.Clear();
                base.Transaction.Commit();
                return true;

            }
            catch (Exception ex)
            {
                // This overload maps only the two index names to Making.5555, with no check for
                // lock text; any other unmatched error is rethrown after the rollback.
                base.Transaction.RollBack();
                if (ex.Message.IndexOf("BG_Version") > 0)
                    base.ShareString = BudgetResMgr.GetResString("Making.5009");
                else if (ex.Message.IndexOf("ecimal") > 0)
                    base.ShareString = BudgetResMgr.GetResString("Making.5101");
                else if (ex.Message.IndexOf("IX_BG_FormBgDatas") > 0 ||
                        ex.Message.IndexOf("IX_BG_FormBgTextDatas") > 0)
                    base.ShareString = BudgetResMgr.GetResString("Making.5555");
                else
                    throw ex;
                // False only for the mapped errors, with the reason left in ShareString.
                return false;

            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 保存预算编制数据（分别保存文本类型和数值类型数据）
        /// </summary>
        /// <param name="budgetData">预算数值</param>
        /// <param name="budgetDataText">预算文本</param>
        /// <returns></returns>
        public bool SaveBudgetData(BudgetData budgetData, BudgetDataText budgetDataText)
        {
            // Saves numeric then text rows in one transaction, without the delete, organizer and
            // dynamic-cleanup steps of the seven-argument overload.
            da = new SqlDataAdapter();
            try
            {
                base.Transaction.Open();

                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_SaveBudgetData]";
                cmd.CommandType = CommandType.StoredProcedure;
                // 1200 seconds, that is 20 minutes, instead of the enum value used by the other
                // two save overloads.
                cmd.CommandTimeout = 1200;
                AddCmdParam(cmd, BudgetDataType.Outturn, FormType.Basic);
                da.InsertCommand = cmd;
                da.UpdateCommand = cmd;
                base.Transaction.Begin();
                da.Update(budgetData, "BG_FormBGDatas");
                // Only the command's text and parameters change; da.InsertCommand and
                // da.UpdateCommand already reference this object, so they now call the text
                // procedure.
                cmd.CommandText = "[BG_MK_SaveBudgetDataText]";
                cmd.Parameters.Clear();
                AddCmdParam(cmd, BudgetDataType.Text, FormType.Basic);
                da.Update(budgetDataText, "BG_FormBGTextDatas");
                base.Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // Same mapping as the seven-argument overload, including lock errors; unmatched
                // errors are rethrown.
                base.Transaction.RollBack();
                if (ex.Message.IndexOf("BG_Version") > 0)
                    base.ShareString = BudgetResMgr.GetResString("Making.5009");
                else if (ex.Message.IndexOf("ecimal") > 0)
                    base.ShareString = BudgetResMgr.GetResString("Making.5101");
                else if (ex.Message.IndexOf("IX_BG_FormBgDatas") > 0 ||
                        ex.Message.IndexOf("IX_BG_FormBgTextDatas") > 0 ||
                        ex.Message.IndexOf("lock") > 0)
                    base.ShareString = BudgetResMgr.GetResString("Making.5555");
                else
                    throw ex;
                return false;
            }
            finally
            {
                base.Transaction.Close();
            }
        }


        /// <summary>
        /// 仅保存表头数据
        /// </summary>
        /// <param name="headData"></param>
        /// <returns></returns>
        public bool SaveFormHeadData(FormData headData)
        {
            // Writes the rows of headData.BG_State with SQL supplied by MakingSql; this method
            // calls neither Begin nor Commit, and any exception propagates after Close.
            try
            {
                MakingSql makingSql = new MakingSql();
                da = new SqlDataAdapter();
                base.Transaction.Open();

                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "";
                // The empty assignment above is overwritten at once; the text used is whatever
                // GetFormDataSql returns.
                cmd.CommandText = makingSql.GetFormDataSql();
                cmd.Parameters.Clear();
                // Each parameter reads the named column of the row being sent; the sizes 10, 6, 20
                // and 20 cap how many characters of each string are transmitted.
                cmd.Parameters.Add("@formCode", System.Data.SqlDbType.NVarChar, 10, "cFormCode");
                cmd.Parameters.Add("@versionCode", System.Data.SqlDbType.NVarChar, 6, "cVersionCode");
                cmd.Parameters.Add("@organCode", System.Data.SqlDbType.NVarChar, 20, "cOrganCode");
                cmd.Parameters.Add("@organizer", System.Data.SqlDbType.NVarChar, 20, "cOrganizer");
                cmd.Parameters.Add("@formType", System.Data.SqlDbType.SmallInt, 2, "iFormType");
                da.InsertCommand = cmd;
                da.UpdateCommand = cmd;
                // Added and Modified rows run the same SQL; Deleted rows would need a
                // DeleteCommand, which is not set here.
                da.Update(headData.BG_State);

                // Returns true whenever no exception occurred, including when no row had changes.
                return true;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        /// <summary>
        /// 保存预算执行阶段的数据
        /// </summary>
        /// <param name="budgetData"></param>
        /// <returns></returns>
        public bool SaveExecBudgetData(BudgetData budgetData)
        {
            // Passing null makes the two-argument overload skip its text step.
            return SaveExecBudgetData(budgetData, null);
        }
        /// <summary>
        /// 保存预算执行阶段的数据
        /// </summary>
        /// <param name="budgetData"></param>
        /// <param name="budgetDataText"></param>
        /// <returns></returns>
        public bool SaveExecBudgetData(BudgetData budgetData, BudgetDataText budgetDataText)
        {
            // Execution-phase save: every error is rolled back and reported through ShareString
            // with a false result; nothing is rethrown.
            da = new SqlDataAdapter();
            try
            {
                base.Transaction.Open();
                base.Transaction.Begin();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_SaveExecBudgetData]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 1200;
                // The caller's table is renamed before the update, and the new name stays on
                // budgetData after the method returns.
                budgetData.BG_FormBGDatas.TableName = "BG_FormFactDatas";
                cmd.Parameters.Clear();
                // For AntetypeFact, AddCmdParam adds only a 20-character form code besides item,
                // target, calibers and the twelve periods.
                AddCmdParam(cmd, BudgetDataType.Outturn, FormType.AntetypeFact);
                da.InsertCommand = cmd;
                da.UpdateCommand = cmd;
                // Update is given the table itself, so its current name does not select a table
                // mapping as the DataSet overloads do.
                da.Update(budgetData.BG_FormBGDatas);
                // Text rows are optional; with null only the numeric rows are saved and committed.
                if (budgetDataText != null)
                {
                    budgetDataText.BG_FormBGDatas.TableName = "BG_FormFactTextDatas";
                    cmd.CommandText = "[BG_MK_SaveExecBudgetDataText]";
                    cmd.Parameters.Clear();
                    AddCmdParam(cmd, BudgetDataType.Text, FormType.AntetypeFact);
                    // Same adapter, same command object, now pointing at the text procedure with
                    // NVarChar period parameters.
                    da.Update(budgetDataText.BG_FormBGDatas);
                }
                base.Transaction.Commit();
                return true;

            }
            catch (Exception ex)
            {
                base.Transaction.RollBack();
                // Decimal errors get the resource message; for any other error the raw exception
                // text is kept.
                if (ex.Message.IndexOf("ecimal") > 0)
                {
                    base.ShareString = BudgetResMgr.GetResString("Making.5101");
                }
                else
                {
                    base.ShareString = ex.Message;
                }
                return false;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        #endregion
        #region 编制 方法
        /// <summary>
        /// 根据版本代码,编制代码,单位(群)代码,返回数据集
        ///    显示编制界面
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <param name="formCode">编制代码</param>
        /// <param name="organCode">单位(群)代码</param>
        /// <returns>数据集(形如{模型数据,预算数据,文本数据})</returns>
        public BudgetDataCell BudgetQuery(string versionCode, string formCode, string organCode)
        {
            // Fills one table from two procedures run with the same three parameters; the second
            // Fill adds its rows to those of the first.
            BudgetDataCell ds = new BudgetDataCell();
            da = new SqlDataAdapter();
            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_BudgetQuery1]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                da.SelectCommand = cmd;
                da.Fill(ds.Tables[0]);
                // Only the procedure name changes; the adapter and the @versionCode, @formCode and
                // @organCode parameters are reused as they are.
                cmd.CommandText = "[BG_MK_BudgetQuery3]";
                da.Fill(ds.Tables[0]);
            }
            catch (Exception ex)
            {
                // An error naming the ##BG_MKV_BudgetQuery global temporary table runs the cleanup
                // procedure and then throws AppException with key Making.5555 from the finally
                // block, so a failure in the cleanup is replaced by that exception.
                if (ex.Message.IndexOf("##BG_MKV_BudgetQuery") > 0)
                {
                    try
                    {
                        cmd.CommandText = "[BG_MK_DeleteTmpBG_MKV_BudgetQueryEx]";
                        cmd.Parameters.Clear();
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        throw new AppException("Making.5555");
                    }
                }
                else
                {
                    // Any other error returns ds with whatever rows were filled before it and the
                    // message in ShareString.
                    base.ShareString = ex.Message;
                }

            }
            finally
            {
                base.Transaction.Close();
            }

            return ds;
        }
        /// <summary>
        /// 执行阶段预算数值基础数据查询
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="organCode"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        public BudgetDataCell ExecBudgetQuery(string formCode, string organCode, int period)
        {
            // Execution-phase counterpart of BudgetQuery, keyed by form, organ and period instead
            // of version, with two procedures filling the same table.
            BudgetDataCell ds = new BudgetDataCell();
            da = new SqlDataAdapter();
            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_BudgetQuery2]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 1200;
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.Parameters.AddWithValue("@period", period);
                da.SelectCommand = cmd;
                da.Fill(ds.Tables[0]);
                // The second procedure reuses the three parameters already bound.
                cmd.CommandText = "[BG_MK_BudgetQuery4]";
                da.Fill(ds.Tables[0]);
            }
            catch (Exception ex)
            {
                // A failure leaves a partly filled ds with the message in ShareString.
                base.ShareString = ex.Message;
            }
            finally
            {
                base.Transaction.Close();
            }
            return ds;
        }

        /// <summary>
        /// 根据任务代码,版本代码,表代码,部门(单位)代码获取编制内容
        /// 
        /// 读取编制表内数据 用于查询
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <param name="formCode">表代码</param>
        /// <param name="organCode">部门(单位)代码</param>
        /// <returns>数据集</returns>
        public BudgetDataCell GetQueryData(string versionCode, string formCode, string organCode)
        {

            // Single-procedure read of a form's data; unlike BudgetQuery, errors are not caught
            // and propagate after Close.
            BudgetDataCell ds = new BudgetDataCell();
            da = new SqlDataAdapter();
            try
            {
                base.Transaction.Open();

                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_QueryForm]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                da.SelectCommand = cmd;
                // Setting the timeout after assigning the adapter still applies, because the
                // adapter holds this same command object.
                cmd.CommandTimeout = 1200;
                da.Fill(ds.Tables[0]);


                cmd.CommandType = System.Data.CommandType.Text;
                return ds;
            }
            finally
            {
                base.Transaction.Close();
            }

        }
        /// <summary>
        /// 初始化编制单表数据 执行预置的配置方案
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <param name="formCode">表代码</param>
        /// <param name="organCode">部门(单位)代码</param>
        /// <param name="ds">编制数据</param>
        /// <param name="formType">表的类型</param>
        /// <param name="accountDatabase">账套库</param>
        public void BudgetForepartQuery(string versionCode, string formCode, string organCode, BudgetDataCell ds, FormType formType, string accountDatabase)
        {

            //结果用于指示是否有预置数据
            var isChange = false;

            // Looks for any row whose cTargetCode starts with "2"; each code must have at least
            // one character, since Substring throws on an empty string (a DBNull value also reads
            // as empty). Example: codes "1000101" and "2000101" set isChange on the second row and
            // stop the scan.
            for (var index = 0; index < ds.Tables[0].Rows.Count; index++)
            {
                var cTargetCode = ds.Tables[0].Rows[index]["cTargetCode"].ToString();
                //判断是否预置数据
                if (cTargetCode.Substring(0, 1) == "2")
                {
                    isChange = true;
                    break;
                }
            }

            //没有预置数据时直接退出
            if (!isChange) return;

            // Errors from the removal or the reload are not caught and propagate after Close.
            try
            {
                MakingSql makingSql = new MakingSql();

                // The "2" rows are removed before the reload so the rows read below take their
                // place instead of sitting beside them; this touches only the in-memory table, so
                // it runs before Open.
                RemoveForepartTarget(ds);

                base.Transaction.Open();

                cmd = base.Transaction.NewCommand();
                // SQL text comes from MakingSql, built from accountDatabase and the view name; it
                // runs as plain text with the same three parameters, numeric SQL first.
                cmd.CommandText = makingSql.ForepartQuery(accountDatabase, "BG_MKV_BudgetQuery", BudgetDataType.Outturn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode); 

                da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds.Tables[0]);
                // The second statement reads text rows into the same ds.Tables[0], after the
                // numeric rows.
                cmd.CommandText = makingSql.ForepartQuery(accountDatabase, "BG_MKV_BudgetQuery", BudgetDataType.Text);
                da.Fill(ds.Tables[0]);
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        # endregion

        #region 单表状态相关

        /// <summary>
        /// 根据版本代码,返回QueryState表的数据状态和表的个数等信息
        /// 单表编制 最基本的方法 该方法显示方案方向和单位
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <returns>DataSet(QueryState)</returns>
        public StateData TableStateListAll(string versionCode)
        {
            // Errors propagate; the finally closes the wrapper, disposes the adapter and leaves
            // the field null.
            try
            {
                base.Transaction.Open();

                StateData ds = new StateData();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_TableStateListAll]";
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // Fill with a table name targets the typed BG_State table, so the rows land there
                // instead of in a new table.
                da.Fill(ds, ds.BG_State.TableName);
                return ds;
            }
            finally
            {
                base.Transaction.Close();
                da.Dispose();
                da = null;
            }
        }

        /// <summary>
        /// 查看指定编制表是否未提交
        /// </summary>
        /// <param name="formCode">表代码</param>
        /// <returns></returns>
        public bool FormIsNotSubmit(string formCode)
        {
            // Counts BG_FormData rows with iState above 1 and returns true only when there are
            // none. An empty formCode drops the form filter and checks every form; a null formCode
            // throws on Length.
            try
            {
                base.Transaction.Open();
                string sqlQuery = "";
                sqlQuery = "select count(*) from BG_FormData where iState > 1 ";
                if (formCode.Length != 0)
                {
                    sqlQuery += "and cFormCode = @formCode";
                }
                cmd = base.Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sqlQuery;
                if (formCode.Length > 0)
                    cmd.Parameters.AddWithValue("@formCode", formCode);
                // count(*) comes back as a boxed int, so Equals(0) compares integers; for example
                // a count of 3 returns false.
                if (cmd.ExecuteScalar().Equals(0))
                    return true;
                else
                    return false;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 查看指定编制表是否未提交
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formCode">表代码</param>
        /// <returns></returns>
        public bool FormIsNotSubmit(string versionCode, string formCode)
        {
            // Same check restricted to one version: versionCode is always bound, formCode only
            // when it is non-empty.
            try
            {
                base.Transaction.Open();
                string sqlQuery = "";
                sqlQuery = "select count(*) from BG_FormData where iState > 1 and cVersionCode = @versionCode ";
                if (formCode.Length != 0)
                {
                    sqlQuery += "and cFormCode = @formCode";
                }
                cmd = base.Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sqlQuery;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                if (formCode.Length > 0)
                    cmd.Parameters.AddWithValue("@formCode", formCode);
                if (cmd.ExecuteScalar().Equals(0))
                    return true;
                else
                    return false;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        /// <summary>
        /// 根据版本代码,表代码逗号集合,表状态 打开(编辑)预算表
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formCodeList"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public StateData FormState(string versionCode,string formCodeList,string state)
        {
            // Reads the whole state list for the version, then filters it in memory instead of
            // querying again.
            StateData ds = TableStateListAll(versionCode);

            StateData.BG_StateDataTable Table = ds.BG_State;
            
            // The filter is spliced from strings: state must carry its own operator and value, and
            // formCodeList must already be quoted and comma-separated. Example: state "= 1" and
            // formCodeList "'F01','F02'" give "iState = 1 and cFormCode in ('F01','F02')".
            DataRow[] rows = Table.Select("iState " + state + " and cFormCode in (" + formCodeList + ")");

            // No match returns null, not an empty StateData, so callers must check for null.
            if (rows.Length == 0)
                return null;
            StateData dsRows = new StateData();
            // ImportRow copies each row with its values and row state into the first table of the
            // new StateData.
            foreach (DataRow row in rows)
                dsRows.Tables[0].ImportRow(row);
            return dsRows;
        }

        /// <summary>
        /// Reads version states for the given release form type from a stored procedure into the
        /// first table of a typed VersionData; errors propagate after Close.
        /// </summary>
        public VersionData GetVersionStateList(int releaseFormType)
        {
            try
            {
                VersionData ds = new VersionData();
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_VersionStateList]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@formType", releaseFormType);
                da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds.Tables[0]);
                return ds;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 修改编制 查询所有编制报表
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <param name="iState">表状态</param>
        /// <param name="formCode">表代码</param>
        /// <param name="organCode">单位代码</param>
        /// <returns></returns>
        public StateData TableStateList(string versionCode, int iState, string formCode, string organCode)
        {

            try
            {
                base.Transaction.Open();
                // This command and the adapter below are locals that shadow the shared fields, so
                // calling this method leaves cmd and da as they were; GetAllOrgan relies on that.
                SqlCommand cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_TableStateListEx]";
                StateData ds = new StateData();
                cmd.Parameters.Clear();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@iState", iState);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                SqlDataAdapter myDataAdapter = new SqlDataAdapter();
                myDataAdapter.SelectCommand = cmd;
                myDataAdapter.Fill(ds, ds.BG_State.TableName);
                cmd.Parameters.Clear();
                return ds;
            }
            catch (Exception ex)
            {
                // Rethrown as is; the finally still closes the wrapper.
                throw ex;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        /// <summary>
        /// 获取所有能编制部门的sql列表
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="userId"></param>
        /// <param name="iState"></param>
        /// <returns></returns>
        public string GetAllOrgan(string versionCode, string userId, int iState)
        {
            // Returns a comma-separated, quoted list of organ codes that both appear in the
            // version's state rows for iState and are granted to userId for making, or "" when
            // there is no such code.
            string sqlOrgan = "";

            StateData ds = new StateData();
            ds = TableStateList(versionCode, iState, "", "");
            // No state rows for the version and state means no organ list, before the permission
            // lookup is made.
            if (ds.BG_State.Rows.Count == 0)
                return "";
            //部门集合
            AuthSetAccess authSetAccess = new AuthSetAccess(this.GetLoginData(), this.Transaction);
            // AuthSetAccess is given this wrapper; the second argument is passed as false.
            OrganCollection organs = authSetAccess.GetOrgansForMaking(userId, false);
            foreach (Organ singleOrgan in organs)
            {
                // Each code passes through ReplaceSqlWildcard before being quoted; the list is
                // used in a DataTable.Select filter, not sent to the database.
                sqlOrgan += ",'" + ReplaceSqlWildcard(singleOrgan.OrganCode) + "'";
            }
            if (sqlOrgan == "")
                return "";
            // Drops the leading comma and appends '' so rows with an empty organ code match too.
            // Example: organs A01 and B02 give "'A01','B02',''".
            sqlOrgan = sqlOrgan.Substring(1) + ",''";
            //获取所有部门分配明细
            DataRow[] singleRow = ds.BG_State.Select("cOrganCode in (" + sqlOrgan + ")");
            // Permitted organs that have no state row yield "".
            if (singleRow.Length == 0)
                return "";
            sqlOrgan = "";
            // The ArrayList records codes already added so each organ appears once even with
            // several state rows. Example: rows A01, A01, B02 give ",'A01','B02'".
            ArrayList arl = new ArrayList();
            for (int i = 0; i < singleRow.Length; i++)
            {
                if (!arl.Contains(singleRow[i]["cOrganCode"]))
                {
                    arl.Add(singleRow[i]["cOrganCode"]);
                    sqlOrgan += ",'" + singleRow[i]["cOrganCode"].ToString() + "'";
                }
            }
            if (sqlOrgan.Length == 0)
                return "";

            // Substring(1) removes the leading comma, giving "'A01','B02'" in the example above.
            return sqlOrgan.Substring(1);
        }

        /// <summary>
        /// 根据编审方案获取部门列表
        /// </summary>
        /// <param name="All">是否以“全部部门”显示</param>
        /// <returns></returns>
        public DataSet GetAllOrgan(bool isFormAudit, out bool All)
        {
            // Reads distinct organ codes and names from the BG_MKV_InputTableListAll view, ordered
            // by code; with isFormAudit only rows where iState = 1 count.
            string sqlQuery = "";
            sqlQuery = "SELECT DISTINCT \n\tBG_MKV_InputTableListAll.cOrganCode, BG_MKV_InputTableListAll.cOrganName\nFROM BG_MKV_InputTableListAll ";
            if (isFormAudit)
                sqlQuery += " WHERE iState = 1 ";
            sqlQuery += " ORDER BY BG_MKV_InputTableListAll.cOrganCode";
            base.Transaction.Open();

            cmd = base.Transaction.NewCommand();
            cmd.CommandText = sqlQuery;

            da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            DataSet ds = new DataSet();
            try
            {
                da.Fill(ds);
                // All is set true on every successful return; when Fill throws, the exception is
                // rethrown and the out value is never observed.
                All = true;
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        # endregion

        #region 表头相关

        /// <summary>
        /// 读取表头数据
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <param name="formCode">表代码</param>
        /// <param name="organCode">单位(部门)代码</param>
        /// <returns>0：编制人 1：编制日期 2：供电量</returns>
        public Array GetFormHeadInfo(string versionCode, string formCode, string organCode)
        {
            // Defaults to three empty strings, so a missing row still yields an array of length 3.
            string[] Rows = { "", "", "" };

            SqlDataReader dr = null;
            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_GetFormHeadInfo]";
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                dr = cmd.ExecuteReader();
                // Only the first row is read; any further rows are ignored.
                if (dr.Read())
                {
                    Rows[0] = dr[0].ToString();
                    Rows[1] = dr[1].ToString();
                    Rows[2] = dr[2].ToString();
                }
                dr.Close();
                return Rows;
            }
            catch (Exception ex)
            {
                base.ShareString = ex.Message;
                // On error the result is null rather than the empty-string array, with the reason
                // in ShareString.
                return null;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        # endregion
        /// <summary>
        /// 请求单个单元格的内容
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="organCode"></param>
        /// <param name="cItemCode"></param>
        /// <param name="cTargetCode"></param>
        /// <returns></returns>
        public DataSet GetSingleRowData(string formCode, string organCode, string cItemCode, string cTargetCode)
        {
            // Returns the rows of one cell, keyed by form, target, item and organ, from a
            // procedure chosen by the target code.
            DataSet result = new DataSet();
            try
            {
                base.Transaction.Open();

                cmd = base.Transaction.NewCommand();
                // The fourth character of the target code picks the procedure: "7" sends it to the
                // text-data procedure, anything else to the numeric one. The code must have at
                // least four characters. Example: "ABC7DEFG" uses the text procedure, "ABC1DEFG"
                // the numeric one.
                if (cTargetCode.Substring(3, 1) == "7")
                    cmd.CommandText = "[BG_MK_GetSingleRowDataText]";
                else
                    cmd.CommandText = "[BG_MK_GetSingleRowData]";
                // The adapter keeps a reference to cmd, so the type, timeout and parameters set
                // after this line still apply when Fill runs.
                da = new SqlDataAdapter(cmd);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@targetCode", cTargetCode);
                cmd.Parameters.AddWithValue("@itemCode", cItemCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                da.Fill(result);
                return result;
            }
            catch (Exception ex)
            {
                base.ShareString = ex.Message;
                // Errors return null with the message in ShareString.
                return null;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// Returns Audited only when no state row of the given type's forms with iSource = 0 has
        /// iState below 3; every other outcome throws AppException.
        /// </summary>
        public FormStatusEnum GetFormUpState(string versionCode, FormType formType)
        {
            try
            {
                base.Transaction.Open();

                SqlCommand myCommand = base.Transaction.NewCommand();
                myCommand.CommandText = "[BG_MK_TableStateListAll]";
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandTimeout = 1200;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@versionCode", versionCode);
                da = new SqlDataAdapter();
                da.SelectCommand = myCommand;
                StateData ds = new StateData();
                // State rows come from the same procedure that TableStateListAll uses; the command
                // is then reused for a text query.
                da.Fill(ds, ds.BG_State.TableName);

                myCommand.CommandText = "SELECT cFormCode FROM BG_Form WHERE iSource = 0 AND iFormType = @type";
                myCommand.CommandType = System.Data.CommandType.Text;
                myCommand.Parameters.Clear();
                // The FormType value is converted to a 16-bit integer for the @type parameter.
                myCommand.Parameters.AddWithValue("@type", Convert.ToInt16(formType));
                SqlDataReader dr = myCommand.ExecuteReader();
                string formCodes = "";
                // Builds a list such as ",'F01','F02'"; the leading comma is dropped when it is
                // put into the filter.
                while (dr.Read())
                {
                    formCodes += ",'" + dr.GetString(0) + "'";
                }
                dr.Close();
                // No form of this type with iSource = 0 throws the Making.5610 resource exception
                // before any state is checked.
                if (formCodes.Length == 0)
                {
                    AppException e = new AppException("Making.5610");
                    //无可应用的预算表 限制误操作
                    throw e;
                }
                //检查是否有所有的情形报表都已经提交了 如果是，应该是可以允许汇总的
                DataRow[] rows = ds.BG_State.Select("cFormCode in (" + formCodes.Substring(1) + ") and iState < 3");
                // Any listed form with a state row below 3 throws Making.5601. Example: F01 at
                // state 3 and F02 at state 2 throws; both at 3 or above returns Audited. A form
                // with no state row does not block the result.
                if (rows.Length > 0)
                {
                    AppException e = new AppException("Making.5601");
                    //全局参数而误操作，当前不能操作，
                    throw e;
                }

                myCommand.Parameters.Clear();
                return FormStatusEnum.Audited;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// Returns whether any BG_FormData row exists for the form, version and state whose organ
        /// code starts with organCode. Example: "01" matches "01" and "0105"; an empty organCode
        /// matches every non-null organ code.
        /// </summary>
        public bool FormIsExistOrgan(string versionCode, string formCode, string organCode, int iState)
        {

            string sqlQuery = "";
            sqlQuery = "select count(*) from BG_FormData where cFormCode = @formCode and cOrgancode like @organCode + '%' and cVersionCode = @versionCode and iState = @state";
            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = sqlQuery;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.Parameters.AddWithValue("@state", iState);
                // Convert.ToInt32 turns the boxed count from ExecuteScalar into an int.
                int count = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Parameters.Clear();
                if (count == 0) return false;
                else return true;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        # region 删除版本数据(全部删除.wait)
        /// <summary>
        /// 版本的全部删除
        /// </summary>
        /// <param name="versionCode">上报版本</param>
        /// <returns></returns>
        public bool DelVersionData(string versionCode)
        {
            // The guard and the deletes run as one batch: if any form of the version has iState
            // above 1, RAISERROR with severity 16 stops it and surfaces as an exception. Otherwise
            // link rows in BG_FormListBGDatas are removed first, joined on cFBDId to numeric and
            // text data, then form, numeric and text rows. Quotes in the resource text are doubled
            // so it stays a valid SQL literal.
            String sql = @"IF EXISTS (SELECT * FROM BG_FormData WHERE iState > 1 AND cVersionCode = @versionCode)
	RAISERROR ('" + BudgetResMgr.GetResString("Making.5003").Replace("'", "''") + @"', 16, 1)
ELSE
BEGIN
	BEGIN TRANSACTION
	DELETE BG_FormListBGDatas
	FROM BG_FormListBGDatas INNER JOIN
		BG_FormBGDatas ON 
		BG_FormListBGDatas.cFBDId = BG_FormBGDatas.cFBDId
	WHERE (BG_FormBGDatas.cVersionCode = @versionCode)
	DELETE BG_FormListBGDatas
	FROM BG_FormListBGDatas INNER JOIN
		BG_FormBGTextDatas BG_FormBGDatas ON 
		BG_FormListBGDatas.cFBDId = BG_FormBGDatas.cFBDId
	WHERE (BG_FormBGDatas.cVersionCode = @versionCode)
	DELETE FROM BG_FormData WHERE cVersionCode = @versionCode
	DELETE FROM BG_FormBgDatas WHERE cVersionCode = @versionCode
	DELETE FROM BG_FormBgTextDatas WHERE cVersionCode = @versionCode
	COMMIT TRANSACTION
END";

            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = sql;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandTimeout = 1200;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                // True means the batch ran without error; the version may simply have had no rows.
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                // The guard's RAISERROR lands here too, so its message goes to ShareString and
                // false is returned; messages containing lock text get the Making.5555 resource
                // instead.
                if (ex.Message.IndexOf("lock") > 0)
                    base.ShareString = BudgetResMgr.GetResString("Making.5555");//正有其他用户编制指定的预算表，请稍候重新发起操作
                else
                    base.ShareString = ex.Message;
                return false;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        # endregion

        # region 删除 若编辑则保存时先删除原始数据
        /// <summary>
        /// 删除指定单表基础预算数值数据
        /// </summary>
        /// <param name="formCode">表代码</param>
        public void DelBudgetDataByForm(string formCode)
        {

            try
            {
                base.Transaction.Open();
                // A local command keyed only by form code; the shared cmd field is not touched, no
                // Begin/Commit is done here, and errors propagate after Close.
                SqlCommand cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_DelBudgetData]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        #endregion
        /// <summary>
        /// 根据版本代码，编制代码，单位(群)代码获取 编制数据集(只读)
        /// 显示预算编制查询界面
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <param name="formCode">编制代码</param>
        /// <param name="organCode">单位(群)代码</param>
        /// <returns>数据集{预算数据,文本数据}</returns>
        public DataSet BudgetConsultQuery(string versionCode, string formCode, string organCode)
        {
            // The result is a plain DataSet holding copies of two typed tables, numeric first and
            // text second.
            DataSet ds = new DataSet();
            BudgetData formBGdata = new BudgetData();
            BudgetDataText formTextdata = new BudgetDataText();
            da = new SqlDataAdapter();
            MakingSql makeSql = new MakingSql();
            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                //预编译 更改查询语句从预算历史导入编制表中的数据
                cmd.CommandText = makeSql.GetBudgetDataEx(BudgetDataType.Outturn, versionCode, formCode, organCode);
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                da.SelectCommand = cmd;
                // The numeric SQL from MakingSql runs as plain text with the three values bound as
                // parameters.
                da.Fill(formBGdata.BG_FormBGDatas);
                //执行对文本数据的查询
                cmd.CommandText = makeSql.GetBudgetDataEx(BudgetDataType.Text, versionCode, formCode, organCode);
                // Same parameters, now with the text SQL, into the separate text table.
                da.Fill(formTextdata.BG_FormBGDatas);
                //预算数值与文本数据复制给数据集单元
                ds.Tables.Add(formBGdata.BG_FormBGDatas.Copy());
                ds.Tables.Add(formTextdata.BG_FormBGDatas.Copy());
            }
            catch (Exception ex)
            {
                // Tables are added only after both fills, so a failed query leaves ds without
                // tables and its message here.
                base.ShareString = ex.Message;
            }
            finally
            {
                base.Transaction.Close();
            }

            // On error it returns whatever was filled before the failure.
            return ds;

        }

        /// <summary>
        /// 根据版本代码，编制代码，单位(群)代码 获取编制数据集(只读)
        /// 显示预算汇总查询界面
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <param name="formCode">编制代码</param>
        /// <param name="organCode">单位(群)代码</param>
        /// <returns>数据集{预算数据}</returns>
        public BudgetDataCell GroupBudgetQuery(string versionCode, string formCode, string organCode)
        {
            // Group query: MakingSql builds numeric then text SQL over the group tables, both
            // filled into one BudgetDataCell table; errors propagate after Close.
            MakingSql makeSql = new MakingSql();
            //预算数值与文本两个表合并成一个OwnerDataSet单元
            BudgetDataCell ds = new BudgetDataCell();
            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();

                // Set before AnalyQuerySql is called so both generated statements are built with
                // the flag on.
                makeSql.IsGroupQuery = true;
                //查询数值数据
                cmd.CommandText = makeSql.AnalyQuerySql("BG_GroupFormBGDatas", "BG_MKV_GroupBudgetQueryEx", 1, 12, FormType.Basic, BudgetDataType.Outturn);
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds.Tables[0]);
                //第二次查询 文本数据
                cmd.CommandText = makeSql.AnalyQuerySql("BG_GroupFormBGTextDatas", "BG_MKV_GroupBudgetQueryEx", 1, 12, FormType.Basic, BudgetDataType.Text);
                // Same parameters and adapter; only the SQL text changes, so the text rows are
                // added after the numeric ones.
                da.Fill(ds.Tables[0]);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        /// <summary>
        /// 执行对表的编制数据的保存
        /// </summary>
        /// <param name="versionCode">版本代码</param>
        /// <param name="formCode">表代码</param>
        /// <param name="organCode">单位代码</param>
        /// <param name="formType">预算表的类型</param>
        /// <param name="organizer">编制人的名称</param>
        public void SetFormOrganizer(string versionCode, string formCode, string organCode, int formType, string organizer)
        {
            // Calls BG_MK_Making with the organizer and form keys; there is no Begin or Commit
            // here, so when SaveBudgetData calls it, it runs between that method's Begin and
            // Commit.
            try
            {
                base.Transaction.Open();
                //执行存储过程对表状态栏的状态设置
                cmd = base.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_Making]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@organizer", organizer);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.Parameters.AddWithValue("@formType", formType);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 修改预算编制 前判断形式下的被锁定的行 把这些行的数据又备份下来的数据取回来在备份一遍
        /// </summary>
        /// <param name="formCode">预算表的编号</param>
        public void ResetFormRowMaking(string versionCode, string formCode, string organCode)
        {
            // Removes, from both numeric and text tables, every row of the version whose item code
            // and last three target-code characters occur among this form's rows. When the form's
            // bMakingDutyOrganSame is 1, both sides are limited to caliber key 'Organ' with code
            // @organCode. Example: a form row with item I1 and target X0000123 removes all version
            // rows with item I1 and a target ending in 123. The outer WHERE filters only by
            // version, so rows of other forms sharing that pair are removed as well.
            string sqlQuery = @"declare @same SMALLINT
set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode)
if (@same = 1)
BEGIN
	delete BG_FormBGDatas from BG_FormBGDatas INNER JOIN
	(SELECT DISTINCT cItemCode, RIGHT(cTargetCode,3) cTargetGroup
	FROM BG_FormBGDatas
	where cVersionCode = @versionCode AND cFormCode = @formCode AND cCaliberKey1 = 'Organ' AND cCaliberCode1 = @organCode) a ON
	BG_FormBGDatas.cItemCode = a.cItemCode and RIGHT(cTargetCode,3) = a.cTargetGroup AND cCaliberKey1 = 'Organ' AND cCaliberCode1 = @organCode
	WHERE cVersionCode = @versionCode
	delete BG_FormBGTextDatas from BG_FormBGTextDatas INNER JOIN
	(SELECT DISTINCT cItemCode, RIGHT(cTargetCode,3) cTargetGroup
	FROM BG_FormBGTextDatas
	where cVersionCode = @versionCode AND cFormCode = @formCode AND cCaliberKey1 = 'Organ' AND cCaliberCode1 = @organCode) a ON
	BG_FormBGTextDatas.cItemCode = a.cItemCode and RIGHT(cTargetCode,3) = a.cTargetGroup AND cCaliberKey1 = 'Organ' AND cCaliberCode1 = @organCode
	WHERE cVersionCode = @versionCode
END
else
BEGIN
	delete BG_FormBGDatas from BG_FormBGDatas INNER JOIN
	(SELECT DISTINCT cItemCode, RIGHT(cTargetCode,3) cTargetGroup
	FROM BG_FormBGDatas
	where cVersionCode = @versionCode AND cFormCode = @formCode) a ON
	BG_FormBGDatas.cItemCode = a.cItemCode and RIGHT(cTargetCode,3) = a.cTargetGroup
	WHERE cVersionCode = @versionCode
	delete BG_FormBGTextDatas from BG_FormBGTextDatas INNER JOIN
	(SELECT DISTINCT cItemCode, RIGHT(cTargetCode,3) cTargetGroup
	FROM BG_FormBGTextDatas
	where cVersionCode = @versionCode AND cFormCode = @formCode) a ON
	BG_FormBGTextDatas.cItemCode = a.cItemCode and RIGHT(cTargetCode,3) = a.cTargetGroup
	WHERE cVersionCode = @versionCode
END";
            // Runs as text with the default command type, without Begin or Commit; errors
            // propagate after Close.
            try
            {
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();

                cmd.CommandText = sqlQuery;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 设置为预算编制时是否删除原数据
        /// </summary>
        public bool IsSaveAndDelOldData
        {
            // Read only by the seven-argument SaveBudgetData; once set it stays in effect for
            // later saves on this instance until changed.
            get { return mIsDelOldData; }
            set { mIsDelOldData = value; }
        }
        /// <summary>
        /// 添加命令存储过程参数
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="dataType">数据类型</param>
        /// <param name="formType">表的类型</param>
        internal static void AddCmdParam(SqlCommand cmd, BudgetDataType dataType, FormType formType)
        {
            // Every parameter is bound by source column, so the adapter reads each row's item,
            // target and caliber columns; the sizes cap string lengths, for example target codes
            // at 8 characters.
            cmd.Parameters.Add("@itemCode", SqlDbType.NVarChar, 20, "cItemCode");
            cmd.Parameters.Add("@targetCode", SqlDbType.NChar, 8, "cTargetCode");
            cmd.Parameters.Add("@caliberKey1", SqlDbType.NVarChar, 20, "cCaliberKey1");
            cmd.Parameters.Add("@caliberCode1", SqlDbType.NVarChar, 90, "cCaliberCode1");
            cmd.Parameters.Add("@caliberKey2", SqlDbType.NVarChar, 20, "cCaliberKey2");
            cmd.Parameters.Add("@caliberCode2", SqlDbType.NVarChar, 90, "cCaliberCode2");
            cmd.Parameters.Add("@caliberKey3", SqlDbType.NVarChar, 20, "cCaliberKey3");
            cmd.Parameters.Add("@caliberCode3", SqlDbType.NVarChar, 90, "cCaliberCode3");
            //条件易获取的预算参数
            if (formType == FormType.Basic || formType == FormType.AntetypeOpposeMakingSche)
            {
                // Basic and AntetypeOpposeMakingSche forms add version, a 10-character form code,
                // period type, row id and the dynamic flag; form types other than these and
                // AntetypeFact get none of these parameters.
                cmd.Parameters.Add("@versionCode", SqlDbType.NVarChar, 6, "cVersionCode");
                cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 10, "cFormCode");
                cmd.Parameters.Add("@periodType", SqlDbType.SmallInt, 2, "iPeriodType");
                cmd.Parameters.Add("@rowID", SqlDbType.Int, 4, "iRowID");
                cmd.Parameters.Add("@dynamic", SqlDbType.Bit, 1, "bDynamic");
            }
            //执行预算 条件不易获取的预算参数使用明细表配置方案
            else if (formType == FormType.AntetypeFact)
            {
                // Fact forms carry only a form code, allowed up to 20 characters instead of 10.
                cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 20, "cFormCode");
            }
            // The twelve period parameters, fPeriod1 to fPeriod12, follow the data type: strings
            // of up to 256 characters for text data, Decimal for anything else.
            if (dataType == BudgetDataType.Text)
            {
                cmd.Parameters.Add("@period1", SqlDbType.NVarChar, 256, "fPeriod1");
                cmd.Parameters.Add("@period2", SqlDbType.NVarChar, 256, "fPeriod2");
                cmd.Parameters.Add("@period3", SqlDbType.NVarChar, 256, "fPeriod3");
                cmd.Parameters.Add("@period4", SqlDbType.NVarChar, 256, "fPeriod4");
                cmd.Parameters.Add("@period5", SqlDbType.NVarChar, 256, "fPeriod5");
                cmd.Parameters.Add("@period6", SqlDbType.NVarChar, 256, "fPeriod6");
                cmd.Parameters.Add("@period7", SqlDbType.NVarChar, 256, "fPeriod7");
                cmd.Parameters.Add("@period8", SqlDbType.NVarChar, 256, "fPeriod8");
                cmd.Parameters.Add("@period9", SqlDbType.NVarChar, 256, "fPeriod9");
                cmd.Parameters.Add("@period10", SqlDbType.NVarChar, 256, "fPeriod10");
                cmd.Parameters.Add("@period11", SqlDbType.NVarChar, 256, "fPeriod11");
                cmd.Parameters.Add("@period12", SqlDbType.NVarChar, 256, "fPeriod12");
            }
            else
            {
                cmd.Parameters.Add("@period1", SqlDbType.Decimal, 13, "fPeriod1");
                cmd.Parameters.Add("@period2", SqlDbType.Decimal, 13, "fPeriod2");
                cmd.Parameters.Add("@period3", SqlDbType.Decimal, 13, "fPeriod3");
                cmd.Parameters.Add("@period4", SqlDbType.Decimal, 13, "fPeriod4");
                cmd.Parameters.Add("@period5", SqlDbType.Decimal, 13, "fPeriod5");
                cmd.Parameters.Add("@period6", SqlDbType.Decimal, 13, "fPeriod6");
                cmd.Parameters.Add("@period7", SqlDbType.Decimal, 13, "fPeriod7");
                cmd.Parameters.Add("@period8", SqlDbType.Decimal, 13, "fPeriod8");
                cmd.Parameters.Add("@period9", SqlDbType.Decimal, 13, "fPeriod9");
                cmd.Parameters.Add("@period10", SqlDbType.Decimal, 13, "fPeriod10");
                cmd.Parameters.Add("@period11", SqlDbType.Decimal, 13, "fPeriod11");
                cmd.Parameters.Add("@period12", SqlDbType.Decimal, 13, "fPeriod12");
            }
        }

        #region 清除旧数据

        private void DelOldData(string versionCode, string formCode, string organCode)
        {
            string sql = "";
            sql = @"declare @same SMALLINT
set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode)

DELETE BG_FormBgDatas
FROM BG_FormBgDatas INNER JOIN
	BG_MKV_BudgetQueryEx BG_MKV_BudgetQuery ON 
	BG_FormBgDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND 
	RIGHT(BG_FormBgDatas.cTargetCode,3) = RIGHT(BG_MKV_BudgetQuery.cTargetCode,3) AND 
	isnull(BG_FormBgDatas.cCaliberKey1,'') = isnull(BG_MKV_BudgetQuery.cCaliberKey1,'') AND
	CASE WHEN @same = 1 THEN @organCode ELSE BG_MKV_BudgetQuery.cCaliberCode1 END = BG_FormBgDatas.cCaliberCode1 AND
	isnull(BG_FormBgDatas.cCaliberKey2,'') = isnull(BG_MKV_BudgetQuery.cCaliberKey2,'') AND
	isnull(BG_FormBgDatas.cCaliberCode2,'') = isnull(BG_MKV_BudgetQuery.cCaliberCode2,'') AND
	isnull(BG_FormBgDatas.cCaliberKey3,'') = isnull(BG_MKV_BudgetQuery.cCaliberKey3,'') AND
	isnull(BG_FormBgDatas.cCaliberCode3,'') = isnull(BG_MKV_BudgetQuery.cCaliberCode3,'') AND
	BG_FormBgDatas.cVersionCode = @versionCode AND (BG_MKV_BudgetQuery.cVersionCode = @versionCode or BG_MKV_BudgetQuery.cVersionCode IS NULL)
WHERE BG_MKV_BudgetQuery.cFormCode = @formCode";    //预算表基表

            // Opens and closes the wrapper itself and uses a local command, so when called inside
            // SaveBudgetData the caller's cmd stays intact.
            base.Transaction.Open();

            SqlCommand myCommand = base.Transaction.NewCommand();
            myCommand.CommandText = sql;
            myCommand.CommandType = System.Data.CommandType.Text;
            myCommand.Parameters.Clear();
            myCommand.Parameters.AddWithValue("@versionCode", versionCode);
            myCommand.Parameters.AddWithValue("@formCode", formCode);
            myCommand.Parameters.AddWithValue("@organCode", organCode);
            myCommand.ExecuteNonQuery();
            myCommand.Parameters.Clear();

            base.Transaction.Close();

        }

        #endregion

        #region 清除动态预算表的多余数据

        /// <summary>
        /// 清除动态预算表的多余数据
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formCode"></param>
        /// <param name="organCode"></param>
        private void ClearDynamicWasteData(string versionCode, string formCode, string organCode)
        {
            // Clears numeric rows first, then text rows, through a MakingServiceAccess sharing
            // this wrapper; the using block disposes it after both calls.
            BudgetDataType bType = BudgetDataType.Outturn;

            using (MakingServiceAccess makingServiceAccess = new MakingServiceAccess(this.GetLoginData(), this.Transaction))
            {
                makingServiceAccess.ClearDynamicWasteData(versionCode, formCode, organCode, bType);

                bType = BudgetDataType.Text;
                makingServiceAccess.ClearDynamicWasteData(versionCode, formCode, organCode, bType);
            }
        }

        #endregion

        /// <summary>
        /// 修改预算编制 前判断形式下的被锁定的行 把这些行的数据又备份下来的数据取回来在备份一遍
        /// </summary>
        /// <param name="formCode">预算表的编号</param>
        public void ResetDynamicRowMaking(string versionCode, string formCode, string organCode)
        {
            // Like ResetFormRowMaking but limited to rows with bDynamic = 1, and it also matches
            // all three caliber key and code pairs. Null keys and codes are compared as empty
            // strings, so a null on one side matches a null on the other.
            string sqlQuery = @"declare @same SMALLINT
set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode)
if (@same = 1)
BEGIN
	delete BG_FormBGDatas from BG_FormBGDatas INNER JOIN
	(SELECT cItemCode, RIGHT(cTargetCode,3) cTargetGroup, cCaliberKey1, cCaliberKey2, cCaliberKey3, cCaliberCode1, cCaliberCode2, cCaliberCode3
	FROM BG_FormBGDatas
	where cVersionCode = @versionCode AND cFormCode = @formCode AND cCaliberKey1 = 'Organ' AND cCaliberCode1 = @organCode AND bDynamic = 1) a ON
	BG_FormBGDatas.cItemCode = a.cItemCode and RIGHT(cTargetCode,3) = a.cTargetGroup AND BG_FormBGDatas.cCaliberKey1 = 'Organ' AND BG_FormBGDatas.cCaliberCode1 = @organCode AND
   isnull(BG_FormBGDatas.cCaliberKey1,'') = isnull(a.cCaliberKey1,'') AND isnull(BG_FormBGDatas.cCaliberKey2,'') = isnull(a.cCaliberKey2,'') AND isnull(BG_FormBGDatas.cCaliberKey3,'') = isnull(a.cCaliberKey3,'') AND
   isnull(BG_FormBGDatas.cCaliberCode1,'') = isnull(a.cCaliberCode1,'') AND isnull(BG_FormBGDatas.cCaliberCode2,'') = isnull(a.cCaliberCode2,'') AND isnull(BG_FormBGDatas.cCaliberCode3,'') = isnull(a.cCaliberCode3,'')
	WHERE cVersionCode = @versionCode
	delete BG_FormBGTextDatas from BG_FormBGTextDatas AS BG_FormBGDatas INNER JOIN
	(SELECT cItemCode, RIGHT(cTargetCode,3) cTargetGroup, cCaliberKey1, cCaliberKey2, cCaliberKey3, cCaliberCode1, cCaliberCode2, cCaliberCode3
	FROM BG_FormBGTextDatas
	where cVersionCode = @versionCode AND cFormCode = @formCode AND cCaliberKey1 = 'Organ' AND cCaliberCode1 = @organCode AND bDynamic = 1) a ON
	BG_FormBGDatas.cItemCode = a.cItemCode and RIGHT(cTargetCode,3) = a.cTargetGroup AND BG_FormBGDatas.cCaliberKey1 = 'Organ' AND BG_FormBGDatas.cCaliberCode1 = @organCode AND
   isnull(BG_FormBGDatas.cCaliberKey1,'') = isnull(a.cCaliberKey1,'') AND isnull(BG_FormBGDatas.cCaliberKey2,'') = isnull(a.cCaliberKey2,'') AND isnull(BG_FormBGDatas.cCaliberKey3,'') = isnull(a.cCaliberKey3,'') AND
   isnull(BG_FormBGDatas.cCaliberCode1,'') = isnull(a.cCaliberCode1,'') AND isnull(BG_FormBGDatas.cCaliberCode2,'') = isnull(a.cCaliberCode2,'') AND isnull(BG_FormBGDatas.cCaliberCode3,'') = isnull(a.cCaliberCode3,'')
	WHERE cVersionCode = @versionCode
END
else
BEGIN
	delete BG_FormBGDatas from BG_FormBGDatas INNER JOIN
	(SELECT cItemCode, RIGHT(cTargetCode,3) cTargetGroup, cCaliberKey1, cCaliberKey2, cCaliberKey3, cCaliberCode1, cCaliberCode2, cCaliberCode3
	FROM BG_FormBGDatas
	where cVersionCode = @versionCode AND cFormCode = @formCode AND bDynamic = 1) a ON
	BG_FormBGDatas.cItemCode = a.cItemCode and RIGHT(cTargetCode,3) = a.cTargetGroup AND
   isnull(BG_FormBGDatas.cCaliberKey1,'') = isnull(a.cCaliberKey1,'') AND isnull(BG_FormBGDatas.cCaliberKey2,'') = isnull(a.cCaliberKey2,'') AND isnull(BG_FormBGDatas.cCaliberKey3,'') = isnull(a.cCaliberKey3,'') AND
   isnull(BG_FormBGDatas.cCaliberCode1,'') = isnull(a.cCaliberCode1,'') AND isnull(BG_FormBGDatas.cCaliberCode2,'') = isnull(a.cCaliberCode2,'') AND isnull(BG_FormBGDatas.cCaliberCode3,'') = isnull(a.cCaliberCode3,'')
	WHERE cVersionCode = @versionCode
	delete BG_FormBGTextDatas from BG_FormBGTextDatas AS BG_FormBGDatas INNER JOIN
	(SELECT cItemCode, RIGHT(cTargetCode,3) cTargetGroup, cCaliberKey1, cCaliberKey2, cCaliberKey3, cCaliberCode1, cCaliberCode2, cCaliberCode3
	FROM BG_FormBGTextDatas
	where cVersionCode = @versionCode AND cFormCode = @formCode AND bDynamic = 1) a ON
	BG_FormBGDatas.cItemCode = a.cItemCode and RIGHT(cTargetCode,3) = a.cTargetGroup AND
   isnull(BG_FormBGDatas.cCaliberKey1,'') = isnull(a.cCaliberKey1,'') AND isnull(BG_FormBGDatas.cCaliberKey2,'') = isnull(a.cCaliberKey2,'') AND isnull(BG_FormBGDatas.cCaliberKey3,'') = isnull(a.cCaliberKey3,'') AND
   isnull(BG_FormBGDatas.cCaliberCode1,'') = isnull(a.cCaliberCode1,'') AND isnull(BG_FormBGDatas.cCaliberCode2,'') = isnull(a.cCaliberCode2,'') AND isnull(BG_FormBGDatas.cCaliberCode3,'') = isnull(a.cCaliberCode3,'')
	WHERE cVersionCode = @versionCode
END";
            try
            {
                // No Begin or Commit here; errors propagate after Close.
                base.Transaction.Open();
                cmd = base.Transaction.NewCommand();
                //删除时可能为编制或 者为编制后的修改预算的操作
                cmd.CommandText = sqlQuery;
                // The sub-selects have no DISTINCT, but a row matched several times in the join is
                // still deleted only once.
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 获取附件
        /// </summary>
        /// <param name="formCode">表代码</param>
        /// <param name="organCode">单位代码</param>
        /// <returns></returns>
        public AccessoriesData GetAccessoriesData(string formCode, string organCode)
        {
            // Attachment rows for one form and organ, newest dUpdate first; errors propagate after
            // Close.
            AccessoriesData data = new AccessoriesData();
            try
            {
                base.Transaction.Open();

                cmd = base.Transaction.NewCommand();
                cmd.CommandText = @"select * from BG_Accessories
where cFormCode = @formCode and cOrganCode = @organCode
order by dUpdate desc";
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(data.Tables[0]);


                return data;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 保存附件
        /// </summary>
        /// <param name="data"></param>
        public void SaveAccessoriesData(AccessoriesData data)
        {
            try
            {
                base.Transaction.Open();

                cmd = base.Transaction.NewCommand();
                // Per-row upsert keyed on form, organ and file name: a new key inserts, an
                // existing key updates uploader and date. The insert names no columns, so
                // BG_Accessories must take exactly these five values in this order.
                cmd.CommandText = @"if (select count(*) from BG_Accessories
       where cFormCode = @formCode and cOrganCode = @organCode and cFileName = @fileName)=0
   insert into BG_Accessories values(@formCode,@organCode,@fileName,@upUserName,@upDate)
else
   update BG_Accessories set cUpUserName = @upUserName,dUpDate=@upDate where cFormCode = @formCode and cOrganCode = @organCode and cFileName = @fileName";

                // Sizes cap each string sent, for example organ codes at 18 characters; values are
                // read from the named columns of each row.
                cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 10, "cFormCode");
                cmd.Parameters.Add("@organCode", SqlDbType.NVarChar, 18, "cOrganCode");
                cmd.Parameters.Add("@fileName", SqlDbType.NVarChar, 255, "cFileName");
                cmd.Parameters.Add("@upUserName", SqlDbType.NVarChar, 20, "cUpUserName");
                cmd.Parameters.Add("@upDate", SqlDbType.DateTime, 8, "dUpDate");

                da = new SqlDataAdapter();
                // Added and Modified rows both run the upsert; no DeleteCommand is set, so Deleted
                // rows make Update throw.
                da.InsertCommand = cmd;
                da.UpdateCommand = cmd;
                da.Update(data.Tables[0]);

            }
            finally
            {
                base.Transaction.Close();
            }

        }
        /// <summary>
        /// 删除附件
        /// </summary>
        /// <param name="data"></param>
        public void DeleteAccessoriesData(AccessoriesData data)
        {
            try
            {
                base.Transaction.Open();

                cmd = base.Transaction.NewCommand();
                // Deletes the row only when its key exists, so a file that is already gone causes
                // no error.
                cmd.CommandText = @"if (select count(*) from BG_Accessories
       where cFormCode = @formCode and cOrganCode = @organCode and cFileName = @fileName)>0
   delete from BG_Accessories where cFormCode = @formCode and cOrganCode = @organCode and cFileName = @fileName";

                cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 10, "cFormCode");
                cmd.Parameters.Add("@organCode", SqlDbType.NVarChar, 18, "cOrganCode");
                cmd.Parameters.Add("@fileName", SqlDbType.NVarChar, 255, "cFileName");

                da = new SqlDataAdapter();
                // Only DeleteCommand is set, so the table passed in may hold Deleted and Unchanged
                // rows; Added or Modified rows make Update throw.
                da.DeleteCommand = cmd;
                da.Update(data.Tables[0]);

            }
            finally
            {
                base.Transaction.Close();
            }

        }
        /// <summary>
        /// Called by BudgetForepartQuery before the reload; each cTargetCode must have at least one
        /// character. Example: rows with codes 2A, 2B and 1C end as just 1C.
        /// </summary>
        private void RemoveForepartTarget(BudgetDataCell ds)
        {
            //倒着删除数据 调整数据顺序 由于删除了单行的数据 导致下面的行不能删除 跳过相邻的行
            for (int i = ds.Tables[0].Rows.Count - 1; i >= 0; i--)
            {
                if (Convert.ToString(ds.Tables[0].Rows[i]["cTargetCode"]).Substring(0, 1) == "2")
                    ds.Tables[0].Rows.RemoveAt(i);
            }
        }
    }
}
