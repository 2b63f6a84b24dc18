//----------------------------------------------------------------------
// 文件名:        WF_ActivityAccess.cs
// 描述:        提供WF_Activity对象的数据访问
//----------------------------------------------------------------------
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Reads and writes BG_WF_Activity rows. The actor, condition and define access classes use the
	/// same Transaction, and through them it also loads and saves the three child lists on each
	/// WF_Activity.
	/// </summary>
	public class WF_ActivityAccess : AccessBase
	{
		#region 常量定义
		// 参数名称
		private const string cActPKID_Parm = "@cActPKID";
		private const string cTaskID_Parm = "@cTaskID";
		private const string iProIndex_Parm = "@iProIndex";
		private const string cProName_Parm = "@cProName";

		// 栏位名称
		private const string cActPKID_Field = "cActPKID";
		private const string cTaskID_Field = "cTaskID";
		private const string iProIndex_Field = "iProIndex";
		private const string cProName_Field = "cProName";
		private const string tStamp_Field = "tStamp";
		#endregion
	
		#region 成员变量
		/// <summary>
		/// Each command field caches one SqlCommand that its getter builds and then reuses on later
		/// calls. Parameters are added only when the command is built; their values are set before
		/// each execution.
		/// </summary>
		private SqlCommand mLoadCmd = null;
		private SqlCommand mLoadByActPKIDCmd = null;
		private SqlCommand mInsertCmd = null;
		private SqlCommand mDeleteCmd = null;
		private SqlCommand mUpdateCmd = null;
		private SqlCommand mLoadByTaskIDCmd = null;

		// 取Load语句SqlCommand对象
		private SqlCommand GetLoadCmd()
		{
			// Because && binds tighter than ||, the command is rebuilt when it is null, or when it
			// has no transaction while a SQL transaction exists. So a command first built outside
			// Begin is created again from Transaction.NewCommand once a transaction is active.
			if (this.mLoadCmd == null || this.mLoadCmd.Transaction == null
				&& this.Transaction.IsSqlTransactionExist == true)
			{
				this.mLoadCmd = this.Transaction.NewCommand();
				this.mLoadCmd.CommandType = CommandType.Text;
				String strSQL = "SELECT ";
				strSQL += cActPKID_Field + ",";
				strSQL += cTaskID_Field + ",";
				strSQL += iProIndex_Field + ",";
				strSQL += cProName_Field + ",";
				// tStamp comes back as text. It is converted to money and then to nvarchar with
				// style 2, which gives four decimal places and no thousands separators.
				// ValidityData compares this string.
				strSQL += "CONVERT(nvarchar, CONVERT(money, " + tStamp_Field + "), 2) AS " + tStamp_Field + ",";
				// Drops the trailing comma after the last column.
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				strSQL += " FROM BG_WF_Activity ORDER BY cActPKID";
				
				this.mLoadCmd.CommandText = strSQL;
			}
			return this.mLoadCmd;
		}

		// 取Load TaskID语句SqlCommand对象
		private SqlCommand GetLoadCmdByTaskID(string taskID)
		{
			if (this.mLoadByTaskIDCmd == null || this.mLoadByTaskIDCmd.Transaction == null
				&& this.Transaction.IsSqlTransactionExist == true)
			{
				String strSQL = "SELECT ";
				strSQL += cActPKID_Field + ",";
				strSQL += cTaskID_Field + ",";
				strSQL += iProIndex_Field + ",";
				strSQL += cProName_Field + ",";
				strSQL += "CONVERT(nvarchar, CONVERT(money, " + tStamp_Field + "), 2) AS " + tStamp_Field + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				strSQL += " FROM BG_WF_Activity WHERE cTaskID = " + cTaskID_Parm + " ORDER BY cActPKID";
				mLoadByTaskIDCmd = this.Transaction.NewCommand();
				mLoadByTaskIDCmd.CommandType = CommandType.Text;
				mLoadByTaskIDCmd.CommandText = strSQL;
				mLoadByTaskIDCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
			}
			// The value is set on every call, so the cached command always filters on the latest
			// taskID even when it was not rebuilt.
			mLoadByTaskIDCmd.Parameters[cTaskID_Parm].Value = taskID;
			return this.mLoadByTaskIDCmd; 
		}

		// 取Load主键语句SqlCommand对象
		private SqlCommand GetLoadCmd(string ActPKID)
		{
			if (this.mLoadByActPKIDCmd == null || this.mLoadByActPKIDCmd.Transaction == null
				&& this.Transaction.IsSqlTransactionExist == true)
			{
				String strSQL = "SELECT ";
				strSQL += cActPKID_Field + ",";
				strSQL += cTaskID_Field + ",";
				strSQL += iProIndex_Field + ",";
				strSQL += cProName_Field + ",";
				strSQL += "CONVERT(nvarchar, CONVERT(money, " + tStamp_Field + "), 2) AS " + tStamp_Field + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				// cActPKID is used as the key, so callers only read the first row returned.
				strSQL += " FROM BG_WF_Activity WHERE cActPKID = " + cActPKID_Parm + " ORDER BY cActPKID";
				mLoadByActPKIDCmd = this.Transaction.NewCommand();
				mLoadByActPKIDCmd.CommandType = CommandType.Text;
				mLoadByActPKIDCmd.CommandText = strSQL;
				mLoadByActPKIDCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
			}
			mLoadByActPKIDCmd.Parameters[cActPKID_Parm].Value = ActPKID;
			return this.mLoadByActPKIDCmd; 
		}
        
		// 取Insert语句SqlCommand对象
		private SqlCommand GetInsertCmd()
		{
			if (this.mInsertCmd == null || this.mInsertCmd.Transaction == null
				&& this.Transaction.IsSqlTransactionExist == true)
			{
				this.mInsertCmd = this.Transaction.NewCommand();
				this.mInsertCmd.CommandType = CommandType.Text;
				String strSQL = "INSERT INTO BG_WF_Activity(";
				strSQL += cActPKID_Field + ",";
				strSQL += cTaskID_Field + ",";
				strSQL += iProIndex_Field + ",";
				strSQL += cProName_Field + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				strSQL += ") VALUES(";
				strSQL += cActPKID_Parm + ",";
				strSQL += cTaskID_Parm + ",";
				strSQL += iProIndex_Parm + ",";
				strSQL += cProName_Parm + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				strSQL += ")";
				this.mInsertCmd.CommandText = strSQL;
				// Values for these parameters are filled in by Update before each ExecuteNonQuery.
				// The sizes are 36 for the IDs and 20 for cProName, the same as in GetUpdateCmd.
				this.mInsertCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
				this.mInsertCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
				this.mInsertCmd.Parameters.Add(iProIndex_Parm, SqlDbType.Int);
				this.mInsertCmd.Parameters.Add(cProName_Parm, SqlDbType.NVarChar, 20);
			}
			return this.mInsertCmd;
		}

		// 取Delete语句SqlCommand对象
		private SqlCommand GetDeleteCmd()
		{
			if (this.mDeleteCmd == null || this.mDeleteCmd.Transaction == null
				&& this.Transaction.IsSqlTransactionExist == true)
			{
				this.mDeleteCmd = this.Transaction.NewCommand();
				this.mDeleteCmd.CommandType = CommandType.Text;
				this.mDeleteCmd.CommandText = "DELETE FROM BG_WF_Activity WHERE "
					+ cActPKID_Field + " = " + cActPKID_Parm;
				this.mDeleteCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
			}
			return this.mDeleteCmd;
		}
		
		// 取Update语句SqlCommand对象
		private SqlCommand GetUpdateCmd()
		{
			if (this.mUpdateCmd == null || this.mUpdateCmd.Transaction == null
				&& this.Transaction.IsSqlTransactionExist == true)
			{
				this.mUpdateCmd = this.Transaction.NewCommand();
				this.mUpdateCmd.CommandType = CommandType.Text;
				String strSQL = "UPDATE BG_WF_Activity SET ";
				strSQL += cTaskID_Field + " = " + cTaskID_Parm + ",";
				strSQL += iProIndex_Field + " = " + iProIndex_Parm + ",";
				strSQL += cProName_Field + " = " + cProName_Parm + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				// cActPKID appears only in the WHERE clause, so an update can change the task,
				// index and name but never the key.
				strSQL += " WHERE " + cActPKID_Field + " = " + cActPKID_Parm ;
				this.mUpdateCmd.CommandText = strSQL;
				this.mUpdateCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
				this.mUpdateCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
				this.mUpdateCmd.Parameters.Add(iProIndex_Parm, SqlDbType.Int);
				this.mUpdateCmd.Parameters.Add(cProName_Parm, SqlDbType.NVarChar, 20);
			}
			return this.mUpdateCmd;
		}
		#endregion

		#region 构造过程
		public WF_ActivityAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
		{
		}

		#endregion
		
		#region 成员函数
		// 读取数据状态
		private WF_Activity BindWF_Activity(SqlDataReader dr)
		{
			// Field names must match the SELECT lists above. Convert.ToString turns a NULL column
			// into an empty string, so a NULL tStamp would make the row look new to Update.
			WF_Activity objWF_Activity = new WF_Activity();
			objWF_Activity.ActPKID = Convert.ToString(dr[cActPKID_Field]);
			objWF_Activity.TaskID = Convert.ToString(dr[cTaskID_Field]);
			objWF_Activity.ProIndex = Convert.ToInt32(dr[iProIndex_Field]);
			objWF_Activity.ProName = Convert.ToString(dr[cProName_Field]);
			objWF_Activity.Stamp = Convert.ToString(dr[tStamp_Field]);
			return objWF_Activity;
		}
		
		public WF_Activity GetWF_Activity(string ActPKID)
		{
			try
			{
				// Open here and Close in finally bracket the whole load, including the child loads
				// that reuse this.Transaction.
				this.Transaction.Open(); 

				SqlDataReader dr = GetLoadCmd(ActPKID).ExecuteReader();
				if (dr.Read())
				{ 
					WF_Activity objWF_Activity = BindWF_Activity(dr);
					// The reader is closed before the child access classes run their own commands
					// on the same Transaction, because an open SqlDataReader keeps its connection
					// busy.
					dr.Close();
					objWF_Activity.Actors = 
						new WF_ActivityActorAccess(
						base.GetLoginData(),
						this.Transaction).GetWF_ActivityActors(objWF_Activity.ActPKID);
					objWF_Activity.Conditions =
						new WF_ActivityConditionAccess(
						base.GetLoginData(),
						this.Transaction).GetWF_ActivityConditions(objWF_Activity.ActPKID);
					objWF_Activity.Defines =
						new WF_ActivityDefineAccess(
						base.GetLoginData(),
						this.Transaction).GetWF_ActivityDefines(objWF_Activity.ActPKID);
					return objWF_Activity;
				}
				dr.Close();
				// When no row matches, the method returns null rather than throwing.
				return null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		public bool Contains(string ActPKID)
		{
			try
			{
				this.Transaction.Open(); 
				
				// Reuses the keyed load but only checks whether a first row exists, so no child
				// lists are loaded.
				SqlDataReader dr = GetLoadCmd(ActPKID).ExecuteReader();
				if (dr.Read())
				{ 
					dr.Close();
					return true;
				}
				dr.Close();
				return false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		public bool IsHasChild(string ActPKID)
		{
			try
			{
				this.Transaction.Open();

				SqlCommand objCmd =this.Transaction.NewCommand();
				// Counts rows whose key starts with ActPKID but is not equal to it. For ActPKID
				// "01", rows "0101" and "0102" count and "01" itself does not. A % or _ inside
				// ActPKID also acts as a LIKE wildcard.
				objCmd.CommandText="select count(*) iCount from BG_WF_Activity where " + cActPKID_Field + " like " + cActPKID_Parm + " + '%' and " + cActPKID_Field + " <> " + cActPKID_Parm;
				objCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
				objCmd.Parameters[cActPKID_Parm].Value = ActPKID;

				if (Convert.ToInt16(objCmd.ExecuteScalar()) > 0)
				{
					return true;			
				}
				return false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		public WF_ActivityCollection GetWF_Activitys()
		{
			try
			{
				this.Transaction.Open(); 
				WF_ActivityCollection objs = new WF_ActivityCollection();
				SqlDataReader dr = GetLoadCmd().ExecuteReader();
				while (dr.Read()) 
				{
					objs.Add(BindWF_Activity(dr));
				}
				dr.Close();
				// Children are loaded after the reader is closed, three queries per activity, so N
				// activities cost 3N extra loads.
				foreach (WF_Activity obj in objs)
				{
					obj.Actors = 
						new WF_ActivityActorAccess(
						base.GetLoginData(),this.Transaction).GetWF_ActivityActors(obj.ActPKID);
					obj.Conditions = 
						new WF_ActivityConditionAccess(
						base.GetLoginData(),this.Transaction).GetWF_ActivityConditions(obj.ActPKID);
					obj.Defines = 
						new WF_ActivityDefineAccess(
						base.GetLoginData(),this.Transaction).GetWF_ActivityDefines(obj.ActPKID);
				}
				return objs;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		public WF_ActivityCollection GetWF_Activitys(string taskID)
		{
			try
			{
				this.Transaction.Open(); 
				WF_ActivityCollection objs = new WF_ActivityCollection();
				// Same flow as the overload above, limited to rows with this cTaskID.
				SqlDataReader dr = GetLoadCmdByTaskID(taskID).ExecuteReader();
				while (dr.Read()) 
				{
					objs.Add(BindWF_Activity(dr));
				}
				dr.Close();
				foreach (WF_Activity obj in objs)
				{
					obj.Actors = 
						new WF_ActivityActorAccess(
						base.GetLoginData(),this.Transaction).GetWF_ActivityActors(obj.ActPKID);
					obj.Conditions = 
						new WF_ActivityConditionAccess(
						base.GetLoginData(),this.Transaction).GetWF_ActivityConditions(obj.ActPKID);
					obj.Defines = 
						new WF_ActivityDefineAccess(
						base.GetLoginData(),this.Transaction).GetWF_ActivityDefines(obj.ActPKID);
				}
				return objs;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// Checks every incoming activity against all stored rows before anything is written. An
		/// empty Stamp marks a new row, so an existing key raises System.Err.Insert. A non-empty
		/// Stamp must equal the stored one, or System.Err.Update is raised. A non-empty Stamp whose
		/// key is no longer stored is cleared, so Update inserts that row.
		/// </summary>
		private bool ValidityData(WF_ActivityCollection objs)
		{
			WF_ActivityCollection acc=new WF_ActivityCollection();
			// The empty collection created on the line above is replaced by this full load, child
			// lists included.
			acc=GetWF_Activitys();

			foreach(WF_Activity obj in objs)
			{
				if(obj.Stamp.ToString()=="") 
				{
					if(acc.Contains(obj.ActPKID))
					{
						throw new AppException("System.Err.Insert");
					}
				}
				else 
				{
					if(acc.Contains(obj.ActPKID))
					{
						// Example: a stored stamp of "1234.0000" against an incoming "1233.0000"
						// means the row changed after it was read, and the whole batch fails.
						if(obj.Stamp!=(acc[obj.ActPKID].Stamp)) 
						{
							throw new AppException("System.Err.Update");
						}
					}
					else if(acc.Contains(obj.ActPKID)==false)
					{
						obj.Stamp="";
					}
				}
			}
			return true;
		}

		public void Update(WF_ActivityCollection objs)
		{
            this.Transaction.Open();
            // Serializable isolation covers both the validation read and the writes that follow in
            // one transaction.
            this.Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				ValidityData(objs);
				foreach (WF_Activity obj in objs)
				{
					// ValidityData has already cleared Stamp where needed, so an empty value here
					// means insert and anything else means update. Rows missing from objs are left
					// untouched in the table.
					if(obj.Stamp!="")
					{
						GetUpdateCmd().Parameters[cActPKID_Parm].Value = obj.ActPKID;
						GetUpdateCmd().Parameters[cTaskID_Parm].Value = obj.TaskID;
						GetUpdateCmd().Parameters[iProIndex_Parm].Value = obj.ProIndex;
						GetUpdateCmd().Parameters[cProName_Parm].Value = obj.ProName;
						GetUpdateCmd().ExecuteNonQuery();
					}
					else
					{
						GetInsertCmd().Parameters[cActPKID_Parm].Value = obj.ActPKID;
						GetInsertCmd().Parameters[cTaskID_Parm].Value = obj.TaskID;
						GetInsertCmd().Parameters[iProIndex_Parm].Value = obj.ProIndex;
						GetInsertCmd().Parameters[cProName_Parm].Value = obj.ProName;
						GetInsertCmd().ExecuteNonQuery();
					}
					// Each child list is written after its parent row, inside the same
					// transaction, so a failure in any of them also rolls back the parent.
					new WF_ActivityActorAccess(
						base.GetLoginData(),
						this.Transaction).Update(obj.Actors);
					new WF_ActivityConditionAccess(
						base.GetLoginData(),
						this.Transaction).Update(obj.Conditions);
					new WF_ActivityDefineAccess(
						base.GetLoginData(),
						this.Transaction).Update(obj.Defines);
				}
				this.Transaction.Commit();
			}
			catch(Exception ex)
			{
				
				// Any failure, including the AppException from ValidityData, rolls back every
				// write made by this call before the exception is rethrown.
				this.Transaction.RollBack();
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		public void Delete(string ActPKID)
		{
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
			{
				GetDeleteCmd().Parameters[cActPKID_Parm].Value = ActPKID;
				// Zero affected rows means the key was not stored; this is reported as
				// System.Err.Delete and rolled back. Only the BG_WF_Activity row is deleted here.
				if (GetDeleteCmd().ExecuteNonQuery() <= 0)
				{
					throw new AppException("System.Err.Delete");
				}
				this.Transaction.Commit();
            }
			catch(Exception ex)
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
