/*
 * Plain data holders for the budget access layer, with no behaviour of their own. BudgetList and
 * BudgetListText each pair one BG_FormBGDatasRow with an ArrayList of related rows. DelBudgetList
 * identifies a deletion by GUID, period type and period, and DelBudgetListOrders groups an
 * ArrayList under an integer order. Each constructor only copies its arguments into public fields.
 */
using System.Data.SqlClient;
using System.Collections;

using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.MakingData;
using static SELSARO.U8.Budget.BO.MakingData.BudgetDataAntetype;

namespace SELSARO.U8.Budget.Access
{
    #region 类封装

    /// <summary>
    /// 保存预算和指标数据用的类型
    /// </summary>
    class BudgetList
    {
        public BG_FormBGDatasRow dr;
        public ArrayList BudgetDataListRows;

        public BudgetList(BG_FormBGDatasRow dr, ArrayList BudgetDataListRows)
        {
            this.dr = dr;
            this.BudgetDataListRows = BudgetDataListRows;
        }
    }
    /// <summary>
    /// 联保存预算和指标数据，文本格式的用的类型
    /// </summary>
    class BudgetListText
    {
        public BG_FormBGDatasRow dr;
        public ArrayList BudgetDataListTextRows;

        public BudgetListText(BG_FormBGDatasRow dr, ArrayList BudgetDataListTextRows)
        {
            this.dr = dr;
            this.BudgetDataListTextRows = BudgetDataListTextRows;
        }
    }
    /// <summary>
    /// 删除预算
    /// </summary>
    class DelBudgetList
    {
        public string GUID;
        public int periodType;
        public int period;

        /// <summary>
        /// The parameters come as (GUID, periodType, period), which differs from the field order,
        /// so callers must pass the period type before the period.
        /// </summary>
        public DelBudgetList(string GUID, int periodType, int period)
        {
            this.GUID = GUID;
            this.period = period;
            this.periodType = periodType;
        }
    }
    class DelBudgetListOrders
    {
        public int order;
        /// <summary>
        /// The ArrayList is untyped, so any element type is accepted here and callers must agree on
        /// what it holds.
        /// </summary>
        public ArrayList arrs;

        public DelBudgetListOrders(int order, ArrayList arrs)
        {
            this.order = order;
            this.arrs = arrs;
        }
    }

    #endregion
}
