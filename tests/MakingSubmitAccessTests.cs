/*
 * Exercises the submit and take-back path of MakingSubmitAccess for version V01. A
 * MakingAuditingAccess on the same transaction reads back the state each step leaves. Every write
 * runs inside StandIn.InRolledBackTransaction, so each test ends with the seeded states, and the
 * assertions after a block depend on that.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;
using Xunit;

namespace Budget.Tests
{
    /// <summary>V01 of data_making.sql: MK01 and MK02 made at 0101 and submitted at 0102; MK01 feeds MK02's target.</summary>
    public class MakingSubmitAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// A single transaction is shared by both accesses, so reads through mStates see the
        /// submits and take-backs that have not been committed.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly MakingSubmitAccess mAccess;
        private readonly MakingAuditingAccess mStates;

        public MakingSubmitAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new MakingSubmitAccess(login, mTrans);
            mStates = new MakingAuditingAccess(login, mTrans);
        }

        /// <summary>
        /// Returns the first element of the array GetAuditingInfo gives for version V01, a form and
        /// an organ. The tests below read it as "2" after a submit and "1" after a take-back.
        /// </summary>
        private string State(string form, string organ)
        {
            return ((string[])mStates.GetAuditingInfo("V01", form, organ, false))[0];
        }

        [Fact]
        public void MadeFormsAreListedCheckedSubmittedAndTakenBack()
        {
            // The list comes back untyped and unordered, so it is cast and sorted before
            // comparing. An organ code with no made forms gives an empty list.
            Assert.Equal(new[] { "MK01", "MK02" }, mAccess.GetFormCodeListForBatchSubmit("0101").Cast<string>().OrderBy(c => c));
            Assert.Empty(mAccess.GetFormCodeListForBatchSubmit("09"));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Form codes go in as one quoted, comma-separated string. The check passes while
                // neither form is submitted and fails once both are, leaving the reason in
                // ShareString.
                Assert.True(mAccess.CancelSubmitCheck("V01", "'MK01','MK02'", "0101"));
                Assert.True(mAccess.SubmitBudget("V01", "MK01", "0101", "", "bob"));
                Assert.True(mAccess.SubmitBudget("V01", "MK02", "0101", "", "bob"));
                Assert.Equal("2", State("MK02", "0101"));
                Assert.False(mAccess.CancelSubmitCheck("V01", "'MK01','MK02'", "0101"));
                Assert.Equal(BudgetResMgr.GetResString("Making.5006"), mAccess.ShareString);
                Assert.True(mAccess.CancelSubmit("V01", "MK01", "0101", ""));
                Assert.Equal("1", State("MK01", "0101"));

                // A form that is not made cannot be submitted, nor one not submitted be taken back.
                Assert.False(mAccess.SubmitBudget("V01", "MK02", "0101", "", "bob"));
                // Two resource messages joined by a newline, so ShareString can carry more than
                // one reason for a single refusal.
                Assert.Equal(BudgetResMgr.GetResString("Making.5554") + "\n" + BudgetResMgr.GetResString("Making.5612"), mAccess.ShareString);
                Assert.False(mAccess.CancelSubmit("V01", "MK01", "0101", ""));
                Assert.Equal(BudgetResMgr.GetResString("Making.5554"), mAccess.ShareString);
            });
            // After the rollback MK02 is back at state 1, which shows the submit in the block
            // never reached the stored data.
            Assert.Equal("1", State("MK02", "0101"));
        }

        [Fact]
        public void FormsSharingAnInputTargetAreFoundBothWays()
        {
            // Each call returns, as a quoted list, the listed forms that share an input target
            // with the given form in the other direction. A space after the comma does not stop
            // the match, and no match gives an empty string.
            Assert.Equal("'MK01'", mAccess.SubmitCheckForInput("V01", "MK02", "'MK01','MK03'"));
            Assert.Equal("'MK02'", mAccess.CancelSubmitCheckForInput("V01", "MK01", "'MK02', 'MK03'"));
            Assert.Equal("", mAccess.SubmitCheckForInput("V01", "MK01", "'MK02'"));
            // Every organ's rows count when no organ is given.
            Assert.False(mAccess.CancelSubmitCheck("V01", "'MK01'", ""));
        }
    }
}
