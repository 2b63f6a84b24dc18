/*
 * Tests CtrlAccountAccess on the stored control accounts A1 and A101: reading one or all accounts,
 * Contains and IsHasChild, Update with inserts and stamp checks, and deleting one account or all
 * of them. Each test builds the access on its own login and TransactionWrapper. Writes run inside
 * StandIn.InRolledBackTransaction, and checks made after the block show the stored values are
 * back.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    public class CtrlAccountAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly CtrlAccountAccess mAccess;
        private readonly LoginData mLogin;

        public CtrlAccountAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new CtrlAccountAccess(mLogin, mTrans);
        }

        /// <summary>
        /// Returns the stored accounts with their current Stamps plus the extra ones, so Update
        /// sees the stored rows and the new rows in one collection.
        /// </summary>
        private CtrlAccountCollection All(params CtrlAccount[] added)
        {
            CtrlAccountCollection c = mAccess.GetCtrlAccounts();
            foreach (CtrlAccount a in added)
                c.Add(a);
            return c;
        }

        [Fact]
        public void ControlAccountsAreReadAddedAndUpdated()
        {
            CtrlAccount a101 = mAccess.GetCtrlAccount("A101");
            // Object arrays let one assert compare every field, including the flag IsGroupVer.
            Assert.Equal(new object[] { "srv2", "UFDATA_003_2024", "u3", "p3", "Data Source=srv2;Initial Catalog=UFDATA_003_2024", true },
                new object[] { a101.ServerCode, a101.DataSource, a101.UserName, a101.UserPassword, a101.ConnString, a101.IsGroupVer });
            Assert.NotEqual("", a101.Stamp);
            Assert.Null(mAccess.GetCtrlAccount("A9"));
            Assert.True(mAccess.Contains("A1"));
            Assert.False(mAccess.Contains("A9"));
            // A1 counts as having a child and A101 does not.
            Assert.True(mAccess.IsHasChild("A1"));
            Assert.False(mAccess.IsHasChild("A101"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // An empty Stamp marks this account as new. The AccountID given here is not kept:
                // the stored one below is 36 characters long.
                CtrlAccountCollection accounts = All(new CtrlAccount { AccountID = "new", ServerCode = "srv3", DataSource = "UFDATA_004_2024", UserName = "", UserPassword = "", ConnString = "cs4", Stamp = "" });
                // Changes made on the collection's copy of A101 are written by the same Update
                // that inserts the new row.
                accounts["A101"].ServerCode = "srv9";
                accounts["A101"].IsGroupVer = false;
                mAccess.Update(accounts);
                CtrlAccountCollection stored = mAccess.GetCtrlAccounts();
                // A1, A101 and the inserted account.
                Assert.Equal(3, stored.Count);
                Assert.Equal(new object[] { "srv9", false }, new object[] { stored["A101"].ServerCode, stored["A101"].IsGroupVer });
                CtrlAccount added = stored.Single(a => a.AccountID != "A1" && a.AccountID != "A101");
                Assert.Equal(36, added.AccountID.Length);
                Assert.Equal(new[] { "srv3", "UFDATA_004_2024", "cs4" }, new[] { added.ServerCode, added.DataSource, added.ConnString });
            });
            // The rollback restores A101's server code.
            Assert.Equal("srv2", mAccess.GetCtrlAccount("A101").ServerCode);
        }

        [Fact]
        public void UpdateRefusesAStaleStampAndANewRowUnderAStoredId()
        {
            CtrlAccountCollection stale = All();
            // A Stamp that does not match the stored one fails the update with System.Err.Update.
            stale["A1"].Stamp = "1.0000";
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.Update(stale)).Message);
            CtrlAccountCollection twice = All();
            // An empty Stamp asks for an insert, but A1 is already stored, so the call fails with
            // System.Err.Insert.
            twice["A1"].Stamp = "";
            Assert.Equal("System.Err.Insert", Assert.Throws<AppException>(() => mAccess.Update(twice)).Message);
        }

        [Fact]
        public void DeleteRemovesOneAccountThenAllAndReportsItsOwnErrors()
        {
            // Points the account's connection string at the database UFDATA_902_2024 on the
            // login's account server.
            string connString = new System.Data.SqlClient.SqlConnectionStringBuilder(mLogin.AccountDatabaseConnectionString) { InitialCatalog = "UFDATA_902_2024" }.ConnectionString;
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // D1 is written directly to the table so that it can be deleted.
                StandIn.Rows(mTrans, "insert into BG_CtrlAccount (cAccountID, cServerCode, cDataSource, cConnString, IsGroupVer) values (N'D1', N'srv', N'UFDATA_902_2024', N'" + connString + "', 0)");
                mAccess.Delete("D1");
                Assert.Null(mAccess.GetCtrlAccount("D1"));
                // Delete with no argument removes every account, A1 and A101 included.
                mAccess.Delete();
                Assert.Empty(mAccess.GetCtrlAccounts());
            });
            // A missing id gives System.Err.Delete. A1 is refused with a plain Exception whose
            // message starts with its server, srv1.
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("A9")).Message);
            Assert.StartsWith("您无法删除控制账套（服务器：srv1", Assert.Throws<Exception>(() => mAccess.Delete("A1")).Message);
        }
    }
}
