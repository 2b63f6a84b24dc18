/*
 * Reads, saves and deletes rows of table BG_CtrlContradistinguish_Detail through the Transaction
 * wrapper that this class inherits from AccessBase. Private getters build each SqlCommand once,
 * cache it in a field, and rebuild it only when none exists yet or when it has no Transaction
 * while the wrapper reports an open SQL transaction. Public methods open the wrapper, fill the
 * cached command's parameters, run it, turn any result rows into BO objects through
 * BindCtrlContradistinguish_Detail, and close the wrapper in finally. Update and Delete also begin
 * a serializable transaction, commit only after all the work succeeds, and roll back before
 * rethrowing.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

/// <summary>
/// 命名空间UFSOFT.U8.Budget.Access对应二级模块预算管理――类CtrlContradistinguish_DetailAccess
/// 类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail
/// </summary>
namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Holds no state of its own except the cached commands, so one instance reuses the same
    /// command objects across calls, and every call runs against the Transaction passed to the
    /// constructor.
    /// </summary>
    public class CtrlContradistinguish_DetailAccess:AccessBase
    {            
        #region private 字段

        private const string cID_Parm = "@cID";  

        private const string cCtrlArchiveCode_Parm = "@cCtrlArchiveCode";  

        private const string cBudgetArchiveCode_Parm = "@cBudgetArchiveCode";  

        /// <summary>
        /// Column names that BindCtrlContradistinguish_Detail reads from a data reader, so every
        /// select must return columns with exactly these names.
        /// </summary>
        private const string cID_Field = "cID";

        private const string cCtrlArchiveCode_Field = "cCtrlArchiveCode";

        private const string cBudgetArchiveCode_Field = "cBudgetArchiveCode";

        /// <summary>
        /// Matches the "AS tStamp" alias in the selects rather than the raw column name tstamp.
        /// </summary>
        private const string tStamp_Field = "tStamp";

        /// <summary>
        /// Cached command for all rows; built by GetLoadCmd() and not called by any public method
        /// in this class.
        /// </summary>
        private SqlCommand mLoadCmd;

        private SqlCommand mLoadByIDCmd;

        private SqlCommand mLoadByIDBudgetArchiveCodeCmd;

		private SqlCommand mLoadByIDCtrlArchiveCodeCmd;  

        private SqlCommand mInsertCmd;

        private SqlCommand mDeleteCmd;

        private SqlCommand mUpdateCmd;

        #endregion

        #region SqlCommand GetLoadCmd()方法
        ///<summary>
		///GetLoadCmd()方法
		///获取类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail的所有记录
		///</summary>
		///<returns>BG_CtrlContradistinguish_Detail所有记录的SqlCommand</returns>
		private SqlCommand GetLoadCmd()
		{
            // Because && binds tighter than ||, the command is rebuilt when none is cached yet, or
            // when the cached one has no Transaction while the wrapper has an open SQL
            // transaction.
            if (mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;

		        // tstamp is converted to money and then to nvarchar with style 2, so the reader
		        // returns it as text that Bind stores in the Stamp string.
		        string commandText = "select "
            + "cID,"  
			+ "cCtrlArchiveCode,"  
			+ "cBudgetArchiveCode,"  
			+ "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
		    // Drops the trailing comma left after the last selected column, so "tStamp," becomes
		    // "tStamp" before the from clause is added.
		    commandText = commandText.Remove(commandText.Length-1, 1);
		    commandText += " from BG_CtrlContradistinguish_Detail";
		    commandText += " order by cID";

                mLoadCmd.CommandText = commandText;
            }

            return mLoadCmd;
		}
        #endregion

        #region SqlCommand GetLoadCmd(string id)方法
        ///<summary>
		///GetLoadCmd(string id)方法
		///获取类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail的一条记录（按主键）
		///</summary>
		///<param name="id">id</param>
		///<returns>BG_CtrlContradistinguish_Detail主键为id的记录</returns>
		private SqlCommand GetLoadCmd(string id)
		{
            // Same rebuild test as GetLoadCmd() written in negated form: the cached command is
            // kept only when it exists and either has a Transaction or no SQL transaction is open.
            if (!(mLoadByIDCmd != null && (mLoadByIDCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
              string commandText = "select "
                + "cID,"  
			    + "cCtrlArchiveCode,"  
			    + "cBudgetArchiveCode,"  
			    + "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
		        commandText = commandText.Remove(commandText.Length-1, 1);
		        commandText += " from BG_CtrlContradistinguish_Detail";
		        commandText += " where cID=@cID";
		        commandText += " order by cID";

                mLoadByIDCmd = Transaction.NewCommand();
                mLoadByIDCmd.CommandType = CommandType.Text;
                mLoadByIDCmd.CommandText = commandText;
                // Adds the parameter only when the command is built, because adding @cID a second
                // time to a reused command would fail.
                mLoadByIDCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar,36);
            }

            // The value is set on every call, whether or not the command was just built, so a
            // reused command always runs with the caller's id.
            mLoadByIDCmd.Parameters[cID_Parm].Value	= id;
            return mLoadByIDCmd;
		}
        #endregion

        #region SqlCommand GetLoadCmdByCtrlArchiveCode(string id, string CtrlArchiveCode)方法
        /// <summary>
        /// Loads rows matching both cID and the control archive code; used by
        /// GetCtrlContradistinguish_DetailByCtrlArchiveCode, which keeps only the first row.
        /// </summary>
        private SqlCommand GetLoadCmdByCtrlArchiveCode(string id, string CtrlArchiveCode)
        {
            if (!(mLoadByIDCtrlArchiveCodeCmd != null && (mLoadByIDCtrlArchiveCodeCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
              string commandText = "select "
                + "cID,"  
			    + "cCtrlArchiveCode,"  
			    + "cBudgetArchiveCode,"  
			    + "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
		        commandText = commandText.Remove(commandText.Length-1, 1);
		        commandText += " from BG_CtrlContradistinguish_Detail";
		        // Both conditions must hold, so the same cID with a different control archive code
		        // returns no row.
		        commandText += " where cID=@cID and cCtrlArchiveCode =@cCtrlArchiveCode";
		        commandText += " order by cID";

                mLoadByIDCtrlArchiveCodeCmd = Transaction.NewCommand();
                mLoadByIDCtrlArchiveCodeCmd.CommandType = CommandType.Text;
                mLoadByIDCtrlArchiveCodeCmd.CommandText = commandText;
                mLoadByIDCtrlArchiveCodeCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar,36);
                // The archive code parameters allow up to 90 characters, while cID allows up to
                // 36.
                mLoadByIDCtrlArchiveCodeCmd.Parameters.Add(cCtrlArchiveCode_Parm, SqlDbType.NVarChar,90);
            }

            mLoadByIDCtrlArchiveCodeCmd.Parameters[cID_Parm].Value = id;
            mLoadByIDCtrlArchiveCodeCmd.Parameters[cCtrlArchiveCode_Parm].Value = CtrlArchiveCode;
            return mLoadByIDCtrlArchiveCodeCmd;
        }
        #endregion

        #region SqlCommand GetLoadCmdByBudgetArchiveCode(string id, string BudgetArchiveCode)方法
        /// <summary>
        /// Same pattern as GetLoadCmdByCtrlArchiveCode, but it filters on the budget archive code
        /// and has its own cached command, so the two queries never share parameter lists.
        /// </summary>
        private SqlCommand GetLoadCmdByBudgetArchiveCode(string id, string BudgetArchiveCode)
        {
            if (!(mLoadByIDBudgetArchiveCodeCmd != null && (mLoadByIDBudgetArchiveCodeCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
              string commandText = "select "
                + "cID,"  
			    + "cCtrlArchiveCode,"  
			    + "cBudgetArchiveCode,"  
			    + "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
		        commandText = commandText.Remove(commandText.Length-1, 1);
		        commandText += " from BG_CtrlContradistinguish_Detail";
		        commandText += " where cID=@cID and cBudgetArchiveCode =@cBudgetArchiveCode";
		        commandText += " order by cID";

                mLoadByIDBudgetArchiveCodeCmd = Transaction.NewCommand();
                mLoadByIDBudgetArchiveCodeCmd.CommandType = CommandType.Text;
                mLoadByIDBudgetArchiveCodeCmd.CommandText = commandText;
                mLoadByIDBudgetArchiveCodeCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar,36);
                mLoadByIDBudgetArchiveCodeCmd.Parameters.Add(cBudgetArchiveCode_Parm, SqlDbType.NVarChar,90);
            }

            mLoadByIDBudgetArchiveCodeCmd.Parameters[cID_Parm].Value = id;
            mLoadByIDBudgetArchiveCodeCmd.Parameters[cBudgetArchiveCode_Parm].Value = BudgetArchiveCode;
            return mLoadByIDBudgetArchiveCodeCmd;
        }
        #endregion

        #region SqlCommand GetInsertCmd()方法
        ///<summary>
		///GetInsertCmd()方法
		///获取类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail新增记录的SqlCommand
		///</summary>
		///<returns>新增记录的SqlCommand</returns>
		private SqlCommand GetInsertCmd()
		{
            // Insert, update and delete commands use the same rebuild rule as the load commands.
            // Update calls these getters several times per row and relies on each call returning
            // the same instance.
            if (mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;

		        string commandText = "insert into BG_CtrlContradistinguish_Detail(";
		        commandText += "cID,";
		        commandText += "cCtrlArchiveCode,";
		        commandText += "cBudgetArchiveCode,";
		        // Each column list is built with a trailing comma that is then removed, giving
		        // "(cID,cCtrlArchiveCode,cBudgetArchiveCode)
		        // values(@cID,@cCtrlArchiveCode,@cBudgetArchiveCode)".
		        commandText = commandText.Remove(commandText.Length-1, 1);
		        commandText += ") values(";
		        commandText += "@cID,";
		        commandText += "@cCtrlArchiveCode,";
		        commandText += "@cBudgetArchiveCode,";
		        commandText = commandText.Remove(commandText.Length-1, 1);
		        commandText += ")";

                mInsertCmd.CommandText = commandText;
                mInsertCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar,36);
                mInsertCmd.Parameters.Add(cCtrlArchiveCode_Parm, SqlDbType.NVarChar,90);
                mInsertCmd.Parameters.Add(cBudgetArchiveCode_Parm, SqlDbType.NVarChar,90);

            }

            // Parameter values are not set here; Update fills all three before each
            // ExecuteNonQuery.
            return mInsertCmd;
		}
        #endregion

        #region SqlCommand GetDeleteCmd()方法
        ///<summary>
		///GetDeleteCmd()方法
		///获取类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail删除记录的SqlCommand
		///</summary>
		///<returns>删除记录的SqlCommand</returns>
		private SqlCommand GetDeleteCmd()
		{
            if (mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
		        // Matches on cID only, so every row with that cID is removed, whatever its archive
		        // codes.
		        mDeleteCmd.CommandText = "Delete from BG_CtrlContradistinguish_Detail where cID=@cID";
                mDeleteCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar,36);
            }
            return mDeleteCmd;
		}
        #endregion

        #region SqlCommand GetUpdateCmd()方法
        ///<summary>
		///GetUpdateCmd()方法
		///获取类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail更新记录的SqlCommand
		///</summary>
		///<returns>更新记录的SqlCommand</returns>
		private SqlCommand GetUpdateCmd()
		{
            if (mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;

		        // Leaves cID unchanged and uses it only in the where clause; only the two archive
		        // code columns are rewritten, and tStamp is neither set nor compared.
		        string commandText = "UPdate BG_CtrlContradistinguish_Detail set ";
		        commandText += "cCtrlArchiveCode=@cCtrlArchiveCode,";
		        commandText += "cBudgetArchiveCode=@cBudgetArchiveCode,";
		        commandText = commandText.Remove(commandText.Length-1, 1);
		        commandText += " where cID=@cID";

                mUpdateCmd.CommandText = commandText;
                mUpdateCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar,36);
                mUpdateCmd.Parameters.Add(cCtrlArchiveCode_Parm, SqlDbType.NVarChar,90);
                mUpdateCmd.Parameters.Add(cBudgetArchiveCode_Parm, SqlDbType.NVarChar,90);
            }
            
            return mUpdateCmd;
		}
        #endregion

        #region 构造函数

        /// <summary>
        /// Passes the login data and the transaction wrapper to AccessBase, which exposes the
        /// wrapper as the Transaction used by every method here.
        /// </summary>
        public CtrlContradistinguish_DetailAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {

        }
        #endregion

        #region CtrlContradistinguish_Detail BindCtrlContradistinguish_Detail(SqlDataReader dr) 方法
        ///<summary>
		///CtrlContradistinguish_Detail BindCtrlContradistinguish_Detail(SqlDataReader dr)
		///将SqlDataReader中的数据绑定到类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail的BO中
		///</summary>
		///<param name="dr">BG_CtrlContradistinguish_Detail的SqlDataReader</param>
		///<returns>BG_CtrlContradistinguish_Detail的BO</returns>
        private BO.CtrlContradistinguish_Detail BindCtrlContradistinguish_Detail(SqlDataReader dr)
		{
			// Reads columns by name through the Field constants; Convert.ToString turns a DBNull
			// column into an empty string rather than null.
			BO.CtrlContradistinguish_Detail obj = new BO.CtrlContradistinguish_Detail();
			obj.ID = Convert.ToString(dr[cID_Field]);
			obj.CtrlArchiveCode = Convert.ToString(dr[cCtrlArchiveCode_Field]);
			obj.BudgetArchiveCode = Convert.ToString(dr[cBudgetArchiveCode_Field]);
			// Stamp holds the text form of tStamp; Update later treats a non-empty Stamp as
			// meaning the row already exists.
			obj.Stamp = Convert.ToString(dr[tStamp_Field]);
			return obj;
        }

        #endregion

        #region 实现的功能

        #region CtrlContradistinguish_Detail GetCtrlContradistinguish_DetailByCtrlArchiveCode(string id, string CtrlArchiveCode) 方法
        public CtrlContradistinguish_Detail GetCtrlContradistinguish_DetailByCtrlArchiveCode(string id, string CtrlArchiveCode)
        {
            // Open must come before ExecuteReader, and the finally block closes the wrapper
            // whether the read succeeds, returns early or throws.
            this.Transaction.Open();
            try
            {
                SqlDataReader dr = this.GetLoadCmdByCtrlArchiveCode(id, CtrlArchiveCode).ExecuteReader();
                // Only the first matching row is bound; the method returns null when no row
                // matches.
                if (dr.Read())
                {
                    CtrlContradistinguish_Detail obj = BindCtrlContradistinguish_Detail(dr);
                    // The reader is closed before returning so the connection is free for the next
                    // command.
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
        #endregion

        #region CtrlContradistinguish_DetailCollection GetCtrlContradistinguish_DetailByBudgetArchiveCode(string id, string BudgetArchiveCode) 方法
        /// <summary>
        /// Unlike the control archive code lookup, this returns every matching row, and it returns
        /// an empty collection when none match.
        /// </summary>
        public CtrlContradistinguish_DetailCollection GetCtrlContradistinguish_DetailByBudgetArchiveCode(string id, string BudgetArchiveCode)
        {
            this.Transaction.Open();
            try
            {
                CtrlContradistinguish_DetailCollection objs = new CtrlContradistinguish_DetailCollection();
                SqlDataReader dr = this.GetLoadCmdByBudgetArchiveCode(id, BudgetArchiveCode).ExecuteReader();

                // Rows arrive in cID order, as set by the command's order by clause.
                while (dr.Read())
                {
                    CtrlContradistinguish_Detail obj = BindCtrlContradistinguish_Detail(dr);
                    objs.Add(obj);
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
        #endregion

        #region bool Contains(string id) 方法
        ///<summary>
		///bool Contains(string id)
		///判断类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail是否存在主键为id的记录
		///</summary>
		///<param name="id">id</param>
		///<returns>存在返回true</returns>
		///<returns>不存在返回false</returns>
		public bool Contains(string id)
		{
            //Open数据库
            this.Transaction.Open();
            try
            {
                // Reuses the by-id load command and only checks whether one row exists; the
                // selected values are never read.
                SqlDataReader dr = this.GetLoadCmd(id).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        #endregion

        #region CtrlContradistinguish_DetailCollection GetCtrlContradistinguish_Details(string id) 方法
        ///<summary>
		///CtrlContradistinguish_DetailCollection GetCtrlContradistinguish_Details(string id)
		///获取类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail的主键为id的记录
		///</summary>
		///<param name="id">id</param>
		///<returns>BG_CtrlContradistinguish_Detail主键为id的记录的CtrlContradistinguish_DetailCollection</returns>
        public CtrlContradistinguish_DetailCollection GetCtrlContradistinguish_Details(string id)
        {
            this.Transaction.Open();
            try
            {
                CtrlContradistinguish_DetailCollection objs = new CtrlContradistinguish_DetailCollection();
                // Runs the same cID query as Contains but binds every returned row, so the
                // collection is empty when the id is not found.
                SqlDataReader dr = this.GetLoadCmd(id).ExecuteReader();

                while (dr.Read())
                {
                    objs.Add(BindCtrlContradistinguish_Detail(dr));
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
        #endregion

        #region void Update(CtrlContradistinguish_DetailCollection objs)方法
        ///<summary>
		///void Update(CtrlContradistinguish_DetailCollection objs)
		///更新类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail的CtrlContradistinguish_Details中对应数据
		///</summary>
        public void Update(CtrlContradistinguish_DetailCollection objs)
		{
            this.Transaction.Open();
            // Begin is called after Open, so the serializable transaction runs on the opened
            // wrapper; Commit or RollBack below ends it before Close in finally.
            this.Transaction.Begin(IsolationLevel.Serializable);
		    try
		    {
			    foreach(CtrlContradistinguish_Detail obj in objs)
			    {
                    // Chooses the statement per object. An object whose Stamp is the empty string
                    // is inserted as a new row; any other Stamp, such as one read back by Bind,
                    // leads to an update keyed on obj.ID.
                    if (obj.Stamp != "")
                    {
                        // The four GetUpdateCmd calls must return one cached command, so the
                        // values set here are the ones ExecuteNonQuery sends.
                        this.GetUpdateCmd().Parameters[cID_Parm].Value = obj.ID;
                        this.GetUpdateCmd().Parameters[cCtrlArchiveCode_Parm].Value = obj.CtrlArchiveCode;
                        this.GetUpdateCmd().Parameters[cBudgetArchiveCode_Parm].Value = obj.BudgetArchiveCode;
                        this.GetUpdateCmd().ExecuteNonQuery();
                    }
                    else 
                    {
                        this.GetInsertCmd().Parameters[cID_Parm].Value = obj.ID;
                        this.GetInsertCmd().Parameters[cCtrlArchiveCode_Parm].Value = obj.CtrlArchiveCode;
                        this.GetInsertCmd().Parameters[cBudgetArchiveCode_Parm].Value = obj.BudgetArchiveCode;
                        // Inserting an ID that already exists fails only if the database enforces
                        // a key on cID; such a failure is caught below and rolls back the whole
                        // batch.
                        this.GetInsertCmd().ExecuteNonQuery();
                    }
			    }
                // Commits once, after every object in the collection has been written, so a partly
                // processed collection is never saved; an empty collection commits with no
                // statements.
                this.Transaction.Commit();
            }
		    catch(Exception ex)
		    {
                // Undoes every insert and update already run in this call before the exception is
                // rethrown.
                this.Transaction.RollBack();
			    throw ex;
		    }
            finally
            {
                this.Transaction.Close();
            }
		}
        #endregion

		#region void Delete(string id)
		///<summary>
		///void Delete(string id)
		///删除类CtrlContradistinguish_DetailAccess对应表BG_CtrlContradistinguish_Detail中主键为id的记录
		///</summary>
		///<param name="id">id</param>
        public void Delete(string id)
        {
            this.Transaction.Open();
            // Uses the same serializable transaction as Update, so the delete is either committed
            // in full or rolled back when ExecuteNonQuery throws.
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // The id is stored on the cached delete command before the second GetDeleteCmd
                // call runs it, which relies on both calls returning the same instance.
                this.GetDeleteCmd().Parameters[cID_Parm].Value = id;
                this.GetDeleteCmd().ExecuteNonQuery();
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
        
        #endregion
    }
}
