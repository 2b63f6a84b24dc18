/*
 * Keeps BG_MutualLog, a log of operations per organ code and operation type, through the
 * MutualLogData dataset. Reads call stored procedures and fill the dataset, with the result table
 * mapped to BG_MutualLog; CreateMutalLogData builds a one-row dataset that InsertMutualLog sends
 * through the shared adapter and the insert procedure. DelMutalLogData prunes older rows, and
 * AddTokenForAim and GetToken work on a token pair where a set cNewToken is returned in place of
 * cNowToken. Each method opens the Transaction wrapper and closes it in finally; DelMutalLogData
 * and InsertMutualLog also begin a serializable transaction. Errors are kept in ShareString by
 * most methods, some then returning false, others rethrowing.
 */
using System;

using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    public class GroupBGAccess : AccessBase
    {
        /// <summary>
        /// loadCommand and updateCommand are replaced by each method that uses them, so they hold
        /// only the last command made; insertCommand is built once and reused.
        /// </summary>
        private SqlCommand loadCommand;
        private SqlCommand insertCommand;
        private SqlCommand updateCommand;
        /// <summary>
        /// Shared adapter used by InsertMutualLog and GetLastMutualLogData; its mapping makes
        /// "Table" results and updates use the BG_MutualLog table name.
        /// </summary>
        private SqlDataAdapter adapter;
        /// <summary>
        /// Parameter names for the procedures and statements; those of the insert procedure are
        /// bound to dataset columns in GetInsertCommand.
        /// </summary>
        private const string ORGAN_CODE_LIST = "@OrgCodeList";
        private const string MULUALLOG_TABLE = "@BG_MutualLog";
        private const string GUID = "@cGLId";
        private const string ORGAN_CODE = "@cOrganCode";
        private const string LOGIN_DATE = "@cLoginDate";
        private const string OPERATE_DATE = "@dOperateDate";
        private const string EMAIL = "@cEmail";
        private const string OP_TYPE = "@cOpType";
        private const string AUDIT_AUTH = "@iAuditAuth";
        private const string FILESNAME = "@FilesName";
        private const string Version = "@version";
        private const string Operater = "@operater";
        private const string Note = "@note";
        private const string NOWTOKEN = "@nowToken";
        private const string NEWTOKEN = "@newToken";
        /// <summary>
        /// Kept so CreateMutalLogData can write the user name as operator.
        /// </summary>
        LoginData mLogin;

        /// <summary>
        /// Delegates to the two-argument constructor with no transaction wrapper.
        /// </summary>
        public GroupBGAccess(LoginData objLogin) : this(objLogin, null) { }

        public GroupBGAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin,objTrans)
        {
            this.mLogin = objLogin;
            adapter = new SqlDataAdapter();
            this.adapter.TableMappings.Add("Table", "BG_MutualLog");
        }

        /// <summary>
        /// Makes a new stored-procedure command on every call and stores it in loadCommand,
        /// replacing the earlier one.
        /// </summary>
        private SqlCommand GetLoadCommand(string commandText)
        {
            loadCommand = this.Transaction.NewCommand();
            loadCommand.CommandText = commandText;
            loadCommand.CommandType = CommandType.StoredProcedure;
            return loadCommand;
        }

        /// <summary>
        /// Fills a new MutualLogData from BG_GP_GetMutualLogList; codeCollection goes as one
        /// nvarchar string of up to 4000 characters, so the procedure gets the whole list in a
        /// single parameter.
        /// </summary>
        public MutualLogData GetMutualLogList(string codeCollection)
        {
            MutualLogData log = new MutualLogData();
            // A local adapter with the same mapping keeps this read away from the shared adapter's
            // commands.
            SqlDataAdapter webAdapter = new SqlDataAdapter();
            webAdapter.TableMappings.Add("Table", "BG_MutualLog");
            this.Transaction.Open();
            try
            {
                webAdapter.SelectCommand = GetLoadCommand("BG_GP_GetMutualLogList");
                SqlParameter organCodeParam = new SqlParameter(ORGAN_CODE_LIST, SqlDbType.NVarChar, 4000);
                webAdapter.SelectCommand.Parameters.Add(organCodeParam);
                webAdapter.SelectCommand.Parameters[ORGAN_CODE_LIST].Value = codeCollection;
                // Fill on the dataset applies the mapping, so the rows land in its BG_MutualLog
                // table.
                webAdapter.Fill(log);
                return log;
            }catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        #region DELETE

        /// <summary>
        /// For each row, deletes log rows with that row's dOperateDate unless that date is the
        /// newest for its cOpType and cOrganCode. Deleted rows match on date alone; type and organ
        /// only pick the spared date. Example: dates 1, 2, 3 for one type and organ: a row with
        /// date 2 removes all date-2 rows, a row with date 3 removes nothing. With no rows for type
        /// and organ the subquery is NULL, the &lt;&gt; test is unknown and nothing goes.
        /// </summary>
        public bool DelMutalLogData(MutualLogData ds)
        {
            string commandText = null;
            commandText = @"DELETE FROM dbo.BG_MutualLog
WHERE (dOperateDate = @operateDate) AND (@operateDate <>
		(SELECT TOP 1 dOperateDate
		FROM dbo.BG_MutualLog
		WHERE (cOpType = @opType) AND (cOrganCode = @organCode)
		ORDER BY dOperateDate DESC))";

            this.Transaction.Open();
            this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
               
                SqlCommand deteleCmd = this.Transaction.NewCommand();
                deteleCmd.CommandText = commandText;
                deteleCmd.CommandType = CommandType.Text;
                // The parameters name source columns, so the adapter fills them from each DataRow
                // before running the statement.
                deteleCmd.Parameters.Add("@operateDate", SqlDbType.DateTime, 8, "dOperateDate");
                deteleCmd.Parameters.Add("@opType", SqlDbType.NVarChar, 50, "cOpType");
                deteleCmd.Parameters.Add("@organCode", SqlDbType.NVarChar, 18, "cOrganCode");

                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                // Set as InsertCommand, the statement runs only for rows in Added state; other
                // rows cause no delete, and a table without such rows still returns true.
                dataAdapter.InsertCommand = deteleCmd;
                dataAdapter.Update(ds.Tables[0]);

                this.Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // A failure rolls back, keeps the message in ShareString and returns false instead
                // of throwing.
                this.Transaction.RollBack();
                this.ShareString = ex.Message;
                return false;
            }finally
            {
                this.Transaction.Close();
            }

        }
        #endregion


        #region Insert

        /// <summary>
        /// Built on the first call and reused afterwards with no check of the command's
        /// transaction.
        /// </summary>
        private SqlCommand GetInsertCommand()
        {
            if (this.insertCommand == null)
            {
                this.insertCommand = Transaction.NewCommand();
                this.insertCommand.CommandText = "BG_GP_InsertMutualLog";
                this.insertCommand.CommandType = CommandType.StoredProcedure;

                SqlParameterCollection pc = this.insertCommand.Parameters;
                pc.Add(new SqlParameter(ORGAN_CODE, System.Data.SqlDbType.NVarChar, 18));
                pc.Add(new SqlParameter(LOGIN_DATE, System.Data.SqlDbType.NVarChar, 30));
                pc.Add(new SqlParameter(EMAIL, System.Data.SqlDbType.NVarChar, 100));
                pc.Add(new SqlParameter(OP_TYPE, System.Data.SqlDbType.NVarChar, 50));
                pc.Add(new SqlParameter(AUDIT_AUTH, System.Data.SqlDbType.SmallInt));
                pc.Add(new SqlParameter(FILESNAME, System.Data.SqlDbType.NVarChar, 100));
                pc.Add(new SqlParameter(Version, SqlDbType.NVarChar, 700));
                pc.Add(new SqlParameter(Operater, SqlDbType.NVarChar, 20));
                pc.Add(new SqlParameter(Note, SqlDbType.NText, 16));
                pc.Add(new SqlParameter(NOWTOKEN, SqlDbType.NVarChar, 50));

                // Each parameter takes its value from the named column of the row being inserted;
                // the names must match the columns CreateMutalLogData fills.
                pc[ORGAN_CODE].SourceColumn = "cOrganCode";
                pc[LOGIN_DATE].SourceColumn = "cLoginDate";
                pc[EMAIL].SourceColumn = "cEmail";
                pc[OP_TYPE].SourceColumn = "cOpType";
                pc[AUDIT_AUTH].SourceColumn = "iAuditAuth";
                pc[FILESNAME].SourceColumn = "FilesName";
                pc[Version].SourceColumn = "cVersion";
                pc[Operater].SourceColumn = "cOperater";
                pc[Note].SourceColumn = "cNote";
                pc[NOWTOKEN].SourceColumn = "cNowToken";

                

            }
            return insertCommand;
        }
        /// <summary>
        /// Sends each Added row of the BG_MutualLog table to BG_GP_InsertMutualLog inside one
        /// serializable transaction and returns true after the commit.
        /// </summary>
        public bool InsertMutualLog(MutualLogData saData)
        {
            if (this.adapter == null)
            {
                throw new System.Exception("插入一条新的日志信息出错！");
            }
            try
            {
                this.Transaction.Open();
                this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
                try
                {
                    this.adapter.InsertCommand = this.GetInsertCommand();
                    this.adapter.Update(saData, "BG_MutualLog");
                    this.Transaction.Commit();
                    return true;
                }
                catch (System.Exception e)
                {
                    // The inner catch rolls back and keeps the message, then the exception passes
                    // the outer catch to the caller, so the method returns true or throws, never
                    // false.
                    this.Transaction.RollBack();
                    this.ShareString = e.Message;
                    throw e;
                }finally{
                    this.Transaction.Close();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                
            }
        }
        #endregion

        /// <summary>
        /// Builds a one-row dataset whose row is in Added state, ready for InsertMutualLog; the
        /// type is given as a number, and iAuditAuth and cNowToken are not set.
        /// </summary>
        public MutualLogData CreateMutalLogData(string OrganCode, string date, int OperType, string Email, string filesName,string versionList,string note)
        {
            MutualLogData saData = new MutualLogData();
            DataTable dt = saData.Tables["BG_MutualLog"];
            DataRow dr = dt.NewRow();
            dr["cOrganCode"] = OrganCode;
            dr["cOpType"] = OperType;
            dr["cEmail"] = Email;
            dr["cLoginDate"] = date;
            dr["FilesName"] = filesName;
            dr["cVersion"] = versionList;
            dr["cOperater"] = mLogin.UserName;
            dr["cNote"] = note;
            dt.Rows.Add(dr);
            return saData;
        }

        /// <summary>
        /// Like the first overload, but the type comes as a string and the audit value is written
        /// to iAuditAuth.
        /// </summary>
        public MutualLogData CreateMutalLogData(string OrganCode, string date, string OperType, string Email,int Audit, string filesName, string versionList, string note)
        {
            MutualLogData saData = new MutualLogData();
            DataTable dt = saData.Tables["BG_MutualLog"];
            DataRow dr = dt.NewRow();
            dr["cOrganCode"] = OrganCode;
            dr["cOpType"] = OperType;
            dr["cEmail"] = Email;
            dr["cLoginDate"] = date;
            dr["iAuditAuth"] = Audit;
            dr["FilesName"] = filesName;
            dr["cVersion"] = versionList;
            dr["cOperater"] = mLogin.UserName;
            dr["cNote"] = note;
            dt.Rows.Add(dr);
            return saData;
        }

        /// <summary>
        /// 与第一个比较仅仅增加了一个额外的参数，向广播中插入初始的32位的Token
        /// </summary>
        /// <param name="OrganCode">要操作的组织</param>
        /// <param name="date">登录的时间</param>
        /// <param name="OperType">操作的类型</param>
        /// <param name="Email">用户的Email</param>
        /// <param name="filesName">文件名</param>
        /// <param name="strGuid">32位的GUID</param>
        /// <param name="versionList">版本列表</param>
        /// <param name="note">备注说明</param>
        /// <returns></returns>
        public MutualLogData CreateMutalLogData(string OrganCode, string date, int OperType, string Email, string filesName,string strGuid, string versionList, string note)
        {
            MutualLogData saData = new MutualLogData();
            DataTable dt = saData.Tables["BG_MutualLog"];
            DataRow dr = dt.NewRow();
            dr["cOrganCode"] = OrganCode;
            dr["cOpType"] = OperType;
            dr["cEmail"] = Email;
            dr["cLoginDate"] = date;
            dr["FilesName"] = filesName;
            dr["cVersion"] = versionList;
            dr["cOperater"] = mLogin.UserName;
            dr["cNote"] = note;
            // This GUID is the token GetToken returns for the row until AddTokenForAim sets
            // cNewToken on it.
            dr["cNowToken"] = strGuid;
            dt.Rows.Add(dr);
            return saData;
        }

        /// <summary>
        /// Gives the newest row for type and organ a fresh cNewToken from NEWID(); with no such row
        /// nothing changes and true is still returned. No transaction is begun, and errors go to
        /// ShareString with false returned.
        /// </summary>
        public bool AddTokenForAim(string organCode,string cOpType)
        {
            this.Transaction.Open();
            try
            {
                string commandText = "";
                commandText = @"
				IF EXISTS(SELECT * FROM BG_MutualLog WHERE cOpType = @opType AND cOrganCode = @organCode)
					UPDATE BG_MutualLog SET cNewToken = NEWID() WHERE cGLId = 
					(SELECT TOP 1 cGLId FROM BG_MutualLog WHERE cOpType = @opType AND cOrganCode = @organCode ORDER BY dOperateDate DESC)
				";
                // A new command replaces updateCommand on each call, so clearing its parameters
                // only ensures a fresh list.
                this.updateCommand = this.Transaction.NewCommand();
                this.updateCommand.CommandText = commandText;
                this.updateCommand.CommandType = CommandType.Text;
                updateCommand.Parameters.Clear();
                updateCommand.Parameters.AddWithValue("@opType", cOpType);
                updateCommand.Parameters.AddWithValue("@organCode", organCode);
                updateCommand.ExecuteNonQuery();

                return true;
            }
            catch (System.Exception ex)
            {
                this.ShareString = ex.Message;
                return false;
            }finally
            {
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// Returns the newest row's token for type and organ: cNewToken when set, else cNowToken,
        /// and "" when no row exists. Example: after an insert with a GUID, that GUID comes back;
        /// after AddTokenForAim, the generated value does.
        /// </summary>
        public string GetToken(string organCode,string cOperType)
        {
            this.Transaction.Open();
            try
            {
                string commandText = "";
                commandText = @"
				IF EXISTS(SELECT * FROM BG_MutualLog WHERE cOpType = @opType AND cOrganCode = @organCode)
					SELECT TOP 1 cNowToken, cNewToken FROM BG_MutualLog WHERE cOpType = @opType AND cOrganCode = @organCode ORDER BY dOperateDate DESC
				";
                this.loadCommand = this.Transaction.NewCommand();
                this.loadCommand.CommandText = commandText;
                this.loadCommand.CommandType = CommandType.Text;

                loadCommand.Parameters.Clear();
                loadCommand.Parameters.AddWithValue("@opType", cOperType);
                loadCommand.Parameters.AddWithValue("@organCode", organCode);
                SqlDataReader dr = loadCommand.ExecuteReader();
                using (dr)
                if (dr.Read())
                {
                    // Column 1 is cNewToken and column 0 cNowToken, in select order; a null
                    // cNowToken gives "" through DBNull's ToString.
                    if (dr[1] == System.DBNull.Value)
                    {
                        return dr[0].ToString();
                    }
                    else
                    {
                        return dr[1].ToString();
                    }
                }
                dr.Close();
                return "";
            }
            catch (Exception ex)
            {
                this.ShareString = ex.Message;
                throw ex;
            }finally
            {
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// Makes a new command with both parameters on every call and stores it in loadCommand.
        /// </summary>
        private SqlCommand GetLoadLastDateCommand()
        {
            this.loadCommand = Transaction.NewCommand();
            this.loadCommand.CommandText = "BG_GP_GetLastDate";
            this.loadCommand.CommandType = CommandType.StoredProcedure;
            this.loadCommand.Parameters.Add(new SqlParameter(OP_TYPE, SqlDbType.NVarChar, 50));
            this.loadCommand.Parameters.Add(new SqlParameter(ORGAN_CODE, SqlDbType.NVarChar, 18));
            
            return this.loadCommand;
        }

        /// <summary>
        /// 根据操作类型和组织返回该组织的某种操作的最后时间.
        /// </summary>
        /// <param name="organCode">组织代码</param>
        /// <param name="opType">操作类型</param>
        /// <returns></returns>
        public MutualLogData GetLastMutualLogData(string organCode,string opType)
        {
            if (this.adapter == null)
            {
                throw new System.Exception("插入一条新的日志信息出错！");
            }
            // The table is filled directly, so the adapter's mapping plays no part and the
            // procedure's rows go straight into BG_MutualLog.
            MutualLogData saData = new MutualLogData();
            try
            {
                this.Transaction.Open();
                // Replaces the shared adapter's SelectCommand on every call.
                this.adapter.SelectCommand = this.GetLoadLastDateCommand();
                this.adapter.SelectCommand.Parameters[OP_TYPE].Value = opType;
                this.adapter.SelectCommand.Parameters[ORGAN_CODE].Value = organCode;
                this.adapter.Fill(saData.Tables["BG_MutualLog"]);
                return saData;
            }
            catch (System.Exception e)
            {
                // The message is kept in ShareString and the exception passed on.
                this.ShareString = e.Message;
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }

        }

    }

}
