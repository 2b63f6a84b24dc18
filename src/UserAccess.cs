/*
 * Lists users with a flag for whether they hold the 'Admin' authority, read from the UA_User,
 * UA_HoldAuth, UA_Role and UA_Group tables of the ufsystem database. Each query first gathers
 * admins into a temp table, counting authority held by the user directly or through a group the
 * user has a role in. It then adds the remaining holders of other authorities, who are not in that
 * table, with an empty cAuth_Id. GetUsers filters by account and year; GetAllUsers filters by year
 * only and keeps one row per user. Each reader opens and closes the shared Transaction around its
 * command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Data access object for User
	/// </summary>
	public class UserAccess: AccessBase
	{
		//用户编码、名称、权限字段
		private const string cUserID_Field = "cUser_ID";
		private const string cUserName_Field = "cUser_Name";
		private const string cAuthID_Field = "cAuth_ID";
		//查询参数
		private const string cAccID_Parm = "@cAcc_Id";
		private const string iYear_Parm = "@iYear";
		private SqlCommand mLoadCmd;
		//账套查询语句
		private string GetQueryString()
		{
			// The batch runs three statements: a SELECT INTO filling #temp11 with admins, the
			// SELECT whose rows the reader returns, and a DROP of the temp table. Group authority
			// is found by joining UA_HoldAuth.cUser_Id to a group ID, so a group's authority row
			// counts for every user with a role in that group. The NOT IN on #temp11 keeps an
			// admin from also appearing with an empty cAuth_Id.
			return "SELECT ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name, "
				+"\n   'Admin' cAuth_Id, " + cAccID_Parm + " cAcc_Id, " + iYear_Parm + " iYear\n"
				+ "into #temp11\n"
				+ "FROM ufsystem.dbo.UA_User INNER JOIN ufsystem.dbo.UA_HoldAuth ON\n   " 
				+ "ufsystem.dbo.UA_User.cUser_Id = ufsystem.dbo.UA_HoldAuth.cUser_Id\n"
				+"WHERE (ufsystem.dbo.UA_HoldAuth.cAuth_Id = 'Admin') and\n\tufsystem.dbo.UA_HoldAuth.cAcc_Id = "+cAccID_Parm+" and\n   "
				+"ufsystem.dbo.UA_HoldAuth.iYear = " + iYear_Parm + "\n"
				+"group by ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name\n"
				+"UNION\n"
				+"SELECT ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name,\n   "
				+"'Admin' cAuth_Id, " + cAccID_Parm + " cAcc_Id, " + iYear_Parm + " iYear\n"
				+"FROM ufsystem.dbo.UA_Role INNER JOIN ufsystem.dbo.UA_User ON\n   " 
				+"ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id INNER JOIN ufsystem.dbo.UA_Group ON\n   "
				+"ufsystem.dbo.UA_Role.cGroup_Id = ufsystem.dbo.UA_Group.cGroup_Id INNER JOIN ufsystem.dbo.UA_HoldAuth ON\n   "
				+"ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_HoldAuth.cUser_Id\n"
				+"WHERE (ufsystem.dbo.UA_HoldAuth.cAuth_Id = 'Admin') and\n\tufsystem.dbo.UA_HoldAuth.cAcc_Id = "+cAccID_Parm+" and\n   "
				+"ufsystem.dbo.UA_HoldAuth.iYear = " + iYear_Parm + "\n"
				+"group by ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name\n\n"
				+"select * from #temp11\nUNION\n"
				+"SELECT ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name, \n   "
				+"'' AS cAuth_id, " + cAccID_Parm + " cAcc_Id, " + iYear_Parm + " iYear\n"
				+"FROM ufsystem.dbo.UA_HoldAuth INNER JOIN ufsystem.dbo.UA_User ON\n   " 
				+"ufsystem.dbo.UA_HoldAuth.cUser_Id = ufsystem.dbo.UA_User.cUser_Id\n"
				+"WHERE (ufsystem.dbo.UA_HoldAuth.cAuth_Id <> 'Admin') AND\n\tufsystem.dbo.UA_HoldAuth.cAcc_Id = "+cAccID_Parm+" and\n   "
				+"ufsystem.dbo.UA_HoldAuth.iYear = " + iYear_Parm + " and\n   " 
				+"(\n   ufsystem.dbo.UA_User.cUser_Id NOT IN\n       "
				+"(select distinct cUser_Id from #temp11)\n   )\n"
				+"group by ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name\n"
				+"UNION\n"
				+"SELECT UFSystem.dbo.UA_User.cUser_Id, UFSystem.dbo.UA_User.cUser_Name, \n   "
				+"'' AS cAuth_id, " + cAccID_Parm + " cAcc_Id, " + iYear_Parm + " iYear\n"
				+"FROM UFSystem.dbo.UA_Role INNER JOIN UFSystem.dbo.UA_User ON\n   UFSystem.dbo.UA_Role.cUser_Id = UFSystem.dbo.UA_User.cUser_Id INNER JOIN UFSystem.dbo.UA_Group ON\n   UFSystem.dbo.UA_Role.cGroup_Id = UFSystem.dbo.UA_Group.cGroup_Id INNER JOIN UFSystem.dbo.UA_HoldAuth ON\n   UFSystem.dbo.UA_Group.cGroup_Id = UFSystem.dbo.UA_HoldAuth.cUser_Id\n"
				+"WHERE (UFSystem.dbo.UA_HoldAuth.cAuth_Id <> 'Admin') AND\n   "
				+"(UFSystem.dbo.UA_HoldAuth.cAcc_Id = " + cAccID_Parm + ") AND\n   " 
				+"(UFSystem.dbo.UA_HoldAuth.iYear = " + iYear_Parm + ") and\n   " 
				+"(\n   ufsystem.dbo.UA_User.cUser_Id NOT IN\n       "
				+"(select distinct cUser_Id from #temp11)\n   )\n"
				+"group by UFSystem.dbo.UA_User.cUser_Id, UFSystem.dbo.UA_User.cUser_Name"
				+"\n\ndrop table #temp11";
		}

		//所有账套查询语句
		private string GetAllQueryString()
		{
			// Same shape as GetQueryString but without the account filter: cAcc_Id comes from each
			// UA_HoldAuth row and is grouped on, so one user can yield one row per account. A user
			// who is admin in any account lands in #temp22 and so gets no empty-authority row for
			// any account.
			return "SELECT ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name, 'Admin' cAuth_Id, ufsystem.dbo.UA_HoldAuth.cAcc_Id, "+ iYear_Parm + " iYear\n"
				+ "into #temp22\n"
				+ "FROM ufsystem.dbo.UA_User INNER JOIN ufsystem.dbo.UA_HoldAuth ON\n   "+ "ufsystem.dbo.UA_User.cUser_Id = ufsystem.dbo.UA_HoldAuth.cUser_Id\n"
				+"WHERE (ufsystem.dbo.UA_HoldAuth.cAuth_Id = 'Admin') AND\n   " + "ufsystem.dbo.UA_HoldAuth.iYear = " + iYear_Parm + "\n"
				+"group by ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name,ufsystem.dbo.UA_HoldAuth.cAcc_Id\n"
				+"UNION\n"
				+"SELECT ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name, \n   "
				+"'Admin' cAuth_Id, ufsystem.dbo.UA_HoldAuth.cAcc_Id , " + iYear_Parm + " iYear\n"
				+"FROM ufsystem.dbo.UA_Role INNER JOIN ufsystem.dbo.UA_User ON\n   " 
				+"ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id INNER JOIN ufsystem.dbo.UA_Group ON\n   "
				+"ufsystem.dbo.UA_Role.cGroup_Id = ufsystem.dbo.UA_Group.cGroup_Id INNER JOIN ufsystem.dbo.UA_HoldAuth ON\n   "
				+"ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_HoldAuth.cUser_Id\n"
				+"WHERE (ufsystem.dbo.UA_HoldAuth.cAuth_Id = 'Admin') AND\n   "+"ufsystem.dbo.UA_HoldAuth.iYear = " + iYear_Parm + "\n"
				+"group by ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name,ufsystem.dbo.UA_HoldAuth.cAcc_Id\n\n"
				+"SELECT * FROM #temp22\nUNION\nSELECT ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name, \n   "
				+"'' AS cAuth_id,ufsystem.dbo.UA_HoldAuth.cAcc_Id, " + iYear_Parm + " iYear\n"
				+"FROM ufsystem.dbo.UA_User INNER JOIN ufsystem.dbo.UA_HoldAuth ON\n   " 
				+"ufsystem.dbo.UA_User.cUser_Id = ufsystem.dbo.UA_HoldAuth.cUser_Id\n"
				+"WHERE (ufsystem.dbo.UA_HoldAuth.cAuth_Id <> 'Admin') AND\n   " 
				+"ufsystem.dbo.UA_HoldAuth.iYear = " + iYear_Parm + " AND\n   " 
				+"(\n   ufsystem.dbo.UA_User.cUser_Id NOT IN\n       "
				+"(select distinct cUser_Id from #temp22)\n   )\n"
				+"group by ufsystem.dbo.UA_User.cUser_Id, ufsystem.dbo.UA_User.cUser_Name,ufsystem.dbo.UA_HoldAuth.cAcc_Id\n"
				+"UNION\n"
				+"SELECT UFSystem.dbo.UA_User.cUser_Id, UFSystem.dbo.UA_User.cUser_Name, \n   "
				+"'' AS cAuth_id, ufsystem.dbo.UA_HoldAuth.cAcc_Id, " + iYear_Parm + " iYear\n"
				+"FROM UFSystem.dbo.UA_Role INNER JOIN UFSystem.dbo.UA_User ON\n   UFSystem.dbo.UA_Role.cUser_Id = UFSystem.dbo.UA_User.cUser_Id INNER JOIN UFSystem.dbo.UA_Group ON\n   UFSystem.dbo.UA_Role.cGroup_Id = UFSystem.dbo.UA_Group.cGroup_Id INNER JOIN UFSystem.dbo.UA_HoldAuth ON\n   UFSystem.dbo.UA_Group.cGroup_Id = UFSystem.dbo.UA_HoldAuth.cUser_Id\n"
				+"WHERE (UFSystem.dbo.UA_HoldAuth.cAuth_Id <> 'Admin') AND\n   "
				+"(UFSystem.dbo.UA_HoldAuth.iYear = " + iYear_Parm + ") AND\n   " 
				+"(\n   ufsystem.dbo.UA_User.cUser_Id NOT IN\n       "
				+"(select distinct cUser_Id from #temp22)\n   )\n"
				+"group by UFSystem.dbo.UA_User.cUser_Id, UFSystem.dbo.UA_User.cUser_Name,ufsystem.dbo.UA_HoldAuth.cAcc_Id"
				+"\n\ndrop table #temp22";
		}
		#region 私用方法
		/// <summary>
		/// Account and year come from the login on every call; a null is sent as an empty string
		/// rather than as a database null.
		/// </summary>
		private SqlCommand GetLoadCmd()
		{
			if( this.mLoadCmd == null || this.mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				this.mLoadCmd = Transaction.NewCommand();				
				this.mLoadCmd.CommandType = CommandType.Text;
				string queryString = GetQueryString();
				this.mLoadCmd.CommandText = queryString;
				this.mLoadCmd.Parameters.Add(cAccID_Parm,SqlDbType.NVarChar,50);
				this.mLoadCmd.Parameters.Add(iYear_Parm,SqlDbType.NVarChar,10);
			}
			this.mLoadCmd.Parameters[cAccID_Parm].Value = GetLoginData().AccountID ?? string.Empty;
			this.mLoadCmd.Parameters[iYear_Parm].Value = GetLoginData().YearID ?? string.Empty;
			return this.mLoadCmd;
		}
		/// <summary>
		/// Shares mLoadCmd with the overload above; because each overload sets both values on every
		/// call, an account from an earlier call is overwritten before the next query runs.
		/// </summary>
		private SqlCommand GetLoadCmd(string AccID)
		{
			if( this.mLoadCmd == null || this.mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mLoadCmd = Transaction.NewCommand();				

				this.mLoadCmd.CommandType = CommandType.Text;
				string queryString = GetQueryString();
				this.mLoadCmd.CommandText = queryString;
				this.mLoadCmd.Parameters.Add(cAccID_Parm,SqlDbType.NVarChar,50);
				this.mLoadCmd.Parameters.Add(iYear_Parm,SqlDbType.NVarChar,10);
			}
			this.mLoadCmd.Parameters[cAccID_Parm].Value = AccID ?? string.Empty;
			this.mLoadCmd.Parameters[iYear_Parm].Value = GetLoginData().YearID ?? string.Empty;
			return this.mLoadCmd;
		}
		private SqlCommand mAllLoadCmd;
		/// <summary>
		/// Only the year is bound, since the all-accounts query has no account marker.
		/// </summary>
		private SqlCommand GetAllLoadCmd()
		{
			if( this.mAllLoadCmd == null || this.mAllLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				this.mAllLoadCmd = Transaction.NewCommand();				
				this.mAllLoadCmd.CommandType = CommandType.Text;
				string queryString = GetAllQueryString();
				this.mAllLoadCmd.CommandText = queryString;
				this.mAllLoadCmd.Parameters.Add(iYear_Parm,SqlDbType.NVarChar,10);
			}
			this.mAllLoadCmd.Parameters[iYear_Parm].Value = GetLoginData().YearID ?? string.Empty;
			return this.mAllLoadCmd;
		}
		#endregion
		/// <summary>Construct with login information and transaction</summary>
		/// <param name="objLogin"> login information</param>
		/// <param name="objTrans">transaction wrapper</param>
		public UserAccess(LoginData objLogin, TransactionWrapper objTrans): base(objLogin,objTrans)
		{
		}
		/// <summary>Bind user</summary>
		/// <param name="dr">reader for user</param>
		/// <returns>user with attributes filled</returns>
		private User BindUser(SqlDataReader dr)
		{
			// Only ID, name and authority are bound; the cAcc_Id and iYear columns returned by the
			// queries are not read.
			User obj = new User();
			obj.UserID = Convert.ToString(dr[cUserID_Field]);
			obj.UserName = Convert.ToString(dr[cUserName_Field]);
			obj.AuthID = Convert.ToString(dr[cAuthID_Field]);
			return obj;
		}
		/// <summary>Get user collection</summary>
		/// <returns>user collection</returns>
		public UserCollection GetUsers()
		{
			// Open sits inside the try, so the Close in finally runs even when Open throws.
			try{
				Transaction.Open();
				UserCollection col = new UserCollection();
				SqlDataReader dr=GetLoadCmd().ExecuteReader();
				while(dr.Read())
				{
					col.Add(BindUser(dr));
				}
				dr.Close();
				return col;
			}catch(Exception e){
				throw e;
			}finally{
				Transaction.Close();
			}
		}
		/// <summary>Get user collection</summary>
		/// <returns>user collection</returns>
		public UserCollection GetUsers(string AccID)
		{
			try{
				Transaction.Open();
				UserCollection col = new UserCollection();
				// A null AccID is sent as an empty string, as GetLoadCmd(string) does.
				SqlDataReader dr=GetLoadCmd(AccID).ExecuteReader();
				while(dr.Read())
				{
					col.Add(BindUser(dr));
				}
				dr.Close();
				return col;
			}catch(Exception e){
				throw e;
			}finally{
				Transaction.Close();
			}
		}
		/// <summary>
		/// Because a user in #temp22 gets no empty-authority rows, every row for one user carries
		/// the same cAuth_Id; keeping only the first row therefore drops just the account, which
		/// BindUser does not read.
		/// </summary>
		public UserCollection GetAllUsers()
		{
			try
			{
				Transaction.Open();
				UserCollection col = new UserCollection();
				SqlDataReader dr = GetAllLoadCmd().ExecuteReader();
				while(dr.Read())
				{
					//重复的只取第一个
					string id = Convert.ToString(dr[cUserID_Field]);
					// The ID is checked before binding, so a repeated user is skipped without
					// building a User object.
					if(!col.Contains(id))
						col.Add(BindUser(dr));
				}
				dr.Close();
				return col;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}

		}
	}
}
