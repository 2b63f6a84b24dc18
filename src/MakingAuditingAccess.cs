/*
 * Reads and changes the audit state of budget form data, using stored procedures and parameterized
 * SQL run on commands from Transaction. The single-form calls check state, audit, record an
 * opinion or cancel an audit. The batch calls list candidate forms, count them, and move them from
 * state 2 to state 3 inside one SQL transaction. The last group saves, loads, lists and deletes
 * binary history snapshots in BG_HistoryData. Each data method opens Transaction before its
 * command, and most report failure by returning false, null or 0 with the error text left in
 * ShareString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework.Resources;
using SELSARO.U8.Budget.SystemFramework;
using System.Collections.Generic;

namespace SELSARO.U8.Budget.Access {
    public class MakingAuditingAccess : AccessBase {

        /// <summary>
        /// 批量的时候用到的DataAdapter对象
        /// </summary>
        private SqlDataAdapter da;
        /// <summary>
        /// Shared command field, reassigned by GetAuditingInfo, the check, batch and history-date
        /// methods, and BgFormDataFileDel. Methods that declare a local cmd leave this field
        /// untouched.
        /// </summary>
        private SqlCommand cmd;

        public MakingAuditingAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans) {
        }

        /// <summary>
        /// 将逗号分隔的编码列表转换为参数列表
        /// </summary>
        /// <param name="prefix">参数名前缀</param>
        /// <param name="list">编码列表</param>
        /// <param name="parameters">生成的参数</param>
        /// <returns>参数名列表</returns>
        private static string ListParameters(string prefix, string list, List<SqlParameter> parameters) {
            // A null or empty list gives an empty name string and adds no parameters.
            if (string.IsNullOrEmpty(list))
                return "";
            // Each comma-separated item becomes its own parameter. An item wrapped in single
            // quotes loses the quotes and has doubled quotes collapsed. For example "'A01',
            // 'B''2'" gives @form0 = A01 and @form1 = B'2, and returns "@form0,@form1" for use in
            // an IN list.
            string[] items = list.Split(',');
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++) {
                string item = items[i].Trim();
                if (item.Length >= 2 && item[0] == '\'' && item[item.Length - 1] == '\'')
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                // Names depend only on prefix and index. Two lists added to the same command
                // therefore need different prefixes, as BatchAuditing does with @form and @organ.
                names[i] = prefix + i;
                parameters.Add(new SqlParameter(names[i], item));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 获取审核数据
        /// </summary>
        /// <param name="versionCode">版本</param>
        /// <param name="formCode">表号</param>
        /// <param name="organCode">单位</param>
        /// <param name="group">是否汇总表</param>
        /// <returns>数组（审核状态，审核签字，签字时间）</returns>
        public System.Array GetAuditingInfo(string versionCode, string formCode, string organCode, bool group) {
            string[] returnInfo = new string[3] {"","",""};
            SqlDataReader dr = null;

            try {
                Transaction.Open();

                cmd = Transaction.NewCommand();
                // group selects the procedure for summary forms. Both procedures take the same
                // three inputs.
                if(group)
                    cmd.CommandText = "[BG_MK_GetGroupAuditingInfo]";
                else
                    cmd.CommandText = "[BG_MK_GetAuditingInfo]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4,
                    ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));
                // SingleRow reads at most the first row. When the procedure returns none, HasRows
                // is false and the method returns null.
                dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                dr.Read();
                if (!dr.HasRows)
                    return null;

                // Column 0 is read as a 16-bit integer and turned into text. Column 1 may be NULL
                // and then becomes an empty string. Column 2 is read directly as a string.
                returnInfo[0] = dr.GetInt16(0).ToString();
                if (dr.IsDBNull(1))
                    returnInfo[1] = "";
                else
                    returnInfo[1] = dr.GetString(1);
                returnInfo[2] = dr.GetString(2);
                return returnInfo;
            }
            catch (Exception err) {
                // Any failure puts its message in ShareString and returns null. That is the same
                // value as for a missing row, so the result alone cannot tell the two apart.
                ShareString = err.Message;
                return null;
            }
            finally {
                // The reader is closed before Transaction, and only if ExecuteReader got far
                // enough to create it.
                if (dr != null)
                    dr.Close();
                Transaction.Close();
            }
        }

        /// <summary>
        /// 审核操作
        /// </summary>
        /// <param name="versionCode">版本编码</param>
        /// <param name="formCode">报表编码</param>
        /// <param name="organCode">预算单位</param>
        /// <param name="timeStamp">时间戳</param>
        /// <param name="auditor">审核人</param>
        /// <returns>是否成功标识</returns>
        public bool DoAuditing(string versionCode, string formCode, string organCode, string timeStamp, string auditor) {
            Transaction.Open();
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "[BG_MK_Auditing]";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@versionCode", versionCode);  
            cmd.Parameters.AddWithValue("@formCode", formCode);
            cmd.Parameters.AddWithValue("@organCode", organCode);
            cmd.Parameters.AddWithValue("@auditor", auditor);
            
            // The procedure's affected-row count decides the result. Zero rows means nothing was
            // audited, and a resource message is stored in ShareString.
            try {
                //执行返回行数
                if (cmd.ExecuteNonQuery() == 0) {
                    ShareString = BudgetResMgr.GetResString("Making.5555");
                    //没有更新行
                    return false;
                }
                return true;
            }
            catch (Exception err) {
                ShareString = err.Message;
                return false;
            }
            finally {
                cmd.Parameters.Clear();
                Transaction.Close();
            }
        }

        /// <summary>
        /// 审核意见
        /// </summary>
        /// <param name="versionCode">版本编码</param>
        /// <param name="formCode">报表编码</param>
        /// <param name="organCode">预算单位</param>
        /// <param name="timeStamp">时间戳</param>
        /// <param name="idea">审核意见</param>
        /// <returns>是否成功标识</returns>
        public bool AuditingIdea(string versionCode, string formCode, string organCode, string idea, string timeStamp) {
            Transaction.Open();
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "[BG_MK_AuditOpinion]";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@versionCode", versionCode);
            cmd.Parameters.AddWithValue("@formCode", formCode);
            cmd.Parameters.AddWithValue("@organCode", organCode);
            cmd.Parameters.AddWithValue("@auditOpinion", idea);

            // Zero affected rows returns false without setting ShareString, unlike DoAuditing and
            // CancelAuditing, so whatever message was there before remains.
            try {
                //执行返回行数
                if (cmd.ExecuteNonQuery() == 0) {
                    //没有更新行
                    return false;
                }
                return true;
            }
            catch (Exception err) {
                ShareString = err.Message;
                return false;
            }
            finally {
                cmd.Parameters.Clear();
                Transaction.Close();
            }
        }

        /// <summary>
        /// 取消审核
        /// </summary>
        /// <param name="versionCode">版本编码</param>
        /// <param name="formCode">报表编码</param>
        /// <param name="organCode">预算单位</param>
        /// <param name="timeStamp">时间戳</param>
        /// <returns>是否成功标识</returns>
        public bool CancelAuditing(string versionCode, string formCode, string organCode, string timeStamp) {
            try {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                // The first step cancels the audit through the procedure. If it touches no rows,
                // the method stops with a resource message and the second step never runs.
                cmd.CommandText = "[BG_MK_AuditingCancel]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);

                //执行返回行数
                if (cmd.ExecuteNonQuery() == 0) {
                    //没有更新行
                    ShareString = BudgetResMgr.GetResString("Making.5554");
                    return false;
                }
                //取消审核设置为锁定
                cmd.CommandText = "update BG_GroupFormData set iState=2,cAuditOpinion=@auditOpinion\n" +
                    "where cVersionCode=@versionCode and cFormCode=@formCode and iState>2";
                // The same command is reused as plain text, so @versionCode, @formCode and
                // @organCode from the first step stay attached. The update puts BG_GroupFormData
                // rows of this version and form with iState above 2 back to 2 and stores a
                // resource text as the opinion. Its row count is not checked.
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@auditOpinion", BudgetResMgr.GetResString("Making.5609"));
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception err) {
                ShareString = err.Message;
                return false;
            }
            finally {
                Transaction.Close();
            }

        }

        /// <summary>
        /// 检查报表是否已经录入完成，通过检查报表的状态，看是否大于终审状态
        /// </summary>
        public bool AuditingCheck(string versionCode, string formList, string organCode){
            //判断命令字符串
            string cmdString ;
            List<SqlParameter> formParams = new List<SqlParameter>();
            cmdString = "select count(*) from BG_FormData where \n";
            // With no organCode, only version and forms filter the rows. Otherwise, rows of that
            // organ and rows with a null or empty organ both count.
            if(organCode.Length == 0)
                cmdString += "cVersionCode = @versionCode and \n";
            else
                cmdString += "cVersionCode = @versionCode and (isnull(cOrganCode,'') = @organCode or isnull(cOrganCode,'') = '') and \n";
            // Counts rows of the listed forms whose iState is not 3, so the check passes only when
            // every matching row is in state 3. With no matching rows at all, the count is 0 and
            // the check also passes.
            cmdString += "cFormCode in (" + ListParameters("@form", formList, formParams) + ") and iState <> 3";
            try {
                Transaction.Open();
                cmd = Transaction.NewCommand();
                cmd.CommandText = cmdString;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.Parameters.AddRange(formParams.ToArray());
                // ExecuteScalar returns the count, which is compared as text against "0".
                if (cmd.ExecuteScalar().ToString() == "0")
                    return true;
                else {
                    ShareString = BudgetResMgr.GetResString("Making.5012");
                    return false;
                }
            }
            catch (Exception err) {
                ShareString = err.Message;
                return false;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 检查报表是否需要取消审核，通过检查报表的状态，如果审核状态是汇总表，则不需
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formList"></param>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public bool CancelAuditingCheck(string versionCode, string formList, string organCode){
            //判断命令字符串
            string cmdString ;
            List<SqlParameter> formParams = new List<SqlParameter>();
            // The names are built once and used in both queries, so they keep matching the
            // parameters added once.
            string formNames = ListParameters("@form", formList, formParams);
            cmdString = "select count(*) from BG_FormData where ";
            if (organCode.Length == 0)
                cmdString += "cVersionCode = @versionCode and \n";
            else
                cmdString += "cVersionCode = @versionCode and (isnull(cOrganCode,'') = @organCode or isnull(cOrganCode,'') = '') and \n";
            // The first count covers rows of the listed forms already in state 3 for this version
            // and organ filter. Any such row makes the check fail, with the resource message in
            // ShareString.
            cmdString += "cFormCode in (" + formNames + ") and iState = 3";
            try {
                Transaction.Open();
                cmd = Transaction.NewCommand();
                cmd.CommandText = cmdString;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.Parameters.AddRange(formParams.ToArray());

                if (cmd.ExecuteScalar().ToString() == "0") {
                    //非第一次求差
                    if (organCode.Length > 0) {
                        // The second count runs only for a given organ. It covers rows of the
                        // listed forms in this version with iState of 3 or more whose form has no
                        // row at all for organCode. For example, if form F1 has a state-3 row for
                        // organ 02 but none for organ 01, checking organ 01 finds it and fails.
                        cmdString = "SELECT count(*)\n" +
                        "	FROM BG_FormData a\n" +
                        "	WHERE     (cFormCode IN (" + formNames + ")) AND (cVersionCode = @versionCode) AND (NOT EXISTS\n" +
                          "                          (SELECT     *\n" +
                          "		FROM			BG_FormData\n" +
                          "		WHERE      cFormCode = a.cFormCode AND cOrganCode = @organCode)) AND (iState >= 3)";
                        // The command keeps its parameters, so the reused @form names,
                        // @versionCode and @organCode bind to the new text.
                        cmd.CommandText = cmdString;
                        if (cmd.ExecuteScalar().ToString() != "0") {
                            ShareString = BudgetResMgr.GetResString("Making.5006");
                            return false;
                        }
                    }
                    return true;
                }
                else {
                    ShareString = BudgetResMgr.GetResString("Making.5006");
                    return false;
                }
            }
            catch (Exception err) {
                ShareString = err.Message;
                return false;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 批量审核-获取批量审核列表
        /// </summary>
        /// <param name="versionCode"></param>
        /// <returns></returns>
        public DataTable GetBatchAuditingList(string versionCode, string organCode) {
            DataSet returnDs = new DataSet();
            // The adapter and command are kept in the shared fields. Fill adds its result to the
            // new DataSet, and the first table is returned.
            da = new SqlDataAdapter();
            try {
                Transaction.Open();
                cmd = Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_BatchAuditingList]";
                cmd.CommandType = CommandType.StoredProcedure;
                // A 1200-second timeout is set, far above the 30-second default of SqlCommand.
                cmd.CommandTimeout = 1200;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                // A null organCode is sent as SQL NULL. AddWithValue with a plain null value would
                // leave the parameter unsupplied.
                if(organCode==null)
                    cmd.Parameters.AddWithValue("@organCode", DBNull.Value);
                else
			        cmd.Parameters.AddWithValue("@organCode", organCode);
                da.SelectCommand = cmd;
                da.Fill(returnDs);
                return returnDs.Tables[0];
            }
            catch (Exception err) {
                ShareString = err.Message;
                return null;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 批量审核-获取批量取消审核列表
        /// </summary>
        /// <param name="versionCode"></param>
        /// <returns></returns>
        public DataTable GetBatchCancelAuditingList(string versionCode, string organCode) {

            // Localized labels are read first and passed as parameters, so the query returns
            // display text. iState shows the state-3 label. iSource shows the custom label when
            // BG_Form.iSource is 1, and the down label otherwise.
            string custom = BudgetResMgr.GetResString("System.Source.Custom");
            string down = BudgetResMgr.GetResString("System.Source.Down");
            string state3 = BudgetResMgr.GetResString("Making.FormState3");
            // The T-SQL picks its branch on @organCode. NULL and an empty string both list every
            // state-3 form of the version. Any other value keeps only rows whose cOrganCode starts
            // with it. DISTINCT collapses rows that differ only by organ.
            string cmdText = 
                "IF (@organCode is null)\n" +
                "	SELECT DISTINCT BG_FormData.cFormCode, BG_Form.cFormName, \n" +
                "		CASE BG_FormData.iState WHEN 3 THEN @state3 END AS iState,\n" +
                "		CASE WHEN (BG_Form.iSource=1) THEN @custom ELSE @down END AS iSource\n" +
                "	FROM BG_FormData INNER JOIN\n" +
                "		BG_Form ON BG_FormData.cFormCode = BG_Form.cFormCode\n" +
                "	WHERE (BG_FormData.cVersionCode = @versionCode) \n" +
                "		AND BG_FormData.iState = 3\n" +
                "ELSE\n" +
                "	IF (@organCode='')\n" +
                "		SELECT DISTINCT BG_FormData.cFormCode, BG_Form.cFormName, \n" +
                "			CASE BG_FormData.iState WHEN 3 THEN @state3 END AS iState,\n" +
                "			CASE WHEN (BG_Form.iSource=1) THEN @custom ELSE @down END AS iSource\n" +
                "		FROM BG_FormData INNER JOIN\n" +
                "			BG_Form ON BG_FormData.cFormCode = BG_Form.cFormCode\n" +
                "		WHERE (BG_FormData.cVersionCode = @versionCode) \n" +
                "			AND BG_FormData.iState = 3\n" +
                "	ELSE\n" +
                "		SELECT DISTINCT BG_FormData.cFormCode, BG_Form.cFormName, \n" +
                "			CASE BG_FormData.iState WHEN 3 THEN @state3 END AS iState,\n" +
                "			CASE WHEN (BG_Form.iSource=1) THEN @custom ELSE @down END AS iSource\n" +
                "		FROM BG_FormData INNER JOIN\n" +
                "			BG_Form ON BG_FormData.cFormCode = BG_Form.cFormCode\n" +
                "		WHERE (BG_FormData.cVersionCode = @versionCode) AND cOrganCode like @organCode + '%'\n" +
                "			AND BG_FormData.iState = 3\n";

            DataSet returnDs;
            // This local cmd hides the shared field, so the field stays unchanged while the
            // adapter is still stored in da.
            SqlCommand cmd;
            try {
                Transaction.Open();
                cmd = Transaction.NewCommand();
                cmd.CommandText = cmdText;
                returnDs = new DataSet();
                da = new SqlDataAdapter();
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                if (organCode == null)
                    cmd.Parameters.AddWithValue("@organCode", DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@organCode", organCode);
                cmd.Parameters.AddWithValue("@state3", state3);
                cmd.Parameters.AddWithValue("@custom", custom);
                cmd.Parameters.AddWithValue("@down", down);
                da.SelectCommand = cmd;
                da.Fill(returnDs);
                // Parameters are cleared after the fill. The returned table is already filled and
                // no longer depends on them.
                cmd.Parameters.Clear();
                return returnDs.Tables[0];
            }
            catch (Exception err) {
                ShareString = err.Message;
                return null;
            }
            finally {
                Transaction.Close();
            }
        }


        /// <summary>
        /// 批量审核
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formCodeList"></param>
        /// <param name="rowCount"></param>
        public bool BatchAuditing(string versionCode, string formCodeList, string organCode, string auditor, int rowCount)
        {
            string reportCmd = "";
            List<SqlParameter> listParams = new List<SqlParameter>();

            try
            {
                Transaction.Open();
                cmd = Transaction.NewCommand();
                // The whole update runs as one T-SQL batch with its own transaction. Rows of the
                // listed forms in state 2 move to state 3, with the auditor set and the opinion
                // cleared. The batch commits only if @@rowcount equals rowCount and otherwise
                // rolls back.
                reportCmd = "begin tran\nupdate BG_FormData set iState=3,cAuditor=@auditor"
                    + ", cAuditOpinion = null\nwhere iState=2 and cFormCode in ("
                    + ListParameters("@form", formCodeList, listParams) + ") ";
                // organCode chooses the organ filter. Empty keeps rows with a null or empty organ.
                // A value not starting with a quote is a prefix, so "01" matches "01" and "0102".
                // A value starting with a quote is a quoted comma list, matched exactly through
                // @organ0, @organ1 and so on.
                if (organCode == "")
                    reportCmd += " and isnull(cOrganCode,'') = ''";
                else
                {
                    if (organCode.Substring(0, 1) != "'")
                    {
                        listParams.Add(new SqlParameter("@organCode", organCode));
                        reportCmd += " and cOrganCode like @organCode + '%'";
                    }
                    else
                        reportCmd += " and cOrganCode in (" + ListParameters("@organ", organCode, listParams) + ")";
                }
                // rowCount is an int written into the text as digits, so it needs no parameter.
                // For example, 5 gives "if (@@rowcount = 5)".
                reportCmd += " and cVersionCode=@versionCode\nif (@@rowcount = " +
                    rowCount + ")\ncommit tran\nelse\nrollback tran";

                cmd.CommandText = reportCmd;
                cmd.CommandType = CommandType.Text;
                // A null auditor or versionCode is sent as an empty string.
                cmd.Parameters.AddWithValue("@auditor", auditor ?? "");
                cmd.Parameters.AddWithValue("@versionCode", versionCode ?? "");
                cmd.Parameters.AddRange(listParams.ToArray());
                // The result is true only when the reported affected count equals rowCount, the
                // same number the batch checked before committing.
                int UpdatedRow = cmd.ExecuteNonQuery();
                if (UpdatedRow != rowCount)
                    return false;
                return true;
            }
            catch (Exception err)
            {
                ShareString = err.Message;
                return false;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 判断是否有可批量审核的表格
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formCodeList"></param>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public int BatchFormCount(string versionCode, string formCodeList, string organCode)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
            // Builds the same filter as BatchAuditing: state 2, the listed forms, the same three
            // organCode cases and the version. For the same arguments, the count therefore equals
            // the rows BatchAuditing would update, and it can serve as its rowCount.
            string reportCmd = "select count(*) from BG_FormData\nwhere iState=2 "
                + "and cFormCode in (" + ListParameters("@form", formCodeList, listParams) + ") ";
            if (organCode == "")
                reportCmd += " and isnull(cOrganCode,'') = ''";
            else
            {
                if (organCode.Substring(0, 1) != "'")
                {
                    listParams.Add(new SqlParameter("@organCode", organCode));
                    reportCmd += " and cOrganCode like @organCode + '%'";
                }
                else
                    reportCmd += " and cOrganCode in (" + ListParameters("@organ", organCode, listParams) + ")";
            }
            reportCmd += " and cVersionCode=@versionCode";
            try
            {
                Transaction.Open();
                cmd = Transaction.NewCommand();
                cmd.CommandText = reportCmd;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@versionCode", versionCode ?? "");
                cmd.Parameters.AddRange(listParams.ToArray());
                // On failure the message goes to ShareString and 0 is returned, which looks the
                // same as finding no forms.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception err)
            {
                ShareString = err.Message;
                return 0;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 报表数据审核历史备份
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formCode"></param>
        /// <param name="organCode"></param>
        /// <param name="dFile"></param>
        /// <returns></returns>
        public bool AuditingFileSave(string versionCode, string formCode, string organCode, byte[] dFile) {
            try {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();

                // dDate comes from the server clock through GETDATE(). AuditingFileLoad and
                // BgFormDataFileDel later match this value exactly.
                cmd.CommandText = "insert BG_HistoryData(dOldData,cFormCode,cVersionCode,cOrganCode,dDate) values(@dFile, @formCode, @versionCode, @organCode,GETDATE())";
                cmd.Parameters.Add("@versionCode", SqlDbType.NVarChar, 6);
                // Values are assigned by index, so they depend on the order of the Add calls: 0 is
                // version, 1 is form, 2 is organ.
                cmd.Parameters[0].Value = versionCode;
                cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 10);
                cmd.Parameters[1].Value = formCode;
                cmd.Parameters.Add("@organCode", SqlDbType.VarChar, 20);
                cmd.Parameters[2].Value = organCode;
                // The snapshot is sent as an Image parameter. A null array is stored as SQL NULL.
                SqlParameter dFilePara = new SqlParameter("@dFile", SqlDbType.Image);
                if (dFile == null)
                    dFilePara.Value = DBNull.Value;
                else
                    dFilePara.Value = dFile;
                cmd.Parameters.Add(dFilePara);
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception err) {
                // Errors are rethrown instead of being put in ShareString, after the finally
                // closes Transaction.
                throw err;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 查看格式Load
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formCode"></param>
        /// <param name="organCode"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public byte[] AuditingFileLoad(string versionCode, string formCode, string organCode, string date) {
            Transaction.Open();
            SqlCommand cmd = Transaction.NewCommand();

            cmd.CommandText = "SELECT dOldData\n" +
                "FROM dbo.BG_HistoryData\n" +
                "WHERE (cFormCode = @formCode) AND (cVersionCode = @versionCode) AND (cOrganCode = @organCode) AND (dDate = @date)";
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@formCode", formCode);
            cmd.Parameters.AddWithValue("@versionCode", versionCode);
            cmd.Parameters.AddWithValue("@organCode", organCode);
            // date is parsed with Convert.ToDateTime under the current culture. It must equal a
            // stored dDate exactly, including its fractional seconds.
            cmd.Parameters.AddWithValue("@date", Convert.ToDateTime(date));
            // ExecuteScalar reads the first column of the first row. A NULL blob gives DBNull and
            // returns null. No matching row gives null, which the cast below also passes through
            // as null.
            object objImage = cmd.ExecuteScalar();
            Transaction.Close();
            if (objImage is System.DBNull)
                return null;
            else {
                byte[] pic = (byte[])objImage;
                return pic;
            }
        }

        /// <summary>
        /// 报表取消审核后删除报表历史数据
        /// </summary>
        /// <param name="versionCode">版本</param>
        /// <param name="formCode">表号</param>
        /// <param name="organCode">单位</param>
        /// <param name="dateList">日期</param>
        /// <returns>bool</returns>
        public bool BgFormDataFileDel(string versionCode, string formCode, string organCode, string dateList) {
            string cmdString;
            // An empty dateList deletes every snapshot of this form, version and organ. Otherwise
            // only the snapshot whose dDate equals the parsed date is deleted.
            if (dateList.Length > 0)
            {
                cmdString = "delete from BG_HistoryData\n" +
                       "WHERE (cFormCode = @formCode) AND (cVersionCode = @versionCode) AND (cOrganCode = @organCode) AND (dDate = @date)";
            }
            else {
                cmdString = "delete from BG_HistoryData\n" +
                "WHERE (cFormCode = @formCode) AND (cVersionCode = @versionCode) AND (cOrganCode = @organCode)";
            }
            Transaction.Open();
            cmd = Transaction.NewCommand();
            cmd.CommandText = cmdString;
            cmd.Parameters.AddWithValue("@formCode", formCode);
            cmd.Parameters.AddWithValue("@versionCode", versionCode);
            cmd.Parameters.AddWithValue("@organCode", organCode);
            if (dateList.Length > 0)
                cmd.Parameters.AddWithValue("@date", Convert.ToDateTime(dateList));
            cmd.ExecuteNonQuery();
            Transaction.Close();
            // This is the only return. Failures reach the caller as exceptions.
            return true;
        }

        /// <summary>
        /// 报表格式备份日期
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="formCode"></param>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public DataSet BgFormDataFileDate(string versionCode, string formCode, string organCode) {
            // Convert style 121 renders dDate as text with milliseconds, and rows are sorted
            // newest first.
            string cmdText = "select convert(varchar(40),dDate,121) dDate from BG_HistoryData \nWHERE (cFormCode = @formCode) AND (cVersionCode = @versionCode) AND (cOrganCode = @organCode)\nORDER BY dDate DESC";
            DataSet returnDs = new DataSet();
            try {
                Transaction.Open();
                cmd = Transaction.NewCommand();
                cmd.CommandText = cmdText;
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                // The adapter is kept in the shared da field. There is no catch, so errors reach
                // the caller after Transaction closes.
                da = new SqlDataAdapter(cmd);
                da.Fill(returnDs);
                return returnDs;
            }
            finally {
                Transaction.Close();
            }
        }

    }
}
