/*
 * Reads and writes rows of the AccInformation option table for the configured system id. One
 * SqlDataAdapter is shared by every method, and its select and update commands are built on first
 * use and then cached. The load methods fill a new OptionData through the select command.
 * SetAuditAuth changes cValue in that data and sends it through Update, which matches on the
 * pubufts timestamp so that a row changed in between is not overwritten. One Update overload
 * borrows a caller's connection and transaction. ClearData runs a stored procedure one or more
 * times, and failures throughout are rethrown as AppException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using BGEnum = SELSARO.U8.Budget.BO.BGEnum;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 选项类的数据访问类
	/// </summary>
	public class OptionAccess : AccessBase
	{
		/// <summary>
		/// The same names appear in the SQL text and as keys into the Parameters collections, so a
		/// renamed constant stays consistent in both places.
		/// </summary>
		private const string cSysID_PARM = "@@cSysID";
		private const string cID_PARM = "@@cID";
		private const string cName_PARM = "@@cName";
		private const string cCaption_PARM = "@@cCaption";
		private const string cType_PARM = "@@cType";
		private const string cValue_PARM = "@@cValue";
		private const string cDefault_PARM = "@@cDefault";
		private const string pubufts_PARM = "@@pubufts";

		/// <summary>
		/// Shared by every method; SelectCommand and UpdateCommand are reassigned before each use.
		/// </summary>
		private SqlDataAdapter adapter;
		/// <summary>
		/// Built once by GetLoadCommand and reused; each call only changes the parameter values.
		/// </summary>
		private SqlCommand loadCommand;
		private SqlCommand updatecommand;

		public OptionAccess(string AccountSqlConnectionString)
			: base(AccountSqlConnectionString)
		{
			adapter =new SqlDataAdapter();
			// Maps the default result table to AccInformation, so results land in that table of
			// OptionData.
			adapter.TableMappings.Add("Table", "AccInformation");
		}

		private SqlCommand GetLoadCommand()
		{
			if (loadCommand == null)
			{
				// cID is matched with LIKE, so callers can pass a pattern: "%" returns every
				// option of the system, while "01" returns only that id.
				string sql = "SELECT cSysID, cID, cName, cCaption, cType, cValue, cDefault, pubufts" +
				    " FROM AccInformation where cSysID=" + cSysID_PARM + " and cID like " + cID_PARM;
				loadCommand = new SqlCommand(sql, GetSqlConnection());
				loadCommand.CommandType = CommandType.Text;
				// Values longer than these sizes (2 and 5 characters) are cut to size by the
				// parameter before they are sent.
				loadCommand.Parameters.Add(new SqlParameter(cSysID_PARM, SqlDbType.VarChar,2));
				loadCommand.Parameters.Add(new SqlParameter(cID_PARM, SqlDbType.VarChar,5));
			}
			return loadCommand;
		}

		private SqlCommand GetUpdateCommand()
		{
			
			if (updatecommand == null)
			{
				// pubufts is a rowversion that changes on every write, so a row altered since it
				// was loaded matches zero rows, and the adapter reports a concurrency error
				// instead of overwriting it.
				string sql = "update AccInformation set cValue=" + cValue_PARM + " where cSysID=" + cSysID_PARM + 
                             " and cID=" + cID_PARM + " and pubufts=" + pubufts_PARM;
				updatecommand = new SqlCommand(sql, GetSqlConnection());
				updatecommand.CommandType = CommandType.Text;
				updatecommand.Parameters.Add(new SqlParameter(cSysID_PARM, SqlDbType.VarChar,2));
				updatecommand.Parameters.Add(new SqlParameter(cID_PARM, SqlDbType.VarChar,5));
				updatecommand.Parameters.Add(new SqlParameter(cValue_PARM, SqlDbType.VarChar,100));
				updatecommand.Parameters.Add(new SqlParameter(pubufts_PARM, SqlDbType.Timestamp));

				// SourceColumn binds each parameter to a column, so for every modified row the
				// adapter fills in that row's values; pubufts is never edited, so it still holds
				// the value that was read.
				updatecommand.Parameters[cSysID_PARM].SourceColumn = "cSysId";
				updatecommand.Parameters[cID_PARM].SourceColumn = "cID";
				updatecommand.Parameters[cValue_PARM].SourceColumn = "cValue";
				updatecommand.Parameters[pubufts_PARM].SourceColumn = "pubufts";              
			}
			return updatecommand;
		}

		/// <summary>
		/// 加载选项数据
		/// </summary>
		/// <returns>选项数据集</returns>
		public OptionData LoadOptionData()
		{
			try
			{
				OptionData data = new OptionData();
				adapter.SelectCommand = GetLoadCommand();
				// Scopes the load to BudgetConfiguration.SysID; "%" then matches every cID in that
				// system.
				adapter.SelectCommand.Parameters[cSysID_PARM].Value = BudgetConfiguration.SysID;
				adapter.SelectCommand.Parameters[cID_PARM].Value = "%";
				adapter.Fill(data, "AccInformation");
				return data;
			}
			catch (Exception e)
			{
				AppException ae = new AppException(e.Message, e.InnerException);
				throw ae;
			}
		}
		public OptionData GetOptionDataByID(string sID)
		{
			try
			{
				OptionData data = new OptionData();
				adapter.SelectCommand = GetLoadCommand();
				adapter.SelectCommand.Parameters[cSysID_PARM].Value = BudgetConfiguration.SysID;
				// sID goes through LIKE, so any wildcard characters in it act as a pattern rather
				// than as literal text.
				adapter.SelectCommand.Parameters[cID_PARM].Value = sID;
				adapter.Fill(data, "AccInformation");
				return data;
			}
			catch (Exception e)
			{
				AppException ae = new AppException(e.Message, e.InnerException);
				throw ae;
			}
		}
        /// <summary>
        /// 取当前用户的最终审批权
        /// </summary>
        /// <returns></returns>
        public BGEnum.AuditAuthEnum GetAuditAuth()
        {
            try
            {
                // Option "01" holds the audit setting. With no row, 部门审批 is returned. Otherwise
                // cValue is used, or cDefault when cValue is NULL. For example, cValue "2" is
                // converted by Convert.ToInt16 to 2 and cast to the enum member with that number.
                OptionData data = GetOptionDataByID("01");
                if (data.Tables[0].Rows.Count == 0)
                {
                    return BGEnum.AuditAuthEnum.部门审批;
                }
                else
                {
                    if (data.Tables[0].Rows[0]["cValue"] == System.DBNull.Value)
                        return (BGEnum.AuditAuthEnum)System.Convert.ToInt16(data.Tables[0].Rows[0]["cDefault"]);
                    else
                        return (BGEnum.AuditAuthEnum)System.Convert.ToInt16(data.Tables[0].Rows[0]["cValue"]);
                }
            }
            catch (Exception e)
            {
                AppException ae = new AppException(e.Message, e.InnerException);
                throw ae;
            }            
        }


        public bool SetAuditAuth(BGEnum.AuditAuthEnum iauth)
        {
            try
            {
                OptionData data = GetOptionDataByID("01");
                if (data.Tables[0].Rows.Count == 0)
                {
                    return false;
                }
                else
                {                    
                    // Writing the enum's integer marks the row Modified, which is what makes
                    // Update send it; with no "01" row, nothing is written and false is returned.
                    data.Tables[0].Rows[0]["cValue"] = (int)iauth;                    
                    return this.Update(data);
                }
            }
            catch (Exception e)
            {
                AppException ae = new AppException(e.Message, e.InnerException);
                throw ae;
            }
        }

        public bool SetAuditAuth(BGEnum.AuditAuthEnum iauth, SqlCommand cmd)
        {
            try
            {
                // Same as the overload above, except that a missing row also leaves a message in
                // ShareString and the update runs inside the caller's transaction.
                OptionData data = GetOptionDataByID("01");
                if (data.Tables[0].Rows.Count == 0)
                {
                    this.ShareString = "数据库中没有配置最终审批权";
                    return false;
                }
                else
                {
                    data.Tables[0].Rows[0]["cValue"] = (int)iauth;
                    return this.Update(data,cmd);
                }
            }
            catch (Exception e)
            {
                // The whole caught exception is kept as the inner exception, while the other
                // methods keep only its inner exception.
                AppException ae = new AppException(e.Message, e);
                throw ae;
            }
        }


        public bool Update(OptionData data, SqlCommand cmd)
        {
            try
            {                
                // The cached update command is pointed at the caller's connection and transaction,
                // so the write commits or rolls back with the caller's other work.
                adapter.UpdateCommand = GetUpdateCommand();
                adapter.UpdateCommand.Connection = cmd.Connection;
                adapter.UpdateCommand.Transaction = cmd.Transaction;
                adapter.Update(data, "AccInformation");
                // Returns false if anything in data is still pending after the update; rows the
                // adapter wrote successfully have their changes accepted.
                if (data.HasChanges())
                    return false;
                return true;
            }
            catch (Exception e)
            {
                AppException ae = new AppException(e.Message, e.InnerException);
                throw ae;
            }
            finally
            {
                // Restores the cached command to its own connection and clears the transaction, so
                // the next call to Update(data) does not run inside the caller's transaction.
                adapter.UpdateCommand.Transaction = null;
                adapter.UpdateCommand.Connection = GetSqlConnection();
            }
        }

		public bool Update(OptionData data)
		{
			try
			{
				// The command uses this object's own connection, which the adapter opens and
				// closes around the write if it is closed.
				adapter.UpdateCommand = GetUpdateCommand();
                adapter.Update(data, "AccInformation");
				if (data.HasChanges())
					return false;
				return true;
			}
			catch (Exception e)
			{
				AppException ae = new AppException(e.Message, e.InnerException);
				throw ae;
			}
		}

       /// <summary>
       /// iType is read as a bit set over the stored procedure's types 1, 2 and 3: bit 1 runs type
       /// 1, bit 2 runs type 2, and bit 4 runs type 3. For example, 5 = 1 + 4 runs type 1 and then
       /// type 3. Values outside 1 to 7 run nothing and return true.
       /// </summary>
       public bool ClearData(int iType)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("[BG_ClearData]", GetSqlConnection());
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@iType", SqlDbType.Int );
                cmd.Parameters.Add("@errMsg", SqlDbType.VarChar ,200);
                cmd.Parameters[ "@errMsg" ].Direction = ParameterDirection.Output;
                // The connection is opened once here so that several executions share it; the
                // finally block closes it even when a call throws.
                GetSqlConnection().Open();
                // Cleared first so that messages from an earlier call cannot make this one return
                // false.
                this.ShareString = "";
                switch (iType)
                {                        
                        case 1:
                            cmd.Parameters["@iType"].Value = 1;
                            cmd.ExecuteNonQuery();
                            // A NULL @errMsg comes back as DBNull, whose ToString is empty, so
                            // that run counts as success.
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            break;
                        case 2:
                            cmd.Parameters["@iType"].Value = 2;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            break;
                        case 3:
                            cmd.Parameters["@iType"].Value = 1;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            cmd.Parameters["@iType"].Value = 2;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            break;
                        case 4:
                            cmd.Parameters["@iType"].Value = 3;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            break;
                        case 5:
                            cmd.Parameters["@iType"].Value = 1;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            cmd.Parameters["@iType"].Value = 3;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            break;
                        case 6:
                            cmd.Parameters["@iType"].Value = 2;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            cmd.Parameters["@iType"].Value = 3;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            break;
                        case 7:
                            cmd.Parameters["@iType"].Value = 1;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            cmd.Parameters["@iType"].Value = 2;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            cmd.Parameters["@iType"].Value = 3;
                            cmd.ExecuteNonQuery();
                            this.ShareString += cmd.Parameters["@errMsg"].Value.ToString();
                            break;
                }
                // Any non-empty message from any run makes the result false, even if a later run
                // returned none; the collected text stays in ShareString for the caller.
                if (this.ShareString != "")
                    return false;
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                GetSqlConnection().Close();
            }
        }        
	}
}
