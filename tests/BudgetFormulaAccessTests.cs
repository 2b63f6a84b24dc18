/*
 * Checks BudgetFormulaAccess on formulas stored for items whose codes start with Q. The tests
 * cover reading with and without parsed parts, lookup by item and target, replacing an item's
 * formulas, deleting, and usage checks that report through return values or GetErrorMessage.
 * Writes run inside StandIn.InRolledBackTransaction and are followed by reads outside it that
 * expect the stored formulas unchanged. Keys filters to Q items so that other formulas in the
 * database don't affect comparisons, and Formula builds a formula with one Organ caliber.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>The budget figures' formulas of data_item.sql (QB1, QB2 on item Q101, QB3 on Q102).</summary>
    public class BudgetFormulaAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly BudgetFormulaAccess mAccess;

        public BudgetFormulaAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new BudgetFormulaAccess(login, mTrans);
        }

        private static string[] Keys(BudgetFormulaCollection formulas)
        {
            // PKIDs are kept in the order returned, so an asserted order such as QB2, QB1, QB3 is
            // the order the access class reads them in.
            return formulas.Where(f => f.ItemCode.StartsWith("Q")).Select(f => f.PKID).ToArray();
        }

        private static BudgetFormula Formula(string item, string target, string organ, int period, string expr)
        {
            // The second and third caliber keys and codes are empty strings, not null.
            return new BudgetFormula { ItemCode = item, TargetCode = target, CaliberKey1 = "Organ", CaliberCode1 = organ, CaliberKey2 = "", CaliberCode2 = "", CaliberKey3 = "", CaliberCode3 = "", Period = period, Expr = expr };
        }

        [Fact]
        public void GetBudgetFormulasReadAllOrByItemWithOrWithoutTheirParsedParts()
        {
            BudgetFormulaCollection all = mAccess.GetBudgetFormulas();
            Assert.Equal(new[] { "QB2", "QB1", "QB3" }, Keys(all));
            BudgetFormula qb2 = all.Single(f => f.PKID == "QB2");
            Assert.Equal(new object[] { "Q101", "B1200002", "Organ", "0102", "Project", "P01", "", "", 0, "1+2", "" },
                new object[] { qb2.ItemCode, qb2.TargetCode, qb2.CaliberKey1, qb2.CaliberCode1, qb2.CaliberKey2, qb2.CaliberCode2, qb2.CaliberKey3, qb2.CaliberCode3, qb2.Period, qb2.Expr, qb2.TmpTableName });
            Assert.NotEqual("", qb2.Stamp);
            // GetBudgetFormulas leaves BudgetFormulaParses empty, while GetOnlyBudgetFormulas
            // fills it, with the parses' PKID equal to the formula's.
            Assert.Empty(qb2.BudgetFormulaParses);
            BudgetFormulaCollection only = mAccess.GetOnlyBudgetFormulas();
            Assert.Equal(Keys(all), Keys(only));
            Assert.Equal("QB1", only.Single(f => f.PKID == "QB1").BudgetFormulaParses.PKID);
            Assert.Equal(new[] { "QB2", "QB1" }, Keys(mAccess.GetBudgetFormulasByItemCode("Q101")));
            // An item with no formulas gives an empty collection, and Contains looks up formula
            // PKIDs, so the item code Q102 is not found.
            Assert.Empty(mAccess.GetBudgetFormulasByItemCode("Q3"));
            Assert.True(mAccess.Contains("QB3"));
            Assert.False(mAccess.Contains("Q102"));
        }

        [Fact]
        public void GetBudgetFormulaByItemTargetCodeReadsTheItemsFormulaOfATarget()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.Equal("QB1", mAccess.GetBudgetFormulaByItemTargetCode("Q101", "B1300001").PKID);
                Assert.Equal(1, mAccess.GetBudgetFormulaByItemTargetCode("Q102", "B1300001").Period);
                // A target with no formula for the item gives null.
                Assert.Null(mAccess.GetBudgetFormulaByItemTargetCode("Q102", "B1200002"));
            });
        }

        [Fact]
        public void UpdateReplacesTheItemsFormulasAndMarksEveryVersionForCalculation()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Update replaces all of Q101's formulas with the two given, each under a new
                // 36-character PKID, and they read back in the given target order.
                mAccess.Update("Q101", new BudgetFormulaCollection { Formula("Q101", "B1300001", "0102", 2, "GETBG(V02,I01)"), Formula("Q101", "L1300001", "0101", 0, "7") });
                BudgetFormulaCollection saved = mAccess.GetBudgetFormulasByItemCode("Q101");
                Assert.Equal(new[] { "B1300001", "L1300001" }, saved.Select(f => f.TargetCode));
                Assert.Equal(new object[] { "0102", 2, "GETBG(V02,I01)", "" }, new object[] { saved[0].CaliberCode1, saved[0].Period, saved[0].Expr, saved[0].TmpTableName });
                Assert.Equal(36, saved[0].PKID.Length);
                SqlCommand cmd = mTrans.NewCommand();
                // The update is expected to leave a BG_CalcFlag row for V01 with no organ and
                // bCalced 0.
                cmd.CommandText = "SELECT COUNT(*) FROM BG_CalcFlag WHERE cVersionCode = N'V01' AND cOrganCode IS NULL AND bCalced = 0";
                Assert.Equal(1, cmd.ExecuteScalar());
                // Q3 holds no formula until this call, which stores one.
                mAccess.Update("Q3", new BudgetFormulaCollection { Formula("Q3", "B1300001", "0101", 1, "1") });
                Assert.Single(mAccess.GetBudgetFormulasByItemCode("Q3"));
            });
            Assert.Equal(new[] { "QB2", "QB1" }, Keys(mAccess.GetBudgetFormulasByItemCode("Q101")));
            // Q1 is not an end-grade item and Q9 does not exist, and each throws an AppException
            // with its own message.
            Assert.Equal("只能给末级项目添加公式", Assert.Throws<AppException>(() => mAccess.Update("Q1", new BudgetFormulaCollection())).Message);
            Assert.Equal("编码为Q9的预算项目不存在！", Assert.Throws<AppException>(() => mAccess.Update("Q9", new BudgetFormulaCollection())).Message);
        }

        [Fact]
        public void DeleteRemovesTheListedFormulasOrNoneWhenAKeyIsMissing()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Delete takes a comma-separated list of PKIDs.
                mAccess.Delete("QB1,QB3");
                Assert.Equal(new[] { "QB2" }, Keys(mAccess.GetBudgetFormulas()));
            });
            // The missing key QX fails the whole call, and since this runs outside any rolled-back
            // block, the next line's list shows that QB2 was kept.
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("QB2,QX")).Message);
            Assert.Equal(new[] { "QB2", "QB1", "QB3" }, Keys(mAccess.GetBudgetFormulas()));
        }

        [Fact]
        public void DeleteByItemCodeRemovesTheItemsFormulasAndNotesWhenThereWereNone()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.DeleteByItemCode("Q101");
                Assert.Equal(new[] { "QB3" }, Keys(mAccess.GetBudgetFormulas()));
                // After a successful delete the message may be null or empty, hence the ?? "".
                Assert.Equal("", mAccess.GetErrorMessage() ?? "");
                mAccess.DeleteByItemCode("Q3");
                // Deleting for an item with no formulas sets a message instead of throwing.
                Assert.Equal("记录不存在或已被他人修改。", mAccess.GetErrorMessage());
            });
        }

        [Fact]
        public void UsageChecksSeeRelationsFormulasOfUpperItemsInputItemsOfAFormAndCalibers()
        {
            Assert.True(mAccess.IsUseItem("Q4"));
            Assert.False(mAccess.IsUseItem("Q101"));
            // The check is true when an item above the given one holds a formula, as Q101 does
            // above Q10101.
            Assert.True(mAccess.IsHasFormulaForParentItem("Q10101"));
            Assert.False(mAccess.IsHasFormulaForParentItem("Q101"));
            // IsHaveBudgetFormula returns the message itself, or an empty string when the form has
            // no such formula.
            Assert.Equal("表(QF1)存在项目编码为(Q101)的预算数公式！", mAccess.IsHaveBudgetFormula("QF1"));
            Assert.Equal("", mAccess.IsHaveBudgetFormula("QF9"));
            Assert.True(mAccess.IsArchiveUsed("Project", "项目"));
            Assert.Equal("关键字为Project的档案已经被预算公式引用！", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveUsed("QKey", ""));
            // Of the codes given, 0102 is the one in use and the message names it; a false result
            // leaves an empty message.
            Assert.True(mAccess.IsArchiveItemsUsed("Organ", new ArrayList { "QX", "0102" }));
            Assert.Equal("关键字为Organ，档案编码为0102的档案已经被预算公式引用！", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveItemsUsed("Project", new ArrayList { "P02" }));
            Assert.Equal("", mAccess.GetErrorMessage());
        }
    }
}
