/*
 * Checks BudgetFormulaParseAccess, which stores a formula's parsed parts under the formula's PKID,
 * each with an Index that cannot be stored twice for one PKID. Part fixes version, target, period,
 * calibers, account and year, so only index, item and expression vary. Parts reads a PKID's parts,
 * sorts them by Index and renders them as index:item:expr for one-string comparisons. The adding
 * and deleting steps run in a rolled-back block and are then checked against the stored parts.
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
    /// <summary>Every write runs in a transaction that the test rolls back, or fails and keeps nothing.</summary>
    public class BudgetFormulaParseAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly BudgetFormulaParseAccess mAccess;

        public BudgetFormulaParseAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new BudgetFormulaParseAccess(login, mTrans);
        }

        private static BudgetFormulaParse Part(int index, string item, string expr)
        {
            return new BudgetFormulaParse { Index = index, Expr = expr, Version = "V02", Item = item, Target = "B1200002", PeriodType = "2", Period = "1",
                CaliberKey1 = "Organ", CaliberCode1 = "02", CaliberKey2 = "", CaliberCode2 = "", CaliberKey3 = "", CaliberCode3 = "", Account = "001", Year = "2024" };
        }

        private string Parts(string pkid)
        {
            return string.Join(",", mAccess.GetBudgetFormulaParses(pkid).OrderBy(p => p.Index).Select(p => p.Index + ":" + p.Item + ":" + p.Expr));
        }

        [Fact]
        public void AFormulasPartsAreReadAddedAndDeleted()
        {
            // The collection carries the PKID it was read for, and an unknown PKID gives an empty
            // collection.
            BudgetFormulaParseCollection parts = mAccess.GetBudgetFormulaParses("F-1");
            Assert.Equal("F-1", parts.PKID);
            BudgetFormulaParse second = parts.Single(p => p.Index == 1);
            Assert.Equal(new[] { "GETBG(V01,I02)", "V01", "I02", "B1300001", "1", "3", "Organ", "0101", "", "001", "2024" },
                new[] { second.Expr, second.Version, second.Item, second.Target, second.PeriodType, second.Period, second.CaliberKey1, second.CaliberCode1, second.CaliberKey2, second.Account, second.Year });
            Assert.NotEqual("", second.Stamp);
            Assert.Empty(mAccess.GetBudgetFormulaParses("F-9"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                BudgetFormulaParseCollection added = new BudgetFormulaParseCollection("F-2");
                added.Add(Part(0, "I01", "GETBG(V02,I01)"));
                added.Add(Part(1, "I02", "GETBG(V02,I02)"));
                // Update adds the parts under the collection's PKID, F-2.
                mAccess.Update(added);
                Assert.Equal("0:I01:GETBG(V02,I01),1:I02:GETBG(V02,I02)", Parts("F-2"));
                Assert.Equal("02", mAccess.GetBudgetFormulaParses("F-2")[0].CaliberCode1);
                // Delete removes only F-1's parts, and F-2 keeps both of its own.
                mAccess.Delete("F-1");
                Assert.Equal("", Parts("F-1"));
                Assert.Equal(2, mAccess.GetBudgetFormulaParses("F-2").Count);
            });
            // After the rollback F-1's two stored parts are back.
            Assert.Equal("0:I01:GETBG(V01,I01),1:I02:GETBG(V01,I02)", Parts("F-1"));
        }

        [Fact]
        public void AddingAPartWhoseIndexIsStoredFailsAndKeepsNoneOfTheBatch()
        {
            BudgetFormulaParseCollection again = new BudgetFormulaParseCollection("F-1");
            // Index 2 is new but index 0 is already stored for F-1, so the insert fails with
            // SqlException. The next assertion expects only the two stored parts, so the new
            // index-2 part is not kept either.
            again.Add(Part(2, "I01", "new"));
            again.Add(Part(0, "I01", "again"));
            Assert.Throws<SqlException>(() => mAccess.Update(again));
            Assert.Equal("0:I01:GETBG(V01,I01),1:I02:GETBG(V01,I02)", Parts("F-1"));
        }
    }
}
