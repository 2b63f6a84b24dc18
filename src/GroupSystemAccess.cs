/*
 * Data-access class built from a LoginData, which it passes to GroupBGAccess and keeps in mLogin;
 * SystemDownCheck returns true without any query.
 */
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    ///系统设置的数据库访问类
    /// </summary>
    public class GroupSystemAccess : GroupBGAccess
    {
        private LoginData mLogin = null;
        public GroupSystemAccess(LoginData login)
            : base(login)
        {
            mLogin = login;
        }
        public bool SystemDownCheck()
        {
            return true;
        }
    }
}
