using System;
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Input forms of data_making.sql: V01 not all audited, V02 released, V03 one audited and one
    /// released; the input-change form MK04 is released in V01.
    /// </summary>
    public class MakingReleaseAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly MakingReleaseAccess mAccess;

        public MakingReleaseAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new MakingReleaseAccess(login, mTrans);
        }

        private string[] ExecuteVersions()
        {
            return mAccess.GetExecuteVersion().Rows.Cast<DataRow>().Select(r => (string)r["cVersionCode"]).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void AnAuditedVersionIsCheckedReleasedAndTakenBack()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.True(mAccess.ReleaseCheck("V03", true));
                Assert.Equal(new[] { "V02", "V03" }, ExecuteVersions());
                Assert.True(mAccess.ReleaseBudget("V03", true));
                Assert.True(mAccess.CancelRelease("V02", true));
                Assert.Equal(new[] { "V03" }, ExecuteVersions());
            });
            Assert.Equal(new[] { "V02", "V03" }, ExecuteVersions());

            // Nothing audited to release, nothing released to take back: the call rolls its
            // transaction back (all of it, so it runs outside the test's).
            Assert.False(mAccess.ReleaseBudget("V02", true));
            Assert.Equal(BudgetResMgr.GetResString("Making.5555"), mAccess.ShareString);
            Assert.False(mAccess.CancelRelease("V01", true));
        }

        [Fact]
        public void ReleaseIsRefusedWhileFormsWaitForAuditAndFollowsTheFormType()
        {
            Assert.False(mAccess.ReleaseCheck("V01", true));
            Assert.Equal(BudgetResMgr.GetResString("Making.5001") + "\r\n[0101]收入预算表\r\n[0101]费用预算表\r\n[0102]收入预算表\r\n[0102]费用预算表", mAccess.ShareString);
            Assert.True(mAccess.ReleaseCheck("V01", false));

            mAccess.FormType = BGEnum.FormType.InputChg;
            Assert.Equal(new[] { "V01" }, ExecuteVersions());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.True(mAccess.CancelRelease("V01", false));
                Assert.Empty(ExecuteVersions());
            });
        }
    }
}
