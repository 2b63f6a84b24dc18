/*
 * Runs the database side of batch budget submission and its cancellation for a set of forms. Each
 * public method opens the shared Transaction wrapper, builds a fresh command into the cmd field,
 * runs one query or stored procedure, and closes the wrapper in finally. SubmitBudget and
 * CancelSubmitCheck turn errors into a false return with a message in ShareString. CancelSubmit
 * returns false with a message only when no rows are affected, and lets exceptions escape, as the
 * other methods do. Form lists arrive as quoted, comma-separated text such as 'A','B'.
 * AddFormListParameters turns that text into one SQL parameter per code, and the two ForInput
 * checks return their matches in the same text form.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;

namespace SELSARO.U8.Budget.Access
{
    public class MakingSubmitAccess : AccessBase
    {
        /// <summary>
        /// Holds the command of the most recent call. Each method replaces it after opening the
        /// transaction, so it carries no state from one call to the next.
        /// </summary>
        SqlCommand cmd;
        public MakingSubmitAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans) { }
        /// <summary>
        /// 获取可以批量保存的表单代码
        /// </summary>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public ArrayList GetFormCodeListForBatchSubmit(string organCode)
        {
            ArrayList formCodeList = new ArrayList();
            // Returns each distinct form code of the organization that has at least one row with
            // iState = 1 in the input table list. An organization with no such rows yields an
            // empty list, not null.
            string sqlStr = "SELECT DISTINCT cFormCode FROM BG_MKV_InputTableListAll WHERE iState = 1 AND cOrganCode = @organCode";
            try
            {
                this.Transaction.Open();
                cmd = this.Transaction.NewCommand();
                cmd.CommandText = sqlStr;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@organCode", organCode);
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    formCodeList.Add(dr[0].ToString());
                }
                dr.Close();
                return formCodeList;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Closing in finally runs on both the return path and the rethrow path, so the
                // wrapper is released even when the query fails.
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// 批量预算提交操作
        /// </summary>
        /// <param name="versionCode">当前使用的版本号</param>
        /// <param name="formCode">当前表单号</param>
        /// <param name="organCode">组织机构</param>
        /// <param name="timeStamp">时间戳</param>
        /// <param name="submit">提交内容</param>
        /// <returns></returns>
        public bool SubmitBudget(string versionCode, string formCode, string organCode, string timeStamp, string submit)
        {
            try
            {
                this.Transaction.Open();
                cmd = this.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_SubmitBudget]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@submit", submit);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);

                // A procedure that reports no affected rows counts as a failed submit. ShareString
                // gets two resource texts joined by a newline, and the method returns false
                // instead of throwing.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    this.ShareString = BudgetResMgr.GetResString("Making.5554", new string[0]) + "\n" + BudgetResMgr.GetResString("Making.5612", new string[0]);
                    return false;                                  
                }
                return true;
            }
            catch (Exception e)
            {
                // Errors never leave this method. A message that contains BG_Version after its
                // first character is replaced by a resource text, and any other error message is
                // passed through unchanged.
                if (e.Message.IndexOf("BG_Version") > 0)
                    this.ShareString = BudgetResMgr.GetResString("Making.5009", new string[0]);
                else
                    this.ShareString = e.Message;
                return false;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        /// <summary>
        /// 批量预算撤消提交操作之前的判断（根据表单号检查预算数据的状态是否可以进行批量提交操作）
        /// </summary>
        /// <param name="versionCode">当前使用的版本号</param>
        /// <param name="formList">当前表单代码列表</param>
        /// <param name="organCode">组织机构</param>
        /// <returns>true-可以进行批量撤消提交操作；false-模板中包含已经上报的单元格数据无法进行批量撤消提交操作</returns>
        public bool CancelSubmitCheck(string versionCode, string formList, string organCode)
        {
            string strSql = "select count(*) from BG_FormData where ";
            // With an empty organCode, rows of every organization for the version count. Otherwise
            // only rows of that organization, or rows with no organization (NULL or empty), count.
            // organCode is read here, before the try block, so it must not be null.
            if (organCode.Length == 0)
                strSql += "cVersionCode = @versionCode and \n";
            else
                strSql += "cVersionCode = @versionCode and (isnull(cOrganCode,'') = @organCode or isnull(cOrganCode,'') = '') and \n";
            strSql += "cFormCode in ({0}) and iState > 1";
            try
            {
                this.Transaction.Open();
                cmd = this.Transaction.NewCommand();
                // The {0} placeholder is filled with the generated parameter names, e.g.
                // @formListItem0,@formListItem1 for the list 'A','B'. This binds the form codes as
                // values rather than splicing them into the SQL. @organCode is added even when the
                // text does not use it.
                cmd.CommandText = string.Format(strSql, AddFormListParameters(cmd, formList));
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                // A zero count of rows with iState above 1 allows cancelling. Any other count
                // stores a resource message and returns false.
                if (cmd.ExecuteScalar().ToString() == "0")
                {
                    return true;
                }
                else
                {
                    this.ShareString = BudgetResMgr.GetResString("Making.5006", new string[0]);
                    return false;
                }
            }
            catch (Exception e)
            {
                this.ShareString = e.Message;
                return false;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        /// <summary>
        /// 批量预算撤消提交
        /// </summary>
        /// <param name="versionCode">当前使用的版本号</param>
        /// <param name="formCode">当前表单号</param>
        /// <param name="organCode">组织机构</param>
        /// <param name="timeStamp">时间戳</param>
        /// <returns></returns>
        public bool CancelSubmit(string versionCode, string formCode, string organCode, string timeStamp)
        {
            try
            {
                this.Transaction.Open();
                cmd = this.Transaction.NewCommand();
                cmd.CommandText = "[BG_MK_SubmitCancel]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.Parameters.AddWithValue("@formCode", formCode);
                cmd.Parameters.AddWithValue("@organCode", organCode);
                // Zero affected rows yields false with a resource message. Unlike SubmitBudget,
                // any exception is rethrown to the caller after the wrapper is closed.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    this.ShareString = BudgetResMgr.GetResString("Making.5554", new string[0]);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        } 
		/// <summary>
		/// 当暗脚本值，要求录入的预留的检查，查每一个预留是否在项目二维表已经存在
		/// </summary>
		public string SubmitCheckForInput(string versionCode,string formCode,string formList)
		{
			// Finds forms from formList that have input targets (bInput = 1) whose item code plus
			// the last three characters of the target code also appear among the non-input targets
			// of formCode. For example, item I1 with target code T00123 gives the key I1123.
			string sql = "SELECT DISTINCT cFormCode FROM BG_MKV_Target WHERE (cFormCode IN ({0})) AND (bInput = 1) "
				+" AND ((cItemCode + RIGHT(cTargetCode, 3))    "
				+" IN "
				+" (SELECT cItemCode + RIGHT(cTargetCode, 3) "
				+" FROM BG_MKV_Target" 
				+" WHERE cFormCode = @formCode AND bInput = 0))";
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				cmd.CommandText = string.Format(sql, AddFormListParameters(cmd, formList)); 
				// A null formCode is sent as an empty string, so the subquery then only matches
				// targets stored with an empty form code.
				cmd.Parameters.AddWithValue("@formCode", formCode ?? string.Empty);
				SqlDataReader dr = cmd.ExecuteReader();
				string forms = "";
				while(dr.Read())
				{
					// Each code is wrapped in single quotes with a leading comma. For rows F1 and
					// F2 this builds ,'F1','F2', and Substring(1) drops the first comma to give
					// 'F1','F2', the same shape AddFormListParameters parses.
					forms = forms + ",'" + dr[0].ToString() + "'";
				}
				dr.Close();
				// No matching forms returns an empty string rather than null. With no catch block,
				// exceptions reach the caller once the wrapper is closed.
				if(forms=="")return "";
				return forms.Substring(1);
			}
			finally
			{
				Transaction.Close();
			}

		}
		/// <summary>
		/// 当暗脚本值，要求录入的预留的检查，查每一个预留是否在项目二维表已经存在
		/// </summary>
		public string CancelSubmitCheckForInput(string versionCode,string formCode,string formList)
		{
			// Mirrors SubmitCheckForInput with the roles swapped: non-input targets of the listed
			// forms are matched against the input targets of formCode. It uses the same
			// item-code-plus-last-three-characters key and the same result format.
			string sql = "SELECT DISTINCT cFormCode FROM BG_MKV_Target WHERE (cFormCode IN ({0})) AND (bInput = 0) "
				+" AND ((cItemCode + RIGHT(cTargetCode, 3))    "
				+" IN "
				+" (SELECT cItemCode + RIGHT(cTargetCode, 3) "
				+" FROM BG_MKV_Target" 
				+" WHERE cFormCode = @formCode AND bInput = 1))";
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				cmd.CommandText = string.Format(sql, AddFormListParameters(cmd, formList)); 
				cmd.Parameters.AddWithValue("@formCode", formCode ?? string.Empty);
				SqlDataReader dr = cmd.ExecuteReader();
				string forms = "";
				while(dr.Read())
				{
					forms = forms + ",'" + dr[0].ToString() + "'";
				}
				dr.Close();
				if(forms=="")return "";
				return forms.Substring(1);
			}
			finally
			{
				Transaction.Close();
			}
		}

        /// <summary>
        /// 将以逗号分隔的表单代码列表（如 'A','B'）作为参数加入命令，返回参数名列表
        /// </summary>
        private static string AddFormListParameters(SqlCommand command, string formList)
        {
            // Splits the list on commas that are outside single quotes. For 'A','B''C' the loop
            // yields the tokens A and B'C: outer quotes are removed, and a doubled quote inside
            // becomes one quote.
            ArrayList items = new ArrayList();
            string list = formList ?? string.Empty;
            int start = 0;
            bool quoted = false;
            // The loop runs one step past the end (i == list.Length) so the last token is closed
            // without needing a trailing comma.
            for (int i = 0; i <= list.Length; i++)
            {
                // Each quote flips the quoted flag, so a doubled quote flips it twice and leaves
                // the state unchanged. This keeps a comma inside a quoted code from splitting it.
                if (i < list.Length && list[i] == '\'')
                    quoted = !quoted;
                else if (i == list.Length || (list[i] == ',' && !quoted))
                {
                    string token = list.Substring(start, i - start).Trim();
                    // Only tokens that both start and end with a quote are unwrapped. An unquoted
                    // token such as B is kept as trimmed text.
                    if (token.Length >= 2 && token[0] == '\'' && token[token.Length - 1] == '\'')
                        token = token.Substring(1, token.Length - 2).Replace("''", "'");
                    // A zero-width slot, as between the commas of A,,B, is dropped. A slot holding
                    // only spaces, or an empty pair of quotes, is kept as an empty string. An
                    // empty or null list adds no parameters and returns an empty string.
                    if (token.Length > 0 || i - start > 0)
                        items.Add(token);
                    start = i + 1;
                }
            }
            string names = "";
            for (int i = 0; i < items.Count; i++)
            {
                // Parameters are numbered from 0 in list order, and their names are returned
                // comma-separated for the caller to place inside IN (...).
                string name = "@formListItem" + i;
                command.Parameters.AddWithValue(name, items[i]);
                names += (i == 0 ? "" : ",") + name;
            }
            return names;
        }
    }
}
