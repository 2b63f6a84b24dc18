/*
 * Reads and writes rows of BG_CtrlRulesCaliberGroup_Master, each a code with a name and three
 * caliber keys, and maps them to and from CtrlRulesCaliberGroup_Master objects. Each SQL statement
 * is built once into a cached SqlCommand by a Get...Cmd method, and it is built again when a
 * transaction has started since the command was made. Reads open and close the shared
 * TransactionWrapper around a data reader. Update and Delete run inside a serializable transaction
 * that is committed on success and rolled back on any exception. Update first checks the batch
 * against the stored rows and their text timestamps, then chooses insert or update for each item
 * from its Stamp.
 */
namespace SELSARO.U8.Budget.Access {
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using SELSARO.U8.Budget.SystemFramework;
	using SELSARO.U8.Budget.BO;
	/// <summary>
	/// CtrlRulesCaliberGroup_MasterAccess 的摘要说明。
	/// </summary>
	public class CtrlRulesCaliberGroup_MasterAccess : AccessBase {
		#region Const Define

		/// <summary>
		/// Parameter names shared by the load, insert, update and delete commands; each Get...Cmd
		/// registers them, and callers set values by these same names.
		/// </summary>
		private const string cCode_Parm = "@cCode";
		private const string cName_Parm = "@cName";
		private const string cCaliberKey1_Parm = "@cCaliberKey1";
		private const string cCaliberKey2_Parm = "@cCaliberKey2";
		private const string cCaliberKey3_Parm = "@cCaliberKey3";

		/// <summary>
		/// Column names read by BindCtrlRulesCaliberGroup_Master; tStamp is the alias given in the
		/// select text, not the raw column.
		/// </summary>
		private const string cCode_Field = "cCode";
		private const string cName_Field = "cName";
		private const string cCaliberKey1_Field = "cCaliberKey1";
		private const string cCaliberKey2_Field = "cCaliberKey2";
		private const string cCaliberKey3_Field = "cCaliberKey3";
		private const string tStamp_Field = "tStamp";

		#endregion

		#region SQL command

