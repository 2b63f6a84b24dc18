/*
 * Data access for analysis conditions identified by a form code. The constructor passes the login
 * data and transaction wrapper to AccessBase. GetAnalysisCondition returns null, and Save and
 * Delete have empty bodies.
 */
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 分析条件数据库访问类
    /// </summary>
    public class AnalysisConditionAccess : AccessBase
    {
        public AnalysisConditionAccess(LoginData objLogin,TransactionWrapper objTrans) : base(objLogin,objTrans)
        {
        }

        public AnalysisCondition GetAnalysisCondition(string formCode)
        {
            return null;
        }

        public void Save(string formCode,AnalysisCondition condition)
        {
        }

        public void Delete(string formCode)
        {
        }


    }
}
