/*
 * Reads and writes rows of BG_CtrlRulesCaliberGroup_Detail, each holding a cCode, three caliber
 * codes and a stamp. Five SqlCommands are built on first use and cached in fields, and their
 * getters rebuild them under one shared rule. The read methods open the shared Transaction
 * wrapper, run one query, map each row through BindCtrlRulesCaliberGroup_Detail and close the
 * wrapper in finally. Update and Delete also begin a serializable transaction, commit after all
 * statements have run and roll back before passing any error on. The stamp is read as text and
 * later handed back to pick which row an update hits.
 */
using System;
using System.Collections.Generic;

using System.Data.SqlClient;
using System.Data;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 功能:控制规则口径组数据访问类
    /// 日期: 2006-9-15
    /// </summary>
    public class CtrlRulesCaliberGroup_DetailAccess : AccessBase
    {
        #region const

        /// <summary>
        /// Parameter names used by the command builders and by the code that fills their values;
        /// each must match its placeholder in the SQL text.
        /// </summary>
        private const string cCode_Parm					= "@cCode";
        private const string cCaliberCode1_Parm					= "@cCaliberCode1";
        private const string cCaliberCode2_Parm					= "@cCaliberCode2";
        private const string cCaliberCode3_Parm					= "@cCaliberCode3";
        private const string tStamp_Parm					= "@tStamp";

        /// <summary>
        /// Column names read by BindCtrlRulesCaliberGroup_Detail; tStamp is the alias given to the
        /// converted stamp in the select lists, not the raw column.
        /// </summary>
        private const string cCode_Field					= "cCode";
        private const string cCaliberCode1_Field					= "cCaliberCode1";
        private const string cCaliberCode2_Field					= "cCaliberCode2";
        private const string cCaliberCode3_Field					= "cCaliberCode3";
        private const string tStamp_Field					= "tStamp";
        #endregion

        #region struct
        /// <summary>
        /// Cached commands, created and reused only through their Get...Cmd methods.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByCodeCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mUpdateCmd;
        #endregion

        private SqlCommand GetLoadCmd()
        {
            // Rebuilds when nothing is cached, or when the cached command has a null Transaction
            // while the wrapper reports a SQL transaction; in every other case the cached command
            // is returned unchanged.
            if (!(this.mLoadCmd != null && (this.mLoadCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                this.mLoadCmd = Transaction.NewCommand();
                this.mLoadCmd.CommandType = CommandType.Text;

                string sqlText = "select ";
                sqlText += "cCode,";
                sqlText += "cCaliberCode1,";
                sqlText += "cCaliberCode2,";
                sqlText += "cCaliberCode3,";
                // The stamp goes through money and then nvarchar with style 2 so it arrives as a
                // string; GetUpdateCmd matches rows with the same expression, so the two must stay
                // identical or updates stop finding rows.
                sqlText += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
                // Drops the comma left by the last column, so "...AS tStamp," becomes "...AS
                // tStamp" before " from" is appended.
                sqlText = sqlText.Remove(sqlText.Length - 1, 1);
                sqlText += " from BG_CtrlRulesCaliberGroup_Detail order by cCode";
                this.mLoadCmd.CommandText = sqlText;
            }

            return this.mLoadCmd;
        }

        /// <summary>
        /// Same select as GetLoadCmd(), filtered by cCode and used by both
        /// GetCtrlRulesCaliberGroup_Detail and Contains.
        /// </summary>
        private SqlCommand GetLoadCmd(string code)
        {
            if (!(this.mLoadByCodeCmd != null && (this.mLoadByCodeCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                string sqlText = "select ";
                sqlText += "cCode,";
                sqlText += "cCaliberCode1,";
                sqlText += "cCaliberCode2,";
                sqlText += "cCaliberCode3,";
                sqlText += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
                sqlText = sqlText.Remove(sqlText.Length - 1, 1);
                sqlText += " from BG_CtrlRulesCaliberGroup_Detail where cCode=@cCode order by cCode";
                this.mLoadByCodeCmd = Transaction.NewCommand();
                this.mLoadByCodeCmd.CommandType = CommandType.Text;
                this.mLoadByCodeCmd.CommandText = sqlText;

                // The parameter is added only while the command is being built; later calls reuse
                // it.
                this.mLoadByCodeCmd.Parameters.Add(cCode_Parm, System.Data.SqlDbType.NVarChar, 20);

            }

            // The value is set on every call, also when the cached command is returned, so each
            // query uses the code just passed.
            this.mLoadByCodeCmd.Parameters[cCode_Parm].Value = code;

            return this.mLoadByCodeCmd;
        }

        /// <summary>
        /// Inserts the code and the three caliber codes; no stamp value is sent.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if (!(this.mInsertCmd != null && (this.mInsertCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                this.mInsertCmd = Transaction.NewCommand();
                this.mInsertCmd.CommandType = CommandType.Text;
                string sqlText = "insert into BG_CtrlRulesCaliberGroup_Detail(";
                sqlText += "cCode,";
                sqlText += "cCaliberCode1,";
                sqlText += "cCaliberCode2,";
                sqlText += "cCaliberCode3,";
                sqlText = sqlText.Remove(sqlText.Length - 1, 1);
                sqlText += ") values(";
                sqlText += "@cCode,";
                sqlText += "@cCaliberCode1,";
                sqlText += "@cCaliberCode2,";
                sqlText += "@cCaliberCode3,";
                sqlText = sqlText.Remove(sqlText.Length - 1, 1);
                sqlText += ")";
                this.mInsertCmd.CommandText = sqlText;


                // Strings are sent with these sizes, 20 for the code and 50 for each caliber code;
                // SqlClient cuts longer values to the size.
                this.mInsertCmd.Parameters.Add(cCode_Parm, System.Data.SqlDbType.NVarChar, 20);
                this.mInsertCmd.Parameters.Add(cCaliberCode1_Parm, System.Data.SqlDbType.NVarChar, 50);
                this.mInsertCmd.Parameters.Add(cCaliberCode2_Parm, System.Data.SqlDbType.NVarChar, 50);
                this.mInsertCmd.Parameters.Add(cCaliberCode3_Parm, System.Data.SqlDbType.NVarChar, 50);
            }

            return this.mInsertCmd;
        }

        /// <summary>
        /// Deletes every row that has the given cCode, whatever its caliber codes.
        /// </summary>
        private SqlCommand GetDeleteCmd()
        {
            if (!(this.mDeleteCmd != null && (this.mDeleteCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                this.mDeleteCmd = Transaction.NewCommand();
                this.mDeleteCmd.CommandType = CommandType.Text;
                this.mDeleteCmd.CommandText = "Delete from BG_CtrlRulesCaliberGroup_Detail where cCode=@cCode";
                this.mDeleteCmd.Parameters.Add(cCode_Parm, System.Data.SqlDbType.NVarChar, 20);

            }

            return this.mDeleteCmd;
        }

        /// <summary>
        /// Updates only the three caliber codes of the row picked by code and stamp text.
        /// </summary>
        private SqlCommand GetUpdateCmd()
        {
            if (!(this.mUpdateCmd != null && (this.mUpdateCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                this.mUpdateCmd = Transaction.NewCommand();
                this.mUpdateCmd.CommandType = CommandType.Text;
                string sqlText = "UPdate BG_CtrlRulesCaliberGroup_Detail set ";
                sqlText += "cCaliberCode1=@cCaliberCode1,";
                sqlText += "cCaliberCode2=@cCaliberCode2,";
                sqlText += "cCaliberCode3=@cCaliberCode3,";
                // Strips the trailing comma before the WHERE clause. A code has several rows, so
                // the row is found by cCode and its stamp as loaded; cCode is never updated.
                sqlText = sqlText.Remove(sqlText.Length - 1, 1);
                sqlText += " where cCode=@cCode and CONVERT(nvarchar, CONVERT(money,tstamp),2)=@tStamp";
                this.mUpdateCmd.CommandText = sqlText;


                this.mUpdateCmd.Parameters.Add(cCode_Parm, System.Data.SqlDbType.NVarChar, 20);
                this.mUpdateCmd.Parameters.Add(cCaliberCode1_Parm, System.Data.SqlDbType.NVarChar, 50);
                this.mUpdateCmd.Parameters.Add(cCaliberCode2_Parm, System.Data.SqlDbType.NVarChar, 50);
                this.mUpdateCmd.Parameters.Add(cCaliberCode3_Parm, System.Data.SqlDbType.NVarChar, 50);
                // The stamp goes in as text of up to 30 characters and is compared with the
                // converted column, not as a binary value.
                this.mUpdateCmd.Parameters.Add(tStamp_Parm, System.Data.SqlDbType.NVarChar, 30);

            }

            return this.mUpdateCmd;
        }


    

        /// <summary>
        /// Hands login and transaction wrapper to AccessBase; every command here is then made
        /// through that Transaction.
        /// </summary>
        public CtrlRulesCaliberGroup_DetailAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin,objTrans)
		{
		}


        /// <summary>
        /// Maps the current reader row. Convert.ToString turns a DBNull column into "", so a row
        /// with a null stamp gets an empty Stamp, which Update would treat as new.
        /// </summary>
        private CtrlRulesCaliberGroup_Detail BindCtrlRulesCaliberGroup_Detail(SqlDataReader dr)
        {
            CtrlRulesCaliberGroup_Detail obj = new CtrlRulesCaliberGroup_Detail();

            obj.Code = Convert.ToString(dr[cCode_Field]);
            obj.CaliberCode1 = Convert.ToString(dr[cCaliberCode1_Field]);
            obj.CaliberCode2 = Convert.ToString(dr[cCaliberCode2_Field]);
            obj.CaliberCode3 = Convert.ToString(dr[cCaliberCode3_Field]);
            obj.Stamp = Convert.ToString(dr[tStamp_Field]);

            return obj;
        }


        /// <summary>
        /// Returns every row for code in order, or an empty collection when none match; the wrapper
        /// is closed in finally even after an error.
        /// </summary>
        public CtrlRulesCaliberGroup_DetailCollection GetCtrlRulesCaliberGroup_Detail(string code)
        {
            Transaction.Open();
            try
            {
                CtrlRulesCaliberGroup_DetailCollection objs = new CtrlRulesCaliberGroup_DetailCollection();
                SqlDataReader dr = this.GetLoadCmd(code).ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(this.BindCtrlRulesCaliberGroup_Detail(dr));
                }
                // The reader is closed before returning so the wrapper's Close in finally runs
                // with no reader open.
                dr.Close();

                return objs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }

        }

        /// <summary>
        /// Runs the per-code query but reads at most one row: true as soon as one row exists for
        /// code, false on none.
        /// </summary>
        public bool Contains(string code)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = this.GetLoadCmd(code).ExecuteReader();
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
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }

        }

        /// <summary>
        /// Loads the whole table ordered by cCode, using the unfiltered cached command.
        /// </summary>
        public CtrlRulesCaliberGroup_DetailCollection GetCtrlRulesCaliberGroup_Details()
        {
            Transaction.Open();
            try
            {
                CtrlRulesCaliberGroup_DetailCollection objs = new CtrlRulesCaliberGroup_DetailCollection();
                SqlDataReader dr = this.GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(this.BindCtrlRulesCaliberGroup_Detail(dr));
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
                Transaction.Close();
            }

        }

        /// <summary>
        /// Rows with a Stamp were loaded from the table and are updated by cCode and Stamp. Rows with an
        /// empty Stamp are new and are inserted. Everything runs in one serializable transaction,
        /// so a single failing row rolls back the whole collection.
        /// </summary>
        public void Update(CtrlRulesCaliberGroup_DetailCollection objs)
        {
            // Open comes before Begin; the one transaction covers the whole loop and is committed
            // after the last row.
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);

            try
            {
                foreach (CtrlRulesCaliberGroup_Detail obj in objs)
                {
                    // The stamp raises no conflict here; it only finds the row, so a collection
                    // once saved is read again before it is saved again.

                    if (obj.Stamp != "") // 修改
                    {
                        // A null Stamp also differs from "" and comes here. Each GetUpdateCmd call
                        // passes the cache check; while the command carries a transaction it is
                        // the same object, so all five values are set on the command that then
                        // executes.
                        this.GetUpdateCmd().Parameters[cCode_Parm].Value = obj.Code;
                        this.GetUpdateCmd().Parameters[cCaliberCode1_Parm].Value = obj.CaliberCode1;
                        this.GetUpdateCmd().Parameters[cCaliberCode2_Parm].Value = obj.CaliberCode2;
                        this.GetUpdateCmd().Parameters[cCaliberCode3_Parm].Value = obj.CaliberCode3;
                        this.GetUpdateCmd().Parameters[tStamp_Parm].Value = obj.Stamp;
                        this.GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {

                        // Rows with an empty Stamp: only the code and caliber codes are set, as
                        // the insert has no stamp parameter.
                        this.GetInsertCmd().Parameters[cCode_Parm].Value = obj.Code;
                        this.GetInsertCmd().Parameters[cCaliberCode1_Parm].Value = obj.CaliberCode1;
                        this.GetInsertCmd().Parameters[cCaliberCode2_Parm].Value = obj.CaliberCode2;
                        this.GetInsertCmd().Parameters[cCaliberCode3_Parm].Value = obj.CaliberCode3;
                        this.GetInsertCmd().ExecuteNonQuery();
                    }

                }

                // Reached only after every row ran; an exception on any row skips it and goes to
                // the rollback.
                this.Transaction.Commit();

            }
            catch (Exception ex)
            {
                // Undoes rows already written in this call before the error is passed to the
                // caller.
                this.Transaction.RollBack();
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// Removes all rows of code in a serializable transaction; a code with no rows affects
        /// nothing and still commits.
        /// </summary>
        public void Delete(string code)
        {
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);

            try
            {


                    this.GetDeleteCmd().Parameters[cCode_Parm].Value = code;
                    this.GetDeleteCmd().ExecuteNonQuery();
                

                this.Transaction.Commit();

            }
            catch (Exception ex)
            {
                this.Transaction.RollBack();
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

    }
}
