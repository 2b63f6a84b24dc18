/*
 * Data-access class built from a LoginData, which it passes to GroupBGAccess and also keeps in
 * mLogin.
 */
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 数据处理 页面的数据库访问类
    /// </summary>
    public class GroupDataAccess : GroupBGAccess
    {
        private LoginData mLogin = null;
        public GroupDataAccess(LoginData login):base(login)
        {
            mLogin = login;
        }
    }
}
