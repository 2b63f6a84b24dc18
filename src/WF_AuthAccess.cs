/*
 * Reads and writes rows of the BG_WF_Auth table and maps each row to a WF_Auth object, with every
 * call going through the shared TransactionWrapper from the base class. Five command fields are
 * built on first use and then reused. Each getter rebuilds its command when a SQL transaction
 * exists but the cached command has none, so writes made inside Update or Delete run in that
 * transaction. The read methods wrap one reader or scalar between Transaction.Open and Close.
 * Update and Delete begin a serializable transaction, run ValidityData or a child check, then
 * commit or roll back.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	public class WF_AuthAccess : AccessBase
	{
		#region Parm & Field

		private const string cAuthID_Parm = "@cAuthID";
		private const string cAuthName_Parm = "@cAuthName";
		private const string cSupAuthID_Parm = "@cSupAuthID";
		private const string iOrder_Parm = "@iOrder";
		private const string iDigit_Parm = "@iDigit";
		private const string bEndGrade_Parm = "@bEndGrade";


		private const string cAuthID_Field = "cAuthID";
		private const string cAuthName_Field = "cAuthName";
		private const string cSupAuthID_Field = "cSupAuthID";
		private const string iOrder_Field = "iOrder";
		private const string iDigit_Field = "iDigit";
		private const string bEndGrade_Field = "bEndGrade";
		private const string tStamp_Field = "tStamp";

		#endregion

		#region SqlCommand

		private SqlCommand mLoadCmd = null;
		private SqlCommand mLoadByAuthIDCmd = null;
		private SqlCommand mInsertCmd = null;
		private SqlCommand mDeleteCmd = null;
		private SqlCommand mUpdateCmd = null;

		private SqlCommand GetLoadCmd()
		{
			// Rebuild when nothing is cached, or when the cached command was created outside a
			// transaction that now exists. A command built inside a transaction keeps being
			// reused.
			if (mLoadCmd == null || (mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
				mLoadCmd = Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;
				string strSql = "SELECT ";
				strSql += "cAuthID,";
				strSql += "cAuthName,";
				strSql += "cSupAuthID,";
				strSql += "iOrder,";
				strSql += "iDigit,";
				strSql += "bEndGrade,";
				// The row stamp is turned into a string through money with style 2. ValidityData
				// and Update can then treat it as text, where an empty string means the object was
				// never loaded from the table.
				strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				// Drops the trailing comma left by the last column item so the list ends cleanly
				// before FROM. The same trim is used in the insert and update builders.
				strSql = strSql.Remove(strSql.Length - 1, 1);
				strSql += " FROM BG_WF_Auth ORDER BY iOrder";
				mLoadCmd.CommandText = strSql;
			}
			return mLoadCmd;
		}		

		private SqlCommand GetLoadCmd(string authid)
		{
			if (mLoadByAuthIDCmd == null || (mLoadByAuthIDCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
				string strSql = "SELECT ";
				strSql += "cAuthID,";
				strSql += "cAuthName,";
				strSql += "cSupAuthID,";
				strSql += "iOrder,";
				strSql += "iDigit,";
				strSql += "bEndGrade,";
				strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				strSql = strSql.Remove(strSql.Length - 1, 1);
				strSql += " FROM BG_WF_Auth WHERE cAuthID = @cAuthID ORDER BY cAuthID";

				mLoadByAuthIDCmd = Transaction.NewCommand();
				mLoadByAuthIDCmd.CommandType = CommandType.Text;
				mLoadByAuthIDCmd.CommandText = strSql;
				mLoadByAuthIDCmd.Parameters.Add(cAuthID_Parm, SqlDbType.NVarChar,6);
			}
			// The value is assigned on every call, including when the cached command is reused, so
			// each lookup uses the current authid.
			mLoadByAuthIDCmd.Parameters[cAuthID_Parm].Value = authid;
			return mLoadByAuthIDCmd;
		}		

		private SqlCommand GetInsertCmd()
		{
			if (mInsertCmd == null || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
				mInsertCmd = Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;
				string strSql = "INSERT INTO BG_WF_Auth(";
				strSql += "cAuthID,";
				strSql += "cAuthName,";
				strSql += "cSupAuthID,";
				strSql += "iOrder,";
				strSql += "iDigit,";
				strSql += "bEndGrade,";
				strSql = strSql.Remove(strSql.Length - 1, 1);
				strSql += ") VALUES(";
				strSql += "@cAuthID,";
				strSql += "@cAuthName,";
				strSql += "@cSupAuthID,";
				strSql += "@iOrder,";
				strSql += "@iDigit,";
				strSql += "@bEndGrade,";
				strSql = strSql.Remove(strSql.Length - 1, 1);
				strSql += ")";
				mInsertCmd.CommandText = strSql; 
				// Parameters are declared only when the command is built. Update fills in all six
				// values before each execution of the reused command.
				mInsertCmd.Parameters.Add(cAuthID_Parm, SqlDbType.NVarChar,6);
				mInsertCmd.Parameters.Add(cAuthName_Parm, SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cSupAuthID_Parm, SqlDbType.NVarChar,10);
				mInsertCmd.Parameters.Add(iOrder_Parm, SqlDbType.Int);
				mInsertCmd.Parameters.Add(iDigit_Parm, SqlDbType.Int);
				mInsertCmd.Parameters.Add(bEndGrade_Parm, SqlDbType.Bit);
			}
			return mInsertCmd;
		}		

		private SqlCommand GetDeleteCmd()
		{
			if (mDeleteCmd == null || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
  				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				// Only the key parameter is needed. Delete checks the affected-row count to detect
				// a missing id.
				mDeleteCmd.CommandText = "DELETE FROM BG_WF_Auth WHERE cAuthID = @cAuthID"; 
				mDeleteCmd.Parameters.Add(cAuthID_Parm, SqlDbType.NVarChar,6);
			}
			return mDeleteCmd;
		}		

		private SqlCommand GetUpdateCmd()
		{
			if (mUpdateCmd == null || (mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
				mUpdateCmd = Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;
				string strSql = "UPDATE BG_WF_Auth SET ";
				strSql += "cAuthName = @cAuthName,";
				strSql += "cSupAuthID = @cSupAuthID,";
				strSql += "iOrder = @iOrder,";
				strSql += "iDigit = @iDigit,";
				strSql += "bEndGrade = @bEndGrade,";

				strSql = strSql.Remove(strSql.Length - 1, 1);
				strSql += " WHERE cAuthID = @cAuthID";
				mUpdateCmd.CommandText = strSql; 
				// The cAuthID parameter appears only in the WHERE clause, so the key itself is
				// never changed by an update.
				mUpdateCmd.Parameters.Add(cAuthID_Parm, SqlDbType.NVarChar,6);
				mUpdateCmd.Parameters.Add(cAuthName_Parm, SqlDbType.NVarChar, 20);
				mUpdateCmd.Parameters.Add(cSupAuthID_Parm, SqlDbType.NVarChar,10);
				mUpdateCmd.Parameters.Add(iOrder_Parm, SqlDbType.Int);
				mUpdateCmd.Parameters.Add(iDigit_Parm, SqlDbType.Int);
				mUpdateCmd.Parameters.Add(bEndGrade_Parm, SqlDbType.Bit);
			}
			return mUpdateCmd;
		}		

		#endregion

		#region Constructor

		public WF_AuthAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans){}

		#endregion 
	
		#region Database Utilities

		/// <summary>
		/// 通过SqlDataReader封装WF_Auth类
		/// </summary>
		/// <param name="dr">SqlDataReader数据流对象</param>
		private WF_Auth BindWF_Auth(SqlDataReader dr)
		{
			// Each column is read by name through the field constants, so the SELECT aliases,
			// including tStamp, must match them.
			WF_Auth obj = new WF_Auth();
			obj.AuthID = Convert.ToString(dr[cAuthID_Field]);
			obj.AuthName = Convert.ToString(dr[cAuthName_Field]);
			obj.SupAuthID = Convert.ToString(dr[cSupAuthID_Field]);
            obj.Order = Convert.ToInt32(dr[iOrder_Field]);
            obj.Digit = Convert.ToInt32(dr[iDigit_Field]);
            obj.EndGrade = Convert.ToBoolean(dr[bEndGrade_Field]);
			obj.Stamp = Convert.ToString(dr[tStamp_Field]);			
			return obj;
		}

		#endregion

		#region Method

		/// <summary>
		/// Load a WF_Auth entity info
		/// </summary>
		/// <param name="authid">AuthID</param>
		/// <returns>WF_Auth</returns>
		public WF_Auth GetWF_Auth(string authid)
		{
			try
			{
				Transaction.Open();

				// Both branches close the reader before returning, so the next command on the same
				// connection can run.
				SqlDataReader dr = GetLoadCmd(authid).ExecuteReader();				
				if (dr.Read())
				{
					WF_Auth obj = BindWF_Auth(dr);
					dr.Close();
					return obj;
				}
				else
				{
					dr.Close();
					return null;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Query Exists WF_Auth info by AuthID
		/// </summary>
		/// <param name="authid">AuthID</param>
		/// <returns>bool</returns>
		public bool Contains(string authid)
		{
			try
			{
				Transaction.Open();

				// Uses the same keyed query as GetWF_Auth but only tests whether a row came back.
				SqlDataReader dr = GetLoadCmd(authid).ExecuteReader();				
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
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

        /// <summary>
        /// Query Child WF_Auth info by AuthID
        /// </summary>
        /// <param name="authid">AuthID</param>
        /// <returns>bool</returns>
        public bool IsHasChild(string authid)
        {
            try
            {
                Transaction.Open();
                
                SqlCommand  objCMD = Transaction.NewCommand();
                // A prefix match counts descendants at any depth. For example, authid "01" counts
                // "0101" and "010101" but excludes "01" itself, so any longer code starting with
                // the id counts as a child.
                objCMD.CommandText = "select count(*) iCount from BG_WF_Auth where cAuthID like @cAuthID + '%' and cAuthID <> @cAuthID";
                objCMD.Parameters.Add(cAuthID_Parm,SqlDbType.NVarChar,6);
                objCMD.Parameters[cAuthID_Parm].Value = authid;
                
                // ExecuteScalar returns the single count column, and any value above zero reports
                // children.
                if (Convert.ToInt16(objCMD.ExecuteScalar()) > 0)
                {
                   return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

		/// <summary>
		/// Init all WF_Auth info
		/// </summary>
		/// <returns>WF_AuthCollection</returns>
		public WF_AuthCollection GetWF_Auths()
		{
			try
			{
				Transaction.Open();

				WF_AuthCollection objs = new WF_AuthCollection();
				SqlDataReader dr = GetLoadCmd().ExecuteReader();				
				// Rows arrive ordered by iOrder, and the collection keeps that order.
				while (dr.Read())
				{
					objs.Add(BindWF_Auth(dr));
				}				
				dr.Close();

				return objs;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Validity Data
		/// </summary>
		/// <param name="objs">WF_AuthCollection</param>
		/// <returns>bool</returns>
		private bool ValidityData(WF_AuthCollection objs)
		{
			WF_AuthCollection objAll = new WF_AuthCollection();
			// With a single item, only that row is loaded and compared. With several, the whole
			// table is loaded once instead of one query per item.
			if (objs.Count == 1)
			{
				foreach (WF_Auth obj in objs)
				{
				    WF_Auth objItem = GetWF_Auth(obj.AuthID);
					if (objItem != null)
						objAll.Add(objItem);
				}
			}
			else
			{
				objAll = GetWF_Auths();
			}

			// The code rule is looked up under the name "WF_Auth" and supplies format checks,
			// grade and parent code for each AuthID.
			CodeRule objCode = new CodeRuleAccess(GetLoginData(), Transaction).GetCodeRule("WF_Auth");

			foreach (WF_Auth obj in objs)
			{
				// An empty stamp marks a new object. If its id already exists in the table, the
				// save fails instead of overwriting that row.
				if (obj.Stamp.ToString() == "")
				{
					if (objAll.Contains(obj.AuthID))
					{
						throw new AppException("System.Err.Insert", new string[0]);
					}
				}
				else
				{
					if (objAll.Contains(obj.AuthID))
					{
						// A different stamp means the stored row changed after this object was
						// loaded. This is optimistic concurrency: the whole save is rejected.
						if (obj.Stamp != objAll[obj.AuthID].Stamp) 
						{
							throw new AppException("System.Err.Update", new string[0]);
						}
					}
					else
					{
						// The object was loaded but its row has since been deleted. Clearing the
						// stamp makes Update insert it again instead of updating nothing.
						obj.Stamp = "";
					}
				}
				objCode.CheckCodeRule(obj.AuthID);
				// Codes below grade 1 need their parent code to already exist in the table.
				// Validation runs before any insert, so a parent that appears only later in the
				// same collection is not found and the save fails.
				if (objCode.GetCodeGrade(obj.AuthID) != 1)
				{
					if (!Contains(objCode.GetParentCode(obj.AuthID)))
					{
						throw new AppException("System.Err.NotParentCode", new string[0]);
					}
				}
			}

			return true;			
		}

		/// <summary>
		/// Update(Insert or Update) WF_Auth info
		/// </summary>
		/// <param name="objs"></param>
		public void Update(WF_AuthCollection objs)
		{
			Transaction.Open();
			// Serializable isolation keeps the rows read by ValidityData from changing until the
			// inserts and updates commit.
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				// Must run first: it can clear Stamp on objects whose rows have disappeared, and
				// that changes the insert-or-update choice below.
				ValidityData(objs);
				foreach (WF_Auth obj in objs) 
				{
					if (obj.Stamp != "") 
					{
						// Each GetUpdateCmd call returns the same cached command once it is built,
						// so these assignments all fill in one command.
						GetUpdateCmd().Parameters[cAuthID_Parm].Value = obj.AuthID;
						GetUpdateCmd().Parameters[cAuthName_Parm].Value = obj.AuthName;
						GetUpdateCmd().Parameters[cSupAuthID_Parm].Value = obj.SupAuthID;
						GetUpdateCmd().Parameters[iOrder_Parm].Value = obj.Order;
						GetUpdateCmd().Parameters[iDigit_Parm].Value = obj.Digit;
						GetUpdateCmd().Parameters[bEndGrade_Parm].Value = obj.EndGrade;
						GetUpdateCmd().ExecuteNonQuery();
					} 
					else 
					{
						GetInsertCmd().Parameters[cAuthID_Parm].Value = obj.AuthID;
						GetInsertCmd().Parameters[cAuthName_Parm].Value = obj.AuthName;
						GetInsertCmd().Parameters[cSupAuthID_Parm].Value = obj.SupAuthID;
						GetInsertCmd().Parameters[iOrder_Parm].Value = obj.Order;
						GetInsertCmd().Parameters[iDigit_Parm].Value = obj.Digit;
						GetInsertCmd().Parameters[bEndGrade_Parm].Value = obj.EndGrade;
						GetInsertCmd().ExecuteNonQuery();
					}
				}
				Transaction.Commit();
			}
			catch(Exception ex)
			{
				// Any failure, including validation errors, rolls back the items already written
				// in this call, so a collection is saved entirely or not at all.
				Transaction.RollBack();
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Delete WF_Auth info
		/// </summary>
		/// <param name="authid">AuthID</param>
		public void Delete(string authid)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
			   // A code that still has descendant codes cannot be deleted.
			   if (IsHasChild(authid))
               {
                  throw new AppException("System.Err.HasChild", new string[0]);
               }                
				GetDeleteCmd().Parameters[cAuthID_Parm].Value = authid;
				// Zero affected rows means the id does not exist. This is reported as a delete
				// error and the transaction is rolled back.
				if (GetDeleteCmd().ExecuteNonQuery() <= 0)
				{
					throw new AppException("System.Err.Delete", new string[0]);
				}
				Transaction.Commit();
			}
			catch(Exception ex)
			{
				Transaction.RollBack();
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		#endregion

	}
}
