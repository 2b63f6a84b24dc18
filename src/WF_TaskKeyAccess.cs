/*
 * Stores the key entries of a workflow task in BG_WF_TaskKey, each row holding a cTaskID with
 * cKey, cCode and cView. Parameterised SqlCommands are built lazily from the shared Transaction,
 * cached in fields, and only their parameter values change between calls. GetWF_TaskKeys reads
 * every row for one task into a collection through BindWF_TaskKey, and Update replaces that task's
 * rows by deleting them and inserting the collection's members in a serializable transaction that
 * is rolled back and rethrown on failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 功能名    ： WF_TaskKeyAccess
	/// 模块描述  ：工作流业务：任务关键字集合的数据访问
	/// </summary>
	public class WF_TaskKeyAccess : AccessBase
	{
		#region "宏变量定义,通常为查询获取，插入，修改，删除的参数命名"
		/// <summary>
		/// Parameter names for the SQL text; the _Field constants are the reader columns
		/// BindWF_TaskKey reads by name, so both must follow any column rename.
		/// </summary>
		private const string cTaskID_Parm = "@cTaskID";
		private const string cKey_Parm = "@cKey";
		private const string cCode_Parm = "@cCode";
		private const string cView_Parm = "@cView";

		private const string cTaskID_Field = "cTaskID";
		private const string cKey_Field = "cKey";
		private const string cCode_Field = "cCode";
		private const string cView_Field = "cView";
		private const string tStamp_Field = "tStamp";
		#endregion 
		#region "定义在WF_TaskKeyAccess中执行的SqlCommand成员"
		/// <summary>
		/// 获取全部信息
		/// </summary>
		private SqlCommand mLoadCmd = null;
		/// <summary>
		/// 获取指定TaskID的WF_TaskKey的SqlCommand
		/// </summary>
		private SqlCommand mLoadByTaskIDCmd = null;
		/// <summary>
		/// 新增WF_TaskKey的SqlCommand
		/// </summary>
		private SqlCommand mInsertCmd = null;
		/// <summary>
		/// 删除WF_TaskKey的SqlCommand
		/// </summary>
		private SqlCommand mDeleteCmd = null;
		/// <summary>
		/// 修改WF_TaskKey的SqlCommand
		/// </summary>
		private SqlCommand mUpdateCmd = null;
		#endregion 
		#region "创建WF_TaskKeyAccess里查询所有WF_TaskKey信息的SqlCommand"
		/// <summary>
		/// 获取全部WF_TaskKey的SQL命令
		/// </summary>
		/// <returns></returns>
		private SqlCommand GetLoadCmd()
		{
			// A cached command is kept when it has a transaction or none is active; otherwise it
			// is rebuilt through Transaction.NewCommand.
			if ((mLoadCmd != null && (mLoadCmd.Transaction != null || Transaction.IsSqlTransactionExist == false)))
			{
				return mLoadCmd;
			}
			mLoadCmd = Transaction.NewCommand();
			mLoadCmd . CommandType = CommandType . Text;
			string local_sqlstmt = "SELECT ";
			local_sqlstmt += "cTaskID,";
			local_sqlstmt += "cKey,";
			local_sqlstmt += "cCode,";
			local_sqlstmt += "cView,";
			local_sqlstmt += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
			// Remove cuts the comma after "AS tStamp" before FROM is appended.
			local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + " FROM BG_WF_TaskKey ORDER BY cTaskID";
			mLoadCmd . CommandText = local_sqlstmt;
			return mLoadCmd;
		}
		#endregion 
		#region "创建WF_TaskKeyAccess里查询指定TaskID的WF_TaskKey信息的SqlCommand"
		/// <summary>
		/// 获取指定WF_TaskKey的SQL命令
		/// </summary>
		/// <returns></returns>
		private SqlCommand GetLoadCmd(string taskid)
		{
			// Built once with a 36-character task parameter when no reusable command is cached;
			// the task value is set on every call.
			if (!(mLoadByTaskIDCmd != null && (mLoadByTaskIDCmd.Transaction != null || Transaction.IsSqlTransactionExist == false)))
			{
				string local_sqlstmt = "SELECT ";
				local_sqlstmt += "cTaskID,";
				local_sqlstmt += "cKey,";
				local_sqlstmt += "cCode,";
				local_sqlstmt += "cView,";
				local_sqlstmt += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + " FROM BG_WF_TaskKey WHERE cTaskID = " + cTaskID_Parm + " ORDER BY cTaskID";
				mLoadByTaskIDCmd = Transaction.NewCommand();
				mLoadByTaskIDCmd.CommandType = CommandType.Text;
				mLoadByTaskIDCmd.CommandText = local_sqlstmt;
				mLoadByTaskIDCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
			}
			mLoadByTaskIDCmd.Parameters[cTaskID_Parm].Value = taskid;
			return mLoadByTaskIDCmd;
		}
		#endregion 
		#region "创建WF_TaskKeyAccess里增加WF_TaskKey信息的SqlCommand"
		/// <summary>
		/// 获取WF_TaskKey插入的SqlCommand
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
			string local_sqlstmt = "INSERT INTO BG_WF_TaskKey(";
			local_sqlstmt += "cTaskID,";
			local_sqlstmt += "cKey,";
			local_sqlstmt += "cCode,";
			local_sqlstmt += "cView,";
			// Trimming the commas produces INSERT INTO BG_WF_TaskKey(cTaskID,cKey,cCode,cView)
			// VALUES(@cTaskID,@cKey,@cCode,@cView).
			local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + ") " + @"VALUES(";
			local_sqlstmt += "@cTaskID,";
			local_sqlstmt += "@cKey,";
			local_sqlstmt += "@cCode,";
			local_sqlstmt += "@cView,";
			local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + ")";
			mInsertCmd.CommandText = local_sqlstmt;
			// Declared sizes are 36 for the task id, 20 for the key, 90 for the code and 1000 for
			// the view text.
			mInsertCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
			mInsertCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
			mInsertCmd.Parameters.Add(cCode_Parm, SqlDbType.NVarChar, 90);
			mInsertCmd.Parameters.Add(cView_Parm, SqlDbType.NVarChar, 1000);
			return mInsertCmd;
		}
		#endregion 
		#region "创建WF_TaskKeyAccess里删除WF_TaskKey信息的SqlCommand"
		/// <summary>
		/// 获取WF_TaskKey删除的SqlCommand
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
			// Removes every key row of the task, not a single entry.
			mDeleteCmd.CommandText = "DELETE FROM BG_WF_TaskKey WHERE cTaskID = " + cTaskID_Parm;
			mDeleteCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
			return mDeleteCmd;
		}
		#endregion 
		#region "创建WF_TaskKeyAccess里修改WF_TaskKey信息的SqlCommand"
		private SqlCommand GetUpdateCmd()
		{
			if ((mUpdateCmd != null && (mUpdateCmd.Transaction != null || Transaction.IsSqlTransactionExist == false)))
			{
				return mUpdateCmd;
			}
			mUpdateCmd = Transaction.NewCommand();
			mUpdateCmd.CommandType = CommandType.Text;
			string local_sqlstmt = "UPDATE BG_WF_TaskKey SET ";
			local_sqlstmt += "cKey = " + cKey_Parm + ",";
			local_sqlstmt += "cCode = " + cCode_Parm + ",";
			local_sqlstmt += "cView = " + cView_Parm + ",";
			// The WHERE clause matches on cTaskID only, so all key rows of the task receive the
			// same cKey, cCode and cView values.
			local_sqlstmt = (local_sqlstmt).Remove(local_sqlstmt.Length - 1, 1) + " WHERE cTaskID = " + cTaskID_Parm;
			mUpdateCmd.CommandText = local_sqlstmt;
			mUpdateCmd.Parameters.Add(cTaskID_Parm, SqlDbType.NVarChar, 36);
			mUpdateCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
			mUpdateCmd.Parameters.Add(cCode_Parm, SqlDbType.NVarChar, 90);
			mUpdateCmd.Parameters.Add(cView_Parm, SqlDbType.NVarChar, 1000);
			return mUpdateCmd;
		}
		#endregion 
		#region "WF_TaskKeyAccess构造函数"
		/// <summary>
		///  后台数据处理模块 WF_TaskKeyAccess 构造函数 
		/// </summary>
		/// <param name="objLogin">登录信息</param>
		/// <param name="objTrans">传递从前台过来的数据库连接事务信息的结构体</param>
		public WF_TaskKeyAccess(LoginData objLogin, TransactionWrapper objTrans)
			: base(objLogin, objTrans)
		{
		}
		#endregion		
		#region "WF_TaskKeyAccess类中数据库操作的方法"
		/// <summary>
		/// 从SqlDataReader的字段值中获取WF_TaskKey
		/// </summary>
		private WF_TaskKey BindWF_TaskKey(SqlDataReader dr)
		{
			// Reads columns by name; a DBNull column becomes an empty string through
			// Convert.ToString.
			WF_TaskKey obj = new WF_TaskKey();
			obj . TaskID = System.Convert . ToString(dr[cTaskID_Field]);
			obj . Key = System.Convert . ToString(dr[cKey_Field]);
			obj . Code = System.Convert . ToString(dr[cCode_Field]);
			obj . View = System.Convert . ToString(dr[cView_Field]);
			obj . Stamp = System.Convert . ToString(dr[tStamp_Field]);
			return obj;
		}
		/// <summary>
		/// 获取指定任务的WF_TaskKey集合
		/// </summary>
		/// <returns>指定任务的WF_TaskKey集合</returns>
		public WF_TaskKeyCollection GetWF_TaskKeys(string taskID)
		{
			try
			{
				Transaction.Open();				
				// The collection keeps taskID even when no rows match, so Update can delete by
				// objs.TaskID later.
				WF_TaskKeyCollection objs = new WF_TaskKeyCollection(taskID);
				SqlDataReader dr = GetLoadCmd(taskID).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindWF_TaskKey(dr));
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
		/// 修改WF_TaskKey
		/// </summary>
		/// <param name="objs">WF_TaskKey业务实体集合</param>
		public void Update(WF_TaskKeyCollection objs)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				// All rows for objs.TaskID are deleted before the loop, and each member is then
				// inserted using its own TaskID.
				Delete(objs.TaskID);
				foreach (WF_TaskKey obj in objs)
				{
					// Each GetInsertCmd call here must return the same cached command so the
					// values set survive until ExecuteNonQuery.
					GetInsertCmd().Parameters[cTaskID_Parm].Value = obj.TaskID;
					GetInsertCmd().Parameters[cKey_Parm].Value = obj.Key;
					GetInsertCmd().Parameters[cCode_Parm].Value = obj.Code;
					// A null View is stored as an empty string; Key and Code are passed as given.
					if (obj.View == null)
						GetInsertCmd().Parameters[cView_Parm].Value = "";
					else
						GetInsertCmd().Parameters[cView_Parm].Value = obj.View;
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
		/// 删除WF_TaskKey
		/// </summary>
		/// <param name="taskid">WF_TaskKey TaskID</param>
		public void Delete(string taskid)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				// Relies on the second GetDeleteCmd call returning the same command whose
				// parameter value was just set.
				GetDeleteCmd().Parameters[cTaskID_Parm].Value = taskid;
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
