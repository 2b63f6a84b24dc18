using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Base formulas and item relations of free forms (data_bgform.sql). FormulaAccess commits its
    /// own writes, so each test puts back what it changed; the overloads that take the caller's
    /// command run in a transaction the test rolls back.
    /// </summary>
    public class FormulaAccessTests : IClassFixture<StandIn>
    {
        private const string Restore = "DELETE FROM BG_Formula WHERE cItemCode LIKE 'BF%'; DELETE FROM BG_ItemRelation WHERE cSourceItem LIKE 'BF%'; "
            + "INSERT INTO BG_Formula (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cExpression, cClassID, bTypeFlag) VALUES ('BF101', '1121', 'Department', '0101', 'BF101*2', 'C1', 0), "
            + "('BF101', '1141', NULL, NULL, 'BF102', NULL, 1), ('BF102', '1121', NULL, NULL, 'BF102/2', NULL, 1); "
            + "INSERT INTO BG_ItemRelation (iOrder, cSourceItem, cRelationItem, cSourceTarget, cRelationTarget) VALUES (1, 'BF101', 'BF102', '1141', '1121')";
        private readonly string mConn;
        private readonly FormulaAccess mAccess;

        public FormulaAccessTests(StandIn standIn)
        {
            mConn = standIn.Login().AccountDatabaseConnectionString;
            mAccess = new FormulaAccess(mConn);
        }

        private object Exec(string sql)
        {
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }

        private static string[] Rows(DataTable table, params string[] columns)
        {
            return table.Rows.Cast<DataRow>().Where(r => r[columns[0]].ToString().StartsWith("BF"))
                .Select(r => string.Join("|", columns.Select(c => r[c].ToString()))).ToArray();
        }

        /// <summary>New formulas of one item: target/caliber key/caliber code/expression/type flag each.</summary>
        private static FormulaData Formulas(string itemCode, params string[] formulas)
        {
            FormulaData data = new FormulaData();
            foreach (string formula in formulas)
            {
                string[] parts = formula.Split('/');
                DataRow row = data.Tables[0].NewRow();
                row["cItemCode"] = itemCode;
                row["cTargetCode"] = parts[0];
                row["cCaliberKey1"] = parts[1];
                row["cCaliberCode1"] = parts[2];
                row["cExpression"] = parts[3];
                row["bTypeFlag"] = parts[4] == "1";
                data.Tables[0].Rows.Add(row);
            }
            return data;
        }

        private static ProjectRelationData Relation(string source, string related)
        {
            ProjectRelationData data = new ProjectRelationData();
            DataRow row = data.Tables[0].NewRow();
            row["cSourceItem"] = source;
            row["cRelationItem"] = related;
            row["iOrder"] = 1;
            row["cSourceTarget"] = "1141";
            row["cRelationTarget"] = "1121";
            data.Tables[0].Rows.Add(row);
            return data;
        }

        [Fact]
        public void FormulasAreReadByItemByItemsAndForRelations()
        {
            Assert.Equal(new[] { "BF101|1121|BF本期发生|Department|0101|BF101*2|False", "BF101|1141|BF期末余额|||BF102|True" },
                Rows(mAccess.GetFormulaDataByProjectID("BF101").Tables[0], "cItemCode", "cTargetCode", "cTargetName", "cCaliberKey1", "cCaliberCode1", "cExpression", "bTypeFlag"));
            Assert.Equal(0, mAccess.GetFormulaData().Tables[0].Rows.Count);
            ProjectAccess projects = new ProjectAccess(mConn);
            ProjectData items = projects.GetProjectByID("BF101");
            items.Merge(projects.GetProjectByID("BF102"));
            Assert.Equal(new[] { "BF101|1121", "BF101|1141", "BF102|1121" }, Rows(mAccess.GetFormulaDataByProjectData(items).Tables[0], "cItemCode", "cTargetCode").OrderBy(r => r));
            Assert.Equal(new[] { "BF101|1141|1", "BF102|1121|" }, Rows(mAccess.GetBgFormulaDataByItemList("BF101, 'BF102'").Tables[0], "cItemCode", "cTargetCode", "iOrder").OrderBy(r => r));
            Assert.Equal(new[] { "BF101|1141", "BF102|1121" }, Rows(mAccess.GetBgFormulaItemAndTargetByItemList("BF101,BF102"), "cItemCode", "cTargetCode").OrderBy(r => r));
            Assert.Equal(2, Rows(mAccess.GetBgFormulaData().Tables[0], "cItemCode").Length);
            Assert.False(mAccess.IsOrganUsedByFormula());
            Assert.Throws<AppException>(() => mAccess.GetFormulaDataByProjectData(new ProjectData()));
        }

        [Fact]
        public void RelationsAreReadBySourceAndRelatedItem()
        {
            Assert.Equal(new[] { "BF101|BF102|1141|1121" }, Rows(mAccess.GetProjectRelationData().Tables[0], "cSourceItem", "cRelationItem", "cSourceTarget", "cRelationTarget"));
            Assert.Single(mAccess.GetProjectRelationDataBySourceProjectID("BF101").Tables[0].Rows);
            Assert.Single(mAccess.GetProjectRelationDataBySourceProjectID("'BFX','BF101'").Tables[0].Rows);
            Assert.Single(mAccess.GetProjectRelationDataByRelationProjectID("BF102").Tables[0].Rows);
            Assert.Empty(mAccess.GetProjectRelationDataByRelationProjectID("BF101").Tables[0].Rows);
            Assert.Equal("'BF101','BF102'", mAccess.GetRelationItemList("BF102"));
            Assert.Equal("", mAccess.GetRelationItemList(null));
            Assert.Equal("'BF101'", mAccess.GetSourceItemListByItemList("BF102"));
        }

        [Fact]
        public void SaveReplacesAnItemsFormulasAndTheRelations()
        {
            try
            {
                Assert.True(mAccess.UpdateFormulaData(Formulas("BF102", "1121/Department/0102/X+1/0", "1141///BF101/1")));
                Assert.Equal(new[] { "BF102|1121|Department|0102|X+1", "BF102|1141|||BF101" },
                    Rows(new FormulaAccess(mConn).GetFormulaDataByProjectID("BF102").Tables[0], "cItemCode", "cTargetCode", "cCaliberKey1", "cCaliberCode1", "cExpression"));
                using (SqlConnection conn = new SqlConnection(mConn))
                {
                    conn.Open();
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.Transaction = conn.BeginTransaction();
                    Assert.True(mAccess.UpdateFormulaData(Formulas("BF2", "1141///BF101/1"), Relation("BF2", "BF101"), cmd));
                    cmd.CommandText = "SELECT COUNT(*) FROM BG_ItemRelation WHERE cSourceItem = 'BF2' AND cRelationItem = 'BF101'";
                    Assert.Equal(1, cmd.ExecuteScalar());
                    cmd.CommandText = "SELECT COUNT(*) FROM BG_ItemRelation";
                    Assert.Equal(1, cmd.ExecuteScalar());
                    cmd.Transaction.Rollback();
                }
            }
            finally
            {
                Exec(Restore);
            }
        }

        [Fact]
        public void SaveIsRefusedForAParentItemOrAnUnknownCaliberCode()
        {
            Assert.False(mAccess.UpdateFormulaData(Formulas("BF1", "1121///1/0"), Relation("BF1", "BF101")));
            Assert.Equal("项目：BF1为非末级项目或已经被删除，请刷新重试！", mAccess.ShareString);
            Assert.False(mAccess.UpdateFormulaData(Formulas("BF102", "1121/Department/0101/1/0", "1141/Department/BFX/2/0")));
            Assert.Contains("'BFX'", mAccess.ShareString);
            Assert.Equal(new[] { "BF102|1121|BF102/2" }, Rows(mAccess.GetFormulaDataByProjectID("BF102").Tables[0], "cItemCode", "cTargetCode", "cExpression"));
            Assert.Single(Rows(mAccess.GetProjectRelationData().Tables[0], "cSourceItem"));
        }

        [Fact]
        public void DeletesTakeAnItemsFormulasByFlagByItemsAndWithItsRelations()
        {
            try
            {
                Assert.True(mAccess.DeleteFormulaDataByProjectIDAndFlag("BF101", true));
                Assert.Equal(new[] { "BF101|False" }, Rows(mAccess.GetFormulaDataByProjectID("BF101").Tables[0], "cItemCode", "bTypeFlag"));
                Assert.Empty(Rows(mAccess.GetProjectRelationData().Tables[0], "cSourceItem"));

                Assert.False(mAccess.DeleteFormulaDataByProjectData(new ProjectData()));
                Assert.Equal("预算项目数据中没有记录", mAccess.ShareString);
                Assert.True(mAccess.DeleteFormulaDataByProjectData(new ProjectAccess(mConn).GetProjectByID("BF101")));
                Assert.Equal(new[] { "BF102" }, Rows(mAccess.GetBgFormulaData().Tables[0], "cItemCode"));
            }
            finally
            {
                Exec(Restore);
            }
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.Transaction = conn.BeginTransaction();
                mAccess.DeleteFormulaData(cmd, "BF102");
                cmd.CommandText = "SELECT COUNT(*) FROM BG_Formula WHERE cItemCode LIKE 'BF%'";
                Assert.Equal(1, cmd.ExecuteScalar());
                cmd.CommandText = "SELECT COUNT(*) FROM BG_ItemRelation WHERE cSourceItem LIKE 'BF%'";
                Assert.Equal(0, cmd.ExecuteScalar());
                cmd.Transaction.Rollback();
            }
        }

        private static BudgetData Figures(params string[] targetValues)
        {
            BudgetData data = new BudgetData();
            foreach (string targetValue in targetValues)
            {
                string[] parts = targetValue.Split('=');
                DataRow row = data.Tables[0].NewRow();
                row["cItemCode"] = "BF101";
                row["cTargetCode"] = parts[0];
                row["cVersionCode"] = "V01";
                row["cCaliberKey1"] = "Department";
                row["cCaliberCode1"] = "BFD1";
                for (int i = 1; i <= 12; i++)
                    row["fPeriod" + i] = decimal.Parse(parts[1]);
                data.Tables[0].Rows.Add(row);
            }
            return data;
        }

        private static string Periods(BudgetData data, string target, params int[] periods)
        {
            DataRow row = data.Tables[0].Select("cTargetCode = '" + target + "'").Single();
            return string.Join("|", periods.Select(p => ((decimal)row["fPeriod" + p]).ToString("0.##")));
        }

        [Fact]
        public void TheDefaultCalculationCompletesTheBalanceTargetsFromTheGivenOnes()
        {
            BudgetData data = Figures("1111=100", "1121=10", "1141=999", "1201=7");
            Assert.True(mAccess.CalcDefaultFormula(new ArrayList { "1111", "1121", "1141" }, ref data, "BF101", "V01"));
            Assert.Equal(new[] { "1111", "1121", "1131", "1141", "1201" }, data.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["cTargetCode"]).OrderBy(t => t));
            Assert.Equal("110|110", Periods(data, "1141", 1, 12));
            Assert.Equal("10|20|120", Periods(data, "1131", 1, 2, 12));
            Assert.Equal("7", Periods(data, "1201", 3));
            Assert.Equal("BFD1", data.Tables[0].Select("cTargetCode = '1131'").Single()["cCaliberCode1"]);
        }

        [Fact]
        public void TheDefaultCalculationDerivesTheOccurrenceOrOpeningFromTheClosing()
        {
            BudgetData data = Figures("1111=100", "1121=10", "1141=130");
            mAccess.CalcDefaultFormula(new ArrayList { "1111", "1141" }, ref data, "BF101", "V01");
            Assert.Equal("30|100|130|360", Periods(data, "1121", 1) + "|" + Periods(data, "1111", 1) + "|" + Periods(data, "1141", 1) + "|" + Periods(data, "1131", 12));

            data = Figures("1111=100", "1121=10", "1141=130");
            mAccess.CalcDefaultFormula(new ArrayList { "1121", "1141" }, ref data, "BF101", "V01");
            Assert.Equal("120|10", Periods(data, "1111", 1) + "|" + Periods(data, "1121", 1));
        }
    }
}
