/*
 * Tests OptionAccess, which takes only a connection string and commits what it writes, against the
 * BG rows of AccInformation. Scalar opens its own connection to set up and check data apart from
 * the access. Because nothing rolls back, each test that writes restores the rows in a finally
 * block. The starting values other tests assert, option 01 at 2 and option 02 without a value,
 * depend on those restorations.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using OptionData = SELSARO.U8.Budget.SystemFramework.OptionData;
using Xunit;

namespace Budget.Tests
{
    /// <summary>OptionAccess works on a connection string and commits its writes: each test puts back what it changed.</summary>
    public class OptionAccessTests : IClassFixture<StandIn>
    {
        private readonly string mConnectionString;

        public OptionAccessTests(StandIn standIn)
        {
            mConnectionString = standIn.Login().AccountDatabaseConnectionString;
        }

        private OptionAccess Access()
        {
            return new OptionAccess(mConnectionString);
        }

        /// <summary>
        /// Opens and closes a connection per call. It serves both reads and writes and returns the
        /// first column of the first row, if any.
        /// </summary>
        private object Scalar(string sql)
        {
            using (SqlConnection conn = new SqlConnection(mConnectionString))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }

        [Fact]
        public void LoadOptionDataReadsTheBudgetSystemsOptionsAndGetOptionDataByIDOne()
        {
            DataTable options = Access().LoadOptionData().Tables["AccInformation"];
            // Each row is joined as system|id|name|value and sorted, so the query's order does not
            // matter. A missing value prints as empty, which is how option 02 appears.
            Assert.Equal(new[] { "BG|01|iAuditAuth|2", "BG|02|bCtrl|" }, options.Rows.Cast<DataRow>().Select(r => r["cSysID"] + "|" + r["cID"] + "|" + r["cName"] + "|" + r["cValue"]).OrderBy(x => x));
            DataRow option = Access().GetOptionDataByID("02").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("启用控制|bool|1", option["cCaption"] + "|" + option["cType"] + "|" + option["cDefault"]);
            // The stamp column comes back as an array of eight bytes.
            Assert.Equal(8, ((byte[])option["pubufts"]).Length);
            Assert.Empty(Access().GetOptionDataByID("99").Tables[0].Rows);
        }

        [Fact]
        public void UpdateWritesChangedValuesAndRefusesARowChangedSinceItWasRead()
        {
            OptionData data = Access().GetOptionDataByID("02");
            // Two reads of the same row. Once data is committed, stale still holds the old stamp,
            // so its update throws an AppException naming a concurrency violation and the
            // committed value stays.
            OptionData stale = Access().GetOptionDataByID("02");
            data.Tables[0].Rows[0]["cValue"] = "0";
            try
            {
                Assert.True(Access().Update(data));
                Assert.Equal("0", Access().GetOptionDataByID("02").Tables[0].Rows[0]["cValue"]);
                stale.Tables[0].Rows[0]["cValue"] = "1";
                AppException e = Assert.Throws<AppException>(() => Access().Update(stale));
                Assert.Contains("Concurrency violation", e.Message);
                Assert.Equal("0", Scalar("select cValue from AccInformation where cSysID='BG' and cID='02'"));
            }
            finally
            {
                // Puts option 02 back without a value, as the first test expects.
                Scalar("update AccInformation set cValue=NULL where cSysID='BG' and cID='02'");
            }
        }

        [Fact]
        public void GetAuditAuthReadsOption01AndSetAuditAuthWritesIt()
        {
            OptionAccess access = Access();
            // Option 01 is stored as 2 and read back as that enum value.
            Assert.Equal((BGEnum.AuditAuthEnum)2, access.GetAuditAuth());
            try
            {
                Assert.True(access.SetAuditAuth(BGEnum.AuditAuthEnum.部门审批));
                Assert.Equal(BGEnum.AuditAuthEnum.部门审批, Access().GetAuditAuth());
                using (SqlConnection conn = new SqlConnection(mConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = conn.CreateCommand();
                    // The overload that takes a command writes inside the caller's transaction.
                    // After the rollback, the value the plain overload committed is read again.
                    cmd.Transaction = conn.BeginTransaction();
                    Assert.True(Access().SetAuditAuth((BGEnum.AuditAuthEnum)3, cmd));
                    cmd.CommandText = "select cValue from AccInformation where cSysID='BG' and cID='01'";
                    Assert.Equal("3", cmd.ExecuteScalar());
                    cmd.Transaction.Rollback();
                }
                Assert.Equal(BGEnum.AuditAuthEnum.部门审批, Access().GetAuditAuth());
            }
            finally
            {
                // Restores option 01 to 2 whatever the test left.
                Scalar("update AccInformation set cValue='2' where cSysID='BG' and cID='01'");
            }
        }

        [Fact]
        public void WithoutOption01TheAuditRightIsTheDepartmentsAndCannotBeSet()
        {
            // Moving option 01 to another id hides it without deleting it, so finally can move it
            // back.
            Scalar("update AccInformation set cID='91' where cSysID='BG' and cID='01'");
            try
            {
                OptionAccess access = Access();
                Assert.Equal(BGEnum.AuditAuthEnum.部门审批, access.GetAuditAuth());
                // Without the row, the plain overload returns false and leaves ShareString empty.
                // The command overload also returns false but sets a message, even for a command
                // with no connection.
                Assert.False(access.SetAuditAuth((BGEnum.AuditAuthEnum)2));
                Assert.Equal("", access.ShareString);
                Assert.False(access.SetAuditAuth((BGEnum.AuditAuthEnum)2, new SqlCommand()));
                Assert.Equal("数据库中没有配置最终审批权", access.ShareString);
            }
            finally
            {
                Scalar("update AccInformation set cID='01' where cSysID='BG' and cID='91'");
            }
        }

        [Fact]
        public void ClearDataClearsTheGroupsItsTypeAddsUp()
        {
            try
            {
                OptionAccess access = Access();
                object facts = Scalar("select count(*) from BG_FormFactDatas");
                Assert.True(access.ClearData(5));
                Assert.Equal("", access.ShareString);
                Assert.Equal("0|" + facts + "|0", Scalar("select convert(varchar,(select count(*) from BG_FormBGDatas))+'|'+convert(varchar,(select count(*) from BG_FormFactDatas))+'|'+convert(varchar,(select count(*) from BG_CtrlFactDatas))"));
                Assert.True(access.ClearData(2));
                Assert.Equal(0, Scalar("select count(*) from BG_FormFactDatas"));
                Assert.True(access.ClearData(8));
            }
            finally
            {
                // Puts one row back into each table the clears emptied, so later runs find data to
                // clear.
                Scalar("insert into BG_FormBGDatas (cItemCode, cTargetCode, cVersionCode) values (N'R01', N'T0900001', N'V01') insert into BG_FormFactDatas (cItemCode, cTargetCode) values (N'R01', N'T0900001') insert into BG_CtrlFactDatas (cItemCode, cTargetCode) values (N'R01', N'T0900001')");
            }
        }
    }
}
