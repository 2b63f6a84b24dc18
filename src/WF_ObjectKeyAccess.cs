//----------------------------------------------------------------------
// 文件名:        WF_ObjectKeyAccess.cs
// 描述:        提供WF_ObjectKey对象的数据访问
//----------------------------------------------------------------------
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Keeps the list of cKey values for each cObjID in BG_WF_ObjectKey.
	/// </summary>
	public class WF_ObjectKeyAccess : AccessBase
	{
		#region 常量定义
		// 参数名称
		private const string cObjID_Parm = "@cObjID";
		private const string cKey_Parm = "@cKey";

		// 栏位名称
		private const string cObjID_Field = "cObjID";
		private const string cKey_Field = "cKey";
		private const string iIndex_Field = "iIndex";
		private const string tStamp_Field = "tStamp";
		#endregion
	
		#region 成员变量
		/// <summary>
		/// Each field caches the command its getter builds, and the getter reuses it on later
		/// calls.
		/// </summary>
		private SqlCommand mLoadCmd = null;
		private SqlCommand mLoadByObjIDCmd = null;
		private SqlCommand mInsertCmd = null;
		private SqlCommand mDeleteCmd = null;
		private SqlCommand mUpdateCmd = null;

		// 取Load语句SqlCommand对象
		private SqlCommand GetLoadCmd()
		{
            // Because && binds tighter than ||, the command is rebuilt when it is null, or when it
            // has no transaction while a SQL transaction exists.
            if (this.mLoadCmd == null || this.mLoadCmd.Transaction == null
                && this.Transaction.IsSqlTransactionExist == true)
			{
                this.mLoadCmd = this.Transaction.NewCommand();
                this.mLoadCmd.CommandType = CommandType.Text;
				String strSQL = "SELECT ";
				strSQL += cObjID_Field + ",";
				strSQL += cKey_Field + ",";
				strSQL += iIndex_Field + ",";
				// tStamp is returned as text, using the same money and style 2 conversion as
				// WF_ActivityAccess.
				strSQL += "CONVERT(nvarchar, CONVERT(money, " + tStamp_Field + "), 2) AS " + tStamp_Field + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				strSQL += " FROM BG_WF_ObjectKey ORDER BY cObjID";

                this.mLoadCmd.CommandText = strSQL;
            }
			return this.mLoadCmd;
		}

		// 取Load语句SqlCommand对象
		private SqlCommand GetLoadCmd(string objid)
		{
            if (this.mLoadByObjIDCmd == null || this.mLoadByObjIDCmd.Transaction == null
                && this.Transaction.IsSqlTransactionExist == true)
			{
				String strSQL = "SELECT ";
				strSQL += cObjID_Field + ",";
				strSQL += cKey_Field + ",";
				strSQL += iIndex_Field + ",";
				strSQL += "CONVERT(nvarchar, CONVERT(money, " + tStamp_Field + "), 2) AS " + tStamp_Field + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
                // Rows for one object come back ordered by iIndex, which sets the order of the
                // returned collection.
                strSQL += " FROM BG_WF_ObjectKey WHERE " + cObjID_Field + " = "
                    + cObjID_Parm + " ORDER BY iIndex";
                mLoadByObjIDCmd = this.Transaction.NewCommand();
                mLoadByObjIDCmd.CommandType = CommandType.Text;
                mLoadByObjIDCmd.CommandText = strSQL;
                // Every command here sizes the object ID at 10 characters and the key at 20.
                mLoadByObjIDCmd.Parameters.Add(cObjID_Parm, SqlDbType.NVarChar, 10);
			}

            this.mLoadByObjIDCmd.Parameters[cObjID_Parm].Value = objid;

			return this.mLoadByObjIDCmd; 
		}
        
		// 取Insert语句SqlCommand对象
		private SqlCommand GetInsertCmd()
		{
            if (this.mInsertCmd == null || this.mInsertCmd.Transaction == null
                && this.Transaction.IsSqlTransactionExist == true)
			{
                this.mInsertCmd = this.Transaction.NewCommand();
                this.mInsertCmd.CommandType = CommandType.Text;
				// Only cObjID and cKey are inserted; iIndex is not written, so the value read back
				// for it comes from the table.
				String strSQL = "INSERT INTO BG_WF_ObjectKey(";
				strSQL += cObjID_Field + ",";
				strSQL += cKey_Field + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				strSQL += ") VALUES(";
				strSQL += cObjID_Parm + ",";
				strSQL += cKey_Parm + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				strSQL += ")";
                this.mInsertCmd.CommandText = strSQL;
                this.mInsertCmd.Parameters.Add(cObjID_Parm, SqlDbType.NVarChar, 10);
                this.mInsertCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
            }
			return this.mInsertCmd;
		}

		// 取Delete语句SqlCommand对象
		private SqlCommand GetDeleteCmd()
		{
            if (this.mDeleteCmd == null || this.mDeleteCmd.Transaction == null
                && this.Transaction.IsSqlTransactionExist == true)
			{
                this.mDeleteCmd = this.Transaction.NewCommand();
                this.mDeleteCmd.CommandType = CommandType.Text;
                this.mDeleteCmd.CommandText = "DELETE FROM BG_WF_ObjectKey WHERE "
                    + cObjID_Field + " = " + cObjID_Parm;
                this.mDeleteCmd.Parameters.Add(cObjID_Parm, SqlDbType.NVarChar, 10);
            }
			return this.mDeleteCmd;
		}
		
		// 取Update语句SqlCommand对象
		private SqlCommand GetUpdateCmd()
		{
            if (this.mUpdateCmd == null || this.mUpdateCmd.Transaction == null
                && this.Transaction.IsSqlTransactionExist == true)
			{
                this.mUpdateCmd = this.Transaction.NewCommand();
                this.mUpdateCmd.CommandType = CommandType.Text;
				// Sets cKey on every row with the given cObjID, since cObjID is the only WHERE
				// condition.
				String strSQL = "UPDATE BG_WF_ObjectKey SET ";
				strSQL += cKey_Field + " = " + cKey_Parm + ",";
				strSQL = strSQL.Remove(strSQL.Length - 1, 1);
				strSQL += " WHERE " + cObjID_Field + " = " + cObjID_Parm ;
                this.mUpdateCmd.CommandText = strSQL;
                this.mUpdateCmd.Parameters.Add(cObjID_Parm, SqlDbType.NVarChar, 10);
                this.mUpdateCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
            }
			return this.mUpdateCmd;
		}
		#endregion

		#region 构造过程
		public WF_ObjectKeyAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
		{
		}

		#endregion
		
		#region 成员函数
		// 读取数据状态
		private WF_ObjectKey BindWF_ObjectKey(SqlDataReader dr)
		{
            WF_ObjectKey objWF_ObjectKey = new WF_ObjectKey();
			objWF_ObjectKey.ObjID = Convert.ToString(dr[cObjID_Field]);
			objWF_ObjectKey.Key = Convert.ToString(dr[cKey_Field]);
			objWF_ObjectKey.Index = Convert.ToInt32(dr[iIndex_Field]);
			objWF_ObjectKey.Stamp = Convert.ToString(dr[tStamp_Field]);
			return objWF_ObjectKey;
		}

		public WF_ObjectKeyCollection GetWF_ObjectKeys(string objID)
		{
			try
			{
                this.Transaction.Open();
                // The collection keeps objID so that Update can later delete that object's stored
                // rows.
                WF_ObjectKeyCollection objs = new WF_ObjectKeyCollection(objID);
				SqlDataReader dr = GetLoadCmd(objID).ExecuteReader();
				while (dr.Read()) 
				{
                    objs.Add(BindWF_ObjectKey(dr));
               }
				dr.Close();
               return objs;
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

		/// <summary>
		/// Replaces an object's whole key list. All stored rows for objs.ObjID are deleted, then
		/// each item is inserted in collection order. An empty collection just clears the object.
		/// </summary>
		public void Update(WF_ObjectKeyCollection objs)
		{
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
			{
                // Runs before the inserts so that no old key is kept; Delete works through the
                // same Transaction object.
                Delete(objs.ObjID);
                foreach (WF_ObjectKey obj in objs)
				{
                    // Each row is inserted with its own obj.ObjID, not objs.ObjID.
                    GetInsertCmd().Parameters[cObjID_Parm].Value = obj.ObjID;
                    GetInsertCmd().Parameters[cKey_Parm].Value = obj.Key;
                    GetInsertCmd().ExecuteNonQuery();
                }
                this.Transaction.Commit();
            }
			catch(Exception ex)
			{

                // Any failure during the delete or the inserts rolls back and is rethrown.
                this.Transaction.RollBack();
				throw ex;
            }
            finally
			{
                this.Transaction.Close();
            }
        }

		public void Delete(string objid)
		{

            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
			{
                GetDeleteCmd().Parameters[cObjID_Parm].Value = objid;
                // Unlike WF_ActivityAccess.Delete, zero affected rows is not an error, so deleting
                // an object that has no keys succeeds.
                GetDeleteCmd().ExecuteNonQuery();
                this.Transaction.Commit();
            }
			catch(Exception ex)
			{
                this.Transaction.RollBack();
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
