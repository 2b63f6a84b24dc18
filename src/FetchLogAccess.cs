/*
 * Reads, inserts and deletes rows of the BG_FetchLog table through the shared TransactionWrapper
 * and maps each row to a BO.FetchLog. Each public method opens the wrapper and closes it in a
 * finally block. Delete and Update also run inside a Serializable transaction that is committed on
 * success and rolled back on any exception. SQL commands are built lazily, cached in fields and
 * reused across calls. The single-row lookup is shared by Contains and GetFetchLog, and the full
 * list is returned newest first.
 */
namespace SELSARO.U8.Budget.Access
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using SELSARO.U8.Budget.BO;
    using SELSARO.U8.Budget.SystemFramework;

    public class FetchLogAccess : AccessBase
    {
        /// <summary>
        /// Column names are used when reading rows, and the matching "@" names are the keys into
        /// each command's Parameters collection.
        /// </summary>
        private const string cFLId_Field = "cFLId";
        private const string cFLId_Parm = "@cFLId";
        private const string cResult_Field = "cResult";
        private const string cResult_Parm = "@cResult";
        private const string dFetchDate_Field = "dFetchDate";
        private const string dFetchDate_Parm = "@dFetchDate";
        private const string iBeginPeriod_Field = "iBeginPeriod";
        private const string iBeginPeriod_Parm = "@iBeginPeriod";
        private const string iCheckOutPeriod_Field = "iCheckOutPeriod";
        private const string iCheckOutPeriod_Parm = "@iCheckOutPeriod";
        private const string iEndPeriod_Field = "iEndPeriod";
        private const string iEndPeriod_Parm = "@iEndPeriod";
        /// <summary>
        /// Cached commands, rebuilt by their Get...Cmd builders when missing or when a transaction
        /// has started since they were made.
        /// </summary>
        private SqlCommand mDeleteCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mLoadByFLIdCmd;
        private SqlCommand mLoadCmd;
        /// <summary>
        /// tStamp is only read, as the text alias produced by the load queries; no command writes
        /// it.
        /// </summary>
        private const string tStamp_Field = "tStamp";

        public FetchLogAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
        {
        }

        private BO.FetchLog BindFetchLog(SqlDataReader dr)
        {
            // Both load queries select all seven aliased columns this binder reads, so a new
            // column needs adding in both SQL strings and here.
            return new BO.FetchLog { FLId = Convert.ToString(dr[cFLId_Field]), FetchDate = Convert.ToString(dr[dFetchDate_Field]), BeginPeriod = Convert.ToInt16(dr[iBeginPeriod_Field]), EndPeriod = Convert.ToInt16(dr[iEndPeriod_Field]), CheckOutPeriod = Convert.ToInt16(dr[iCheckOutPeriod_Field]), Result = Convert.ToString(dr[cResult_Field]), Stamp = Convert.ToString(dr[tStamp_Field]) };
        }

        public bool Contains(string flid)
        {
            base.Transaction.Open();
            try
            {
                // Any returned row means the id exists; the reader is closed on both branches so
                // the connection can run the next command.
                SqlDataReader reader = this.GetLoadCmd(flid).ExecuteReader();
                if (reader.Read())
                {
                    reader.Close();
                    return true;
                }
                reader.Close();
                return false;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        public void Delete(string flid)
        {
            base.Transaction.Open();
            // The child check and the delete run in one Serializable transaction, so no child row
            // can appear between the check and the delete.
            base.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // A log whose id prefixes another log's id is refused; see IsHasChild for the
                // prefix rule.
                if (this.IsHasChild(flid))
                {
                    throw new AppException("System.Err.HasChild", new string[0]);
                }
                this.GetDeleteCmd().Parameters[cFLId_Parm].Value = flid;
                // Zero affected rows means no log had this id, which is reported as a delete error
                // and rolls the transaction back.
                if (this.GetDeleteCmd().ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete", new string[0]);
                }
                base.Transaction.Commit();
            }
            catch (Exception exception)
            {
                base.Transaction.RollBack();
                throw exception;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        public BO.FetchLog GetFetchLog(string flid)
        {
            base.Transaction.Open();
            try
            {
                SqlDataReader reader = this.GetLoadCmd(flid).ExecuteReader();
                if (reader.Read())
                {
                    // Only the first row is bound; the query filters on cFLId, so at most one
                    // match is expected.
                    BO.FetchLog log = this.BindFetchLog(reader);
                    reader.Close();
                    return log;
                }
                reader.Close();
                // Null, not an exception, signals that the id was not found.
                return null;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        public FetchLogCollection GetFetchLogs()
        {
            base.Transaction.Open();
            try
            {
                FetchLogCollection logs = new FetchLogCollection();
                // The unfiltered load command sorts by dFetchDate descending, so the collection
                // lists the newest fetch first.
                SqlDataReader reader = this.GetLoadCmd().ExecuteReader();
                while (reader.Read())
                {
                    logs.Add(this.BindFetchLog(reader));
                }
                reader.Close();
                return logs;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        private SqlCommand GetDeleteCmd()
        {
            // A command built with no transaction is replaced once the wrapper has one, so later
            // executions enlist in the current transaction instead of reusing the old command.
            if ((this.mDeleteCmd == null) || ((this.mDeleteCmd.Transaction == null) && base.Transaction.IsSqlTransactionExist))
            {
                this.mDeleteCmd = base.Transaction.NewCommand();
                this.mDeleteCmd.CommandType = CommandType.Text;
                this.mDeleteCmd.CommandText = "Delete from BG_FetchLog where cFLId=@cFLId";
                this.mDeleteCmd.Parameters.Add(cFLId_Parm, SqlDbType.NVarChar, 36);
            }
            return this.mDeleteCmd;
        }

        private SqlCommand GetInsertCmd()
        {
            if ((this.mInsertCmd == null) || ((this.mInsertCmd.Transaction == null) && base.Transaction.IsSqlTransactionExist))
            {
                this.mInsertCmd = base.Transaction.NewCommand();
                this.mInsertCmd.CommandType = CommandType.Text;
                string str = "insert into BG_FetchLog(";
                str = (str + "cFLId,") + "dFetchDate,";
                str = (str + "iBeginPeriod,") + "iEndPeriod,";
                str = (str + "iCheckOutPeriod,") + "cResult,";
                // The trailing comma is cut before ") values(", and cFLId gets newid(), so the
                // database generates the id and any FLId on the object is ignored.
                this.mInsertCmd.CommandText = (str.Remove(str.Length - 1, 1) + ") values(") + "newid(),";
                str = (this.mInsertCmd.CommandText + "@dFetchDate,") + "@iBeginPeriod,";
                str = (str + "@iEndPeriod,") + "@iCheckOutPeriod,";
                str = (str + "@cResult,");
                // After the last comma is removed the text reads "insert into
                // BG_FetchLog(cFLId,dFetchDate,iBeginPeriod,iEndPeriod,iCheckOutPeriod,cResult)
                // values(newid(),@dFetchDate,@iBeginPeriod,@iEndPeriod,@iCheckOutPeriod,@cResult)".
                this.mInsertCmd.CommandText = str.Remove(str.Length - 1, 1) + ")";
                this.mInsertCmd.Parameters.Add(dFetchDate_Parm, SqlDbType.DateTime, 16);
                this.mInsertCmd.Parameters.Add(iBeginPeriod_Parm, SqlDbType.SmallInt);
                this.mInsertCmd.Parameters.Add(iEndPeriod_Parm, SqlDbType.SmallInt);
                this.mInsertCmd.Parameters.Add(iCheckOutPeriod_Parm, SqlDbType.SmallInt);
                this.mInsertCmd.Parameters.Add(cResult_Parm, SqlDbType.NVarChar, 600);
            }
            return this.mInsertCmd;
        }

        private SqlCommand GetLoadCmd()
        {
            if ((this.mLoadCmd == null) || ((this.mLoadCmd.Transaction == null) && base.Transaction.IsSqlTransactionExist))
            {
                this.mLoadCmd = base.Transaction.NewCommand();
                this.mLoadCmd.CommandType = CommandType.Text;
                string textCommand = "select ";
                textCommand = textCommand + "cFLId,";
                textCommand = textCommand + "dFetchDate,";
                textCommand = textCommand + "iBeginPeriod,";
                textCommand = textCommand + "iEndPeriod,";
                textCommand = textCommand + "iCheckOutPeriod,";
                textCommand = textCommand + "cResult,";
                // tStamp is converted to money and then to nvarchar with style 2, so the bound
                // Stamp is a string.
                textCommand = textCommand + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                this.mLoadCmd.CommandText = textCommand.Remove(textCommand.Length - 1, 1) + " from BG_FetchLog order by dFetchDate desc ";
            }
            return this.mLoadCmd;
        }

        private SqlCommand GetLoadCmd(string flid)
        {
            if ((this.mLoadByFLIdCmd == null) || ((this.mLoadByFLIdCmd.Transaction == null) && base.Transaction.IsSqlTransactionExist))
            {
                string textCommand = "select ";
                textCommand = (textCommand + "cFLId,") + "dFetchDate,";
                textCommand = (textCommand + "iBeginPeriod,") + "iEndPeriod,";
                textCommand = (textCommand + "iCheckOutPeriod,") + "cResult,";
                textCommand = (textCommand + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,");
                textCommand = textCommand.Remove(textCommand.Length - 1, 1) + " from BG_FetchLog where cFLId=@cFLId order by cFLId";
                this.mLoadByFLIdCmd = base.Transaction.NewCommand();
                this.mLoadByFLIdCmd.CommandType = CommandType.Text;
                this.mLoadByFLIdCmd.CommandText = textCommand;
                this.mLoadByFLIdCmd.Parameters.Add(cFLId_Parm, SqlDbType.NVarChar, 36);
            }
            // The id is assigned on every call, including calls that reuse the cached command, so
            // a lookup never runs with the previous call's value.
            this.mLoadByFLIdCmd.Parameters[cFLId_Parm].Value = flid;
            return this.mLoadByFLIdCmd;
        }

        public bool IsHasChild(string flid)
        {
            base.Transaction.Open();
            try
            {
                SqlCommand command = base.Transaction.NewCommand();
                // A child is any other row whose cFLId starts with this id; for flid "01", the row
                // "0102" counts but "01" itself does not.
                command.CommandText = "select count(*) iCount from BG_FetchLog where cFLId like @cFLId+'%' and cFLId <> @cFLId";
                command.Parameters.Add(cFLId_Parm, SqlDbType.NVarChar, 36);
                command.Parameters[cFLId_Parm].Value = flid;
                // The count is narrowed to Int16, so only a count above zero matters to the
                // result.
                if (Convert.ToInt16(command.ExecuteScalar()) > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// Each log in the collection is inserted as a new row with a generated id; no existing row
        /// is changed, and nothing is removed.
        /// </summary>
        public void Update(FetchLogCollection objs)
        {
            base.Transaction.Open();
            base.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // The cached insert command is reused for every item, and only its parameter
                // values change between executions.
                foreach (BO.FetchLog log in objs)
                {
                    this.GetInsertCmd().Parameters[dFetchDate_Parm].Value = log.FetchDate;
                    this.GetInsertCmd().Parameters[iBeginPeriod_Parm].Value = log.BeginPeriod;
                    this.GetInsertCmd().Parameters[iEndPeriod_Parm].Value = log.EndPeriod;
                    this.GetInsertCmd().Parameters[iCheckOutPeriod_Parm].Value = log.CheckOutPeriod;
                    this.GetInsertCmd().Parameters[cResult_Parm].Value = log.Result;
                    this.GetInsertCmd().ExecuteNonQuery();
                }
                // All inserts commit together, and the first failing insert rolls back every row
                // added by this call.
                base.Transaction.Commit();
            }
            catch (Exception exception)
            {
                base.Transaction.RollBack();
                throw exception;
            }
            finally
            {
                base.Transaction.Close();
            }
        }
    }
}
