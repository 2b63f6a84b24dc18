/*
 * Tests the fact formula access against the Q rows of data_item.sql. It covers reading all
 * formulas or one item's formulas, replacing an item's formulas, deleting by key or by item, and
 * checking whether an item, an upper item or an archive is used by a formula. xUnit builds a new
 * instance for each test, so each test gets its own login and transaction from the shared StandIn.
 * Writes run inside StandIn.InRolledBackTransaction, and the asserts after it check that the
 * seeded rows QA1 and QA2 are back.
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
    /// <summary>The actual figures' formulas of data_item.sql (QA1 on item Q101, QA2 on Q102).</summary>
    public class FactFormulaAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly FactFormulaAccess mAccess;

        public FactFormulaAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new FactFormulaAccess(login, mTrans);
        }

        /// <summary>
        /// Keeps only formulas whose item code starts with "Q" and returns their PKIDs in read
        /// order, so other rows in the database do not affect the comparisons.
        /// </summary>
        private static string[] Keys(FactFormulaCollection formulas)
        {
            return formulas.Where(f => f.ItemCode.StartsWith("Q")).Select(f => f.PKID).ToArray();
        }

        private static FactFormula Formula(string item, string target, string organ, string expr)
        {
            return new FactFormula { ItemCode = item, TargetCode = target, CaliberKey1 = "Organ", CaliberCode1 = organ, CaliberKey2 = "", CaliberCode2 = "", CaliberKey3 = "", CaliberCode3 = "", Expr = expr };
        }

        [Fact]
        public void GetFactFormulasReadAllOrByItem()
        {
            FactFormulaCollection all = mAccess.GetFactFormulas();
            Assert.Equal(new[] { "QA1", "QA2" }, Keys(all));
            FactFormula qa2 = all.Single(f => f.PKID == "QA2");
            Assert.Equal(new[] { "Q102", "B2300001", "Organ", "0101", "Project", "P02", "", "", "GETFACT(2)" },
                new[] { qa2.ItemCode, qa2.TargetCode, qa2.CaliberKey1, qa2.CaliberCode1, qa2.CaliberKey2, qa2.CaliberCode2, qa2.CaliberKey3, qa2.CaliberCode3, qa2.Expr });
            Assert.NotEqual("", qa2.Stamp);
            Assert.Equal(new[] { "QA1" }, Keys(mAccess.GetFactFormulasByItemCode("Q101")));
            // An item with no formulas reads as an empty collection, not null.
            Assert.Empty(mAccess.GetFactFormulasByItemCode("Q3"));
            Assert.True(mAccess.Contains("QA1"));
            // Contains looks up formula keys, not item codes, so the item Q101 is not found even
            // though it has a formula.
            Assert.False(mAccess.Contains("Q101"));
        }

        [Fact]
        public void UpdateReplacesTheItemsFormulasOnLastLevelItemsOnly()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Update replaces all of Q101's formulas, so QA1 is gone and only these two
                // remain; they read back ordered by target code, so saved[0] is the B1300001 row.
                mAccess.Update("Q101", new FactFormulaCollection { Formula("Q101", "B2300001", "0101", "GETFACT(3)"), Formula("Q101", "B1300001", "0102", "GETFACT(4)") });
                FactFormulaCollection saved = mAccess.GetFactFormulasByItemCode("Q101");
                Assert.Equal(new[] { "B1300001", "B2300001" }, saved.Select(f => f.TargetCode));
                Assert.Equal(new[] { "0102", "GETFACT(4)" }, new[] { saved[0].CaliberCode1, saved[0].Expr });
                Assert.Equal(36, saved[0].PKID.Length);
                // An empty collection clears the item's formulas.
                mAccess.Update("Q102", new FactFormulaCollection());
                Assert.Empty(mAccess.GetFactFormulasByItemCode("Q102"));
            });
            Assert.Equal(new[] { "QA1", "QA2" }, Keys(mAccess.GetFactFormulas()));
            // Q1 is an upper item, not a last-level one, so Update refuses it before writing and
            // throws AppException with this exact message.
            Assert.Equal("只能给末级项目添加公式", Assert.Throws<AppException>(() => mAccess.Update("Q1", new FactFormulaCollection())).Message);
            // Q9 is not an item, and the access does not catch the foreign key violation, so it
            // surfaces as a SqlException naming the constraint.
            Assert.Contains("FK_BG_FactFormula_BG_Item", Assert.Throws<SqlException>(() => mAccess.Update("Q9", new FactFormulaCollection { Formula("Q9", "B2300001", "0101", "1") })).Message);
        }

        [Fact]
        public void DeleteRemovesTheListedFormulasOrNoneWhenAKeyIsMissing()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Keys are passed as one comma-separated string.
                mAccess.Delete("QA1,QA2");
                Assert.Empty(Keys(mAccess.GetFactFormulas()));
            });
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("QA1,QX")).Message);
            Assert.Equal(new[] { "QA1", "QA2" }, Keys(mAccess.GetFactFormulas()));
        }

        [Fact]
        public void DeleteByItemCodeRemovesTheItemsFormulasAndNotesWhenThereWereNone()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.DeleteByItemCode("Q102");
                Assert.Equal(new[] { "QA1" }, Keys(mAccess.GetFactFormulas()));
                // An item with no formulas does not throw; the access instead stores a message
                // that GetErrorMessage returns.
                mAccess.DeleteByItemCode("Q3");
                Assert.Equal("记录不存在或已被他人修改。", mAccess.GetErrorMessage());
            });
        }

        [Fact]
        public void UsageChecksSeeTheItemsFormulasThoseOfUpperItemsAndCalibers()
        {
            Assert.True(mAccess.IsUseItem("Q102"));
            Assert.False(mAccess.IsUseItem("Q3"));
            // Q10201 counts because its upper item Q102 has formula QA2; Q102 does not, because
            // its own upper item has none.
            Assert.True(mAccess.IsHasFormulaForParentItem("Q10201"));
            Assert.False(mAccess.IsHasFormulaForParentItem("Q102"));
            // QA2 uses Project as its second caliber key, so the archive counts as used, and the
            // stored message names the key.
            Assert.True(mAccess.IsArchiveUsed("Project", "项目"));
            Assert.Equal("关键字为Project的档案已经被预算公式引用", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveUsed("QKey", ""));
            // Only P02 is used (by QA2), and the message names that code.
            Assert.True(mAccess.IsArchiveItemsUsed("Project", new ArrayList { "P01", "P02" }));
            Assert.Equal("关键字为Project，档案编码为P02的档案已经被预算公式引用", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveItemsUsed("Organ", new ArrayList { "02" }));
            // A check that finds nothing leaves an empty message, replacing the one set before.
            Assert.Equal("", mAccess.GetErrorMessage());
        }
    }
}
