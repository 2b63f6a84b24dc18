/*
 * Checks SynExprAccess, which reads, updates and deletes template expressions by template code and
 * by ID. Writes run in a rolled-back transaction, and the last check shows that the seeded S1
 * expressions return afterwards.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Every write runs in a transaction that the test rolls back, or fails and keeps nothing.</summary>
    public class SynExprAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// ID of S1's seeded expression at column 2, row 3.
        /// </summary>
        private const string First = "11111111-1111-1111-1111-111111111111";
        private readonly TransactionWrapper mTrans;
        private readonly SynExprAccess mAccess;

        public SynExprAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new SynExprAccess(login, mTrans);
        }

        private string Formulas(string synCode)
        {
            return string.Join(",", mAccess.GetSynExprs(synCode).OrderBy(e => e.Row).ThenBy(e => e.Col).Select(e => e.Col + ":" + e.Row + ":" + e.Expr));
        }

        [Fact]
        public void ATemplatesFormulasAreReadAddedChangedAndDeleted()
        {
            // With no argument every expression is read: S1's two, then S2's one.
            Assert.Equal(new[] { "S1", "S1", "S2" }, mAccess.GetSynExprs().Select(e => e.SynCode));
            Assert.Equal("2:3:A1+B1,2:4:A2+B2", Formulas("S1"));
            SynExpr first = mAccess.GetSynExpr(First);
            // IDs are compared without regard to case.
            Assert.Equal(First, first.ID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("A1+B1", first.Expr);
            Assert.NotEqual("", first.Stamp);
            Assert.True(mAccess.Contains(First));
            Assert.False(mAccess.Contains("99999999-9999-9999-9999-999999999999"));
            // An unknown ID gives null rather than throwing.
            Assert.Null(mAccess.GetSynExpr("99999999-9999-9999-9999-999999999999"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                first.Expr = "A1*2";
                first.Row = 5;
                // One changed expression that carries its ID and stamp, and one new expression
                // without an ID.
                SynExprCollection changes = new SynExprCollection { first, new SynExpr { SynCode = "S1", Col = 1, Row = 1, Expr = "Z9" } };
                mAccess.Update(changes);
                // The changed expression moved from row 3 to row 5, the new one was added and the
                // other S1 row was kept.
                Assert.Equal("1:1:Z9,2:4:A2+B2,2:5:A1*2", Formulas("S1"));
                mAccess.Delete("S1");
                Assert.Equal("", Formulas("S1"));
                // Deleting S1 leaves S2's expression in place.
                Assert.Equal("1:1:C1", Formulas("S2"));
            });
            Assert.Equal("2:3:A1+B1,2:4:A2+B2", Formulas("S1"));
        }
    }
}
