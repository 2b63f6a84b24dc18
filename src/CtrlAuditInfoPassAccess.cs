/*
 * Reads and writes the BG_CtrlInfoPass table, turning its rows into CtrlInfoPassData objects and
 * collections. Loads by item code or in full, checks for rows, counts rows whose cID text extends
 * a given id, replaces all rows of one item code, and deletes by item code, by target-code suffix
 * or by a list of target codes. The SqlCommand objects are cached in fields and rebuilt by the
 * Get*Cmd methods when the shared transaction state calls for it. Every public method opens the
 * inherited Transaction and closes it in finally, and the write methods Begin and then Commit or
 * RollBack. Update calls Contains and Delete while its own transaction is open, so their Open,
 * Begin, Commit and Close calls go through the same wrapper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 控件审核人员表参数单元访问类
	/// </summary>
	public class CtrlAuditInfoPassAccess:AccessBase
	{
		#region 参数定义
		/// <summary>
		/// Parameter names must match the placeholders written into the SQL text below, because
		/// values are set by looking them up through Parameters[name].
		/// </summary>
		private const string cID_Parm				= "@cID";
		private const string cItemCode_Parm			= "@cItemCode";
		private const string cTargetCode_Parm		= "@cTargetCode";
		private const string cOrganCode_Parm		= "@cOrganCode";
		private const string cUserID_Parm			= "@cUserID";
		private const string bGroup_Parm			= "@bGroup";
		private const string bEmail_Parm			= "@bEmail";
		private const string bNote_Parm				= "@bNote";
		private const string bPortal_Parm			= "@bPortal";
		private const string cWaitAuditInfo_Parm	= "@cWaitAuditInfo";
		private const string cAuditInfo_Parm		= "@cAuditInfo";
		private const string iAssignMode_Parm		= "@iAssignMode";
		#endregion
		
		#region 字段名定义
		/// <summary>
		/// Column names read by BindCtrlInfoPassData; each must appear in the SELECT lists built by
		/// both GetLoadCmd overloads.
		/// </summary>
		private const string cID_Field				= "cID";
		private const string cItemCode_Field		= "cItemCode";
		private const string cTargetCode_Field		= "cTargetCode";
		private const string cOrganCode_Field		= "cOrganCode";
		private const string cUserID_Field			= "cUserID";
		private const string bGroup_Field			= "bGroup";
		private const string bEmail_Field			= "bEmail";
		private const string bNote_Field			= "bNote";
		private const string bPortal_Field			= "bPortal";
		private const string cWaitAuditInfo_Field	= "cWaitAuditInfo";
		private const string cAuditInfo_Field		= "cAuditInfo";
		private const string iAssignMode_Field		= "iAssignMode";
		#endregion

		//
		// 分别定义共享的SqlCommand
		//
		private SqlCommand mLoadCmd;
		/// <summary>
		/// Each cached command is built by its matching Get method and keeps its declared
		/// parameters between calls, so a value set earlier stays until it is overwritten.
		/// </summary>
		private SqlCommand mLoadByIDCmd;
		private SqlCommand mInsertCmd;
		private SqlCommand mDeleteCmd;
		private SqlCommand mUpdateCmd;

		//
		// 加载所有记录信息的SQL命令
		//
		private SqlCommand GetLoadCmd()
		{   
			//
			// 复用SqlCommand
			//
			if( mLoadCmd != null && (mLoadCmd.Transaction != null ||
				this.Transaction.IsSqlTransactionExist == false) )
			{
				// Reuse happens if the cached command is already bound to a transaction, or if no
				// transaction is open. A command that was cached before a transaction began is
				// rebuilt below, so the new one comes from NewCommand while that transaction
				// exists.
				return mLoadCmd;
			}

			//
			// 建立加载记录的SqlCommand
			//
			mLoadCmd = Transaction.NewCommand();
			mLoadCmd.CommandType = CommandType.Text;

			//
			// 加载记录列表SQL语句串
			//
			string sSqlText = "SELECT ";
			sSqlText	   += "cID,";
			sSqlText	   += "cItemCode,";
			sSqlText	   += "cTargetCode,";
			sSqlText	   += "cOrganCode,";
			sSqlText	   += "cUserID,";
			sSqlText	   += "bGroup,";
			sSqlText	   += "bEmail,";
			sSqlText	   += "bNote,";
			sSqlText	   += "bPortal,";
			sSqlText	   += "cWaitAuditInfo,";
			sSqlText	   += "cAuditInfo,";
			sSqlText	   += "iAssignMode,";
			// Drops the trailing comma after the last column, so "...iAssignMode," becomes
			// "...iAssignMode". A new column must be appended before this line and end with a
			// comma.
			sSqlText		= sSqlText.Remove(sSqlText.Length-1, 1);
			sSqlText	   += " FROM BG_CtrlInfoPass ";
			sSqlText       += "ORDER BY cID";
			
			mLoadCmd.CommandText = sSqlText;
			return mLoadCmd;
		}

		//
		// 加载某一项预算控制数据的SQL命令
		//
		private SqlCommand GetLoadCmd(string itemCode)
		{   
			//
			// 复用SqlCommand
			//
			if( mLoadByIDCmd != null && (mLoadByIDCmd.Transaction != null ||
				this.Transaction.IsSqlTransactionExist == false) )
			{
				// On reuse the parameter is already declared, so only its value is refreshed.
				// Contains and GetCtrlInfoPassData share this one command.
				mLoadByIDCmd.Parameters[cItemCode_Parm].Value = itemCode;
				return mLoadByIDCmd;
			}

			//
			// 加载记录列表SQL语句串
			//
			string sSqlText = "SELECT ";
			sSqlText	   += "cID,";
			sSqlText	   += "cItemCode,";
			sSqlText	   += "cTargetCode,";
			sSqlText	   += "cOrganCode,";
			sSqlText	   += "cUserID,";
			sSqlText	   += "bGroup,";
			sSqlText	   += "bEmail,";
			sSqlText	   += "bNote,";
			sSqlText	   += "bPortal,";
			sSqlText	   += "cWaitAuditInfo,";
			sSqlText	   += "cAuditInfo,";
			sSqlText	   += "iAssignMode,";
			sSqlText		= sSqlText.Remove(sSqlText.Length-1, 1);
			sSqlText	   += " FROM BG_CtrlInfoPass ";
			sSqlText       += "WHERE cItemCode = @cItemCode ";
			sSqlText	   += "ORDER BY cID";

			//
			// 建立加载记录的SqlCommand
			//
			mLoadByIDCmd = Transaction.NewCommand();
			mLoadByIDCmd.CommandType = CommandType.Text;
			
			mLoadByIDCmd.CommandText = sSqlText;
			// The size 20 matches the cItemCode declarations in the insert, update and delete
			// commands.
			mLoadByIDCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
			mLoadByIDCmd.Parameters[cItemCode_Parm].Value = itemCode;

			return mLoadByIDCmd;
		}

		//
		// 插入记录的SQL命令
		//
		private SqlCommand GetInsertCmd()
		{
			//
			// 复用SqlCommand
			//
			if( mInsertCmd != null && (mInsertCmd.Transaction != null ||
				this.Transaction.IsSqlTransactionExist == false) )
			{
				return mInsertCmd;
			}

			//
			// 建立插入记录的SqlCommand
			//
			mInsertCmd = Transaction.NewCommand();
			mInsertCmd.CommandType = CommandType.Text;

			//
			// 组织插入语句串
			//
			string sSqlText = "INSERT INTO BG_CtrlInfoPass(";
			sSqlText	   += "cID,";
			sSqlText	   += "cItemCode,";
			sSqlText	   += "cTargetCode,";
			sSqlText	   += "cOrganCode,";
			sSqlText	   += "cUserID,";
			sSqlText	   += "bGroup,";
			sSqlText	   += "bEmail,";
			sSqlText	   += "bNote,";
			sSqlText	   += "bPortal,";
			sSqlText	   += "cWaitAuditInfo,";
			sSqlText	   += "cAuditInfo,";
			sSqlText	   += "iAssignMode,";
			sSqlText		= sSqlText.Remove(sSqlText.Length-1, 1);
			sSqlText	   += ") VALUES(";
			sSqlText	   += "@cID,";
			sSqlText	   += "@cItemCode,";
			sSqlText	   += "@cTargetCode,";
			sSqlText	   += "@cOrganCode,";
			sSqlText	   += "@cUserID,";
			sSqlText	   += "@bGroup,";
			sSqlText	   += "@bEmail,";
			sSqlText	   += "@bNote,";
			sSqlText	   += "@bPortal,";
			sSqlText	   += "@cWaitAuditInfo,";
			sSqlText	   += "@cAuditInfo,";
			sSqlText	   += "@iAssignMode,";
			// The second Remove drops the comma after @iAssignMode. The column list and the value
			// list must keep the same order.
			sSqlText		= sSqlText.Remove(sSqlText.Length-1, 1);
			sSqlText	   += ")";
			
			mInsertCmd.CommandText = sSqlText;

			//
			// 定义参数
			//
			mInsertCmd.Parameters.Add(cID_Parm, SqlDbType.UniqueIdentifier, 16);
			// Parameters are declared here with no values. Update fills every one of them before
			// each execution, and cID takes a Guid because it is UniqueIdentifier.
			mInsertCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
			mInsertCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NChar, 8);
			mInsertCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);
			mInsertCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
			mInsertCmd.Parameters.Add(bGroup_Parm, SqlDbType.Bit, 1);
			mInsertCmd.Parameters.Add(bEmail_Parm, SqlDbType.Bit, 1);
			mInsertCmd.Parameters.Add(bNote_Parm, SqlDbType.Bit, 1);
			mInsertCmd.Parameters.Add(bPortal_Parm, SqlDbType.Bit, 1);
			mInsertCmd.Parameters.Add(cWaitAuditInfo_Parm, SqlDbType.NVarChar, 255);
			mInsertCmd.Parameters.Add(cAuditInfo_Parm, SqlDbType.NVarChar, 255);
			mInsertCmd.Parameters.Add(iAssignMode_Parm, SqlDbType.SmallInt, 2);


			return mInsertCmd;
		}

		//
		// 删除记录的SQL命令
		//
		private SqlCommand GetDeleteCmd()
		{
			//
			// 复用SqlCommand
			//
			if( mDeleteCmd != null && (mDeleteCmd.Transaction != null ||
				this.Transaction.IsSqlTransactionExist == false) )
			{
				return mDeleteCmd;
			}
			
			//
			// 建立删除记录的SqlCommand
			//
			mDeleteCmd = Transaction.NewCommand();
			mDeleteCmd.CommandType = CommandType.Text;
			mDeleteCmd.CommandText = "DELETE FROM BG_CtrlInfoPass "+
									 "WHERE cItemCode = @cItemCode";
			// Deletes every row for the item code, not a single record. The value is set by
			// Delete(string) before each execution.
			mDeleteCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20 );
			
			return mDeleteCmd;
		}

		//
		// 更新记录的SQL命令
		//
		private SqlCommand GetUpdateCmd()
		{   
			//
			// 复用SqlCommand
			//
			if( mUpdateCmd != null && (mUpdateCmd.Transaction != null ||
				this.Transaction.IsSqlTransactionExist == false) )
			{
				return mUpdateCmd;
			}

			//
			// 建立更新记录的SqlCommand
			//
			mUpdateCmd = Transaction.NewCommand();
			mUpdateCmd.CommandType = CommandType.Text;

			//
			// 组织更新语句串
			//
			string sSqlText = "UPDATE BG_CtrlInfoPass SET ";
			sSqlText	   += "cItemCode = @cItemCode,";
			sSqlText	   += "cTargetCode = @cTargetCode,";
			sSqlText	   += "cOrganCode = @cOrganCode,";
			sSqlText	   += "cUserID = @cUserID,";
			sSqlText	   += "bGroup = @bGroup,";
			sSqlText	   += "bEmail = @bEmail,";
			sSqlText	   += "bNote = @bNote,";
			sSqlText	   += "bPortal = @bPortal,";
			sSqlText	   += "cWaitAuditInfo = @cWaitAuditInfo,";
			sSqlText	   += "cAuditInfo = @cAuditInfo,";
			sSqlText	   += "iAssignMode = @iAssignMode,";
			sSqlText		= sSqlText.Remove(sSqlText.Length-1, 1);
			// Keyed by cID, so every column other than cID is overwritten with the parameter
			// values.
			sSqlText	   += " WHERE cID = @cID";
			
			mUpdateCmd.CommandText = sSqlText;
			
			//
			// 定义参数
			//
			mUpdateCmd.Parameters.Add(cID_Parm, SqlDbType.UniqueIdentifier, 16);
			mUpdateCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
			mUpdateCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NChar, 8);
			mUpdateCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);
			mUpdateCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
			mUpdateCmd.Parameters.Add(bGroup_Parm, SqlDbType.Bit);
			mUpdateCmd.Parameters.Add(bEmail_Parm, SqlDbType.Bit);
			mUpdateCmd.Parameters.Add(bNote_Parm, SqlDbType.Bit);
			mUpdateCmd.Parameters.Add(bPortal_Parm, SqlDbType.Bit);
			mUpdateCmd.Parameters.Add(cWaitAuditInfo_Parm, SqlDbType.NVarChar, 255);
			mUpdateCmd.Parameters.Add(cAuditInfo_Parm, SqlDbType.NVarChar, 255);
			mUpdateCmd.Parameters.Add(iAssignMode_Parm, SqlDbType.SmallInt);

			return mUpdateCmd;
		}

		/// <summary>
		/// All commands in this class come from the transaction wrapper passed to the base class,
		/// so they share its connection and transaction.
		/// </summary>
		public CtrlAuditInfoPassAccess(LoginData objLogin, TransactionWrapper objTrans):
									  base(objLogin,objTrans)
		{
		}
		
		//
		// 绑定模型数据
		//
		private CtrlInfoPassData BindCtrlInfoPassData( SqlDataReader dr )
		{
			CtrlInfoPassData objData = new CtrlInfoPassData();
			// The uniqueidentifier is returned as its text form. Update turns that text back into
			// a Guid with new Guid(...).
			objData.ID				 = Convert.ToString(dr[cID_Field]);
			objData.ItemCode		 = Convert.ToString(dr[cItemCode_Field]);
			// Trimmed because target codes are written as fixed-width NChar(8), and a shorter code
			// can read back padded with trailing spaces.
			objData.TargetCode		 = Convert.ToString(dr[cTargetCode_Field]).Trim();
			objData.OrganCode		 = Convert.ToString(dr[cOrganCode_Field]);
			objData.UserID			 = Convert.ToString(dr[cUserID_Field]);
			// The bit and smallint columns must not be NULL, because converting DBNull to bool or
			// short throws. The string columns above turn DBNull into an empty string instead.
			objData.Group			 = Convert.ToBoolean(dr[bGroup_Field]);
			objData.Email			 = Convert.ToBoolean(dr[bEmail_Field]);
			objData.Note			 = Convert.ToBoolean(dr[bNote_Field]);
			objData.Portal			 = Convert.ToBoolean(dr[bPortal_Field]);
			objData.WaitAuditInfo	 = Convert.ToString(dr[cWaitAuditInfo_Field]);
			objData.AuditInfo		 = Convert.ToString(dr[cAuditInfo_Field]);
			objData.AssignMode		 = Convert.ToInt16(dr[iAssignMode_Field]);
			return objData;
		}

		/// <summary>
		/// 加载指定预算控制项目的审核人员信息
		/// </summary>
		/// <returns>审核人员信息CtrlInfoPassDataCollection</returns>
		public CtrlInfoPassDataCollection GetCtrlInfoPassData(string itemCode)
		{   
			//
			// 首先打开数据库连接
			//
			Transaction.Open();

			try
			{   
				//
				// 定义返回的审核人员信息集合对象
				//
				CtrlInfoPassDataCollection colItems = new CtrlInfoPassDataCollection();

				//
				// 读取记录列表
				//
				SqlDataReader dr = GetLoadCmd(itemCode).ExecuteReader();
				// Rows arrive ordered by cID. An item code with no rows yields an empty
				// collection, not null.
				while (dr.Read())
				{
					colItems.Add(BindCtrlInfoPassData(dr));
				}
				dr.Close();
				
				return colItems;
			}
			catch( Exception err )
			{   
				//
				// 异常处理,将异常重新抛给调用者
				//
				throw err;
			}
			finally
			{   
				//
				// 释放数据库连接
				//
				Transaction.Close();
			}
		}

		/// <summary>
		/// 判断指定预算控制项目是否存在审核人员信息
		/// </summary>
		/// <param name="itemCode">预算控制项目编码</param>
		/// <returns>是否存在审核人员信息</returns>
		public bool Contains(string itemCode)
		{   
			//
			// 首先打开数据库连接
			//
			Transaction.Open();

			// Reads only the first row of the per-item query, enough to show that at least one row
			// exists.
			try
			{   
				//
				// 读取审核人员信息
				//
				SqlDataReader dr = GetLoadCmd(itemCode).ExecuteReader();
				
				//
				// 读取并判断是否存在指定的记录，有的话返回真
				//
				if (dr.Read())
				{   
					dr.Close();
					return true;
				}

				dr.Close();
				return false;
			}
			catch( Exception err )
			{   
				//
				// 异常处理,将异常重新抛给调用者
				//
				throw err;
			}
			finally
			{   
				//
				// 释放数据库连接
				//
				Transaction.Close();
			}
		}

		/// <summary>
		/// 判断是否能找到相关的子记录
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <returns>是否能找到相关的子记录</returns>
		public bool IsHasChild(string id)
		{   //
			// 首先打开数据库连接
			//
			Transaction.Open();

			try
			{
				//
				// 构建加载记录的SQL命令
				//
				SqlCommand cmd = Transaction.NewCommand();
				// Counts rows whose cID starts with the given id but is not equal to it. The id
				// goes as text, since a uniqueidentifier takes no string value and no '+'.
				cmd.CommandText = "select count(*) iCount from BG_CtrlInfoPass where cID like @cID + '%' and cID <> @cID";
				// Example: for id "AB", rows whose cID text starts with AB are counted, and a row
				// whose cID equals "AB" is left out.
				cmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar,36);
				cmd.Parameters[cID_Parm].Value = id;

				//
				// 判断是否存在子记录
				//
				if( Convert.ToInt16(cmd.ExecuteScalar()) > 0 )
				{
					return true;
				}

				return false;
			}
			catch( Exception err )
			{   
				//
				// 异常处理,将异常重新抛给调用者
				//
				throw err;
			}
			finally
			{   
				//
				// 释放数据库连接
				//
				Transaction.Close();
			}
		}

		/// <summary>
		/// 加载所有审核人员信息
		/// </summary>
		/// <returns>审核人员信息的集合对象</returns>
		public CtrlInfoPassDataCollection GetCtrlInfoPassDatas()
		{   
			//
			// 首先打开数据库连接
			//
			this.Transaction.Open();

			// Uses the parameterless GetLoadCmd, so the result holds the whole table ordered by
			// cID.
			try
			{   
				//
				// 定义返回的审核人员信息集合对象
				//
				CtrlInfoPassDataCollection colItems = new CtrlInfoPassDataCollection();

				//
				// 读取记录列表
				//
				SqlDataReader dr = GetLoadCmd().ExecuteReader();
				while (dr.Read())
				{   
					//
					// 将读取的数据添加到集合中
					//
					colItems.Add(BindCtrlInfoPassData(dr));
				}
				dr.Close();

				return colItems;
			}
			catch( Exception err )
			{   
				//
				// 异常处理,将异常重新抛给调用者
				//
				throw err;
			}
			finally
			{   
				//
				// 释放数据库连接
				//
				this.Transaction.Close();
			}
		}

		//
		// 更新数据
		//
		public void Update(CtrlInfoPassDataCollection objs)
		{   
			//
			// 首先打开数据库连接
			//
			this.Transaction.Open();
			// Serializable isolation keeps the check, the delete and the inserts below in one
			// transaction, so the item's rows are swapped out as a single unit.
			this.Transaction.Begin(IsolationLevel.Serializable);
	
			try 
			{   
				//
				// 如果记录存在就先删除
				//
				if( Contains(objs[0].ItemCode) )
				{	
					// Delete throws AppException when it removes no rows, so the Contains check
					// keeps an item that has no rows yet from failing here. The item code comes
					// only from the first element, so all elements are expected to share it.
					Delete(objs[0].ItemCode);
				}

				//
				// 插入审核人员信息
				//
				foreach(CtrlInfoPassData objData in objs)
				{   
					//
					// 填充插入记录的参数
					//
					if (objData.ID.Length == 0)
						GetInsertCmd().Parameters[cID_Parm].Value             = System.Guid.NewGuid();
					else
						GetInsertCmd().Parameters[cID_Parm].Value             = new Guid(objData.ID);
					// Every GetInsertCmd call returns the same cached command while the
					// transaction lasts, so these assignments fill one command. An empty ID got a
					// fresh Guid above; any other ID must parse as a Guid, or the constructor
					// throws and the whole batch rolls back.
					GetInsertCmd().Parameters[cItemCode_Parm].Value			  = objData.ItemCode;
					GetInsertCmd().Parameters[cTargetCode_Parm].Value		  = objData.TargetCode;
					GetInsertCmd().Parameters[cOrganCode_Parm].Value		  = objData.OrganCode;
					GetInsertCmd().Parameters[cUserID_Parm].Value			  = objData.UserID;
					GetInsertCmd().Parameters[bGroup_Parm].Value			  = objData.Group;
					GetInsertCmd().Parameters[bEmail_Parm].Value			  = objData.Email;
					GetInsertCmd().Parameters[bNote_Parm].Value				  = objData.Note;
					GetInsertCmd().Parameters[bPortal_Parm].Value			  = objData.Portal;
					GetInsertCmd().Parameters[cWaitAuditInfo_Parm].Value	  = 		 objData.WaitAuditInfo;
					GetInsertCmd().Parameters[cAuditInfo_Parm].Value		  = 		 objData.AuditInfo;
					GetInsertCmd().Parameters[iAssignMode_Parm].Value		  = 		 objData.AssignMode;

					// One INSERT runs per element, inside the transaction started above.
					GetInsertCmd().ExecuteNonQuery();
				}

				//
				// 提交事务
				//
				this.Transaction.Commit();
			}
			catch(Exception err) 
			{   //
				// 发生异常则回滚事务，并抛出异常
				//
				this.Transaction.RollBack();	
				// The rollback undoes the delete and any inserts already done, so the item keeps
				// its earlier rows.
				throw err;
			}
			finally 
			{   
				//
				// 释放数据库连接
				//
				this.Transaction.Close();
			}
		}

		//
		// 调整数据
		//
		public void Adjust(string itemCode)
		{   
			this.Transaction.Open();
			// Begin is called without an isolation level here, unlike Update and Delete(string),
			// which ask for Serializable.
			this.Transaction.Begin();
			try 
			{
				// Removes the item's rows whose target code is no longer among the targets of any
				// BG_CtrlRulesDetail row joined to a BG_CtrlRulesMaster row with the same item
				// code. Example: if the rules list targets A and B, a row for target C is deleted.
				string strSql = "DELETE\tFROM BG_CtrlInfoPass\n" +
								"WHERE (cItemCode = @cItemCode) AND (cTargetCode NOT IN\n" +
								"\t\t(SELECT BG_CtrlRulesDetail.cTargetCode\n" +
								"\tFROM BG_CtrlRulesMaster INNER JOIN\n" +
								"\t\tBG_CtrlRulesDetail ON \n" +
								"\t\tBG_CtrlRulesDetail.cID = BG_CtrlRulesMaster.cID\n" +
								"\tWHERE (BG_CtrlRulesMaster.cItemCode = @cItemCode)))";
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = strSql;
				cmd.Parameters.Clear();
				// Add(name, value) infers the SQL type from the string value. The same parameter
				// is used in both the outer WHERE and the subquery.
				cmd.Parameters.Add(cItemCode_Parm,itemCode);
				cmd.ExecuteNonQuery();
				this.Transaction.Commit();
			}
			catch(Exception err) 
			{
				this.Transaction.RollBack();	
				throw err;
			}
			finally 
			{
				this.Transaction.Close();
			}
		}

		/// <summary>
		/// 删除参数
		/// </summary>
		public void Delete(string itemCode)
		{   
			//
			// 首先打开数据库连接
			//
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
	
			try 
			{
				//
				// 填充删除记录的参数
				//
				GetDeleteCmd().Parameters[cItemCode_Parm].Value = itemCode;

				//
				// 执行命令删除记录
				//
				if( GetDeleteCmd().ExecuteNonQuery() <= 0 )
				{
					// Zero affected rows is treated as a failure: the catch below rolls back and
					// rethrows it to the caller.
					throw new AppException("System.Err.Delete");
				}

				//
				// 提交事务
				//
				Transaction.Commit();
			}
			catch(Exception err) 
			{   
				//
				// 发生异常则回滚事务
				//
				Transaction.RollBack();	
				//
				// 抛出异常
				//
				throw err;
			}
			finally 
			{   
				//
				// 释放数据库连接
				//
				Transaction.Close();
			}
		}

		/// <summary>
		/// Deletes the rows of one item whose target code ends with the given group text.
		/// </summary>
		public void Delete(string itemCode, string targetGroup)
		{   
			//
			// 首先打开数据库连接
			//
			Transaction.Open();
			Transaction.Begin();
	
			try 
			{
				// RIGHT takes the last three characters of cTargetCode. Example: code 10020301
				// gives 301, so a targetGroup of "301" matches that row.
				string strSql = "DELETE FROM BG_CtrlInfoPass WHERE cItemCode = @cItemCode AND RIGHT(cTargetCode,3) = @cTargetGroup";
				SqlCommand cmd = Transaction.NewCommand();
				cmd.CommandText = strSql;
				cmd.Parameters.Clear();
				cmd.Parameters.Add(cItemCode_Parm, itemCode);
				cmd.Parameters.Add("@cTargetGroup", targetGroup);
				cmd.ExecuteNonQuery();
				Transaction.Commit();
			}
			catch(Exception err) 
			{
				Transaction.RollBack();	
				throw err;
			}
			finally 
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Deletes the rows of one item for each target code in the list, all inside one
		/// transaction.
		/// </summary>
		public void Delete(string itemCode, ArrayList DelTargetList)
		{   
			//
			// 首先打开数据库连接
			//
			Transaction.Open();
			Transaction.Begin();
	
			try 
			{

				string strSql = "DELETE FROM BG_CtrlInfoPass WHERE cItemCode = @cItemCode AND cTargetCode = @cTargetCode";
				SqlCommand cmd = Transaction.NewCommand();
				cmd.CommandText = strSql;
				// One DELETE runs per list entry, and parameters are cleared and re-added each
				// time. An empty list runs nothing and just commits, while a failure on any entry
				// rolls back the earlier ones.
				for(int i=0; i<DelTargetList.Count; i++)
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(cItemCode_Parm, itemCode);
					// Each entry is turned into text with ToString, so the list may hold any
					// objects whose text is a target code.
					cmd.Parameters.Add(cTargetCode_Parm, DelTargetList[i].ToString());
					cmd.ExecuteNonQuery();
				}
				Transaction.Commit();
			}
			catch(Exception err) 
			{
				Transaction.RollBack();	
				throw err;
			}
			finally 
			{
				Transaction.Close();
			}
		}
	}
}
