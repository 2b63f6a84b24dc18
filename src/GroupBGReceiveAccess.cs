/*
 * Data-access class for one account database; it passes the connection string to AccessBase and
 * adds no members of its own.
 */
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 请领单的数据库访问类
    /// </summary>
    public class GroupBGReceiveAccess : AccessBase
    {
        public GroupBGReceiveAccess(string AccountSqlConnectionString)
            : base(AccountSqlConnectionString)
        {
        }
    }
}
