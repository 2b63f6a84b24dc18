/*
 * Reads and writes the rows of the BG_WF_ActivityCondition table, where each row links an activity
 * key (cActPKID) to a condition ID. Each SQL command is built once, cached in a field and handed
 * out by a Get…Cmd method, which refills the parameter values before each run. The public methods
 * open the shared Transaction, run a cached or ad hoc command, map each reader row to a
 * WF_ActivityCondition through BindWF_ActivityCondition, and close the Transaction in finally.
 * Update and Delete also begin a serializable transaction and commit it, or roll it back on error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	public class WF_ActivityConditionAccess : AccessBase
	{
		/// <summary>
		/// These parameter names must match the @ placeholders written into every SQL text below,
		/// since values are set by looking the parameter up by name.
		/// </summary>
		private const string cActPKID_Parm = "@cActPKID";
		private const string cConditionID_Parm = "@cConditionID";
		

		/// <summary>
		/// Reader column names read by BindWF_ActivityCondition; tStamp is the alias given to the
		/// converted timestamp in the SELECT text.
		/// </summary>
		private const string cActPKID_Field = "cActPKID";
		private const string cConditionID_Field = "cConditionID";
		private const string tStamp_Field = "tStamp";


		public WF_ActivityConditionAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
		{
			
		}
		
		private SqlCommand mLoadCmd;
		private SqlCommand GetLoadCmd()
		{ 
			// Since && binds tighter than ||, the command is rebuilt when it is missing, or when
			// it was made without a transaction and a SQL transaction now exists, so later runs
			// join that transaction.
			if(mLoadCmd == null || mLoadCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
			{
				mLoadCmd = this.Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;
				string strSql;
				strSql = @"SELECT ";
				strSql += @"cActPKID,";
				strSql += @"cConditionID,";
				// The timestamp is cast to money and then to nvarchar with style 2, so it reaches
				// the object as a plain string with four decimal places.
				strSql += @"CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

				// Every column above ends with a comma, so the last character is cut before FROM;
				// for example "…cConditionID,tStamp," becomes "…cConditionID,tStamp".
				strSql = strSql.Remove(strSql.Length - 1 , 1)
						+ @" FROM BG_WF_ActivityCondition"
						+ @" ORDER BY cActPKID";
				mLoadCmd.CommandText = strSql;
			}
			return mLoadCmd;
		}

		private SqlCommand mLoadByActPKIDCmd;
		private SqlCommand GetLoadCmd(string ActPKID)
		{ 
			if(mLoadByActPKIDCmd == null || mLoadByActPKIDCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
			{
				string strSql;
				strSql = @"SELECT ";
				strSql += @"cActPKID,";
				strSql += @"cConditionID,";
				strSql += @"CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

				strSql = strSql.Remove(strSql.Length - 1 , 1)
						+ @" FROM BG_WF_ActivityCondition"
						+ @" WHERE cActPKID = @cActPKID ORDER BY cActPKID";
				mLoadByActPKIDCmd = this.Transaction.NewCommand();
				mLoadByActPKIDCmd.CommandType = CommandType.Text;
				mLoadByActPKIDCmd.CommandText = strSql;
				mLoadByActPKIDCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
			}
			// The key is set on every call, not only when the command is built, so a cached
			// command never reuses the previous caller's key.
			mLoadByActPKIDCmd.Parameters[cActPKID_Parm].Value = ActPKID;
			return mLoadByActPKIDCmd;
		}


		private SqlCommand mInsertCmd;
		private SqlCommand GetInsertCmd()
		{
			if(mInsertCmd == null || mInsertCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
			{
				mInsertCmd = this.Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;
				string strSql;
				strSql = @"INSERT INTO BG_WF_ActivityCondition(";
				strSql += @"cActPKID,";
				strSql += @"cConditionID,";
				// The same comma trimming is applied twice, once to the column list and once to
				// the values list, so both lists end without a comma.
				strSql = strSql.Remove(strSql.Length-1,1) + @") VALUES(";
				strSql += @"@cActPKID,";
				strSql += @"@cConditionID,";
				strSql = strSql.Remove(strSql.Length-1,1) + @")";

				mInsertCmd.CommandText = strSql;

				mInsertCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
				mInsertCmd.Parameters.Add(cConditionID_Parm, SqlDbType.NVarChar, 10);
			}
			return mInsertCmd;
		}

		private SqlCommand mDeleteCmd;
		/// <summary>
		/// The key is the only filter, so one run removes every condition row of that activity.
		/// </summary>
		private SqlCommand GetDeleteCmd()
		{
			if(mDeleteCmd == null || mDeleteCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
			{
				mDeleteCmd = this.Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				mDeleteCmd.CommandText = @"DELETE FROM BG_WF_ActivityCondition WHERE cActPKID = @cActPKID";

				mDeleteCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
			}
			return mDeleteCmd;
		}

		private SqlCommand mUpdateCmd;
		private SqlCommand GetUpdateCmd()
		{
			if(mUpdateCmd == null || mUpdateCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
			{
				mUpdateCmd = this.Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;
				string strSql;
				strSql = @"UPDATE BG_WF_ActivityCondition SET ";
				// Because cActPKID alone is matched, every row of the activity gets the same
				// cConditionID.
				strSql += @"cConditionID = @cConditionID,";
				strSql = strSql.Remove(strSql.Length-1,1) + @" WHERE cActPKID = @cActPKID";

				mUpdateCmd.CommandText = strSql;

				mUpdateCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
				mUpdateCmd.Parameters.Add(cConditionID_Parm, SqlDbType.NVarChar, 10);
			}
			return mUpdateCmd;
		}

		/// <summary>
		/// Each field goes through Convert.ToString, so a DBNull column becomes an empty string
		/// rather than null.
		/// </summary>
		private WF_ActivityCondition BindWF_ActivityCondition(SqlDataReader dr)
		{
			WF_ActivityCondition objWF_ActivityCondition = new WF_ActivityCondition();
			objWF_ActivityCondition.ActPKID = Convert.ToString(dr[cActPKID_Field]);
			objWF_ActivityCondition.ConditionID = Convert.ToString(dr[cConditionID_Field]);
			objWF_ActivityCondition.Stamp = Convert.ToString(dr[tStamp_Field]);
			return objWF_ActivityCondition;
		}

		/// <summary>
		/// 获取WF_ActivityCondition
		/// </summary>
		/// <param name="ActPKID">需获取WF_ActivityCondition的ID</param>
		/// <returns>返回WF_ActivityCondition</returns>
		public WF_ActivityCondition GetWF_ActivityCondition(string ActPKID)
		{ 
			try
			{
				this.Transaction.Open();
				SqlDataReader dr = GetLoadCmd(ActPKID).ExecuteReader();
				// Only the first row read is bound; any further rows for the same key are ignored.
				// When there is no row, the result is null.
				if(dr.Read())
				{
					WF_ActivityCondition objWF_ActivityCondition = BindWF_ActivityCondition(dr);
					dr.Close();
					return objWF_ActivityCondition;
				}
				else
				{
					dr.Close();
					return null;
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 根据UUID判断是否存在记录
		/// </summary>
		public bool Contains(string ActPKID)
		{ 
			try
			{
				this.Transaction.Open();
				SqlDataReader dr = GetLoadCmd(ActPKID).ExecuteReader();
				if(dr.Read())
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
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 根据UUID判断是否存在子项记录
		/// </summary>
		public bool IsHasChild(string ActPKID)
		{ 
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();

				// The statement counts keys that start with the given key but are not equal to it;
				// for "A1", the key "A1B" is counted and "A1" itself is not.
				cmd.CommandText = "select count(*) iCount from BG_WF_ActivityCondition where cActPKID like @cActPKID + '%' and cActPKID <> @cActPKID";

				cmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
				cmd.Parameters[cActPKID_Parm].Value = ActPKID;
				
				if(Convert.ToInt16(cmd.ExecuteScalar()) > 0)
					return true;
				else
					return false;

			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}


		public WF_ActivityConditionCollection GetWF_ActivityConditions(string actPKID)
		{ 
			try
			{
				this.Transaction.Open();
				// The collection carries the activity key, which Update later passes to Delete.
				WF_ActivityConditionCollection objWF_ActivityConditions = new WF_ActivityConditionCollection(actPKID);
				SqlDataReader dr = GetLoadCmd(actPKID).ExecuteReader();
				while(dr.Read())
				{
					// Each reader row becomes one item. An unknown key yields an empty collection,
					// not null.
					objWF_ActivityConditions.Add(BindWF_ActivityCondition(dr));
				}
				dr.Close();
				return objWF_ActivityConditions;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
        
		/// <summary>
		/// Replaces all conditions of one activity: its existing rows are deleted, then each item
		/// in objs is inserted as a new row.
		/// </summary>
		public void Update(WF_ActivityConditionCollection objs)
		{
			this.Transaction.Open();
			this.Transaction.Begin(IsolationLevel.Serializable);
			try
			{
                // The delete uses the collection's ActPKID, while each insert below uses the
                // item's own ActPKID, so an item with a different key is written under that key.
                this.Delete(objs.ActPKID);

				foreach(WF_ActivityCondition objWF_ActivityCondition in objs)
				{
					// GetInsertCmd returns the same cached command each time, so these three calls
					// set both parameters and then run that one command.
					this.GetInsertCmd().Parameters[cActPKID_Parm].Value = objWF_ActivityCondition.ActPKID;
					this.GetInsertCmd().Parameters[cConditionID_Parm].Value = objWF_ActivityCondition.ConditionID;
					this.GetInsertCmd().ExecuteNonQuery();
				}
				this.Transaction.Commit();
			}
			catch(Exception e)
			{
				this.Transaction.RollBack();
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

        /// <summary>
        /// Removes every condition row for ActPKID inside its own serializable transaction, and
        /// rolls back before rethrowing if the command fails.
        /// </summary>
        public void Delete(string ActPKID)
        {
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                GetDeleteCmd().Parameters[cActPKID_Parm].Value = ActPKID;
                GetDeleteCmd().ExecuteNonQuery();
                this.Transaction.Commit();
            }
            catch (Exception e)
            {
                this.Transaction.RollBack();
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

	}
}
