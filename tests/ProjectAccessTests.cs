using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Budget items as the free forms name them (projects, data_bgform.sql). ProjectAccess commits
    /// its own writes, so each test puts back what it changed; the receive runs in the caller's
    /// transaction, which the test rolls back.
    /// </summary>
    public class ProjectAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;
        private readonly string mConn;
        private readonly ProjectAccess mAccess;

        public ProjectAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
            mConn = standIn.Login().AccountDatabaseConnectionString;
            mAccess = new ProjectAccess(mConn);
        }

        private object Exec(string sql)
        {
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }

        private static string[] Codes(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (string)r["cItemCode"]).Where(c => c.StartsWith("BF")).OrderBy(c => c).ToArray();
        }

        private static string Keys(DataRow row)
        {
            return string.Join("|", row["cCaliberKey1"], row["cCaliberKey2"], row["cCaliberKey3"]);
        }

        [Fact]
        public void ItemsAreListedByTypeKeyCodeAndLevel()
        {
            ProjectData all = mAccess.ProjectList(0);
            Assert.Equal(new[] { "BF1", "BF101", "BF102", "BF2" }, Codes(all));
            DataRow bf101 = all.Rows.Find("BF101");
            Assert.Equal("BF内销|1|True|True|Project|Customer|1", string.Join("|", bf101["cItemName"], bf101["iItemType"], bf101["bDepartment"], bf101["bEnd"], bf101["cCaliberKey1"], bf101["cCaliberKey2"], bf101["iSource"]));
            Assert.Equal(new[] { "BF2" }, Codes(mAccess.ProjectList(2)));
            Assert.Equal(new[] { "BF101", "BF102" }, Codes(mAccess.ProjectList(0, "BF10")));
            Assert.Equal(new[] { "BF2" }, Codes(mAccess.ProjectList(0, "费用")));
            Assert.Equal(new[] { "BF101", "BF102", "BF2" }, Codes(mAccess.ProjectTailList()));
            Assert.Equal(new[] { "BF102" }, Codes(mAccess.GetProjectByID("BF102")));
            Assert.Equal(0, mAccess.GetProjectByID("BFX").Rows.Count);
            Assert.Equal(0, mAccess.ProjectTypeList().Rows.Count);
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                Assert.Equal(new[] { "BF1", "BF101", "BF102", "BF2" }, Codes(mAccess.ProjectList(conn.CreateCommand())));
            }
        }

        [Fact]
        public void DepartmentItemsTakeTheLoginsOrganArchiveAsTheirFirstKey()
        {
            LoginData login = mStandIn.Login();
            login.IsGroupVer = false;
            ProjectData tail = mAccess.Project1TailList(login);
            Assert.Equal("Department|Project|Customer", Keys(tail.Rows.Find("BF101")));
            Assert.Equal("||", Keys(tail.Rows.Find("BF102")));
            login.IsGroupVer = true;
            Assert.Equal("EntityUnit|Project|Customer", Keys(mAccess.GetProject1ByID("BF101", login).Rows[0]));
        }

        [Fact]
        public void SaveAddsItemsAndWritesOnlyTheNameOfAnItemThatAFormUses()
        {
            ProjectData items = mAccess.ProjectList(0);
            items.Rows.Find("BF1")["iItemType"] = 3;
            DataRow bf102 = items.Rows.Find("BF102");
            bf102["cItemName"] = "BF外销二";
            bf102["iItemType"] = 3;
            DataRow added = items.Rows.Add("BF3", "BF其他", 1);
            added["bEnd"] = true;
            try
            {
                Assert.True(new ProjectAccess(mConn).ProjectUpdate(items));
                ProjectData read = mAccess.ProjectList(0);
                Assert.Equal(3, read.Rows.Find("BF1")["iItemType"]);
                Assert.Equal("BF外销二|1", read.Rows.Find("BF102")["cItemName"] + "|" + read.Rows.Find("BF102")["iItemType"]);
                Assert.Equal("BF其他|True|1", string.Join("|", read.Rows.Find("BF3")["cItemName"], read.Rows.Find("BF3")["bEnd"], read.Rows.Find("BF3")["iSource"]));

                ProjectData again = new ProjectData();
                again.Rows.Add("BF3", "BF重复", 1);
                Assert.Equal("预算项目更新失败，请刷新重试！", Assert.Throws<Exception>(() => new ProjectAccess(mConn).ProjectUpdate(again)).Message);
            }
            finally
            {
                Exec("DELETE FROM BG_Item WHERE cItemCode = 'BF3'; UPDATE BG_Item SET iItemType = 1 WHERE cItemCode = 'BF1'; UPDATE BG_Item SET cItemName = N'BF外销' WHERE cItemCode = 'BF102'");
            }
        }

        [Fact]
        public void DeleteTakesAnItemThatNoFormUses()
        {
            Exec("INSERT INTO BG_Item (cItemCode, cItemName) VALUES ('BF4', N'BF临时')");
            Assert.True(mAccess.ProjectDel("BF4"));
            Assert.Equal(0, mAccess.GetProjectByID("BF4").Rows.Count);

            Assert.Equal("预算项目删除失败，请刷新重试！", Assert.Throws<Exception>(() => mAccess.ProjectDel("BF2")).Message);
            Assert.Equal("预算项目已经被预算表引用，建议重新进入重试！", mAccess.ShareString);
            Assert.Equal(1, mAccess.GetProjectByID("BF2").Rows.Count);
        }

        [Fact]
        public void ChecksFindLastLevelItemsAndTheItemsOfTheAccountsOwnForms()
        {
            Assert.True(mAccess.CheckItem("BF101"));
            Assert.False(mAccess.CheckItem("BF1"));
            Assert.Equal("项目：BF1为非末级项目或已经被删除，请刷新重试！", mAccess.ShareString);
            Assert.True(mAccess.isProjectExists("select count(*) from BG_Item where cItemCode = 'BF2' and bQuantity = 1"));
            Assert.False(mAccess.isProjectExists("select count(*) from BG_Item where cItemCode = 'BF102' and bQuantity = 1"));
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                Assert.True(mAccess.CheckItem("BF2", cmd));
                ProjectData items = mAccess.GetProjectByID("BF1");
                mAccess.DoCheckProject(items, cmd);
                items.Merge(mAccess.GetProjectByID("BF102"));
                items.Merge(mAccess.GetProjectByID("BF2"));
                Exception e = Assert.Throws<Exception>(() => mAccess.DoCheckProject(items, cmd));
                Assert.Equal("以下预算项目被自定义表引用，接收失败：\nBF外销(BF102) BF费用(BF2) ", e.Message);
            }
        }

        [Fact]
        public void ReceivedItemsAreAddedAndTheRelationFormulasKept()
        {
            Func<ProjectData> received = () =>
            {
                ProjectData items = new ProjectData();
                DataRow row = items.Rows.Add("BF5", "BF下发", 1);
                row["bEnd"] = true;
                row["iSource"] = (short)0;
                return items;
            };
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.Transaction = conn.BeginTransaction();
                try
                {
                    mAccess.ProjectUpdate(received(), cmd);
                    cmd.Parameters.Clear();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT COUNT(*) FROM BG_Item WHERE cItemCode IN ('BF5', 'BF101') AND iSource = 0";
                    Assert.Equal(2, cmd.ExecuteScalar());
                    cmd.CommandText = "SELECT COUNT(*) FROM BG_Formula WHERE cItemCode LIKE 'BF%' AND bTypeFlag = 1";
                    Assert.Equal(2, cmd.ExecuteScalar());
                    cmd.CommandText = "SELECT cRelationItem FROM BG_ItemRelation WHERE cSourceItem = 'BF101'";
                    Assert.Equal("BF102", cmd.ExecuteScalar());

                    Exception e = Assert.Throws<Exception>(() => mAccess.ProjectUpdate(received(), cmd));
                    Assert.Equal("预算项目接收失败，请确定重新下发的预算项目没有被自定义的预算表引用！", e.Message);
                    Assert.StartsWith("Violation of PRIMARY KEY constraint", mAccess.ShareString);
                }
                finally
                {
                    cmd.Transaction.Rollback();
                }
            }
        }

        [Fact]
        public void TheItemsToDistributeAreThoseOfTheDistributedFormsWithTheirParents()
        {
            Assert.Equal(new[] { "'BF1'", "'BF101'", "'BF2'" }, mAccess.ProjectIDsForDistribute().Split(',').Where(c => c.StartsWith("'BF")).OrderBy(c => c));
            Assert.Equal(new[] { "BF1", "BF101", "BF2" }, Codes(mAccess.ProjectForDistribute()));
            Assert.Equal(new[] { "BF2" }, Codes(mAccess.ProjectForDistribute("BFD2", "Department")));
            Assert.Equal(new[] { "'BF1'", "'BF101'" }, mAccess.ProjectIDsForDistribute("BFD1", "Department").Split(',').OrderBy(c => c));
        }

        [Fact]
        public void NamesAndCodesAreFoundEachByTheOther()
        {
            Assert.Equal("BF内销", mAccess.getProjectNameByID("BF101"));
            Assert.Equal("", mAccess.getProjectNameByID("BFX"));
            Assert.Equal("BF2", mAccess.getProjectIDByName("BF费用"));
            Assert.Equal("", mAccess.getProjectIDByName("BF收入"));
        }
    }
}
