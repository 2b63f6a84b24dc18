/*
 * Tests FactFetchAccess on form ALF1, its fact formulas and its control facts. WithOrgans inserts
 * links from ALF1 to organizations AL1 and AL101 inside a rolled-back transaction, so each
 * structure test sees them only while its job runs. The structure tests compare caliber pairs and
 * formulas as sorted strings. The fetch test reads BG_FormFactDatas back with raw SQL through
 * StandIn.Rows. The memory test reads server settings through sp_configure on a separate
 * connection.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Form ALF1 of data_alert.sql, made by organizations AL1 and AL101 inside the tests' transactions only.</summary>
    public class FactFetchAccessTests : IClassFixture<StandIn>
    {
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly FactFetchAccess mAccess;

        public FactFetchAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new FactFetchAccess(mLogin, mTrans);
        }

        /// <summary>Runs a job with form ALF1 made by organizations AL1 and AL101, then rolls back.</summary>
        private void WithOrgans(Action job)
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // These links exist only inside the transaction, so outside a job no organization
                // is linked to ALF1 by these rows.
                StandIn.Rows(mTrans, "insert into BG_FormOrgan (cFormCode, cOrganCode) values (N'ALF1', N'AL1') insert into BG_FormOrgan (cFormCode, cOrganCode) values (N'ALF1', N'AL101')");
                job();
            });
        }

        private static ItemCollection Items(string code)
        {
            return new ItemCollection { new Item { ItemCode = code } };
        }

        private static string[] Structures(FactFetchStructureCollection structures)
        {
            // Joins the two caliber codes and the formula and sorts the results, so the returned
            // order does not matter.
            return structures.Select(s => s.CaliberCode1 + "/" + s.CaliberCode2 + "=" + s.Expr).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void GetFactFetchStructuresGivesEachInputPointTheFormulaOfItsNearestCalibers()
        {
            WithOrgans(() =>
            {
                FactFetchStructureCollection all = mAccess.GetFactFetchStructures(Items("AL0"), "");
                // Each of AL1's points gets its own formula, while both of AL101's points share
                // FACT(3).
                Assert.Equal(new[] { "AL1/P1=FACT(1)", "AL1/P2=FACT(2)", "AL101/P1=FACT(3)", "AL101/P2=FACT(3)" }, Structures(all));
                FactFetchStructure first = all.First();
                Assert.Equal("AL01|AL200L01|Organ|ALPrj||1", first.ItemCode + "|" + first.TargetCode + "|" + first.CaliberKey1 + "|" + first.CaliberKey2 + "|" + first.CaliberKey3 + "|" + (short)first.PeriodType);
                Assert.Equal(new[] { "AL101/P1=FACT(3)", "AL101/P2=FACT(3)" }, Structures(mAccess.GetFactFetchStructures(Items("AL0"), "AL101")));
                Assert.Empty(mAccess.GetFactFetchStructures(Items("AL02"), "AL1"));
                // An empty item collection asks for every item, and four of the structures
                // returned carry an AL item code.
                Assert.Equal(4, mAccess.GetFactFetchStructures(new ItemCollection(), "").Count(s => s.ItemCode.StartsWith("AL")));
            });
        }

        [Fact]
        public void GetFactFetchStructuresRefusesAPointWithoutFormulaAndTwoFormulasAlike()
        {
            WithOrgans(() =>
            {
                // AL2 also makes ALF1, but no formula of AL01 covers it, so the filter on the
                // first caliber fails with a plain Exception naming item AL01.
                StandIn.Rows(mTrans, "insert into BG_Organ (cOrganCode, cOrganName) values (N'AL2', N'AL二部') insert into BG_FormOrgan (cFormCode, cOrganCode) values (N'ALF1', N'AL2')");
                Exception e = Assert.Throws<Exception>(() => mAccess.GetFactFetchStructures(Items("AL01"), "AL2"));
                Assert.Equal("获得执行数公式构成出错！(错误发生在对执行数公式第一口径的过滤操作中)\n可能是预算项目AL01的执行数公式与预算表的结构不相符。", e.Message);
                // This formula repeats the item, target, first caliber and second-caliber key of
                // an existing AL101 definition, which makes the duplicate error below.
                StandIn.Rows(mTrans, "insert into BG_FactFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cExpr)"
                    + " values (N'AL-FD', N'AL01', N'AL200L01', N'Organ', N'AL101', N'ALPrj', N'P', N'', N'', N'FACT(4)')");
                e = Assert.Throws<Exception>(() => mAccess.GetFactFetchStructures(Items("AL01"), "AL101"));
                Assert.Equal("获得执行数公式构成出错！(执行数公式相同项目和指标的口径明细定义重复)", e.Message);
            });
        }

        [Fact]
        public void FetchFromCtrlFactCopiesTheControlFactsPeriodsIntoTheActualFigures()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.True(mAccess.FetchFromCtrlFact(2, 3) >= 2);
                // Rows come back as colon-joined fields, each row ended by a comma, ordered by the
                // second caliber. Periods 2 and 3 are filled for both rows, and period 4 is empty.
                Assert.Equal("ALF1:AL101:P1:5.00000000:20.00000000:30.00000000:,ALF1:AL1:P2::2.00000000:3.00000000:,",
                    StandIn.Rows(mTrans, "select cFormCode, cCaliberCode1, cCaliberCode2, fPeriod1, fPeriod2, fPeriod3, fPeriod4 from BG_FormFactDatas where cItemCode = N'AL01' order by cCaliberCode2"));
            });
        }

        [Fact]
        public void ReleaseSqlServerMemoryLowersTheServersMemoryAndSetsItBack()
        {
            // Run outside any test transaction, the call leaves both settings at the expected
            // values, both config and run value.
            mAccess.ReleaseSqlServerMemory();
            Assert.Equal("max server memory (MB):2147483647:2147483647,", Config("max server memory"));
            Assert.Equal("show advanced options:1:1,", Config("show advanced options"));
            // Inside a transaction on mTrans, the same call throws SqlException.
            StandIn.InRolledBackTransaction(mTrans, () => Assert.Throws<SqlException>(() => mAccess.ReleaseSqlServerMemory()));
        }

        private string Config(string name)
        {
            // Opens its own connection to the account database, outside mTrans.
            using (SqlConnection conn = new SqlConnection(mLogin.AccountDatabaseConnectionString))
            {
                conn.Open();
                // sp_configure with a name returns that option's row. Its name, config_value and
                // run_value are written as name:config:run followed by a comma.
                SqlCommand cmd = new SqlCommand("sp_configure", conn) { CommandType = System.Data.CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@configname", name);
                string rows = "";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                        rows += dr["name"] + ":" + dr["config_value"] + ":" + dr["run_value"] + ",";
                }
                return rows;
            }
        }
    }
}
