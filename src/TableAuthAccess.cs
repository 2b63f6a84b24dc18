/*
 * Reads and rewrites rows of AA_HoldAuth for the business object 'bg', which grant users or user
 * groups access to account codes held in cACCode. Read methods fill a shared SqlDataAdapter
 * through one of two lazily built, reused commands: a direct user-or-group lookup, or a lookup
 * that also pulls rows for every group the user belongs to. The string and list methods first find
 * the user in a cached UserData table, returning null for an ADMIN user and otherwise turning the
 * granted cACCode values into a SQL condition fragment or a list. Writes run either inside one
 * transaction (UpdateTableAuthData) or as single parameterized deletes. Failures surface as
 * AppException, or as false with the message left in ShareString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using System.Collections;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 功能权限类
    /// </summary>
    public class TableAuthAccess:AccessBase
    {
        /// <summary>
        /// These names appear both inside the SQL text and as keys into Parameters, so a rename
        /// must keep the two in step.
        /// </summary>
        private const string isUserGroup_Parm="@@isUserGroup";
        private const string cUserId_Parm="@@cUserId";
        private const string cACCode_Parm = "@@cACCode";
        /// <summary>
        /// Shared by every read method, each of which assigns its own SelectCommand before calling
        /// Fill, so the last caller's command and parameter values stay attached.
        /// </summary>
        private SqlDataAdapter adapter;
        /// <summary>
        /// Built once by GetLoadCommand and reused; only the parameter values change between calls.
        /// </summary>
        private SqlCommand loadCommand;
        private SqlCommand authCommand;

        /// <summary>
        /// Takes the three characters right after "UFDATA_" up to the next ';' in the connection
        /// string, e.g. "...UFDATA_abc_wxyz;..." gives "abc". It needs that marker at index 1 or
        /// later, followed by a semicolon.
        /// </summary>
        private string GetAccID()
        {
            int index=AccountSqlConnectionString.IndexOf("UFDATA_",1)+7;
            int end=AccountSqlConnectionString.IndexOf(";",index);
            string info=AccountSqlConnectionString.Substring(index,end-index);
            string res=info.Substring(0,3);
            return res;
        }

        /// <summary>
        /// Uses the same slice as GetAccID but takes four characters starting at offset 4, skipping
        /// the separator, so "UFDATA_abc_wxyz;" gives "wxyz".
        /// </summary>
        private string GetYear()
        {
            int index=AccountSqlConnectionString.IndexOf("UFDATA_",1)+7;
            int end=AccountSqlConnectionString.IndexOf(";",index);
            string info=AccountSqlConnectionString.Substring(index,end-index);
            string res=info.Substring(4,4);
            return res;
        }

        /// <summary>
        /// Cached after the first GetUserData call and never refreshed for the life of this object.
        /// </summary>
        private UserData mUser;

        private UserData GetUserData()
        {
            // Only the first call queries; later calls return the same UserData, so user changes
            // made afterwards are not seen here.
            if(mUser==null)
            {
                UserAccess UserAcc=new UserAccess(AccountSqlConnectionString);
                mUser=UserAcc.GetUserDataByAccIDAndYearID(GetAccID(),GetYear());
            }
            return mUser;
        }

        private GroupData mGroup;

        private GroupData GetGroupData()
        {
            // Lazily loaded and cached in the same way as mUser, keyed by the account and year
            // parsed from the connection string.
            if(mGroup==null)
            {
                GroupAccess GroupAcc=new GroupAccess(AccountSqlConnectionString);
                mGroup=GroupAcc.GetGroupDataByAccIDAndYearID(GetAccID(),GetYear());
            }
            return mGroup;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal, e.g. a'b becomes a''b.
        /// It is used both for DataTable.Select filters and for the codes pasted into the returned
        /// SQL fragments; null passes through as null.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Loads rows for one holder of the given kind, with isUserGroup telling a user (0) apart
        /// from a group (1).
        /// </summary>
        private SqlCommand GetLoadCommand()
        {
            try
            {
                if(loadCommand==null)
                {
                    string selectStr;			
                    selectStr=
						"SELECT cUserId, cBusObId, cACCode, " 
						+" isUserGroup, cClassCode, cFuncId, isDefault "
						+" FROM AA_HoldAuth"
                        +" WHERE (cBusObId = 'bg') AND (isUserGroup =" + isUserGroup_Parm + " ) AND (cUserId = " + cUserId_Parm + ")";
					
                    loadCommand=new SqlCommand(selectStr,GetSqlConnection());  
                    loadCommand.CommandType=CommandType.Text;
                    loadCommand.Parameters.Add(new SqlParameter(isUserGroup_Parm,SqlDbType.Bit));
                    loadCommand.Parameters.Add(new SqlParameter(cUserId_Parm,SqlDbType.NVarChar,12));
                }
                return loadCommand;
            }
            catch(Exception ex)
            {
                // The wrapper keeps the caught exception's message and its InnerException, not the
                // caught exception itself.
                AppException appEx=new AppException(ex.Message,ex.InnerException);
                throw appEx;
            }
        }

        private SqlCommand GetAuthCommand()
        {
            if(authCommand==null)
            {
                string selectStr;
                selectStr=
                    "SELECT cUserId, cBusObId, cACCode, "
                    +"isUserGroup, cClassCode, cFuncId, isDefault "
                    +" FROM dbo.AA_HoldAuth WHERE (cUserId ="+cUserId_Parm+" OR"
					+"	cUserId IN"
					+"									(SELECT ufsystem.dbo.UA_Group.cGroup_Id"
					+"									FROM ufsystem.dbo.UA_Group INNER JOIN"
					+"										ufsystem.dbo.UA_Role ON "
					+"										ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER"
					+"											JOIN"
					+"										ufsystem.dbo.UA_User ON "
					+"										ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id"
					+"									WHERE (ufsystem.dbo.UA_User.cUser_Id = "+cUserId_Parm+"))) " 
					+"AND (cBusObId = 'bg' )"
					;
                authCommand=new SqlCommand(selectStr,GetSqlConnection());
                authCommand.CommandType=CommandType.Text;
                authCommand.Parameters.Add(new SqlParameter(cUserId_Parm,SqlDbType.NVarChar,12));
            }
            return authCommand;
        }

        /// <summary>
        /// Maps the adapter's default source table name onto AA_HoldAuth; the read methods also
        /// pass "AA_HoldAuth" to Fill.
        /// </summary>
        public TableAuthAccess(string AccountSqlConnectionString):base(AccountSqlConnectionString)
        {
            adapter=new SqlDataAdapter();
            adapter.TableMappings.Add("Table","AA_HoldAuth");
        }

        /// <summary>
        /// Lists users and groups (cUserId, isUserGroup) that hold the department business object
        /// for the given department code. Only SqlException is wrapped; other exceptions propagate
        /// unchanged.
        /// </summary>
        public DataTable GetUserListByDepCode(string sDepCode)
        {
            try
            {
                DataSet dsDep = new DataSet();
                string sqlString = "SELECT cUserId,isUserGroup FROM AA_HoldAuth WHERE (cBusObId = 'department') AND (cACCode = @DepCode)";
                SqlCommand cmd=new SqlCommand(sqlString,this.GetSqlConnection());
                // A null code is sent as an empty string, which matches only rows whose cACCode is
                // empty.
                cmd.Parameters.AddWithValue("@DepCode", sDepCode ?? "");
                SqlDataAdapter ada=new SqlDataAdapter(cmd);
                ada.Fill(dsDep,"AA_HoldAuth");
                return dsDep.Tables[0];
            }
            catch(SqlException sqlEx)
            {
                AppException appEx=new AppException(sqlEx.Message,sqlEx.InnerException);
                throw appEx;
            }

        }

        /// <summary>
        /// 取得指定用户的功能权限数据
        /// </summary>
        /// <returns>TableAuthData</returns>
        public TableAuthData GetTableAuthDataByUserCode(string UserCode)
        {
            try
            {
                // A new TableAuthData each call, so results never accumulate across calls.
                TableAuthData dataSet=new TableAuthData();		
                adapter.SelectCommand=GetLoadCommand();
                // False restricts the load to rows stored for a user, not a group, with this id.
                adapter.SelectCommand.Parameters[isUserGroup_Parm].Value=false;
                adapter.SelectCommand.Parameters[cUserId_Parm].Value=UserCode;
                adapter.Fill(dataSet,"AA_HoldAuth");				
                return dataSet;            
            }
            catch(Exception ex)
            {
                AppException appEx=new AppException(ex.Message,ex.InnerException);
                throw appEx;
            }
        }

        /// <summary>
        /// 取得功能权限的字符串findString（用于Where后的条件子句）
        /// <param name="UserCode">安全用户ID</param>
        /// <param name="TableID_Field">功能权限数据对应的字符型字段名</param>
        /// </summary>
        public string GetTableAuthStringByUserCode(string UserCode,string TableID_Field)
        {
            try
            {
                // Looks the user up in the cached UserData table by cUser_Id; quoting keeps an
                // apostrophe in the id from breaking the filter expression.
                DataRow[] myRow=GetUserData().Tables[0].Select("cUser_Id ='" + QuoteLiteral(UserCode) + "'");
                if (myRow.Length == 0)
                {
                    // Unknown user: the returned condition matches nothing when appended to a
                    // WHERE clause.
                    return " and 1=2";
                }
                else
                {
                    // An ADMIN user gets null instead of a condition; callers must check for null
                    // before using the result.
                    if (myRow[0]["cAuth_Id"].ToString().ToUpper() == "ADMIN")
                    {
                        return null;
                    }
                    TableAuthData dataSet = new TableAuthData();
                    adapter.SelectCommand=GetAuthCommand();
                    adapter.SelectCommand.Parameters[cUserId_Parm].Value=UserCode;
                    // Fills with the user's own rows plus those of the user's groups, so the same
                    // cACCode can appear more than once.
                    adapter.Fill(dataSet,"AA_HoldAuth");
                    if (dataSet.Tables[0].Rows.Count > 0)
                    {
                        string findStr;                        
                        findStr = " and (";
                        foreach (DataRow dr in dataSet.Tables[0].Rows)
                        {
                            string acCode = QuoteLiteral(dr["cACCode"].ToString());
                            // Skips a code already written into findStr, e.g. a code granted both
                            // to the user and to one of the user's groups appears once.
                            if (findStr.IndexOf("'" + acCode + "'") <= -1)
                            {
                                findStr += TableID_Field + "='" + acCode + "' or ";
                            }
                        }
                        // Drops the leading space and the trailing "or ", then closes the bracket:
                        // " and (F='a' or F='b' or " becomes "and (F='a' or F='b' )". Unlike the "
                        // and 1=2" results, this one has no leading space.
                        findStr = findStr.Substring(1, findStr.Length - 4) + ")";
                        return findStr;
                    }
                    else
                    {
                        return " and 1=2";
                    }
                }
            }
            catch(Exception ex)
            {
                AppException appEx=new AppException(ex.Message,ex.InnerException);
                throw appEx;
            }
        }

        /// <summary>
        /// 取得功能权限的字符串findString（用于Where后的条件子句）
        /// <param name="UserCode">安全用户ID</param>
        /// </summary>
        public string GetTableAuthStringByUserCode(string UserCode)
        {
            try
            {
                // Same user lookup as the two-argument overload, but the result is an IN list for
                // the caller to put after a column name.
                DataRow[] myRow=GetUserData().Tables[0].Select("cUser_Id ='" + QuoteLiteral(UserCode) + "'");
                if (myRow.Length == 0)
                {
                    // Here the no-access result is a full predicate "1=2", not an IN list, so
                    // callers must handle both shapes.
                    return "1=2";
                }
                else
                {
                    if (myRow[0]["cAuth_Id"].ToString().ToUpper() == "ADMIN")
                    {
                        return null;
                    }
                    TableAuthData dataSet = new TableAuthData();
                    adapter.SelectCommand=GetAuthCommand();
                    adapter.SelectCommand.Parameters[cUserId_Parm].Value=UserCode;
                    adapter.Fill(dataSet,"AA_HoldAuth");
                    if (dataSet.Tables[0].Rows.Count > 0)
                    {
                        string findStr;                        
                        findStr =" in( ";
                        // Duplicate codes are not filtered here; a repeated value in an IN list
                        // does not change which rows match.
                        foreach (DataRow dr in dataSet.Tables[0].Rows)
                        {   
                            findStr += "'"+QuoteLiteral(dr["cACCode"].ToString())+"',";
                        }
                        // Removes the final comma and closes the list: " in( 'a','b'," becomes "
                        // in( 'a','b')".
                        findStr = findStr.Substring(0, findStr.Length - 1) + ")";
                        return findStr;
                    }
                    else
                    {
                        return "1=2";
                    }
                }
            }
            catch(Exception ex)
            {
                AppException appEx=new AppException(ex.Message,ex.InnerException);
                throw appEx;
            }
        }

        /// <summary>
        /// 取得表的权限ACCode的列表（用于Where in 后的条件子句）
        /// <param name="UserCode">安全用户ID</param>
        /// </summary>
        public ArrayList GetTableAuthListByUserCode(string UserCode)
        {
            try
            {
                // Empty list for an unknown user, null for ADMIN, and otherwise each granted
                // cACCode, including repeats from group membership.
                ArrayList aList= new ArrayList();
                DataRow[] myRow = GetUserData().Tables[0].Select("cUser_Id ='" + QuoteLiteral(UserCode) + "'");
                if (myRow.Length == 0)
                {
                    return aList;
                }
                else
                {
                    if (myRow[0]["cAuth_Id"].ToString().ToUpper() == "ADMIN")
                    {
                        return null;
                    }
                    TableAuthData dataSet = new TableAuthData();
                    adapter.SelectCommand=GetAuthCommand();
                    adapter.SelectCommand.Parameters[cUserId_Parm].Value=UserCode;
                    adapter.Fill(dataSet,"AA_HoldAuth");
                    if (dataSet.Tables[0].Rows.Count >= 0)
                    {
                        foreach (DataRow dr in dataSet.Tables[0].Rows)
                        {   
                            // Codes are added as stored, without quoting.
                            aList.Add(dr["cACCode"].ToString());
                        }
                        return aList;
                    }
                    else
                    {
                        return aList;
                    }
                }
            }
            catch(Exception ex)
            {
                AppException appEx=new AppException(ex.Message,ex.InnerException);
                throw appEx;
            }
        }

        /// <summary>
        /// 取得指定组的功能权限数据
        /// </summary>
        /// <returns>TableAuthData</returns>
        public TableAuthData GetTableAuthDataByGroupCode(string GroupCode)
        {
            try
            {
                TableAuthData dataSet=new TableAuthData();		
                adapter.SelectCommand=GetLoadCommand();
                // True selects the rows stored for the group with this id, through the same cached
                // command used for users.
                adapter.SelectCommand.Parameters[isUserGroup_Parm].Value=true;
                adapter.SelectCommand.Parameters[cUserId_Parm].Value=GroupCode;
                adapter.Fill(dataSet,"AA_HoldAuth");				
                return dataSet;            
            }
            catch(Exception ex)
            {
                AppException appEx=new AppException(ex.Message,ex.InnerException);
                throw appEx;
            }
        }

        /// <summary>
        /// 更新功能权限数据
        /// </summary>
        /// <returns>true or false</returns>
        public bool UpdateTableAuthData(TableAuthData data,string UserCode,string IsUserGroup)
        {
            // Open, BeginTransaction, Commit, Rollback and Close are each issued on
            // GetSqlConnection(), so they act on one connection only if it returns the same
            // instance on every call.
            GetSqlConnection().Open();
            SqlTransaction trans=GetSqlConnection().BeginTransaction();
            string updateStr;

            try
            {
                SqlCommand cm=new SqlCommand();
                cm.Connection=GetSqlConnection();
                cm.Transaction=trans;

                BgFormAccess bfa=new BgFormAccess(AccountSqlConnectionString);
				
                // Checks, inside the same transaction, that each cACCode in the data refers to an
                // existing form. If not, nothing is written and ShareString carries a message for
                // the page.
                if(!bfa.IsFormExist(data.Tables[0],"cACCode", cm))
                {
                    trans.Rollback();
                    GetSqlConnection().Close();
                    ShareString="更新失败。\n"+bfa.ShareString+"请重新刷新页面后重试。";
                    return false;
                }

                // With a non-empty UserCode, every 'bg' row of that holder is removed first, so
                // the rows in data replace the previous set instead of merging into it. An empty
                // UserCode skips this, leaving existing rows in place.
                if (UserCode != "")
                {
                    updateStr = "delete from AA_HoldAuth where  cBusObId = 'bg' and cUserId=@UserCode and IsUserGroup=@IsUserGroup";
                    cm.CommandType=CommandType.Text;
                    cm.CommandText = updateStr;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@UserCode", UserCode ?? "");
                    cm.Parameters.AddWithValue("@IsUserGroup", (object)IsUserGroup ?? DBNull.Value);
                    cm.ExecuteNonQuery();
                }

                foreach (DataRow dr in data.Tables[0].Rows)
                {
                    // isUserGroup is converted to 0 or 1 and written into the SQL text; the id and
                    // code go through parameters.
                    updateStr = "delete from AA_HoldAuth where  cBusObId = 'bg' and cUserId=@RowUserId and cACCode=@RowACCode and IsUserGroup=" + Convert.ToInt16(dr["isUserGroup"]).ToString() + "";
                    cm.CommandText=updateStr;
                    cm.CommandType=CommandType.Text;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@RowUserId", dr["cUserId"].ToString());
                    cm.Parameters.AddWithValue("@RowACCode", dr["cACCode"].ToString());
                    // Deleting the exact row before inserting it keeps the loop from creating
                    // duplicates when data repeats a row already stored.
                    cm.ExecuteNonQuery();

                    // Each inserted row gets empty cClassCode, cFuncId 'RW' and isDefault 0,
                    // whatever those columns hold in data.
                    updateStr = "insert into AA_HoldAuth(cUserId, cBusObId, cACCode, isUserGroup, cClassCode, cFuncId, isDefault) values(@RowUserId,'BG',@RowACCode," + Convert.ToInt16(dr["isUserGroup"]).ToString() + ",'','RW',0)";
                    cm.CommandText=updateStr;
                    // The command text changes but the parameters set above are reused for the
                    // insert.
                    cm.ExecuteNonQuery();
                }
                trans.Commit();
                GetSqlConnection().Close();
                return true;
            }
            catch(Exception ex)
            {
                // Any failure undoes every delete and insert done so far; the connection is then
                // closed if still open, and the error is rethrown as AppException.
                trans.Rollback();
                if (GetSqlConnection().State == ConnectionState.Open)
                {
                    GetSqlConnection().Close();
                }
                AppException appEx=new AppException(ex.Message,ex.InnerException);
                throw appEx;
            }
        }

        /// <summary>
        /// 删除功能权限数据
        /// </summary>
        /// <returns>true or false</returns>
        public bool DeleteTableAuthDataByUserCode(string UserCode)
        {
            try
            {
                // Removes every 'bg' row of the user (isUserGroup 0). On SqlException it returns
                // false with the message in ShareString; other exceptions propagate and can leave
                // the connection open.
                string deleteStr= "delete from AA_HoldAuth WHERE cBusObId = 'bg'  AND isUserGroup =0  and cUserId=@UserCode ";

                GetSqlConnection().Open();
                SqlCommand cm=new SqlCommand(deleteStr, GetSqlConnection());
                cm.Parameters.AddWithValue("@UserCode", UserCode ?? "");
                cm.ExecuteNonQuery();
                GetSqlConnection().Close();
                return true;
            }
            catch(SqlException sqlEx)
            {
                ShareString=sqlEx.Message;
                if (GetSqlConnection().State == ConnectionState.Open)
                {
                    GetSqlConnection().Close();
                }
                return false;
            }
        }

        public bool DeleteTableAuthDataByTableCode(string TableCode)
        {
            try
            {
                // Removes the 'bg' rows for this code for every holder, both users and groups.
                string deleteStr= "delete from AA_HoldAuth WHERE cBusObId = 'bg'   and cACCode=@TableCode ";

                GetSqlConnection().Open();
                SqlCommand cm=new SqlCommand(deleteStr, GetSqlConnection());
                cm.Parameters.AddWithValue("@TableCode", TableCode ?? "");
                cm.ExecuteNonQuery();
                GetSqlConnection().Close();
                return true;
            }
            catch(SqlException sqlEx)
            {
                ShareString=sqlEx.Message;
                if (GetSqlConnection().State == ConnectionState.Open)
                {
                    GetSqlConnection().Close();
                }
                return false;
            }
        }

        public bool DeleteTableAuthDataByGroupCode(string GroupCode)
        {
            try
            {
                // Group counterpart of DeleteTableAuthDataByUserCode, limited to rows with
                // isUserGroup 1.
                string deleteStr= "delete from AA_HoldAuth WHERE cBusObId = 'bg'  AND isUserGroup =1  and cUserId=@GroupCode ";
                GetSqlConnection().Open();
                SqlCommand cm=new SqlCommand(deleteStr, GetSqlConnection());
                cm.Parameters.AddWithValue("@GroupCode", GroupCode ?? "");
                cm.ExecuteNonQuery();
                GetSqlConnection().Close();
                return true;
            }
            catch(SqlException sqlEx)
            {
                ShareString = sqlEx.Message;
                if (GetSqlConnection().State == ConnectionState.Open)
                {
                    GetSqlConnection().Close();
                }
                return false;
            }
        }

    }
}
