/*
 * Integration tests of AlertSetAccess against the StandIn fixture, reading and writing the seeded
 * rules. Each test gets a login and a transaction from the shared fixture, and an access object
 * bound to both. Reads are narrowed to alert IDs starting with "AL", so other rules in the
 * database don't change the expected lists. The failing-update test runs outside
 * InRolledBackTransaction, so it relies on Update itself leaving nothing behind.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO.Alert;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Alert rules AL-1 and AL-2 of data_alert.sql; writes run in transactions that the tests roll back.</summary>
    public class AlertSetAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so each test gets its own login
        /// and transaction.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly AlertSetAccess mAccess;

        public AlertSetAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new AlertSetAccess(login, mTrans);
        }

        private AlertFormula[] Mine(AlertFormulas formulas)
        {
            // Keeps the order GetAlertFormulas returns, which the tests index into (the second
            // rule is AL-2).
            return formulas.Where(f => f.AlertID.StartsWith("AL")).ToArray();
        }

        private static AlertFormula New(string id, string message, string expr, string item)
        {
            // An empty Stamp is what a new rule carries. Giving a new ID a stored rule's stamp
            // instead makes ValidityData report the rule as deleted. Order is left unset, so a
            // saved rule reads back with Order 0.
            AlertFormula f = new AlertFormula { AlertID = id, Message = message, Expression = expr, IsRealTime = true, Stamp = "" };
            f.Items.Add(new AlertItem { ItemCode = item, TargetCode = "AL100L01" });
            return f;
        }

        private static string Users(AlertFormula f)
        {
            return string.Join(";", f.Users.Select(u => u.UserCode + "=" + u.UserName + ":" + string.Join(",", u.AlertModes)));
        }

        [Fact]
        public void GetAlertFormulasReadsTheRulesWithTheirItemsAndUsersAllOrByItemAndTarget()
        {
            AlertFormula[] all = Mine(mAccess.GetAlertFormulas());
            Assert.Equal(new[] { "AL-1|1|AL over budget|GETBG(\"AL01\")>100|True", "AL-2|2|AL low|GETBG(\"AL02\")<5|False" },
                all.Select(f => f.AlertID + "|" + f.Order + "|" + f.Message + "|" + f.Expression + "|" + f.IsRealTime));
            Assert.All(all, f => Assert.NotEqual("", f.Stamp));
            Assert.Equal(new[] { "AL01/AL100L01", "AL02/AL100L01" }, all[0].Items.Select(i => i.ItemCode + "/" + i.TargetCode));
            // A user code with no matching user still comes back, with an empty name.
            Assert.Equal("ann=Ann:Mail,Note;ALnobody=:Mail", Users(all[0]));
            Assert.Equal("bob=Bob:Portal", Users(all[1]));

            // A stored item code is a prefix of the code asked for.
            Assert.Equal(new[] { "AL-1", "AL-2" }, Mine(mAccess.GetAlertFormulas("AL0102", "AL100L01")).Select(f => f.AlertID));
            Assert.Equal(new[] { "AL-2" }, Mine(mAccess.GetAlertFormulas("AL09", "AL100L01")).Select(f => f.AlertID));
            // The target code must match as well: AL01 with target AL100L02 finds nothing.
            Assert.Empty(Mine(mAccess.GetAlertFormulas("AL01", "AL100L02")));
        }

        [Fact]
        public void UpdateAddsNewRulesAndRewritesStoredOnesWithTheirItemsAndUsers()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                AlertFormulas changes = new AlertFormulas();
                AlertFormula added = New("AL-3", "it's high", "GETBG('AL01')>9", "AL01");
                AlertUser carl = new AlertUser { UserCode = "carl" };
                carl.AlertModes.Add("Mail");
                carl.AlertModes.Add("Portal");
                added.Users.Add(carl);
                changes.Add(added);
                AlertFormula low = Mine(mAccess.GetAlertFormulas())[1];
                low.Message = "AL lower";
                low.IsRealTime = true;
                low.Items.Clear();
                low.Items.Add(new AlertItem { ItemCode = "AL02", TargetCode = "AL100L02" });
                low.Users.Clear();
                changes.Add(low);
                // One call both inserts AL-3 and rewrites AL-2. For AL-2 the item list is
                // replaced, and the cleared user list leaves it with no users.
                mAccess.Update(changes);

                AlertFormula[] all = Mine(mAccess.GetAlertFormulas());
                Assert.Equal(new[] { "AL-1", "AL-2", "AL-3" }, all.Select(f => f.AlertID).OrderBy(i => i));
                AlertFormula stored = all.Single(f => f.AlertID == "AL-3");
                // The apostrophe in the message and the single-quoted expression come back
                // unchanged.
                Assert.Equal("it's high|GETBG('AL01')>9|True|0", stored.Message + "|" + stored.Expression + "|" + stored.IsRealTime + "|" + stored.Order);
                // Only the code was set on the user; the name Carl is filled in when the user is
                // read back.
                Assert.Equal("carl=Carl:Mail,Portal", Users(stored));
                stored = all.Single(f => f.AlertID == "AL-2");
                Assert.Equal("AL lower|True|AL02/AL100L02|", stored.Message + "|" + stored.IsRealTime + "|" + string.Join(",", stored.Items.Select(i => i.ItemCode + "/" + i.TargetCode)) + "|" + Users(stored));
            });
        }

        [Fact]
        public void DeleteAlertFormulaRemovesTheRulesWithTheirItemsAndUsers()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // AL-9 is not stored; deleting it raises no error.
                mAccess.DeleteAlertFormula(new[] { "AL-1", "AL-9" });
                Assert.Equal(new[] { "AL-2" }, Mine(mAccess.GetAlertFormulas()).Select(f => f.AlertID));
                Assert.Empty(mAccess.GetAlertItems("AL-1"));
                Assert.Empty(mAccess.GetAlertUsers("AL-1"));
            });
            // After the rollback, AL-1's two items are back.
            Assert.Equal(2, mAccess.GetAlertItems("AL-1").Count);
        }

        [Fact]
        public void ValidityDataRefusesADeletedRuleAnItemWithoutControlRuleAndARepeatedMessageAndExpression()
        {
            AlertFormula[] stored = Mine(mAccess.GetAlertFormulas());
            AlertFormulas ok = new AlertFormulas { stored[1], New("AL-3", "AL new", "1>0", "AL01") };
            // An unchanged stored rule together with a valid new rule passes without an exception.
            mAccess.ValidityData(ok);

            AlertFormula gone = New("AL-8", "AL gone", "1>0", "AL01");
            gone.Stamp = stored[0].Stamp;
            // ValidityData reports each refusal as a plain Exception, and the tests match its
            // message exactly.
            Exception e = Assert.Throws<Exception>(() => mAccess.ValidityData(new AlertFormulas { gone }));
            Assert.Equal("当前预警规则已经删除!", e.Message);
            e = Assert.Throws<Exception>(() => mAccess.ValidityData(new AlertFormulas { New("AL-3", "AL new", "1>0", "AL02") }));
            Assert.Equal("当前预警规则公式中的项目编码（AL02）在控制规则中不存在！", e.Message);
            // A new rule that repeats AL-2's message and expression is refused as a duplicate.
            e = Assert.Throws<Exception>(() => mAccess.ValidityData(new AlertFormulas { New("AL-3", "AL low", "GETBG(\"AL02\")<5", "AL01") }));
            Assert.Equal("预警规则已经存在，预警信息+表达式重复", e.Message);
            stored[1].Message = "AL over budget";
            stored[1].Expression = "GETBG(\"AL01\")>100";
            // With the items cleared, the item check has nothing to refuse. This shows that a
            // stored rule taking AL-1's message and expression fails on the duplicate check, which
            // compares against other stored rules and not only new ones.
            stored[1].Items.Clear();
            e = Assert.Throws<Exception>(() => mAccess.ValidityData(new AlertFormulas { stored[1] }));
            Assert.Equal("预警规则已经存在，预警信息+表达式重复", e.Message);
        }

        [Fact]
        public void UpdateSavesNothingWhenOneStatementFails()
        {
            // Both rules share the ID AL-3, so the second insert breaks the primary key. The
            // asserts after it show the first insert and its item were not kept either.
            AlertFormulas changes = new AlertFormulas { New("AL-3", "AL fine", "1>0", "AL01"), New("AL-3", "AL twice", "1>0", "AL01") };
            Exception e = Assert.Throws<Exception>(() => mAccess.Update(changes));
            Assert.Contains("PRIMARY KEY", e.Message);
            Assert.Empty(mAccess.GetAlertItems("AL-3"));
            Assert.Equal(new[] { "AL-1", "AL-2" }, Mine(mAccess.GetAlertFormulas()).Select(f => f.AlertID));
        }
    }
}
