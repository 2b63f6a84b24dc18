/*
 * Checks SynAccess, which saves and reads summary styles together with their expressions.
 * SynStyleAccess covers the styles alone and SynExprAccess the expressions. All three share one
 * TransactionWrapper, so writes made in InRolledBackTransaction are seen by the reads in the same
 * job and are undone afterwards. Describe flattens a style into one string, so a single comparison
 * checks every stored column.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// The summary styles SY1 and SY2 of data_authset.sql. Every write runs in a transaction that the
    /// test rolls back, or fails and keeps nothing.
    /// </summary>
    public class SynAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly SynAccess mAccess;
        private readonly SynStyleAccess mStyles;
        private readonly SynExprAccess mExprs;

        public SynAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new SynAccess(login, mTrans);
            mStyles = new SynStyleAccess(login, mTrans);
            mExprs = new SynExprAccess(login, mTrans);
        }

        /// <summary>
        /// Field order: code, name, Season, Month, Audit, UnitCol, UnitRow, then the file as
        /// hyphenated hex, or "-" when it is null. For example, the bytes {7, 8} become "07-08".
        /// </summary>
        private static string Describe(SynStyle s)
        {
            return s.SynCode + "|" + s.SynName + "|" + s.Season + "|" + s.Month + "|" + s.Audit + "|" + s.UnitCol + "|" + s.UnitRow + "|" + (s.File == null ? "-" : BitConverter.ToString(s.File));
        }

        private static string Formulas(SynExprCollection exprs)
        {
            // Sorts by row and then column and writes each expression as col:row:expr. SY3's
            // (2,1,B1+B2) and (1,1,C1) thus become "1:1:C1,2:1:B1+B2", whatever order the read
            // gives.
            return string.Join(",", exprs.OrderBy(e => e.Row).ThenBy(e => e.Col).Select(e => e.Col + ":" + e.Row + ":" + e.Expr));
        }

        private static SynExpr Expr(string synCode, int col, int row, string expr)
        {
            return new SynExpr { SynCode = synCode, Col = col, Row = row, Expr = expr };
        }

        [Fact]
        public void SaveWritesNewAndChangedStylesWithTheirExpressions()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Read first so the style carries its current stamp into the update.
                SynStyle sy2 = mAccess.GetSynStyle("SY2");
                sy2.SynName = "季度";
                sy2.Audit = true;
                sy2.File = new byte[] { 9 };
                sy2.ExprCollection = new SynExprCollection { Expr("SY2", 1, 2, "A1") };
                SynStyle sy3 = new SynStyle { SynCode = "SY3", SynName = "新样式", Month = true, UnitCol = 4, UnitRow = 5, File = new byte[] { 7, 8 } };
                sy3.ExprCollection = new SynExprCollection { Expr("SY3", 2, 1, "B1+B2"), Expr("SY3", 1, 1, "C1") };
                // One call saves a changed stored style and a new one, each with its expressions.
                Assert.True(mAccess.Update(new SynStyleCollection { sy2, sy3 }));

                SynStyle stored = mAccess.GetSynStyle("SY2");
                // Season stays True as loaded, while the name, Audit and the file take the new
                // values.
                Assert.Equal("SY2|季度|True|False|True|1|1|09", Describe(stored));
                // Only the expression given remains, so the style's expressions were replaced.
                Assert.Equal("1:2:A1", Formulas(stored.ExprCollection));
                stored = mAccess.GetSynStyle("SY3");
                Assert.Equal("SY3|新样式|False|True|False|4|5|07-08", Describe(stored));
                Assert.Equal("1:1:C1,2:1:B1+B2", Formulas(stored.ExprCollection));

                // A style read from the list has no file: saving it keeps the stored one; a new style may have none.
                SynStyle listed = mAccess.SelectAll().First();
                listed.SynName = "月度";
                // Saves styles without their expressions. The listed style has a null file, and
                // SY4 is new and has none.
                mStyles.Update(new SynStyleCollection { listed, new SynStyle { SynCode = "SY4", SynName = "无文件" } });
                mStyles.UpdateMast(new SynStyleCollection { new SynStyle { SynCode = "SY5", SynName = "无文件" } });
                // SY1's file 01-02 survives although the style saved had no file.
                Assert.Equal("SY1|月度|False|True|True|2|3|01-02", Describe(mAccess.GetSynStyle("SY1")));
                Assert.Equal("SY4|无文件|False|False|False|0|0|-", Describe(mAccess.GetSynStyle("SY4")));
                Assert.NotNull(mAccess.GetSynStyle("SY5"));
            });
            // After the rollback the new style SY3 is gone.
            Assert.Null(mAccess.GetSynStyle("SY3"));
        }

        [Fact]
        public void ReadGivesAStyleWithItsFileAndExpressionsOrNullAndTheListWithoutFiles()
        {
            SynStyle sy1 = mAccess.GetSynStyle("SY1");
            Assert.Equal("SY1|月度汇总|False|True|True|2|3|01-02", Describe(sy1));
            Assert.NotEqual("", sy1.Stamp);
            // SY1 has no expressions in the data, and it gets an empty collection rather than
            // null.
            Assert.Empty(sy1.ExprCollection);
            Assert.Null(mAccess.GetSynStyle("SY9"));
            Assert.True(mStyles.Contains("SY2"));
            Assert.False(mStyles.Contains("SY9"));
            // The list gives every style without its file, shown as "-", ordered SY1 then SY2.
            Assert.Equal(new[] { "SY1|月度汇总|False|True|True|2|3|-", "SY2|季度汇总|True|False|False|1|1|-" }, mAccess.SelectAll().Select(Describe));
        }

        [Fact]
        public void DeleteRemovesAStyleWithItsExpressions()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Both styles get an expression, so the delete can be seen to leave SY2's alone.
                mExprs.Update(new SynExprCollection { Expr("SY1", 1, 1, "A1"), Expr("SY2", 1, 1, "A2") });
                Assert.True(mAccess.Delete("SY1"));
                Assert.Null(mAccess.GetSynStyle("SY1"));
                Assert.Empty(mExprs.GetSynExprs("SY1"));
                Assert.Equal("1:1:A2", Formulas(mAccess.GetSynStyle("SY2").ExprCollection));
                // Deleting a code that doesn't exist still returns true.
                Assert.True(mAccess.Delete("SY9"));
            });
        }

        [Fact]
        public void TheAuditListHoldsOnlyAuditedStyles()
        {
            // Only SY1 has Audit set, and the list again comes without files.
            Assert.Equal(new[] { "SY1|月度汇总|False|True|True|2|3|-" }, mStyles.GetSynStylesForAudit().Select(Describe));
        }

        [Fact]
        public void ASaveWithAStaleStampOrATakenCodeFailsAndKeepsNothing()
        {
            SynStyle sy1 = mAccess.GetSynStyle("SY1");
            // A stamp that doesn't match the stored one makes the update fail with
            // "System.Err.Update". Because this runs outside a rolled-back block, the expression
            // set here must not be kept, which the check on SY1's expressions below confirms.
            sy1.Stamp = "1.0000";
            sy1.SynName = "changed";
            sy1.ExprCollection = new SynExprCollection { Expr("SY1", 1, 1, "A1") };
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.Update(new SynStyleCollection { sy1 })).Message);
            // SY2 already exists, so inserting it again fails with "System.Err.Insert".
            SynStyle again = new SynStyle { SynCode = "SY2", SynName = "again", File = new byte[0] };
            Assert.Equal("System.Err.Insert", Assert.Throws<AppException>(() => mStyles.Update(new SynStyleCollection { again })).Message);
            SynStyle formCode = new SynStyle { SynCode = "AS1", SynName = "form", File = new byte[0] };
            formCode.ExprCollection = new SynExprCollection { Expr("AS1", 1, 1, "A1") };
            // The insert of AS1 fails, and the check below shows that its expression isn't kept
            // either.
            Assert.Equal("System.Err.Insert", Assert.Throws<AppException>(() => mAccess.Update(new SynStyleCollection { formCode })).Message);
            Assert.Empty(mExprs.GetSynExprs("SY1"));
            Assert.Empty(mExprs.GetSynExprs("AS1"));
            // SY1's stored name is unchanged after the failed update.
            Assert.Equal("月度汇总", mAccess.GetSynStyle("SY1").SynName);
        }

        [Fact]
        public void UpdateMastKeepsAuditUnitsAndFileOfAStoredStyleAndAddsAStyleGoneSinceRead()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SynStyle sy1 = mAccess.GetSynStyle("SY1");
                sy1.SynName = "改名";
                sy1.Season = true;
                sy1.Audit = false;
                sy1.UnitCol = 9;
                // UpdateMast changes the name and Season but, as the read below shows, keeps the
                // stored Audit (True), UnitCol (2) and file (01-02).
                sy1.File = null;
                // SY4 isn't stored. UpdateMast inserts it with the Audit, UnitRow and file given
                // here and clears its stamp to "".
                SynStyle gone = new SynStyle { SynCode = "SY4", SynName = "gone", Stamp = "5.0000", Audit = true, UnitRow = 6, File = new byte[] { 4 } };
                Assert.True(mAccess.UpdateMast(new SynStyleCollection { sy1, gone }));
                Assert.Equal("SY1|改名|True|True|True|2|3|01-02", Describe(mAccess.GetSynStyle("SY1")));
                Assert.Equal("SY4|gone|False|False|True|0|6|04", Describe(mAccess.GetSynStyle("SY4")));
                Assert.Equal("", gone.Stamp);
            });
        }
    }
}
