/*
 * Reads and writes budget form definitions in SQL Server: header rows in BG_Form and BG_GroupForm,
 * line rows in BG_Forms, BG_QueryForms and BG_GroupForms, the compressed style text and the binary
 * model file. InitializeComponent creates one SqlConnection that the prebuilt adapters and most ad
 * hoc commands share, and most methods open and close it themselves. Calls on one instance
 * therefore must not overlap. Overloads that take a SqlCommand run on the caller's command,
 * connection and transaction instead, and rewrite that command's text, type and parameters on each
 * call. Saves delete a form's line rows by cFormCode and let an adapter insert the DataTable rows.
 * SetFormState moves a form between iState 1 and 2 and ties in the budget adjustment of
 * MakingAccess.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// BgFormAccess 的摘要说明。
	/// </summary>
	public class BgFormAccess : AccessBase
	{
		#region 组件设计器生成的代码
		/// <summary>
		/// Connection taken from the base class in InitializeComponent and bound to every prebuilt
		/// command below. Methods that use it call Open and Close around their own work.
		/// SqlConnection.Open throws InvalidOperationException on a connection that is already
		/// open, so one call must finish before another call on the same instance opens it.
		/// </summary>
		private SqlConnection sqlConn;

        /// <summary>
        /// Header adapter for BG_Form. Its select procedure takes five filter parameters, and their
        /// values stay on the command between calls, so every caller of Fill reassigns all five.
        /// The overloads of BgFormSave that take a SqlCommand replace its InsertCommand or
        /// UpdateCommand with the caller's command, and that replacement stays in place for later
        /// calls on this instance.
        /// </summary>
        private SqlDataAdapter sqlDataAdapForm;
        private SqlCommand sqlSelectCommandForm;
        private SqlCommand sqlInsertCommandForm;
        private SqlCommand sqlUpdateCommandForm;
        private SqlCommand sqlDeleteCommandForm;

        /// <summary>
        /// Adapter for the cFormCode and dFile pair through the file procedures. Its update and
        /// delete commands match on the original version of cFormCode.
        /// </summary>
        private SqlDataAdapter sqlDataAdapFile;
        private SqlCommand sqlSelectCommandFile;
        private SqlCommand sqlInsertCommandFile;
        private SqlCommand sqlUpdateCommandFile;
        private SqlCommand sqlDeleteCommandFile;

        /// <summary>
        /// Line adapter for BG_Forms, used when the form type is "1" or 1. Its update command
        /// passes the original version of almost every column as the Original_* parameters, while
        /// the insert command only needs the current values.
        /// </summary>
        private SqlDataAdapter sqlDataAdapForms;
        private SqlCommand sqlSelectCommandForms;
        private SqlCommand sqlInsertCommandForms;
        private SqlCommand sqlUpdateCommandForms;
        private SqlCommand sqlDeleteCommandForms;

        /// <summary>
        /// Same column layout as the BG_Forms adapter, pointed at BG_QueryForms. Every branch that
        /// does not pick type "1" or 1 writes through this adapter.
        /// </summary>
        private SqlDataAdapter sqlDataAdapQueryForms;
        private SqlCommand sqlSelectCommandQueryForms;
        private SqlCommand sqlInsertCommandQueryForms;
        private SqlCommand sqlUpdateCommandQueryForms;
        private SqlCommand sqlDeleteCommandQueryForms;

        private SqlDataAdapter sqlDataAdapGroupForm;
        private SqlCommand sqlSelectCommandGroupForm;
        private SqlCommand sqlInsertCommandGroupForm;
        private SqlCommand sqlUpdateCommandGroupForm;
        private SqlCommand sqlDeleteCommandGroupForm;

        private SqlDataAdapter sqlDataAdapGroupFile;
        private SqlCommand sqlSelectCommandGroupFile;
        private SqlCommand sqlInsertCommandGroupFile;
        private SqlCommand sqlUpdateCommandGroupFile;
        private SqlCommand sqlDeleteCommandGroupFile;

        /// <summary>
        /// Line adapter for BG_GroupForms. Its update command carries only the return-value
        /// parameter, so in practice only inserts through it pass column values.
        /// </summary>
        private SqlDataAdapter sqlDataAdapGroupForms;
        private SqlCommand sqlSelectCommandGroupForms;
        private SqlCommand sqlInsertCommandGroupForms;
        private SqlCommand sqlUpdateCommandGroupForms;
        private SqlCommand sqlDeleteCommandGroupForms;
		#endregion

		/// <summary>
		/// The connection string goes to the base class, and InitializeComponent then builds the
		/// shared connection and every adapter. Every field stays null until that call returns, so
		/// nothing else can be used before it.
		/// </summary>
		public BgFormAccess(string AccountSqlConnectionString) : base(AccountSqlConnectionString)
		{
			InitializeComponent();
		}

        public BgFormBodyData GetBgFormStyleByID(string strID)
        {
            
            BgFormBodyData dtReturn = new BgFormBodyData();
            return dtReturn;
        }

        public bool BgFormStyleUpdate(BgFormBodyData dt)
        {
            return true;
        }

        /// <summary>
        /// Fills a header table from BG_GroupForm through the group select procedure. Fill opens
        /// the shared connection if it is closed and restores that state afterwards, so no explicit
        /// Open is needed here.
        /// </summary>
        public BgFormHeadData GetGroupBgFormByID(string strID)
        {
            BgFormHeadData table = new BgFormHeadData();
            // The value stays on the shared command until the next call replaces it.
            sqlSelectCommandGroupForm.Parameters["@cFormCode"].Value = strID;
            try
            {
                sqlDataAdapGroupForm.Fill(table);
                // Making the first column the key lets callers use Rows.Find by form code. If that
                // column holds two equal values, the assignment throws and the exception reaches
                // the caller.
                table.PrimaryKey = new DataColumn[1]{table.Columns[0]};
                return table;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        /// <summary>
        /// 保存模型，要传入DataSet
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public bool GroupBgFormSave(DataSet ds)
        {
            // Opens the shared connection and starts one transaction, so header rows and line rows
            // commit or roll back together. The DataSet must hold tables named "BG_Form" and
            // "BG_Forms". Both go through the group adapters, so they are written by the
            // BG_GroupForm and BG_GroupForms procedures. Only the two insert commands are
            // enlisted, so the tables are expected to hold Added rows. A command without the
            // transaction is refused while the connection has one pending.
            sqlConn.Open();
            SqlTransaction MyTrans = this.sqlConn.BeginTransaction("GroupFormTrans");
            sqlInsertCommandGroupForms.Transaction = MyTrans;
            sqlInsertCommandGroupForm.Transaction = MyTrans;
            try
            {
                // Headers are written before their line rows. If either Update throws, nothing
                // from this call is kept.
                sqlDataAdapGroupForm.Update(ds.Tables["BG_Form"]);
                sqlDataAdapGroupForms.Update(ds.Tables["BG_Forms"]);
                MyTrans.Commit();
                return true;
            }
            catch (Exception exp)
            {
                // Rolls back before rethrowing so the connection carries no open transaction. The
                // finally block then closes it, so the next call can open it again.
                MyTrans.Rollback();
                throw exp;
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// Copies a header table and a line table into BG_GroupForm and BG_GroupForms on the
        /// caller's command, which must already have an open connection and, if wanted, a
        /// transaction. The DataSet tables are looked up as "BG_GroupForm" and "BG_GroupForms", the
        /// names GetBgFormData produces. The caller's command becomes the InsertCommand of both
        /// group adapters and stays assigned after the call. Exceptions pass through unchanged.
        /// </summary>
        public void GroupBgFormSave(DataSet ds, SqlCommand sqlComm)
        {
            try
            {
                sqlComm.CommandText = "[BG_GroupFormInsertCommand]";
                sqlComm.CommandType = CommandType.StoredProcedure;
                // Clearing is required because the caller's command may still hold parameters from
                // an earlier use, and duplicate names would make the procedure call fail.
                sqlComm.Parameters.Clear();
                // Each later parameter names a source column. For every Added row, the adapter
                // copies that column's current value into the parameter before it runs the
                // procedure.
                sqlComm.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
                sqlComm.Parameters.Add(new SqlParameter("@cFormCode", SqlDbType.VarChar, 10, "cFormCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cFormName", SqlDbType.VarChar, 120, "cFormName"));
                sqlComm.Parameters.Add(new SqlParameter("@cGenreCode", SqlDbType.VarChar, 12, "cGenreCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cPeriod", SqlDbType.VarChar, 10, "cPeriod"));
                sqlComm.Parameters.Add(new SqlParameter("@iFormType", SqlDbType.SmallInt, 2, "iFormType"));
                sqlComm.Parameters.Add(new SqlParameter("@cDesign", SqlDbType.VarChar, 20, "cDesign"));
                sqlComm.Parameters.Add(new SqlParameter("@cAudit", SqlDbType.VarChar, 20, "cAudit"));
                sqlComm.Parameters.Add(new SqlParameter("@cUnit", SqlDbType.VarChar, 10, "cUnit"));
                sqlComm.Parameters.Add(new SqlParameter("@bDepartment", SqlDbType.Bit, 1, "bDepartment"));
                sqlComm.Parameters.Add(new SqlParameter("@iSource", SqlDbType.SmallInt, 2, "iSource"));
                sqlComm.Parameters.Add(new SqlParameter("@iState", SqlDbType.SmallInt, 2, "iState"));
                // A size of 0x7fffffff, which is int.MaxValue, lets the style text be as long as
                // the column allows, so a large compressed style is not cut to a fixed length.
                sqlComm.Parameters.Add(new SqlParameter("@cStyle", SqlDbType.VarChar, 0x7fffffff, "cStyle"));
                sqlComm.Parameters.Add(new SqlParameter("@iConsultYear", SqlDbType.Int, 4, "iConsultYear"));
                // This insert also carries the model file bytes, so the copy in BG_GroupForm keeps
                // the dFile that the BgGroupFormFileLoad method reads back.
                sqlComm.Parameters.Add(new SqlParameter("@dFile", SqlDbType.VarBinary, 0x7fffffff, "dFile"));
                sqlDataAdapGroupForm.InsertCommand = sqlComm;
                sqlDataAdapGroupForm.Update(ds.Tables["BG_GroupForm"]);

                // The same command object is reconfigured for the line procedure only after the
                // header Update has returned. The header adapter still refers to this object, now
                // set up for the line procedure.
                sqlComm.CommandText = "[BG_GroupFormsInsertCommand]";
                sqlComm.CommandType = CommandType.StoredProcedure;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@cFormCode", SqlDbType.VarChar, 10, "cFormCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cItemGroup", SqlDbType.VarChar, 20, "cItemGroup"));
                sqlComm.Parameters.Add(new SqlParameter("@iDirection", SqlDbType.SmallInt, 2, "iDirection"));
                sqlComm.Parameters.Add(new SqlParameter("@iPosition", SqlDbType.Int, 4, "iPosition"));
                sqlComm.Parameters.Add(new SqlParameter("@cItemCode", SqlDbType.VarChar, 20, "cItemCode"));
                sqlComm.Parameters.Add(new SqlParameter("@iPeriod", SqlDbType.SmallInt, 2, "iPeriod"));
                sqlComm.Parameters.Add(new SqlParameter("@cTargetCode", SqlDbType.VarChar, 4, "cTargetCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cColumnCode", SqlDbType.VarChar, 4, "cColumnCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey1", SqlDbType.VarChar, 20, "cCaliberKey1"));
                sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode1", SqlDbType.VarChar, 20, "cCaliberCode1"));
                sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey2", SqlDbType.VarChar, 20, "cCaliberKey2"));
                sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode2", SqlDbType.VarChar, 20, "cCaliberCode2"));
                sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey3", SqlDbType.VarChar, 20, "cCaliberKey3"));
                sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode3", SqlDbType.VarChar, 20, "cCaliberCode3"));
                sqlDataAdapGroupForms.InsertCommand = sqlComm;
                // The line rows need Added state as well. Modified rows would go to the group
                // update command, which carries no column parameters.
                sqlDataAdapGroupForms.Update(ds.Tables["BG_GroupForms"]);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// 保存分配表
        /// </summary>
        /// <param name="dt"></param>
        public void UpdateBgForms(DataTable dt, string strType, string strID)
        {
            // Replaces all line rows of one form in a single transaction: first a delete by
            // cFormCode, then the adapter's insert of dt's rows. strType "1" targets BG_Forms. Any
            // other value, including null, targets BG_QueryForms.
            sqlConn.Open();
            SqlTransaction MyTrans = this.sqlConn.BeginTransaction("FormAuditTrans");
            try
            {
                SqlCommand sqlComm = new SqlCommand();
                sqlComm.Connection = this.sqlConn;
                sqlComm.Transaction = MyTrans;
                // A null id becomes an empty string. The delete then matches only rows whose code
                // is empty, and other forms are untouched.
                sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
                switch (strType)
                {
                    case "1":
                        // The delete runs first so that rows missing from dt disappear. For
                        // example, if A, B and C are stored and dt holds Added rows A and B, only
                        // A and B exist after commit. Unchanged rows in dt are skipped by Update
                        // and would be lost.
                        sqlComm.CommandText = "delete from BG_Forms where cFormCode = @strID";
                        sqlComm.ExecuteNonQuery();
                        
                        // Only insert and update are enlisted, matching the Added and Modified
                        // rows this save writes.
                        sqlInsertCommandForms.Transaction = MyTrans;
                        sqlUpdateCommandForms.Transaction = MyTrans;
                        sqlDataAdapForms.Update(dt);
                        break;
                    default:
                        sqlComm.CommandText = "delete from BG_QueryForms where cFormCode = @strID";
                        sqlComm.ExecuteNonQuery();

                        sqlInsertCommandQueryForms.Transaction = MyTrans;
                        sqlUpdateCommandQueryForms.Transaction = MyTrans;
                        sqlDataAdapQueryForms.Update(dt);
                        break;
                }
                // Commit is reached only when the delete and the whole adapter Update both
                // succeeded.
                MyTrans.Commit();
            }
            catch (Exception exp)
            {
                MyTrans.Rollback();
                throw exp;
            }
            finally
            {
                sqlConn.Close();
            }            
        }

        /// <summary>
        /// Same delete-then-insert replacement as the overload above, run on the caller's command
        /// and its transaction, which the caller commits or rolls back. The finally block closes
        /// this instance's own connection, which this overload never opens. The caller's connection
        /// is left as it was unless it is that same object.
        /// </summary>
        public void UpdateBgForms(DataTable dt, string strType, string strID, SqlCommand sqlComm)
        {
            try
            {
                switch (strType)
                {
                    case "1":                        
                        sqlComm.CommandType = CommandType.Text;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
                        sqlComm.CommandText = "delete from BG_Forms where cFormCode = @strID";
                        sqlComm.ExecuteNonQuery();

                        // The adapter keeps a reference to this object, not a copy. The text and
                        // parameters set just after this line are what Update sees, and the
                        // assignment remains after the call returns.
                        sqlDataAdapForms.InsertCommand = sqlComm;
                        sqlComm.CommandText = "[BG_FormsInsertCommand]";
                        sqlComm.CommandType = CommandType.StoredProcedure;
                        sqlComm.Parameters.Clear();
                        // The parameter list mirrors the prebuilt BG_FormsInsertCommand. Each
                        // entry maps to a dt column of the same name, so dt needs those columns.
                        sqlComm.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
                        sqlComm.Parameters.Add(new SqlParameter("@cFormCode", SqlDbType.VarChar, 10, "cFormCode"));
                        sqlComm.Parameters.Add(new SqlParameter("@cItemGroup", SqlDbType.VarChar, 20, "cItemGroup"));
                        sqlComm.Parameters.Add(new SqlParameter("@iDirection", SqlDbType.SmallInt, 2, "iDirection"));
                        sqlComm.Parameters.Add(new SqlParameter("@iPosition", SqlDbType.Int, 4, "iPosition"));
                        sqlComm.Parameters.Add(new SqlParameter("@cItemCode", SqlDbType.VarChar, 20, "cItemCode"));
                        sqlComm.Parameters.Add(new SqlParameter("@iPeriod", SqlDbType.SmallInt, 2, "iPeriod"));
                        sqlComm.Parameters.Add(new SqlParameter("@cTargetCode", SqlDbType.VarChar, 4, "cTargetCode"));
                        sqlComm.Parameters.Add(new SqlParameter("@cColumnCode", SqlDbType.VarChar, 4, "cColumnCode"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey1", SqlDbType.VarChar, 20, "cCaliberKey1"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode1", SqlDbType.VarChar, 20, "cCaliberCode1"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey2", SqlDbType.VarChar, 20, "cCaliberKey2"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode2", SqlDbType.VarChar, 20, "cCaliberCode2"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey3", SqlDbType.VarChar, 20, "cCaliberKey3"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode3", SqlDbType.VarChar, 20, "cCaliberCode3"));
                        // Only Added rows reach the caller's command. Modified rows would still go
                        // to the prebuilt update command on the shared connection.
                        sqlDataAdapForms.Update(dt);
                        break;
                    default:
                        sqlComm.CommandType = CommandType.Text;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
                        sqlComm.CommandText = "delete from BG_QueryForms where cFormCode = @strID";
                        sqlComm.ExecuteNonQuery();

                        // Same reference trick as the BG_Forms branch: the adapter is pointed at
                        // the command first, and then the command is reshaped into the query-line
                        // insert procedure.
                        sqlDataAdapQueryForms.InsertCommand = sqlComm;

                        sqlComm.CommandText = "[BG_QueryFormsInsertCommand]";
                        sqlComm.CommandType = CommandType.StoredProcedure;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
                        sqlComm.Parameters.Add(new SqlParameter("@cFormCode", SqlDbType.VarChar, 10, "cFormCode"));
                        sqlComm.Parameters.Add(new SqlParameter("@cItemGroup", SqlDbType.VarChar, 20, "cItemGroup"));
                        sqlComm.Parameters.Add(new SqlParameter("@iDirection", SqlDbType.SmallInt, 2, "iDirection"));
                        sqlComm.Parameters.Add(new SqlParameter("@iPosition", SqlDbType.Int, 4, "iPosition"));
                        sqlComm.Parameters.Add(new SqlParameter("@cItemCode", SqlDbType.VarChar, 20, "cItemCode"));
                        sqlComm.Parameters.Add(new SqlParameter("@iPeriod", SqlDbType.SmallInt, 2, "iPeriod"));
                        sqlComm.Parameters.Add(new SqlParameter("@cTargetCode", SqlDbType.VarChar, 4, "cTargetCode"));
                        sqlComm.Parameters.Add(new SqlParameter("@cColumnCode", SqlDbType.VarChar, 4, "cColumnCode"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey1", SqlDbType.VarChar, 20, "cCaliberKey1"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode1", SqlDbType.VarChar, 20, "cCaliberCode1"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey2", SqlDbType.VarChar, 20, "cCaliberKey2"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode2", SqlDbType.VarChar, 20, "cCaliberCode2"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey3", SqlDbType.VarChar, 20, "cCaliberKey3"));
                        sqlComm.Parameters.Add(new SqlParameter("@cCaliberCode3", SqlDbType.VarChar, 20, "cCaliberCode3"));
                        sqlDataAdapQueryForms.Update(dt);
                        break;
                }                
            }
            catch (Exception exp)
            {
                throw exp;                
            }
            finally
            {
                sqlConn.Close();
            }            
        }

        /// <summary>
        /// 读取预算表
        /// </summary>
        /// <returns></returns>
        public BgFormHeadData BgFormList(int iType)
		{
            // Lists form headers of one type. The other four filters are reassigned on each call
            // because the select command is shared with GetBgFormByID and GetBgGroupFormByID. A
            // form code left by one of those calls would otherwise narrow this list to a single
            // form.
            BgFormHeadData table = new BgFormHeadData();
            sqlSelectCommandForm.Parameters["@cFormCode"].Value = "";
            sqlSelectCommandForm.Parameters["@cGenreCode"].Value = "";
            sqlSelectCommandForm.Parameters["@iFormType"].Value = iType;//-1 表示全部，0 表示与执行相关预算表，1表示用户自定义预算表
            sqlSelectCommandForm.Parameters["@bDepartment"].Value = 0;//0 表示全部，1表示部门预算，0表示公共预算表
            sqlSelectCommandForm.Parameters["@iState"].Value = 0;//0 表示全部，1表示未审(分配表设计完成)，2表示已审（数据已经分配）

            try
            {
                // Fill opens and closes the shared connection itself when it is closed.
                sqlDataAdapForm.Fill(table);
                // Keys the result on its first column so callers can look up a form with
                // Rows.Find.
                table.PrimaryKey = new DataColumn[1]{table.Columns[0]};
                
                return table;
            }
            catch (Exception exp)
            {
                throw (exp);
            }			
        }

        /// <summary>
        /// 用cFormCode来获取部分预算表类型的信息
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public BgFormHeadData GetBgFormByID(string strID)
        {
            // Runs the shared select with a specific code and fixed values for the other filters,
            // so only strID changes the result. An unknown code yields an empty keyed table rather
            // than an exception.
            BgFormHeadData table = new BgFormHeadData();
            sqlSelectCommandForm.Parameters["@cFormCode"].Value = strID;
            sqlSelectCommandForm.Parameters["@cGenreCode"].Value = "";
            sqlSelectCommandForm.Parameters["@iFormType"].Value = 0;//-1 表示全部，0 表示与执行相关预算表，1表示用户自定义预算表
            sqlSelectCommandForm.Parameters["@bDepartment"].Value = 0;//0 表示全部，1表示部门预算，0表示公共预算表
            sqlSelectCommandForm.Parameters["@iState"].Value = 0;//0 表示全部，1表示未审(分配表设计完成)，2表示已审（数据已经分配）

            try
            {
                sqlDataAdapForm.Fill(table);
                table.PrimaryKey = new DataColumn[1]{table.Columns[0]};
                return table;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        /// <summary>
        /// Reads the header through GetBgFormByID and returns cUnit as text. A DBNull unit becomes
        /// an empty string. An unknown code leaves Rows empty, and Rows[0] then throws to the
        /// caller.
        /// </summary>
        public string GetBgFormUnit(string strID)
        {
            BgFormHeadData table = GetBgFormByID(strID);
            return (table.Rows[0]["cUnit"].ToString());
        }

        /// <summary>
        /// Same lookup as GetBgFormUnit, but every failure, including an unknown code, returns an
        /// empty string instead of throwing.
        /// </summary>
        public string GetBgFormPeriod(string strID)
        {
            try
            {
                BgFormHeadData table = GetBgFormByID(strID);
                return (table.Rows[0]["cPeriod"].ToString());
            }
            catch (Exception exp)
            {
                string str = exp.Message;
                return "";
            }
        }

        /// <summary>
        /// Parses the stored year text in base 10 as a 16-bit value and widens it to Int32. For
        /// example, "2024" becomes 2024. An unknown code throws from Rows[0].
        /// </summary>
        public System.Int32 GetBgFormConsultYear(string strID)
        {
            BgFormHeadData table = GetBgFormByID(strID);
            return (Convert.ToInt16(table.Rows[0]["iConsultYear"].ToString(),10));
        }

        /// <summary>
        /// 得到预算表的样式
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public string GetBgFormStyle(string strID)
        {
            // The style is stored compressed. DoUnZip turns it back into the text that
            // BgFormUpdateStyle compares against an incoming style. An unknown code throws from
            // Rows[0].
            BgFormHeadData table = GetBgFormByID(strID);
            return (BgFormHeadData.DoUnZip(table.Rows[0]["cStyle"].ToString()));
        }

        /// <summary>
        /// Reads one form's stored style on the caller's command, so SetFormState can run it inside
        /// its own transaction. Any failure returns an empty string, including no matching row,
        /// where ExecuteScalar gives null and ToString throws. An empty result never equals a
        /// non-empty expected style.
        /// </summary>
        public string GetBgFormStyle(string strID, SqlCommand sqlComm)
        {
            sqlComm.CommandType = CommandType.Text;
            sqlComm.Parameters.Clear();
            sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
            sqlComm.CommandText = "select cStyle from BG_Form where cFormCode = @strID";
            try
            {
                return(BgFormHeadData.DoUnZip(sqlComm.ExecuteScalar().ToString()));
            }
            catch (Exception)
            {                
                return "";
            }
        }

        /// <summary>
        /// 用cFormCode来获取预算表信息
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public BgFormHeadData GetBgGroupFormByID(string strID)
        {
            // Runs the same BG_Form select with the same fixed filters as GetBgFormByID, so both
            // methods return the same rows for one code. Group headers in BG_GroupForm are read by
            // GetGroupBgFormByID.
            BgFormHeadData table = new BgFormHeadData();
            sqlSelectCommandForm.Parameters["@cFormCode"].Value = strID;
            sqlSelectCommandForm.Parameters["@cGenreCode"].Value = "";
            sqlSelectCommandForm.Parameters["@iFormType"].Value = 0;//-1 表示全部，0 表示与执行相关预算表，1表示用户自定义预算表
            sqlSelectCommandForm.Parameters["@bDepartment"].Value = 0;//0 表示全部，1表示部门预算，0表示公共预算表
            sqlSelectCommandForm.Parameters["@iState"].Value = 0;//0 表示全部，1表示未审(分配表设计完成)，2表示已审（数据已经分配）

            try
            {
                sqlDataAdapForm.Fill(table);
                table.PrimaryKey = new DataColumn[1]{table.Columns[0]};
                return table;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        /// <summary>
        /// 根据cFormCode删除预算表
        /// </summary>
        /// <param name="strID">预算表编号</param>
        /// <returns></returns>
        public bool BgFormDel(string strID)
        {
            // Deletes one header through the delete procedure inside a transaction and returns
            // true only after commit. On any failure the transaction is rolled back. The original
            // exception is replaced by a fixed message, and its text is read but not passed on.
            sqlConn.Open();
            SqlTransaction MyTrans = this.sqlConn.BeginTransaction("FormAuditTrans");

            try
            {
                sqlDeleteCommandForm.Transaction = MyTrans;
                // The parameter is set by hand because the command runs directly rather than
                // through an adapter Update. Its source-column mapping plays no part here.
                sqlDeleteCommandForm.Parameters["@Original_cFormCode"].Value = strID;
                sqlDeleteCommandForm.ExecuteNonQuery();
                
                MyTrans.Commit();
                return true;
            }
            catch (Exception exp)
            {
                string str = exp.Message;
                MyTrans.Rollback();
                throw new Exception("预算表删除失败，请重新进入后重试！");
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// 更新预算表样式
        /// </summary>
        /// <param name="strID"></param>
        /// <param name="strStyle"></param>
        public void BgFormUpdateStyle(string strID, string strStyle)
        {
            // Refuses the write unless BgFormData.checkXml accepts the decompressed incoming style
            // against the currently stored, decompressed style. The stored style is read first
            // through GetBgFormStyle, whose Fill leaves the shared connection closed for the Open
            // below. If no form has this code, that read throws before anything is written.
            if(!BgFormData.checkXml(BgFormHeadData.DoUnZip(strStyle), GetBgFormStyle(strID)))
            {
                throw new Exception("预算表样已经过期，请重新创建格式或者设置。");
            }
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            try
            {
                // The Open sits inside the try so the finally block closes the connection even if
                // Open or the update fails.
                sqlConn.Open();
                // The style is written exactly as passed, still compressed. The decompressed copy
                // above serves only the comparison.
                sqlComm.Parameters.AddWithValue("@cStyle", strStyle ?? "");
                sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
                sqlComm.CommandText = "update BG_Form set cStyle=@cStyle where cFormCode = @strID";
                sqlComm.ExecuteNonQuery();
            }
            catch (Exception exp)
            {
                string str = exp.Message;
                // Any failure, including Open, is reported with one fixed message about a possible
                // concurrent change, whatever the real cause was.
                throw new Exception("预算表保存失败，可能是并发问题！");
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// 保存预算表,调用这个函数只更新Form，不更新FormSet
        /// </summary>
        /// <param name="dt">预算表信息表</param>
        /// <returns></returns>
        public bool BgFormSave(DataTable dt)
        {
            // Writes header rows only. Line rows are not touched. Added rows go to the insert
            // procedure and Modified rows to the update procedure, all in one transaction.
            sqlConn.Open();
            SqlTransaction MyTrans = this.sqlConn.BeginTransaction("FormAuditTrans");
            try
            {
                // Enlists the prebuilt insert and update commands. The adapter uses them unless an
                // overload taking a SqlCommand has replaced them on this instance.
                sqlInsertCommandForm.Transaction = MyTrans;
                sqlUpdateCommandForm.Transaction = MyTrans;
                sqlDataAdapForm.Update(dt);
                MyTrans.Commit();
                return true;
            }
            catch (Exception exp)
            {
                MyTrans.Rollback();
                // Chooses the message by looking for the duplicate-code text in the database
                // error. For example, if that text starts at index 12 the duplicate-code message
                // is thrown. If it is absent, IndexOf gives -1 and the generic save-failed message
                // is thrown.
                if( exp.Message.IndexOf("重复")>0)
                {
                    throw new Exception("预算表编号重复！");
                }
                throw new Exception("预算表保存失败，请重新进入后重试！");
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// Writes header rows on the caller's command and transaction. bNew true installs the
        /// caller's command as the insert procedure, and false installs it as the update procedure.
        /// Only rows in the matching state, Added or Modified, reach the caller's command. Rows in
        /// the other state still go to the adapter's other command. The assignment stays on the
        /// adapter after the call.
        /// </summary>
        public void BgFormSave(DataTable dt, SqlCommand sqlComm, bool bNew)
        {
            if (bNew)
            {
                sqlComm.CommandText = "[BG_FormInsertCommand]";
                sqlComm.CommandType = CommandType.StoredProcedure;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
                sqlComm.Parameters.Add(new SqlParameter("@cFormCode", SqlDbType.VarChar, 10, "cFormCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cFormName", SqlDbType.VarChar, 120, "cFormName"));
                sqlComm.Parameters.Add(new SqlParameter("@cGenreCode", SqlDbType.VarChar, 12, "cGenreCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cPeriod", SqlDbType.VarChar, 10, "cPeriod"));
                sqlComm.Parameters.Add(new SqlParameter("@iFormType", SqlDbType.SmallInt, 2, "iFormType"));
                sqlComm.Parameters.Add(new SqlParameter("@cDesign", SqlDbType.VarChar, 20, "cDesign"));
                sqlComm.Parameters.Add(new SqlParameter("@cAudit", SqlDbType.VarChar, 20, "cAudit"));
                sqlComm.Parameters.Add(new SqlParameter("@cUnit", SqlDbType.VarChar, 10, "cUnit"));
                sqlComm.Parameters.Add(new SqlParameter("@bDepartment", SqlDbType.Bit, 1, "bDepartment"));
                sqlComm.Parameters.Add(new SqlParameter("@iSource", SqlDbType.SmallInt, 2, "iSource"));
                sqlComm.Parameters.Add(new SqlParameter("@iState", SqlDbType.SmallInt, 2, "iState"));
                sqlComm.Parameters.Add(new SqlParameter("@cStyle", SqlDbType.VarChar, 0x7fffffff, "cStyle"));
                sqlComm.Parameters.Add(new SqlParameter("@iConsultYear", SqlDbType.Int, 4, "iConsultYear"));
                // From here on this adapter inserts through the caller's command, including in
                // later BgFormSave(DataTable) calls on this instance.
                sqlDataAdapForm.InsertCommand = sqlComm;
            }
            else
            {
                sqlComm.CommandText = "[BG_FormUpdateCommand]";
                sqlComm.CommandType = CommandType.StoredProcedure;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
                sqlComm.Parameters.Add(new SqlParameter("@cFormCode", SqlDbType.VarChar, 10, "cFormCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cFormName", SqlDbType.VarChar, 120, "cFormName"));
                sqlComm.Parameters.Add(new SqlParameter("@cGenreCode", SqlDbType.VarChar, 12, "cGenreCode"));
                sqlComm.Parameters.Add(new SqlParameter("@cPeriod", SqlDbType.VarChar, 10, "cPeriod"));
                sqlComm.Parameters.Add(new SqlParameter("@iFormType", SqlDbType.SmallInt, 2, "iFormType"));
                sqlComm.Parameters.Add(new SqlParameter("@cDesign", SqlDbType.VarChar, 20, "cDesign"));
                sqlComm.Parameters.Add(new SqlParameter("@cAudit", SqlDbType.VarChar, 20, "cAudit"));
                sqlComm.Parameters.Add(new SqlParameter("@cUnit", SqlDbType.VarChar, 10, "cUnit"));
                sqlComm.Parameters.Add(new SqlParameter("@bDepartment", SqlDbType.Bit, 1, "bDepartment"));
                sqlComm.Parameters.Add(new SqlParameter("@iSource", SqlDbType.SmallInt, 2, "iSource"));
                sqlComm.Parameters.Add(new SqlParameter("@iState", SqlDbType.SmallInt, 2, "iState"));
                sqlComm.Parameters.Add(new SqlParameter("@cStyle", SqlDbType.VarChar, 0x7fffffff, "cStyle"));
                sqlComm.Parameters.Add(new SqlParameter("@iConsultYear", SqlDbType.Int, 4, "iConsultYear"));
                sqlDataAdapForm.UpdateCommand = sqlComm;
            }
            // A single Update covers every changed row of dt. Exceptions are not caught here, so
            // the caller decides whether to roll back.
            sqlDataAdapForm.Update(dt);
        }

        /// <summary>
        /// Insert-only form of the overload above. It always installs the caller's command as the
        /// insert procedure, so dt is expected to hold Added rows.
        /// </summary>
        public void BgFormSave(DataTable dt, SqlCommand sqlComm)
        {
            sqlComm.CommandText = "[BG_FormInsertCommand]";
            sqlComm.CommandType = CommandType.StoredProcedure;
            sqlComm.Parameters.Clear();
            sqlComm.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
            sqlComm.Parameters.Add(new SqlParameter("@cFormCode", SqlDbType.VarChar, 10, "cFormCode"));
            sqlComm.Parameters.Add(new SqlParameter("@cFormName", SqlDbType.VarChar, 120, "cFormName"));
            sqlComm.Parameters.Add(new SqlParameter("@cGenreCode", SqlDbType.VarChar, 12, "cGenreCode"));
            sqlComm.Parameters.Add(new SqlParameter("@cPeriod", SqlDbType.VarChar, 10, "cPeriod"));
            sqlComm.Parameters.Add(new SqlParameter("@iFormType", SqlDbType.SmallInt, 2, "iFormType"));
            sqlComm.Parameters.Add(new SqlParameter("@cDesign", SqlDbType.VarChar, 20, "cDesign"));
            sqlComm.Parameters.Add(new SqlParameter("@cAudit", SqlDbType.VarChar, 20, "cAudit"));
            sqlComm.Parameters.Add(new SqlParameter("@cUnit", SqlDbType.VarChar, 10, "cUnit"));
            sqlComm.Parameters.Add(new SqlParameter("@bDepartment", SqlDbType.Bit, 1, "bDepartment"));
            sqlComm.Parameters.Add(new SqlParameter("@iSource", SqlDbType.SmallInt, 2, "iSource"));
            sqlComm.Parameters.Add(new SqlParameter("@iState", SqlDbType.SmallInt, 2, "iState"));
            sqlComm.Parameters.Add(new SqlParameter("@cStyle", SqlDbType.VarChar, 0x7fffffff, "cStyle"));
            sqlComm.Parameters.Add(new SqlParameter("@iConsultYear", SqlDbType.Int, 4, "iConsultYear"));
            sqlDataAdapForm.InsertCommand = sqlComm;
            sqlDataAdapForm.Update(dt);
        }

        /// <summary>
        /// 根据cFormCode得到预算表模型文件的BLOB字段
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public byte[] BgFormFileLoad(string strID)
        {
            // Reads the model file bytes of one form over a fresh connection from GetSqlConnection
            // rather than the shared one. Both a NULL dFile and an unknown code return null.
            // ExecuteScalar gives DBNull in the first case and null in the second, and casting
            // null to byte[] yields null.
            SqlConnection sqlConn = GetSqlConnection();
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = sqlConn;
            sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
            sqlComm.CommandText = "select dFile from BG_Form where cFormCode = @strID";
            sqlComm.CommandType = CommandType.Text;
            sqlConn.Open();
            object b = sqlComm.ExecuteScalar();
            sqlConn.Close();
            if (b is System.DBNull)
            {
                return null;
            }
            else
            {
                // This cast assumes a binary column. Any non-null value that is not a byte array
                // would throw InvalidCastException here.
                Byte[] myByteArray= (Byte[])b;
                return myByteArray;
            }
        }

        /// <summary>
        /// 保存预算表模型文件 
        /// </summary>
        /// <param name="strTableID">预算表编号</param>
        /// <param name="dFile">模型文件内容</param>
        /// <returns></returns>
        public bool BgFormFileSave(string strTableID, byte[] dFile)
        {
            try
            {
                // Overwrites the model file of one form. The count of affected rows is not read,
                // so an unknown code still returns true.
                SqlCommand sqlComm = new SqlCommand(@"update BG_Form set dFile = @dFile where cFormCode = @cBtCode", this.sqlConn);
                
                sqlComm.Connection = this.sqlConn;

                SqlParameter sqlPara;
                sqlPara = new SqlParameter("@cBtCode", SqlDbType.VarChar, 20);
                sqlPara.Value=strTableID;
                sqlComm.Parameters.Add(sqlPara);

                // Image is the legacy binary type. A null byte array leaves the parameter value
                // null, which the provider does not send as a value, so the command fails rather
                // than storing NULL.
                sqlPara = new SqlParameter("@dFile", SqlDbType.Image);
                sqlPara.Value = dFile;
                sqlComm.Parameters.Add(sqlPara);
                this.sqlConn.Open();
                sqlComm.ExecuteNonQuery();
                this.sqlConn.Close();
                return true;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        /// <summary>
        /// 根据cFormCode得到预算表模型文件的BLOB字段
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public byte[] BgGroupFormFileLoad(string strID)
        {
            // Same read as BgFormFileLoad, against the group copy in BG_GroupForm. A NULL file or
            // an unknown code returns null.
            SqlConnection sqlConn = GetSqlConnection();
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = sqlConn;
            sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
            sqlComm.CommandText = "select dFile from BG_GroupForm where cFormCode = @strID";
            sqlComm.CommandType = CommandType.Text;
            sqlConn.Open();
            object b = sqlComm.ExecuteScalar();
            sqlConn.Close();
            if (b is System.DBNull)
            {
                return null;
            }
            else
            {
                Byte[] myByteArray = (Byte[])b;
                return myByteArray;
            }
        }

        /// <summary>
        /// 测试分配表对象是否占有了某部门
        /// </summary>
        /// <param name="strDeptKey">部门对象key</param>
        /// <param name="strDeptID">部门的CODE</param>
        /// <returns>True（有）还是False（没有）</returns>
        public bool IsDeptExist(string strDeptKey, string strDeptID)
        {
            // Reports whether any BG_Forms row holds the key/code pair in one of its three caliber
            // slots. For example, key K and code 01 stored in slot 2 gives true. ExecuteScalar
            // returns null only when no row matches. A match whose cFormCode is NULL returns
            // DBNull, which also counts as true.
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = sqlConn;
            sqlComm.CommandType = CommandType.Text;

            try
            {
                sqlComm.Parameters.AddWithValue("@strDeptKey", strDeptKey ?? "");
                sqlComm.Parameters.AddWithValue("@strDeptID", strDeptID ?? "");
                sqlComm.CommandText = "select distinct cFormCode from BG_Forms where (cCaliberKey1= @strDeptKey and cCaliberCode1=@strDeptID) or (cCaliberKey2= "
                    +"@strDeptKey and cCaliberCode2=@strDeptID) or (cCaliberKey3= "
                    +"@strDeptKey and cCaliberCode3=@strDeptID)";
                // The connection is opened inside the try so the finally block closes it even when
                // the query fails.
                this.sqlConn.Open();
                if (sqlComm.ExecuteScalar() != null)
                {
                    return true;
                }
                //可能是NULL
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
                this.sqlConn.Close();
            }            
        }

        /// <summary>
        /// 测试分配表对象是否存在
        /// </summary>
        /// <param name="strDeptKey">部门对象key</param>
        /// <returns>True（有）还是False（没有）</returns>
        public bool IsDeptExist(string strDeptKey)
        {
            // Looser form of the check above: true when the key appears in any of the three
            // caliber key slots with any code.
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = sqlConn;
            sqlComm.CommandType = CommandType.Text;

            try
            {
                sqlComm.Parameters.AddWithValue("@strDeptKey", strDeptKey ?? "");
                sqlComm.CommandText = "select distinct cFormCode from BG_Forms where (cCaliberKey1= @strDeptKey) or (cCaliberKey2= "
                    + "@strDeptKey) or (cCaliberKey3= "
                    + "@strDeptKey)";
                this.sqlConn.Open();
                if (sqlComm.ExecuteScalar() != null)
                {
                    return true;
                }
                //可能是NULL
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
                this.sqlConn.Close();
            }
        }

        /// <summary>
        /// 测试分配表对象是否占有了某部门
        /// </summary>
        /// <param name="strDeptKey"></param>
        /// <param name="strDeptID"></param>
        /// <param name="sqlCom"></param>
        /// <returns></returns>
        public bool IsDeptExist(string strDeptKey, string strDeptID, SqlCommand sqlCom)
        {
            // Same key/code check as the two-argument form, run on the caller's command. The
            // caller owns its connection and transaction, so nothing is opened or closed here.
            sqlCom.CommandType = CommandType.Text;
            sqlCom.Parameters.Clear();
            sqlCom.Parameters.AddWithValue("@strDeptKey", strDeptKey ?? "");
            sqlCom.Parameters.AddWithValue("@strDeptID", strDeptID ?? "");
            sqlCom.CommandText = "select distinct cFormCode from BG_Forms where (cCaliberKey1= @strDeptKey and cCaliberCode1=@strDeptID) or (cCaliberKey2= "
                +"@strDeptKey and cCaliberCode2=@strDeptID) or (cCaliberKey3= "
                +"@strDeptKey and cCaliberCode3=@strDeptID)";
            if (sqlCom.ExecuteScalar() != null)
                return true;
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Key-only check on the caller's command. The caller's parameters are cleared and
        /// replaced, and its connection is left as it was.
        /// </summary>
        public bool IsDeptExist(string strDeptKey, SqlCommand sqlCom)
        {
            sqlCom.CommandType = CommandType.Text;
            sqlCom.Parameters.Clear();
            sqlCom.Parameters.AddWithValue("@strDeptKey", strDeptKey ?? "");
            sqlCom.CommandText = "select distinct cFormCode from BG_Forms where (cCaliberKey1= @strDeptKey) or (cCaliberKey2= "
                + "@strDeptKey) or (cCaliberKey3= "
                + "@strDeptKey)";
            if (sqlCom.ExecuteScalar() != null)
                return true;
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获取表体数据
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public DataTable GetProjectFromTable(string strID, string strFormType, string strItemGroup)
        {
            // Picks one query from the first argument that differs from "", checked in the order
            // id, form type, item group, and otherwise lists every form with items. A null
            // argument also differs from "": a null id takes the first branch with an empty-string
            // code and matches only empty codes. The first two branches return cFormCode and
            // cItemCode, and the last two add cFormName.
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.CommandType = CommandType.Text;
            SqlDataAdapter sqlDataAdpter = new SqlDataAdapter();
            sqlDataAdpter.SelectCommand = sqlComm;
            if (strID != "")
            {
                sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
                sqlComm.CommandText = "select distinct cFormCode,cItemCode from BG_Forms where cFormCode = @strID";
            }
            else if (strFormType != "")
            {
                sqlComm.Parameters.AddWithValue("@strFormType", strFormType ?? "");
                // The parameter is sent as text and compared with iFormType, so SQL Server
                // converts it. A non-numeric value makes Fill throw a conversion error.
                sqlComm.CommandText = "select distinct BG_Forms.cFormCode,BG_Forms.cItemCode from BG_Forms,BG_Form where BG_Forms.cFormCode = BG_Form.cFormCode and BG_Form.iFormType= @strFormType";
            }
            else if (strItemGroup != "")
            {
                // The item group is pasted into the IN list as given, so it must already be a
                // quoted, comma-separated list such as 'A01','B02'. An empty list never reaches
                // this branch.
                sqlComm.CommandText = "select distinct BG_Forms.cFormCode,BG_Form.cFormName,BG_Forms.cItemCode from BG_Forms,BG_Form where BG_Forms.cFormCode = BG_Form.cFormCode and BG_Forms.cItemCode in (" + strItemGroup + ") and BG_Forms.cItemCode is not null";
            }
            else
            {
                sqlComm.CommandText = "select distinct BG_Forms.cFormCode,BG_Form.cFormName,BG_Forms.cItemCode from BG_Forms,BG_Form where BG_Forms.cFormCode = BG_Form.cFormCode and BG_Forms.cItemCode is not null";
            }
            DataTable dt = new DataTable("Projects");
            // Fill opens the shared connection if it is closed and closes it again afterwards.
            sqlDataAdpter.Fill(dt);
            return (dt);
        }

        /// <summary>
        /// Same branch choice and columns as the overload above, on the caller's command and
        /// connection. The item-group and catch-all branches leave the command's existing
        /// parameters in place. Their SQL text references none of them.
        /// </summary>
        public DataTable GetProjectFromTable(string strID, string strFormType, string strItemGroup, SqlCommand sqlCom)
        {
            sqlCom.CommandType = CommandType.Text;
            SqlDataAdapter sqlDataAdpter = new SqlDataAdapter();
            sqlDataAdpter.SelectCommand = sqlCom;
            if (strID != "")
            {
                sqlCom.Parameters.Clear();
                sqlCom.Parameters.AddWithValue("@strID", strID ?? "");
                sqlCom.CommandText = "select distinct cFormCode,cItemCode from BG_Forms where cFormCode = @strID";
            }
            else if (strFormType != "")
            {
                sqlCom.Parameters.Clear();
                sqlCom.Parameters.AddWithValue("@strFormType", strFormType ?? "");
                sqlCom.CommandText = "select distinct BG_Forms.cFormCode,BG_Forms.cItemCode from BG_Forms,BG_Form where BG_Forms.cFormCode = BG_Form.cFormCode and BG_Form.iFormType= @strFormType";
            }
            else if (strItemGroup != "")
            {
                sqlCom.CommandText = "select distinct BG_Forms.cFormCode,BG_Form.cFormName,BG_Forms.cItemCode from BG_Forms,BG_Form where BG_Forms.cFormCode = BG_Form.cFormCode and BG_Forms.cItemCode in (" + strItemGroup + ") and BG_Forms.cItemCode is not null";
            }
            else
            {
                sqlCom.CommandText = "select distinct BG_Forms.cFormCode,BG_Form.cFormName,BG_Forms.cItemCode from BG_Forms,BG_Form where BG_Forms.cFormCode = BG_Form.cFormCode and BG_Forms.cItemCode is not null";
            }
            DataTable dt = new DataTable("Projects");
            sqlDataAdpter.Fill(dt);
            return (dt);
        }

        /// <summary>
        /// 判断科目是否已经存在在其他预算表中了
        /// </summary>
        /// <param name="strID">编号</param>
        /// <param name="strName">名字</param>
        /// <param name="strFormID">预算表编号</param>
        /// <returns></returns>
        public bool IsItemInForm(string strID, string strName, string strFormID)
        {
            // Returns true when the item code is already used by a BG_Forms row of another form.
            // Only when the form code is "" does it also look in BG_QueryForms. For example, item
            // X used only in F1 with strFormID "F1" gives a count of 0 and false. A null strFormID
            // is sent as "" but skips the second query, because null is not "".
            string strSql = "<Cell id=\"" + strID + "\" name=\"" + strName + "\"/>";
            strSql = strSql.Replace("'", "''");
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlConn.Open();
            sqlComm.CommandType = CommandType.Text;
            sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
            sqlComm.Parameters.AddWithValue("@strFormID", strFormID ?? "");
            sqlComm.CommandText = "select count(cFormCode) from BG_FORMs where cItemCode = @strID and cFormCode!=@strFormID";
            // count() always returns exactly one int row, so the cast cannot meet null. Rows with
            // a NULL cFormCode are never counted, because the != comparison with NULL is not true.
            if((int)sqlComm.ExecuteScalar()>0)
            {
                // Each return path closes the connection itself, since there is no finally block.
                sqlConn.Close();
                return true;
            }
            if (strFormID == "")
            {
                sqlComm.CommandText = "select count(cFormCode) from BG_QueryFORMs where cItemCode = @strID and cFormCode!=@strFormID";
                if((int)sqlComm.ExecuteScalar() >0)
                {
                    sqlConn.Close();
                    return true;
                }
            }
            sqlConn.Close();
            return false;
        }

        /// <summary>
        /// 判断科目是否已经存在在其他预算表中了
        /// </summary>
        /// <param name="strID">编号</param>
        /// <param name="strName">名字</param>
        /// <returns></returns>
        public bool IsItemInInputForm(string strID, string strName, string strFormID)
        {
            // BG_Forms-only variant of IsItemInForm. Query lines are never checked, whatever
            // strFormID is.
            string strSql = "<Cell id=\"" + strID + "\" name=\"" + strName + "\"/>";
            strSql = strSql.Replace("'", "''");
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlConn.Open();
            sqlComm.CommandType = CommandType.Text;
            sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
            sqlComm.Parameters.AddWithValue("@strFormID", strFormID ?? "");
            sqlComm.CommandText = "select count(cFormCode) from BG_FORMs where cItemCode = @strID and cFormCode!=@strFormID";
            if ((int)sqlComm.ExecuteScalar() > 0)
            {
                sqlConn.Close();
                return true;
            }
            sqlConn.Close();
            return false;
        }

        /// <summary>
        /// 获得单个表样的数据集
        /// </summary>
        /// <param name="strID">表样代码</param>
        /// <returns></returns>
        public DataTable GetFormStyleData(string strID)
        {
            // Runs the style procedure for one form code on a new command over the shared
            // connection. Any failure returns null instead of throwing, so callers must test for
            // null before reading rows. The returned table is named BgFormStyle.
            try
            {
                SqlCommand sqlPro = new System.Data.SqlClient.SqlCommand();
                SqlDataAdapter sqlDadT = new System.Data.SqlClient.SqlDataAdapter();
                sqlDadT.SelectCommand = sqlPro;
                sqlPro.CommandText = "[BG_FormStyleSelectCommand]";
                sqlPro.CommandType = System.Data.CommandType.StoredProcedure;
                sqlPro.Connection = this.sqlConn;
                sqlPro.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, 0, 0, "", System.Data.DataRowVersion.Current, null));
                // Adds the parameter with its type inferred from the value. A null strID leaves
                // the value null, which the provider does not send, so the procedure call fails
                // and this method returns null.
                sqlPro.Parameters.Add("@cFormCode", strID);
                DataTable dtReturn = new DataTable("BgFormStyle");
                sqlDadT.Fill(dtReturn);
                return dtReturn;
            }
            catch
            {
                return null;
            }       
        }

        /// <summary>
        /// 获得表头数据

        /// </summary>
        /// <param name="strID">部门表样的编码</param>
        /// <returns></returns>
        public DataTable GetFormsProjectData(string strID)
        {
            // Same pattern as GetFormStyleData, calling the select-by-item procedure with an item
            // code. Any failure returns null, and the table is named BgFormProject.
            try
            {
                SqlCommand sqlPro = new System.Data.SqlClient.SqlCommand();
                SqlDataAdapter sqlDadT = new System.Data.SqlClient.SqlDataAdapter();
                sqlDadT.SelectCommand = sqlPro;
                sqlPro.CommandText = "[BG_FormStyleSelectByItemCommand]";
                sqlPro.CommandType = System.Data.CommandType.StoredProcedure;
                sqlPro.Connection = this.sqlConn;
                sqlPro.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, 0, 0, "", System.Data.DataRowVersion.Current, null));
                sqlPro.Parameters.Add("@cItemCode", strID);
                DataTable dtReturn = new DataTable("BgFormProject");
                sqlDadT.Fill(dtReturn);
                return dtReturn;
            }
            catch
            {
                return null;
            }  
        }

        /// <summary>
        /// 取得指定表体参数的周期类型
        /// </summary>
        /// <param name="strGroupID">关系群组,多个要加双引号可以用逗号隔开，如（"2024","0000000001",……）</param>
        /// <returns></returns>
        public DataTable GetPeriodByProject(string strGroupID)
        {
            // Returns one row per distinct form, period and item for the listed item codes,
            // joining the lines to their header for cPeriod. strGroupID is inserted into IN (...)
            // verbatim: 'A','B' becomes IN ('A','B'). An empty string leaves IN (), which is a
            // syntax error, and Fill throws.
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.CommandType = CommandType.Text;
            SqlDataAdapter sqlDataAdpter = new SqlDataAdapter();
            sqlDataAdpter.SelectCommand = sqlComm;
            sqlComm.CommandText = "select distinct BG_Forms.cFormCode,BG_Form.cPeriod,BG_Forms.cItemCode from BG_Forms,BG_Form where BG_Forms.cFormCode = BG_Form.cFormCode and BG_Forms.cItemCode in ("
                + strGroupID + ") and BG_Forms.cItemCode is not null";
            DataTable dt = new DataTable("Projects");
            sqlDataAdpter.Fill(dt);
            return (dt);
        }

        /// <summary>
        /// 取得指定表体参数的数据量值来源,0 表示数据需要计算
        /// </summary>
        /// <param name="strGroupID">关系群组,多个要加双引号可以用逗号隔开，如（"2024","0000000001",……）</param>
        /// <returns></returns>
        public DataTable GetSourceByProject(string strGroupID)
        {
            // Same join and list rules as GetPeriodByProject, returning iSource instead of cPeriod
            // for each distinct form and item.
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.CommandType = CommandType.Text;
            SqlDataAdapter sqlDataAdpter = new SqlDataAdapter();
            sqlDataAdpter.SelectCommand = sqlComm;
            sqlComm.CommandText = "select distinct BG_Forms.cFormCode,BG_Form.iSource,BG_Forms.cItemCode from BG_Forms,BG_Form where BG_Forms.cFormCode = BG_Form.cFormCode and BG_Forms.cItemCode in ("
                + strGroupID + ") and BG_Forms.cItemCode is not null";
            DataTable dt = new DataTable("Projects");
            sqlDataAdpter.Fill(dt);
            return (dt);
        }

        /// <summary>
        /// 判断是否已经收到集团预算表
        /// </summary>
        public bool IsReceiveGroupForm()
        {
            // True as soon as BG_GroupForm holds at least one row. The top 1 query stops after the
            // first code, so table size does not matter.
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.CommandType = CommandType.Text;

            sqlComm.CommandText = "select top 1 cFormCode from BG_GroupForm";
            try
            {
                this.sqlConn.Open();
                if (sqlComm.ExecuteScalar() != null)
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
                this.sqlConn.Close();
            }                    
        }

        /// <summary>
        /// 将预算的所有预算表按照预算员的权限生成BG_FormStyleSelectByItemCommand过滤语句。
        /// </summary>
        /// <param name="strGroupID">预算表编码</param>
        /// <param name="strfor">预算表的过滤 条件  "where f.iFormType = 0 and f.iState = 2";</param>
        /// <returns></returns>
        public DataTable GetFormsProjectGroupData(string strGroupID, string strfor)
        {
            // strGroupID fills the IN list and must be quoted and comma-separated. strfor is
            // appended with no separator after the closing parenthesis, so it supplies its own
            // leading space and keyword. An empty strfor leaves only the item filter.
            string strCmd = "";
            strCmd += "select * from BG_MKV_BudgetQuery";
            strCmd += " where cItemCode in (" + strGroupID + ")";
            strCmd += strfor;
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.CommandType = CommandType.Text;
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
            sqlDataAdapter.SelectCommand = sqlComm;
            sqlComm.CommandText = strCmd;
            DataTable table = new DataTable("Projects");
            sqlDataAdapter.Fill(table);
            return table;
        }

        /// <summary>
        /// 根据预算科目列表得到用到的所有预算表样的指标列表，输出：[CE2001,OY20001]
        /// </summary>
        /// <param name="strlst">预算科目列表，如"'HA010000','JA030000','JA050000','JA030000','FA010000','JD040000','JA070000','JA010000','JD030000'"</param>
        /// <returns></returns>
        public DataTable GetFormsDataItemAndTargetByItemList(string strlst)
        {
            // Returns the distinct item and target pairs for the listed items. A code repeated in
            // the list adds no rows, because IN matches each stored row once and distinct removes
            // repeats. An empty list leaves IN () and makes Fill throw.
            string strCmd = "select distinct cItemCode,cTargetCode from BG_MKV_BudgetQuery where cItemCode in ("
                    + strlst + ")";
            SqlCommand sqlComm = new SqlCommand(strCmd, this.sqlConn);
            sqlComm.CommandType = CommandType.Text;
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlComm);
            DataTable table = new DataTable();
            sqlDataAdapter.Fill(table);
            return table;
        }

        /// <summary>
        /// 计算所有预算表格式是否存在
        /// </summary>
        /// <param name="table"></param>
        /// <param name="strFormCodeField"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public bool IsFormExist(DataTable table, string strFormCodeField, SqlCommand cmd)
        {
            // Loads every code from BG_Form through the caller's command, then checks each row of
            // table against that list. The result and ShareString report every missing form, not
            // just the first.
            string strCmd = "SELECT cFormCode FROM dbo.BG_Form";
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = strCmd;

            // The reader must be closed before anything else runs on this connection. A connection
            // without multiple active result sets allows only one open reader.
            SqlDataReader reader = cmd.ExecuteReader();
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            while (reader.Read())
            {
                al.Add(reader[0].ToString());
            }
            reader.Close();

            // ShareString is reset first so that text from an earlier check does not leak into
            // this result.
            this.ShareString = "";
            foreach (DataRow row in table.Rows)
            {
                // ArrayList.IndexOf uses exact string equality, so codes differing only in case or
                // in trailing spaces count as missing.
                if (al.IndexOf(row[strFormCodeField].ToString()) <= -1)
                {
                    // Each missing row adds one line. For example, rows F1 and F9 against stored
                    // F1 leave one line for F9, and the method returns false. A code repeated in
                    // table is reported once per repetition.
                    this.ShareString = this.ShareString + "预算表：[" + row[strFormCodeField].ToString() + "]已经不存在！\n";
                }
            }

            if (this.ShareString.ToString() != "")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 设置表样状态
        /// </summary>
        public bool SetFormState(string strID, string strXml, DataTable dt, bool bAudit, string strUser, int iType)
        {
            // An empty or null auditor name is rejected before any connection or transaction is
            // opened.
            if (strUser == "" || strUser == null)
            {
                throw new Exception ("审核人姓名不能为空！");
            }
            sqlConn.Open();
            SqlTransaction MyTrans = this.sqlConn.BeginTransaction("FormAuditTrans");
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.Transaction = MyTrans;
            // Only an audit checks the style. If the style stored in the database, read on this
            // transaction's command, is not exactly strXml, the transaction is undone and the
            // connection closed before the throw, because this check sits outside the try.
            if (bAudit)
            {
                if (this.GetBgFormStyle(strID, sqlComm).CompareTo(strXml) != 0)
                {
                    MyTrans.Rollback();
                    sqlConn.Close();
                    throw new Exception ("预算表样文件已经过期，请重新创建！");
                }
            }
            // Enlists only the insert command of the line adapter the later Update will use. Lines
            // are deleted first, so dt's rows are expected to be Added.
            switch (iType)  // 0 预算查询用预算表，1 预算执行用预算表
            {
                case 1:
                    sqlInsertCommandForms.Transaction = MyTrans;
                    break;
                default:
                    sqlInsertCommandQueryForms.Transaction = MyTrans;
                    break;
            }
            // A second command on the same connection and transaction. sqlComm stays reserved for
            // the style read above, and sqlCom carries the state change and line writes.
            SqlCommand sqlCom = new SqlCommand();
            sqlCom.Connection = this.sqlConn;
            sqlCom.Transaction = MyTrans;

            try
            {
                string strState;
                if (bAudit)
                {
                    if (iType == 1)
                    {
                        // On audit of a type 1 form, MakingAccess adjusts budget data from dt on
                        // this transaction's command. That adjustment commits or rolls back
                        // together with the state change.
                        MakingAccess mak = new MakingAccess(sqlCom);
                        mak.BudgetDataAdjust(dt, sqlCom);
                    }
                    strState = "2";
                }
                else
                {
                    // On unaudit, the submission check uses a MakingAccess built from the account
                    // connection string rather than sqlCom. If it reports the form as submitted,
                    // the thrown message contains the form word and reaches the caller unchanged.
                    MakingAccess mak = new MakingAccess(null, new TransactionWrapper(AccountSqlConnectionString, null));
                    if (mak.FormIsNotSubmit(strID) == false)
                    {
                        throw new Exception ("已经提交的预算表不能弃审！");
                    }
                    strState = "1";
                    // Unauditing clears the auditor, so cAudit is written as an empty string.
                    strUser = "";
                }
                sqlCom.Parameters.Clear();
                sqlCom.Parameters.AddWithValue("@strID", strID ?? "");
                sqlCom.Parameters.AddWithValue("@strUser", strUser ?? "");
                Boolean bUpp = false;
                // Reads the state before it changes. For example, unauditing a form stored with
                // iState 2 sets bUpp, and the line rows are then kept as they are. A missing form
                // makes ExecuteScalar return null, and the ToString call throws into the catch
                // below.
                if(!bAudit)
                {
                    sqlCom.CommandType = CommandType.Text;
                    sqlCom.CommandText = "select iState from BG_Form where cFormCode = @strID";
                    if( sqlCom.ExecuteScalar().ToString() == "2")
                    {
                        bUpp  = true;
                    }
                }
                sqlCom.CommandType = CommandType.Text;
                // strState is always "1" or "2" here, so only the fixed digit is concatenated. The
                // user and id travel as parameters.
                sqlCom.CommandText = "update BG_Form set iState = " + strState + ",cAudit = @strUser where cFormCode = @strID";
                sqlCom.ExecuteNonQuery();
                // Lines are replaced on every audit and on an unaudit from any state other than 2.
                // An unaudit from 2 changes only the header.
                if (!bUpp)
                {
                    switch (iType)
                    {
                        case 1:
                            sqlCom.CommandText = "delete from BG_Forms where cFormCode = @strID";
                            sqlCom.ExecuteNonQuery();
                            // The adapter's insert command was enlisted above, so this insert runs
                            // inside the same transaction as the delete.
                            sqlDataAdapForms.Update(dt);
                            break;
                        default:
                            sqlCom.CommandText = "delete from BG_QueryForms where cFormCode = @strID";
                            sqlCom.ExecuteNonQuery();
                            sqlDataAdapQueryForms.Update(dt);
                            break;
                    }
                }
                MyTrans.Commit();
                sqlConn.Close();
            }
            catch (Exception exp)
            {
                MyTrans.Rollback();
                sqlConn.Close();
                // Messages containing the form word, which this method's own messages and those of
                // BgFormData and MakingAccess may include, pass through unchanged. Any other error
                // is replaced by the generic update-failed message after rollback.
                if (exp.Message.IndexOf("预算表") < 0)
                {
                    throw new Exception ("预算表更新失败，建议重新进入重试！");
                }
                else
                {
                    throw exp;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取表样状态(ReadOnly)
        /// </summary>
        public string GetFormState(string strID)
        {
            // Returns the auditor of a form only while its iState is 2. For a form that is not
            // audited or does not exist, ExecuteScalar gives null, ToString throws, and the catch
            // returns an empty string. A NULL auditor comes back as an empty string too.
            string retVal = "";
            sqlConn.Open();
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            try
            {
                sqlComm.Parameters.AddWithValue("@strID", strID ?? "");
                sqlComm.CommandText = "select cAudit from BG_Form  where cFormCode = @strID and iState=2";
                retVal = sqlComm.ExecuteScalar().ToString();
            }
            catch(Exception exp)
            {
                string str = exp.Message;
                return "";
            }
            finally
            {
                sqlConn.Close();
            }
            return retVal;
        }

        /// <summary>
        /// 获取所有要用的预算表，不包括预算查询用的。
        /// </summary>
        /// <returns></returns>
        public string GetDistributeBgFormCodes()
        {
            // Builds a quoted, comma-separated list of audited department forms whose second and
            // third caliber keys are none of the three excluded values. A NULL key is kept through
            // the explicit is null test, because <> against NULL is never true.
            string strCmd = "";
            strCmd += "SELECT distinct t.cFormCode FROM BG_MKV_BudgetQuery as v, BG_Form as t where v.cFormCode = t.cFormCode";
            strCmd += " and (v.cCaliberKey2 <> 'Person' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'Person' or v.cCaliberKey3 is null)";
            strCmd += " and (v.cCaliberKey2 <> 'Warehouse' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'Warehouse' or v.cCaliberKey3 is null)";
            strCmd += " and (v.cCaliberKey2 <> 'RSSort' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'RSSort' or v.cCaliberKey3 is null)";
            // The missing leading space still parses, because the preceding text ends in a closing
            // parenthesis.
            strCmd+= "and t.bDepartment = 1 and t.iState=2";
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.CommandType = CommandType.Text;
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
            sqlDataAdapter.SelectCommand = sqlComm;
            sqlComm.CommandText = strCmd;
            DataTable table = new DataTable("FormCodes");
            sqlDataAdapter.Fill(table);
            string strValue = "";
            foreach (DataRow row in table.Rows)
            {
                // Each code is wrapped in single quotes and followed by a comma. For example, F1
                // and F2 give "'F1','F2',".
                strValue = strValue + "'" + row["cFormCode"].ToString() + "',";
            }
            // Drops the final comma, so "'F1','F2'," becomes "'F1','F2'". With no rows the string
            // stays empty, which GetBgFormData treats as nothing to send.
            if (strValue.IndexOf(",") > -1)
            {
                strValue = strValue.Remove(strValue.Length - 1, 1);
            }
            return strValue;
        }

        /// <summary>
        /// 通过部门得到预算表编码，不包括预算查询用的。
        /// </summary>
        /// <returns></returns>
        public string GetDistributeBgFormCodes(string strDeptID,string strDeptKey)
        {
            // Same list as the parameterless overload, narrowed to forms whose first caliber slot
            // holds the given key and code. Both values are sent as parameters.
            string strCmd = "";
            strCmd += "SELECT distinct t.cFormCode FROM BG_MKV_BudgetQuery as v, BG_Form as t where v.cFormCode = t.cFormCode";
            strCmd += " and (v.cCaliberKey1 = @strDeptKey)";
            strCmd += " and (v.cCaliberKey2 <> 'Person' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'Person' or v.cCaliberKey3 is null)";
            strCmd += " and (v.cCaliberKey2 <> 'Warehouse' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'Warehouse' or v.cCaliberKey3 is null)";
            strCmd += " and (v.cCaliberKey2 <> 'RSSort' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'RSSort' or v.cCaliberKey3 is null)";
            strCmd += " and t.bDepartment = 1 and t.iState=2";
            strCmd = strCmd + " and v.cCaliberCode1 = @strDeptID";
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.CommandType = CommandType.Text;
            sqlComm.Parameters.AddWithValue("@strDeptKey", strDeptKey ?? "");
            sqlComm.Parameters.AddWithValue("@strDeptID", strDeptID ?? "");
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
            sqlDataAdapter.SelectCommand = sqlComm;
            sqlComm.CommandText = strCmd;
            DataTable table = new DataTable("FormCodes");
            sqlDataAdapter.Fill(table);
            string strValue = "";
            foreach (DataRow row in table.Rows)
            {
                strValue = strValue + "'" + row["cFormCode"].ToString() + "',";
            }
            if (strValue.IndexOf(",") > -1)
            {
                strValue = strValue.Remove(strValue.Length - 1, 1);
            }
            return strValue;
        }

        /// <summary>
        /// 得到本部门收到的预算表数量
        /// </summary>
        /// <param name="strDeptID"></param>
        /// <param name="strDeptKey"></param>
        /// <returns></returns>
        public string GetDistributeBgFormCodesFromGroup(string strDeptID, string strDeptKey)
        {
            // Same department filter as the overload above with the extra condition iSource = 0.
            // It returns the same quoted code list rather than a number.
            string strCmd = "";
            strCmd += "SELECT distinct t.cFormCode FROM BG_MKV_BudgetQuery as v, BG_Form as t where v.cFormCode = t.cFormCode";
            strCmd += " and (v.cCaliberKey1 = @strDeptKey)";
            strCmd += " and (v.cCaliberKey2 <> 'Person' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'Person' or v.cCaliberKey3 is null)";
            strCmd += " and (v.cCaliberKey2 <> 'Warehouse' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'Warehouse' or v.cCaliberKey3 is null)";
            strCmd += " and (v.cCaliberKey2 <> 'RSSort' or v.cCaliberKey2 is null)";
            strCmd += " and (v.cCaliberKey3 <> 'RSSort' or v.cCaliberKey3 is null)";
            strCmd += " and t.bDepartment = 1 and t.iState=2 and t.iSource=0" ;
            strCmd = strCmd + " and v.cCaliberCode1 = @strDeptID";
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.Connection = this.sqlConn;
            sqlComm.CommandType = CommandType.Text;
            sqlComm.Parameters.AddWithValue("@strDeptKey", strDeptKey ?? "");
            sqlComm.Parameters.AddWithValue("@strDeptID", strDeptID ?? "");
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
            sqlDataAdapter.SelectCommand = sqlComm;
            sqlComm.CommandText = strCmd;
            DataTable table = new DataTable("FormCodes");
            sqlDataAdapter.Fill(table);
            string strValue = "";
            foreach (DataRow row in table.Rows)
            {
                strValue = strValue + "'" + row["cFormCode"].ToString() + "',";
            }
            if (strValue.IndexOf(",") > -1)
            {
                strValue = strValue.Remove(strValue.Length - 1, 1);
            }
            return strValue;
        }

        /// <summary>
        /// 取得本部门所有要下发的预算表样
        /// </summary>
        /// <returns></returns>
        public DataSet GetBgFormData()
        {
            // Returns null when no form qualifies. Otherwise returns a DataSet holding the headers
            // and lines of every form in the distribution list. The table names BG_GroupForm and
            // BG_GroupForms are the names GroupBgFormSave(DataSet, SqlCommand) looks up, so the
            // result can be passed to it.
            string strFormCodes = this.GetDistributeBgFormCodes();
            if (strFormCodes == "")
            {
                return null;
            }
            else
            {
                SqlCommand sqlComm = new SqlCommand();
                DataSet dt = new DataSet("BGGroupForm");
                sqlComm.Connection = this.sqlConn;
                sqlComm.CommandType = CommandType.Text;
                string strCmd = "";
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
                sqlDataAdapter.SelectCommand = sqlComm;
                DataTable tabBgForm = new DataTable("BG_GroupForm");
                strCmd = "";
                strCmd += "SELECT * FROM BG_Form";
                // The code list was built by GetDistributeBgFormCodes, so it is already quoted.
                // The tab only separates the keyword from the table name.
                strCmd = strCmd + "\twhere cFormCode in (" + strFormCodes + ")";
                sqlComm.CommandText = strCmd;
                sqlDataAdapter.Fill(tabBgForm);
                dt.Tables.Add(tabBgForm);
                
                DataTable tabBgForms = new DataTable("BG_GroupForms");
                strCmd = "";
                strCmd += "SELECT * FROM BG_Forms";
                strCmd = strCmd + "\twhere cFormCode in (" + strFormCodes + ")";
                sqlComm.CommandText = strCmd;
                // The same adapter and command serve both reads. Only the text changes between the
                // two Fill calls, each of which opens and closes the shared connection itself.
                sqlDataAdapter.Fill(tabBgForms);
                dt.Tables.Add(tabBgForms);
      
                return dt;
            }
        }

         /// <summary>
        /// 取得本部门部门要发放的预算表样
        /// </summary>
        /// <returns></returns>
        public DataSet GetBgFormData(string strDeptID, string strDeptKey)
        {
            // Department variant of GetBgFormData. The code list comes from the key/code overload,
            // and an empty list returns null. The table names are the same as in the parameterless
            // version.
            string strFormCodes = this.GetDistributeBgFormCodes(strDeptID, strDeptKey);
            if (strFormCodes == "")
            {
                return null;
            }
            else
            {
                SqlCommand sqlComm = new SqlCommand();
                DataSet dt = new DataSet("BGGroupForm");
                sqlComm.Connection = this.sqlConn;
                sqlComm.CommandType = CommandType.Text;
                string strCmd = "";
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
                sqlDataAdapter.SelectCommand = sqlComm;
                DataTable tabBgForm = new DataTable("BG_GroupForm");
                strCmd = "";
                strCmd += "SELECT * FROM BG_Form";
                strCmd = strCmd + "\twhere cFormCode in (" + strFormCodes + ")";
                sqlComm.CommandText = strCmd;
                sqlDataAdapter.Fill(tabBgForm);
                dt.Tables.Add(tabBgForm);
                 
                DataTable tabBgForms = new DataTable("BG_GroupForms");
                strCmd = "";
                strCmd += "SELECT * FROM BG_Forms";
                strCmd = strCmd + "\twhere cFormCode in (" + strFormCodes + ")";
                sqlComm.CommandText = strCmd;
                sqlDataAdapter.Fill(tabBgForms);
                dt.Tables.Add(tabBgForms);

                return dt;
            }
        }

		#region 组件设计器生成的方法
		/// <summary>
		/// Creates the shared connection and seven adapters with four commands each, all bound to
		/// that connection. Each adapter maps the default source table "Table" to a fixed table
		/// name, and each select, insert, update and delete command is a stored procedure whose
		/// parameters name their source columns. Update and delete commands that match existing
		/// rows read the row's Original version, and insert and update commands read the Current
		/// version. The group-file adapter's commands get no text, and the BG_Forms, query-line and
		/// group-line select procedures take no filter.
		/// </summary>
		private void InitializeComponent()
		{
            this.sqlConn = GetSqlConnection();
            this.sqlDataAdapForm = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommandForm = new System.Data.SqlClient.SqlCommand();
            this.sqlInsertCommandForm = new System.Data.SqlClient.SqlCommand();
            this.sqlUpdateCommandForm = new System.Data.SqlClient.SqlCommand();
            this.sqlDeleteCommandForm = new System.Data.SqlClient.SqlCommand();

            this.sqlDataAdapFile = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommandFile = new System.Data.SqlClient.SqlCommand();
            this.sqlInsertCommandFile = new System.Data.SqlClient.SqlCommand();
            this.sqlUpdateCommandFile = new System.Data.SqlClient.SqlCommand();
            this.sqlDeleteCommandFile = new System.Data.SqlClient.SqlCommand();

            this.sqlDataAdapForms = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommandForms = new System.Data.SqlClient.SqlCommand();
            this.sqlInsertCommandForms = new System.Data.SqlClient.SqlCommand();
            this.sqlUpdateCommandForms = new System.Data.SqlClient.SqlCommand();
            this.sqlDeleteCommandForms = new System.Data.SqlClient.SqlCommand();

            this.sqlDataAdapQueryForms = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommandQueryForms = new System.Data.SqlClient.SqlCommand();
            this.sqlInsertCommandQueryForms = new System.Data.SqlClient.SqlCommand();
            this.sqlUpdateCommandQueryForms = new System.Data.SqlClient.SqlCommand();
            this.sqlDeleteCommandQueryForms = new System.Data.SqlClient.SqlCommand();

            this.sqlDataAdapGroupForm = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommandGroupForm = new System.Data.SqlClient.SqlCommand();
            this.sqlInsertCommandGroupForm = new System.Data.SqlClient.SqlCommand();
            this.sqlUpdateCommandGroupForm = new System.Data.SqlClient.SqlCommand();
            this.sqlDeleteCommandGroupForm = new System.Data.SqlClient.SqlCommand();

            this.sqlDataAdapGroupFile = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommandGroupFile = new System.Data.SqlClient.SqlCommand();
            this.sqlInsertCommandGroupFile = new System.Data.SqlClient.SqlCommand();
            this.sqlUpdateCommandGroupFile = new System.Data.SqlClient.SqlCommand();
            this.sqlDeleteCommandGroupFile = new System.Data.SqlClient.SqlCommand();

            this.sqlDataAdapGroupForms = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommandGroupForms = new System.Data.SqlClient.SqlCommand();
            this.sqlInsertCommandGroupForms = new System.Data.SqlClient.SqlCommand();
            this.sqlUpdateCommandGroupForms = new System.Data.SqlClient.SqlCommand();
            this.sqlDeleteCommandGroupForms = new System.Data.SqlClient.SqlCommand();

            // 
            // sqlDataAdapter1
            // 
            this.sqlDataAdapForm.DeleteCommand = this.sqlDeleteCommandForm;
            this.sqlDataAdapForm.InsertCommand = this.sqlInsertCommandForm;
            this.sqlDataAdapForm.SelectCommand = this.sqlSelectCommandForm;
            this.sqlDataAdapForm.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																																	   new System.Data.Common.DataTableMapping("Table", "BG_Form", new System.Data.Common.DataColumnMapping[] {
																																																																				  new System.Data.Common.DataColumnMapping("cFormCode", "cFormCode"),
																																																																				  new System.Data.Common.DataColumnMapping("cFormName", "cFormName"),
																																																																				  new System.Data.Common.DataColumnMapping("cGenreCode", "cGenreCode"),
																																																																				  new System.Data.Common.DataColumnMapping("cPeriod", "cPeriod"),
																																																																				  new System.Data.Common.DataColumnMapping("iFormType", "iFormType"),
																																																																				  new System.Data.Common.DataColumnMapping("cDesign", "cDesign"),
																																																																				  new System.Data.Common.DataColumnMapping("cAudit", "cAudit"),
																																																																				  new System.Data.Common.DataColumnMapping("cUnit", "cUnit"),
																																																																				  new System.Data.Common.DataColumnMapping("bDepartment", "bDepartment"),
																																																																				  new System.Data.Common.DataColumnMapping("iSource", "iSource"),
																																																																				  new System.Data.Common.DataColumnMapping("iState", "iState"),
																																																																				  new System.Data.Common.DataColumnMapping("cStyle", "cStyle"),
                                                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("iConsultYear", "iConsultYear"),
                                                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("tBuildTime", "tBuildTime")})});
            this.sqlDataAdapForm.UpdateCommand = this.sqlUpdateCommandForm;
            // 
            // sqlSelectCommand1
            // 
            this.sqlSelectCommandForm.CommandText = "[BG_FormSelectCommand]";
            this.sqlSelectCommandForm.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommandForm.Connection = this.sqlConn;
            this.sqlSelectCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlSelectCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlSelectCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cGenreCode", System.Data.SqlDbType.VarChar, 12, "cGenreCode"));
            this.sqlSelectCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iFormType", System.Data.SqlDbType.SmallInt, 2, "iFormType"));
            this.sqlSelectCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bDepartment", System.Data.SqlDbType.Bit, 1, "bDepartment"));
            this.sqlSelectCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iState", System.Data.SqlDbType.SmallInt, 2, "iState"));
            // 
            // sqlInsertCommand1
            // 
            this.sqlInsertCommandForm.CommandText = "[BG_FormInsertCommand]";
            this.sqlInsertCommandForm.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlInsertCommandForm.Connection = this.sqlConn;
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormName", System.Data.SqlDbType.VarChar, 120, "cFormName"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cGenreCode", System.Data.SqlDbType.VarChar, 12, "cGenreCode"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cPeriod", System.Data.SqlDbType.VarChar, 10, "cPeriod"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iFormType", System.Data.SqlDbType.SmallInt, 2, "iFormType"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cDesign", System.Data.SqlDbType.VarChar, 20, "cDesign"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cAudit", System.Data.SqlDbType.VarChar, 20, "cAudit"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cUnit", System.Data.SqlDbType.VarChar, 10, "cUnit"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bDepartment", System.Data.SqlDbType.Bit, 1, "bDepartment"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iSource", System.Data.SqlDbType.SmallInt, 2, "iSource"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iState", System.Data.SqlDbType.SmallInt, 2, "iState"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cStyle", System.Data.SqlDbType.VarChar, 0x7fffffff, "cStyle"));
            this.sqlInsertCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iConsultYear", System.Data.SqlDbType.Int, 4, "iConsultYear"));
            // 
            // sqlUpdateCommand1
            // 
            this.sqlUpdateCommandForm.CommandText = "[BG_FormUpdateCommand]";
            this.sqlUpdateCommandForm.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlUpdateCommandForm.Connection = this.sqlConn;
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormName", System.Data.SqlDbType.VarChar, 120, "cFormName"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cGenreCode", System.Data.SqlDbType.VarChar, 12, "cGenreCode"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cPeriod", System.Data.SqlDbType.VarChar, 10, "cPeriod"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iFormType", System.Data.SqlDbType.SmallInt, 2, "iFormType"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cDesign", System.Data.SqlDbType.VarChar, 20, "cDesign"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cAudit", System.Data.SqlDbType.VarChar, 20, "cAudit"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cUnit", System.Data.SqlDbType.VarChar, 10, "cUnit"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bDepartment", System.Data.SqlDbType.Bit, 1, "bDepartment"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iSource", System.Data.SqlDbType.SmallInt, 2, "iSource"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iState", System.Data.SqlDbType.SmallInt, 2, "iState"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cStyle", System.Data.SqlDbType.VarChar, 0x7fffffff, "cStyle"));
            this.sqlUpdateCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iConsultYear", System.Data.SqlDbType.Int, 4, "iConsultYear"));
            // 
            // sqlDeleteCommand1
            // 
            this.sqlDeleteCommandForm.CommandText = "[BG_FormDeleteCommand]";
            this.sqlDeleteCommandForm.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlDeleteCommandForm.Connection = this.sqlConn;
            this.sqlDeleteCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlDeleteCommandForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            // 
            // sqlDataAdapter2
            // 
            this.sqlDataAdapFile.DeleteCommand = this.sqlDeleteCommandFile;
            this.sqlDataAdapFile.InsertCommand = this.sqlInsertCommandFile;
            this.sqlDataAdapFile.SelectCommand = this.sqlSelectCommandFile;
            this.sqlDataAdapFile.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                      new System.Data.Common.DataTableMapping("Table", "BG_Form", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                    new System.Data.Common.DataColumnMapping("cFormCode", "cFormCode"),
                                                                                                                                                                                                    new System.Data.Common.DataColumnMapping("dFile", "dFile")})});
            this.sqlDataAdapFile.UpdateCommand = this.sqlUpdateCommandFile;
            // 
            // sqlSelectCommand2
            // 
            this.sqlSelectCommandFile.CommandText = "[BG_FormFileSelectCommand]";
            this.sqlSelectCommandFile.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommandFile.Connection = this.sqlConn;
            this.sqlSelectCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            // 
            // sqlInsertCommand2
            // 
            this.sqlInsertCommandFile.CommandText = "[BG_FormFileInsertCommand]";
            this.sqlInsertCommandFile.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlInsertCommandFile.Connection = this.sqlConn;
            this.sqlInsertCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlInsertCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlInsertCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@dFile", System.Data.SqlDbType.VarBinary, 0x7fffffff, "dFile"));
            // 
            // sqlUpdateCommand2
            // 
            this.sqlUpdateCommandFile.CommandText = "[BG_FormFileUpdateCommand]";
            this.sqlUpdateCommandFile.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlUpdateCommandFile.Connection = this.sqlConn;
            this.sqlUpdateCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlUpdateCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlUpdateCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@dFile", System.Data.SqlDbType.VarBinary, 0x7fffffff, "dFile"));
            this.sqlUpdateCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFormCode", System.Data.DataRowVersion.Original, null));
            // 
            // sqlDeleteCommand2
            // 
            this.sqlDeleteCommandFile.CommandText = "[BG_FormFileDeleteCommand]";
            this.sqlDeleteCommandFile.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlDeleteCommandFile.Connection = this.sqlConn;
            this.sqlDeleteCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlDeleteCommandFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFormCode", System.Data.DataRowVersion.Original, null));
            // 
            // sqlDataAdapter3
            // 
            this.sqlDataAdapForms.DeleteCommand = this.sqlDeleteCommandForms;
            this.sqlDataAdapForms.InsertCommand = this.sqlInsertCommandForms;
            this.sqlDataAdapForms.SelectCommand = this.sqlSelectCommandForms;
            this.sqlDataAdapForms.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                        new System.Data.Common.DataTableMapping("Table", "BG_Forms", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cFId", "cFId"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cFormCode", "cFormCode"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("iDirection", "iDirection"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("iPosition", "iPosition"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cItemCode", "cItemCode"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("iPeriod", "iPeriod"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cTargetCode", "cTargetCode"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cColumnCode", "cColumnCode"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cCaliberKey1", "cCaliberKey1"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cCaliberCode1", "cCaliberCode1"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cCaliberKey2", "cCaliberKey2"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cCaliberCode2", "cCaliberCode2"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cCaliberKey3", "cCaliberKey3"),
                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("cCaliberCode3", "cCaliberCode3")})});
            this.sqlDataAdapForms.UpdateCommand = this.sqlUpdateCommandForms;
            // 
            // sqlSelectCommand3
            // 
            this.sqlSelectCommandForms.CommandText = "[BG_FormsSelectCommand]";
            this.sqlSelectCommandForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommandForms.Connection = this.sqlConn;
            this.sqlSelectCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            // 
            // sqlInsertCommand3
            // 
            this.sqlInsertCommandForms.CommandText = "[BG_FormsInsertCommand]";
            this.sqlInsertCommandForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlInsertCommandForms.Connection = this.sqlConn;
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemGroup", System.Data.SqlDbType.VarChar, 20, "cItemGroup"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iDirection", System.Data.SqlDbType.SmallInt, 2, "iDirection"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPosition", System.Data.SqlDbType.Int, 4, "iPosition"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemCode", System.Data.SqlDbType.VarChar, 20, "cItemCode"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPeriod", System.Data.SqlDbType.SmallInt, 2, "iPeriod"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cTargetCode", System.Data.SqlDbType.VarChar, 4, "cTargetCode"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cColumnCode", System.Data.SqlDbType.VarChar, 4, "cColumnCode"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey1", System.Data.SqlDbType.VarChar, 20, "cCaliberKey1"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode1", System.Data.SqlDbType.VarChar, 20, "cCaliberCode1"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey2", System.Data.SqlDbType.VarChar, 20, "cCaliberKey2"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode2", System.Data.SqlDbType.VarChar, 20, "cCaliberCode2"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey3", System.Data.SqlDbType.VarChar, 20, "cCaliberKey3"));
            this.sqlInsertCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode3", System.Data.SqlDbType.VarChar, 20, "cCaliberCode3"));
            // 
            // sqlUpdateCommand3
            // 
            this.sqlUpdateCommandForms.CommandText = "[BG_FormsUpdateCommand]";
            this.sqlUpdateCommandForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlUpdateCommandForms.Connection = this.sqlConn;
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iDirection", System.Data.SqlDbType.SmallInt, 2, "iDirection"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPosition", System.Data.SqlDbType.Int, 4, "iPosition"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemCode", System.Data.SqlDbType.VarChar, 20, "cItemCode"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPeriod", System.Data.SqlDbType.SmallInt, 2, "iPeriod"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cTargetCode", System.Data.SqlDbType.VarChar, 4, "cTargetCode"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cColumnCode", System.Data.SqlDbType.VarChar, 4, "cColumnCode"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey1", System.Data.SqlDbType.VarChar, 20, "cCaliberKey1"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode1", System.Data.SqlDbType.VarChar, 20, "cCaliberCode1"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey2", System.Data.SqlDbType.VarChar, 20, "cCaliberKey2"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode2", System.Data.SqlDbType.VarChar, 20, "cCaliberCode2"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey3", System.Data.SqlDbType.VarChar, 20, "cCaliberKey3"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode3", System.Data.SqlDbType.VarChar, 20, "cCaliberCode3"));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFId", System.Data.SqlDbType.UniqueIdentifier, 16, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFId", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberCode1", System.Data.SqlDbType.VarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberCode1", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberCode2", System.Data.SqlDbType.VarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberCode2", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberCode3", System.Data.SqlDbType.VarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberCode3", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberKey1", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberKey1", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberKey2", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberKey2", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberKey3", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberKey3", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cColumnCode", System.Data.SqlDbType.VarChar, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cColumnCode", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFormCode", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cItemCode", System.Data.SqlDbType.VarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cItemCode", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cTargetCode", System.Data.SqlDbType.VarChar, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cTargetCode", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_iDirection", System.Data.SqlDbType.SmallInt, 2, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "iDirection", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_iPeriod", System.Data.SqlDbType.SmallInt, 2, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "iPeriod", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_iPosition", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "iPosition", System.Data.DataRowVersion.Original, null));
            // 
            // sqlDeleteCommand3
            // 
            this.sqlDeleteCommandForms.CommandText = "[BG_FormsDeleteCommand]";
            this.sqlDeleteCommandForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlDeleteCommandForms.Connection = this.sqlConn;
            this.sqlDeleteCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlDeleteCommandForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFormCode", System.Data.DataRowVersion.Original, null));
            // 
            // sqlDataAdapter4
            // 
            this.sqlDataAdapQueryForms.DeleteCommand = this.sqlDeleteCommandQueryForms;
            this.sqlDataAdapQueryForms.InsertCommand = this.sqlInsertCommandQueryForms;
            this.sqlDataAdapQueryForms.SelectCommand = this.sqlSelectCommandQueryForms;
            this.sqlDataAdapQueryForms.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                             new System.Data.Common.DataTableMapping("Table", "BG_QueryForms", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cFId", "cFId"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cFormCode", "cFormCode"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("iDirection", "iDirection"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("iPosition", "iPosition"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cItemCode", "cItemCode"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("iPeriod", "iPeriod"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cTargetCode", "cTargetCode"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cColumnCode", "cColumnCode"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cCaliberKey1", "cCaliberKey1"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cCaliberCode1", "cCaliberCode1"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cCaliberKey2", "cCaliberKey2"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cCaliberCode2", "cCaliberCode2"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cCaliberKey3", "cCaliberKey3"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("cCaliberCode3", "cCaliberCode3")})});
            this.sqlDataAdapQueryForms.UpdateCommand = this.sqlUpdateCommandQueryForms;
            // 
            // sqlSelectCommand4
            // 
            this.sqlSelectCommandQueryForms.CommandText = "[BG_QueryFormsSelectCommand]";
            this.sqlSelectCommandQueryForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommandQueryForms.Connection = this.sqlConn;
            this.sqlSelectCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            // 
            // sqlInsertCommand4
            // 
            this.sqlInsertCommandQueryForms.CommandText = "[BG_QueryFormsInsertCommand]";
            this.sqlInsertCommandQueryForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlInsertCommandQueryForms.Connection = this.sqlConn;
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemGroup", System.Data.SqlDbType.VarChar, 20, "cItemGroup"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iDirection", System.Data.SqlDbType.SmallInt, 2, "iDirection"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPosition", System.Data.SqlDbType.Int, 4, "iPosition"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemCode", System.Data.SqlDbType.VarChar, 20, "cItemCode"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPeriod", System.Data.SqlDbType.SmallInt, 2, "iPeriod"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cTargetCode", System.Data.SqlDbType.VarChar, 4, "cTargetCode"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cColumnCode", System.Data.SqlDbType.VarChar, 4, "cColumnCode"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey1", System.Data.SqlDbType.VarChar, 20, "cCaliberKey1"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode1", System.Data.SqlDbType.VarChar, 20, "cCaliberCode1"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey2", System.Data.SqlDbType.VarChar, 20, "cCaliberKey2"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode2", System.Data.SqlDbType.VarChar, 20, "cCaliberCode2"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey3", System.Data.SqlDbType.VarChar, 20, "cCaliberKey3"));
            this.sqlInsertCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode3", System.Data.SqlDbType.VarChar, 20, "cCaliberCode3"));
            // 
            // sqlUpdateCommand4
            // 
            this.sqlUpdateCommandQueryForms.CommandText = "[BG_QueryFormsUpdateCommand]";
            this.sqlUpdateCommandQueryForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlUpdateCommandQueryForms.Connection = this.sqlConn;
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iDirection", System.Data.SqlDbType.SmallInt, 2, "iDirection"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPosition", System.Data.SqlDbType.Int, 4, "iPosition"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemCode", System.Data.SqlDbType.VarChar, 20, "cItemCode"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPeriod", System.Data.SqlDbType.SmallInt, 2, "iPeriod"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cTargetCode", System.Data.SqlDbType.VarChar, 4, "cTargetCode"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cColumnCode", System.Data.SqlDbType.VarChar, 4, "cColumnCode"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey1", System.Data.SqlDbType.VarChar, 20, "cCaliberKey1"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode1", System.Data.SqlDbType.VarChar, 20, "cCaliberCode1"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey2", System.Data.SqlDbType.VarChar, 20, "cCaliberKey2"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode2", System.Data.SqlDbType.VarChar, 20, "cCaliberCode2"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey3", System.Data.SqlDbType.VarChar, 20, "cCaliberKey3"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode3", System.Data.SqlDbType.VarChar, 20, "cCaliberCode3"));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFId", System.Data.SqlDbType.UniqueIdentifier, 16, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFId", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberCode1", System.Data.SqlDbType.VarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberCode1", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberCode2", System.Data.SqlDbType.VarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberCode2", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberCode3", System.Data.SqlDbType.VarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberCode3", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberKey1", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberKey1", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberKey2", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberKey2", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cCaliberKey3", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cCaliberKey3", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cColumnCode", System.Data.SqlDbType.VarChar, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cColumnCode", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFormCode", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cItemCode", System.Data.SqlDbType.VarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cItemCode", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cTargetCode", System.Data.SqlDbType.VarChar, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cTargetCode", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_iDirection", System.Data.SqlDbType.SmallInt, 2, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "iDirection", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_iPeriod", System.Data.SqlDbType.SmallInt, 2, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "iPeriod", System.Data.DataRowVersion.Original, null));
            this.sqlUpdateCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_iPosition", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "iPosition", System.Data.DataRowVersion.Original, null));
            // 
            // sqlDeleteCommand4
            // 
            this.sqlDeleteCommandQueryForms.CommandText = "[BG_QueryFormsDeleteCommand]";
            this.sqlDeleteCommandQueryForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlDeleteCommandQueryForms.Connection = this.sqlConn;
            this.sqlDeleteCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlDeleteCommandQueryForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFormCode", System.Data.DataRowVersion.Original, null));
            // 
            // sqlDataAdapter5
            // 
            this.sqlDataAdapGroupForm.DeleteCommand = this.sqlDeleteCommandGroupForm;
            this.sqlDataAdapGroupForm.InsertCommand = this.sqlInsertCommandGroupForm;
            this.sqlDataAdapGroupForm.SelectCommand = this.sqlSelectCommandGroupForm;
            this.sqlDataAdapGroupForm.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                            new System.Data.Common.DataTableMapping("Table", "BG_GroupForm", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("cFormCode", "cFormCode"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("cFormName", "cFormName"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("cGenreCode", "cGenreCode"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("cPeriod", "cPeriod"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("iFormType", "iFormType"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("cDesign", "cDesign"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("cAudit", "cAudit"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("cUnit", "cUnit"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("bDepartment", "bDepartment"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("iSource", "iSource"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("iState", "iState"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("cStyle", "cStyle"),
                                                                                                                                                                                                            new System.Data.Common.DataColumnMapping("iConsultYear", "iConsultYear")})});
            this.sqlDataAdapGroupForm.UpdateCommand = this.sqlUpdateCommandGroupForm;
            // 
            // sqlSelectCommand5
            // 
            this.sqlSelectCommandGroupForm.CommandText = "[BG_GroupFormSelectCommand]";
            this.sqlSelectCommandGroupForm.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommandGroupForm.Connection = this.sqlConn;
            this.sqlSelectCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlSelectCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            // 
            // sqlInsertCommand5
            // 
            this.sqlInsertCommandGroupForm.CommandText = "[BG_GroupFormInsertCommand]";
            this.sqlInsertCommandGroupForm.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlInsertCommandGroupForm.Connection = this.sqlConn;
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormName", System.Data.SqlDbType.VarChar, 120, "cFormName"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cGenreCode", System.Data.SqlDbType.VarChar, 12, "cGenreCode"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cPeriod", System.Data.SqlDbType.VarChar, 10, "cPeriod"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iFormType", System.Data.SqlDbType.SmallInt, 2, "iFormType"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cDesign", System.Data.SqlDbType.VarChar, 20, "cDesign"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cAudit", System.Data.SqlDbType.VarChar, 20, "cAudit"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cUnit", System.Data.SqlDbType.VarChar, 10, "cUnit"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bDepartment", System.Data.SqlDbType.Bit, 1, "bDepartment"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iSource", System.Data.SqlDbType.SmallInt, 2, "iSource"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iState", System.Data.SqlDbType.SmallInt, 2, "iState"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cStyle", System.Data.SqlDbType.VarChar, 0x7fffffff, "cStyle"));
            this.sqlInsertCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iConsultYear", System.Data.SqlDbType.Int, 4, "iConsultYear"));
            // 
            // sqlUpdateCommand5
            // 
            this.sqlUpdateCommandGroupForm.CommandText = "[BG_GroupFormUpdateCommand]";
            this.sqlUpdateCommandGroupForm.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlUpdateCommandGroupForm.Connection = this.sqlConn;
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormName", System.Data.SqlDbType.VarChar, 120, "cFormName"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cGenreCode", System.Data.SqlDbType.VarChar, 12, "cGenreCode"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cPeriod", System.Data.SqlDbType.VarChar, 10, "cPeriod"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iFormType", System.Data.SqlDbType.SmallInt, 2, "iFormType"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cDesign", System.Data.SqlDbType.VarChar, 20, "cDesign"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cAudit", System.Data.SqlDbType.VarChar, 20, "cAudit"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cUnit", System.Data.SqlDbType.VarChar, 10, "cUnit"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bDepartment", System.Data.SqlDbType.Bit, 1, "bDepartment"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iSource", System.Data.SqlDbType.SmallInt, 2, "iSource"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iState", System.Data.SqlDbType.SmallInt, 2, "iState"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cStyle", System.Data.SqlDbType.VarChar, 0x7fffffff, "cStyle"));
            this.sqlUpdateCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iConsultYear", System.Data.SqlDbType.Int, 4, "iConsultYear"));
            // 
            // sqlDeleteCommand5
            // 
            this.sqlDeleteCommandGroupForm.CommandText = "[BG_GroupFormDeleteCommand]";
            this.sqlDeleteCommandGroupForm.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlDeleteCommandGroupForm.Connection = this.sqlConn;
            this.sqlDeleteCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlDeleteCommandGroupForm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            // 
            // sqlDataAdapter7
            // 
            this.sqlDataAdapGroupForms.DeleteCommand = this.sqlDeleteCommandGroupForms;
            this.sqlDataAdapGroupForms.InsertCommand = this.sqlInsertCommandGroupForms;
            this.sqlDataAdapGroupForms.SelectCommand = this.sqlSelectCommandGroupForms;
            this.sqlDataAdapGroupForms.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                            new System.Data.Common.DataTableMapping("Table", "BG_GroupForms", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cFormCode", "cFormCode"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("iDirection", "iDirection"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("iPosition", "iPosition"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cItemCode", "cItemCode"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("iPeriod", "iPeriod"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cTargetCode", "cTargetCode"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cColumnCode", "cColumnCode"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cCaliberKey1", "cCaliberKey1"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cCaliberCode1", "cCaliberCode1"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cCaliberKey2", "cCaliberKey2"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cCaliberCode2", "cCaliberCode2"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cCaliberKey3", "cCaliberKey3"),
                                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("cCaliberCode3", "cCaliberCode3")})});
            this.sqlDataAdapGroupForms.UpdateCommand = this.sqlUpdateCommandGroupForms;
            // 
            // sqlSelectCommand7
            // 
            this.sqlSelectCommandGroupForms.CommandText = "[BG_GroupFormsSelectCommand]";
            this.sqlSelectCommandGroupForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommandGroupForms.Connection = this.sqlConn;
            this.sqlSelectCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            // 
            // sqlInsertCommand7
            // 
            this.sqlInsertCommandGroupForms.CommandText = "[BG_GroupFormsInsertCommand]";
            this.sqlInsertCommandGroupForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlInsertCommandGroupForms.Connection = this.sqlConn;
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cFormCode", System.Data.SqlDbType.VarChar, 10, "cFormCode"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemGroup", System.Data.SqlDbType.VarChar, 20, "cItemGroup"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iDirection", System.Data.SqlDbType.SmallInt, 2, "iDirection"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPosition", System.Data.SqlDbType.Int, 4, "iPosition"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemCode", System.Data.SqlDbType.VarChar, 20, "cItemCode"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iPeriod", System.Data.SqlDbType.SmallInt, 2, "iPeriod"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cTargetCode", System.Data.SqlDbType.VarChar, 4, "cTargetCode"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cColumnCode", System.Data.SqlDbType.VarChar, 4, "cColumnCode"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey1", System.Data.SqlDbType.VarChar, 20, "cCaliberKey1"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode1", System.Data.SqlDbType.VarChar, 20, "cCaliberCode1"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey2", System.Data.SqlDbType.VarChar, 20, "cCaliberKey2"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode2", System.Data.SqlDbType.VarChar, 20, "cCaliberCode2"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey3", System.Data.SqlDbType.VarChar, 20, "cCaliberKey3"));
            this.sqlInsertCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberCode3", System.Data.SqlDbType.VarChar, 20, "cCaliberCode3"));
            // 
            // sqlUpdateCommand7
            // 
            this.sqlUpdateCommandGroupForms.CommandText = "[BG_GroupFormsUpdateCommand]";
            this.sqlUpdateCommandGroupForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlUpdateCommandGroupForms.Connection = this.sqlConn;
            this.sqlUpdateCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            // 
            // sqlDeleteCommand7
            // 
            this.sqlDeleteCommandGroupForms.CommandText = "[BG_GroupFormsDeleteCommand]";
            this.sqlDeleteCommandGroupForms.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlDeleteCommandGroupForms.Connection = this.sqlConn;
            this.sqlDeleteCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlDeleteCommandGroupForms.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cFormCode", System.Data.SqlDbType.VarChar, 10, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cFormCode", System.Data.DataRowVersion.Original, null));
        }
		#endregion
    }
}
