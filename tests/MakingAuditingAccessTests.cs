/*
 * Exercises the auditing access on the forms seeded for version V01. It covers checking whether
 * listed forms can be audited or un-audited, auditing one form, giving an opinion, cancelling,
 * building batch lists, batch auditing against an expected count, and keeping audit files by save
 * time. Each test shares one transaction wrapper created in the constructor. Tests that write wrap
 * their steps in StandIn.InRolledBackTransaction, so later reads still see the seeded states. When
 * a call fails, the tests compare ShareString with the resource text of the expected reason.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Form states of data_making.sql: V01 MK01/MK02 made at 0101, submitted at 0102; MK01 at 02 and MK03 audited.</summary>
    public class MakingAuditingAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// The access object and InRolledBackTransaction share this one wrapper. Writes made inside
        /// that call are therefore undone, which the assertion after the first block checks.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly MakingAuditingAccess mAccess;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own login, wrapper and
        /// access object while the fixture is shared.
        /// </summary>
        public MakingAuditingAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new MakingAuditingAccess(login, mTrans);
        }

        /// <summary>
        /// The cast expects a string array: element 0 is the state code, 1 the auditing user and 2
        /// the audit time. A form with no row yields null, and the cast passes that null through.
        /// </summary>
        private string[] Info(string form, string organ, bool group = false)
        {
            return (string[])mAccess.GetAuditingInfo("V01", form, organ, group);
        }

        /// <summary>
        /// Keeps the query's row order; callers that need order independence sort the codes
        /// themselves.
        /// </summary>
        private static string[] Codes(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (string)r["cFormCode"]).ToArray();
        }

        [Fact]
        public void FormsAreCheckedAuditedGivenAnOpinionAndTakenBack()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // MK01 and MK02 at 0102 are only submitted (state 2, with no auditor or date), so
                // the check fails. It passes once each listed form is audited. The form list is a
                // quoted, comma-separated literal list.
                Assert.False(mAccess.AuditingCheck("V01", "'MK01','MK02'", "0102"));
                Assert.Equal(BudgetResMgr.GetResString("Making.5012"), mAccess.ShareString);
                Assert.Equal(new[] { "2", "", "" }, Info("MK01", "0102"));

                // Auditing moves a submitted form to state 3 and records the given user and
                // today's date, which the next reads confirm.
                Assert.True(mAccess.DoAuditing("V01", "MK01", "0102", "", "demo"));
                Assert.True(mAccess.DoAuditing("V01", "MK02", "0102", "", "demo"));
                Assert.True(mAccess.AuditingCheck("V01", "'MK01','MK02'", "0102"));
                string[] info = Info("MK01", "0102");
                Assert.Equal("3", info[0]);
                Assert.Equal("demo", info[1]);
                Assert.Equal(DateTime.Now.Date, DateTime.Parse(info[2]).Date);
                Assert.True(mAccess.AuditingIdea("V01", "MK01", "0102", "同意", ""));

                // Cancelling at 02 returns MK01 there to state 2 and clears its auditor and date.
                // The group rows, read with group true, keep their seeded states.
                Assert.True(mAccess.CancelAuditing("V01", "MK01", "02", ""));
                Assert.Equal(new[] { "2", "", "" }, Info("MK01", "02"));
                Assert.Equal(new[] { "2", "carl", "2024-03-07 08:15:00" }, Info("MK01", "01", true));
                Assert.Equal("3", Info("MK02", "01", true)[0]);

                // Auditing a form that is not submitted changes nothing; a missing form has no info.
                Assert.False(mAccess.DoAuditing("V01", "MK01", "0101", "", "demo"));
                Assert.Equal(BudgetResMgr.GetResString("Making.5555"), mAccess.ShareString);
                Assert.Null(mAccess.GetAuditingInfo("V01", "MK09", "0101", false));
            });
            // This runs after the rollback, so reading state 2 shows that the audit done inside
            // the block did not persist.
            Assert.Equal("2", Info("MK01", "0102")[0]);
        }

        [Fact]
        public void CancellingOrGivingAnOpinionNeedsTheFormsState()
        {
            // These calls run outside a rolled-back block because each must fail and change
            // nothing. An opinion is refused for MK01 at 0101, which is only made. A cancel is
            // refused for MK01 at 0102, which is only submitted.
            Assert.False(mAccess.AuditingIdea("V01", "MK01", "0101", "x", ""));
            Assert.False(mAccess.CancelAuditing("V01", "MK01", "0102", ""));
            Assert.Equal(BudgetResMgr.GetResString("Making.5554"), mAccess.ShareString);

            // An audited form (state 3) of the list, for the organ or for every organ, stops the
            // cancel; so does, for an organ, an audited form that organ has no row of.
            Assert.False(mAccess.CancelAuditingCheck("V01", "'MK03'", ""));
            Assert.Equal(BudgetResMgr.GetResString("Making.5006"), mAccess.ShareString);
            Assert.False(mAccess.CancelAuditingCheck("V01", "'MK01'", "03"));
            // MK01 and MK02 at 0101 are only made, so nothing there blocks a cancel.
            Assert.True(mAccess.CancelAuditingCheck("V01", "'MK01','MK02'", "0101"));
            // MK01 at 02 and MK03 are the audited forms of the seed, so the auditing check for
            // both at organ 02 passes.
            Assert.True(mAccess.AuditingCheck("V01", "'MK01','MK03'", "02"));
        }

        [Fact]
        public void BatchListsFollowTheOrganAndTheStates()
        {
            // Organ 01 lists the same two forms as no organ, although their submitted rows are at
            // 0102. Organ 02 has nothing waiting.
            Assert.Equal(new[] { "MK01", "MK02" }, Codes(mAccess.GetBatchAuditingList("V01", null)));
            Assert.Equal(new[] { "MK01", "MK02" }, Codes(mAccess.GetBatchAuditingList("V01", "01")));
            Assert.Empty(Codes(mAccess.GetBatchAuditingList("V01", "02")));

            // The cancel list carries display columns: iState and iSource come back as resource
            // texts, not codes. Codes are sorted before comparing because the row order is not
            // fixed. An empty organ lists the same forms as null.
            DataTable cancel = mAccess.GetBatchCancelAuditingList("V01", null);
            Assert.Equal(new[] { "MK01", "MK03" }, Codes(cancel).OrderBy(c => c));
            DataRow mk03 = cancel.Rows.Cast<DataRow>().Single(r => (string)r["cFormCode"] == "MK03");
            Assert.Equal("资本预算表", mk03["cFormName"]);
            Assert.Equal(BudgetResMgr.GetResString("Making.FormState3"), mk03["iState"]);
            Assert.Equal(BudgetResMgr.GetResString("System.Source.Custom"), mk03["iSource"]);
            Assert.Equal(Codes(cancel).OrderBy(c => c), Codes(mAccess.GetBatchCancelAuditingList("V01", "")).OrderBy(c => c));
            // For organ 02 only MK01 remains; MK03 drops out.
            Assert.Equal(new[] { "MK01" }, Codes(mAccess.GetBatchCancelAuditingList("V01", "02")));
        }

        [Fact]
        public void BatchAuditingAuditsAllTheCountedFormsOrNone()
        {
            // Forms and organs are accepted either bare and comma-separated or as quoted literals.
            // The count is 2 at 0102 and also under 01, and an empty organ counts 0.
            Assert.Equal(2, mAccess.BatchFormCount("V01", "MK01,MK02", "0102"));
            Assert.Equal(2, mAccess.BatchFormCount("V01", "'MK01','MK02'", "'0101','0102'"));
            Assert.Equal(2, mAccess.BatchFormCount("V01", "MK01,MK02", "01"));
            Assert.Equal(0, mAccess.BatchFormCount("V01", "MK01,MK02", ""));

            // The last argument is the expected count. Passing 3 against the 2 forms waiting makes
            // the whole batch fail, and MK01 stays at state 2. Passing 2 audits both forms, after
            // which none remain to count.
            Assert.False(mAccess.BatchAuditing("V01", "MK01,MK02", "0102", "demo", 3));
            Assert.Equal("2", Info("MK01", "0102")[0]);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.True(mAccess.BatchAuditing("V01", "MK01,MK02", "0102", "demo", 2));
                Assert.Equal(new[] { "3", "demo" }, Info("MK02", "0102").Take(2));
                Assert.Equal(0, mAccess.BatchFormCount("V01", "MK01,MK02", "0102"));
            });
        }

        [Fact]
        public void AuditFilesAreKeptPerMomentAndFoundByTheirDate()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Each save is kept as a separate file keyed by its save time. The sleep keeps the
                // two save times distinct.
                Assert.True(mAccess.AuditingFileSave("V01", "MK01", "02", new byte[] { 1, 2 }));
                Thread.Sleep(20);
                Assert.True(mAccess.AuditingFileSave("V01", "MK01", "02", new byte[] { 3 }));
                // Dates are listed newest first: dates[0] loads the second save and dates[1] the
                // first.
                string[] dates = mAccess.BgFormDataFileDate("V01", "MK01", "02").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["dDate"]).ToArray();
                Assert.Equal(2, dates.Length);
                Assert.Equal(new byte[] { 3 }, mAccess.AuditingFileLoad("V01", "MK01", "02", dates[0]));
                Assert.Equal(new byte[] { 1, 2 }, mAccess.AuditingFileLoad("V01", "MK01", "02", dates[1]));
                // A date saved under organ 02 finds nothing under organ 0101, so the load gives
                // null.
                Assert.Null(mAccess.AuditingFileLoad("V01", "MK01", "0101", dates[1]));

                Assert.True(mAccess.BgFormDataFileDel("V01", "MK01", "02", dates[0]));
                Assert.Equal(new[] { dates[1] }, mAccess.BgFormDataFileDate("V01", "MK01", "02").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["dDate"]));
                // An empty date deletes every remaining file of the form at that organ.
                Assert.True(mAccess.BgFormDataFileDel("V01", "MK01", "02", ""));
                Assert.Empty(mAccess.BgFormDataFileDate("V01", "MK01", "02").Tables[0].Rows);
            });
        }
    }
}
