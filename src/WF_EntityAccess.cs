/*
 * Reads and writes rows of the BG_WF_Entity table through the TransactionWrapper held by the base
 * class, turning each result row into a WF_Entity. The load, insert, update and delete paths use
 * SqlCommand objects that are built on first use and cached in fields. A cached command is rebuilt
 * when it has no transaction but the wrapper reports that one exists. Update first validates the
 * incoming collection against stored rows and code rules. It then writes each entity as an UPDATE
 * when it carries a stamp and as an INSERT when it does not. In append mode those writes go into a
 * temporary table, and Compare copies across only the rows that are not already present.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Transaction and GetLoginData come from AccessBase. Every command here is created through
    /// that one wrapper, so reads and writes share its connection and any transaction it has begun.
    /// </summary>
    public class WF_EntityAccess: AccessBase
    {
        #region 构造函数
        /// <summary>
        /// Stores the login and transaction wrapper in the base class. No command is built here;
        /// each one is created lazily by its Get…Cmd method.
        /// </summary>
        public WF_EntityAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin,objTrans)
        {
        }
        #endregion

        #region 参数定义
        /// <summary>
        /// Parameter names must match the @ placeholders in the SQL text exactly. One constant
        /// names the same parameter in several cached commands, so renaming it means changing every
        /// SQL string that uses it.
        /// </summary>
        private const string cPKID_Parm = "@cPKID";
        private const string cTaskID_Parm = "@cTaskID";
        private const string cDataKey_Parm = "@cDataKey";
        private const string bIsJoin_Parm = "@bIsJoin";
        private const string cCurActPKID_Parm = "@cCurActPKID";
        private const string cCurUserID_Parm = "@cCurUserID";
        private const string cSrcActPKID_Parm = "@cSrcActPKID";
        private const string cSrcUserID_Parm = "@cSrcUserID";
        private const string cKey1_Parm = "@cKey1";
        private const string cCode1_Parm = "@cCode1";
        private const string cKey2_Parm = "@cKey2";
        private const string cCode2_Parm = "@cCode2";
        private const string cKey3_Parm = "@cKey3";
        private const string cCode3_Parm = "@cCode3";
        private const string cKey4_Parm = "@cKey4";
        private const string cCode4_Parm = "@cCode4";
        private const string iState_Parm = "@iState";
        #endregion

        #region 字段定义
        /// <summary>
        /// Column names read by BindWF_Entity. tStamp is the alias produced by the CONVERT
        /// expression in the load queries, so a query must supply that alias for binding to find
        /// it.
        /// </summary>
        private const string cPKID_Field = "cPKID";
        private const string cTaskID_Field = "cTaskID";
        private const string cDataKey_Field = "cDataKey";
        private const string bIsJoin_Field = "bIsJoin";
        private const string cCurActPKID_Field = "cCurActPKID";
        private const string cCurUserID_Field = "cCurUserID";
        private const string cSrcActPKID_Field = "cSrcActPKID";
        private const string cSrcUserID_Field = "cSrcUserID";
        private const string cKey1_Field = "cKey1";
        private const string cCode1_Field = "cCode1";
        private const string cKey2_Field = "cKey2";
        private const string cCode2_Field = "cCode2";
        private const string cKey3_Field = "cKey3";
        private const string cCode3_Field = "cCode3";
        private const string cKey4_Field = "cKey4";
        private const string cCode4_Field = "cCode4";
        private const string iState_Field = "iState";
        private const string tStamp_Field = "tStamp";        
        #endregion

        #region 成员变量
        /// <summary>
        /// Target table for the insert and update commands only. Update switches it to a temporary
        /// table name in append mode and restores it in its finally block. The load and delete SQL
        /// name BG_WF_Entity directly, so the switch does not affect them.
        /// </summary>
        private string TableName = "BG_WF_Entity";
        /// <summary>
        /// Cached commands, each built once and reused. mLoadByPKIDCmd serves both GetWF_Entity and
        /// Contains.
        /// </summary>
        System.Data.SqlClient.SqlCommand mLoadCmd;
        System.Data.SqlClient.SqlCommand mLoadByPKIDCmd;
        System.Data.SqlClient.SqlCommand mInsertCmd;
        System.Data.SqlClient.SqlCommand mDeleteCmd;
        System.Data.SqlClient.SqlCommand mUpdateCmd;
        #endregion

        #region 属性
        /// <summary>
        /// Rebuilds when no command is cached yet. It also rebuilds when the cached command has no
        /// transaction while the wrapper now holds one, so a command made outside a transaction is
        /// not reused inside it.
        /// </summary>
        private SqlCommand GetLoadCmd()
        {
            if ((mLoadCmd == null) || (mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                // Each column is appended with a trailing comma. The Remove call below strips the
                // last one, so "…iState,CONVERT(…) AS tStamp," becomes "…AS tStamp" before " FROM"
                // is added.
                string strCommand = "SELECT ";
                strCommand += "cPKID,";
                strCommand += "cTaskID,";
                strCommand += "cDataKey,";
                strCommand += "bIsJoin,";
                strCommand += "cCurActPKID,";
                strCommand += "cCurUserID,";
                strCommand += "cSrcActPKID,";
                strCommand += "cSrcUserID,";
                strCommand += "cKey1,";
                strCommand += "cCode1,";
                strCommand += "cKey2,";
                strCommand += "cCode2,";
                strCommand += "cKey3,";
                strCommand += "cCode3,";
                strCommand += "cKey4,";
                strCommand += "cCode4,";
                strCommand += "iState,";                
                // The row stamp is converted to money and then to nvarchar, so it reaches
                // BindWF_Entity as text. ValidityData compares that text to detect concurrent
                // changes.
                strCommand += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                strCommand = strCommand.Remove(strCommand.Length - 1, 1);
                strCommand += " FROM BG_WF_Entity ORDER BY cPKID";
                mLoadCmd.CommandText = strCommand;
            }
            return mLoadCmd;
        }

        /// <summary>
        /// Same column list as the full load, filtered by primary key. The rebuild rule matches
        /// GetLoadCmd.
        /// </summary>
        private SqlCommand GetLoadCmd(string pkid)
        {
            if ((mLoadByPKIDCmd == null) || (mLoadByPKIDCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                string strCommand = "SELECT ";
                strCommand += "cPKID,";
                strCommand += "cTaskID,";
                strCommand += "cDataKey,";
                strCommand += "bIsJoin,";
                strCommand += "cCurActPKID,";
                strCommand += "cCurUserID,";
                strCommand += "cSrcActPKID,";
                strCommand += "cSrcUserID,";
                strCommand += "cKey1,";
                strCommand += "cCode1,";
                strCommand += "cKey2,";
                strCommand += "cCode2,";
                strCommand += "cKey3,";
                strCommand += "cCode3,";
                strCommand += "cKey4,";
                strCommand += "cCode4,";
                strCommand += "iState,";                
                strCommand += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                strCommand = strCommand.Remove(strCommand.Length - 1, 1);
                strCommand += " FROM BG_WF_Entity WHERE cPKID = @cPKID ORDER BY cPKID";
                mLoadByPKIDCmd = Transaction.NewCommand();
                mLoadByPKIDCmd.CommandType = CommandType.Text;
                mLoadByPKIDCmd.CommandText = strCommand;
                mLoadByPKIDCmd.Parameters.Add(cPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
            }
            // The parameter is set on every call, including when the cached command is reused, so
            // each caller's pkid replaces the previous one.
            mLoadByPKIDCmd.Parameters[cPKID_Parm].Value = pkid;
            return mLoadByPKIDCmd;
        }

        /// <summary>
        /// Inserts into TableName, which is either BG_WF_Entity or the temporary table during an
        /// append-mode Update. The column list and the VALUES list must stay in the same order and
        /// length, and each placeholder needs a matching parameter added below.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if ((mInsertCmd == null) || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                string strCommand = "INSERT INTO " + TableName +"(";
                strCommand += "cPKID,";
                strCommand += "cTaskID,";
                strCommand += "cDataKey,";
                strCommand += "bIsJoin,";
                strCommand += "cCurActPKID,";
                strCommand += "cCurUserID,";
                strCommand += "cSrcActPKID,";
                strCommand += "cSrcUserID,";
                strCommand += "cKey1,";
                strCommand += "cCode1,";
                strCommand += "cKey2,";
                strCommand += "cCode2,";
                strCommand += "cKey3,";
                strCommand += "cCode3,";
                strCommand += "cKey4,";
                strCommand += "cCode4,";
                strCommand += "iState,";                
                strCommand = strCommand.Remove(strCommand.Length - 1, 1) + ") VALUES(";
                strCommand += "@cPKID,";
                strCommand += "@cTaskID,";
                strCommand += "@cDataKey,";
                strCommand += "@bIsJoin,";
                strCommand += "@cCurActPKID,";
                strCommand += "@cCurUserID,";
                strCommand += "@cSrcActPKID,";
                strCommand += "@cSrcUserID,";
                strCommand += "@cKey1,";
                strCommand += "@cCode1,";
                strCommand += "@cKey2,";
                strCommand += "@cCode2,";
                strCommand += "@cKey3,";
                strCommand += "@cCode3,";
                strCommand += "@cKey4,";
                strCommand += "@cCode4,";
                strCommand += "@iState,";                
				strCommand = strCommand.Remove(strCommand.Length-1, 1) + ")";
                mInsertCmd.CommandText = strCommand;
                // Parameter sizes cap what can be bound: keys at 36 characters, user IDs and Key
                // fields at 20, data key and Code fields at 90.
                mInsertCmd.Parameters.Add(cPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(cTaskID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(cDataKey_Parm, System.Data.SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add(bIsJoin_Parm, System.Data.SqlDbType.Bit);
                mInsertCmd.Parameters.Add(cCurActPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(cCurUserID_Parm, System.Data.SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cSrcActPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(cSrcUserID_Parm, System.Data.SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cKey1_Parm , System.Data.SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCode1_Parm , System.Data.SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add(cKey2_Parm , System.Data.SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCode2_Parm , System.Data.SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add(cKey3_Parm , System.Data.SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCode3_Parm , System.Data.SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add(cKey4_Parm , System.Data.SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCode4_Parm , System.Data.SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add(iState_Parm, System.Data.SqlDbType.SmallInt);                
            }
            return mInsertCmd;
        }
        
        /// <summary>
        /// Always targets BG_WF_Entity by primary key, whatever TableName currently holds.
        /// </summary>
        private SqlCommand GetDeleteCmd()
        {
            if ((mDeleteCmd == null) || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "DELETE FROM BG_WF_Entity WHERE cPKID = @cPKID";
                mDeleteCmd.Parameters.Add(cPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
            }
            return mDeleteCmd;
        }

        /// <summary>
        /// Sets every stored column except cPKID and cTaskID. cPKID only selects the row in the
        /// WHERE clause, so Update never changes an existing row's key or task.
        /// </summary>
        private SqlCommand GetUpdateCmd()
        {
            if ((mUpdateCmd == null) || (mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;
                string strCommand = "UPDATE " + TableName + " SET ";                
                strCommand += "cDataKey = @cDataKey,";
                strCommand += "bIsJoin = @bIsJoin,";
                strCommand += "cCurActPKID = @cCurActPKID,";
                strCommand += "cCurUserID = @cCurUserID,";
                strCommand += "cSrcActPKID = @cSrcActPKID,";
                strCommand += "cSrcUserID = @cSrcUserID,";
                strCommand += "cKey1 = @cKey1,";
                strCommand += "cCode1 = @cCode1,";
                strCommand += "cKey2 = @cKey2,";
                strCommand += "cCode2 = @cCode2,";
                strCommand += "cKey3 = @cKey3,";
                strCommand += "cCode3 = @cCode3,";
                strCommand += "cKey4 = @cKey4,";
                strCommand += "cCode4 = @cCode4,";
                strCommand += "iState = @iState,";                
                // Removes the comma after "iState = @iState" before the WHERE clause is appended.
                strCommand = strCommand.Remove(strCommand.Length - 1, 1) + " WHERE cPKID = @cPKID";
                mUpdateCmd.CommandText = strCommand;
                mUpdateCmd.Parameters.Add(cPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mUpdateCmd.Parameters.Add(cDataKey_Parm, System.Data.SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add(bIsJoin_Parm, System.Data.SqlDbType.Bit);
                mUpdateCmd.Parameters.Add(cCurActPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mUpdateCmd.Parameters.Add(cCurUserID_Parm, System.Data.SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cSrcActPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mUpdateCmd.Parameters.Add(cSrcUserID_Parm, System.Data.SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cKey1_Parm , System.Data.SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cCode1_Parm , System.Data.SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add(cKey2_Parm , System.Data.SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cCode2_Parm , System.Data.SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add(cKey3_Parm , System.Data.SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cCode3_Parm , System.Data.SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add(cKey4_Parm , System.Data.SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cCode4_Parm , System.Data.SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add(iState_Parm, System.Data.SqlDbType.SmallInt);                
            }
            return mUpdateCmd;
        }
        #endregion

        #region 绑定对象
        /// <summary>
        /// 绑定数据对象
        /// </summary>
        private WF_Entity BindWF_Entity(SqlDataReader dr)
        {
            // Convert.ToString turns a DBNull column into an empty string, so nullable text
            // columns arrive as "". Update's Length and "" tests depend on this. Convert.ToBoolean
            // and Convert.ToInt16 throw on DBNull, so bIsJoin and iState must be non-null in any
            // row bound here.
            WF_Entity obj = new WF_Entity();
            obj.PKID = Convert.ToString(dr[cPKID_Field]);
            obj.TaskID = Convert.ToString(dr[cTaskID_Field]);
            obj.DataKey = Convert.ToString(dr[cDataKey_Field]);
            obj.IsJoin = Convert.ToBoolean(dr[bIsJoin_Field]);
            obj.CurActPKID = Convert.ToString(dr[cCurActPKID_Field]);
            obj.CurUserID = Convert.ToString(dr[cCurUserID_Field]);
            obj.SrcActPKID = Convert.ToString(dr[cSrcActPKID_Field]);
            obj.SrcUserID = Convert.ToString(dr[cSrcUserID_Field]);
            obj.Key1 = Convert.ToString(dr[cKey1_Field]);
            obj.Code1 = Convert.ToString(dr[cCode1_Field]);
            obj.Key2 = Convert.ToString(dr[cKey2_Field]);
            obj.Code2 = Convert.ToString(dr[cCode2_Field]);
            obj.Key3 = Convert.ToString(dr[cKey3_Field]);
            obj.Code3 = Convert.ToString(dr[cCode3_Field]);
            obj.Key4 = Convert.ToString(dr[cKey4_Field]);
            obj.Code4 = Convert.ToString(dr[cCode4_Field]);
            obj.State = Convert.ToInt16(dr[iState_Field]);            
            obj.Stamp = Convert.ToString(dr[tStamp_Field]);            
            return obj;
        }
        #endregion

        #region GET方法
        /// <summary>
        /// Returns the entity for the given primary key, or null when there is no row. The reader
        /// is closed on both paths before the wrapper is closed in finally.
        /// </summary>
        public WF_Entity GetWF_Entity(string pkid)
        {
            try
            {
                Transaction.Open();
                SqlDataReader dr = GetLoadCmd(pkid).ExecuteReader();
                if (dr.Read())
                {
                    WF_Entity obj = BindWF_Entity(dr);
                    dr.Close();
                    return obj;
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
        /// 获取当前用户的待审核单据
        /// </summary>
        public  WF_EntityCollection GetEntityDataByUser(string userID)
        {
            try
            {
                Transaction.Open();
                WF_EntityCollection objs = new WF_EntityCollection();
                // Selects every column of rows whose current user matches. Each row is bound by
                // column name through BindWF_Entity.
                string sqlWF_Entitys = "select * from BG_WF_Entity where cCurUserID = @cCurUserID";
                System.Data.SqlClient.SqlCommand cmdWF_Entitys = Transaction.NewCommand();
                cmdWF_Entitys.CommandText = sqlWF_Entitys;
                cmdWF_Entitys.Parameters.AddWithValue(cCurUserID_Parm, userID);
                SqlDataReader dr = cmdWF_Entitys.ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindWF_Entity(dr));
                }
                dr.Close();
                return objs;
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
        //获取当前需要审核的单据
        public System.Collections.ArrayList GetEntityDataByUser(string userID, string objectType, string strWF_ObjectKey)
        {
            // Reads BG_WF_ActivityDefine rows rather than BG_WF_Entity. It takes activities of
            // started tasks for the given object type in which the user is an actor. It returns
            // the distinct Code values whose paired Key equals strWF_ObjectKey. There is no catch
            // block, so errors propagate directly while finally still closes the wrapper.
            System.Collections.ArrayList objs = new System.Collections.ArrayList();           
                string sqlEntity = @"SELECT BG_WF_ActivityDefine.*
FROM BG_WF_ActivityActor INNER JOIN
     BG_WF_Activity ON 
      BG_WF_ActivityActor.cActPKID = BG_WF_Activity.cActPKID INNER JOIN
      BG_WF_ActivityDefine ON 
      BG_WF_Activity.cActPKID = BG_WF_ActivityDefine.cActPKID INNER JOIN
      BG_WF_Task ON 
      BG_WF_Activity.cTaskID = BG_WF_Task.cTaskID
WHERE (BG_WF_Task.cObjID = @objectType) AND 
      (BG_WF_ActivityActor.cUserID = @userID) AND 
       BG_WF_Task.bIsStart = 1";
            try
            {
                Transaction.Open();
                System.Data.SqlClient.SqlCommand cmdEntity = Transaction.NewCommand();
                cmdEntity.CommandText = sqlEntity;
                cmdEntity.Parameters.AddWithValue("@userID", userID);
                cmdEntity.Parameters.AddWithValue("@objectType", objectType);
                SqlDataReader dr = cmdEntity.ExecuteReader();
                while (dr.Read())
                {                    
                    // The four Key/Code pairs are checked independently, so one row can contribute
                    // up to four codes. ArrayList.Contains compares with Equals, so a code seen
                    // earlier in any pair or row is added only once. For example,
                    // Key1="X",Code1="A" and Key3="X",Code3="A" with strWF_ObjectKey "X" yields
                    // ["A"]. A DBNull key gives "" from ToString, so it matches only an empty
                    // strWF_ObjectKey.
                    if (dr[cKey1_Field].ToString() == strWF_ObjectKey)
                    {
                        if (!objs.Contains(dr[cCode1_Field]))
                            objs.Add(dr[cCode1_Field]);
                    }

                    if (dr[cKey2_Field].ToString() == strWF_ObjectKey)
                    {
                        if (!objs.Contains(dr[cCode2_Field]))
                            objs.Add(dr[cCode2_Field]);
                    }

                    if (dr[cKey3_Field].ToString() == strWF_ObjectKey)
                    {
                        if (!objs.Contains(dr[cCode3_Field]))
                            objs.Add(dr[cCode3_Field]);
                    }

                    if (dr[cKey4_Field].ToString() == strWF_ObjectKey)
                    {
                        if (!objs.Contains(dr[cCode4_Field]))
                            objs.Add(dr[cCode4_Field]);
                    }
                }
                dr.Close();      
                return objs;        
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Reuses the cached load-by-PKID command and reports whether at least one row came back.
        /// ValidityData calls it to confirm that a parent code exists.
        /// </summary>
        public bool Contains(string pkid)
        {
            try
            {
                Transaction.Open();
                SqlDataReader dr = GetLoadCmd(pkid).ExecuteReader();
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
        /// Counts rows whose cPKID starts with pkid but is not equal to it, treating longer codes
        /// with that prefix as children. With pkid "01", rows "0101" and "01A" count, while "01"
        /// and "02" do not. Any % or _ inside pkid acts as a LIKE wildcard.
        /// </summary>
        public bool IsHasChild(string pkid)
        {
            try
            {
                Transaction.Open();
                System.Data.SqlClient.SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select count(*) iCount from BG_WF_Entity where cPKID like @cPKID + '%' and cPKID <> @cPKID";
                cmd.Parameters.Add(cPKID_Parm, System.Data.SqlDbType.NVarChar, 36);
                cmd.Parameters[cPKID_Parm].Value = pkid;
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
        /// Loads every row ordered by cPKID. An empty table gives an empty collection, not null.
        /// ValidityData uses this as its comparison set when more than one entity is being saved.
        /// </summary>
        public WF_EntityCollection GetWF_Entitys()
        {
            try
            {
                Transaction.Open();
                WF_EntityCollection objs = new WF_EntityCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindWF_Entity(dr));
                }
                dr.Close();
                return objs;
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
        /// 获取活动的当前业务信息
        /// </summary>
        /// <param name="ActPKID"> 活动ID</param>
        /// <returns> 活动当前业务信息主档 </returns>
        public WF_EntityCollection GetWF_EntitysInActivity(string ActPKID)
        {
            // Returns the rows whose current activity equals ActPKID, or an empty collection when
            // there are none. There is no catch block; finally closes the wrapper either way.
            try
            {
                this.Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                string sql = "select * from BG_WF_Entity where cCurActPKID = @cCurActPKID";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue(cCurActPKID_Parm , ActPKID);
                WF_EntityCollection objs = new WF_EntityCollection();
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(this.BindWF_Entity(dr));
                }
                dr.Close();
                return objs;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        #endregion

        #region 数据更新
        /// <summary>
        /// Checks a batch before it is written. Throwing aborts Update, which then rolls back. A
        /// single entity is compared only against its own stored row. Any other count, including
        /// zero, loads the whole table. When no "WF_Entity" code rule is found, it returns true
        /// before doing any stamp or code checks.
        /// </summary>
        private bool ValidityData(WF_EntityCollection objs)
        {
            WF_EntityCollection tmpObjs = new WF_EntityCollection();
            if (objs.Count == 1)
            {
                foreach (WF_Entity obj in objs)
                {
                    WF_Entity tmpObj = GetWF_Entity(obj.PKID);
                    if (tmpObj != null)
                        tmpObjs.Add(tmpObj);
                }
            }
            else
            {
                tmpObjs = GetWF_Entitys();
            }
           
            CodeRule rule = new CodeRuleAccess(GetLoginData(), Transaction).GetCodeRule("WF_Entity");
            if (rule == null)
                return true;
            foreach (WF_Entity obj in objs)
            {
                // An empty stamp marks a new entity. If its PKID already exists, the insert would
                // collide, so "System.Err.Insert" is thrown.
                if (obj.Stamp.ToString() == "")
                {
                    if (tmpObjs.Contains(obj.PKID))
                    {
                        throw new AppException("System.Err.Insert");
                    }
                }
                else
                {
                    if (tmpObjs.Contains(obj.PKID))
                    {
                        // A stamp that differs from the stored one means the row changed since
                        // this entity was loaded. The update is refused with "System.Err.Update".
                        if (obj.Stamp != tmpObjs[obj.PKID].Stamp)
                        {
                            throw new AppException("System.Err.Update");
                        }
                    }
                    else
                    {
                        // The row this stamped entity came from no longer exists. Clearing the
                        // stamp on the caller's object makes Update's loop insert it instead of
                        // issuing an update that would match nothing.
                        obj.Stamp = "";
                    }
                }
                // Every PKID must pass the code rule. A code whose grade is not 1 also needs its
                // parent code already stored, so children cannot be saved before their parents.
                rule.CheckCodeRule(obj.PKID);
                if (rule.GetCodeGrade(obj.PKID) != 1)
                {
                    if (!Contains(rule.GetParentCode(obj.PKID)))
                    {
                        throw new AppException("System.Err.NotParentCode");
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="bOverlay">是否追加, true:追加, false:覆盖</param>
        public void Update(WF_EntityCollection objs, bool bOverlay)
        {
            // Opens the wrapper and begins a Serializable transaction before validation, so
            // validation reads and writes run in one unit. The order is validate, optionally
            // create the temporary table, write each entity, run Compare in append mode, then
            // commit. Any exception rolls back everything, including rows written to the temporary
            // table.
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                ValidityData(objs);
                string strCommand;
                System.Data.SqlClient.SqlCommand cmd;
                if (bOverlay)
                {
                    // A fresh GUID-based name gives each call its own temporary table.
                    TableName = "[#" + System.Guid.NewGuid().ToString() + "]";
                    mInsertCmd = null;
                    mUpdateCmd = null;
                    // The always-false condition makes SELECT INTO copy the column structure of
                    // BG_WF_Entity with no rows.
                    strCommand = "select *\ninto " + TableName + " from BG_WF_Entity where 1 = 0";
                    cmd = Transaction.NewCommand();
                    cmd.CommandText = strCommand;
                    cmd.ExecuteNonQuery();
                }
                // Cached insert and update commands are cleared whenever TableName changes, so they
                // are rebuilt against the current table.
                foreach (WF_Entity obj in objs)
                {
                    // A non-empty stamp selects the update path and an empty stamp selects insert.
                    // ValidityData may have just cleared the stamp of an entity whose row has
                    // disappeared.
                    if (obj.Stamp != "")
                    {
                        // Each GetUpdateCmd call returns the same cached command while the
                        // transaction is in place. All values therefore land on one command before
                        // it executes once per entity.
                        GetUpdateCmd().Parameters[cPKID_Parm].Value = obj.PKID;

                        GetUpdateCmd().Parameters[cDataKey_Parm].Value = obj.DataKey;
                        GetUpdateCmd().Parameters[bIsJoin_Parm].Value = obj.IsJoin;
                        // An empty current activity is stored as NULL rather than an empty string.
                        if (obj.CurActPKID.Length > 0)
                            GetUpdateCmd().Parameters[cCurActPKID_Parm].Value = obj.CurActPKID;
                        else
                            GetUpdateCmd().Parameters[cCurActPKID_Parm].Value = DBNull.Value;

                        if (obj.CurActPKID.Length > 0)
                            GetUpdateCmd().Parameters[cCurUserID_Parm].Value = obj.CurUserID;
                        else
                            GetUpdateCmd().Parameters[cCurUserID_Parm].Value = DBNull.Value;

                        GetUpdateCmd().Parameters[cSrcActPKID_Parm].Value = obj.SrcActPKID;
                        GetUpdateCmd().Parameters[cSrcUserID_Parm].Value = obj.SrcUserID;
                        GetUpdateCmd().Parameters[cKey1_Parm].Value = obj.Key1;
                        GetUpdateCmd().Parameters[cCode1_Parm].Value = obj.Code1;
                        GetUpdateCmd().Parameters[cKey2_Parm].Value = obj.Key2;
                        GetUpdateCmd().Parameters[cCode2_Parm].Value = obj.Code2;
                        GetUpdateCmd().Parameters[cKey3_Parm].Value = obj.Key3;
                        GetUpdateCmd().Parameters[cCode3_Parm].Value = obj.Code3;
                        GetUpdateCmd().Parameters[cKey4_Parm].Value = obj.Key4;
                        GetUpdateCmd().Parameters[cCode4_Parm].Value = obj.Code4;
                        GetUpdateCmd().Parameters[iState_Parm].Value = obj.State;

                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        // cTaskID is bound only on this path, because the update SQL never changes
                        // a row's task.
                        GetInsertCmd().Parameters[cPKID_Parm].Value = obj.PKID;
                        GetInsertCmd().Parameters[cTaskID_Parm].Value = obj.TaskID;

                        GetInsertCmd().Parameters[cDataKey_Parm].Value = obj.DataKey;
                        GetInsertCmd().Parameters[bIsJoin_Parm].Value = obj.IsJoin;
                        // Empty strings in the current and source activity and user fields become
                        // NULL. Key and Code values are written as given.
                        if (obj.CurActPKID.Length > 0)
                            GetInsertCmd().Parameters[cCurActPKID_Parm].Value = obj.CurActPKID;
                        else
                            GetInsertCmd().Parameters[cCurActPKID_Parm].Value = DBNull.Value;

                        if (obj.CurUserID.Length > 0)
                            GetInsertCmd().Parameters[cCurUserID_Parm].Value = obj.CurUserID;
                        else
                            GetInsertCmd().Parameters[cCurUserID_Parm].Value = DBNull.Value;

                        // Source activity and user are stored as NULL when empty on insert. The
                        // update path above writes them without that conversion.
                        if (obj.SrcActPKID.Length > 0)
                            GetInsertCmd().Parameters[cSrcActPKID_Parm].Value = obj.SrcActPKID;
                        else
                            GetInsertCmd().Parameters[cSrcActPKID_Parm].Value = DBNull.Value;

                        if (obj.SrcUserID.Length > 0)
                            GetInsertCmd().Parameters[cSrcUserID_Parm].Value = obj.SrcUserID;
                        else
                            GetInsertCmd().Parameters[cSrcUserID_Parm].Value = DBNull.Value;

                        GetInsertCmd().Parameters[cKey1_Parm].Value = obj.Key1;
                        GetInsertCmd().Parameters[cCode1_Parm].Value = obj.Code1;
                        GetInsertCmd().Parameters[cKey2_Parm].Value = obj.Key2;
                        GetInsertCmd().Parameters[cCode2_Parm].Value = obj.Code2;
                        GetInsertCmd().Parameters[cKey3_Parm].Value = obj.Key3;
                        GetInsertCmd().Parameters[cCode3_Parm].Value = obj.Code3;
                        GetInsertCmd().Parameters[cKey4_Parm].Value = obj.Key4;
                        GetInsertCmd().Parameters[cCode4_Parm].Value = obj.Code4;
                        GetInsertCmd().Parameters[iState_Parm].Value = obj.State;

                        GetInsertCmd().ExecuteNonQuery();
                    }
                }
                // Runs only after every entity has been written to the temporary table, and still
                // inside the transaction, so a Compare failure also rolls back.
                if (bOverlay)
                {
                    Compare();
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
                // Runs after both success and failure. It restores the real table name and drops
                // the cached commands built against the temporary table, so later calls target
                // BG_WF_Entity again.
                if (bOverlay)
                {
                    TableName = "BG_WF_Entity";
                    mInsertCmd = null;
                    mUpdateCmd = null;
                }
                Transaction.Close();
            }
        }

        /// <summary>
        /// Deletes one row inside a Serializable transaction. The delete is refused with
        /// "System.Err.HasChild" while rows with a longer code under this pkid exist.
        /// </summary>
        public void Delete(string pkid)
        {
            
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                if (IsHasChild(pkid))
                {
                    throw new AppException("System.Err.HasChild");
                }
                GetDeleteCmd().Parameters[cPKID_Parm].Value = pkid;
                // A delete that affects no rows, for example an unknown pkid, throws
                // "System.Err.Delete". The catch block then rolls back.
                if (GetDeleteCmd().ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete");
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
        /// 删除某一个任务的所有业务数据
        /// </summary>
        /// <param name="taskID">任务TaskID</param>
        public void DeleteAll(string taskID)
        {
            // Removes every entity whose current or source activity belongs to the task's
            // activities. An entity that matches through both joins is still deleted once. No
            // transaction is begun here, so the delete runs under whatever the wrapper already
            // holds.
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                string sql = @"delete BG_WF_Entity
FROM BG_WF_Activity INNER JOIN
     BG_WF_Entity ON 
     BG_WF_Activity.cActPKID = BG_WF_Entity.cCurActPKID OR 
     BG_WF_Activity.cActPKID = BG_WF_Entity.cSrcActPKID INNER JOIN
     BG_WF_Task ON BG_WF_Task.cTaskID = BG_WF_Activity.cTaskID
WHERE BG_WF_Task.cTaskID = @cTaskID";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue(cTaskID_Parm, taskID);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// 对比表, 相同的行跳过, 不相同的行插入.
        /// </summary>
        private void Compare()
        {
            // Sends one batch of two statements. The first drops from the temporary table every
            // row whose cDataKey and cTaskID pair already exists in BG_WF_Entity. The second
            // copies the remaining rows into BG_WF_Entity. For example, with temporary rows
            // (T1,K1) and (T1,K2) and a stored row (T1,K1), only (T1,K2) is inserted. TableName
            // must still hold the temporary table name when this runs, which Update ensures by
            // calling it before its finally block.
            string strCommand;
            System.Data.SqlClient.SqlCommand cmd;
            strCommand = "DELETE " + TableName + @"
FROM " + TableName + @" a INNER JOIN
      BG_WF_Entity b ON a.cDataKey = b.cDataKey AND a.cTaskID = b.cTaskID
INSERT INTO BG_WF_Entity(cTaskID, cDataKey, bIsJoin, cCurActPKID, cCurUserID, cSrcActPKID, cSrcUserID, 
   cKey1, cCode1, cKey2, cCode2, cKey3, cCode3, cKey4, cCode4, iState)
   SELECT cTaskID, cDataKey, bIsJoin, cCurActPKID, cCurUserID, cSrcActPKID, cSrcUserID, 
       cKey1, cCode1, cKey2, cCode2, cKey3, cCode3, cKey4, cCode4, iState
   FROM " + TableName;
            try
            {
                Transaction.Open();
                cmd = Transaction.NewCommand();
                cmd.CommandText = strCommand;
                cmd.ExecuteNonQuery();
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion
    }
}
