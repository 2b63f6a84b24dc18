/*
 * Reads and maintains rows of the BG_UserAuth table, where each row ties a user or group id (told
 * apart by bIsGroup) to a form code, a department code and an auth flag string. Parameterized
 * SqlCommands are cached in fields and built through the shared Transaction wrapper. Each public
 * method opens that wrapper, runs its command, binds rows into UserAuth, Organ or Form objects or
 * plain strings, and closes the wrapper in finally. Update and Delete run inside a serializable
 * transaction and roll back on any exception. The permission queries give a non-group admin user
 * every organ and form, and merge several auth strings by a per-character OR.
 */
#region
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
#endregion

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 用户授权类
    /// </summary>
    public class UserAuthAccess : AccessBase
    {
        #region --命令参数定义--

        /// <summary>
        /// Parameter names used both in the SQL text and as keys into each command's Parameters
        /// collection, so each must match its placeholder exactly.
        /// </summary>
        private const string cUID_Parm = "@cUID";
        private const string cUserID_Parm = "@cUserID";
        private const string bIsGroup_Parm = "@bIsGroup";
        private const string cFormCode_Parm = "@cFormCode";
        private const string cDeptCode_Parm = "@cDeptCode";
        private const string cAuth_Parm = "@cAuth";

        #endregion

        #region --字段名定义--

        /// <summary>
        /// Column names read back from data readers; tStamp is the alias given to the converted
        /// timestamp in every select list that BindUserAuth reads.
        /// </summary>
        private const string cUID_Field = "cUID";
        private const string cUserID_Field = "cUserID";
        private const string bIsGroup_Field = "bIsGroup";
        private const string cFormCode_Field = "cFormCode";
        private const string cDeptCode_Field = "cDeptCode";
        private const string cAuth_Field = "cAuth";
        private const string tStamp_Field = "tStamp";

        #endregion

        #region --访问语句定义--

        /// <summary>
        /// Cached commands, built on first use by the Get*Cmd methods and reused across calls;
        /// between executions only their parameter values change.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByUIDCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mDeleteByUserIDCmd;
        private SqlCommand mUpdateCmd;

        #endregion

        #region --访问语句Get函数--

        /// <summary>
        /// 获取访问用户授权所有记录的命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetLoadCmd() {
            // && binds tighter than ||, so the command is rebuilt when it was never built, or when
            // a SQL transaction now exists but the cached command carries none; a command built
            // before Begin would otherwise keep running outside the transaction.
            if (mLoadCmd == null || mLoadCmd.Transaction == null &&
                Transaction.IsSqlTransactionExist) {
                mLoadCmd = Transaction.NewCommand();

                mLoadCmd.CommandType = CommandType.Text;

                string sql = "select ";

                sql += "cUID,";
                sql += "cUserID,";
                sql += "bIsGroup,";
                sql += "cFormCode,";
                sql += "cDeptCode,";
                sql += "cAuth,";
                // Casting the timestamp to money and then to nvarchar with style 2 gives a plain
                // text form of the row version, with four decimal places and no thousands
                // separators, which BindUserAuth stores in Stamp.
                sql +=
                    "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                // Drops the trailing comma left after the last column.
                sql = sql.Remove(sql.Length - 1);

                sql += " from BG_UserAuth order by cUID";
                mLoadCmd.CommandText = sql;
            }
            return mLoadCmd;
        }

        /// <summary>
        /// 获取访问用户授权指定记录的命令
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        private SqlCommand GetLoadCmd(string uid) {
            // Same rebuild rule as GetLoadCmd(); the @cUID parameter is declared only when the
            // command is built, while its value is set on every call below.
            if (mLoadByUIDCmd == null || mLoadByUIDCmd.Transaction == null &&
                Transaction.IsSqlTransactionExist) {
                string sql = "select ";

                sql += "cUID,";
                sql += "cUserID,";
                sql += "bIsGroup,";
                sql += "cFormCode,";
                sql += "cDeptCode,";
                sql += "cAuth,";
                sql +=
                    "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

                sql = sql.Remove(sql.Length - 1);
                sql += " from BG_UserAuth where cUID=" + cUID_Parm +
                       " order by cUserID";

                mLoadByUIDCmd = Transaction.NewCommand();

                mLoadByUIDCmd.CommandType = CommandType.Text;
                mLoadByUIDCmd.CommandText = sql;
                mLoadByUIDCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 36);
            }
            // Runs on every call, so the cached command always carries the uid passed in last.
            mLoadByUIDCmd.Parameters[cUID_Parm].Value = uid;
            return mLoadByUIDCmd;
        }

        /// <summary>
        /// 获取访问指定用户授权记录的命令
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="bGroup"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private SqlCommand GetLoadCmd(string userId, string bGroup,
                                      BGEnum.AuthOrder order) {
            // Despite its name, this text becomes the ORDER BY list: Form sorts by form code then
            // department code, and any other order sorts by department code then form code.
            string groupBy = "";

            if (order == BGEnum.AuthOrder.Form) {
                groupBy = "cFormCode,cDeptCode";
            }
            else {
                groupBy = "cDeptCode,cFormCode";
            }

            string sql = "select ";
            sql += "cUID,";
            sql += "cUserID,";
            sql += "bIsGroup,";
            sql += "cFormCode,";
            sql += "cDeptCode,";
            sql += "cAuth,";
            sql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
            sql = sql.Remove(sql.Length - 1);
            // Matches only the rows stored directly under one user or one group, chosen by the
            // bIsGroup flag; group membership is not followed here.
            sql += " from BG_UserAuth where cUserID=" + cUserID_Parm +
                   " and bIsGroup=" + bIsGroup_Parm + " order by " + groupBy;

            // This command is built fresh on every call, in a local of its own, so the cached
            // single-uid command stays as GetLoadCmd(uid) made it.
            SqlCommand cmd = Transaction.NewCommand();

            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
            // bGroup arrives as a string but goes into a Bit parameter, so it must be text that
            // SqlClient can turn into a bit when the command runs.
            cmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Bit, 1);
            cmd.Parameters[cUserID_Parm].Value = userId;
            cmd.Parameters[bIsGroup_Parm].Value = bGroup;
            return cmd;
        }

        /// <summary>
        /// 获取新建用户授权命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetInsertCmd() {
            // Rebuilt under the same transaction rule as the load commands; Update depends on this
            // so that inserts made after Begin join its transaction.
            if (mInsertCmd == null || mInsertCmd.Transaction == null &&
                Transaction.IsSqlTransactionExist) {
                mInsertCmd = Transaction.NewCommand();

                mInsertCmd.CommandType = CommandType.Text;

                // cUID and tStamp are not in the column list, so the inserted row takes whatever
                // values the table itself supplies for them.
                string sql = "insert into BG_UserAuth(";

                sql += "cUserID,";
                sql += "bIsGroup,";
                sql += "cFormCode,";
                sql += "cDeptCode,";
                sql += "cAuth,";

                sql = sql.Remove(sql.Length - 1);
                sql += ") values(";

                sql += cUserID_Parm + ",";
                sql += bIsGroup_Parm + ",";
                sql += cFormCode_Parm + ",";
                sql += cDeptCode_Parm + ",";
                sql += cAuth_Parm + ",";

                sql = sql.Remove(sql.Length - 1);
                sql += ")";

                mInsertCmd.CommandText = sql;

                // Declared sizes here are user id 20, form code 10, department code 18 and auth 50
                // characters, while the load and delete-by-uid commands declare 36 for ids.
                mInsertCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Bit);
                mInsertCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar,
                                          10);
                mInsertCmd.Parameters.Add(cDeptCode_Parm, SqlDbType.NVarChar,
                                          18);
                mInsertCmd.Parameters.Add(cAuth_Parm, SqlDbType.NVarChar, 50);
            }
            return mInsertCmd;
        }

        /// <summary>
        /// 获取删除用户授权命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetDeleteCmd() {
            // Deletes by exact cUID; the caller sets @cUID before executing, as Delete does.
            if (mDeleteCmd == null || mDeleteCmd.Transaction == null &&
                Transaction.IsSqlTransactionExist) {
                mDeleteCmd = Transaction.NewCommand();

                mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "Delete from BG_UserAuth where cUID=" +
                                         cUID_Parm;
                mDeleteCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 36);
            }
            return mDeleteCmd;
        }

        /// <summary>
        /// Builds and caches the command that removes every row of one user or one group, the first
        /// step of the replace-all in Update.
        /// </summary>
        private SqlCommand GetDeleteByUserIDCmd() {
            if (mDeleteByUserIDCmd == null ||
                mDeleteByUserIDCmd.Transaction == null &&
                Transaction.IsSqlTransactionExist) {
                mDeleteByUserIDCmd = Transaction.NewCommand();

                mDeleteByUserIDCmd.CommandType = CommandType.Text;
                // Matching both the owner id and the flag keeps a user and a group that share an
                // id from deleting each other's rows.
                mDeleteByUserIDCmd.CommandText = "Delete from BG_UserAuth where cUserID=" + cUserID_Parm + " and bIsGroup=" +
                                         bIsGroup_Parm;
                mDeleteByUserIDCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
                mDeleteByUserIDCmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Bit, 1);
            }
            return mDeleteByUserIDCmd;
        }

        /// <summary>
        /// 获取修改用户授权命令
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetUpdateCmd() {
            // Rewrites every column except cUID and tStamp for the row whose cUID equals @cUID;
            // callers must set that key along with the other five values.
            if (mUpdateCmd == null || mUpdateCmd.Transaction == null &&
                Transaction.IsSqlTransactionExist) {
                mUpdateCmd = Transaction.NewCommand();

                mUpdateCmd.CommandType = CommandType.Text;

                string sql = "UPdate BG_UserAuth set ";

                sql += "cUserID=" + cUserID_Parm + ",";
                sql += "bIsGroup=" + bIsGroup_Parm + ",";
                sql += "cFormCode=" + cFormCode_Parm + ",";
                sql += "cDeptCode=" + cDeptCode_Parm + ",";
                sql += "cAuth=" + cAuth_Parm + ",";

                sql = sql.Remove(sql.Length - 1);
                sql += " where cUID=" + cUID_Parm;

                mUpdateCmd.CommandText = sql;

                mUpdateCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 36);
                mUpdateCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Bit);
                mUpdateCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar,
                                          10);
                mUpdateCmd.Parameters.Add(cDeptCode_Parm, SqlDbType.NVarChar,
                                          18);
                mUpdateCmd.Parameters.Add(cAuth_Parm, SqlDbType.NVarChar, 50);
            }
            return mUpdateCmd;
        }

        #endregion

        #region --构造函数--

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="objLogin"></param>
        /// <param name="objTrans"></param>
        public UserAuthAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans) {}

        #endregion

        #region --内部函数--

        /// <summary>
        /// 根据SqlDataReader中返回的数据构造用户授权对象
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private UserAuth BindUserAuth(SqlDataReader dr) {
            // Reads by column name, so every select bound here must return all seven columns
            // including the tStamp alias; Convert.ToString turns a DBNull column into an empty
            // string.
            UserAuth obj = new UserAuth();

            // 访问对象赋值

            obj.UID = Convert.ToString(dr[cUID_Field]);
            obj.UserID = Convert.ToString(dr[cUserID_Field]);
            obj.IsGroup = Convert.ToBoolean(dr[bIsGroup_Field]);
            obj.FormCode = Convert.ToString(dr[cFormCode_Field]);
            obj.DeptCode = Convert.ToString(dr[cDeptCode_Field]);
            obj.Auth = Convert.ToString(dr[cAuth_Field]);
            obj.Stamp = Convert.ToString(dr[tStamp_Field]);
            return obj;
        }

        #endregion

        #region --成员函数--

        /// <summary>
        /// 取得指定记录
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public UserAuth GetUserAuth(string uid) {
            // Returns the first row for the uid in cUserID order, or null when none matches; the
            // reader is closed on both paths before the wrapper is closed in finally.
            Transaction.Open();

            try {
                SqlDataReader dr = GetLoadCmd(uid).ExecuteReader();

                if (dr.Read()) {
                    UserAuth obj = BindUserAuth(dr);
                    dr.Close();
                    return obj;
                }
                dr.Close();
                return null;
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 是否包含记录
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public bool Contains(string uid) {
            // Runs the same cached query as GetUserAuth(uid) but only checks whether a first row
            // exists.
            Transaction.Open();

            try {
                SqlDataReader dr = GetLoadCmd(uid).ExecuteReader();

                if (dr.Read()) {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Counts rows whose cUID starts with uid but differs from it: for uid "01", rows "0101"
        /// and "0102" count while "01" itself does not, so any longer id sharing the prefix makes
        /// this true.
        /// </summary>
        public bool IsHasChild(string uid) {
            Transaction.Open();

            try {
                // Built fresh on each call rather than cached in a field.
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText =
                    "select count(*) iCount from BG_UserAuth where cUID like " +
                    cUID_Parm + "+'%' and cUID <> " + cUID_Parm;
                cmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 36);
                cmd.Parameters[cUID_Parm].Value = uid;
                if (Convert.ToInt16(cmd.ExecuteScalar()) > 0) {
                    return true;
                }
                return false;
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 取得所有记录
        /// </summary>
        /// <returns></returns>
        public UserAuthCollection GetUserAuths() {
            // Loads every row in cUID order into a new collection; an empty table gives an empty
            // collection.
            Transaction.Open();

            try {
                UserAuthCollection objs = new UserAuthCollection();

                SqlDataReader dr = GetLoadCmd().ExecuteReader();

                while (dr.Read()) {
                    objs.Add(BindUserAuth(dr));
                }
                dr.Close();
                return objs;
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Loads one user's or group's own rows through the uncached three-argument command, sorted
        /// as order asks; no matching rows give an empty collection.
        /// </summary>
        public UserAuthCollection GetUserAuthsByUser(string userID, string bGroup, BGEnum.AuthOrder order) {
            Transaction.Open();

            try {
                UserAuthCollection objs = new UserAuthCollection();

                SqlDataReader dr = GetLoadCmd(userID, bGroup, order).ExecuteReader();

                while (dr.Read()) {
                    objs.Add(BindUserAuth(dr));
                }
                dr.Close();
                return objs;
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Form order is the default: rows sorted by form code, then department code.
        /// </summary>
        public UserAuthCollection GetUserAuthsByUser(string userID, string bGroup) {
            return GetUserAuthsByUser(userID, bGroup, BGEnum.AuthOrder.Form);
        }

        /// <summary>
        /// 更新用户授权信息
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="userID"></param>
        /// <param name="bGroup"></param>
        public void Update(UserAuthCollection objs, string userID, string bGroup)
        {
            // Open must come before Begin, and the commands fetched after Begin are rebuilt when
            // needed so they carry the new transaction.
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);

            try {
                // Replace-all: every existing row for this user or group is removed first, so an
                // empty objs leaves it with no rows at all.
                GetDeleteByUserIDCmd().Parameters[cUserID_Parm].Value = userID;
                GetDeleteByUserIDCmd().Parameters[bIsGroup_Parm].Value = bGroup;
                GetDeleteByUserIDCmd().ExecuteNonQuery();
                // Each insert takes UserID and IsGroup from the object itself, not from the userID
                // and bGroup arguments, which only the delete above uses.
                foreach(UserAuth obj in objs) {
                    // Every GetInsertCmd() call after the first returns the same cached command,
                    // so these lines fill one shared set of parameters before the single execute
                    // per object.
                    GetInsertCmd().Parameters[cUserID_Parm].Value = obj.UserID;
                    GetInsertCmd().Parameters[bIsGroup_Parm].Value = obj.IsGroup;
                    GetInsertCmd().Parameters[cFormCode_Parm].Value = obj.FormCode;
                    GetInsertCmd().Parameters[cDeptCode_Parm].Value = obj.DeptCode;
                    GetInsertCmd().Parameters[cAuth_Parm].Value = obj.Auth;
                    GetInsertCmd().ExecuteNonQuery();
                }

                // Commit is reached only after the delete and all inserts succeed; any exception
                // rolls the whole replace back.
                Transaction.Commit();
            }
            catch (Exception ex) {
                Transaction.RollBack();

                throw ex;
            }
            finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 删除用户授权
        /// </summary>
        /// <param name="uid"></param>
        public void Delete(string uid) {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);

            try {
                // A row with child ids, that is longer cUIDs sharing this prefix, blocks the
                // delete with the System.Err.HasChild key and a rollback.
                if (IsHasChild(uid)) {
                    throw new AppException("System.Err.HasChild");
                }
                GetDeleteCmd().Parameters[cUID_Parm].Value = uid;
                // Zero affected rows means no record had this cUID, reported as System.Err.Delete,
                // which also rolls back.
                if (GetDeleteCmd().ExecuteNonQuery() <= 0) {
                    throw new AppException("System.Err.Delete");
                }
                Transaction.Commit();
            }
            catch (Exception ex) {
                Transaction.RollBack();

                throw ex;
            }
            finally {
                Transaction.Close();
            }
        }

        #region -- 获得用户的机构权限 --

        /// <summary>
        /// 查询出某用户所有的机构权限
        /// </summary>
        /// <param name="cUserId"></param>
        /// <param name="bGroup"></param>
        /// <returns></returns>
        public OrganCollection GetAllOrganByUser(string cUserId, bool bGroup) {
            OrganCollection objOrgans = new OrganCollection();
            // A group, or a user not flagged IsAdmin, gets the departments from authorization
            // rows; a non-group admin gets every organ from OrganAccess.GetOrgans. The user is
            // found by indexing the full GetUsers result with cUserId.
            if (bGroup || !new
                UserAccess(GetLoginData(), Transaction).GetUsers()[cUserId].IsAdmin) {
                try {
                    Transaction.Open();
                    SqlCommand cmd = Transaction.NewCommand();
                    // The first select takes rows stored under cUserId with the given flag; the
                    // union adds rows stored for any group that UA_Role in the ufsystem database
                    // lists cUserId as a member of, so a user inherits the departments of its
                    // groups.
                    cmd.CommandText =
                        "select distinct cDeptCode from BG_UserAuth where cUserId=@cUserID and bIsGroup=@bIsGroup";
                    cmd.CommandText +=
                        " union select distinct cDeptCode from BG_UserAuth where (cUserId in ";
                    cmd.CommandText +=
                        " (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN ";
                    cmd.CommandText +=
                        " ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER ";
                    cmd.CommandText +=
                        " JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id ";
                    cmd.CommandText +=
                        " WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID)and bIsGroup=1)";
                    cmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
                    // The flag is sent as an Int holding the bool and compared against the bit
                    // column bIsGroup.
                    cmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Int, 1);
                    cmd.Parameters[cUserID_Parm].Value = cUserId;
                    cmd.Parameters[bIsGroup_Parm].Value = bGroup;

                    SqlDataReader dr = cmd.ExecuteReader();

                    while (dr.Read()) {
                        Organ organ = new Organ();
                        organ.OrganCode = Convert.ToString(dr[cDeptCode_Field]);
                        // Each department code enters the collection once, checked by code.
                        if (!objOrgans.Contains(organ.OrganCode)) {
                            objOrgans.Add(organ);
                        }
                    }
                    dr.Close();
                }
                catch (Exception ex) {
                    throw ex;
                }
                finally {
                    Transaction.Close();
                }
            }
            else {
                objOrgans = new OrganAccess(GetLoginData(), Transaction).GetOrgans();
            }
            return objOrgans;
        }

        /// <summary>
        /// 查询出某用户具有授权的机构
        /// </summary>
        /// <param name="cUserId"></param>
        /// <param name="bGroup"></param>
        /// <returns></returns>
        public OrganCollection GetAuthOrgans(string cUserId, bool bGroup) {
            // Same admin rule as GetAllOrganByUser, but only rows stored directly under cUserId
            // with the flag count; group membership is not followed.
            OrganCollection objOrgans = new OrganCollection();
            if (bGroup || !new
                UserAccess(GetLoginData(), Transaction).GetUsers()[cUserId].IsAdmin) {
                try {
                    Transaction.Open();
                    SqlCommand cmd = Transaction.NewCommand();
                    cmd.CommandText =
                        "select distinct cDeptCode from BG_UserAuth where cUserId=@cUserID and bIsGroup=@bIsGroup";
                    cmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
                    cmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Int, 1);
                    cmd.Parameters[cUserID_Parm].Value = cUserId;
                    cmd.Parameters[bIsGroup_Parm].Value = bGroup;

                    SqlDataReader dr = cmd.ExecuteReader();

                    while (dr.Read()) {
                        Organ organ = new Organ();
                        organ.OrganCode = Convert.ToString(dr[cDeptCode_Field]);
                        if (!objOrgans.Contains(organ.OrganCode)) {
                            objOrgans.Add(organ);
                        }
                    }
                    dr.Close();
                }
                catch (Exception ex) {
                    throw ex;
                }
                finally {
                    Transaction.Close();
                }
            }
            else {
                objOrgans = new OrganAccess(GetLoginData(), Transaction).GetOrgans();
            }
            return objOrgans;
        }

        #endregion

        #region -- 获得用户的表单权限 --

        /// <summary>
        /// 查询出某用户所有的表单权限
        /// </summary>
        /// <param name="cUserId"></param>
        /// <param name="bGroup"></param>
        /// <returns></returns>
        public FormCollection GetAllFormByUser(string cUserId, bool bGroup) {
            FormCollection objForms = new FormCollection();

            // Same split as GetAllOrganByUser, for form codes: groups and non-admin users read
            // their own rows plus those of the groups UA_Role places them in, while a non-group
            // admin gets every form from FormAccess.GetForms.
            if (bGroup || !new
                UserAccess(GetLoginData(), Transaction).GetUsers()[cUserId].IsAdmin) {
                try {
                    Transaction.Open();
                    SqlCommand cmd = Transaction.NewCommand();
                    // Same union as in GetAllOrganByUser, written with line breaks and selecting
                    // cFormCode.
                    cmd.CommandText =
                        "select distinct cFormCode from BG_UserAuth where cUserId = " +
                        cUserID_Parm + " and bIsGroup = " + bIsGroup_Parm + "\n" +
                        "union\n" +
                        "select distinct cFormCode from BG_UserAuth\n" +
                        "where cUserId in \n" +
                        "   (SELECT ufsystem.dbo.UA_Group.cGroup_Id\n" +
                        "    FROM ufsystem.dbo.UA_Group INNER JOIN ufsystem.dbo.UA_Role ON\n" +
                        "       ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER JOIN ufsystem.dbo.UA_User ON\n" +
                        "       ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id\n" +
                        "    WHERE ufsystem.dbo.UA_User.cUser_Id = " +
                        cUserID_Parm + ")\n" +
                        "   and bIsGroup = 1";

                    cmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
                    cmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Int, 1);
                    cmd.Parameters[cUserID_Parm].Value = cUserId;
                    cmd.Parameters[bIsGroup_Parm].Value = bGroup;

                    SqlDataReader dr = cmd.ExecuteReader();

                    while (dr.Read()) {
                        Form objForm = new Form();
                        objForm.Code = Convert.ToString(dr[cFormCode_Field]);
                        // Codes already present are skipped through FormCollection.Contain.
                        if (!objForms.Contain(objForm.Code)) {
                            objForms.Add(objForm);
                        }
                    }
                    dr.Close();
                }
                catch (Exception ex) {
                    throw ex;
                }
                finally {
                    Transaction.Close();
                }
            }

            else {
                objForms = new FormAccess(GetLoginData(), Transaction).GetForms();
            }
            return objForms;
        }

        /// <summary>
        /// 查询出某用户具有授权的表单
        /// </summary>
        /// <param name="cUserId"></param>
        /// <param name="bGroup"></param>
        /// <returns></returns>
        public FormCollection GetAuthForms(string cUserId, bool bGroup) {
            FormCollection objForms = new FormCollection();
            // Direct rows only, with the same admin shortcut; GetAllFormByUser is the variant that
            // also follows group membership.
            if (bGroup || !new
                UserAccess(GetLoginData(), Transaction).GetUsers()[cUserId].IsAdmin) {
                try {
                    Transaction.Open();
                    SqlCommand cmd = Transaction.NewCommand();
                    cmd.CommandText =
                        "select distinct cFormCode from BG_UserAuth where cUserId=@cUserID and bIsGroup=@bIsGroup";
                    cmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
                    cmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Int, 1);
                    cmd.Parameters[cUserID_Parm].Value = cUserId;
                    cmd.Parameters[bIsGroup_Parm].Value = bGroup;

                    SqlDataReader dr = cmd.ExecuteReader();

                    while (dr.Read()) {
                        Form objForm = new Form();
                        objForm.Code = Convert.ToString(dr[cFormCode_Field]);
                        if (!objForms.Contain(objForm.Code)) {
                            objForms.Add(objForm);
                        }
                    }
                    dr.Close();
                }
                catch (Exception ex) {
                    throw ex;
                }
                finally {
                    Transaction.Close();
                }
            }
            else {
                objForms = new FormAccess(GetLoginData(), Transaction).GetForms();
            }
            return objForms;
        }

        #endregion

        #region -- 获得用户的权利 --

        /// <summary>
        /// 获得用户所有的权限
        /// </summary>
        /// <param name="cUserId"></param>
        /// <param name="bGroup"></param>
        /// <returns></returns>
        public ArrayList GetAuthCodes(string cUserId, bool bGroup) {
            // Returns every distinct auth string stored directly under the user or group, unmerged
            // and without any admin shortcut; no rows give an empty list.
            ArrayList arrAuths = new ArrayList();
            try {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText =
                    "select distinct cAuth from BG_UserAuth where cUserId=@cUserID and bIsGroup=@bIsGroup";
                cmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
                cmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Int, 1);
                cmd.Parameters[cUserID_Parm].Value = cUserId;
                cmd.Parameters[bIsGroup_Parm].Value = bGroup;

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read()) {
                    string sAuth = Convert.ToString(dr[cAuth_Field]);
                    arrAuths.Add(sAuth);
                }
                dr.Close();
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                Transaction.Close();
            }
            return arrAuths;
        }

        #endregion

        #region -- 取得当前用户指定机构的单据权限 --

        /// <summary>
        /// Gives the logged-in user's auth for one organ and one form, wrapped in a ModuleAuth.
        /// </summary>
        public ModuleAuth GetModuleAuth(string organCode, string formCode) {
            // An admin gets "11111111", every flag set, without any table lookup.
            if (new UserAccess(GetLoginData(), Transaction).GetUsers()[GetLoginData().UserID].IsAdmin) {
                return new ModuleAuth("11111111");
            }

            // An empty organCode is replaced by the owner organ's code from OrganAccess, so the
            // lookup below always filters by a department.
            if (organCode == "") {
                organCode = new OrganAccess(GetLoginData(), Transaction).GetOwnerOrgan().OrganCode;
            }
            // Looked up as a user (IsGroup false), so the union in GetUserAuth also merges in the
            // user's groups; with no rows the ModuleAuth receives an empty string.
            return new ModuleAuth(
                GetUserAuth(GetLoginData().UserID, false, organCode, formCode));
        }

        /// <summary>
        /// 获取用户的权限
        /// </summary>
        /// <param name="cUserId"></param>
        /// <param name="IsGroup"></param>
        /// <param name="cOrganID"></param>
        /// <param name="cFormID"></param>
        /// <returns></returns>
        public string GetUserAuth(string cUserId, bool IsGroup, string cOrganID, string cFormID) {
            // Collects auth strings from the user's own rows and from rows of the groups UA_Role
            // lists the user in, then merges them with GetMAXUserAuths.
            ArrayList arrAuths = new ArrayList();
            string sql =
                "select distinct cAuth from BG_UserAuth where cUserId=@cUserID and bIsGroup=@bIsGroup";
            string unionSql =
                " union select distinct cAuth from BG_UserAuth where (cUserId in ";
            unionSql +=
                " (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN ";
            unionSql +=
                " ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER ";
            unionSql +=
                " JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id ";
            unionSql +=
                " WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID)and bIsGroup=1)";
            try {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                // Filters are appended to both halves of the union: an empty organ adds no
                // department filter, and an empty form limits rows to forms whose
                // bg_form.iFormType is 0. Example: organ "01" and form "" give both halves "and
                // cDeptCode=@cDeptCode and cformcode in (select ... iFormType =0)".
                if (cOrganID != "") {
                    sql += " and cDeptCode=@cDeptCode";
                    unionSql += " and cDeptCode=@cDeptCode";
                }
                if (cFormID != "") {
                    sql += " and cFormCode=@cFormCode";
                    unionSql += " and cFormCode=@cFormCode";
                }
                else {
                    sql +=
                        " and cformcode in (select cFormCode from bg_form where iFormType =0)";
                    unionSql +=
                        " and cformcode in (select cFormCode from bg_form where iFormType =0)";
                }
                cmd.CommandText = sql + unionSql;

                // All four parameters are declared even when the text leaves @cDeptCode or
                // @cFormCode unused.
                cmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
                cmd.Parameters.Add(bIsGroup_Parm, SqlDbType.Int, 1);
                cmd.Parameters.Add(cDeptCode_Parm, SqlDbType.NVarChar, 36);
                cmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 36);

                cmd.Parameters[cUserID_Parm].Value = cUserId;
                cmd.Parameters[bIsGroup_Parm].Value = IsGroup;
                cmd.Parameters[cDeptCode_Parm].Value = cOrganID;
                cmd.Parameters[cFormCode_Parm].Value = cFormID;

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read()) {
                    // ToString on a NULL cAuth gives an empty string.
                    arrAuths.Add(dr[cAuth_Field].ToString());
                }
                dr.Close();
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                Transaction.Close();
            }

            // No rows give an empty string; otherwise the collected strings are merged into one.
            if (arrAuths.Count > 0) {
                return GetMAXUserAuths(arrAuths);
            }
            return "";
        }

        /// <summary>
        /// 由用户的多个权限求得用户权利最大的权限
        /// </summary>
        /// <param name="arrAuths"></param>
        /// <returns></returns>
        public string GetMAXUserAuths(ArrayList arrAuths) {
            // A single string is returned as it is, without turning its characters into '0' or
            // '1'.
            if (arrAuths.Count == 1) {
                return arrAuths[0].ToString();
            }

            // Reads the first element, so the list must not be empty; GetUserAuth only calls this
            // when Count > 0.
            string sAuth = arrAuths[0].ToString();
            // Merges by per-position OR: a position becomes '1' if either string has '1' there,
            // otherwise '0'. Example: "1100" and "0101" give "1101", then OR with "0010" gives
            // "1111". The result keeps the first string's length, and each later string must be at
            // least that long, since sA[j] is read for every j.
            for (int i = 1; i < arrAuths.Count; i++) {
                string sA = arrAuths[i].ToString();
                string sAuth2 = "";
                for (int j = 0; j < sAuth.Length; j++) {
                    if (sAuth[j] == '1' || sA[j] == '1') {
                        sAuth2 += "1";
                    }
                    else {
                        sAuth2 += "0";
                    }
                }
                sAuth = sAuth2;
            }
            return sAuth.ToString();
        }

        #endregion

        #endregion
    }
}
