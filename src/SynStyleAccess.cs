/*
 * Reads and writes rows of the BG_SynStyle table through parameterized SQL commands that are
 * cached per instance and created from the transaction wrapper held by the base class. The load
 * methods open the wrapper, run a reader, map each row to a BO.SynStyle with BindSynStyle, and
 * close the wrapper again. Update and UpdateMast begin a serializable transaction and call
 * ValidityData first. They then pick insert or update for each object by whether its Stamp is
 * empty. Stamp is the row's tStamp column rendered as text, and it is compared to detect rows
 * changed since they were read. Each command getter rebuilds its command when the wrapper has a
 * SQL transaction that the cached command lacks.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Every public method opens the inherited Transaction wrapper on entry and closes it in a
    /// finally block, so callers never manage the connection themselves.
    /// </summary>
    public class SynStyleAccess : AccessBase
    {
        /// <summary>
        /// Parameter names appear both in the SQL text and as keys into each command's Parameters
        /// collection, so one constant drives both uses.
        /// </summary>
        private const string cSynCode_Parm = "@cSynCode";
        private const string cSynName_Parm = "@cSynName";
        private const string bSeason_Parm = "@bSeason";
        private const string bMonth_Parm = "@bMonth";
        private const string bAudit_Parm = "@bAudit";
        private const string iUnitCol_Parm = "@iUnitCol";
        private const string iUnitRow_Parm = "@iUnitRow";
        private const string iFile_Parm = "@iFile";

        /// <summary>
        /// Column names of BG_SynStyle; BindSynStyle also uses them as reader keys, so every select
        /// must return a column under each of these names, including iFile and tStamp.
        /// </summary>
        private const string cSynCode_Field = "cSynCode";
        private const string cSynName_Field = "cSynName";
        private const string bSeason_Field = "bSeason";
        private const string bMonth_Field = "bMonth";
        private const string bAudit_Field = "bAudit";
        private const string iUnitCol_Field = "iUnitCol";
        private const string iUnitRow_Field = "iUnitRow";
        private const string iFile_Field = "iFile";
        /// <summary>
        /// tStamp is only read by the selects; none of the insert or update commands here writes
        /// it.
        /// </summary>
        private const string tStamp_Field = "tStamp";

        #region "获得命令对象"

        /// <summary>
        /// Each command is built lazily by its getter and then reused; parameter values are
        /// overwritten before each execution, so until then a command still holds the values of the
        /// previous call.
        /// </summary>
        private SqlCommand mLoadCmd = null;
        private SqlCommand mLoadForAuditCmd = null;
        private SqlCommand mLoadBySynCodeCmd = null;
        private SqlCommand mInsertCmd = null;
        private SqlCommand mDeleteCmd = null;
        private SqlCommand mUpdateCmd = null;
        private SqlCommand mUpdateMastCmd = null;

        private SqlCommand GetLoadCmd()
        {
            // Rebuild when nothing is cached yet, or when the cached command was made without a
            // transaction but the wrapper now reports one; a command made inside a transaction is
            // kept as it is.
            if (mLoadCmd == null || (mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                this.mLoadCmd = this.Transaction.NewCommand();
                this.mLoadCmd.CommandType = CommandType.Text;

                string strCmd = "select ";
                strCmd += cSynCode_Field + ",";
                strCmd += cSynName_Field + ",";
                strCmd += bSeason_Field + ",";
                strCmd += bMonth_Field + ",";
                strCmd += bAudit_Field + ",";
                strCmd += iUnitCol_Field + ",";
                strCmd += iUnitRow_Field + ",";
                // List loads return an empty string in place of the image column, so BindSynStyle
                // leaves File unset and no file data is read for the list.
                strCmd += "'' as " + iFile_Field + ",";
                // tStamp is cast to money and then to nvarchar with style 2, giving the text that
                // ends up in Stamp and is compared in ValidityData.
                strCmd += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS " + tStamp_Field + ",";
                // Each column piece ends with a comma, and Remove drops the last one before the
                // FROM clause is appended; rows come back ordered by code.
                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + " from BG_SynStyle order by cSynCode";
                this.mLoadCmd.CommandText = strCmd;
            }

            return this.mLoadCmd;
        }

        private SqlCommand GetLoadCmdForAudit()
        {
            if (mLoadForAuditCmd == null || (mLoadForAuditCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                this.mLoadForAuditCmd = this.Transaction.NewCommand();
                this.mLoadForAuditCmd.CommandType = CommandType.Text;

                string strCmd = "select ";
                strCmd += cSynCode_Field + ",";
                strCmd += cSynName_Field + ",";
                strCmd += bSeason_Field + ",";
                strCmd += bMonth_Field + ",";
                strCmd += bAudit_Field + ",";
                strCmd += iUnitCol_Field + ",";
                strCmd += iUnitRow_Field + ",";
                strCmd += "'' as " + iFile_Field + ",";
                strCmd += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS " + tStamp_Field + ",";
                // Same columns as the full load, but only rows whose bAudit is 1 are returned.
                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + " from BG_SynStyle where bAudit = 1 order by cSynCode";
                this.mLoadForAuditCmd.CommandText = strCmd;
            }

            return this.mLoadForAuditCmd;
        }

        private SqlCommand GetLoadCmd(string syncode)
        {
            if (mLoadBySynCodeCmd == null || (mLoadBySynCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                string strCmd = "select ";
                strCmd += cSynCode_Field + ",";
                strCmd += cSynName_Field + ",";
                strCmd += bSeason_Field + ",";
                strCmd += bMonth_Field + ",";
                strCmd += bAudit_Field + ",";
                strCmd += iUnitCol_Field + ",";
                strCmd += iUnitRow_Field + ",";
                // Unlike the list loads, this query selects the stored iFile, so a single style
                // carries its file data.
                strCmd += iFile_Field + ",";
                strCmd += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS " + tStamp_Field + ",";
                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + " from BG_SynStyle where cSynCode=" + cSynCode_Parm + " order by cSynCode";

                this.mLoadBySynCodeCmd = this.Transaction.NewCommand();
                this.mLoadBySynCodeCmd.CommandType = CommandType.Text;
                this.mLoadBySynCodeCmd.CommandText = strCmd;
                this.mLoadBySynCodeCmd.Parameters.Add(cSynCode_Parm, SqlDbType.NVarChar, 20);
            }
            // The code is assigned on every call, outside the build block, so the reused command
            // always searches for the current argument.
            this.mLoadBySynCodeCmd.Parameters[cSynCode_Parm].Value = syncode;

            return this.mLoadBySynCodeCmd;
        }

        /// <summary>
        /// Inserts every column except tStamp; both Update and UpdateMast use it for objects whose
        /// Stamp is empty.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if (mInsertCmd == null || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                this.mInsertCmd = this.Transaction.NewCommand();
                this.mInsertCmd.CommandType = CommandType.Text;

                string strCmd = "insert into BG_SynStyle(";
                strCmd += cSynCode_Field + ",";
                strCmd += cSynName_Field + ",";
                strCmd += bSeason_Field + ",";
                strCmd += bMonth_Field + ",";
                strCmd += bAudit_Field + ",";
                strCmd += iUnitCol_Field + ",";
                strCmd += iUnitRow_Field + ",";
                strCmd += iFile_Field + ",";
                // Closes the column list and opens the VALUES list; the parameters follow the same
                // order as the columns above.
                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + ") values(";
                strCmd += cSynCode_Parm + ",";
                strCmd += cSynName_Parm + ",";
                strCmd += bSeason_Parm + ",";
                strCmd += bMonth_Parm + ",";
                strCmd += bAudit_Parm + ",";
                strCmd += iUnitCol_Parm + ",";
                strCmd += iUnitRow_Parm + ",";
                strCmd += iFile_Parm + ",";
                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + ")";

                this.mInsertCmd.CommandText = strCmd;
                // The sizes 20 and 50 are the declared lengths of the code and name parameters.
                this.mInsertCmd.Parameters.Add(cSynCode_Parm, SqlDbType.NVarChar, 20);
                this.mInsertCmd.Parameters.Add(cSynName_Parm, SqlDbType.NVarChar, 50);
                this.mInsertCmd.Parameters.Add(bSeason_Parm, SqlDbType.Bit);
                this.mInsertCmd.Parameters.Add(bMonth_Parm, SqlDbType.Bit);
                this.mInsertCmd.Parameters.Add(bAudit_Parm, SqlDbType.Bit);
                this.mInsertCmd.Parameters.Add(iUnitCol_Parm, SqlDbType.Int);
                this.mInsertCmd.Parameters.Add(iUnitRow_Parm, SqlDbType.Int);
                // The file goes to the database as image data. When File is unset, the stored
                // value is NULL.
                this.mInsertCmd.Parameters.Add(iFile_Parm, SqlDbType.Image);
            }
            return this.mInsertCmd;
        }

        private SqlCommand GetDeleteCmd()
        {
            if (mDeleteCmd == null || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                this.mDeleteCmd = this.Transaction.NewCommand();
                this.mDeleteCmd.CommandType = CommandType.Text;
                // Deletes by code alone, with no stamp comparison.
                this.mDeleteCmd.CommandText = "Delete from BG_SynStyle where cSynCode=" + cSynCode_Parm;
                this.mDeleteCmd.Parameters.Add(cSynCode_Parm, SqlDbType.NVarChar, 20);
            }

            return this.mDeleteCmd;
        }

        private SqlCommand GetUpdateCmd()
        {
            if (mUpdateCmd == null || (mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                this.mUpdateCmd = this.Transaction.NewCommand();
                this.mUpdateCmd.CommandType = CommandType.Text;

                string strCmd = "UPdate BG_SynStyle set ";
                strCmd += cSynName_Field + "=" + cSynName_Parm + ",";
                strCmd += bSeason_Field + "=" + bSeason_Parm + ",";
                strCmd += bMonth_Field + "=" + bMonth_Parm + ",";
                strCmd += bAudit_Field + "=" + bAudit_Parm + ",";
                strCmd += iUnitCol_Field + "=" + iUnitCol_Parm + ",";
                strCmd += iUnitRow_Field + "=" + iUnitRow_Parm + ",";
                // When the caller sends no file, @iFile is NULL and the CASE keeps the stored
                // image. For example, a style saved with File null keeps its existing file, while
                // one saved with a 3-byte File has it replaced.
                strCmd += iFile_Field + "=case when " + iFile_Parm + " is null then " + iFile_Field + " else " + iFile_Parm + " end,";
                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + " where " + "cSynCode=" + cSynCode_Parm;
                this.mUpdateCmd.CommandText = strCmd;
                // The code parameter feeds only the WHERE clause, so this command never changes a
                // style's code.
                this.mUpdateCmd.Parameters.Add(cSynCode_Parm, SqlDbType.NVarChar, 20);
                this.mUpdateCmd.Parameters.Add(cSynName_Parm, SqlDbType.NVarChar, 50);
                this.mUpdateCmd.Parameters.Add(bSeason_Parm, SqlDbType.Bit);
                this.mUpdateCmd.Parameters.Add(bMonth_Parm, SqlDbType.Bit);
                this.mUpdateCmd.Parameters.Add(bAudit_Parm, SqlDbType.Bit);
                this.mUpdateCmd.Parameters.Add(iUnitCol_Parm, SqlDbType.Int);
                this.mUpdateCmd.Parameters.Add(iUnitRow_Parm, SqlDbType.Int);
                this.mUpdateCmd.Parameters.Add(iFile_Parm, SqlDbType.Image);
            }

            return this.mUpdateCmd;
        }

        private SqlCommand GetUpdateCmdMast()
        {
            if (mUpdateMastCmd == null || (mUpdateMastCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                this.mUpdateMastCmd = this.Transaction.NewCommand();
                this.mUpdateMastCmd.CommandType = CommandType.Text;
                string strCmd = "UPdate BG_SynStyle set ";
                strCmd += cSynName_Field + "=" + cSynName_Parm + ",";
                strCmd += bSeason_Field + "=" + bSeason_Parm + ",";
                strCmd += bMonth_Field + "=" + bMonth_Parm + ",";
                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + " where " + "cSynCode=" + cSynCode_Parm;
                this.mUpdateMastCmd.CommandText = strCmd;
                // Only these four parameters exist on this command, matching the names in the SET
                // and WHERE text; indexing any other name on it would throw.
                this.mUpdateMastCmd.Parameters.Add(cSynCode_Parm, SqlDbType.NVarChar, 20);
                this.mUpdateMastCmd.Parameters.Add(cSynName_Parm, SqlDbType.NVarChar, 50);
                this.mUpdateMastCmd.Parameters.Add(bSeason_Parm, SqlDbType.Bit);
                this.mUpdateMastCmd.Parameters.Add(bMonth_Parm, SqlDbType.Bit);
            }

            return this.mUpdateMastCmd;
        }
        #endregion
        /// <summary>
        /// Hands the login and the transaction wrapper to AccessBase, which supplies the
        /// Transaction and GetLoginData used throughout.
        /// </summary>
        public SynStyleAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }

        #region "工具"
        /// <summary>
        /// Maps the reader's current row to a new SynStyle; the caller must already have had Read
        /// return true.
        /// </summary>
        private BO.SynStyle BindSynStyle(SqlDataReader dr)
        {
            BO.SynStyle obj = new SELSARO.U8.Budget.BO.SynStyle();

            obj.SynCode = Convert.ToString(dr[cSynCode_Field]);
            obj.SynName = Convert.ToString(dr[cSynName_Field]);
            obj.Season = Convert.ToBoolean(dr[bSeason_Field]);
            obj.Month = Convert.ToBoolean(dr[bMonth_Field]);
            obj.Audit = Convert.ToBoolean(dr[bAudit_Field]);
            obj.UnitCol = Convert.ToInt32(dr[iUnitCol_Field]);
            obj.UnitRow = Convert.ToInt32(dr[iUnitRow_Field]);
            // Convert.ToString yields an empty string both for DBNull and for the '' placeholder
            // of the list loads, so File is set only when the by-code load returns a stored image.
            if (Convert.ToString(dr[iFile_Field]) != "")
            {
                obj.File = (byte[])dr[iFile_Field];
            }
            // Stamp holds the converted text of tStamp, which ValidityData compares for plain
            // string equality.
            obj.Stamp = Convert.ToString(dr[tStamp_Field]);
            return obj;
        }
        #endregion

        #region "访问接口"

        /// <summary>
        /// Returns the style with the given code, including its file data, or null when no row
        /// matches; only the first row read is mapped.
        /// </summary>
        public BO.SynStyle GetSynStyle(string syncode)
        {
            this.Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(syncode).ExecuteReader();
                if (dr.Read())
                {
                    BO.SynStyle obj = BindSynStyle(dr);
                    dr.Close();
                    return obj;
                }
                dr.Close();
                return null;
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
        /// Runs the same by-code query as GetSynStyle but only tests whether a row comes back, so
        /// nothing is mapped.
        /// </summary>
        public bool Contains(string syncode)
        {
            this.Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(syncode).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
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
        /// Returns every style ordered by code, without file data; an empty table gives an empty
        /// collection, not null.
        /// </summary>
        public BO.SynStyleCollection GetSynStyles()
        {
            this.Transaction.Open();
            try
            {
                BO.SynStyleCollection objs = new BO.SynStyleCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindSynStyle(dr));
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
        /// Same as GetSynStyles, restricted to styles whose bAudit is set.
        /// </summary>
        public BO.SynStyleCollection GetSynStylesForAudit()
        {
            this.Transaction.Open();
            try
            {
                BO.SynStyleCollection objs = new BO.SynStyleCollection();
                SqlDataReader dr = GetLoadCmdForAudit().ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindSynStyle(dr));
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
        /// Checks a batch before it is written and either throws AppException or returns true. It
        /// can also change the batch: clearing a Stamp turns that object's update into an insert in
        /// the caller's loop.
        /// </summary>
        private bool ValidityData(BO.SynStyleCollection objs)
        {
            BO.SynStyleCollection stored = new BO.SynStyleCollection();
            // With exactly one object, only that code is loaded; with zero or several, the whole
            // table is loaded so every code in the batch can be checked.
            if (objs.Count == 1)
            {
                foreach (BO.SynStyle obj in objs)
                {
                    BO.SynStyle storedStyle = GetSynStyle(obj.SynCode);
                    if (storedStyle != null) stored.Add(storedStyle);
                }
            }
            else
            {
                stored = GetSynStyles();
            }
            // Each form's code is added as a placeholder style with only SynCode set, so a new
            // style cannot take a code already used by a form.
            FormAccess fa = new FormAccess(this.GetLoginData(), null);
            BO.FormCollection forms = fa.GetForms();
            foreach (BO.Form form in forms)
            {
                BO.SynStyle synstyle = new SELSARO.U8.Budget.BO.SynStyle();
                synstyle.SynCode = form.Code;
                stored.Add(synstyle);
            }
            foreach (BO.SynStyle obj in objs)
            {
                // An empty Stamp marks a new style, and it is refused when the code already exists
                // as a style or a form. For example, inserting code A01 while a form has code A01
                // throws System.Err.Insert.
                if (obj.Stamp.ToString() == "")
                {
                    if (stored.Contains(obj.SynCode))
                    {
                        throw new AppException("System.Err.Insert");
                    }
                }
                else
                {
                    if (stored.Contains(obj.SynCode))
                    {
                        // A different stamp means the row changed after the caller read it, and
                        // the whole save is refused.
                        if (obj.Stamp != stored[obj.SynCode].Stamp)
                        {
                            throw new AppException("System.Err.Update");
                        }
                    }
                    else
                    {
                        // The row was deleted after it was read; clearing Stamp makes the caller
                        // insert it again instead of running an update that matches nothing.
                        obj.Stamp = "";
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 保存样式数据(审核之前)
        /// </summary>
        public void Update(BO.SynStyleCollection objs)
        {
            this.Transaction.Open();
            // The transaction starts before ValidityData runs, and any exception from validation
            // or from a write calls RollBack for every row written so far in this batch.
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // Must run before the loop, because it can clear a Stamp and the loop chooses
                // insert or update by reading Stamp afterwards.
                ValidityData(objs);
                foreach (BO.SynStyle obj in objs)
                {
                    if (obj.Stamp != "")
                    {
                        // GetUpdateCmd returns the same cached command on each of these calls, so
                        // the lines fill one command's parameters and then execute it.
                        GetUpdateCmd().Parameters[cSynCode_Parm].Value = obj.SynCode;
                        GetUpdateCmd().Parameters[cSynName_Parm].Value = obj.SynName;
                        GetUpdateCmd().Parameters[bSeason_Parm].Value = obj.Season;
                        GetUpdateCmd().Parameters[bMonth_Parm].Value = obj.Month;
                        GetUpdateCmd().Parameters[bAudit_Parm].Value = obj.Audit;
                        GetUpdateCmd().Parameters[iUnitCol_Parm].Value = obj.UnitCol;
                        GetUpdateCmd().Parameters[iUnitRow_Parm].Value = obj.UnitRow;
                        // A null File is sent as DBNull, which the update's CASE treats as keeping
                        // the stored image.
                        GetUpdateCmd().Parameters[iFile_Parm].Value = (object)obj.File ?? DBNull.Value;
                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        GetInsertCmd().Parameters[cSynCode_Parm].Value = obj.SynCode;
                        GetInsertCmd().Parameters[cSynName_Parm].Value = obj.SynName;
                        GetInsertCmd().Parameters[bSeason_Parm].Value = obj.Season;
                        GetInsertCmd().Parameters[bMonth_Parm].Value = obj.Month;
                        GetInsertCmd().Parameters[bAudit_Parm].Value = obj.Audit;
                        GetInsertCmd().Parameters[iUnitCol_Parm].Value = obj.UnitCol;
                        GetInsertCmd().Parameters[iUnitRow_Parm].Value = obj.UnitRow;
                        // Here a null File stores NULL, because the insert has no CASE around the
                        // image column.
                        GetInsertCmd().Parameters[iFile_Parm].Value = (object)obj.File ?? DBNull.Value;
                        GetInsertCmd().ExecuteNonQuery();
                    }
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
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// 保存样式数据(审核之后)，不更新数据(bAudit,iUnitCol,iUnitRow,iFile)
        /// </summary>
        public void UpdateMast(BO.SynStyleCollection objs)
        {
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                ValidityData(objs);
                foreach (BO.SynStyle obj in objs)
                {
                    // Existing rows get the narrower master update, but new rows still go through
                    // the full insert, so their audit flag, unit sizes and file are written.
                    if (obj.Stamp != "")
                    {
                        GetUpdateCmdMast().Parameters[cSynCode_Parm].Value = obj.SynCode;
                        GetUpdateCmdMast().Parameters[cSynName_Parm].Value = obj.SynName;
                        GetUpdateCmdMast().Parameters[bSeason_Parm].Value = obj.Season;
                        GetUpdateCmdMast().Parameters[bMonth_Parm].Value = obj.Month;
                        GetUpdateCmdMast().ExecuteNonQuery();
                    }
                    else
                    {
                        GetInsertCmd().Parameters[cSynCode_Parm].Value = obj.SynCode;
                        GetInsertCmd().Parameters[cSynName_Parm].Value = obj.SynName;
                        GetInsertCmd().Parameters[bSeason_Parm].Value = obj.Season;
                        GetInsertCmd().Parameters[bMonth_Parm].Value = obj.Month;
                        GetInsertCmd().Parameters[bAudit_Parm].Value = obj.Audit;
                        GetInsertCmd().Parameters[iUnitCol_Parm].Value = obj.UnitCol;
                        GetInsertCmd().Parameters[iUnitRow_Parm].Value = obj.UnitRow;
                        GetInsertCmd().Parameters[iFile_Parm].Value = (object)obj.File ?? DBNull.Value;
                        GetInsertCmd().ExecuteNonQuery();
                    }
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
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// Removes the row with the given code without any stamp check; a code with no row deletes
        /// nothing and raises no error.
        /// </summary>
        public void Delete(string syncode)
        {
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                GetDeleteCmd().Parameters[cSynCode_Parm].Value = syncode;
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
                this.Transaction.Close();
            }
        }
        #endregion
    }
}