		/// <summary>
		/// Cached select of every row ordered by cCode, reused by all calls on this instance.
		/// </summary>
		private SqlCommand mLoadCmd=null;
		private SqlCommand GetLoadCmd() {
			// Rebuild when nothing is cached, or when the cached command has no transaction while
			// the wrapper reports an open SQL transaction, so a command made before Begin is not
			// reused inside it.
			if( mLoadCmd == null || (mLoadCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {
				mLoadCmd = base.Transaction.NewCommand();
				mLoadCmd.CommandType = System.Data.CommandType.Text;
				
				string sqlText = "select ";
				sqlText += "cCode,";
				sqlText += "cName,";
				sqlText += "cCaliberKey1,";
				sqlText += "cCaliberKey2,";
				sqlText += "cCaliberKey3,";
				// The timestamp is turned into text through money with style 2, so it travels as a
				// string in Stamp and can be compared with ==; note every column line ends in a
				// comma.
				sqlText += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";

				// Drops the trailing comma left by the last column before FROM is appended, e.g.
				// "...AS tStamp," becomes "...AS tStamp from ...".
				sqlText = sqlText.Remove(sqlText.Length - 1, 1)+" from BG_CtrlRulesCaliberGroup_Master order by cCode";
				mLoadCmd.CommandText = sqlText;
			}
			return mLoadCmd;
		}

		private SqlCommand mLoadByCodeCmd=null;
		/// <summary>
		/// Same select filtered to one cCode; it is cached separately, and only its parameter value
		/// changes between calls.
		/// </summary>
		private SqlCommand GetLoadCmd(string code) {
			if( mLoadByCodeCmd == null || (mLoadByCodeCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {
				string sqlText = "select ";
				sqlText += "cCode,";
				sqlText += "cName,";
				sqlText += "cCaliberKey1,";
				sqlText += "cCaliberKey2,";
				sqlText += "cCaliberKey3,";
				sqlText += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";

				sqlText = sqlText.Remove(sqlText.Length - 1, 1)+" from BG_CtrlRulesCaliberGroup_Master where cCode=@cCode order by cCode";
				mLoadByCodeCmd = base.Transaction.NewCommand();
				mLoadByCodeCmd.CommandType = System.Data.CommandType.Text;
				mLoadByCodeCmd.CommandText = sqlText;
				mLoadByCodeCmd.Parameters.Add(cCode_Parm,System.Data.SqlDbType.NVarChar, 20); 
			}
			// Set on every call, cached or not, so the returned command always targets the code
			// just passed.
			mLoadByCodeCmd.Parameters[cCode_Parm].Value = code;

			return mLoadByCodeCmd;
		}

		private SqlCommand mInsertCmd=null;
		/// <summary>
		/// Builds the insert of the five data columns; tStamp is not among the listed columns, and
		/// callers fill all five parameters before ExecuteNonQuery.
		/// </summary>
		private SqlCommand GetInsertCmd() {
			if( mInsertCmd == null || (mInsertCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {			
				mInsertCmd = base.Transaction.NewCommand();
				mInsertCmd.CommandType = System.Data.CommandType.Text;

				string sqlText = "insert into BG_CtrlRulesCaliberGroup_Master(";
				sqlText += "cCode,";
				sqlText += "cName,";
				sqlText += "cCaliberKey1,";
				sqlText += "cCaliberKey2,";
				sqlText += "cCaliberKey3,";

				// Each Remove strips the comma after the last item before the list is closed, once
				// for the column list and once for the values list.
				sqlText = sqlText.Remove(sqlText.Length - 1, 1)+") values(";
				sqlText += "@cCode,";
				sqlText += "@cName,";
				sqlText += "@cCaliberKey1,";
				sqlText += "@cCaliberKey2,";
				sqlText += "@cCaliberKey3,";

				sqlText = sqlText.Remove(sqlText.Length - 1, 1)+")";
				mInsertCmd.CommandText = sqlText;
				mInsertCmd.Parameters.Add(cCode_Parm,System.Data.SqlDbType.NVarChar, 20); 
				mInsertCmd.Parameters.Add(cName_Parm,System.Data.SqlDbType.NVarChar, 50); 
				mInsertCmd.Parameters.Add(cCaliberKey1_Parm,System.Data.SqlDbType.NVarChar, 20); 
				mInsertCmd.Parameters.Add(cCaliberKey2_Parm,System.Data.SqlDbType.NVarChar, 20); 
				mInsertCmd.Parameters.Add(cCaliberKey3_Parm,System.Data.SqlDbType.NVarChar, 20); 
			}
			return mInsertCmd;
		}

		private SqlCommand mDeleteCmd=null;
		private SqlCommand GetDeleteCmd() {
			if( mDeleteCmd == null || (mDeleteCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {
				mDeleteCmd = base.Transaction.NewCommand();
				mDeleteCmd.CommandType = System.Data.CommandType.Text;
				mDeleteCmd.CommandText = "Delete from BG_CtrlRulesCaliberGroup_Master where cCode=@cCode";
				mDeleteCmd.Parameters.Add(cCode_Parm,System.Data.SqlDbType.NVarChar, 20); 
			}
			return mDeleteCmd;
		}

		private SqlCommand mUpdateCmd=null;
		/// <summary>
		/// Updates the name and the caliber keys of the row matched by cCode; the code appears only
		/// in the WHERE clause, so this command cannot change a row's code.
		/// </summary>
		private SqlCommand GetUpdateCmd() {
			if( mUpdateCmd == null || (mUpdateCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {
				mUpdateCmd = base.Transaction.NewCommand();
				mUpdateCmd.CommandType = System.Data.CommandType.Text;

				string sqlText = "UPdate BG_CtrlRulesCaliberGroup_Master set ";
				sqlText += "cName=@cName,";
				sqlText += "cCaliberKey1=@cCaliberKey1,";
				sqlText += "cCaliberKey2=@cCaliberKey2,";
				sqlText += "cCaliberKey3=@cCaliberKey3,";

				sqlText = sqlText.Remove(sqlText.Length - 1,1)+" where cCode=@cCode";
				mUpdateCmd.CommandText = sqlText;
				mUpdateCmd.Parameters.Add(cCode_Parm,System.Data.SqlDbType.NVarChar, 20); 
				mUpdateCmd.Parameters.Add(cName_Parm,System.Data.SqlDbType.NVarChar, 50); 
				mUpdateCmd.Parameters.Add(cCaliberKey1_Parm,System.Data.SqlDbType.NVarChar, 20); 
				mUpdateCmd.Parameters.Add(cCaliberKey2_Parm,System.Data.SqlDbType.NVarChar, 20); 
				mUpdateCmd.Parameters.Add(cCaliberKey3_Parm,System.Data.SqlDbType.NVarChar, 20); 
			}
			return mUpdateCmd;
		}

		#endregion

		#region constructor
		/// <summary>
		/// CtrlRulesCaliberGroup_MasterAccess constructor
		/// </summary>
		/// <param name="objLogin"></param>
		/// <param name="objTrans"></param>
		public CtrlRulesCaliberGroup_MasterAccess(LoginData objLogin,TransactionWrapper objTrans) : base(objLogin,objTrans) { }
		#endregion

		#region Bind BO

		/// <summary>
		/// 绑定 CtrlRulesCaliberGroup_Master 对象
		/// </summary>
		/// <param name="dr"></param>
		/// <returns></returns>
		private CtrlRulesCaliberGroup_Master BindCtrlRulesCaliberGroup_Master(SqlDataReader dr) {
			// Convert.ToString maps DBNull to an empty string, so a NULL column yields "" rather
			// than null in the object.
			CtrlRulesCaliberGroup_Master ctrlRulesCaliberGroup_Master = new CtrlRulesCaliberGroup_Master();
			ctrlRulesCaliberGroup_Master.Code = Convert.ToString(dr[cCode_Field]);
			ctrlRulesCaliberGroup_Master.Name = Convert.ToString(dr[cName_Field]);
			ctrlRulesCaliberGroup_Master.CaliberKey1 = Convert.ToString(dr[cCaliberKey1_Field]);
			ctrlRulesCaliberGroup_Master.CaliberKey2 = Convert.ToString(dr[cCaliberKey2_Field]);
			ctrlRulesCaliberGroup_Master.CaliberKey3 = Convert.ToString(dr[cCaliberKey3_Field]);
			ctrlRulesCaliberGroup_Master.Stamp = Convert.ToString(dr[tStamp_Field]);

			return ctrlRulesCaliberGroup_Master;
		}

		#endregion

		#region Public Functions
		
		/// <summary>
		/// 获取数据
		/// </summary>
		/// <param name="code"></param>
		public CtrlRulesCaliberGroup_Master GetCtrlRulesCaliberGroup_Master(string code) {
			base.Transaction.Open();
			try {
				// Only the first row is bound; if the code matches nothing, the reader is closed
				// and null is returned.
				SqlDataReader rdData = this.GetLoadCmd(code).ExecuteReader();
				if(rdData.Read()==true) {
					CtrlRulesCaliberGroup_Master ctrlRulesCaliberGroup_Master = BindCtrlRulesCaliberGroup_Master(rdData);

					rdData.Close();
					return ctrlRulesCaliberGroup_Master;
				} 
				rdData.Close();
                return null;			
			} catch( Exception err) {
				throw err;
			} finally {
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 检验口径范围组是否存在
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public bool Contains(string code) {
			base.Transaction.Open();
			try {
				// Runs the same filtered select as GetCtrlRulesCaliberGroup_Master and reports
				// only whether a row came back, without binding it.
				SqlDataReader rdData = this.GetLoadCmd(code).ExecuteReader();
				if(rdData.Read()==true) {
					rdData.Close();
					return true;
				} 
				rdData.Close();
				return false;			
			} catch( Exception err) {
				throw err;
			} finally {
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取数据
		/// </summary>
		/// <returns></returns>
		public CtrlRulesCaliberGroup_MasterCollection GetCtrlRulesCaliberGroup_Masters() {
			base.Transaction.Open();
			try {
				CtrlRulesCaliberGroup_MasterCollection objsRet = new CtrlRulesCaliberGroup_MasterCollection();
				// Every row in cCode order is bound and added; with no rows, an empty collection
				// is returned.
				SqlDataReader rdData = this.GetLoadCmd().ExecuteReader();
				while( rdData.Read() ) {
					objsRet.Add( BindCtrlRulesCaliberGroup_Master(rdData) );
				}
				rdData.Close();
				return objsRet;
			} catch( Exception err) {
				throw err;
			} finally {
				base.Transaction.Close();
			}
		}

		//检查所要更新的数据的合法性	
		private bool ValidityData(CtrlRulesCaliberGroup_MasterCollection objs) {
			// Loads the stored rows to compare against: a single-item batch fetches only that
			// code, any other count fetches the whole table, so objsT holds current database state
			// looked up by code.
			CtrlRulesCaliberGroup_MasterCollection objsT = new CtrlRulesCaliberGroup_MasterCollection();
			if (objs.Count ==1)
			{
				foreach(CtrlRulesCaliberGroup_Master ctrlRulesCaliberGroup_Master in objs) 
				{
                    CtrlRulesCaliberGroup_Master newCtrlRulesCaliberGroup_Master = this.GetCtrlRulesCaliberGroup_Master(ctrlRulesCaliberGroup_Master.Code);
					// A code with no stored row is left out of objsT, which makes the item look
					// absent in the checks below.
					if(newCtrlRulesCaliberGroup_Master!=null)
						objsT.Add(newCtrlRulesCaliberGroup_Master);
				}
			}
			else
			{
				objsT = this.GetCtrlRulesCaliberGroup_Masters();
			}
			foreach(CtrlRulesCaliberGroup_Master ctrlRulesCaliberGroup_Master in objs) {
				// An empty Stamp marks a new item, and adding it is refused with a duplicate-code
				// exception when its code already exists in objsT.
				if(ctrlRulesCaliberGroup_Master.Stamp.ToString()=="")
				{
					if(objsT.Contains(ctrlRulesCaliberGroup_Master.Code))
					{		
						throw new Exception("该口径范围组编码已经存在！");	
					}
				}
				else
				{
					// A non-empty Stamp marks an item read earlier; if the stored row's Stamp text
					// differs, the row has changed since it was read, and the whole batch is
					// rejected with AppException.
					if(objsT.Contains(ctrlRulesCaliberGroup_Master.Code))
					{
						if(ctrlRulesCaliberGroup_Master.Stamp != objsT[ctrlRulesCaliberGroup_Master.Code].Stamp)
						{
							throw new AppException("System.Err.Update");
						}
					}
					else
					{
						// The stored row is gone, so Stamp is cleared and Update will insert this
						// item instead of running an update that matches nothing.
						ctrlRulesCaliberGroup_Master.Stamp = "";
					}

				}
			}
			// Either every item passes and true is returned, or the first failing item throws;
			// false is never returned.
			return true;		    		
		}
		/// <summary>
		/// 更新口径数据
		/// </summary>
		/// <param name="objs"></param>
		public void Update(CtrlRulesCaliberGroup_MasterCollection objs) {			
			// Validation and writes run inside the same serializable transaction, so the rows
			// checked are read under the transaction that then writes.
			base.Transaction.Open();
			base.Transaction.Begin(IsolationLevel.Serializable);
			try {
				// Must run before the loop: it may clear Stamp on items whose rows disappeared,
				// which switches those items from update to insert.
				this.ValidityData(objs);
				foreach(CtrlRulesCaliberGroup_Master ctrlRulesCaliberGroup_Master in objs) {
					if( ctrlRulesCaliberGroup_Master.Stamp != "" ) {
						// Each GetUpdateCmd call returns the same cached command once it is built
						// inside this transaction, so values set across several calls fill one
						// command.
						this.GetUpdateCmd().Parameters[cCode_Parm].Value = ctrlRulesCaliberGroup_Master.Code;
						this.GetUpdateCmd().Parameters[cName_Parm].Value = ctrlRulesCaliberGroup_Master.Name;
						this.GetUpdateCmd().Parameters[cCaliberKey1_Parm].Value = ctrlRulesCaliberGroup_Master.CaliberKey1;
						this.GetUpdateCmd().Parameters[cCaliberKey2_Parm].Value = ctrlRulesCaliberGroup_Master.CaliberKey2;
						this.GetUpdateCmd().Parameters[cCaliberKey3_Parm].Value = ctrlRulesCaliberGroup_Master.CaliberKey3;
						this.GetUpdateCmd().ExecuteNonQuery();
					} else {
						this.GetInsertCmd().Parameters[cCode_Parm].Value = ctrlRulesCaliberGroup_Master.Code;
						this.GetInsertCmd().Parameters[cName_Parm].Value = ctrlRulesCaliberGroup_Master.Name;
						this.GetInsertCmd().Parameters[cCaliberKey1_Parm].Value = ctrlRulesCaliberGroup_Master.CaliberKey1;
						this.GetInsertCmd().Parameters[cCaliberKey2_Parm].Value = ctrlRulesCaliberGroup_Master.CaliberKey2;
						this.GetInsertCmd().Parameters[cCaliberKey3_Parm].Value = ctrlRulesCaliberGroup_Master.CaliberKey3;
						this.GetInsertCmd().ExecuteNonQuery();
					}
				}
				base.Transaction.Commit();
			} catch (Exception err) {
				// Any failure, including a validation exception, rolls back the writes made so far
				// in the batch before the exception is rethrown.
				base.Transaction.RollBack();
				throw err;
			} finally {
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 删除数据
		/// </summary>
		/// <param name="code"></param>
		public void Delete(string code) {
			base.Transaction.Open();
			base.Transaction.Begin(IsolationLevel.Serializable);
			try {
				// Removes the row with this code; a code that matches nothing affects zero rows
				// and raises no error.
				this.GetDeleteCmd().Parameters[cCode_Parm].Value = code;
				this.GetDeleteCmd().ExecuteNonQuery();
                base.Transaction.Commit();
			} catch (Exception err) {
				this.Transaction.RollBack();
				throw err;
			} finally {
				this.Transaction.Close();
			}
		}
		#endregion
	}
}
