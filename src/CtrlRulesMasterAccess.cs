/*
 * Reads and writes rows of the BG_CtrlRulesMaster table, where each rule is identified by an item
 * code plus a target group. Each SQL command is built once and cached in a field, then reused with
 * fresh parameter values. It is rebuilt when it has no transaction but the shared
 * TransactionWrapper reports that one exists. The public read methods open the wrapper, run one
 * cached command, map rows through BindCtrlRulesMaster and close the wrapper in finally. The write
 * methods also begin a Serializable transaction, call a ValidityData overload to compare
 * timestamps before changing anything, and then commit or roll back.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Data access for control rule master rows. It builds its commands from the base class's
	/// Transaction and converts reader rows into CtrlRulesMaster objects.
	/// </summary>
	public class CtrlRulesMasterAccess : AccessBase
	{
	
		private const string cID_Parm = "@cID";
		private const string cItemCode_Parm = "@cItemCode";
		private const string cTargetGroup_Parm = "@cTargetGroup";
		private const string iAverageFunction_Parm = "@iAverageFunction";
		private const string cCaliberKey1_Parm = "@cCaliberKey1";
		private const string cCaliberKey2_Parm = "@cCaliberKey2";
		private const string cCaliberKey3_Parm = "@cCaliberKey3";
		private const string bStartCtrl_Parm = "@bStartCtrl";
		private const string cCaliberGroupCode_Parm = "@cCaliberGroupCode";
		private const string cCaliberKey_Parm = "@cCaliberKey";
		
		/// <summary>
		/// Column names used both to build SQL text and to index the SqlDataReader in
		/// BindCtrlRulesMaster. tStamp is the alias given to the converted timestamp column, not
		/// the raw column.
		/// </summary>
		private const string cID_Field = "cID";
		private const string cItemCode_Field = "cItemCode";
		private const string cTargetGroup_Field = "cTargetGroup";
		private const string iAverageFunction_Field = "iAverageFunction";
		private const string cCaliberKey1_Field = "cCaliberKey1";
		private const string cCaliberKey2_Field = "cCaliberKey2";
		private const string cCaliberKey3_Field = "cCaliberKey3";
		private const string bStartCtrl_Field = "bStartCtrl";
		private const string tStamp_Field = "tStamp";

		#region Comands and Parameters for data access

		/// <summary>
		/// Cached commands, one per query shape. Each is created lazily by its Get...Cmd method and
		/// replaced when a transaction has appeared since it was built.
		/// </summary>
		private SqlCommand mLoadCmd;	
		private SqlCommand mLoadByItemCodeCmd;	
		private SqlCommand mLoadByItemTargetGroupCodeCmd;
        private SqlCommand mLoadByItemTargetGroupCodeForCheckOnlyCmd;
		private SqlCommand mInsertCmd;	
		private SqlCommand mDeleteCmd;
		private SqlCommand mUpdateCmd;

        /// <summary>
        /// Cached commands for the caliber key lookup and the caliber group join. Both follow the
        /// same rebuild rule as the commands above.
        /// </summary>
        private SqlCommand mLoadByCaliberKeyCmd;
        private SqlCommand mLoadByCtrlCaliberGroupCmd;
        /// <summary>
        /// 按范围控制组代码查找
        /// </summary>
        /// <param name="CtrlCaliberGroupCode"></param>
        /// <returns></returns>
        private SqlCommand GetLoadCmdByCtrlCaliberGroup(string CtrlCaliberGroupCode)
        {
            // Rebuild when nothing is cached yet, or when the cached command has no transaction
            // but the wrapper now has one. Otherwise a command built outside a transaction would
            // be reused inside it.
            if (this.mLoadByCtrlCaliberGroupCmd == null
                || (this.mLoadByCtrlCaliberGroupCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
            {
                // DISTINCT is needed because the join to BG_CtrlRulesDetail can match one master
                // row several times, once per detail row in the group. Without it, a master would
                // appear in the result more than once.
                string strSql = "select distinct ";
                strSql += "A." + cID_Field + ",";
                strSql += "A." + cItemCode_Field + ",";
                strSql += "A." + cTargetGroup_Field + ",";
                strSql += "A." + iAverageFunction_Field + ",";
                strSql += "A." + cCaliberKey1_Field + ",";
                strSql += "A." + cCaliberKey2_Field + ",";
                strSql += "A." + cCaliberKey3_Field + ",";
                strSql += "A." + bStartCtrl_Field + ",";
                strSql += "CONVERT(nvarchar, CONVERT(money,A.tstamp),2) AS " + tStamp_Field + ",";
                // Remove drops the trailing comma left by the field list. For example
                // "...bStartCtrl,CONVERT(...) AS tStamp," becomes "...AS tStamp" before " from" is
                // appended.
                strSql = strSql.Remove(strSql.Length - 1, 1) + " from BG_CtrlRulesMaster as A,BG_CtrlRulesDetail as B where A.cID = B.cID and B.cCaliberGroupCode=@cCaliberGroupCode order by A." + cItemCode_Field;
                this.mLoadByCtrlCaliberGroupCmd = this.Transaction.NewCommand();
                this.mLoadByCtrlCaliberGroupCmd.CommandType = CommandType.Text;
                this.mLoadByCtrlCaliberGroupCmd.CommandText = strSql;
                this.mLoadByCtrlCaliberGroupCmd.Parameters.Add(cCaliberGroupCode_Parm, SqlDbType.NVarChar, 20);

            }
            // The parameter value is set on every call, whether or not the command was just
            // rebuilt. The same cached command therefore serves every group code.
            this.mLoadByCtrlCaliberGroupCmd.Parameters[cCaliberGroupCode_Parm].Value = CtrlCaliberGroupCode;
            return this.mLoadByCtrlCaliberGroupCmd;
        }
		/// <summary>
		/// Loads every master row, ordered by item code. This command takes no parameters, so it
		/// can be returned as is once built.
		/// </summary>
		private SqlCommand GetLoadCmd()
		{
			// Same rebuild condition as the other commands: build when missing, or when a
			// transaction exists but the cached command was made without one.
			if (this.mLoadCmd == null 
				|| (this.mLoadCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				this.mLoadCmd = Transaction.NewCommand();
				this.mLoadCmd.CommandType = CommandType.Text;

				string strSql = "select ";
				strSql += cID_Field + ",";
				strSql += cItemCode_Field + ",";
				strSql += cTargetGroup_Field + ",";
				strSql += iAverageFunction_Field + ",";
				strSql += cCaliberKey1_Field + ",";
				strSql += cCaliberKey2_Field + ",";
				strSql += cCaliberKey3_Field + ",";
				strSql += bStartCtrl_Field + ",";
				strSql += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS "+tStamp_Field+",";
				// The timestamp is cast to money and then to nvarchar, which gives a text Stamp.
				// ValidityData compares this text as a string against the Stamp the caller holds.
				strSql = strSql.Remove(strSql.Length-1,1) + " from BG_CtrlRulesMaster order by " + cItemCode_Field;
	
				this.mLoadCmd.CommandText = strSql;
			}

			return this.mLoadCmd;
		}

        /// <summary>
        /// Finds the item codes of rules that use a given caliber key in any of their three key
        /// slots. CheckCtrlRuleCaliber only needs to know whether any such row exists.
        /// </summary>
        private SqlCommand GetLoadCmdByCaliberKey(string cCaliberKey)
        {
            if (this.mLoadByCaliberKeyCmd == null
                || (this.mLoadByCaliberKeyCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
            {
                mLoadByCaliberKeyCmd = Transaction.NewCommand();
                mLoadByCaliberKeyCmd.CommandType = CommandType.Text;

                string strSql = "select ";
                
                strSql += cItemCode_Field + ",";
                // Only cItemCode is selected, so rows from this command cannot be passed to
                // BindCtrlRulesMaster. The single parameter is reused in all three OR comparisons.
                strSql = strSql.Remove(strSql.Length - 1, 1) + " from BG_CtrlRulesMaster";
                strSql += " where " + cCaliberKey1_Field + " =" + cCaliberKey_Parm
                        + " or " + cCaliberKey2_Field + " =" + cCaliberKey_Parm
                        + " or " + cCaliberKey3_Field + " =" + cCaliberKey_Parm;
                strSql += " order by " + cItemCode_Field;
                mLoadByCaliberKeyCmd.CommandText = strSql;
                mLoadByCaliberKeyCmd.Parameters.Add(cCaliberKey_Parm, SqlDbType.NVarChar, 90);
            }
            // A null key is sent as an empty string, so the query matches rows whose key columns
            // hold an empty string rather than failing on a null value.
            this.mLoadByCaliberKeyCmd.Parameters[cCaliberKey_Parm].Value = cCaliberKey ?? string.Empty;
              return this.mLoadByCaliberKeyCmd;
        }   
		/// <summary>
		/// Loads all rows for one item code across every target group. The result is ordered by
		/// item code, which is constant here, so the row order within it is not fixed.
		/// </summary>
		private SqlCommand GetLoadCmdByItemCode(string itemCode)
		{
			if (this.mLoadByItemCodeCmd == null 
				|| (this.mLoadByItemCodeCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				string strSql = "select ";
				strSql += cID_Field + ",";
				strSql += cItemCode_Field + ",";
				strSql += cTargetGroup_Field + ",";
				strSql += iAverageFunction_Field + ",";
				strSql += cCaliberKey1_Field + ",";
				strSql += cCaliberKey2_Field + ",";
				strSql += cCaliberKey3_Field + ",";
				strSql += bStartCtrl_Field + ",";
				strSql += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS "+tStamp_Field+",";
				// "=@" + cItemCode_Field produces "@cItemCode", the same text as cItemCode_Parm.
				// That is why the parameter added below binds to this placeholder.
				strSql = strSql.Remove(strSql.Length-1,1) + " from BG_CtrlRulesMaster where " + cItemCode_Field + "=@" + cItemCode_Field + " order by " + cItemCode_Field;

				this.mLoadByItemCodeCmd = Transaction.NewCommand();
				this.mLoadByItemCodeCmd.CommandType = CommandType.Text;
				this.mLoadByItemCodeCmd.CommandText = strSql;
				this.mLoadByItemCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20 );
			}
			
			this.mLoadByItemCodeCmd.Parameters[cItemCode_Parm].Value = itemCode;
						
			return this.mLoadByItemCodeCmd;
		}
		
		/// <summary>
		/// Loads the rule for one item code and target group. GetCtrlRulesMaster and Contains both
		/// use it, and each reads only the first row.
		/// </summary>
		private SqlCommand GetLoadCmd(string itemCode, string targetGroup)
		{
			if (this.mLoadByItemTargetGroupCodeCmd == null 
				|| (this.mLoadByItemTargetGroupCodeCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				string strSql = "select ";
				strSql += cID_Field + ",";
				strSql += cItemCode_Field + ",";
				strSql += cTargetGroup_Field + ",";
				strSql += iAverageFunction_Field + ",";
				strSql += cCaliberKey1_Field + ",";
				strSql += cCaliberKey2_Field + ",";
				strSql += cCaliberKey3_Field + ",";
				strSql += bStartCtrl_Field + ",";
				strSql += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS "+tStamp_Field+",";
				// Filters on both key columns. The placeholders are built from the field names, so
				// they equal cItemCode_Parm and cTargetGroup_Parm.
				strSql = strSql.Remove(strSql.Length-1,1) + " from BG_CtrlRulesMaster where " + cItemCode_Field + "=@" + cItemCode_Field + " and " + cTargetGroup_Field + "=@" + cTargetGroup_Field + " order by " + cItemCode_Field;

				this.mLoadByItemTargetGroupCodeCmd = Transaction.NewCommand();
				this.mLoadByItemTargetGroupCodeCmd.CommandType = CommandType.Text;
				this.mLoadByItemTargetGroupCodeCmd.CommandText = strSql;
				this.mLoadByItemTargetGroupCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20 );
				// The target group is sent as NChar(3), a fixed-length value. This matches the
				// insert, update and delete commands.
				this.mLoadByItemTargetGroupCodeCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3 );
			}
			
			this.mLoadByItemTargetGroupCodeCmd.Parameters[cItemCode_Parm].Value = itemCode;
			this.mLoadByItemTargetGroupCodeCmd.Parameters[cTargetGroup_Parm].Value = targetGroup;
						
			return this.mLoadByItemTargetGroupCodeCmd;
		}
		
        /// <summary>
        /// Finds rules in the same target group whose item code is a prefix of the given code, or
        /// has the given code as its prefix. For a given "1001", stored "10" and "100123" both
        /// match, but "1002" does not.
        /// </summary>
        private SqlCommand GetLoadCmdForCheckOnly(string itemCode, string targetGroup)
        {
            if (this.mLoadByItemTargetGroupCodeForCheckOnlyCmd == null
                || (this.mLoadByItemTargetGroupCodeForCheckOnlyCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
            {
                string strSql = "select ";
                strSql += cID_Field + ",";
                strSql += cItemCode_Field + ",";
                strSql += cTargetGroup_Field + ",";
                strSql += iAverageFunction_Field + ",";
                strSql += cCaliberKey1_Field + ",";
                strSql += cCaliberKey2_Field + ",";
                strSql += cCaliberKey3_Field + ",";
                strSql += bStartCtrl_Field + ",";
                strSql += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS "+tStamp_Field+",";
                // The two LIKE tests run in opposite directions. The first matches stored codes
                // that extend the parameter; the second matches stored codes that the parameter
                // extends.
                strSql = strSql.Remove(strSql.Length - 1, 1) + " from BG_CtrlRulesMaster where ((" + cItemCode_Field + " like @" + cItemCode_Field + "+'%') or (@" + cItemCode_Field + " like " + cItemCode_Field + " + '%')) and " + cTargetGroup_Field + "=@" + cTargetGroup_Field + " order by " + cItemCode_Field;

                this.mLoadByItemTargetGroupCodeForCheckOnlyCmd = Transaction.NewCommand();
                this.mLoadByItemTargetGroupCodeForCheckOnlyCmd.CommandType = CommandType.Text;
                this.mLoadByItemTargetGroupCodeForCheckOnlyCmd.CommandText = strSql;
                this.mLoadByItemTargetGroupCodeForCheckOnlyCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
                this.mLoadByItemTargetGroupCodeForCheckOnlyCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3);
            }

            this.mLoadByItemTargetGroupCodeForCheckOnlyCmd.Parameters[cItemCode_Parm].Value = itemCode;
            this.mLoadByItemTargetGroupCodeForCheckOnlyCmd.Parameters[cTargetGroup_Parm].Value = targetGroup;

            return this.mLoadByItemTargetGroupCodeForCheckOnlyCmd;
        }

		/// <summary>
		/// The insert supplies every column except cID and tStamp. The values of those two columns
		/// are left to the table.
		/// </summary>
		private SqlCommand GetInsertCmd()
		{
			if (this.mInsertCmd == null 
				|| (this.mInsertCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				this.mInsertCmd = Transaction.NewCommand();
				this.mInsertCmd.CommandType = CommandType.Text;

				string strSql = "insert into BG_CtrlRulesMaster(";
				strSql += cItemCode_Field + ",";
				strSql += cTargetGroup_Field + ",";
				strSql += iAverageFunction_Field + ",";
				strSql += cCaliberKey1_Field + ",";
				strSql += cCaliberKey2_Field + ",";
				strSql += cCaliberKey3_Field + ",";
				strSql += bStartCtrl_Field + ",";
				// Trims the last comma before closing the column list, then builds the VALUES list
				// in the same column order.
				strSql = strSql.Remove(strSql.Length-1,1) + ") values(";
				strSql += cItemCode_Parm + ",";
				strSql += cTargetGroup_Parm + ",";
				strSql += iAverageFunction_Parm + ",";
				strSql += cCaliberKey1_Parm + ",";
				strSql += cCaliberKey2_Parm + ",";
				strSql += cCaliberKey3_Parm + ",";
				strSql += bStartCtrl_Parm + ",";
				strSql = strSql.Remove(strSql.Length-1,1) + ")";

				this.mInsertCmd.CommandText = strSql;
				this.mInsertCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20 );
				this.mInsertCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3 );
				this.mInsertCmd.Parameters.Add(iAverageFunction_Parm, SqlDbType.SmallInt );
				this.mInsertCmd.Parameters.Add(cCaliberKey1_Parm, SqlDbType.NVarChar, 90 );
				this.mInsertCmd.Parameters.Add(cCaliberKey2_Parm, SqlDbType.NVarChar, 90 );
				this.mInsertCmd.Parameters.Add(cCaliberKey3_Parm, SqlDbType.NVarChar, 90 );
				this.mInsertCmd.Parameters.Add(bStartCtrl_Parm, SqlDbType.Bit );
			}
			
			return this.mInsertCmd;
		}		
		
		/// <summary>
		/// Deletes by item code and target group only. The timestamp check is done separately, by
		/// ValidityData, before this runs.
		/// </summary>
		private SqlCommand GetDeleteCmd()
		{
			if (this.mDeleteCmd == null 
				|| (this.mDeleteCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				this.mDeleteCmd = Transaction.NewCommand();
				this.mDeleteCmd.CommandType = CommandType.Text;
				this.mDeleteCmd.CommandText = "Delete from BG_CtrlRulesMaster where " + cItemCode_Field + "=@" + cItemCode_Field + " and " + cTargetGroup_Field + " = @" + cTargetGroup_Field;
				this.mDeleteCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20 );
				this.mDeleteCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3 );
			}	
			
			return this.mDeleteCmd;
		}
		
		/// <summary>
		/// Sets only bStartCtrl for one rule, matched by item code and target group.
		/// </summary>
		private SqlCommand GetStartCtrlUpdateCmd()
		{
			if (this.mUpdateCmd == null 
				|| (this.mUpdateCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				this.mUpdateCmd = Transaction.NewCommand();
				this.mUpdateCmd.CommandType = CommandType.Text;

				string strSql = "UPdate BG_CtrlRulesMaster set ";
				strSql += bStartCtrl_Field + "=@" + bStartCtrl_Field + ",";
				strSql = strSql.Remove(strSql.Length-1,1) + " where " + cItemCode_Field + "=@" + cItemCode_Field + " and " + cTargetGroup_Field + "=@" + cTargetGroup_Field;

				this.mUpdateCmd.CommandText = strSql;
				this.mUpdateCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20 );
				this.mUpdateCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3 );
				this.mUpdateCmd.Parameters.Add(bStartCtrl_Parm, SqlDbType.Bit );
			}
			
			return this.mUpdateCmd;
		}
		
		/// <summary>
		/// Full update of one rule's columns, including cID, keyed by item code and target group.
		/// The item code itself is never changed by this command.
		/// </summary>
		private SqlCommand GetUpdateCmd()
		{
			if (this.mUpdateCmd == null 
				|| (this.mUpdateCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				this.mUpdateCmd = Transaction.NewCommand();
				this.mUpdateCmd.CommandType = CommandType.Text;

				string strSql = "UPdate BG_CtrlRulesMaster set ";
				strSql += cID_Field + "=@" + cID_Field + ",";
				strSql += cTargetGroup_Field + "=@" + cTargetGroup_Field + ",";
				strSql += iAverageFunction_Field + "=@" + iAverageFunction_Field + ",";
				strSql += cCaliberKey1_Field + "=@" + cCaliberKey1_Field + ",";
				strSql += cCaliberKey2_Field + "=@" + cCaliberKey2_Field + ",";
				strSql += cCaliberKey3_Field + "=@" + cCaliberKey3_Field + ",";
				strSql += bStartCtrl_Field + "=@" + bStartCtrl_Field + ",";
				// Rows are matched by item code and target group, so only that one rule receives
				// these values.
				strSql = strSql.Remove(strSql.Length-1,1) + " where " + cItemCode_Field + "=@" + cItemCode_Field + " and " + cTargetGroup_Field + "=@" + cTargetGroup_Field;
				
				this.mUpdateCmd.CommandText = strSql;
				// cID is sent as a UniqueIdentifier. Update therefore converts the object's string
				// ID with new Guid, which throws when the ID is not in GUID form.
				this.mUpdateCmd.Parameters.Add(cID_Parm, SqlDbType.UniqueIdentifier, 16 );
				this.mUpdateCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20 );
				this.mUpdateCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3 );
				this.mUpdateCmd.Parameters.Add(iAverageFunction_Parm, SqlDbType.SmallInt );
				this.mUpdateCmd.Parameters.Add(cCaliberKey1_Parm, SqlDbType.NVarChar, 90 );
				this.mUpdateCmd.Parameters.Add(cCaliberKey2_Parm, SqlDbType.NVarChar, 90 );
				this.mUpdateCmd.Parameters.Add(cCaliberKey3_Parm, SqlDbType.NVarChar, 90 );
				this.mUpdateCmd.Parameters.Add(bStartCtrl_Parm, SqlDbType.Bit );

			}
			
			return this.mUpdateCmd;			
		}		
		#endregion
		
		/// <summary>
		/// The login data and transaction wrapper go to AccessBase. Every command here is created
		/// from that one Transaction.
		/// </summary>
		public CtrlRulesMasterAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
		{
		}
		
		#region Business Logic

		/// <summary>
		/// Maps the current reader row to a new object. Convert.ToString turns a DBNull into an
		/// empty string, but Convert.ToInt32 and Convert.ToBoolean throw on DBNull. A null
		/// iAverageFunction or bStartCtrl therefore fails the whole read.
		/// </summary>
		private CtrlRulesMaster BindCtrlRulesMaster(SqlDataReader dr)
		{
			CtrlRulesMaster objCtrlRulesMaster = new CtrlRulesMaster();

			// cID is read as text, so a GUID column comes back as its string form. Update later
			// parses this string back with new Guid.
			objCtrlRulesMaster.ID = Convert.ToString(dr[cID_Field]);
			objCtrlRulesMaster.ItemCode = Convert.ToString(dr[cItemCode_Field]);
			objCtrlRulesMaster.TargetGroup = Convert.ToString(dr[cTargetGroup_Field]);
			// The SmallInt column is widened to int. The insert and update commands send it back
			// through SmallInt parameters.
			objCtrlRulesMaster.AverageFunction = Convert.ToInt32(dr[iAverageFunction_Field]);
			objCtrlRulesMaster.CaliberKey1 = Convert.ToString(dr[cCaliberKey1_Field]);
			objCtrlRulesMaster.CaliberKey2 = Convert.ToString(dr[cCaliberKey2_Field]);
			objCtrlRulesMaster.CaliberKey3 = Convert.ToString(dr[cCaliberKey3_Field]);
			objCtrlRulesMaster.StartCtrl = Convert.ToBoolean(dr[bStartCtrl_Field]);
			// Stamp holds the converted timestamp text from the query's tStamp alias. ValidityData
			// treats an empty value as "new row" and any other value as a version to check.
			objCtrlRulesMaster.Stamp = Convert.ToString(dr[tStamp_Field]);
			return objCtrlRulesMaster;
				
		}

		/// <summary>
		/// 加载项目主表
		/// </summary>
		public CtrlRulesMaster GetCtrlRulesMaster(string itemCode, string targetGroup)
		{
			// Opens the wrapper without beginning a transaction; the finally block closes it on
			// every path. Because of the order by, only the first row is returned, and null means
			// no match.
			this.Transaction.Open();
			try
			{
				// The reader is closed on both the found and not-found paths before returning.
				SqlDataReader dr = GetLoadCmd(itemCode, targetGroup).ExecuteReader();
				if (dr.Read())
				{
					CtrlRulesMaster objCtrlRulesMaster = BindCtrlRulesMaster(dr);
					dr.Close();
					return objCtrlRulesMaster;
				}
				dr.Close();
				return null;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
		
		/// <summary>
		/// 加载项目主表
		/// </summary>
		public CtrlRulesMasterCollection GetCtrlRulesMaster(string itemCode)
		{
			// Collects every row for the item code. The result is an empty collection, not null,
			// when nothing matches.
			this.Transaction.Open();
			try
			{
				CtrlRulesMasterCollection objCtrlRulesMasters = new CtrlRulesMasterCollection();
				SqlDataReader dr = GetLoadCmdByItemCode(itemCode).ExecuteReader();
				while (dr.Read())
				{
					objCtrlRulesMasters.Add(BindCtrlRulesMaster(dr));
				}
				dr.Close();
				return objCtrlRulesMasters;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
        /// <summary>
        /// 按范围控制组代码查找
        /// </summary>
        /// <param name="CtrlCaliberGroupCode"></param>
        /// <returns></returns>
        public CtrlRulesMasterCollection GetCtrlRulesMasterByCtrlCaliberGroupCode(string CtrlCaliberGroupCode)
        {
            // Returns the distinct masters that have a detail row in the given caliber group. The
            // result is empty when none do.
            this.Transaction.Open();
            try
            {
                CtrlRulesMasterCollection objCtrlRulesMasters = new CtrlRulesMasterCollection();
                SqlDataReader dr = GetLoadCmdByCtrlCaliberGroup(CtrlCaliberGroupCode).ExecuteReader();
                while (dr.Read())
                {
                    objCtrlRulesMasters.Add(BindCtrlRulesMaster(dr));
                }
                dr.Close();
                return objCtrlRulesMasters;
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
		/// 取数据
		/// </summary>
		/// <returns></returns>
		public bool Contains(string itemCode, string targetGroup)
		{
			// Runs the same query as GetCtrlRulesMaster(itemCode, targetGroup), but only reports
			// whether a first row exists, without binding it.
			this.Transaction.Open();
			try
			{
				SqlDataReader dr = GetLoadCmd(itemCode, targetGroup).ExecuteReader();
				if (dr.Read())
				{
					dr.Close();
					return true;
				}
				dr.Close();
				return false;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
		
		/// <summary>
		/// 取全部数据
		/// </summary>
		/// <returns></returns>
		public CtrlRulesMasterCollection GetCtrlRulesMasters()
		{
			// Loads the whole table. ValidityData uses it as the comparison set when more or fewer
			// than one object is being saved.
			this.Transaction.Open();
			try
			{
				CtrlRulesMasterCollection objCtrlRulesMasters = new CtrlRulesMasterCollection();
				SqlDataReader dr = GetLoadCmd().ExecuteReader();

				while (dr.Read())
				{
					objCtrlRulesMasters.Add(BindCtrlRulesMaster(dr));	
				}
				dr.Close();

				return objCtrlRulesMasters;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}

        /// <summary>
        /// Returns true when at least one rule uses the key in any caliber key slot. The loop reads
        /// every returned row, but any single row already sets the result.
        /// </summary>
        public bool CheckCtrlRuleCaliber(string CaliberKey)
        {
            this.Transaction.Open();
            try
            {
                bool ret = false;
                SqlDataReader dr = GetLoadCmdByCaliberKey(CaliberKey).ExecuteReader();
                while (dr.Read())
                {
                    ret = true;
                }
                dr.Close();
                return ret;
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
        /// Returns the first rule, by item code order, whose code overlaps the given code as a
        /// prefix in either direction within the target group. It returns null when none does.
        /// </summary>
        public CtrlRulesMaster GetCtrlRulesMasterForCheckOnly(string itemCode, string targetGroup)
        {
            this.Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmdForCheckOnly(itemCode, targetGroup).ExecuteReader();
                if (dr.Read())
                {
                    CtrlRulesMaster objCtrlRulesMaster = BindCtrlRulesMaster(dr);
                    dr.Close();
                    return objCtrlRulesMaster;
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
		/// 有效性检查
		/// </summary>
		/// <returns></returns>
		private bool ValidityData(CtrlRulesMasterCollection objs)
		{
			// With exactly one object, only that rule is read from the database. Otherwise the
			// whole table is read, so an empty collection also triggers a full read. Either way, c
			// is looked up by the key itemCode + "#" + targetGroup.
			CtrlRulesMasterCollection c = new CtrlRulesMasterCollection();
			if ( objs.Count == 1){
				foreach(CtrlRulesMaster objCtrlRulesMaster in objs){
					CtrlRulesMaster objCtrlRulesMaster4Check = this.GetCtrlRulesMaster(objCtrlRulesMaster.ItemCode, objCtrlRulesMaster.TargetGroup);
					if(objCtrlRulesMaster4Check != null)
						c.Add(objCtrlRulesMaster4Check);
				}
			}else
				c = GetCtrlRulesMasters();
			foreach(CtrlRulesMaster objCtrlRulesMaster in objs){
				// An empty Stamp marks a new row, which must not already exist. Otherwise the
				// AppException "System.Err.Insert" stops the whole Update.
				if (objCtrlRulesMaster.Stamp.ToString() == ""){   // 新增，检查记录是否存在
					if (c.Contains(objCtrlRulesMaster.ItemCode + "#" + objCtrlRulesMaster.TargetGroup))
					{
						throw new AppException("System.Err.Insert", new string[0]);	
					}
				}else				// 修改状态，比较timestamp，有更改
				{if (c.Contains(objCtrlRulesMaster.ItemCode + "#" + objCtrlRulesMaster.TargetGroup))
					 {
						 // For an existing row, the stored timestamp text must equal the one the
						 // caller loaded. A difference means the row changed since then, and
						 // "System.Err.Update" is thrown.
						 if (objCtrlRulesMaster.Stamp != c[objCtrlRulesMaster.ItemCode + "#" + objCtrlRulesMaster.TargetGroup].Stamp)
						 {
							 throw new AppException("System.Err.Update", new string[0]);
						 }
					 }else{
						 // A row with a Stamp that no longer exists has its Stamp cleared. This
						 // makes Update insert it instead of updating, so this check must run
						 // before Update's loop.
						 objCtrlRulesMaster.Stamp = "";
					 }
				}
			}
			

			return true;
		}
		
		
		/// <summary>
		/// Single-rule version of the timestamp check, used by StartCtrlUpdate and Delete. An empty
		/// tStamp requires the rule to be absent, and a non-empty one must match the stored Stamp.
		/// Unlike the collection overload, a non-empty tStamp for a missing rule throws instead of
		/// switching to insert.
		/// </summary>
		private bool ValidityData(string cItemcode,string cTargetGroup,string tStamp)
		{
			CtrlRulesMasterCollection objCtrlRulesMasters = new CtrlRulesMasterCollection();
			

            // Reads the current row through GetCtrlRulesMaster, which opens and closes the wrapper
            // itself. Here it is called inside the caller's begun transaction.
            CtrlRulesMaster objCtrlRulesMaster = this.GetCtrlRulesMaster(cItemcode, cTargetGroup);
				if (objCtrlRulesMaster != null)
				{
					objCtrlRulesMasters.Add(objCtrlRulesMaster);
				}
			

			
				// When tStamp is empty and the rule exists, the check fails. Callers that change
				// an existing rule must therefore pass its Stamp.
				if (tStamp == "")   // 新增，检查记录是否存在
				{
					if (objCtrlRulesMasters.Contains(cItemcode + "#" + cTargetGroup))
					{
						throw new AppException("System.Err.Insert", new string[0]);	
					}
				}
				else				// 修改状态，比较timestamp，有更改
				{
					if (objCtrlRulesMasters.Contains(cItemcode + "#" + cTargetGroup))
					{
						if (tStamp != objCtrlRulesMasters[cItemcode + "#" + cTargetGroup].Stamp)
						{
							throw new AppException("System.Err.Update", new string[0]);
						}
					}else
					{
						// A plain Exception, not an AppException, is thrown when the rule is
						// missing but a stamp was supplied.
						throw new Exception("该条控制记录已经被别人修改，请刷新界面后重试！");
					}
				}
			
			return true;
		}
		
		/// <summary>
		/// Sets bStartCtrl for one rule after the timestamp check, inside a Serializable
		/// transaction. Only the exact string "true" enables control; any other text, including
		/// "True", disables it. The method returns "true" on success and rethrows after rollback on
		/// failure.
		/// </summary>
		public string StartCtrlUpdate(string cItemcode,string cTargetGroup,string bStart,string tStamp)
		{
			this.Transaction.Open();
			this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
			try
			{
				
				ValidityData(cItemcode, cTargetGroup, tStamp);
				GetStartCtrlUpdateCmd().Parameters[cItemCode_Parm].Value = cItemcode;
				GetStartCtrlUpdateCmd().Parameters[cTargetGroup_Parm].Value = cTargetGroup;
				if (bStart == "true")
				{
					GetStartCtrlUpdateCmd().Parameters[bStartCtrl_Parm].Value = true;
				}
				else
				{
					GetStartCtrlUpdateCmd().Parameters[bStartCtrl_Parm].Value = false;
				}
			
				GetStartCtrlUpdateCmd().ExecuteNonQuery();
				this.Transaction.Commit();
			return "true";
			}
			catch(Exception e)
			{
				this.Transaction.RollBack();
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
		

		/// <summary>
		/// Saves a batch in one Serializable transaction. After ValidityData, objects with a Stamp
		/// are updated and objects without one are inserted. Any failure rolls back the whole
		/// batch, including rows already written.
		/// </summary>
		public void Update(CtrlRulesMasterCollection objs)
		{
			this.Transaction.Open();
			this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
			try
			{
				// Must run before the loop: it can throw to reject the batch, and it can clear
				// Stamp, which changes that object from update to insert.
				ValidityData(objs);
				foreach(CtrlRulesMaster objCtrlRulesMaster in objs)
				{	
					
					
					if (objCtrlRulesMaster.Stamp != "")
					{
						// Every parameter is assigned on each pass because the cached command
						// keeps the previous object's values.
						GetUpdateCmd().Parameters[cID_Parm].Value = new Guid(objCtrlRulesMaster.ID);
						GetUpdateCmd().Parameters[cItemCode_Parm].Value = objCtrlRulesMaster.ItemCode;
						GetUpdateCmd().Parameters[cTargetGroup_Parm].Value = objCtrlRulesMaster.TargetGroup;
						GetUpdateCmd().Parameters[iAverageFunction_Parm].Value = objCtrlRulesMaster.AverageFunction;
						GetUpdateCmd().Parameters[cCaliberKey1_Parm].Value = objCtrlRulesMaster.CaliberKey1;
						GetUpdateCmd().Parameters[cCaliberKey2_Parm].Value = objCtrlRulesMaster.CaliberKey2;
						GetUpdateCmd().Parameters[cCaliberKey3_Parm].Value = objCtrlRulesMaster.CaliberKey3;
						GetUpdateCmd().Parameters[bStartCtrl_Parm].Value = objCtrlRulesMaster.StartCtrl;
						GetUpdateCmd().ExecuteNonQuery();
					}
					else
					{
						// Every parameter is reassigned for each object. cID is not set here
						// because the insert command has no cID parameter.
						GetInsertCmd().Parameters[cItemCode_Parm].Value = objCtrlRulesMaster.ItemCode;
						GetInsertCmd().Parameters[cTargetGroup_Parm].Value = objCtrlRulesMaster.TargetGroup;
						GetInsertCmd().Parameters[iAverageFunction_Parm].Value = objCtrlRulesMaster.AverageFunction;
						GetInsertCmd().Parameters[cCaliberKey1_Parm].Value = objCtrlRulesMaster.CaliberKey1;
						GetInsertCmd().Parameters[cCaliberKey2_Parm].Value = objCtrlRulesMaster.CaliberKey2;
						GetInsertCmd().Parameters[cCaliberKey3_Parm].Value = objCtrlRulesMaster.CaliberKey3;
						GetInsertCmd().Parameters[bStartCtrl_Parm].Value = objCtrlRulesMaster.StartCtrl;
						GetInsertCmd().ExecuteNonQuery();
					}
				}
				this.Transaction.Commit();
			}
			catch(Exception e)
			{
				this.Transaction.RollBack();
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
		
		/// <summary>
		/// Deletes one rule after the timestamp check, inside a Serializable transaction. When
		/// IsDelSubject is true, it also calls Delete on two other access classes for the same item
		/// code and target group.
		/// </summary>
		public void Delete(string cItemcode,string cTargetGroup,string tStamp,bool IsDelSubject)
		{
			this.Transaction.Open();
			this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
			try
			{
				// Passing an empty tStamp for an existing rule makes this check throw
				// "System.Err.Insert", so a delete needs the rule's current Stamp.
				ValidityData(cItemcode, cTargetGroup, tStamp);
				GetDeleteCmd().Parameters[cItemCode_Parm].Value = cItemcode;
				GetDeleteCmd().Parameters[cTargetGroup_Parm].Value = cTargetGroup;
				GetDeleteCmd().ExecuteNonQuery();
				if(IsDelSubject)
				{
					// Both helper classes are given this same transaction wrapper. Their Delete
					// calls run before the single Commit below and share its catch, which rolls
					// back on failure.
					SubjectContradistinguish_MasterAccess deleteAssist = new SubjectContradistinguish_MasterAccess(this.GetLoginData(),this.Transaction);
					deleteAssist.Delete(cItemcode, cTargetGroup);
					CtrlFactDatasAccess deleteAssist2 = new CtrlFactDatasAccess(this.GetLoginData(),this.Transaction);		
					deleteAssist2.Delete(cItemcode, cTargetGroup);
				}
				this.Transaction.Commit();
			}
			catch(Exception e)
			{
				this.Transaction.RollBack();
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
