/*
 * Reads and writes the rows of BG_CtrlVersion through the TransactionWrapper held by AccessBase,
 * and every command binds the version code as an nvarchar of length 6. Each command is built once
 * and kept in a field. It is rebuilt when it was made without a transaction and the wrapper now
 * reports one. Reads return CtrlVersion objects whose Stamp holds the row stamp as text. Update
 * compares those stamps with the stored rows and then chooses, per object, between an update and
 * an insert. Every public method opens the wrapper and closes it in finally, and writes also begin
 * a serializable transaction that is committed or rolled back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// An instance keeps its built commands, so it belongs to the TransactionWrapper passed to its
    /// constructor and should not be shared across wrappers.
    /// </summary>
    public class CtrlVersionAccess : AccessBase
    {
        private const string cVersionCode_Parm = "@cVersionCode";

        /// <summary>
        /// Column names read back by BindCtrlVersion; tStamp is the alias given to the converted
        /// stamp in both selects, not the raw column.
        /// </summary>
        private const string cVersionCode_Field = "cVersionCode";
        private const string tStamp_Field = "tStamp";
        private SqlCommand mLoadCmd;
        /// <summary>
        /// Returns the cached select of all rows ordered by code. It is rebuilt when it is null, or
        /// when it was made with no transaction while the wrapper now reports one, so a command
        /// made before Begin is replaced by one from NewCommand made after it.
        /// </summary>
        private SqlCommand GetLoadCmd()
        {
            if (mLoadCmd == null || (mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = System.Data.CommandType.Text;

                string cmdText = "select ";

                cmdText += "cVersionCode,";
                // The stamp is converted to money and then to nvarchar with style 2, which gives
                // plain digits with four decimals. The result is a string that ValidityData
                // compares for equality.
                cmdText += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";

 
                // Every column piece ends with a comma, and Remove drops the last one before the
                // from clause: "select cVersionCode,... AS tStamp," becomes "select
                // cVersionCode,... AS tStamp from BG_CtrlVersion order by cVersionCode".
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_CtrlVersion order by cVersionCode";
                mLoadCmd.CommandText = cmdText;
                
            }
            return mLoadCmd;
        }

        private SqlCommand mLoadByVersionCodeCmd;
        /// <summary>
        /// Same select filtered to one code. The parameter is added only when the command is built,
        /// but its value is set on every call, so a reused command still gets the code just passed.
        /// </summary>
        private SqlCommand GetLoadCmd(string versioncode)
        {
            if (mLoadByVersionCodeCmd == null || (mLoadByVersionCodeCmd!= null && mLoadByVersionCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                string cmdText = "select ";
 
                cmdText += "cVersionCode,";
                cmdText += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";

                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_CtrlVersion where cVersionCode=@cVersionCode order by cVersionCode";

                mLoadByVersionCodeCmd = Transaction.NewCommand();
mLoadByVersionCodeCmd.CommandType = System.Data.CommandType.Text;
                mLoadByVersionCodeCmd.CommandText = cmdText;
                
                mLoadByVersionCodeCmd.Parameters.Add(cVersionCode_Parm, System.Data.SqlDbType.NVarChar, 6);
            }
            mLoadByVersionCodeCmd.Parameters[cVersionCode_Parm].Value = versioncode;
            return mLoadByVersionCodeCmd;
        }

        private SqlCommand mInsertCmd;
        /// <summary>
        /// The insert lists only cVersionCode, so no other column is given a value by this command.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if (mInsertCmd == null || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = System.Data.CommandType.Text;

                string cmdText = "insert into BG_CtrlVersion(";
                cmdText += "cVersionCode,";

                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ") values(";

                cmdText += "@cVersionCode,";

                // After both Remove calls the text is "insert into BG_CtrlVersion(cVersionCode)
                // values(@cVersionCode)".
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ")";

                mInsertCmd.CommandText = cmdText;

                mInsertCmd.Parameters.Add(cVersionCode_Parm, System.Data.SqlDbType.NVarChar, 6);
            }
            return mInsertCmd;
        }

        private SqlCommand mDeleteCmd;
        /// <summary>
        /// Deletes one row by code. Delete(string) sets the parameter value before each run.
        /// </summary>
        private SqlCommand GetDeleteCmd()
        {
            if (mDeleteCmd == null || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = System.Data.CommandType.Text;

                mDeleteCmd.CommandText = "Delete from BG_CtrlVersion where cVersionCode=@cVersionCode";

                mDeleteCmd.Parameters.Add(cVersionCode_Parm, System.Data.SqlDbType.NVarChar, 6);
            }
            return mDeleteCmd;
        }
        private SqlCommand mDeleteAllCmd;
        /// <summary>
        /// Deletes every row of the table. It takes no parameters and is used only by Delete().
        /// </summary>
        private SqlCommand GetDeleteAllCmd()
        {
            if (mDeleteAllCmd == null || (mDeleteAllCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mDeleteAllCmd = Transaction.NewCommand();
                mDeleteAllCmd.CommandType = System.Data.CommandType.Text;

                mDeleteAllCmd.CommandText = "Delete from BG_CtrlVersion";

            }
            return mDeleteAllCmd;
        }
        private SqlCommand mUpdateCmd;
        private SqlCommand GetUpdateCmd()
        {
            if (mUpdateCmd == null || (mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = System.Data.CommandType.Text;

                string cmdText = "UPdate BG_CtrlVersion set ";
                cmdText += "cVersionCode=@cVersionCode,";
                // The code is the only column, so it is set to itself: the row is written again
                // and its stamp moves on.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " where cVersionCode=@cVersionCode";

                mUpdateCmd.CommandText = cmdText;

                mUpdateCmd.Parameters.Add(cVersionCode_Parm, System.Data.SqlDbType.NVarChar, 6);
            }
            return mUpdateCmd;
        }

        public CtrlVersionAccess(LoginData objLogin, TransactionWrapper objTrans)
            :base(objLogin,objTrans)
        {
        }

        /// <summary>
        /// Maps the current reader row. Both columns go through Convert.ToString, so a database
        /// null becomes an empty string, and an empty Stamp is what ValidityData treats as a new
        /// row.
        /// </summary>
        private CtrlVersion BindCtrlVersion(SqlDataReader dr)
        {
            CtrlVersion objctrlversion = new CtrlVersion();
            objctrlversion.VersionCode = Convert.ToString(dr[cVersionCode_Field]);
            objctrlversion.Stamp = Convert.ToString(dr[tStamp_Field]);
            return objctrlversion;
        }

        /// <summary>
        /// Returns the row with the given code, or null when the query yields none. The reader is
        /// closed on both paths before the method returns, and the wrapper is closed in finally.
        /// </summary>
        public CtrlVersion GetCtrlVersion(string versioncode)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(versioncode).ExecuteReader();
                if (dr.Read())
                {
                    CtrlVersion objctrlversion = BindCtrlVersion(dr);
                    dr.Close();
                    return objctrlversion;
                }
                dr.Close();
                return null;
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
        /// Runs the same query as GetCtrlVersion but only checks whether any row came back, without
        /// binding it.
        /// </summary>
        public bool Contains(string versioncode)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(versioncode).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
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
        /// Reports whether any other code starts with the given one. For "01", a stored "0101"
        /// counts, while "01" itself and "02" do not. The command is built fresh on each call
        /// rather than cached.
        /// </summary>
        public bool IsHasChild(string versioncode)
        {
            Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select count(*) iCount from BG_CtrlVersion where cVersionCode like @cVersionCode+'%' and cVersionCode <> @cVersionCode";

                cmd.Parameters.Add(cVersionCode_Parm, System.Data.SqlDbType.NVarChar, 6);

                cmd.Parameters[cVersionCode_Parm].Value = versioncode;

                if (Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                {
                    return true;
                }
                return false;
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
        /// Returns all rows ordered by code, and an empty collection when the table has none.
        /// </summary>
        public CtrlVersionCollection  GetCtrlVersions()
        {
            Transaction.Open();
            try
            {                
                CtrlVersionCollection ctrlversionsList = new CtrlVersionCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    ctrlversionsList.Add(BindCtrlVersion(dr));
                }
                dr.Close();
                return ctrlversionsList;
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
        /// Checks stamps before Update writes anything. With exactly one object only that code is
        /// loaded; with any other count the whole table is loaded. The collection is then looked up
        /// by version code. The method returns true or throws, and it may change the incoming
        /// objects.
        /// </summary>
        private bool ValidityData(CtrlVersionCollection objs)
        {
            CtrlVersionCollection oldobjs = new CtrlVersionCollection();
            if (objs.Count == 1)
            {
                foreach (CtrlVersion tCtrlVersion in objs)
                {
                    CtrlVersion ltemp = GetCtrlVersion(tCtrlVersion.VersionCode);
                    if (null != ltemp)
                        oldobjs.Add(ltemp);
                }
            }
            else
            {
                oldobjs = GetCtrlVersions();
            }
            foreach (CtrlVersion tCtrlVersion in objs)
            {
                // An empty Stamp marks a new row, so its code must not already be stored.
                if (tCtrlVersion.Stamp.ToString() == "")
                {
                    if (oldobjs.Contains(tCtrlVersion.VersionCode) == true)
                        throw new AppException("System.Err.Insert");
                }
                else if (oldobjs.Contains(tCtrlVersion.VersionCode) ==true)
                {
                    // A Stamp that differs from the stored one means the row changed after it was
                    // read. For example, "1234.0000" held against a stored "1240.0000" throws
                    // System.Err.Update.
                    if (tCtrlVersion.Stamp != oldobjs[tCtrlVersion.VersionCode].Stamp)
                        throw new AppException("System.Err.Update");
                }
                else
                {                    
                    // A stamped object whose code is no longer stored gets its Stamp cleared, so
                    // Update inserts it instead of updating a missing row.
                    tCtrlVersion.Stamp = "";
                }
            }
            return true;
        }

        /// <summary>
        /// ValidityData runs over the whole collection first, so a stamp conflict throws before any
        /// row is written. The checks and the writes share one serializable transaction, and a
        /// failure rolls back every row already written.
        /// </summary>
        public void Update(CtrlVersionCollection objs)
        {
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                ValidityData(objs);
                foreach (CtrlVersion objCtrlVersion in objs)
                {

                    // This is the Stamp as left by ValidityData, which may have blanked it to
                    // force an insert.
                    if (objCtrlVersion.Stamp != "")
                    {
                        GetUpdateCmd().Parameters[cVersionCode_Parm].Value = objCtrlVersion.VersionCode;

                        GetUpdateCmd().ExecuteNonQuery();                
                    }
                    else
                    {
                        GetInsertCmd().Parameters[cVersionCode_Parm].Value = objCtrlVersion.VersionCode;

                        GetInsertCmd().ExecuteNonQuery();
                    }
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
        /// Deletes one code inside its own transaction. A code with children is refused with
        /// System.Err.HasChild. A delete that affects no row, such as one for an unknown code,
        /// throws System.Err.Delete. Both cases roll back.
        /// </summary>
        public void Delete(string versioncode)
        {
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                if (IsHasChild(versioncode))
                    throw new AppException("System.Err.HasChild");

                GetDeleteCmd().Parameters[cVersionCode_Parm].Value = versioncode;
                if (GetDeleteCmd().ExecuteNonQuery() <= 0)
                    throw new AppException("System.Err.Delete");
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
        /// Deletes the whole table in its own transaction, with no child or row-count check, so an
        /// empty table is not an error.
        /// </summary>
        public void Delete()
        {
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                GetDeleteAllCmd().ExecuteNonQuery();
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
    }
}
