/*
 * Checks BudgetAccountAccess reads, updates and deletes of the stored accounts A1 and A2, each
 * through a transaction wrapper that the constructor opens from the StandIn login. Describe joins
 * an account's fields with | so a whole account compares as one string. Stamp is left out of that
 * string and checked on its own, since an update changes it. Writes run in rolled-back blocks, and
 * the assertions after each block expect the stored accounts unchanged.
 */
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Every write runs in a transaction that the test rolls back, so the data stays as data_rights.sql has it.</summary>
    public class BudgetAccountAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly BudgetAccountAccess mAccess;

        public BudgetAccountAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new BudgetAccountAccess(login, mTrans);
        }

        private static string Describe(BudgetAccount a)
        {
            return a.AccountID + "|" + a.ServerCode + "|" + a.DataSource + "|" + a.UserName + "|" + a.UserPassword + "|" + a.ConnString + "|" + a.CtrlAccountID;
        }

        [Fact]
        public void GetBudgetAccountsReadsEveryAccountInIdOrderAndOneByItsId()
        {
            BudgetAccountCollection accounts = mAccess.GetBudgetAccounts();
            Assert.Equal(new[] { "A1|srv1|UFDATA_002_2024|sa||Data Source=srv1;Initial Catalog=UFDATA_002_2024|C1", "A2|srv2|UFDATA_003_2024|u3|p3|Data Source=srv2;Initial Catalog=UFDATA_003_2024|C1" },
                accounts.Select(Describe));
            // Every Stamp is digits, a dot and four digits, and reading one account alone gives
            // the same Stamp as reading the list.
            Assert.All(accounts, a => Assert.Matches(@"^\d+\.\d{4}$", a.Stamp));
            Assert.Equal(Describe(accounts["A2"]), Describe(mAccess.GetBudgetAccount("A2")));
            Assert.Equal(accounts["A2"].Stamp, mAccess.GetBudgetAccount("A2").Stamp);
            // A missing ID gives null rather than an exception.
            Assert.Null(mAccess.GetBudgetAccount("A9"));
        }

        [Fact]
        public void ContainsTellsWhetherAnAccountIsStored()
        {
            Assert.True(mAccess.Contains("A1"));
            Assert.False(mAccess.Contains("A9"));
        }

        [Fact]
        public void UpdateChangesStampedAccountsAndInsertsNewOnesUnderNewIds()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                BudgetAccountCollection accounts = mAccess.GetBudgetAccounts();
                string oldStamp = accounts["A2"].Stamp;
                accounts["A2"].ServerCode = "srv9";
                accounts["A2"].UserPassword = "new";
                // Removing A1 from the collection doesn't delete it, since three accounts are
                // stored after Update.
                accounts.Remove("A1");
                // With an empty Stamp the account counts as new: Update stores it under a fresh
                // 36-character ID, so the given ID "1" is never stored.
                accounts.Add(new BudgetAccount { AccountID = "1", Stamp = "", ServerCode = "srv3", DataSource = "UFDATA_004_2024", UserName = "", UserPassword = "", ConnString = "c4", CtrlAccountID = "C2" });
                mAccess.Update(accounts);

                BudgetAccountCollection stored = mAccess.GetBudgetAccounts();
                Assert.Equal(3, stored.Count);
                BudgetAccount a2 = stored["A2"];
                Assert.Equal("A2|srv9|UFDATA_003_2024|u3|new|Data Source=srv2;Initial Catalog=UFDATA_003_2024|C1", Describe(a2));
                Assert.NotEqual(oldStamp, a2.Stamp);
                BudgetAccount added = stored.Single(a => a.ServerCode == "srv3");
                Assert.Equal(36, added.AccountID.Length);
                Assert.False(mAccess.Contains("1"));
                Assert.Equal("UFDATA_004_2024|c4|C2", added.DataSource + "|" + added.ConnString + "|" + added.CtrlAccountID);
            });
            Assert.Equal("srv2", mAccess.GetBudgetAccount("A2").ServerCode);
        }

        [Fact]
        public void DeleteRemovesOneAccountOrAllAndRefusesAMissingOne()
        {
            // Deleting a missing ID throws with System.Err.Delete as the message; Delete with no
            // argument removes every account.
            AppException e = Assert.Throws<AppException>(() => mAccess.Delete("A9"));
            Assert.Equal("System.Err.Delete", e.Message);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.Delete("A1");
                Assert.Equal(new[] { "A2" }, mAccess.GetBudgetAccounts().Select(a => a.AccountID));
                mAccess.Delete();
                Assert.Empty(mAccess.GetBudgetAccounts());
            });
            Assert.Equal(2, mAccess.GetBudgetAccounts().Count);
        }
    }
}
