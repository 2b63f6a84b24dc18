/*
 * Tests reading a function's consult settings into a data set. The BG_FunctionConsult table holds
 * each setting and its current value, and BG_DefConsult holds the values each setting can take. A
 * null function name gives both tables with no rows.
 */
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    public class FunctionConsultAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;

        public FunctionConsultAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
        }

        /// <summary>
        /// Joins the named columns of each row with '|', keeping the table's row order.
        /// </summary>
        private static string[] Rows(DataTable table, params string[] columns)
        {
            return table.Rows.Cast<DataRow>().Select(r => string.Join("|", columns.Select(c => r[c]))).ToArray();
        }

        [Fact]
        public void GetFunctionConsultDataByFuncNameReadsAFunctionsSettingsAndTheirValues()
        {
            LoginData login = mStandIn.Login();
            FunctionConsultAccess access = new FunctionConsultAccess(login, mStandIn.NewTransaction(login));
            FunctionConsultData data = access.GetFunctionConsultDataByFuncName("Making");
            // Settings read ordered by iOrder, so Unit comes before Round.
            Assert.Equal(new[] { "Unit|金额单位|yuan|1", "Round|小数位|2|2" }, Rows(data.Tables["BG_FunctionConsult"], "cConsultKey", "cConsultName", "cValue", "iOrder"));
            // The possible values read ordered by setting key, then by iOrder within a key.
            Assert.Equal(new[] { "Round|R0|整数|0|1", "Unit|U1|元|yuan|1", "Unit|U2|万元|wan|2" }, Rows(data.Tables["BG_DefConsult"], "cConsultKey", "cKey", "cName", "cValue", "iOrder"));

            // A null name still returns both tables, just empty, rather than null.
            data = access.GetFunctionConsultDataByFuncName(null);
            Assert.Empty(data.Tables["BG_FunctionConsult"].Rows);
            Assert.Empty(data.Tables["BG_DefConsult"].Rows);
        }
    }
}
