/*
 * Keeps the authorisation IDs attached to an object ID in BG_WF_ObjectAuth, loads them into a
 * WF_ObjectAuthCollection and saves them by replacement. Commands are built once and cached in
 * fields, and each is built again when a SQL transaction exists that the cached command lacks.
 * GetWF_ObjectAuths reads all rows for one object. Update deletes that object's rows and then
 * inserts every item in the collection, inside a serializable transaction, and checks no
 * timestamps on save.
 */
namespace SELSARO.U8.Budget.Access {
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using SELSARO.U8.Budget.SystemFramework;
	using SELSARO.U8.Budget.BO;

	/// <summary>
	/// WF_ObjectAuthAccess 的摘要说明。
	/// </summary>
	public class WF_ObjectAuthAccess : AccessBase {
		#region Const Define

		/// <summary>
		/// Sizes used with these names: nvarchar(10) for the object ID and nvarchar(6) for the auth
		/// ID.
		/// </summary>
		private const string cObjID_Parm = "@cObjID";
		private const string cAuthID_Parm = "@cAuthID";

		private const string cObjID_Field = "cObjID";
		private const string cAuthID_Field = "cAuthID";
		private const string tStamp_Field = "tStamp";

		#endregion

		#region SQL command
		private SqlCommand mLoadCmd=null;
		/// <summary>
		/// Builds the select for one object's rows and caches it in mLoadByObjIDCmd; the object ID
		/// is set on every call, so the cached command can serve any object.
		/// </summary>
		private SqlCommand GetLoadCmd(string objid) {
			if( mLoadByObjIDCmd == null || (mLoadByObjIDCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {
				string sqlText = "SELECT ";
				sqlText += "cObjID,";
				sqlText += "cAuthID,";
				// The timestamp becomes text through money with style 2, matching how Stamp is
				// held as a string; the trailing comma is removed on the next statement.
				sqlText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

				sqlText = sqlText.Remove(sqlText.Length - 1, 1)+" FROM BG_WF_ObjectAuth WHERE cObjID = @cObjID ORDER BY cObjID";
				mLoadByObjIDCmd = base.Transaction.NewCommand();
				mLoadByObjIDCmd.CommandType = CommandType.Text;
				mLoadByObjIDCmd.CommandText = sqlText;
				mLoadByObjIDCmd.Parameters.Add(cObjID_Parm, SqlDbType.NVarChar, 10); 
			}
			mLoadByObjIDCmd.Parameters[cObjID_Parm].Value = objid;

			return mLoadByObjIDCmd;
		}

		/// <summary>
		/// Backing field for the command cached by GetLoadCmd; C# allows a field to be declared
		/// after the method that uses it.
		/// </summary>
		private SqlCommand mLoadByObjIDCmd=null;

		private SqlCommand mInsertCmd=null;
		private SqlCommand GetInsertCmd() {
			if( mInsertCmd == null || (mInsertCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {			
				mInsertCmd = base.Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;

				string sqlText = "INSERT INTO BG_WF_ObjectAuth(";
				sqlText += "cObjID,";
				sqlText += "cAuthID,";

				// Strips the comma after the last column before VALUES is opened, and again after
				// the last parameter before it is closed.
				sqlText = sqlText.Remove(sqlText.Length - 1, 1)+") VALUES(";
				sqlText += "@cObjID,";
				sqlText += "@cAuthID,";

				sqlText = sqlText.Remove(sqlText.Length - 1, 1)+")";
				mInsertCmd.CommandText = sqlText;
				mInsertCmd.Parameters.Add(cObjID_Parm, SqlDbType.NVarChar, 10); 
				mInsertCmd.Parameters.Add(cAuthID_Parm, SqlDbType.NVarChar, 6); 
			}
			return mInsertCmd;
		}

		private SqlCommand mDeleteCmd=null;
		private SqlCommand GetDeleteCmd() {
			if( mDeleteCmd == null || (mDeleteCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {
				mDeleteCmd = base.Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				// Removes every row for the object ID, not a single authorisation.
				mDeleteCmd.CommandText = "DELETE FROM BG_WF_ObjectAuth WHERE cObjID = @cObjID";
				mDeleteCmd.Parameters.Add(cObjID_Parm, SqlDbType.NVarChar, 10); 
			}
			return mDeleteCmd;
		}

		private SqlCommand mUpdateCmd=null;
		private SqlCommand GetUpdateCmd() {
			if( mUpdateCmd == null || (mUpdateCmd.Transaction == null && base.Transaction.IsSqlTransactionExist == true) ) {
				mUpdateCmd = base.Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;

				string sqlText = "UPDATE BG_WF_ObjectAuth SET ";
				// Sets the same cAuthID on all rows of an object ID at once.
				sqlText += "cAuthID = @cAuthID,";

				sqlText = sqlText.Remove(sqlText.Length - 1,1)+" WHERE cObjID = @cObjID";
				mUpdateCmd.CommandText = sqlText;
				mUpdateCmd.Parameters.Add(cObjID_Parm, SqlDbType.NVarChar, 10); 
				mUpdateCmd.Parameters.Add(cAuthID_Parm, SqlDbType.NVarChar, 6); 
			}
			return mUpdateCmd;
		}

		#endregion

		#region constructor
		/// <summary>
		/// WF_ObjectAuthAccess constructor
		/// </summary>
		/// <param name="objLogin"></param>
		/// <param name="objTrans"></param>
		public WF_ObjectAuthAccess(LoginData objLogin,TransactionWrapper objTrans) : base(objLogin,objTrans) { }
		#endregion

		#region Bind BO

		/// <summary>
		/// 绑定 WF_ObjectAuth 对象
		/// </summary>
		/// <param name="dr"></param>
		/// <returns></returns>
		private WF_ObjectAuth BindWF_ObjectAuth(SqlDataReader dr) {
			WF_ObjectAuth webObjectAuth = new WF_ObjectAuth();
			webObjectAuth.ObjID = Convert.ToString(dr[cObjID_Field]);
			webObjectAuth.AuthID = Convert.ToString(dr[cAuthID_Field]);
			webObjectAuth.Stamp = Convert.ToString(dr[tStamp_Field]);

			return webObjectAuth;
		}

		#endregion Bind BO

		#region Public Functions
				public WF_ObjectAuthCollection GetWF_ObjectAuths(string objID) {
			try {
				base.Transaction.Open();
				// The collection is created with the object ID so Update can later use objs.ObjID
				// for its delete; with no rows, it comes back empty but still carries that ID.
				WF_ObjectAuthCollection webObjectAuths = new WF_ObjectAuthCollection(objID);
				SqlDataReader rdData = this.GetLoadCmd(objID).ExecuteReader();
				while( rdData.Read() ) {
					webObjectAuths.Add( BindWF_ObjectAuth(rdData) );
				}
				rdData.Close();
				return webObjectAuths;
			} catch( Exception err) {
				throw err;
			} finally {
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 更新fields数据
		/// </summary>
		/// <param name="objs"></param>
		public void Update(WF_ObjectAuthCollection objs) {
			base.Transaction.Open();
			base.Transaction.Begin(IsolationLevel.Serializable);
			try {
				// 先删除
				this.Delete(objs.ObjID);

				// 再插入
				foreach(WF_ObjectAuth webObjectAuth in objs ) {
					// Each item is inserted with its own ObjID; after the delete above, the stored
					// rows for objs.ObjID come only from this loop, and an empty collection leaves
					// none.
					this.GetInsertCmd().Parameters[cObjID_Parm].Value = webObjectAuth.ObjID;
					this.GetInsertCmd().Parameters[cAuthID_Parm].Value = webObjectAuth.AuthID;

					this.GetInsertCmd().ExecuteNonQuery();
				}
				base.Transaction.Commit();
			} catch (Exception err) {
				// A failed delete or insert rolls back through the wrapper, and the exception is
				// rethrown to the caller.
				base.Transaction.RollBack();
				throw err;
			} finally {
				base.Transaction.Close();
			}
		}
		
		/// <summary>
		/// 删除数据
		/// </summary>
		/// <param name="objid"></param>
		public void Delete(string objid) {
			
			base.Transaction.Open();
			base.Transaction.Begin(IsolationLevel.Serializable);
			try {
					// Deletes all rows for objid in its own Open, Begin and Commit cycle; Update
					// calls this while its own transaction on the same wrapper is open.
					this.GetDeleteCmd().Parameters[cObjID_Parm].Value = objid;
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
