/*
 * Reads and writes per-user activity definitions in BG_WF_ActivityDefine. Each row ties an
 * activity (cActPKID) and a user to four key/code pairs and an authorization string. Rows are
 * grouped by activity: GetWF_ActivityDefines loads all rows of one activity in cPKID order into a
 * collection, and Update writes such a collection back by deleting the activity's rows and
 * inserting each item after starting a serializable transaction. GetWF_ActivityDefine finds the
 * definition for a workflow entity's current activity and user, and GetActivityDataByUser gathers
 * the codes tied to one object key for a user's activities. Commands are kept in fields and
 * rebuilt under the same condition in each builder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{

	/// <summary>
	/// WF_ActivityDefine 数据访问类
	/// </summary>
    public class WF_ActivityDefineAccess : AccessBase
    {

        #region SqlParameter名称定义
        private const string cPKID_Parm = "@cPKID";
        private const string cActPKID_Parm = "@cActPKID";
        private const string cUserID_Parm = "@cUserID";
        private const string cKey1_Parm = "@cKey1";
        private const string cCode1_Parm = "@cCode1";
        private const string cKey2_Parm = "@cKey2";
        private const string cCode2_Parm = "@cCode2";
        private const string cKey3_Parm = "@cKey3";
        private const string cCode3_Parm = "@cCode3";
        private const string cKey4_Parm = "@cKey4";
        private const string cCode4_Parm = "@cCode4";
        #endregion

        #region 字段名定义
        /// <summary>
        /// Reader column names used by BindWF_ActivityDefine; tStamp matches the alias given to the
        /// converted column in the load queries.
        /// </summary>
        private const string cPKID_Field = "cPKID";
        private const string cActPKID_Field = "cActPKID";
        private const string cUserID_Field = "cUserID";
        private const string cKey1_Field = "cKey1";
        private const string cCode1_Field = "cCode1";
        private const string cKey2_Field = "cKey2";
        private const string cCode2_Field = "cCode2";
        private const string cKey3_Field = "cKey3";
        private const string cCode3_Field = "cCode3";
        private const string cKey4_Field = "cKey4";
        private const string cCode4_Field = "cCode4";
        private const string tStamp_Field = "tStamp";
        #endregion

        #region 缓存 SqlCommand
        /// <summary>
        /// Commands built lazily and reused across calls on this instance; each Get...Cmd method
        /// replaces its own command under the same rebuild condition.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByActPKIDCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mUpdateCmd;
        #endregion

        #region SqlCommand生成方法

        /// <summary>
        /// 获得Load记录SqlCommand
        /// </summary>
        /// <returns>Load记录SqlCommand</returns>
        private SqlCommand GetLoadCmd()
        {
            if (mLoadCmd == null || (mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                string cmdText = "SELECT ";
                cmdText += "cPKID,";
                cmdText += "cActPKID,";
                cmdText += "cUserID,";
                cmdText += "cKey1,";
                cmdText += "cCode1,";
                cmdText += "cKey2,";
                cmdText += "cCode2,";
                cmdText += "cKey3,";
                cmdText += "cCode3,";
                cmdText += "cKey4,";
                cmdText += "cCode4,cAuthString,";
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " FROM BG_WF_ActivityDefine ORDER BY cPKID";
                mLoadCmd.CommandText = cmdText;
            }
            return mLoadCmd;
        }

        /// <summary>
        /// 返回指定活动的活动定义信息
        /// </summary>
        /// <param name="cActPKID">活动ID</param>
        /// <returns>活动定义有效</returns>
        private SqlCommand GetLoadCmd(string cActPKID)
        {
            // Rebuilt when absent, or when it was created with no transaction while Transaction
            // now has one, so the command comes from Transaction.NewCommand while that transaction
            // exists.
            if (mLoadByActPKIDCmd == null || (mLoadByActPKIDCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                string cmdText = "SELECT ";
                cmdText += "cPKID,";
                cmdText += "cActPKID,";
                cmdText += "cUserID,";
                cmdText += "cKey1,";
                cmdText += "cCode1,";
                cmdText += "cKey2,";
                cmdText += "cCode2,";
                cmdText += "cKey3,";
                cmdText += "cCode3,";
                cmdText += "cKey4,";
                // cAuthString is appended on the same line as cCode4 and has no field constant;
                // the binder reads it by its literal name.
                cmdText += "cCode4,cAuthString,";
                // Renders tStamp as text by converting it to money and then to nvarchar with style
                // 2, which gives four decimal places and no thousands separators; this string is
                // what Stamp holds after binding.
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                // The trailing comma after the last select item is removed before FROM is
                // appended, and the rows of one activity come back ordered by cPKID.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " FROM BG_WF_ActivityDefine WHERE cActPKID = @cActPKID ORDER BY cPKID";
                mLoadByActPKIDCmd = Transaction.NewCommand();
                mLoadByActPKIDCmd.CommandType = CommandType.Text;
                mLoadByActPKIDCmd.CommandText = cmdText;
                mLoadByActPKIDCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
            }
            // Bound on every call, so a reused command never keeps a previous activity id.
            mLoadByActPKIDCmd.Parameters[cActPKID_Parm].Value = cActPKID;
            return mLoadByActPKIDCmd;
        }

        /// <summary>
        /// 获得Insert的记录方法
        /// </summary>
        /// <returns>Insert记录SqlCommand</returns>
        private SqlCommand GetInsertCmd()
        {
            // Parameters are declared here but given no values; Update assigns all twelve before
            // each execution.
            if (mInsertCmd == null || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = System.Data.CommandType.Text;
                string cmdText = "INSERT INTO BG_WF_ActivityDefine(";
                cmdText += "cPKID,";
                cmdText += "cActPKID,";
                cmdText += "cUserID,";
                cmdText += "cKey1,";
                cmdText += "cCode1,";
                cmdText += "cKey2,";
                cmdText += "cCode2,";
                cmdText += "cKey3,";
                cmdText += "cCode3,";
                cmdText += "cKey4,";
                cmdText += "cCode4,cAuthString,";
                // The two Remove calls drop the trailing comma after the last column and after the
                // last placeholder. Columns and placeholders must stay in the same order and
                // count.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ") VALUES(";
                cmdText += "@cPKID,";
                cmdText += "@cActPKID,";
                cmdText += "@cUserID,";
                cmdText += "@cKey1,";
                cmdText += "@cCode1,";
                cmdText += "@cKey2,";
                cmdText += "@cCode2,";
                cmdText += "@cKey3,";
                cmdText += "@cCode3,";
                cmdText += "@cKey4,";
                cmdText += "@cCode4,@cAuthString,";
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ")";
                mInsertCmd.CommandText = cmdText;
                // Declared sizes: ids are 36 characters, the user id and each key 20, each code
                // 90, and the authorization string 20.
                mInsertCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cKey1_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCode1_Parm, SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add(cKey2_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCode2_Parm, SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add(cKey3_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCode3_Parm, SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add(cKey4_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCode4_Parm, SqlDbType.NVarChar, 90);
                mInsertCmd.Parameters.Add("@cAuthString", SqlDbType.NVarChar, 20);
            }
            return mInsertCmd;
        }

        /// <summary>
        /// 获得Delete指定记录方法
        /// </summary>
        /// <returns>Delete指定记录SqlCommand</returns>
        private SqlCommand GetDeleteCmd()
        {
            // Removes every row of one activity, not a single definition; Delete sets @cActPKID
            // before executing.
            if (mDeleteCmd == null || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "DELETE FROM BG_WF_ActivityDefine WHERE cActPKID = @cActPKID";
                mDeleteCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
            }
            return mDeleteCmd;
        }

        /// <summary>
        /// 获得Udate记录SqlCommand
        /// </summary>
        /// <returns>Udate记录SqlCommand</returns>
        private SqlCommand GetUpdateCmd()
        {
            if (mUpdateCmd == null || (mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;
                string cmdText = "UPDATE BG_WF_ActivityDefine SET ";
                cmdText += "cActPKID = @cActPKID,";
                cmdText += "cUserID = @cUserID,";
                cmdText += "cKey1 = @cKey1,";
                cmdText += "cCode1 = @cCode1,";
                cmdText += "cKey2 = @cKey2,";
                cmdText += "cCode2 = @cCode2,";
                cmdText += "cKey3 = @cKey3,";
                cmdText += "cCode3 = @cCode3,";
                cmdText += "cKey4 = @cKey4,";
                cmdText += "cCode4 = @cCode4,cAuthString=@cAuthString,";
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " WHERE cPKID = @cPKID";
                mUpdateCmd.CommandText = cmdText;
                mUpdateCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
                mUpdateCmd.Parameters.Add(cActPKID_Parm, SqlDbType.NVarChar, 36);
                mUpdateCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cKey1_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cCode1_Parm, SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add(cKey2_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cCode2_Parm, SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add(cKey3_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cCode3_Parm, SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add(cKey4_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cCode4_Parm, SqlDbType.NVarChar, 90);
                mUpdateCmd.Parameters.Add("@cAuthString", SqlDbType.NVarChar, 20);
            }
            return mUpdateCmd;
        }
        #endregion

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="objLogin">当前登录用户的相关信息，可访问其不同属性</param>
        /// <param name="objTrans">当前事务</param>
        public WF_ActivityDefineAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans) { }

        #endregion

        #region 绑定BO对象

        /// <summary>
        /// 绑定BO对象
        /// </summary>
        /// <param name="dr">数据读取器</param>
        /// <returns>BO对象</returns>
        private WF_ActivityDefine BindWF_ActivityDefine(SqlDataReader dr)
        {
            // Builds a new object from the reader's current row. Every column goes through
            // Convert.ToString, so a DBNull value becomes an empty string rather than null.
            WF_ActivityDefine obj = new WF_ActivityDefine();
            obj.PKID = Convert.ToString(dr[cPKID_Field]);
            obj.ActPKID = Convert.ToString(dr[cActPKID_Field]);
            obj.UserID = Convert.ToString(dr[cUserID_Field]);
            obj.Key1 = Convert.ToString(dr[cKey1_Field]);
            obj.Code1 = Convert.ToString(dr[cCode1_Field]);
            obj.Key2 = Convert.ToString(dr[cKey2_Field]);
            obj.Code2 = Convert.ToString(dr[cCode2_Field]);
            obj.Key3 = Convert.ToString(dr[cKey3_Field]);
            obj.Code3 = Convert.ToString(dr[cCode3_Field]);
            obj.Key4 = Convert.ToString(dr[cKey4_Field]);
            obj.Code4 = Convert.ToString(dr["cCode4"]);
            obj.AuthString = Convert.ToString(dr["cAuthString"]);
            obj.Stamp = Convert.ToString(dr[tStamp_Field]);
            return obj;
        }
        #endregion

        /// <summary>
        /// 获取实体内容
        /// </summary>
        /// <param name="EntityData">实体记录对象</param>
        /// <param name="userID">所处人员</param>
        /// <returns>活动定义对象</returns>
        public WF_ActivityDefine GetWF_ActivityDefine(WF_EntityData EntityData, string userID)
        {
            try
            {
                Transaction.Open();
                //获取某人员当前活动的活动定义
                string cmdText = "";
                // A non-empty Regulate selects the entity by cCode4 alone; otherwise the entity
                // must match cCode1, cCode2 and cCode3, taken from Version, Organ and Form.
                // Regulate must not be null, because its Length is read. For example, Regulate
                // "R1" uses only @cCode4 = "R1", while an empty Regulate with Version "V1", Organ
                // "O1" and Form "F1" needs all three codes to match.
                if ((EntityData.Regulate.Length > 0))
                {
                    // The join keeps only the definition that belongs to the entity's current
                    // activity and its current user, and the WHERE clause also requires that user
                    // to be userID, so an entity currently held by another user yields no row.
                    cmdText = @"SELECT BG_WF_ActivityDefine.*
FROM BG_WF_Entity INNER JOIN
      BG_WF_ActivityDefine ON 
      BG_WF_Entity.cCurActPKID = BG_WF_ActivityDefine.cActPKID AND 
      BG_WF_Entity.cCurUserID = BG_WF_ActivityDefine.cUserID
WHERE (BG_WF_ActivityDefine.cUserID = @cUserID) AND 
      (BG_WF_Entity.cCode4 = @cCode4)";
                }
                else
                {
                    cmdText = @"SELECT BG_WF_ActivityDefine.*
FROM BG_WF_Entity INNER JOIN
      BG_WF_ActivityDefine ON 
      BG_WF_Entity.cCurActPKID = BG_WF_ActivityDefine.cActPKID AND 
      BG_WF_Entity.cCurUserID = BG_WF_ActivityDefine.cUserID
WHERE (BG_WF_ActivityDefine.cUserID = @cUserID) AND 
      (BG_WF_Entity.cCode1 = @cCode1) AND (BG_WF_Entity.cCode2 = @cCode2) 
      AND (BG_WF_Entity.cCode3 = @cCode3)";
                }
                SqlCommand objCmd = Transaction.NewCommand();
                objCmd.CommandText = cmdText;
                objCmd.Parameters.AddWithValue(cUserID_Parm, userID);
                // The Regulate test is repeated so that the parameters added match the
                // placeholders of whichever query text was chosen above.
                if ((EntityData.Regulate.Length > 0))
                {
                    objCmd.Parameters.AddWithValue(cCode4_Parm, EntityData.Regulate);
                }
                else
                {
                    objCmd.Parameters.AddWithValue(cCode1_Parm, EntityData.Version);
                    objCmd.Parameters.AddWithValue(cCode2_Parm, EntityData.Organ);
                    objCmd.Parameters.AddWithValue(cCode3_Parm, EntityData.Form);
                }
                SqlDataReader dr = objCmd.ExecuteReader();
                // Only the first row is bound, and the query has no ORDER BY, so when several rows
                // match, the server decides which one comes back; no row gives null.
                if (dr.Read())
                {
                    WF_ActivityDefine obj = BindWF_ActivityDefine(dr);
                    dr.Close();
                    return obj;
                }
                dr.Close();
                return null;
            }
            catch (Exception objEx)
            {
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }

        #region 判断单据是否存在
        /// <summary>
        /// 判断指定的WF_ActivityDefine对象是否存在
        /// </summary>
        /// <param name="pkid">活动ID</param>
        /// <returns>布尔值</returns>
        public bool Contains(string pkid)
        {
            try
            {
                Transaction.Open();
                // The id is passed to the load-by-activity command, so this reports whether any
                // definition row has cActPKID equal to pkid.
                SqlDataReader dr = GetLoadCmd(pkid).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
            }
            catch (Exception objEx)
            {
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion
        #region 是否含有下级
        /// <summary>
        /// 查看是否有子节点
        /// </summary>
        /// <param name="pkid">编码</param>
        /// <returns>true-存在 false-不存在</returns>
        public bool IsHasChild(string pkid)
        {
            try
            {
                Transaction.Open();
                SqlCommand objCommand = Transaction.NewCommand();
                // Counts rows whose cPKID begins with pkid but differs from it; for example, pkid
                // "A1" counts "A1-2" but not "A1" itself.
                objCommand.CommandText = "select count(*) iCount from BG_WF_ActivityDefine where cPKID like @cPKID + '%' and cPKID <> @cPKID";
                objCommand.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
                objCommand.Parameters[cPKID_Parm].Value = pkid;
                //根据操作结果判断是否获取成功
                if (Convert.ToInt16(objCommand.ExecuteScalar()) > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception objEx)
            {
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion
        #region 获取一个WF_ActivityDefine业务对象集合
        /// <summary>
        /// 获取一个WF_ActivityDefine业务对象集合
        /// </summary>
        /// <returns>WF_ActivityDefine业务对象集合</returns>
        public WF_ActivityDefineCollection GetWF_ActivityDefines(string actPKID)
        {
            try
            {
                Transaction.Open();
                // The collection carries actPKID itself, and Update later reads it back as ActPKID
                // to decide which rows to delete.
                WF_ActivityDefineCollection objCollection = new WF_ActivityDefineCollection(actPKID);
                SqlDataReader dr = this.GetLoadCmd(actPKID).ExecuteReader();
                // Each row becomes a newly bound object, added in cPKID order; an activity with no
                // rows gives an empty collection, not null.
                while (dr.Read())
                {
                    objCollection.Add(this.BindWF_ActivityDefine(dr));
                }
                dr.Close();
                return objCollection;
            }
            catch (Exception objEx)
            {
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region 更新业务对象
        /// <summary>
        /// 更新一个WF_ActivityDefine业务对象
        /// </summary>
        /// <param name="objs">WF_ActivityDefine业务对象</param>
        public void Update(WF_ActivityDefineCollection objs)
        {
            Transaction.Open();
            // The call to Delete and all inserts run after this Begin; on any exception the catch
            // calls RollBack before rethrowing.
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                //先Delete后Insert实现更新操作
                this.Delete(objs.ActPKID);
                //遍历插入所有记录
                foreach (WF_ActivityDefine obj in objs)
                {
                    // Each item is inserted with its own ActPKID, while the preceding delete used
                    // objs.ActPKID. An empty collection therefore only removes the activity's
                    // existing rows.
                    this.GetInsertCmd().Parameters[cPKID_Parm].Value = obj.PKID;
                    this.GetInsertCmd().Parameters[cActPKID_Parm].Value = obj.ActPKID;
                    this.GetInsertCmd().Parameters[cUserID_Parm].Value = obj.UserID;
                    this.GetInsertCmd().Parameters[cKey1_Parm].Value = obj.Key1;
                    this.GetInsertCmd().Parameters[cCode1_Parm].Value = obj.Code1;
                    this.GetInsertCmd().Parameters[cKey2_Parm].Value = obj.Key2;
                    this.GetInsertCmd().Parameters[cCode2_Parm].Value = obj.Code2;
                    this.GetInsertCmd().Parameters[cKey3_Parm].Value = obj.Key3;
                    this.GetInsertCmd().Parameters[cCode3_Parm].Value = obj.Code3;
                    this.GetInsertCmd().Parameters[cKey4_Parm].Value = obj.Key4;
                    this.GetInsertCmd().Parameters[cCode4_Parm].Value = obj.Code4;
                    this.GetInsertCmd().Parameters["@cAuthString"].Value = obj.AuthString;

                    // One insert per item, executed on the cached command with the twelve values
                    // just assigned.
                    this.GetInsertCmd().ExecuteNonQuery();
                }
                Transaction.Commit();
            }
            catch (Exception objEx)
            {
                Transaction.RollBack();
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region 删除指定记录方法
        /// <summary>
        /// 删除指定活动的活动定义
        /// </summary>
        /// <param name="actPKID">活动ID</param>
        public void Delete(string actPKID)
        {
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                GetDeleteCmd().Parameters[cActPKID_Parm].Value = actPKID;
                // The affected row count is not checked, so deleting an activity that has no
                // definitions still commits without error.
                GetDeleteCmd().ExecuteNonQuery();
                Transaction.Commit();
            }
            catch (Exception objEx)
            {
                Transaction.RollBack();
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        /// <summary>
        /// 获取所有活动
        /// </summary>
        /// <returns></returns>
        public ArrayList GetActivityDataByUser(string userID, string objectType, string strWF_ObjectKey)
        {
            // Codes are collected in first-seen order with no duplicates.
            ArrayList allEntity = new ArrayList();
            // Joins each activity's actors to its definitions and to its task. Rows are kept where
            // the task's cObjID equals objectType and the actor is userID.
            string Sql = @"SELECT BG_WF_ActivityDefine.*
FROM BG_WF_ActivityActor INNER JOIN
     BG_WF_Activity ON 
      BG_WF_ActivityActor.cActPKID = BG_WF_Activity.cActPKID INNER JOIN
      BG_WF_ActivityDefine ON 
      BG_WF_Activity.cActPKID = BG_WF_ActivityDefine.cActPKID INNER JOIN
      BG_WF_Task ON 
      BG_WF_Activity.cTaskID = BG_WF_Task.cTaskID
WHERE (BG_WF_Task.cObjID = @objectType) AND 
      (BG_WF_ActivityActor.cUserID = @userID)";

            // There is no catch block here, so exceptions propagate as thrown while the finally
            // still closes the transaction.
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = Sql;
                cmd.Parameters.AddWithValue("@userID", userID);
                cmd.Parameters.AddWithValue("@objectType", objectType);
                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    // For each of the four key slots whose key equals strWF_ObjectKey, the code in
                    // the same slot is added unless it is already present. Example: with
                    // strWF_ObjectKey "X", a row with Key1 "X", Code1 "A", Key3 "X" and Code3 "B"
                    // adds "A" and "B", and a later row with Code1 "A" adds nothing. A DBNull key
                    // turns into an empty string through ToString, so an empty strWF_ObjectKey
                    // matches empty slots.
                    if (dr[cKey1_Field].ToString() == strWF_ObjectKey)
                    {
                        // ArrayList.Contains compares with Equals, so string codes match by value.
                        // The raw reader value is stored, which for a NULL code is DBNull.Value.
                        if (!allEntity.Contains(dr[cCode1_Field]))
                            allEntity.Add(dr[cCode1_Field]);
                    }
                    if (dr[cKey2_Field].ToString() == strWF_ObjectKey)
                    {
                        if (!allEntity.Contains(dr[cCode2_Field]))
                            allEntity.Add(dr[cCode2_Field]);
                    }
                    if (dr[cKey3_Field].ToString() == strWF_ObjectKey)
                    {
                        if (!allEntity.Contains(dr[cCode3_Field]))
                            allEntity.Add(dr[cCode3_Field]);
                    }
                    if (dr[cKey4_Field].ToString() == strWF_ObjectKey)
                    {
                        if (!allEntity.Contains(dr[cCode4_Field]))
                            allEntity.Add(dr[cCode4_Field]);
                    }
                }
                //关闭读取器
                dr.Close();
                // An empty list means no row had a key slot equal to strWF_ObjectKey.
                return allEntity;
            }
            finally
            {
                Transaction.Close();
            }
        }
    }

}
