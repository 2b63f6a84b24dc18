/*
 * Checks RefFormulaAccess against the reference-formula rows that the test data loads. The tests
 * read those rows all at once, by item and by form; replace and delete them; and ask whether an
 * item or a caliber key and code is used. The access object and the tests share one
 * TransactionWrapper. Writes inside InRolledBackTransaction are therefore seen by reads in the
 * same job and are undone when the job ends. Calls expected to fail run outside that block, so the
 * reads after them show that a failing call keeps nothing.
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
    /// <summary>The reference figures' formulas of data_item.sql (QR1 on item Q102, QR2 on Q101).</summary>
    public class RefFormulaAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Shared with mAccess, so when InRolledBackTransaction opens and begins on it, the access
        /// calls in the job run in that transaction.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly RefFormulaAccess mAccess;

        public RefFormulaAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new RefFormulaAccess(login, mTrans);
        }

        /// <summary>
        /// Keeps only formulas whose item code starts with "Q", so other rows in the database don't
        /// disturb the comparisons. It keeps the order the access returns, so the assertions check
        /// order too (QR2 before QR1).
        /// </summary>
        private static string[] Keys(RefFormulaCollection formulas)
        {
            return formulas.Where(f => f.ItemCode.StartsWith("Q")).Select(f => f.PKID).ToArray();
        }

        /// <summary>
        /// Sets only the first caliber, with key "Organ", and gives empty strings to the other two.
        /// PKID and Stamp stay unset, so Update has to assign the key.
        /// </summary>
        private static RefFormula Formula(string item, string target, string organ, string expr)
        {
            return new RefFormula { ItemCode = item, TargetCode = target, CaliberKey1 = "Organ", CaliberCode1 = organ, CaliberKey2 = "", CaliberCode2 = "", CaliberKey3 = "", CaliberCode3 = "", Expr = expr };
        }

        [Fact]
        public void GetRefFormulasReadAllOrByItemAndNoneByForm()
        {
            RefFormulaCollection all = mAccess.GetRefFormulas();
            // The two seeded formulas come back with QR2 first, and the order is asserted exactly.
            Assert.Equal(new[] { "QR2", "QR1" }, Keys(all));
            RefFormula qr1 = all.Single(f => f.PKID == "QR1");
            // All nine fields are compared as one array, so a failure shows which position
            // differs.
            Assert.Equal(new[] { "Q102", "L1300001", "Project", "P02", "", "", "", "", "GETREF(1)" },
                new[] { qr1.ItemCode, qr1.TargetCode, qr1.CaliberKey1, qr1.CaliberCode1, qr1.CaliberKey2, qr1.CaliberCode2, qr1.CaliberKey3, qr1.CaliberCode3, qr1.Expr });
            Assert.NotEqual("", qr1.Stamp);
            Assert.Equal(new[] { "QR2" }, Keys(mAccess.GetRefFormulasByItemCode("Q101")));
            // An item without formulas gives an empty collection rather than null.
            Assert.Empty(mAccess.GetRefFormulasByItemCode("Q3"));
            Assert.Empty(mAccess.GetRefFormulasByFormCode("QF1"));
            Assert.True(mAccess.Contains("QR1"));
            // Contains looks up formula keys, not item codes: Q101 has a formula, yet the answer
            // is false.
            Assert.False(mAccess.Contains("Q101"));
        }

        [Fact]
        public void UpdateReplacesTheItemsFormulasOnLastLevelItemsOnly()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The formulas are passed with B2300001 first, but the read below gives B1300001
                // first, so saved[0] is the second formula given.
                mAccess.Update("Q101", new RefFormulaCollection { Formula("Q101", "B2300001", "0101", "GETREF(3)"), Formula("Q101", "B1300001", "0102", "GETREF(4)") });
                RefFormulaCollection saved = mAccess.GetRefFormulasByItemCode("Q101");
                // Only the two new targets are read back, so Update dropped QR2, the item's
                // earlier formula, rather than adding to it.
                Assert.Equal(new[] { "B1300001", "B2300001" }, saved.Select(f => f.TargetCode));
                Assert.Equal(new[] { "0102", "GETREF(4)" }, new[] { saved[0].CaliberCode1, saved[0].Expr });
                // A new key is 36 characters long, the length of a GUID written with hyphens.
                Assert.Equal(36, saved[0].PKID.Length);
                // An empty collection clears all of the item's formulas.
                mAccess.Update("Q102", new RefFormulaCollection());
                Assert.Empty(mAccess.GetRefFormulasByItemCode("Q102"));
            });
            // After the rollback, both seeded formulas are back in their order.
            Assert.Equal(new[] { "QR2", "QR1" }, Keys(mAccess.GetRefFormulas()));
            // Q1 is refused with this AppException message before anything is written.
            Assert.Equal("只能给末级项目添加公式", Assert.Throws<AppException>(() => mAccess.Update("Q1", new RefFormulaCollection())).Message);
            // For Q9 the database's foreign key rejects the row, and the SqlException reaches the
            // caller with the constraint name in its message.
            Assert.Contains("FK_BG_RefFormula_BG_Item", Assert.Throws<SqlException>(() => mAccess.Update("Q9", new RefFormulaCollection { Formula("Q9", "L1300001", "0101", "1") })).Message);
        }

        [Fact]
        public void DeleteRemovesTheListedFormulasOrNoneWhenAKeyIsMissing()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Keys are passed as one comma-separated string.
                mAccess.Delete("QR1,QR2");
                Assert.Empty(Keys(mAccess.GetRefFormulas()));
            });
            // One missing key (QX) fails the whole call with "System.Err.Delete", and the next
            // line shows that QR1 was kept as well.
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("QR1,QX")).Message);
            Assert.Equal(new[] { "QR2", "QR1" }, Keys(mAccess.GetRefFormulas()));
        }

        [Fact]
        public void DeleteByItemCodeRemovesTheItemsFormulasAndNotesWhenThereWereNone()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.DeleteByItemCode("Q102");
                Assert.Equal(new[] { "QR2" }, Keys(mAccess.GetRefFormulas()));
                // An item without formulas doesn't throw; the outcome is left for GetErrorMessage
                // to report.
                mAccess.DeleteByItemCode("Q3");
                Assert.Equal("记录不存在或已被他人修改。", mAccess.GetErrorMessage());
            });
        }

        [Fact]
        public void UsageChecksSeeTheItemsFormulasThoseOfUpperItemsAndCalibers()
        {
            Assert.True(mAccess.IsUseItem("Q102"));
            Assert.False(mAccess.IsUseItem("Q3"));
            // Q10201 counts because its upper item Q102 has QR1. Q102 itself is false although it
            // holds a formula, since only formulas on upper items count.
            Assert.True(mAccess.IsHasFormulaForParentItem("Q10201"));
            Assert.False(mAccess.IsHasFormulaForParentItem("Q102"));
            // The message names the key but not the second argument.
            Assert.True(mAccess.IsArchiveUsed("Project", "项目"));
            Assert.Equal("关键字为Project的档案已经被预算公式引用", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveUsed("QKey", ""));
            // P01 has no formula and P02 has QR1, so the message names the code that was found.
            Assert.True(mAccess.IsArchiveItemsUsed("Project", new ArrayList { "P01", "P02" }));
            Assert.Equal("关键字为Project，档案编码为P02的档案已经被预算公式引用", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveItemsUsed("Organ", new ArrayList { "0102" }));
            // A false answer leaves the error message empty rather than keeping the previous one.
            Assert.Equal("", mAccess.GetErrorMessage());
        }
    }
}
