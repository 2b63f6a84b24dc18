/*
 * Checks CtrlContradistinguish_DetailAccess, which stores pairs of a control archive code and a
 * budget archive code under an ID. The first test reads the pairs by ID, by budget code and by
 * control code, then updates and deletes them inside a rolled back transaction. The second test
 * runs an Update without that wrapper and shows that a failing row leaves nothing of the batch
 * behind. Pairs turns results into sorted "control>budget" strings so that sets can be compared.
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
    public class CtrlContradistinguish_DetailAccessTests : IClassFixture<StandIn>
    {
        private const string D1 = "c7a10000-0000-0000-0000-0000000000d1";
        private const string D2 = "c7a10000-0000-0000-0000-0000000000d2";
        private const string D3 = "c7a10000-0000-0000-0000-0000000000d3";
        private readonly TransactionWrapper mTrans;
        private readonly CtrlContradistinguish_DetailAccess mAccess;

        public CtrlContradistinguish_DetailAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new CtrlContradistinguish_DetailAccess(login, mTrans);
        }

        /// <summary>
        /// For example, a pair of C100 and B1 becomes "C100&gt;B1"; sorting makes the result
        /// independent of the order of the rows.
        /// </summary>
        private static string[] Pairs(CtrlContradistinguish_DetailCollection details)
        {
            return details.Select(d => d.CtrlArchiveCode + ">" + d.BudgetArchiveCode).OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// Turns a params array into the collection type that Update takes.
        /// </summary>
        private static CtrlContradistinguish_DetailCollection Details(params CtrlContradistinguish_Detail[] details)
        {
            CtrlContradistinguish_DetailCollection c = new CtrlContradistinguish_DetailCollection();
            foreach (CtrlContradistinguish_Detail d in details)
                c.Add(d);
            return c;
        }

        [Fact]
        public void PairsAreReadByBudgetAndByControlCodeUpdatedAndDeleted()
        {
            // D1 holds three seeded pairs: two under B1 and one under B2.
            Assert.Equal(new[] { "C100>B1", "C200>B1", "C300>B2" }, Pairs(mAccess.GetCtrlContradistinguish_Details(D1)));
            Assert.Equal(new[] { "C100>B1", "C200>B1" }, Pairs(mAccess.GetCtrlContradistinguish_DetailByBudgetArchiveCode(D1, "B1")));
            // D2 has no pair under B1, so the lookup gives an empty collection.
            Assert.Empty(mAccess.GetCtrlContradistinguish_DetailByBudgetArchiveCode(D2, "B1"));
            CtrlContradistinguish_Detail c300 = mAccess.GetCtrlContradistinguish_DetailByCtrlArchiveCode(D1, "C300");
            // The single lookup by control code returns the row with its own ID and budget code.
            Assert.Equal(new[] { D1, "B2" }, new[] { c300.ID, c300.BudgetArchiveCode });
            Assert.NotEqual("", c300.Stamp);
            // An unknown control code gives null, not an empty object.
            Assert.Null(mAccess.GetCtrlContradistinguish_DetailByCtrlArchiveCode(D1, "C999"));
            Assert.True(mAccess.Contains(D2));
            Assert.False(mAccess.Contains(D3));

            CtrlContradistinguish_Detail d2 = mAccess.GetCtrlContradistinguish_Details(D2)[0];
            d2.CtrlArchiveCode = "C101";
            d2.BudgetArchiveCode = "B4";
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // One batch changes D2's stored pair and inserts a pair under a new ID, D3, with
                // an empty Stamp.
                mAccess.Update(Details(d2, new CtrlContradistinguish_Detail { ID = D3, CtrlArchiveCode = "C500", BudgetArchiveCode = "B5", Stamp = "" }));
                // D2 now holds only the changed pair, so Update rewrites the ID's pairs instead of
                // adding to them.
                Assert.Equal(new[] { "C101>B4" }, Pairs(mAccess.GetCtrlContradistinguish_Details(D2)));
                Assert.Equal(new[] { "C500>B5" }, Pairs(mAccess.GetCtrlContradistinguish_Details(D3)));
                // Delete by ID removes all three of D1's pairs.
                mAccess.Delete(D1);
                Assert.False(mAccess.Contains(D1));
            });
            Assert.Equal(3, mAccess.GetCtrlContradistinguish_Details(D1).Count);
        }

        [Fact]
        public void AnUpdateSetsEveryPairOfTheIdSoThatAFailingRowUndoesTheBatch()
        {
            CtrlContradistinguish_Detail c100 = mAccess.GetCtrlContradistinguish_DetailByCtrlArchiveCode(D1, "C100");
            // The new D3 pair comes first and the stored C100 row of D1 second. The second row
            // raises a SqlException, and because this Update is not wrapped in a rolled back
            // block, the assertions below show that the access itself undid the D3 insert.
            Assert.Throws<SqlException>(() => mAccess.Update(Details(new CtrlContradistinguish_Detail { ID = D3, CtrlArchiveCode = "C500", BudgetArchiveCode = "B5", Stamp = "" }, c100)));
            Assert.False(mAccess.Contains(D3));
            // D1 keeps its three pairs after the failed batch.
            Assert.Equal(3, mAccess.GetCtrlContradistinguish_Details(D1).Count);
        }
    }
}
