/*
 * Loads authority rows from the BG_Auth table into Auth objects, either the whole table ordered by
 * iOrder or only the rows whose iFlowObj equals a given value. Each query has its own SqlCommand,
 * built on first use, cached in a field and rebuilt when it was made without a transaction but the
 * wrapper now holds one. Each GetAuths overload opens the wrapper, runs its cached command, binds
 * each row with BindAuth and closes the wrapper in finally.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// AuthAccess 的摘要说明。
	/// </summary>
	public class AuthAccess : AccessBase
	{
		#region 构造函数

		public AuthAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
		{
		}

		#endregion

		#region 构造存储类

		private SqlCommand mLoadCmd = null; 
		private SqlCommand GetLoadCmd()
		{
			// The command is rebuilt when none exists yet, or when it was created with no
			// Transaction while the wrapper now reports a SQL transaction; a command that already
			// carries a transaction is reused as is.
			if ((mLoadCmd == null) || (mLoadCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				string sSQL = "select ";
				sSQL += "cAuthID,";
				sSQL += "cAuthName,";
				sSQL += "cSupAuthID,";
				sSQL += "iOrder,";
				sSQL += "iDigit,";
				sSQL += "bEndGrade,";
				sSQL += "iFlowObj,";

				// Drops the comma left after the last column, so the text reads
				// "...bEndGrade,iFlowObj from BG_Auth order by iOrder".
				sSQL = sSQL.Remove(sSQL.Length - 1, 1) + " from BG_Auth order by iOrder";

				this.mLoadCmd = Transaction.NewCommand();
				this.mLoadCmd.CommandType = CommandType.Text;
				this.mLoadCmd.CommandText = sSQL;
			}

			return this.mLoadCmd;
		}

		private SqlCommand mLoadByAuthIDCmd = null;
		private const string cAuthID_Parm = "@cAuthID";
		private SqlCommand GetLoadCmd(string uid)
		{
			if ((mLoadByAuthIDCmd == null) || (mLoadByAuthIDCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				string sSQL = "select ";
				sSQL += "cAuthID,";
				sSQL += "cAuthName,";
				sSQL += "cSupAuthID,";
				sSQL += "iOrder,";
				sSQL += "iDigit,";
				sSQL += "bEndGrade,";
				sSQL += "iFlowObj,";

				sSQL = sSQL.Remove(sSQL.Length - 1, 1) + " from BG_Auth where cAuthID=" + cAuthID_Parm;

				this.mLoadByAuthIDCmd = Transaction.NewCommand();
				this.mLoadByAuthIDCmd.CommandType = CommandType.Text;
				this.mLoadByAuthIDCmd.CommandText = sSQL;

				this.mLoadByAuthIDCmd.Parameters.Add(cAuthID_Parm, SqlDbType.NVarChar, 20);
			}

			// Assigned on every call because the parameter is added only when the command is
			// built, and a cached command would otherwise keep the previous caller's value.
			this.mLoadByAuthIDCmd.Parameters[cAuthID_Parm].Value = uid;

			return this.mLoadByAuthIDCmd;
		}

		private SqlCommand mLoadByFlowObjCmd = null;
		private const string iFlowObj_Parm = "@iFlowObj";
		private SqlCommand GetLoadCmdByFlowObj(int flowObj)
		{
			if ((mLoadByFlowObjCmd == null) || (mLoadByFlowObjCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				string sSQL = "select ";
				sSQL += "cAuthID,";
				sSQL += "cAuthName,";
				sSQL += "cSupAuthID,";
				sSQL += "iOrder,";
				sSQL += "iDigit,";
				sSQL += "bEndGrade,";
				sSQL += "iFlowObj,";

				sSQL = sSQL.Remove(sSQL.Length - 1, 1) + " from BG_Auth where iFlowObj=" + iFlowObj_Parm;

				this.mLoadByFlowObjCmd = Transaction.NewCommand();
				this.mLoadByFlowObjCmd.CommandType = CommandType.Text;
				this.mLoadByFlowObjCmd.CommandText = sSQL;

				this.mLoadByFlowObjCmd.Parameters.Add(iFlowObj_Parm, SqlDbType.Int, 4);
			}

			this.mLoadByFlowObjCmd.Parameters[iFlowObj_Parm].Value = flowObj;

			return this.mLoadByFlowObjCmd;
		}
		#endregion

		#region 字段

		private const string cAuthID_Field = "cAuthID";
		private const string cAuthName_Field = "cAuthName";
		private const string cSupAuthID_Field = "cSupAuthID";
		private const string iOrder_Field = "iOrder";
		private const string iDigit_Field = "iDigit";
		private const string bEndGrade_Field = "bEndGrade";
		private const string iFlowObj_Field = "iFlowObj";

		#endregion

		#region 绑定函数

		/// <summary>
		/// Reads the reader's current row by column name, so every select list above must contain
		/// all seven names. DBNull in a text column becomes an empty string through
		/// Convert.ToString, while DBNull in iOrder, iDigit, bEndGrade or iFlowObj makes the
		/// conversion throw.
		/// </summary>
		private Auth BindAuth(SqlDataReader dr)
		{
			Auth auth = new Auth();
			auth.AuthID = Convert.ToString(dr[cAuthID_Field]);
			auth.AuthName = Convert.ToString(dr[cAuthName_Field]);
			auth.SupAuthID = Convert.ToString(dr[cSupAuthID_Field]);
			auth.Order = Convert.ToInt32(dr[iOrder_Field]);
			auth.Digit = Convert.ToInt32(dr[iDigit_Field]);
			auth.IsEndGrade = Convert.ToBoolean(dr[bEndGrade_Field]);
			auth.FlowObj = Convert.ToInt32(dr[iFlowObj_Field]);
			return auth;
		}

		#endregion

		#region 取得权限

		public AuthCollection GetAuths()
		{
			AuthCollection authCollection = new AuthCollection();
			// Opened before the try so that the finally below always pairs Close with this Open.
			// Rows come back sorted by iOrder, and a table with no rows yields an empty
			// collection, not null.
			this.Transaction.Open();
			try
			{
				SqlDataReader dr = this.GetLoadCmd().ExecuteReader();
				while (dr.Read())
				{
					Auth auth = BindAuth(dr);
					authCollection.Add(auth);
				}

				dr.Close();
				return authCollection;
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

		public AuthCollection GetAuths(int flowObj)
		{
			AuthCollection authCollection = new AuthCollection();
			this.Transaction.Open();
			try
			{
				// Only rows whose iFlowObj equals flowObj are read, and the SQL sets no order for
				// them.
				SqlDataReader dr = this.GetLoadCmdByFlowObj(flowObj).ExecuteReader();
				while (dr.Read())
				{
					Auth auth = BindAuth(dr);
					authCollection.Add(auth);
				}

				dr.Close();
				return authCollection;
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

		#endregion
	}
}
