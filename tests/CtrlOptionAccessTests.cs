/*
 * Checks CtrlOptionAccess on control objects whose SysId starts with L: reading them with or
 * without an account, Contains, Update, Delete, and the account-level Update that rewrites an
 * account's objects and writes into the controlled databases. The constructor puts this fixture's
 * server into an AppDomain slot that the control component reads, then builds the login,
 * transaction and access object. Writes to the budget database run inside rolled back blocks. The
 * controlled databases are reached through their own connections, so the tests check them after
 * the rollback and empty them with TakeBudgetAccounts.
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
    /// <summary>
    /// Control objects L1-L3 of data_alert.sql, started or not for control account AL1. Saving the objects of
    /// accounts calls the budget-control component, which finds the server by the process's login: these
    /// tests run alone, so that no other class's login on another stand-in comes between.
    /// </summary>
    [CollectionDefinition("BudgetControl", DisableParallelization = true)]
    public class BudgetControlCollection
    {
    }

    /// <summary>
    /// Belongs to the BudgetControl collection, whose definition turns off parallel runs.
    /// </summary>
    [Collection("BudgetControl")]
    public class CtrlOptionAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly CtrlOptionAccess mAccess;

        public CtrlOptionAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
            // Written for every new test instance, before the login, so the process-wide slot
            // holds this fixture's server when Update calls the control component.
            AppDomain.CurrentDomain.SetData(U8BGControl.clsControlClass.LoginServerSlot, standIn.Server);
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new CtrlOptionAccess(mLogin, mTrans);
        }

        private static string Objects(CtrlObjectCollection objects)
        {
            // Leaves out every object whose SysId does not start with L, and formats each one as
            // SysId|Style|Name|IsStart|CtrlAccountId.
            return string.Join(";", objects.Where(o => o.SysId.StartsWith("L")).Select(o => o.SysId + "|" + o.Style + "|" + o.Name + "|" + o.IsStart + "|" + o.CtrlAccountId));
        }

        private string Bills()
        {
            // StandIn.Rows gives every row followed by a comma, so the result reads like
            // "ALB3,ALB4,".
            return StandIn.Rows(mTrans, "select cBillCode from BG_CtrlObjectDatas where cBillCode like 'ALB%' order by cBillCode");
        }

        private static string Xml(string account, params string[] checkedObjects)
        {
            // The first two characters of each entry give the SysID, and a trailing "+" marks it
            // checked; for example "L2+" becomes L2 checked and "L1-" becomes L1 unchecked.
            return "<Accounts><Account><AccountID>" + account + "</AccountID>"
                + string.Concat(checkedObjects.Select(o => "<CtrlObject><SysID>" + o.Substring(0, 2) + "</SysID><bChecked>" + (o.EndsWith("+") ? "true" : "false") + "</bChecked></CtrlObject>"))
                + "</Account></Accounts>";
        }

        /// <summary>
        /// The stored control accounts, the first pointed at the controlled database UFDATA_AL1_2024 on the server
        /// given, the second at UFDATA_AL2_2024 (both as sql/ makes them, their item view reading their own rules).
        /// </summary>
        private CtrlAccountCollection Accounts(string server)
        {
            CtrlAccountCollection accounts = new CtrlAccountAccess(mLogin, mTrans).GetCtrlAccounts();
            // The position of the account picks the database (index 0 gives UFDATA_AL1_2024); the
            // remaining connection settings come from the login's connection string.
            for (int i = 0; i < accounts.Count; i++)
                accounts[i].ConnString = new SqlConnectionStringBuilder(mLogin.AccountDatabaseConnectionString) { DataSource = server, InitialCatalog = "UFDATA_AL" + (i + 1) + "_2024" }.ConnectionString;
            return accounts;
        }

        /// <summary>The budget accounts of a controlled database, which are then removed.</summary>
        private static string TakeBudgetAccounts(string connString)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // ExecuteScalar returns only the first row's first column, and Convert.ToString
                // turns an empty result into "".
                string rows = Convert.ToString(new SqlCommand("select cServerCode + '|' + cDataSource + '|' + cConnString + '|' + cCtrlAccountID from BG_BudgetAccount", conn).ExecuteScalar());
                // Emptying the table means the next test starts with no budget account in the
                // controlled database.
                new SqlCommand("delete from BG_BudgetAccount", conn).ExecuteNonQuery();
                return rows;
            }
        }

        [Fact]
        public void GetCtrlObjectsReadsTheNamedObjectsAndWhetherEachIsStartedForAnAccount()
        {
            // Without an account every object reads as not started and has no account ID.
            Assert.Equal("L1|1|AL总账|False|;L2|2|AL应付|False|", Objects(mAccess.GetCtrlObjects()));
            CtrlObjectCollection al1 = mAccess.GetCtrlObjects("AL1");
            // For AL1, L1 is started and L2 is not.
            Assert.Equal("L1|1|AL总账|True|AL1;L2|2|AL应付|False|AL1", Objects(al1));
            Assert.NotEqual("", al1["L2"].Stamp);
            CtrlObjectCollection none = mAccess.GetCtrlObjects("AL9");
            Assert.Equal("L1|1|AL总账|False|AL9;L2|2|AL应付|False|AL9", Objects(none));
            // For an account with no stored settings, the objects are returned not started and
            // with an empty Stamp.
            Assert.Equal("", none["L1"].Stamp);
        }

        [Fact]
        public void ContainsFindsOnlyObjectsNamedInTheCurrentLanguage()
        {
            Assert.True(mAccess.Contains("L2"));
            Assert.False(mAccess.Contains("L3"));
            Assert.False(mAccess.Contains("L9"));
        }

        [Fact]
        public void UpdateSwitchesStoredObjectsAndAddsNewOnes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                CtrlObjectCollection objects = new CtrlObjectCollection();
                CtrlObject l2 = mAccess.GetCtrlObjects()["L2"];
                l2.IsStart = true;
                objects.Add(l2);
                objects.Add(new CtrlObject { SysId = "L4", Style = 4, IsStart = true, Stamp = "" });
                mAccess.Update(objects);
                // The stored L2 is switched on and L4 is added, while L3 stays in the table even
                // though it is not named in the current language.
                Assert.Equal("L1:1:False,L2:2:True,L3:3:False,L4:4:True,", StandIn.Rows(mTrans, "select cSysId, iStyle, bIsStart from BG_CtrlObject where cSysId like 'L%' order by cSysId"));
            });
        }

        [Fact]
        public void DeleteRemovesAnObjectAndRefusesAMissingOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.Delete("L2");
                Assert.False(mAccess.Contains("L2"));
                Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("L9")).Message);
            });
            // L2 is back once the delete is rolled back.
            Assert.True(mAccess.Contains("L2"));
        }

        [Fact]
        public void CheckForCtrlRuleStartTellsWhetherAnyObjectIsStartedForAnAccount()
        {
            // At least one object is started for an account in the seeded data.
            Assert.True(mAccess.CheckForCtrlRuleStart());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // With every account detail switched off, the check turns false.
                StandIn.Rows(mTrans, "update BG_CtrlAccount_Detail set bIsStart = 0");
                Assert.False(mAccess.CheckForCtrlRuleStart());
            });
        }

        [Fact]
        public void UpdateOfTheAccountsObjectsRewritesThemClearsTheDataOfStoppedOnesAndPointsTheControlledDatabasesBack()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Stops L1 and starts L2 for AL1; the data of the stopped L1 is cleared, so only
                // bills ALB3 and ALB4 remain.
                Assert.Equal("True", mAccess.Update(Xml("AL1", "L1-", "L2+"), "V01", Accounts(mLogin.Server)));
                Assert.Equal("L1|1|AL总账|False|AL1;L2|2|AL应付|True|AL1", Objects(mAccess.GetCtrlObjects("AL1")));
                Assert.Equal("ALB3,ALB4,", Bills());
            });
            foreach (CtrlAccount account in Accounts(mLogin.Server))
            {
                // The controlled databases are written through their own connections, so the
                // rollback leaves their budget account rows in place. Each row points back at this
                // server, its database and the login's connection string.
                Assert.Equal(mLogin.Server + "|UFDATA_001_2024|" + mLogin.AccountDatabaseConnectionString + "|" + account.AccountID, TakeBudgetAccounts(account.ConnString));
                // The controlled database's item view reads item AL01 through that budget account.
                Assert.Equal("AL01:AL差旅费,", StandIn.Rows(new TransactionWrapper(account.ConnString, null), "select cItemCode, cItemName from BG_V_CtrlItem where cItemCode like 'AL%'"));
            }
            // The object settings in the budget database are back after the rollback.
            Assert.Equal("L1|1|AL总账|True|AL1;L2|2|AL应付|False|AL1", Objects(mAccess.GetCtrlObjects("AL1")));
            StandIn.Rows(mTrans, "insert into BG_CtrlObjectDatas (cAccountID, cSysId, cBillCode, cItemCode, cTargetCode, iPeriod, fMoney) values (N'AL1', N'L1', N'ALB1', N'AL01', N'AL200L01', 1, 10)"
                + " insert into BG_CtrlObjectDatas (cAccountID, cSysId, cBillCode, cItemCode, cTargetCode, iPeriod, fMoney) values (N'al1', N'L1', N'ALB2', N'AL01', N'AL200L01', 2, 20)");
        }

        [Fact]
        public void UpdateOfTheAccountsObjectsStopsWhenAnObjectCannotBeStoppedTheVersionIsGoneOrADatabaseIsOnAnotherServer()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                CtrlAccount account = new CtrlAccountAccess(mLogin, mTrans).GetCtrlAccounts()[0];
                // Marks L1 as started for the first account, so the update has an object to stop.
                StandIn.Rows(mTrans, "insert into BG_CtrlAccount_Detail (cAccountID, cSysId, bIsStart) values (N'" + account.AccountID + "', N'L1', 1)");
                LoginData elsewhere = new LoginData { AccountID = "999", YearID = "2024", Server = mLogin.Server, AccountDatabaseConnectionString = mLogin.AccountDatabaseConnectionString };
                // The login names account 999, so the update fails when it tries to stop L1.
                Exception e = Assert.Throws<Exception>(() => new CtrlOptionAccess(elsewhere, mTrans).Update(Xml(account.AccountID, "L1-"), "V01", Accounts(mLogin.Server)));
                // The message starts with the server and data source of the account that failed,
                // and names database UFDATA_999_2024.
                Assert.StartsWith("(服务器：" + account.ServerCode + "，账套" + account.DataSource + ")", e.Message);
                Assert.Contains("UFDATA_999_2024", e.Message);
            });
            // The failed update removed none of the four bills.
            Assert.Equal("ALB1,ALB2,ALB3,ALB4,", Bills());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Exception e = Assert.Throws<Exception>(() => mAccess.Update(Xml("AL1", "L2+"), "V99", Accounts(mLogin.Server)));
                // An unknown version code stops the update with a message.
                Assert.Equal("编码为V99的预算版本已经被修改或者被删除，请重新选择生效版本！", e.Message);
            });
            // The same machine under another name, so the server names no longer match as text.
            string other = mLogin.Server.Replace("127.0.0.1", "localhost");
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                AppException e = Assert.Throws<AppException>(() => mAccess.Update(Xml("AL1", "L2+"), "V01", Accounts(other)));
                Assert.Equal(other + "服务器的UFDATA_AL1_2024账套不支持跨服务器控制！", e.Message);
                // A cross-server account is refused with error code 9999.
                Assert.Equal(9999, e.Code);
            });
            // None of the failed updates wrote a budget account into the controlled database.
            Assert.Equal("", TakeBudgetAccounts(Accounts(mLogin.Server)[0].ConnString));
            Assert.Equal("L1|1|AL总账|True|AL1;L2|2|AL应付|False|AL1", Objects(mAccess.GetCtrlObjects("AL1")));
        }
    }
}
