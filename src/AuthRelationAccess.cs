/*
 * Reads and writes rows of the BG_AuthRelation table and maps each row to an AuthRelation object.
 * Each SQL command is built lazily by a GetXxxCmd helper from the shared Transaction wrapper and
 * cached in a field. It is rebuilt when it has no transaction but the wrapper now has one, so
 * cached commands join an active transaction. Public methods open the wrapper, run their commands
 * and close it in finally. Writing methods also begin a serializable transaction, commit on
 * success, and roll back before rethrowing on any exception. Rows are identified by a GUID
 * cRelAuthID and kept in display order by iOrder.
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
	/// Data access for BG_AuthRelation. It uses the inherited Transaction wrapper to open
	/// connections, create commands and manage transactions.
	/// </summary>
	public class AuthRelationAccess:AccessBase
	{
        #region Command Parameters
        /// <summary>
        /// Parameter names are used both inside the SQL text and as keys into each command's
        /// Parameters collection, so the two must stay identical.
        /// </summary>
        private const string cRelAuthID_Parm = "@cRelAuthID";
        private const string cRelAuthName_Parm = "@cRelAuthName";
        private const string cRelAuthKey1_Parm = "@cRelAuthKey1";
        private const string cRelAuthKey2_Parm = "@cRelAuthKey2";
        private const string cRelAuthKey3_Parm = "@cRelAuthKey3";
        private const string cRelAuthKey4_Parm = "@cRelAuthKey4";
        private const string bBudgetMaking_Parm = "@bBudgetMaking";
        private const string bBudgetControl_Parm = "@bBudgetControl";
        private const string iOrder_Parm = "@iOrder";
        private const string iCount_Parm = "@iCount";
        #endregion

        #region Fields 
        /// <summary>
        /// Column names that BindAuthRelation reads from a data reader; each must match a column
        /// selected by the load commands.
        /// </summary>
        private const string cRelAuthID_Field = "cRelAuthID";
        private const string cRelAuthName_Field = "cRelAuthName";
        private const string cRelAuthKey1_Field = "cRelAuthKey1";
        private const string cRelAuthKey2_Field = "cRelAuthKey2";
        private const string cRelAuthKey3_Field = "cRelAuthKey3";
        private const string cRelAuthKey4_Field = "cRelAuthKey4";
        private const string bBudgetMaking_Field = "bBudgetMaking";
        private const string bBudgetControl_Field = "bBudgetControl";
        private const string iOrder_Field = "iOrder";
        private const string iCount_Field = "iCount";
        #endregion

        /// <summary>
        /// Cached commands are null until first use and are then reused by later calls on the same
        /// instance.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByRelAuthIDCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteByRelAuthIDCmd;
        private SqlCommand mUpdateCmd;
        
        public AuthRelationAccess(LoginData objLogin, TransactionWrapper objTrans):base(objLogin, objTrans)
        {
        }
        private SqlCommand GetLoadCmd()
        {
            // Because && binds tighter than ||, the command is rebuilt when it is null, or when it
            // has no transaction while the wrapper has one. For example, a command first built by
            // a plain read is rebuilt once UpdateAuthRelation has begun a transaction.
            if (mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                string sql = "select ";
                sql += "cRelAuthID,";
                sql += "cRelAuthName,";
                sql += "cRelAuthKey1,";
                sql += "cRelAuthKey2,";
                sql += "cRelAuthKey3,";
                sql += "cRelAuthKey4,";
                sql += "bBudgetMaking,";
                sql += "bBudgetControl,";
                sql += "iOrder,";
                sql += "iCount,";
                // Remove drops the trailing comma after iCount so the column list is valid before
                // the from clause; ordering by iOrder returns rows in display order.
                sql = sql.Remove(sql.Length - 1, 1) + " from BG_AuthRelation order by iOrder";
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                mLoadCmd.CommandText = sql;
            }
            return mLoadCmd;
        }
        private SqlCommand GetLoadCmd(string uid)
        {
            if (mLoadByRelAuthIDCmd == null || mLoadByRelAuthIDCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                string sql = "select ";
                sql += "cRelAuthID,";
                sql += "cRelAuthName,";
                sql += "cRelAuthKey1,";
                sql += "cRelAuthKey2,";
                sql += "cRelAuthKey3,";
                sql += "cRelAuthKey4,";
                sql += "bBudgetMaking,";
                sql += "bBudgetControl,";
                sql += "iOrder,";
                sql += "iCount,";
                sql = sql.Remove(sql.Length - 1, 1) + " from BG_AuthRelation where cRelAuthID=@cRelAuthID";
                mLoadByRelAuthIDCmd = Transaction.NewCommand();
                mLoadByRelAuthIDCmd.CommandType = CommandType.Text;
                mLoadByRelAuthIDCmd.CommandText = sql;
                // The parameter is declared only when the command is built; its value is set on
                // every call below.
                mLoadByRelAuthIDCmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
            }
            // new Guid throws a FormatException when uid is not a GUID string, and an
            // ArgumentNullException when it is null.
            mLoadByRelAuthIDCmd.Parameters[cRelAuthID_Parm].Value = new Guid(uid);
            return mLoadByRelAuthIDCmd;
        }
        private SqlCommand GetInsertCmd()
        {
            // cRelAuthID is not in the column list, so its value comes from the table definition
            // and not from this code.
            if (mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                string sql = "insert into BG_AuthRelation(";
                sql += "cRelAuthName,";
                sql += "cRelAuthKey1,";
                sql += "cRelAuthKey2,";
                sql += "cRelAuthKey3,";
                sql += "cRelAuthKey4,";
                sql += "bBudgetMaking,";
                sql += "bBudgetControl,";
                sql += "iOrder,";
                sql += "iCount,";
                sql = sql.Remove(sql.Length - 1, 1) + ") values(";
                sql += "@cRelAuthName,";
                sql += "@cRelAuthKey1,";
                sql += "@cRelAuthKey2,";
                sql += "@cRelAuthKey3,";
                sql += "@cRelAuthKey4,";
                sql += "@bBudgetMaking,";
                sql += "@bBudgetControl,";
                sql += "@iOrder,";
                sql += "@iCount,";
                sql = sql.Remove(sql.Length - 1, 1) + ")";
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                mInsertCmd.CommandText = sql;
                mInsertCmd.Parameters.Add(cRelAuthName_Parm, SqlDbType.NVarChar, 500);
                mInsertCmd.Parameters.Add(cRelAuthKey1_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cRelAuthKey2_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cRelAuthKey3_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cRelAuthKey4_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(bBudgetMaking_Parm, SqlDbType.Bit, 1);
                mInsertCmd.Parameters.Add(bBudgetControl_Parm, SqlDbType.Bit, 1);
                mInsertCmd.Parameters.Add(iOrder_Parm, SqlDbType.Int, 4);
                mInsertCmd.Parameters.Add(iCount_Parm, SqlDbType.Int, 4);
            }
            return mInsertCmd;
        }
        /// <summary>
        /// Only the parameter is declared here; DelAuthRelation sets its value before executing.
        /// </summary>
        private SqlCommand GetDeleteByRelAuthIDCmd()
        {
            if (mDeleteByRelAuthIDCmd == null || mDeleteByRelAuthIDCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mDeleteByRelAuthIDCmd = Transaction.NewCommand();
                mDeleteByRelAuthIDCmd.CommandType = CommandType.Text;
                mDeleteByRelAuthIDCmd.CommandText = "Delete from BG_AuthRelation where cRelAuthID=@cRelAuthID";
                mDeleteByRelAuthIDCmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
            }
            return mDeleteByRelAuthIDCmd;
        }
        private SqlCommand GetUpdateCmd()
        {
            // Overwrites every column except the key for the row matched by cRelAuthID; an ID that
            // matches no row changes nothing and raises no error here.
            if (mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                string sql = "UPdate BG_AuthRelation set ";
                sql += "cRelAuthName=@cRelAuthName,";
                sql += "cRelAuthKey1=@cRelAuthKey1,";
                sql += "cRelAuthKey2=@cRelAuthKey2,";
                sql += "cRelAuthKey3=@cRelAuthKey3,";
                sql += "cRelAuthKey4=@cRelAuthKey4,";
                sql += "bBudgetMaking=@bBudgetMaking,";
                sql += "bBudgetControl=@bBudgetControl,";
                sql += "iOrder=@iOrder,";
                sql += "iCount=@iCount,";
                sql = sql.Remove(sql.Length - 1, 1) + " where cRelAuthID=@cRelAuthID";
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;
                mUpdateCmd.CommandText = sql;
                mUpdateCmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
                mUpdateCmd.Parameters.Add(cRelAuthName_Parm, SqlDbType.NVarChar, 500);
                mUpdateCmd.Parameters.Add(cRelAuthKey1_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cRelAuthKey2_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cRelAuthKey3_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cRelAuthKey4_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(bBudgetMaking_Parm, SqlDbType.Bit, 1);
                mUpdateCmd.Parameters.Add(bBudgetControl_Parm, SqlDbType.Bit, 1);
                mUpdateCmd.Parameters.Add(iOrder_Parm, SqlDbType.Int, 4);
                mUpdateCmd.Parameters.Add(iCount_Parm, SqlDbType.Int, 4);
            }
            return mUpdateCmd;
        }

        #region Common
        /// <summary>
        /// Converts the reader's current row. The GUID becomes its string form, and a DBNull text
        /// column becomes an empty string. A DBNull in a bit or int column makes Convert throw
        /// InvalidCastException.
        /// </summary>
        private AuthRelation BindAuthRelation(SqlDataReader dr)
        {
            AuthRelation objetAuthRelation = new AuthRelation();
            objetAuthRelation.RelAuthID = Convert.ToString(dr[cRelAuthID_Field]);
            objetAuthRelation.RelAuthName = Convert.ToString(dr[cRelAuthName_Field]);
            objetAuthRelation.RelAuthKey1 = Convert.ToString(dr[cRelAuthKey1_Field]);
            objetAuthRelation.RelAuthKey2 = Convert.ToString(dr[cRelAuthKey2_Field]);
            objetAuthRelation.RelAuthKey3 = Convert.ToString(dr[cRelAuthKey3_Field]);
            objetAuthRelation.RelAuthKey4 = Convert.ToString(dr[cRelAuthKey4_Field]);
            objetAuthRelation.BudgetControl = Convert.ToBoolean(dr[bBudgetControl_Field]);
            objetAuthRelation.BudgetMaking = Convert.ToBoolean(dr[bBudgetMaking_Field]);
            objetAuthRelation.Order = Convert.ToInt32(dr[iOrder_Field]);
            objetAuthRelation.Count = Convert.ToInt32(dr[iCount_Field]);

            return objetAuthRelation;
        }
        #endregion

        #region Public Domain Object Access Method
        /// <summary>
        /// Returns every row in iOrder order, or an empty list for an empty table.
        /// UpdateAuthRelation and GetAllAuthKeys call it while the wrapper is already open, so its
        /// Open and Close run inside theirs.
        /// </summary>
        public ArrayList GetAuthRelations()
        {
            ArrayList list = new ArrayList();

            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    AuthRelation objetAuthRelation = this.BindAuthRelation(dr);

                    list.Add(objetAuthRelation);
                }
                dr.Close();
                return list;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Returns the one row whose cRelAuthID equals relAuthID, which must parse as a GUID.
        /// DelAuthRelation relies on the exception raised for a missing row to abort the delete.
        /// </summary>
        public AuthRelation GetAuthRelation(string relAuthID)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(relAuthID).ExecuteReader();
                if (dr.Read())
                {
                    AuthRelation objetAuthRelation = this.BindAuthRelation(dr);
                    dr.Close();
                    return objetAuthRelation;
                }
                dr.Close();
                // This throw is inside the try, so the catch below rethrows it and the finally
                // still closes the wrapper.
                throw new Exception("该受控对象不存在！");
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Maps each row's name to its four keys joined with "&lt;&gt;". For example, keys "A",
        /// "B", "" and "" give "A&lt;&gt;&lt;&gt;B&lt;&gt;&lt;&gt;&lt;&gt;"… more precisely
        /// "A&lt;&gt;B&lt;&gt;&lt;&gt;". Hashtable.Add throws ArgumentException when two rows share
        /// a name.
        /// </summary>
        public Hashtable GetAllAuthKeys()
        {
            Hashtable ht = new Hashtable();
            ArrayList relAuths = GetAuthRelations();
            foreach (AuthRelation auth in relAuths){
                string key = auth.RelAuthKey1 + 
                             "<>" + auth.RelAuthKey2 + "<>" + 
                             auth.RelAuthKey3 + "<>" + auth.RelAuthKey4;
                ht.Add(auth.RelAuthName, key);
            }
            return ht;		
            
        }
        /// <summary>
        /// Saves a batch in one serializable transaction. Items with a non-empty RelAuthID update
        /// their row. Items with an empty RelAuthID are inserted after a duplicate check on their
        /// four keys. Returns true or throws, and any exception undoes the whole batch.
        /// </summary>
        public bool UpdateAuthRelation(ArrayList relAuths)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // The composition keys of existing rows are collected first. Contains skips
                // repeats among them, so Add never throws on data already stored.
                Hashtable ht = new Hashtable();
                ArrayList oldRelAuths = GetAuthRelations();
                foreach (AuthRelation oldauth in oldRelAuths)
                {
                    string key = oldauth.RelAuthKey1 + 
                        "<>" + oldauth.RelAuthKey2 + "<>" + 
                        oldauth.RelAuthKey3 + "<>" + oldauth.RelAuthKey4;
                    if (!ht.Contains(key))
                        ht.Add(key,oldauth);
                }
                foreach (AuthRelation auth in relAuths)
                {
                    // An empty RelAuthID marks an item as new. Updated items are not checked
                    // against the composition keys.
                    if (auth.RelAuthID != "")
                    {
                        // Each GetUpdateCmd call returns the same cached command. The first call
                        // inside this transaction builds it bound to the transaction.
                        GetUpdateCmd().Parameters[cRelAuthID_Parm].Value = new Guid(auth.RelAuthID);
                        GetUpdateCmd().Parameters[cRelAuthName_Parm].Value = auth.RelAuthName;
                        GetUpdateCmd().Parameters[cRelAuthKey1_Parm].Value = auth.RelAuthKey1;
                        GetUpdateCmd().Parameters[cRelAuthKey2_Parm].Value = auth.RelAuthKey2;
                        GetUpdateCmd().Parameters[cRelAuthKey3_Parm].Value = auth.RelAuthKey3;
                        GetUpdateCmd().Parameters[cRelAuthKey4_Parm].Value = auth.RelAuthKey4;
                        GetUpdateCmd().Parameters[bBudgetMaking_Parm].Value = auth.BudgetMaking;
                        GetUpdateCmd().Parameters[bBudgetControl_Parm].Value = auth.BudgetControl;
                        GetUpdateCmd().Parameters[iOrder_Parm].Value = auth.Order;
                        GetUpdateCmd().Parameters[iCount_Parm].Value = auth.Count;
                        GetUpdateCmd().ExecuteNonQuery();                        
                    }
                    else
                    {
                        string key = auth.RelAuthKey1 +
                            "<>" + auth.RelAuthKey2 + "<>" +
                            auth.RelAuthKey3 + "<>" + auth.RelAuthKey4;
                        // Example: an existing row has keys "A", "B", "" and "", and a new item
                        // has the same four keys. That item throws, naming its RelAuthName, and
                        // earlier updates in the batch roll back as well.
                        if (ht.Contains(key))
                        {
                            throw new Exception("受控对象(" + auth.RelAuthName + ")的构成存在重复！");
                        }
                        // Adding the new key means two new items with the same keys in one batch
                        // are also rejected.
                        ht.Add(key,auth);
                        GetInsertCmd().Parameters[cRelAuthName_Parm].Value = auth.RelAuthName;
                        GetInsertCmd().Parameters[cRelAuthKey1_Parm].Value = auth.RelAuthKey1;
                        GetInsertCmd().Parameters[cRelAuthKey2_Parm].Value = auth.RelAuthKey2;
                        GetInsertCmd().Parameters[cRelAuthKey3_Parm].Value = auth.RelAuthKey3;
                        GetInsertCmd().Parameters[cRelAuthKey4_Parm].Value = auth.RelAuthKey4;
                        GetInsertCmd().Parameters[bBudgetMaking_Parm].Value = auth.BudgetMaking;
                        GetInsertCmd().Parameters[bBudgetControl_Parm].Value = auth.BudgetControl;
                        GetInsertCmd().Parameters[iOrder_Parm].Value = auth.Order;
                        GetInsertCmd().Parameters[iCount_Parm].Value = auth.Count;
                        GetInsertCmd().ExecuteNonQuery();
                    }
                }
                // Commit happens only after every item has been written.
                Transaction.Commit();
				return true;
            } 
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally 
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Sets iOrder for each row in ht, which maps cRelAuthID strings to new order values. Each
        /// key gets its own new command in one serializable transaction. A non-string key makes the
        /// cast throw InvalidCastException, and the whole update rolls back.
        /// </summary>
        public void UpdateOrders(Hashtable ht)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                foreach (object key in ht.Keys)
                {
                    string strKey = (string)key;
                    string sql = "update BG_AuthRelation set iOrder =" + iOrder_Parm + 
                                " where cRelAuthID=" + cRelAuthID_Parm;
                    SqlCommand cmd = Transaction.NewCommand();
                    cmd.CommandText = sql;
                    // AddWithValue infers the SQL type from the boxed order value.
                    cmd.Parameters.AddWithValue(iOrder_Parm, ht[strKey]);
                    // The ID is sent as NVarChar. SQL Server converts it to uniqueidentifier for
                    // the comparison, and a string that is not a GUID raises a conversion error.
                    cmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.NVarChar, 40).Value = strKey;
                    cmd.ExecuteNonQuery();
                }
                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Renumbers iOrder to 1..n in current iOrder order, closing gaps. For example, orders 2, 5
        /// and 9 become 1, 2 and 3. Rows with equal iOrder get consecutive numbers in whatever
        /// order the cursor returns them.
        /// </summary>
        public void RegulateOrders()
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // The row count is read once before the loop. The loop therefore fetches exactly
                // that many rows, and each fetched row gets the next number.
                string sql = 
                    " declare torder_cursor cursor " + 
                    " for    select cRelAuthID from  BG_AuthRelation order by iOrder" + 
                    " open torder_cursor  declare @cRelAuthID uniqueidentifier " + 
                    " declare @order int,@count int " + 
                    " set @count=(select count(*) from BG_AuthRelation) " + 
                    " set @order=1 " +
                    " while (@count>0) " + 
                    " begin " + 
                    "     FETCH NEXT FROM torder_cursor INTO @cRelAuthID " + 
                    "     update BG_AuthRelation set iOrder=@order where cRelAuthID=@cRelAuthID " + 
                    "     set @order=@order+1 " + 
                    "     set @count=@count-1 " + 
                    " end " + 
                    " CLOSE torder_cursor  DEALLOCATE torder_cursor";

                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

		
		/// <summary>
		/// 删除受控对象。
		/// </summary>
		public bool DelAuthRelation(string authRelID)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // Reads the row's order first, so a missing ID throws and rolls back before
                // anything changes. Rows after it then shift down by one. For example, deleting
                // order 3 of 1..5 turns 4 and 5 into 3 and 4.
                int iOrder = this.GetAuthRelation(authRelID).Order;
                // iOrder is an int read from the database, and its text is placed directly into
                // the SQL.
                string sql = "update BG_AuthRelation set iOrder=iOrder-1 where iOrder>" + iOrder.ToString();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                GetDeleteByRelAuthIDCmd().Parameters[cRelAuthID_Parm].Value = new Guid(authRelID);
                // If no row was deleted, AppException is thrown and the order shift above is
                // rolled back with it.
                if (this.GetDeleteByRelAuthIDCmd().ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete");
                }
                Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

		#endregion
	}
}
