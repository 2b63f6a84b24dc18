/*
 * Adds no members of its own; it only passes login data and the transaction wrapper on to
 * AccessBase.
 */
using SELSARO.U8.Budget.SystemFramework;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.Access
{
    public class AlertServiceAccess :AccessBase
    {

        public AlertServiceAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
        {        
        }


    }
}
