/*
 * Reads and writes the BG_WF_Object table for WF_Object records through SqlCommands that are built
 * once and cached in fields. Read methods bind each row to a WF_Object and then attach its Auths
 * and Keys through WF_ObjectAuthAccess and WF_ObjectKeyAccess on the same Transaction. Update
 * first runs ValidityData, which uses each record's tStamp string for optimistic concurrency and
 * checks code rules. It then inserts or updates each record inside one serializable transaction.
 * Every public method pairs Transaction.Open with Transaction.Close in a finally block.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// WF_ObjectAccess 的摘要说明。
	/// </summary>
	public class WF_ObjectAccess : AccessBase
	{
		#region 康A予A锨A
		//@cObjID NVARCHAR NULL
		private const string cObjID_Parm = "@cObjID";
		//@cObjName NVARCHAR NULL
		private const string cObjName_Parm = "@cObjName";
		//@cCreateMode INTEGER NULL
		private const string cCreateMode_Parm = "@cCreateMode";
		// @bStart BIT NULL
		private const string cBStart_Parm = "@bStart";

		//cObjID NVARCHAR NULL
		private const string cObjID_Field = "cObjID";
		//cObjName NVARCHAR NULL
		private const string cObjName_Field = "cObjName";
		//cCreateMode INTEGER NULL
		private const string cCreateMode_Field = "cCreateMode";
		//tStamp TIMESTAMP NULL
		private const string tStamp_Field = "tStamp";
		//bStart BIT,
		private const string bStart_Field = "bStart";

		#endregion

		#region Command Pool

		//加载命令
		private SqlCommand mLoadCmd;
		//根据对象的ID加载命令，用于查找对象
		private SqlCommand mLoadByObjIDCmd;
		//新增命令
		private SqlCommand mInsertCmd;
		//删除命令
		private SqlCommand mDeleteCmd;
		//更新命令
		private SqlCommand mUpdateCmd;

		//获取加载命令，加载所有的对象
		private SqlCommand GetLoadCmd()
		{
			// Since && binds tighter than ||, the command is rebuilt when it was never built, or
			// when it was built with no transaction but a SQL transaction now exists. This lets a
			// command cached before Begin be recreated so it runs inside the transaction.
			if( mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mLoadCmd = Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;

				string strCmdText = "SELECT ";
				strCmdText += "cObjID,";
				strCmdText += "cObjName,";
				strCmdText += "cCreateMode,";
				strCmdText += "bStart,";
                // The rowversion is converted to money and then to nvarchar with style 2, so Stamp
                // becomes a comparable string.
                strCmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				// Remove drops the trailing comma left by the last column before FROM is appended.
				strCmdText = strCmdText.Remove( strCmdText.Length-1,1) + " FROM BG_WF_Object ORDER BY cObjID";

				mLoadCmd.CommandText = strCmdText;
			}

			return mLoadCmd;
		}

		//获取加载命令，根据对象的ID查询信息
		private SqlCommand GetLoadCmd(string objid)
		{
			if( mLoadByObjIDCmd == null || mLoadByObjIDCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{

				string strCmdText = "SELECT ";
				strCmdText += "cObjID,";
				strCmdText += "cObjName,";
				strCmdText += "cCreateMode,";
				strCmdText += "bStart,";
                strCmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				strCmdText = strCmdText.Remove( strCmdText.Length-1,1) + " FROM BG_WF_Object WHERE cObjID = @cObjID ORDER BY cObjID";


				mLoadByObjIDCmd = Transaction.NewCommand();
				mLoadByObjIDCmd.CommandType = CommandType.Text;
				mLoadByObjIDCmd.CommandText = strCmdText;
				// cObjID NVARCHAR NULL,
				mLoadByObjIDCmd.Parameters.Add( WF_ObjectAccess.cObjID_Parm, SqlDbType.NVarChar, 10 );
			}

			// The value is set on every call, so a cached command always queries the requested ID.
			mLoadByObjIDCmd.Parameters[WF_ObjectAccess.cObjID_Parm].Value = objid;

			return mLoadByObjIDCmd;
		}

		//获取新增命令
		private SqlCommand GetInsertCmd()
		{
			if( mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mInsertCmd = Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;

				string strCmdText = "INSERT INTO BG_WF_Object(";
				strCmdText += "cObjID,";
				strCmdText += "cObjName,";
				strCmdText += "cCreateMode,";
				strCmdText += "bStart,";
				strCmdText = strCmdText.Remove( strCmdText.Length-1,1) + ") VALUES(";
				strCmdText += "@cObjID,";
				strCmdText += "@cObjName,";
				strCmdText += "@cCreateMode,";
				strCmdText += "@bStart,";
				strCmdText = strCmdText.Remove( strCmdText.Length-1,1) + ")";

				// The parameters are added only when the command is built. Update fills their
				// values before each execution.
				mInsertCmd.CommandText = strCmdText;

				// cObjID NVARCHAR NULL,
				mInsertCmd.Parameters.Add( WF_ObjectAccess.cObjID_Parm, SqlDbType.NVarChar , 10 );
				// cObjName NVARCHAR NULL,
				mInsertCmd.Parameters.Add( WF_ObjectAccess.cObjName_Parm, SqlDbType.NVarChar , 20 );
				// cCreateMode INTEGER NULL,
				mInsertCmd.Parameters.Add( WF_ObjectAccess.cCreateMode_Parm, SqlDbType.SmallInt );
				//bStart BIT NULL
				mInsertCmd.Parameters.Add( WF_ObjectAccess.cBStart_Parm, SqlDbType.Bit );

			}

			return mInsertCmd;
		}

		//获取删除命令
		private SqlCommand GetDeleteCmd()
		{
			if( mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				// ExecuteNonQuery on this command returns the affected row count, which Delete
				// uses to detect a missing record.
				mDeleteCmd.CommandText =  "DELETE FROM BG_WF_Object WHERE cObjID = @cObjID";
				// cObjID NVARCHAR NULL
				mDeleteCmd.Parameters.Add( WF_ObjectAccess.cObjID_Parm, SqlDbType.NVarChar, 10 );
			}

			return mDeleteCmd;
		}

		//获取更新命令
		private SqlCommand GetUpdateCmd()
		{
			if( mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mUpdateCmd = Transaction.NewCommand();		
				mUpdateCmd.CommandType = CommandType.Text;

				string strCmdText = "UPDATE BG_WF_Object SET ";
				strCmdText += "cObjName = @cObjName,";
				strCmdText += "cCreateMode = @cCreateMode,";
				strCmdText += "bStart = @bStart,";
				strCmdText = strCmdText.Remove( strCmdText.Length-1,1) + " WHERE cObjID = @cObjID";

				mUpdateCmd.CommandText = strCmdText;

				// cObjID NVARCHAR NULL,
				mUpdateCmd.Parameters.Add( WF_ObjectAccess.cObjID_Parm, SqlDbType.NVarChar , 10 );
				// cObjName NVARCHAR NULL,
				mUpdateCmd.Parameters.Add( WF_ObjectAccess.cObjName_Parm, SqlDbType.NVarChar , 20 );
				// cCreateMode INTEGER NULL,
				mUpdateCmd.Parameters.Add( WF_ObjectAccess.cCreateMode_Parm, SqlDbType.SmallInt );
				//bStart BIT NULL
				mUpdateCmd.Parameters.Add( WF_ObjectAccess.cBStart_Parm, SqlDbType.Bit );
			}

			return mUpdateCmd;
		}
		#endregion

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="objLogin">登陆数据</param>
		/// <param name="objTrans">事务</param>
		public WF_ObjectAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin,objTrans)
		{
			
		}
		#region DataBinding

		//绑定
		private SELSARO.U8.Budget.BO.WF_Object BindWF_Object(SqlDataReader dr)
		{
			// Columns are read by name through the *_Field constants, so they must match the
			// aliases in the SELECT text.
			WF_Object obj = new WF_Object();
			// cObjID NVARCHAR NULL
			obj.ObjID = Convert.ToString( dr[WF_ObjectAccess.cObjID_Field] );
			//cObjName NVARCHAR NULL
			obj.ObjName = Convert.ToString( dr[WF_ObjectAccess.cObjName_Field] );
			// cCreateMode INTEGER NULL
			obj.CreateMode = Convert.ToInt16( dr[WF_ObjectAccess.cCreateMode_Field] );
			// bStart BIT
			obj.BStart = Convert.ToBoolean(dr[WF_ObjectAccess.bStart_Field]);
			
			// Stamp holds the converted tStamp text. ValidityData compares it with the caller's
			// copy, and Update treats an empty Stamp as a new record.
			obj.Stamp = Convert.ToString(dr[tStamp_Field]);

			return obj;
		}

		#endregion

		/// <summary>
		/// 获取数据
		/// </summary>
		/// <param name="objid">对象的ID</param>
		/// <returns></returns>
		public WF_Object GetWF_Object(string objid)
		{
			try
			{
				Transaction.Open();

				SqlDataReader dr = GetLoadCmd(objid).ExecuteReader();

				if( dr.Read() )
				{
					WF_Object obj = this.BindWF_Object( dr );

					// The reader is closed before the child access objects run their own commands
					// on the same Transaction.
					dr.Close();

					//获取以对集象为基础的权限和主键约束信息
					obj.Auths = new WF_ObjectAuthAccess(GetLoginData(),Transaction).GetWF_ObjectAuths( obj.ObjID );
					obj.Keys = new WF_ObjectKeyAccess(GetLoginData(),Transaction).GetWF_ObjectKeys( obj.ObjID );

					return obj;
				}
				else
				{
					dr.Close();
					return null;
				}
			}
			catch( Exception exp )
			{
				// Any failure is rethrown, and the finally block still closes the Transaction.
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 判断对象是否包含指定的对象
		/// </summary>
		/// <param name="objid">对象ID</param>
		/// <returns></returns>
		public bool Contains(string objid)
		{
			try
			{
				Transaction.Open();

				// Contains reuses the by-ID query but returns only whether a row exists, without
				// loading Auths or Keys.
				SqlDataReader dr = GetLoadCmd(objid).ExecuteReader();
				if( dr.Read() )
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
			catch( Exception exp )
			{
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}
		}


		/// <summary>
		/// 获取数据
		/// </summary>
		/// <returns></returns>
		public WF_ObjectCollection GetWF_Objects()
		{
			try
			{
				Transaction.Open();

				WF_ObjectCollection coll = new WF_ObjectCollection();

				SqlDataReader dr = GetLoadCmd().ExecuteReader();
				while( dr.Read() )
				{
					// Rows are collected first. Auths and Keys are loaded in the separate loop
					// below, only after the reader is closed.
					coll.Add( BindWF_Object( dr ) );
				}

				dr.Close();

				foreach( WF_Object obj in coll )
				{
					//获取以对集象为基础的权限和主键约束信息
					obj.Auths = new WF_ObjectAuthAccess(GetLoginData(),Transaction).GetWF_ObjectAuths( obj.ObjID );
					obj.Keys = new WF_ObjectKeyAccess(GetLoginData(),Transaction).GetWF_ObjectKeys( obj.ObjID );
				}

				return coll;
			}
			catch( Exception exp )
			{
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}
		}

		#region Update

		//数据有效性检查
		private bool ValidityData( WF_ObjectCollection objs )
		{
			// With exactly one object, only that record is fetched. With any other count, for
			// example three objects, the whole table is loaded for comparison.
			WF_ObjectCollection oldColl = new WF_ObjectCollection();

			//读取特定的数据记录集
			if( objs.Count == 1 )
			{
				foreach( WF_Object obj in objs )
				{
					WF_Object copy = GetWF_Object( obj.ObjID );
					if( copy != null )
					{
						oldColl.Add( copy );
					}
				}
			}
				//获取全部的数据记录集
			else
			{
				oldColl = GetWF_Objects();
			}

			//循环检查记录集
			CodeRuleAccess cra = new CodeRuleAccess(GetLoginData(),Transaction);
			CodeRule rule = cra.GetCodeRule( "WF_Object");

			foreach( WF_Object obj in objs )
			{
				//判定STAMP域
				if( obj.Stamp.ToString() == "" )
				{
					if( oldColl.Contains( obj.ObjID ))
					{
						//已经存在的数据

						throw new AppException("System.Err.Insert");
					}
				}
				else
				{
					if( oldColl.Contains( obj.ObjID ))
					{
						//已经存在的数据
						if (obj.Stamp != oldColl[obj.ObjID].Stamp)
						{
							throw new AppException("System.Err.Update");
						}
					}
					else
					{
						// The record has a Stamp but no longer exists, so its Stamp is cleared on
						// the caller's object. Update will then insert it instead of updating it.
						obj.Stamp = "";
					}
				}

				//判定编码定义规则

				rule.CheckCodeRule( obj.ObjID );

				// For any code whose grade is not 1, the parent code from the rule must already
				// exist in the table. Contains checks the database, not the other objects in this
				// batch.
				if( rule.GetCodeGrade( obj.ObjID ) != 1) 
				{
					if (!this.Contains(rule.GetParentCode(obj.ObjID))) 
					{
						throw new AppException("System.Err.NotParentCode");
					}
				}
			}

			// Every failure is thrown as an AppException, so reaching this line means the whole
			// batch passed.
			return true;
		}

		/// <summary>
		/// 更新数据
		/// </summary>
		/// <param name="objs">待更新的数据记录集</param>
		public void Update( WF_ObjectCollection objs )
		{
			Transaction.Open();
			// Serializable isolation keeps the rows read during validation from changing before
			// the writes run.
			Transaction.Begin( System.Data.IsolationLevel.Serializable );
			try
			{
				// Validation runs inside the open transaction. Any exception it throws rolls back
				// the whole batch in the catch block.
				ValidityData( objs );
				foreach( WF_Object obj in objs )
				{	
					if( obj.Stamp != "" )
					{
						// Each GetUpdateCmd call returns the same cached command once it has been
						// built under this transaction, so all four values land on one command.
						GetUpdateCmd().Parameters[WF_ObjectAccess.cObjID_Parm].Value = obj.ObjID;
						GetUpdateCmd().Parameters[WF_ObjectAccess.cObjName_Parm].Value = obj.ObjName;
						GetUpdateCmd().Parameters[WF_ObjectAccess.cCreateMode_Parm].Value = obj.CreateMode;
						GetUpdateCmd().Parameters[WF_ObjectAccess.cBStart_Parm].Value = obj.BStart;

						GetUpdateCmd().ExecuteNonQuery();
					}
					else
					{
						GetInsertCmd().Parameters[WF_ObjectAccess.cObjID_Parm].Value = obj.ObjID;
						GetInsertCmd().Parameters[WF_ObjectAccess.cObjName_Parm].Value = obj.ObjName;
						GetInsertCmd().Parameters[WF_ObjectAccess.cCreateMode_Parm].Value = obj.CreateMode;
						GetInsertCmd().Parameters[WF_ObjectAccess.cBStart_Parm].Value = obj.BStart;

						// Inserts and updates run one record at a time. A failure partway through
						// rolls back the earlier writes in this batch.
						GetInsertCmd().ExecuteNonQuery();
					}

				}

				// The commit happens only after every record has been written.
				Transaction.Commit();
			}
			catch(Exception exp )
			{
				Transaction.RollBack();
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}

		}

		/// <summary>
		/// 删除数据
		/// </summary>
		/// <param name="objid">所要删除的记录的ID</param>
		public void Delete(string objid)
		{
			Transaction.Open();
			Transaction.Begin( System.Data.IsolationLevel.Serializable );
			try
			{
				GetDeleteCmd().Parameters[WF_ObjectAccess.cObjID_Parm].Value = objid;
				// Zero affected rows means no record had that ID. Throwing here rolls back the
				// transaction and reports a delete error.
				if( GetDeleteCmd().ExecuteNonQuery() <= 0 )
				{
					throw new AppException("System.Err.Delete");
				}

				Transaction.Commit();
			}
			catch( Exception exp )
			{
				Transaction.RollBack();
				// The exception is rethrown after the rollback, so callers still see the failure.
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}
		}
		#endregion
	}
}
