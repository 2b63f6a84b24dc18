/*
 * Reads, inserts and deletes rows of the BG_BudgetFormulaParse table. Rows are grouped by cPKID,
 * and every row that Update writes from one collection gets that collection's PKID. Each public
 * method opens the inherited Transaction, gets a cached SqlCommand from one of the Get...Cmd
 * builders, runs it and closes the transaction in finally. Update and Delete also begin a
 * serializable transaction and then commit or roll back. BindBudgetFormulaParse turns each reader
 * row into a BudgetFormulaParse.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// description: BG_BudgetFormulaParse’˝≤ľ∑√Őň¿‡
    /// </summary>
    public class BudgetFormulaParseAccess : AccessBase
    {
        #region "Sql Parameters"
        /// <summary>
        /// Commands are cached on this instance and each Get...Cmd builder decides whether to reuse
        /// one; parameter values are written onto the cached object, so they stay there until
        /// overwritten.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByPKIDCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        #endregion

        #region "Parameter Name"
        /// <summary>
        /// These names must match the @ placeholders in the SQL text built below; the load-by-key
        /// and delete commands use only cPKID, while the insert uses all sixteen.
        /// </summary>
        private const String cPKID_Parm = "@cPKID"; 
        private const String iIndex_Parm = "@iIndex"; 
        private const String cExpr_Parm = "@cExpr"; 
        private const String cVersion_Parm = "@cVersion"; 
        private const String cItem_Parm = "@cItem"; 
        private const String cTarget_Parm = "@cTarget"; 
        private const String cPeriodType_Parm = "@cPeriodType"; 
        private const String cPeriod_Parm = "@cPeriod"; 
        private const String cCaliberKey1_Parm = "@cCaliberKey1"; 
        private const String cCaliberCode1_Parm = "@cCaliberCode1"; 
        private const String cCaliberKey2_Parm = "@cCaliberKey2"; 
        private const String cCaliberCode2_Parm = "@cCaliberCode2"; 
        private const String cCaliberKey3_Parm = "@cCaliberKey3"; 
        private const String cCaliberCode3_Parm = "@cCaliberCode3"; 
        private const String cAccount_Parm = "@cAccount"; 
		private const String cYear_Parm = "@cYear"; 
        #endregion

        #region "Database Field"
        /// <summary>
        /// Column names read from the SqlDataReader in BindBudgetFormulaParse; they must equal the
        /// column names or aliases in the select lists.
        /// </summary>
        private const String cPKID_Field = "cPKID"; 
        private const String iIndex_Field = "iIndex"; 
        private const String cExpr_Field = "cExpr"; 
        private const String cVersion_Field = "cVersion"; 
        private const String cItem_Field = "cItem"; 
        private const String cTarget_Field = "cTarget"; 
        private const String cPeriodType_Field = "cPeriodType"; 
        private const String cPeriod_Field = "cPeriod"; 
        private const String cCaliberKey1_Field = "cCaliberKey1"; 
        private const String cCaliberCode1_Field = "cCaliberCode1"; 
        private const String cCaliberKey2_Field = "cCaliberKey2"; 
        private const String cCaliberCode2_Field = "cCaliberCode2"; 
        private const String cCaliberKey3_Field = "cCaliberKey3"; 
        private const String cCaliberCode3_Field = "cCaliberCode3"; 
        private const String cAccount_Field = "cAccount"; 
		private const String cYear_Field = "cYear"; 
        /// <summary>
        /// tStamp is only ever read, through the alias in the select text; the insert never
        /// supplies it.
        /// </summary>
        private const String tStamp_Field = "tStamp"; 
        #endregion

        #region "Sql Parameter Declare"
        /// <summary>
        /// Reuses the cached command when it exists and either carries a transaction or no SQL
        /// transaction is open; otherwise it builds a new one from Transaction.NewCommand, so a
        /// command made outside a transaction is replaced once one begins.
        /// </summary>
        private SqlCommand GetLoadCmd()
        {
            if(!(mLoadCmd != null && (mLoadCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                String strSql = "select ";
                strSql += "cPKID,";
                strSql += "iIndex,";
                strSql += "cExpr,";
                strSql += "cVersion,";
                strSql += "cItem,";
                strSql += "cTarget,";
                strSql += "cPeriodType,";
                strSql += "cPeriod,";
                strSql += "cCaliberKey1,";
                strSql += "cCaliberCode1,";
                strSql += "cCaliberKey2,";
                strSql += "cCaliberCode2,";
                strSql += "cCaliberKey3,";
                strSql += "cCaliberCode3,";
                strSql += "cAccount,";
                strSql += "cYear,";
                // tStamp is cast to money and written as text with style 2, so
                // BindBudgetFormulaParse receives it as a string rather than as binary.
                strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                // Every column line ends with a comma, and Remove drops the last one before the
                // from clause, so "...cYear,... AS tStamp," becomes "...cYear,... AS tStamp from
                // BG_BudgetFormulaParse ..."; columns can be added or removed without editing the
                // tail.
                strSql = strSql.Remove(strSql.Length - 1, 1) + " from BG_BudgetFormulaParse order by cPKID";
                mLoadCmd.CommandText = strSql;
            }
            return mLoadCmd;
        }

        /// <summary>
        /// Same select, filtered on cPKID so that it returns every row of one group; the text and
        /// parameter are built only once, but the key value is set on every call, including when
        /// the cached command is reused.
        /// </summary>
        private SqlCommand GetLoadCmd(String pkid)
        {
            if(!(mLoadByPKIDCmd != null && (mLoadByPKIDCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                String strSql = "select ";
                strSql += "cPKID,";
                strSql += "iIndex,";
                strSql += "cExpr,";
                strSql += "cVersion,";
                strSql += "cItem,";
                strSql += "cTarget,";
                strSql += "cPeriodType,";
                strSql += "cPeriod,";
                strSql += "cCaliberKey1,";
                strSql += "cCaliberCode1,";
                strSql += "cCaliberKey2,";
                strSql += "cCaliberCode2,";
                strSql += "cCaliberKey3,";
                strSql += "cCaliberCode3,";
                strSql += "cAccount,";
                strSql += "cYear,";
                strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                strSql = strSql.Remove(strSql.Length - 1, 1) + " from BG_BudgetFormulaParse where cPKID=@cPKID order by cPKID";
                mLoadByPKIDCmd = Transaction.NewCommand();
                mLoadByPKIDCmd.CommandType = CommandType.Text;
                mLoadByPKIDCmd.CommandText = strSql;
                mLoadByPKIDCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
            }
            mLoadByPKIDCmd.Parameters[cPKID_Parm].Value = pkid; 
            return mLoadByPKIDCmd;
        }

        /// <summary>
        /// Inserts the sixteen writable columns and leaves out tStamp; the parameters are added
        /// once, with their SQL types and sizes, and Update fills their values for each row.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if(!(mInsertCmd != null && (mInsertCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                String strSql = "insert into BG_BudgetFormulaParse(";
                strSql += "cPKID,";
                strSql += "iIndex,";
                strSql += "cExpr,";
                strSql += "cVersion,";
                strSql += "cItem,";
                strSql += "cTarget,";
                strSql += "cPeriodType,";
                strSql += "cPeriod,";
                strSql += "cCaliberKey1,";
                strSql += "cCaliberCode1,";
                strSql += "cCaliberKey2,";
                strSql += "cCaliberCode2,";
                strSql += "cCaliberKey3,";
                strSql += "cCaliberCode3,";
                strSql += "cAccount,";
                strSql += "cYear,";
                // Same trailing-comma trim as in the select builders, done twice: once to close
                // the column list and once below to close the values list; the two lists must stay
                // in the same order.
                strSql = strSql.Remove(strSql.Length - 1, 1) + ") values(";
                strSql += "@cPKID,";
                strSql += "@iIndex,";
                strSql += "@cExpr,";
                strSql += "@cVersion,";
                strSql += "@cItem,";
                strSql += "@cTarget,";
                strSql += "@cPeriodType,";
                strSql += "@cPeriod,";
                strSql += "@cCaliberKey1,";
                strSql += "@cCaliberCode1,";
                strSql += "@cCaliberKey2,";
                strSql += "@cCaliberCode2,";
                strSql += "@cCaliberKey3,";
                strSql += "@cCaliberCode3,";
                strSql += "@cAccount,";
                strSql += "@cYear,";
                strSql = strSql.Remove(strSql.Length - 1, 1) + ")";
                mInsertCmd.CommandText = strSql;
                mInsertCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(iIndex_Parm, SqlDbType.Int); 
                mInsertCmd.Parameters.Add(cExpr_Parm, SqlDbType.NVarChar, 400);
                mInsertCmd.Parameters.Add(cVersion_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cItem_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cTarget_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cPeriodType_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cPeriod_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cCaliberKey1_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cCaliberCode1_Parm, SqlDbType.NVarChar, 120);
                mInsertCmd.Parameters.Add(cCaliberKey2_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cCaliberCode2_Parm, SqlDbType.NVarChar, 120);
                mInsertCmd.Parameters.Add(cCaliberKey3_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cCaliberCode3_Parm, SqlDbType.NVarChar, 120);
                mInsertCmd.Parameters.Add(cAccount_Parm, SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(cYear_Parm, SqlDbType.NVarChar, 50);
            }
            return mInsertCmd;
        }

        /// <summary>
        /// Deletes by cPKID, so it removes every row stored under that key, not a single row.
        /// </summary>
        private SqlCommand GetDeleteCmd()
        {
            if(!(mDeleteCmd != null && (mDeleteCmd.Transaction != null || !Transaction.IsSqlTransactionExist)))
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "Delete from BG_BudgetFormulaParse where cPKID=@cPKID";
                mDeleteCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
            }
            return mDeleteCmd;
        }

        /// <summary>
        /// Both arguments go to AccessBase; the Transaction member used by every method here is
        /// inherited, not declared in this class.
        /// </summary>
        public  BudgetFormulaParseAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
        {
        }
        #endregion

        #region "Bind Data"
        /// <summary>
        /// Maps the current reader row onto a new BudgetFormulaParse, so Read must already have
        /// moved the reader onto a row; cPKID is not copied because the key lives on the
        /// collection.
        /// </summary>
        private BudgetFormulaParse BindBudgetFormulaParse(SqlDataReader dr)
        {
            BudgetFormulaParse objBudgetFormulaParse = new BudgetFormulaParse();
            // Index passes through Int16 before widening to Int32, so a stored value above 32767
            // or below -32768 throws OverflowException, and a NULL iIndex throws
            // InvalidCastException.
            objBudgetFormulaParse.Index = (Int32)Convert.ToInt16(dr[iIndex_Field]);
            // Convert.ToString turns a DBNull column into an empty string, so NULL text columns
            // come back as "" rather than null.
            objBudgetFormulaParse.Expr = Convert.ToString(dr[cExpr_Field]);
            objBudgetFormulaParse.Version = Convert.ToString(dr[cVersion_Field]);
            objBudgetFormulaParse.Item = Convert.ToString(dr[cItem_Field]);
            objBudgetFormulaParse.Target = Convert.ToString(dr[cTarget_Field]);
            objBudgetFormulaParse.PeriodType = Convert.ToString(dr[cPeriodType_Field]);
            objBudgetFormulaParse.Period = Convert.ToString(dr[cPeriod_Field]);
            objBudgetFormulaParse.CaliberKey1 = Convert.ToString(dr[cCaliberKey1_Field]);
            objBudgetFormulaParse.CaliberCode1 = Convert.ToString(dr[cCaliberCode1_Field]);
            objBudgetFormulaParse.CaliberKey2 = Convert.ToString(dr[cCaliberKey2_Field]);
            objBudgetFormulaParse.CaliberCode2 = Convert.ToString(dr[cCaliberCode2_Field]);
            objBudgetFormulaParse.CaliberKey3 = Convert.ToString(dr[cCaliberKey3_Field]);
            objBudgetFormulaParse.CaliberCode3 = Convert.ToString(dr[cCaliberCode3_Field]);
            objBudgetFormulaParse.Account = Convert.ToString(dr[cAccount_Field]);
            objBudgetFormulaParse.Year = Convert.ToString(dr[cYear_Field]);
            objBudgetFormulaParse.Stamp = Convert.ToString(dr[tStamp_Field]);
            return objBudgetFormulaParse;
        }
        #endregion

        #region "Methord Implement"
        /// <summary>
        /// Returns a collection keyed by pkid that holds every row with that cPKID: a key with
        /// three rows gives PKID = pkid and three items, and an unknown key gives an empty
        /// collection. Only Open and Close are called here, not Begin.
        /// </summary>
        public BudgetFormulaParseCollection GetBudgetFormulaParses(String pkid)
        {
             Transaction.Open();
            try
            {
                BudgetFormulaParseCollection objBudgetFormulaParses = new BudgetFormulaParseCollection(pkid);
                SqlDataReader dr = GetLoadCmd(pkid).ExecuteReader();
                while(dr.Read())
                    objBudgetFormulaParses.Add(BindBudgetFormulaParse(dr));
		        dr.Close();
                return objBudgetFormulaParses;
            }
            catch(Exception Exp) 
            { 
                throw Exp; 
            }
             finally 
            { 
                Transaction.Close();
            }
        }

        /// <summary>
        /// Inserts one row per item, all under objs.PKID, inside a single serializable transaction,
        /// so either every row is written or none is. It issues inserts only. An empty collection
        /// runs no command and commits an empty transaction.
        /// </summary>
        public void Update(BudgetFormulaParseCollection objs)
        {
             Transaction.Open();
             Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                foreach(BudgetFormulaParse obj in objs) 
                {
                    // Every GetInsertCmd() call must return the same cached command, otherwise
                    // values set on earlier lines would sit on a discarded object; this holds
                    // while the cached command carries a transaction or none is open. The key
                    // comes from the collection, not from the item.
                    GetInsertCmd().Parameters[cPKID_Parm].Value = objs.PKID; 
                    GetInsertCmd().Parameters[iIndex_Parm].Value = obj.Index; 
                    GetInsertCmd().Parameters[cExpr_Parm].Value = obj.Expr; 
                    GetInsertCmd().Parameters[cVersion_Parm].Value = obj.Version; 
                    GetInsertCmd().Parameters[cItem_Parm].Value = obj.Item; 
                    GetInsertCmd().Parameters[cTarget_Parm].Value = obj.Target; 
                    GetInsertCmd().Parameters[cPeriodType_Parm].Value = obj.PeriodType; 
                    GetInsertCmd().Parameters[cPeriod_Parm].Value = obj.Period; 
                    GetInsertCmd().Parameters[cCaliberKey1_Parm].Value = obj.CaliberKey1; 
                    GetInsertCmd().Parameters[cCaliberCode1_Parm].Value = obj.CaliberCode1; 
                    GetInsertCmd().Parameters[cCaliberKey2_Parm].Value = obj.CaliberKey2; 
                    GetInsertCmd().Parameters[cCaliberCode2_Parm].Value = obj.CaliberCode2; 
                    GetInsertCmd().Parameters[cCaliberKey3_Parm].Value = obj.CaliberKey3; 
                    GetInsertCmd().Parameters[cCaliberCode3_Parm].Value = obj.CaliberCode3; 
                    GetInsertCmd().Parameters[cAccount_Parm].Value = obj.Account; 
                    GetInsertCmd().Parameters[cYear_Parm].Value = obj.Year; 
                    // The values set for one item stay on the command, and the next item
                    // overwrites all sixteen before its own insert runs.
                    GetInsertCmd().ExecuteNonQuery();
                }
                Transaction.Commit();
            }
            catch(Exception Exp)
			{
				// The failure is recognised by the constraint name inside the message text; if the
				// message lacks that exact name, this branch is skipped and the raw exception is
				// rethrown below.
				if(Exp.Message.Contains("FK_BG_BudgetFormulaParse_BG_Item"))
				{
					// Rolls back and then throws a user-facing message saying the formula refers
					// to budget items that have not been issued; the original exception is not
					// attached.
					Transaction.RollBack();
					throw new Exception("预算数公式中存在没有下发的预算项目，请修改预算数公式后再进行下发和接收！");
                }

                // Any other failure also rolls back, and then the same exception object is
                // rethrown.
                Transaction.RollBack();
                throw Exp;
            }
            finally
            {
                // Close runs on both success and failure, after Commit or RollBack.
                Transaction.Close();
            }
        }

        /// <summary>
        /// Removes every row whose cPKID equals pkid inside a serializable transaction; a key with
        /// no rows deletes nothing and still commits.
        /// </summary>
        public void Delete(String pkid)
        {
             Transaction.Open();
             Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                GetDeleteCmd().Parameters[cPKID_Parm].Value = pkid; 
                GetDeleteCmd().ExecuteNonQuery();
                Transaction.Commit();
            }
            catch(Exception Exp)
            {
                // Rolls back so a failed delete leaves the group's rows in place before the
                // exception is rethrown.
                Transaction.RollBack();
                throw Exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        #endregion
    }
}
