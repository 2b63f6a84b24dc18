/*
 * Reads and writes rows of BG_SubjectContradistinguish_Master through parameterized SqlCommand
 * objects that are built once, cached in fields and reused. Each getter rebuilds its command when
 * the command is missing, or when it carries no transaction while the shared TransactionWrapper
 * reports one. The read getters also fill in their parameter values. Public read methods open the
 * wrapper, run a reader, map each row through BindSubjectContradistinguish_Master and close the
 * wrapper in finally. Update first runs ValidityData against the current database rows, using the
 * tStamp string to detect conflicts, then updates or inserts each row inside one serializable
 * transaction; the Delete overloads likewise commit or roll back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Every SQL call in this class goes through the inherited Transaction wrapper, which creates
	/// commands via NewCommand and frames each public method with Open and Close.
	/// </summary>
	public class SubjectContradistinguish_MasterAccess : AccessBase
	{
		#region SQL 参数
		// 参数
		private const string cID_Parm = "@cID";
		private const string cAccountID_Parm = "@cAccountID";
		private const string cItemCode_Parm = "@cItemCode";
		private const string cTargetGroup_Parm = "@cTargetGroup";
		private const string cSubjectCode_Parm = "@cSubjectCode";
		private const string cCaliberType1_Parm = "@cCaliberType1";
		private const string cCaliberCode1_Parm = "@cCaliberCode1";
		private const string cCaliberType2_Parm = "@cCaliberType2";
		private const string cCaliberCode2_Parm = "@cCaliberCode2";
		private const string cCaliberType3_Parm = "@cCaliberType3";
		private const string cCaliberCode3_Parm = "@cCaliberCode3";
		private const string iCtrlDirection_Parm = "@iCtrlDirection";
		private const string cExplain_Parm = "@cExplain";
		// 字段
		private const string cID_Field = "cID";
		private const string cAccountID_Field = "cAccountID";
		private const string cItemCode_Field = "cItemCode";
		private const string cTargetGroup_Field = "cTargetGroup";
		private const string cSubjectCode_Field = "cSubjectCode";
		private const string cCaliberType1_Field = "cCaliberType1";
		private const string cCaliberCode1_Field = "cCaliberCode1";
		private const string cCaliberType2_Field = "cCaliberType2";
		private const string cCaliberCode2_Field = "cCaliberCode2";
		private const string cCaliberType3_Field = "cCaliberType3";
		private const string cCaliberCode3_Field = "cCaliberCode3";
		private const string iCtrlDirection_Field = "iCtrlDirection";
		private const string cExplain_Field = "cExplain";
		private const string tStamp_Field = "tStamp";
        
		#endregion

		#region SQL 语句
		//查询

        private SqlCommand mLoadCmd;
        /// <summary>
        /// One cached command per query shape. Each is created lazily by its getter and kept for
        /// the life of this object, so its parameter collection is declared only once.
        /// </summary>
        private SqlCommand mLoadByItemCodeCmd;
        private SqlCommand mLoadByItemCodeSubjectCodeCmd;
        private SqlCommand mLoadByOnlyItemCodeCmd;
        private SqlCommand mLoadBySubjectCodeCmd;
        /// <summary>
        /// Matches rows of one account whose subject code starts with the given code, or which the
        /// given code starts with. With subjectCode "5001", a stored "500101" matches through the
        /// first LIKE, a stored "50" matches through the second, an equal code matches both, and
        /// "5002" matches neither.
        /// </summary>
        private SqlCommand GetLoadBySubjectCodeCmd(string cAccountID,string subjectCode)
        {
            // The condition reads as null OR (no transaction AND a transaction exists), because &&
            // binds tighter than ||. A command built before a transaction began is therefore
            // replaced once one exists, while a command already holding a transaction is kept.
            if (mLoadBySubjectCodeCmd == null || mLoadBySubjectCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                string strSql = "select ";

                strSql = strSql + "cID,";
                strSql = strSql + "cAccountID,";
                strSql = strSql + "cItemCode,";
                strSql = strSql + "cTargetGroup,";
                strSql = strSql + "cSubjectCode,";
                strSql = strSql + "cCaliberType1,";
                strSql = strSql + "cCaliberCode1,";
                strSql = strSql + "cCaliberType2,";
                strSql = strSql + "cCaliberCode2,";
                strSql = strSql + "cCaliberType3,";
                strSql = strSql + "cCaliberCode3,";
                strSql = strSql + "iCtrlDirection,";
                strSql = strSql + "cExplain,";
                // 时间字段特殊处理
                strSql = strSql + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                // Drops the trailing comma left after the last column of the select list.
                strSql = strSql.Remove(strSql.Length - 1, 1);
                // A '%' or '_' inside a stored or given code also acts as a LIKE wildcard here.
                // Results come back sorted by cItemCode.
                strSql = strSql + " from BG_SubjectContradistinguish_Master where cAccountID=@cAccountID and ((cSubjectCode like @cSubjectCode+'%') or (@cSubjectCode like cSubjectCode + '%'))" + " order by cItemCode";
                mLoadBySubjectCodeCmd = Transaction.NewCommand();
                mLoadBySubjectCodeCmd.CommandType = CommandType.Text;
                mLoadBySubjectCodeCmd.CommandText = strSql;
                mLoadBySubjectCodeCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
                mLoadBySubjectCodeCmd.Parameters.Add(cSubjectCode_Parm, SqlDbType.NVarChar, 15);
            }
            // Values are assigned on every call, including when the cached command is reused, so
            // each execution runs with the latest arguments.
            mLoadBySubjectCodeCmd.Parameters[cAccountID_Parm].Value = cAccountID;
            mLoadBySubjectCodeCmd.Parameters[cSubjectCode_Parm].Value = subjectCode;
            return mLoadBySubjectCodeCmd;       
        }
        /// <summary>
        /// Loads every row of one account, ordered by cItemCode. It backs
        /// GetSubjectContradistinguish_Masters and the multi-row branch of ValidityData.
        /// </summary>
        private SqlCommand GetLoadCmd(string cAccountID)
		{
			if (mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mLoadCmd = Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;

				#region select

				string strSql = "select ";

				strSql = strSql + "cID,";
				strSql = strSql + "cAccountID,";
				strSql = strSql + "cItemCode,";
				strSql = strSql + "cTargetGroup,";
				strSql = strSql + "cSubjectCode,";
				strSql = strSql + "cCaliberType1,";
				strSql = strSql + "cCaliberCode1,";
				strSql = strSql + "cCaliberType2,";
				strSql = strSql + "cCaliberCode2,";
				strSql = strSql + "cCaliberType3,";
				strSql = strSql + "cCaliberCode3,";
				strSql = strSql + "iCtrlDirection,";
				strSql = strSql + "cExplain,";
				// 时间字段特殊处理
				strSql = strSql + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				strSql = strSql.Remove(strSql.Length-1,1);
				strSql = strSql + " from BG_SubjectContradistinguish_Master where cAccountID=@cAccountID"+ " order by cItemCode";
				mLoadCmd.CommandText = strSql;
				#endregion

				mLoadCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
			}
			mLoadCmd.Parameters[cAccountID_Parm].Value = cAccountID;
			return mLoadCmd;
		}
        /// <summary>
        /// Exact match on the four columns that Update uses as its key.
        /// GetSubjectContradistinguish_Master and Contains read only the first row it returns.
        /// </summary>
        private SqlCommand GetLoadCmd(string cAccountID, string itemCode, string cTargetGroup,string subjectCode)
		{
			if (mLoadByItemCodeSubjectCodeCmd == null || mLoadByItemCodeSubjectCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{

				#region select

				string strSql = "select ";

				strSql = strSql + "cID,";
				strSql = strSql + "cAccountID,";
				strSql = strSql + "cItemCode,";
				strSql = strSql + "cTargetGroup,";
				strSql = strSql + "cSubjectCode,";
				strSql = strSql + "cCaliberType1,";
				strSql = strSql + "cCaliberCode1,";
				strSql = strSql + "cCaliberType2,";
				strSql = strSql + "cCaliberCode2,";
				strSql = strSql + "cCaliberType3,";
				strSql = strSql + "cCaliberCode3,";
				strSql = strSql + "iCtrlDirection,";
				strSql = strSql + "cExplain,";
				// 时间字段特殊处理
				strSql = strSql + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				strSql = strSql.Remove(strSql.Length-1,1);
				strSql = strSql + " from BG_SubjectContradistinguish_Master where cAccountID=@cAccountID and cItemCode=@cItemCode and cTargetGroup=@cTargetGroup and cSubjectCode=@cSubjectCode"+ " order by cItemCode";
				#endregion
				mLoadByItemCodeSubjectCodeCmd = Transaction.NewCommand();
				mLoadByItemCodeSubjectCodeCmd.CommandType = CommandType.Text;
				mLoadByItemCodeSubjectCodeCmd.CommandText = strSql;

				mLoadByItemCodeSubjectCodeCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
				mLoadByItemCodeSubjectCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
                mLoadByItemCodeSubjectCodeCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3);
                mLoadByItemCodeSubjectCodeCmd.Parameters.Add(cSubjectCode_Parm, SqlDbType.NVarChar, 15);
			}
			mLoadByItemCodeSubjectCodeCmd.Parameters[cAccountID_Parm].Value = cAccountID;
			mLoadByItemCodeSubjectCodeCmd.Parameters[cItemCode_Parm].Value = itemCode;
            mLoadByItemCodeSubjectCodeCmd.Parameters[cTargetGroup_Parm].Value = cTargetGroup;
            mLoadByItemCodeSubjectCodeCmd.Parameters[cSubjectCode_Parm].Value = subjectCode;
			return mLoadByItemCodeSubjectCodeCmd;
		}
        /// <summary>
        /// Selects the rows for one account, item and target group across all subject codes; used
        /// by the three-argument GetSubjectContradistinguish_Master.
        /// </summary>
        private SqlCommand GetLoadCmd(string cAccountID, string itemCode,string cTargetGroup)
		{
			if (mLoadByItemCodeCmd == null || mLoadByItemCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				
				#region select

				string strSql = "select ";

				strSql = strSql + "cID,";
				strSql = strSql + "cAccountID,";
				strSql = strSql + "cItemCode,";
				strSql = strSql + "cTargetGroup,";
				strSql = strSql + "cSubjectCode,";
				strSql = strSql + "cCaliberType1,";
				strSql = strSql + "cCaliberCode1,";
				strSql = strSql + "cCaliberType2,";
				strSql = strSql + "cCaliberCode2,";
				strSql = strSql + "cCaliberType3,";
				strSql = strSql + "cCaliberCode3,";
				strSql = strSql + "iCtrlDirection,";
				strSql = strSql + "cExplain,";
				// 时间字段特殊处理
				strSql = strSql + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				strSql = strSql.Remove(strSql.Length-1,1);
				strSql = strSql + " from BG_SubjectContradistinguish_Master where cAccountID=@cAccountID and cItemCode=@cItemCode and cTargetGroup = @cTargetGroup"+ " order by cItemCode";
				#endregion
				mLoadByItemCodeCmd = Transaction.NewCommand();
				mLoadByItemCodeCmd.CommandType = CommandType.Text;
				mLoadByItemCodeCmd.CommandText = strSql;

				mLoadByItemCodeCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
                mLoadByItemCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
                mLoadByItemCodeCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3);
			}
			mLoadByItemCodeCmd.Parameters[cAccountID_Parm].Value = cAccountID;
            mLoadByItemCodeCmd.Parameters[cItemCode_Parm].Value = itemCode;
            mLoadByItemCodeCmd.Parameters[cTargetGroup_Parm].Value = cTargetGroup;
			return mLoadByItemCodeCmd;
		}

        /// <summary>
        /// Same filter as the previous overload but without cAccountID, so it matches the item and
        /// target group in every account; used by Contains(itemCode, targetGroup).
        /// </summary>
        private SqlCommand GetLoadByOnlyItemCodeCmd(string itemCode,string cTargetGroup)
        {
            if (mLoadByOnlyItemCodeCmd == null || mLoadByOnlyItemCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                #region select

                string strSql = "select ";

                strSql = strSql + "cID,";
                strSql = strSql + "cAccountID,";
                strSql = strSql + "cItemCode,";
                strSql = strSql + "cTargetGroup,";
                strSql = strSql + "cSubjectCode,";
                strSql = strSql + "cCaliberType1,";
                strSql = strSql + "cCaliberCode1,";
                strSql = strSql + "cCaliberType2,";
                strSql = strSql + "cCaliberCode2,";
                strSql = strSql + "cCaliberType3,";
                strSql = strSql + "cCaliberCode3,";
                strSql = strSql + "iCtrlDirection,";
                strSql = strSql + "cExplain,";
                // 时间字段特殊处理
                strSql = strSql + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                strSql = strSql.Remove(strSql.Length - 1, 1);
                strSql = strSql + " from BG_SubjectContradistinguish_Master where cItemCode=@cItemCode and cTargetGroup = @cTargetGroup" + " order by cItemCode";
                #endregion
                mLoadByOnlyItemCodeCmd = Transaction.NewCommand();
                mLoadByOnlyItemCodeCmd.CommandType = CommandType.Text;
                mLoadByOnlyItemCodeCmd.CommandText = strSql;

                mLoadByOnlyItemCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
                mLoadByOnlyItemCodeCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3);
            }
            mLoadByOnlyItemCodeCmd.Parameters[cItemCode_Parm].Value = itemCode;
            mLoadByOnlyItemCodeCmd.Parameters[cTargetGroup_Parm].Value = cTargetGroup;
            return mLoadByOnlyItemCodeCmd;
        }

		//Insert new row
		private SqlCommand mInsertCmd;
		/// <summary>
		/// Unlike the load getters, this getter assigns no values. Update fills all twelve
		/// parameters before each ExecuteNonQuery.
		/// </summary>
		private SqlCommand GetInsertCmd()
		{
			if (mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mInsertCmd = Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;
				// cID and tStamp are absent from the column list, so their values in a new row
				// come from the table definition rather than from this command.
				string strSql = "insert into BG_SubjectContradistinguish_Master(";
				strSql = strSql + "cAccountID,";
				strSql = strSql + "cItemCode,";
				strSql = strSql + "cTargetGroup,";
				strSql = strSql + "cSubjectCode,";
				strSql = strSql + "cCaliberType1,";
				strSql = strSql + "cCaliberCode1,";
				strSql = strSql + "cCaliberType2,";
				strSql = strSql + "cCaliberCode2,";
				strSql = strSql + "cCaliberType3,";
				strSql = strSql + "cCaliberCode3,";
				strSql = strSql + "iCtrlDirection,";
				strSql = strSql + "cExplain,";
				// Removes the last comma of the column list before opening the values clause; the
				// same trim at the end closes the values list.
				strSql = strSql.Remove(strSql.Length-1,1) + ") values(";
				strSql = strSql + "@cAccountID,";
				strSql = strSql + "@cItemCode,";
				strSql = strSql + "@cTargetGroup,";
				strSql = strSql + "@cSubjectCode,";
				strSql = strSql + "@cCaliberType1,";
				strSql = strSql + "@cCaliberCode1,";
				strSql = strSql + "@cCaliberType2,";
				strSql = strSql + "@cCaliberCode2,";
				strSql = strSql + "@cCaliberType3,";
				strSql = strSql + "@cCaliberCode3,";
				strSql = strSql + "@iCtrlDirection,";
				strSql = strSql + "@cExplain,";
				strSql = strSql.Remove(strSql.Length-1,1) + ")";

				mInsertCmd.CommandText = strSql;

				mInsertCmd.Parameters.Add(cAccountID_Parm,System.Data.SqlDbType.NVarChar, 36);
				mInsertCmd.Parameters.Add(cItemCode_Parm,System.Data.SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cTargetGroup_Parm,System.Data.SqlDbType.NChar, 3);
				mInsertCmd.Parameters.Add(cSubjectCode_Parm,System.Data.SqlDbType.NVarChar, 15);
				mInsertCmd.Parameters.Add(cCaliberType1_Parm,System.Data.SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cCaliberCode1_Parm,System.Data.SqlDbType.NVarChar, 90);
				mInsertCmd.Parameters.Add(cCaliberType2_Parm,System.Data.SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cCaliberCode2_Parm,System.Data.SqlDbType.NVarChar, 90);
				mInsertCmd.Parameters.Add(cCaliberType3_Parm,System.Data.SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cCaliberCode3_Parm,System.Data.SqlDbType.NVarChar, 90);
				// SmallInt takes no size. CtrlDirection is an int on the business object, so its
				// value must fit the smallint range when the command runs.
				mInsertCmd.Parameters.Add(iCtrlDirection_Parm,System.Data.SqlDbType.SmallInt);
				mInsertCmd.Parameters.Add(cExplain_Parm,System.Data.SqlDbType.NVarChar, 200);
			}

			return mInsertCmd;
		}

		//Delete
		private SqlCommand mDeleteCmd;
		/// <summary>
		/// Deletes every subject row of one account, item and target group. Delete sets the values
		/// before running the command.
		/// </summary>
		private SqlCommand GetDeleteCmd()
		{
			if (mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "Delete from BG_SubjectContradistinguish_Master where cAccountID=@cAccountID and cItemCode=@cItemCode and cTargetGroup=@cTargetGroup";

				mDeleteCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
				mDeleteCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
                mDeleteCmd.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3);
			}
			return mDeleteCmd;
		}
        private SqlCommand mDeleteCmdByItemCodeTargetGroup;
        /// <summary>
        /// Same delete without the account filter, so it removes the item and target group from
        /// every account.
        /// </summary>
        private SqlCommand GetDeleteCmdByItemCodeTargetGroup()
        {
            if (mDeleteCmdByItemCodeTargetGroup == null || mDeleteCmdByItemCodeTargetGroup.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mDeleteCmdByItemCodeTargetGroup = Transaction.NewCommand();
                mDeleteCmdByItemCodeTargetGroup.CommandType = CommandType.Text;
                mDeleteCmdByItemCodeTargetGroup.CommandText = "Delete from BG_SubjectContradistinguish_Master where cItemCode=@cItemCode and cTargetGroup=@cTargetGroup";

                mDeleteCmdByItemCodeTargetGroup.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
                mDeleteCmdByItemCodeTargetGroup.Parameters.Add(cTargetGroup_Parm, SqlDbType.NChar, 3);
            }
            return mDeleteCmdByItemCodeTargetGroup;
        }

		//	Update

		private SqlCommand mUpdateCmd;
		/// <summary>
		/// Sets only the caliber, direction and explanation columns. The four key columns appear
		/// only in the where clause, so a changed key cannot be saved through this command, and
		/// tStamp is never assigned here.
		/// </summary>
		private SqlCommand GetUpdateCmd()
		{
			if (mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mUpdateCmd = Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;
				string strSql = "UPdate BG_SubjectContradistinguish_Master set ";
				strSql = strSql + "cCaliberType1=@cCaliberType1,";
				strSql = strSql + "cCaliberCode1=@cCaliberCode1,";
				strSql = strSql + "cCaliberType2=@cCaliberType2,";
				strSql = strSql + "cCaliberCode2=@cCaliberCode2,";
				strSql = strSql + "cCaliberType3=@cCaliberType3,";
				strSql = strSql + "cCaliberCode3=@cCaliberCode3,";
				strSql = strSql + "iCtrlDirection=@iCtrlDirection,";
				strSql = strSql + "cExplain=@cExplain,";
				// An update whose key matches no row changes nothing and raises no error; Update
				// discards the row count that ExecuteNonQuery returns.
				strSql = strSql.Remove(strSql.Length-1,1) + " where cAccountID=@cAccountID and cItemCode=@cItemCode and cTargetGroup=@cTargetGroup and cSubjectCode =@cSubjectCode";
				mUpdateCmd.CommandText = strSql;
				
				mUpdateCmd.Parameters.Add(cAccountID_Parm,System.Data.SqlDbType.NVarChar, 36);
				mUpdateCmd.Parameters.Add(cItemCode_Parm,System.Data.SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cTargetGroup_Parm, System.Data.SqlDbType.NChar, 3);
                mUpdateCmd.Parameters.Add(cSubjectCode_Parm, System.Data.SqlDbType.NVarChar, 15);
				mUpdateCmd.Parameters.Add(cCaliberType1_Parm,System.Data.SqlDbType.NVarChar, 20);
				mUpdateCmd.Parameters.Add(cCaliberCode1_Parm,System.Data.SqlDbType.NVarChar, 90);
				mUpdateCmd.Parameters.Add(cCaliberType2_Parm,System.Data.SqlDbType.NVarChar, 20);
				mUpdateCmd.Parameters.Add(cCaliberCode2_Parm,System.Data.SqlDbType.NVarChar, 90);
				mUpdateCmd.Parameters.Add(cCaliberType3_Parm,System.Data.SqlDbType.NVarChar, 20);
				mUpdateCmd.Parameters.Add(cCaliberCode3_Parm,System.Data.SqlDbType.NVarChar, 90);
				mUpdateCmd.Parameters.Add(iCtrlDirection_Parm,System.Data.SqlDbType.SmallInt);
				mUpdateCmd.Parameters.Add(cExplain_Parm,System.Data.SqlDbType.NVarChar, 200);
			}
			
			return mUpdateCmd;
		}
		#endregion

		#region 基本操作
		/// <summary>
		/// Hands the login data and the transaction wrapper to AccessBase; every command in this
		/// class is created from that wrapper.
		/// </summary>
		public SubjectContradistinguish_MasterAccess(LoginData objLogin, TransactionWrapper objTrans) : base (objLogin,objTrans)
		{
		}

		/// <summary>
		/// Maps the reader's current row onto a new business object. Convert.ToString turns a
		/// DBNull column into an empty string, so null text columns become "". Convert.ToInt32
		/// throws InvalidCastException on a DBNull iCtrlDirection. Stamp receives the converted
		/// tStamp string.
		/// </summary>
		private BO.SubjectContradistinguish_Master BindSubjectContradistinguish_Master(SqlDataReader dr)
		{
			BO.SubjectContradistinguish_Master obj = new BO.SubjectContradistinguish_Master();

			obj.ID = Convert.ToString(dr[cID_Field]);
			obj.AccountID = Convert.ToString(dr[cAccountID_Field]);
			obj.ItemCode = Convert.ToString(dr[cItemCode_Field]);
			obj.TargetGroup = Convert.ToString(dr[cTargetGroup_Field]);
			obj.SubjectCode = Convert.ToString(dr[cSubjectCode_Field]);
			obj.CaliberType1 = Convert.ToString(dr[cCaliberType1_Field]);
			obj.CaliberCode1 = Convert.ToString(dr[cCaliberCode1_Field]);
			obj.CaliberType2 = Convert.ToString(dr[cCaliberType2_Field]);
			obj.CaliberCode2 = Convert.ToString(dr[cCaliberCode2_Field]);
			obj.CaliberType3 = Convert.ToString(dr[cCaliberType3_Field]);
			obj.CaliberCode3 = Convert.ToString(dr[cCaliberCode3_Field]);
			obj.CtrlDirection = Convert.ToInt32(dr[iCtrlDirection_Field]);
			obj.Explain = Convert.ToString(dr[cExplain_Field]);
			obj.Stamp = Convert.ToString(dr[tStamp_Field]);
    
			return obj;
		}
		
		/// <summary>
		///  According to ItemCode And TargetGroup Get SubjectContradistinguish_Master according to cKEY
		/// </summary>
		public BO.SubjectContradistinguish_MasterCollection GetSubjectContradistinguish_Master(string cAccountID, string itemCode, string targetGroup)
		{
			// Open and Close bracket the read. The reader is closed before the list is returned,
			// and any exception is rethrown after finally has closed the wrapper.
			Transaction.Open();
			try
			{
				BO.SubjectContradistinguish_MasterCollection objs = new BO.SubjectContradistinguish_MasterCollection();
				SqlDataReader dr = GetLoadCmd(cAccountID,itemCode,targetGroup).ExecuteReader();
				// Each row becomes one object, added in cItemCode order.
				while (dr.Read())
				{
					objs.Add(BindSubjectContradistinguish_Master(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception exp)
			{
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}
		}
        /// <summary>
        /// Returns every row of the account whose subject code is a prefix of subjectCode or
        /// extends it. An empty collection means no stored code overlaps subjectCode in either
        /// direction.
        /// </summary>
        public BO.SubjectContradistinguish_MasterCollection GetSubjectContradistinguish_MasterForSaveCheck(string cAccountID, string subjectCode)
        {
            Transaction.Open();
            try
            {
                BO.SubjectContradistinguish_MasterCollection objs = new BO.SubjectContradistinguish_MasterCollection();
                SqlDataReader dr = GetLoadBySubjectCodeCmd(cAccountID, subjectCode).ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindSubjectContradistinguish_Master(dr));
                }
                dr.Close();
                return objs;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }
		/// <summary>
		/// Returns the first row for the full four-part key, or null when none exists. ValidityData
		/// uses it when checking a single-row save.
		/// </summary>
		public BO.SubjectContradistinguish_Master GetSubjectContradistinguish_Master(string cAccountID,string itemCode, string targetGroup,string subjectCode)
		{
			Transaction.Open();
			try
			{
				SqlDataReader dr = GetLoadCmd(cAccountID,itemCode,targetGroup,subjectCode).ExecuteReader();
				// The reader is closed on both branches before returning. A SqlConnection without
				// MARS allows only one open reader at a time, and later commands may run on the
				// same connection.
				if (dr.Read())
				{
					BO.SubjectContradistinguish_Master obj = BindSubjectContradistinguish_Master(dr);
					dr.Close();
					return obj;
				}
				else
				{
					dr.Close();
					return null;
				}
			}
			catch(Exception exp)
			{
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}
		}
		/// <summary>
		/// Reports whether a row with this four-part key exists. It reuses the same cached load
		/// command as the lookup above and reads at most one row.
		/// </summary>
		public bool Contains(string cAccountID,string itemCode, string targetGroup,string subjectCode)
		{
			Transaction.Open();
			try
			{
				SqlDataReader dr = GetLoadCmd(cAccountID,itemCode,targetGroup,subjectCode).ExecuteReader();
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
			catch(Exception exp)
			{
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}
		}

        /// <summary>
        /// Checks whether an item and target group exist in any account, since the command behind
        /// it has no account filter.
        /// </summary>
        public bool Contains( string itemCode, string targetGroup)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadByOnlyItemCodeCmd(itemCode,targetGroup).ExecuteReader();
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
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Returns all rows of one account ordered by cItemCode, or an empty collection when the
        /// account has none.
        /// </summary>
        public BO.SubjectContradistinguish_MasterCollection GetSubjectContradistinguish_Masters(string cAccountID)
		{
			Transaction.Open();
			try
			{
				BO.SubjectContradistinguish_MasterCollection objs = new BO.SubjectContradistinguish_MasterCollection();
				SqlDataReader dr = GetLoadCmd(cAccountID).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindSubjectContradistinguish_Master(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception exp)
			{
				throw exp;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Checks each incoming row against the database before Update writes it, using Stamp as
		/// the marker. An empty Stamp means a new row; a non-empty Stamp means a row read earlier
		/// with that stamp. The method throws AppException on a conflict, clears Stamp on rows that
		/// no longer exist so that Update inserts them, and otherwise returns true.
		/// </summary>
		private bool ValidityData(BO.SubjectContradistinguish_MasterCollection objs)
		{	
			BO.SubjectContradistinguish_MasterCollection coll = new BO.SubjectContradistinguish_MasterCollection();
            // For a single row, only that row's key is fetched. For several rows, all rows of the
            // first row's account are loaded, so this branch reads Values[0] and needs at least
            // one row. Rows from other accounts find no match in coll.
            if (objs.Count == 1)
            {
                foreach (BO.SubjectContradistinguish_Master b in objs)
                {
                    BO.SubjectContradistinguish_Master obj = GetSubjectContradistinguish_Master(b.AccountID, b.ItemCode, b.TargetGroup, b.SubjectCode);                    
                    if (obj != null)   coll.Add(obj);
                }
            }
            else
                coll = GetSubjectContradistinguish_Masters(((BO.SubjectContradistinguish_Master)objs.Values[0]).AccountID);
            
            foreach (BO.SubjectContradistinguish_Master obj in objs)
            {
                // A new row whose key is already stored is rejected with "System.Err.Insert"
                // rather than being inserted a second time.
                if (obj.Stamp.ToString() == "")
                {
                    // The lookup key joins AccountID, ItemCode, TargetGroup and SubjectCode with
                    // '#'. For example, account A, item 01, group X and subject 5001 give
                    // "A#01#X#5001".
                    if (coll.Contains(obj.AccountID + "#" + obj.ItemCode + "#" + obj.TargetGroup + "#" + obj.SubjectCode))
                    {
                        throw new AppException("System.Err.Insert");
                    }
                }
                else
                {
                    if (coll.Contains(obj.AccountID + "#" + obj.ItemCode + "#" + obj.TargetGroup + "#" + obj.SubjectCode))
                    {
                        string newStamp = obj.Stamp;
                        string oldStamp = (coll[obj.AccountID + "#" + obj.ItemCode + "#" + obj.TargetGroup + "#" + obj.SubjectCode]).Stamp;
					
                        // Stamps are compared as strings. If the caller holds "1001.0000" but the
                        // database now returns "1002.0000", the row changed after it was read, and
                        // "System.Err.Update" is thrown before anything is written.
                        if ((newStamp != oldStamp))
                        {
                            throw new AppException("System.Err.Update");
                        }
                    }
                    else
                    {
                        // The row was read with a stamp but is no longer in the database; blanking
                        // Stamp routes it to the insert branch in Update.
                        obj.Stamp = "";
                    }
                }
            }
			return true;
		}

        /// <summary>
        /// Saves a batch of rows in one serializable transaction. Validation runs first; then each
        /// row is updated when its Stamp is non-empty or inserted when it is empty.
        /// </summary>
        public void Update(BO.SubjectContradistinguish_MasterCollection objs)
        {
            Transaction.Open();
            // Begin comes before any Get*Cmd call, so on first use here the cached update and
            // insert commands meet the rebuild condition of their getters.
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // ValidityData may clear Stamp on some rows, which changes which branch below
                // handles them.
                ValidityData(objs);
                foreach (BO.SubjectContradistinguish_Master obj in objs)
                {
                    if (obj.Stamp != "")
                    {
                        // After the first call, each GetUpdateCmd() call returns the same cached
                        // command, so the values set here are all present when ExecuteNonQuery
                        // runs.
                        GetUpdateCmd().Parameters[cAccountID_Parm].Value = obj.AccountID;
                        GetUpdateCmd().Parameters[cItemCode_Parm].Value = obj.ItemCode;
                        GetUpdateCmd().Parameters[cTargetGroup_Parm].Value = obj.TargetGroup;
                        GetUpdateCmd().Parameters[cSubjectCode_Parm].Value = obj.SubjectCode;
                        GetUpdateCmd().Parameters[cCaliberType1_Parm].Value = obj.CaliberType1;
                        GetUpdateCmd().Parameters[cCaliberCode1_Parm].Value = obj.CaliberCode1;
                        GetUpdateCmd().Parameters[cCaliberType2_Parm].Value = obj.CaliberType2;
                        GetUpdateCmd().Parameters[cCaliberCode2_Parm].Value = obj.CaliberCode2;
                        GetUpdateCmd().Parameters[cCaliberType3_Parm].Value = obj.CaliberType3;
                        GetUpdateCmd().Parameters[cCaliberCode3_Parm].Value = obj.CaliberCode3;
                        GetUpdateCmd().Parameters[iCtrlDirection_Parm].Value = obj.CtrlDirection;
                        GetUpdateCmd().Parameters[cExplain_Parm].Value = obj.Explain;
                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        // Inserts follow the same pattern. Stamp is not written, so the new row's
                        // tStamp comes from the database.
                        GetInsertCmd().Parameters[cAccountID_Parm].Value = obj.AccountID;
                        GetInsertCmd().Parameters[cItemCode_Parm].Value = obj.ItemCode;
                        GetInsertCmd().Parameters[cTargetGroup_Parm].Value = obj.TargetGroup;
                        GetInsertCmd().Parameters[cSubjectCode_Parm].Value = obj.SubjectCode;
                        GetInsertCmd().Parameters[cCaliberType1_Parm].Value = obj.CaliberType1;
                        GetInsertCmd().Parameters[cCaliberCode1_Parm].Value = obj.CaliberCode1;
                        GetInsertCmd().Parameters[cCaliberType2_Parm].Value = obj.CaliberType2;
                        GetInsertCmd().Parameters[cCaliberCode2_Parm].Value = obj.CaliberCode2;
                        GetInsertCmd().Parameters[cCaliberType3_Parm].Value = obj.CaliberType3;
                        GetInsertCmd().Parameters[cCaliberCode3_Parm].Value = obj.CaliberCode3;
                        GetInsertCmd().Parameters[iCtrlDirection_Parm].Value = obj.CtrlDirection;
                        GetInsertCmd().Parameters[cExplain_Parm].Value = obj.Explain;
                        GetInsertCmd().ExecuteNonQuery();
                      
                    }
                }
                // Commit happens only after every row has succeeded. A failure at any row,
                // including a validation AppException, rolls back the earlier rows of the batch.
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
		///  对科目对照表进行删除
		/// </summary>
		public void Delete(string cAccountID, string itemCode, string targetGroup)
		{
			// Removes all subject rows of one account, item and target group in a serializable
			// transaction; matching zero rows is not an error.
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				GetDeleteCmd().Parameters[cAccountID_Parm].Value = cAccountID;
				GetDeleteCmd().Parameters[cItemCode_Parm].Value = itemCode;
                GetDeleteCmd().Parameters[cTargetGroup_Parm].Value = targetGroup;
				GetDeleteCmd().ExecuteNonQuery();
				Transaction.Commit();
			}
			catch(Exception e)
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
        /// Runs the same delete for an item and target group across every account, committing or
        /// rolling back as a whole.
        /// </summary>
        public void Delete(string itemCode, string targetGroup)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                GetDeleteCmdByItemCodeTargetGroup().Parameters[cItemCode_Parm].Value = itemCode;
                GetDeleteCmdByItemCodeTargetGroup().Parameters[cTargetGroup_Parm].Value = targetGroup;
                GetDeleteCmdByItemCodeTargetGroup().ExecuteNonQuery();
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
		#endregion
	}
}
