/*
 * Reads and writes the participants of a workflow activity in BG_WF_ActivityActor, where each row
 * pairs a cActPKID with one cUserID. Private Get...Cmd builders create parameterised SQL commands
 * from the shared Transaction and cache them in fields, so later calls only set parameter values.
 * Public methods open the wrapper, run a command, map reader rows through BindWF_ActivityActor and
 * close the wrapper in finally. Update replaces all of an activity's participants by calling
 * Delete and then inserting each collection member inside a serializable transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 功能名    ： WF_ActivityActorAccess
	/// 模块描述  ：工作流数据处理:活动参与人集合的数据访问
	/// </summary>
	public class WF_ActivityActorAccess : AccessBase
	{
		#region "宏变量定义,通常为查询获取，插入，修改，删除的参数命名"
		/// <summary>
		/// Parameter names used both in SQL text and in Parameters lookups; the _Field names are
		/// the reader columns BindWF_ActivityActor reads, so a renamed column must change the
		/// SELECT text and these constants together.
		/// </summary>
		private const string cActPKID_Parm = "@cActPKID";
		private const string cUserID_Parm = "@cUserID";

		private const string cActPKID_Field = "cActPKID";
		private const string cUserID_Field = "cUserID";
		private const string tStamp_Field = "tStamp";
		#endregion 
		#region "定义在WF_ActivityActorAccess中执行的SqlCommand成员"
		/// <summary>
		/// 获取全部信息
		/// </summary>
		private SqlCommand mLoadCmd = null;
		/// <summary>
		/// 获取指定ActPKID的WF_ActivityActor的SqlCommand
		/// </summary>
		private SqlCommand mLoadByActPKIDCmd = null;
		/// <summary>
		/// 新增WF_ActivityActor的SqlCommand
		/// </summary>
		private SqlCommand mInsertCmd = null;
		/// <summary>
		/// 删除WF_ActivityActor的SqlCommand
		/// </summary>
		private SqlCommand mDeleteCmd = null;
		/// <summary>
		/// 修改WF_ActivityActor的SqlCommand
		/// </summary>
		private SqlCommand mUpdateCmd = null;
		#endregion 
		#region "创建WF_ActivityActorAccess里查询所有WF_ActivityActor信息的SqlCommand"
		/// <summary>
		/// 获取全部WF_ActivityActor的SQL命令
		/// </summary>
		/// <returns></returns>
		private SqlCommand GetLoadCmd()
		{
			// A cached command is reused when it already carries a transaction or when no SQL
			// transaction is active; a command built before a transaction began is rebuilt through
			// Transaction.NewCommand instead.
			if ((mLoadCmd != null && (mLoadCmd.Transaction != null || Transaction.IsSqlTransactionExist == false)))
			{
				return mLoadCmd;
			}
			mLoadCmd = Transaction.NewCommand();
			mLoadCmd . CommandType = CommandType . Text;
			string local_sqlstmt = "SELECT ";
			local_sqlstmt += "cActPKID,";
			local_sqlstmt += "cUserID,";
			// The stamp is converted to money and then to nvarchar, so it reaches
			// BindWF_ActivityActor as text.
			local_sqlstmt += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
			// Each column is appended with a trailing comma; Remove drops the last character, so
			// "...AS tStamp," becomes "...AS tStamp" before FROM is added.
			local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + " FROM BG_WF_ActivityActor ORDER BY cActPKID";
			mLoadCmd . CommandText = local_sqlstmt;
			return mLoadCmd;
		}
		#endregion 
		#region "创建WF_ActivityActorAccess里查询指定ActPKID的WF_ActivityActor信息的SqlCommand"
		/// <summary>
		/// 获取指定WF_ActivityActor的SQL命令
		/// </summary>
		/// <returns></returns>
		private SqlCommand GetLoadCmd(string ActPKID)
		{
			// Same reuse test as GetLoadCmd, inverted: the command and its 36-character parameter
			// are built only when no reusable one is cached, while the value is set on every call
			// so one command serves any ActPKID.
			if (!(mLoadByActPKIDCmd != null && (mLoadByActPKIDCmd.Transaction != null || Transaction.IsSqlTransactionExist == false)))
			{
				string local_sqlstmt = "SELECT ";
				local_sqlstmt += "cActPKID,";
				local_sqlstmt += "cUserID,";
				local_sqlstmt += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + " FROM BG_WF_ActivityActor WHERE cActPKID = " + cActPKID_Parm + " ORDER BY cActPKID";
				mLoadByActPKIDCmd = Transaction.NewCommand();
				mLoadByActPKIDCmd.CommandType = CommandType.Text;
				mLoadByActPKIDCmd.CommandText = local_sqlstmt;
				mLoadByActPKIDCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
			}
			mLoadByActPKIDCmd.Parameters[cActPKID_Parm].Value = ActPKID;
			return mLoadByActPKIDCmd;
		}
		#endregion 
		#region "创建WF_ActivityActorAccess里增加WF_ActivityActor信息的SqlCommand"
		/// <summary>
		/// 获取WF_ActivityActor插入的SqlCommand
		/// </summary>
		/// <returns></returns>
		private SqlCommand GetInsertCmd()
		{
			if ((mInsertCmd != null && (mInsertCmd.Transaction != null || Transaction.IsSqlTransactionExist == false)))
			{
				return mInsertCmd;
			}
			mInsertCmd = Transaction.NewCommand();
			mInsertCmd.CommandType = CommandType.Text;
			string local_sqlstmt = "INSERT INTO BG_WF_ActivityActor(";
			local_sqlstmt += "cActPKID,";
			local_sqlstmt += "cUserID,";
			// The comma is cut from the column list before VALUES opens and from the placeholder
			// list before it closes, giving INSERT INTO BG_WF_ActivityActor(cActPKID,cUserID)
			// VALUES(@cActPKID,@cUserID).
			local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + ") " + @"VALUES(";
			local_sqlstmt += "@cActPKID,";
			local_sqlstmt += "@cUserID,";
			local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + ")";
			mInsertCmd.CommandText = local_sqlstmt;
			mInsertCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
			mInsertCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
			return mInsertCmd;
		}
		#endregion 
		#region "创建WF_ActivityActorAccess里删除WF_ActivityActor信息的SqlCommand"
		/// <summary>
		/// 获取WF_ActivityActor删除的SqlCommand
		/// </summary>
		/// <returns></returns>
		private SqlCommand GetDeleteCmd()
		{			
			if ((mDeleteCmd != null && (mDeleteCmd.Transaction != null || Transaction.IsSqlTransactionExist == false)))
			{
				return mDeleteCmd;
			}
			mDeleteCmd = Transaction.NewCommand();
			mDeleteCmd.CommandType = CommandType.Text;
			// Removes every row with the given cActPKID, that is, all participants of the
			// activity.
			mDeleteCmd.CommandText = "DELETE FROM BG_WF_ActivityActor WHERE cActPKID = " + cActPKID_Parm;
			mDeleteCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
			return mDeleteCmd;
		}
		#endregion 
		#region "创建WF_ActivityActorAccess里修改WF_ActivityActor信息的SqlCommand"
		private SqlCommand GetUpdateCmd()
		{
			if ((mUpdateCmd != null && (mUpdateCmd.Transaction != null || Transaction.IsSqlTransactionExist == false)))
			{
				return mUpdateCmd;
			}
			mUpdateCmd = Transaction.NewCommand();
			mUpdateCmd.CommandType = CommandType.Text;
			string local_sqlstmt = "UPDATE BG_WF_ActivityActor SET ";
			local_sqlstmt += "cUserID = " + cUserID_Parm + ",";
			// Trimming the comma yields UPDATE BG_WF_ActivityActor SET cUserID = @cUserID WHERE
			// cActPKID = @cActPKID, which changes all rows of that activity.
			local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + " WHERE cActPKID = " + cActPKID_Parm;
			mUpdateCmd.CommandText = local_sqlstmt;
			mUpdateCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
			mUpdateCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
			return mUpdateCmd;
		}
		#endregion 
		#region "WF_ActivityActorAccess构造函数"
		/// <summary>
		///  后台数据处理模块 WF_ActivityActorAccess 构造函数 
		/// </summary>
		/// <param name="objLogin">登录信息</param>
		/// <param name="objTrans">传递从前台过来的数据库连接事务信息的结构体</param>
		public WF_ActivityActorAccess(LoginData objLogin, TransactionWrapper objTrans)
			: base(objLogin, objTrans)
		{
		}
		#endregion		
		#region "WF_ActivityActorAccess类中数据库操作的方法"
		/// <summary>
		/// 从SqlDataReader的字段值中获取WF_ActivityActor
		/// </summary>
		private WF_ActivityActor BindWF_ActivityActor(SqlDataReader dr)
		{
			// Columns are read by name, so SELECT column order does not matter; Convert.ToString
			// turns a DBNull value into an empty string.
			WF_ActivityActor obj = new WF_ActivityActor();
			obj.ActPKID = System.Convert.ToString(dr[cActPKID_Field]);
			obj.UserID = System.Convert.ToString(dr[cUserID_Field]);
			obj.Stamp = System.Convert.ToString(dr[tStamp_Field]);
			return obj;
		}
		public WF_ActivityActor GetWF_ActivityActor(string ActPKID)
		{
			try
			{
				Transaction.Open();
				SqlDataReader dr = GetLoadCmd(ActPKID).ExecuteReader();
				// Only the first matching row is mapped; the reader is closed on both paths, and
				// null means no row has this ActPKID.
				if (dr.Read())
				{
					WF_ActivityActor obj = BindWF_ActivityActor(dr);
					dr.Close();
					return obj;
				}
				else
				{
					dr.Close();
					return null;
				}
			}
			catch (Exception objEx)
			{
				throw objEx;
			}
			finally
			{
				Transaction.Close();
			}
		}
		public bool Contains(string ActPKID)
		{
			try
			{
				Transaction.Open();
				SqlDataReader dr = GetLoadCmd(ActPKID).ExecuteReader();
				// Returns true as soon as one row exists for the ActPKID without reading its
				// columns.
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
			catch (Exception objEx)
			{
				throw objEx;
			}
			finally
			{
				Transaction.Close();
			}
		}
		public bool IsHasChild(string ActPKID)
		{
			try
			{
				Transaction.Open();
				SqlCommand cmd = Transaction.NewCommand();
				// Counts rows whose cActPKID starts with the given value but differs from it: with
				// "A1", a row "A1.01" counts and "A1" does not; any count above zero returns true.
				cmd.CommandText = "select count(*) iCount from BG_WF_ActivityActor where cActPKID like " + cActPKID_Parm + " + '%' and cActPKID <> " + cActPKID_Parm;
				cmd.Parameters.Add(cActPKID_Parm,SqlDbType.NVarChar,36);
				cmd.Parameters[cActPKID_Parm].Value = ActPKID;
				if (System.Convert.ToInt16(cmd.ExecuteScalar()) > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception objEx)
			{
				throw objEx;
			}
			finally
			{
				Transaction.Close();
			}
		}
		public WF_ActivityActorCollection GetWF_ActivityActors(string actPKID)
		{
			try
			{
				Transaction.Open();				
				// The collection keeps actPKID even when no rows match, so Update can later delete
				// by the same key.
				WF_ActivityActorCollection objs = new WF_ActivityActorCollection(actPKID);
				SqlDataReader dr = GetLoadCmd(actPKID).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindWF_ActivityActor(dr));
				}
				dr.Close();
				return objs;
			}
			catch (Exception objEx)
			{
				throw objEx;
			}
			finally
			{
				Transaction.Close();
			}
		}
		/// <summary>
		/// 修改WF_ActivityActor
		/// </summary>
		/// <param name="objs">WF_ActivityActor业务实体集合</param>
		public void Update(WF_ActivityActorCollection objs)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				// Existing rows for the collection's ActPKID are removed first, then each member
				// is inserted with its own ActPKID and UserID; any failure rolls back and
				// rethrows.
				Delete(objs.ActPKID);
				foreach (WF_ActivityActor obj in objs)
				{
					// The three GetInsertCmd calls must return the same cached command, because
					// values set on the first calls have to be present when ExecuteNonQuery runs.
					GetInsertCmd().Parameters[cActPKID_Parm].Value = obj.ActPKID;
					GetInsertCmd().Parameters[cUserID_Parm].Value = obj.UserID;
					GetInsertCmd().ExecuteNonQuery();
				}
				Transaction.Commit();
			}
			catch (Exception ex)
			{
				Transaction.RollBack();
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}
		/// <summary>
		/// 删除WF_ActivityActor
		/// </summary>
		/// <param name="ActPKID">WF_ActivityActor ActPKID</param>
		public void Delete(string ActPKID)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				// The value set here must be on the command returned by the next GetDeleteCmd
				// call, which depends on the cached command being reused.
				GetDeleteCmd().Parameters[cActPKID_Parm].Value = ActPKID;
				GetDeleteCmd().ExecuteNonQuery();
				Transaction.Commit();
			}
			catch (Exception ex)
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
