using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Every write runs in a transaction that the test rolls back.</summary>
    public class CalcFlagAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// The same transaction is handed to the access and to InRolledBackTransaction, which is
        /// what makes the access's writes roll back.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly CalcFlagAccess mAccess;

        public CalcFlagAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new CalcFlagAccess(login, mTrans);
        }

        /// <summary>
        /// Renders each flag row as code:name:flag, ordered by organ code, so the assertions do not
        /// depend on the order the rows come back in.
        /// </summary>
        private string Flags(string versionCode)
        {
            return string.Join(",", mAccess.GetCalcFlagList(versionCode).OrderBy(f => f.OrganCode).Select(f => f.OrganCode + ":" + f.OrganName + ":" + f.BeCalced));
        }

        [Fact]
        public void AVersionsUnitsAreMarkedToCalculateThenCalculatedAndAskedAfter()
        {
            // The whole-version answer is kept apart from the unit flags: V01 answers true here
            // although 0102 and 02 list as False below.
            Assert.True(mAccess.IsCalced("V01"));
            // Codes missing from the listing, such as 01 and 09, answer false.
            Assert.False(mAccess.IsCalced("V01", "01"));
            Assert.True(mAccess.IsCalced("V01", "0101"));
            Assert.False(mAccess.IsCalced("V01", "09"));
            Assert.Equal("0101:一分厂:True,0102:二分厂:False,02:销售部:False", Flags("V01"));
            Assert.Equal("V01", mAccess.GetCalcFlagList("V01")[0].VersionCode);
            // An unknown version yields an empty list rather than a null.
            Assert.Empty(mAccess.GetCalcFlagList("V99"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.SetNeedCalcFlag("V02");
                Assert.False(mAccess.IsCalced("V02"));
                Assert.Equal("0101:一分厂:False,0102:二分厂:False,02:销售部:False", Flags("V02"));
                // Marking 01, a code not in the listing, makes 01 answer true but leaves unit 02
                // and the whole version false.
                mAccess.SetCalcSucceed("V02", "01");
                Assert.True(mAccess.IsCalced("V02", "01"));
                Assert.False(mAccess.IsCalced("V02", "02"));
                Assert.False(mAccess.IsCalced("V02"));
                mAccess.SetCalcSucceed("V02");
                Assert.True(mAccess.IsCalced("V02"));
                Assert.Equal("0101:一分厂:True,0102:二分厂:True,02:销售部:True", Flags("V02"));
                // Putting one unit back to be calculated leaves the whole-version answer true, as
                // the next two lines show.
                mAccess.SetNeedCalcFlag("V02", "0102");
                Assert.Equal("0101:一分厂:True,0102:二分厂:False,02:销售部:True", Flags("V02"));
                Assert.True(mAccess.IsCalced("V02"));
            });
            // After the rollback V02 lists all False again, which is its seeded state.
            Assert.Equal("0101:一分厂:False,0102:二分厂:False,02:销售部:False", Flags("V02"));
        }

        [Fact]
        public void AnEmptyUnitMeansTheWholeVersionAndAnEmptyVersionEveryVersion()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.SetCalcSucceed("V02", "");
                Assert.True(mAccess.IsCalced("V02", ""));
                mAccess.SetNeedCalcFlag("V02", "");
                Assert.False(mAccess.IsCalced("V02", ""));
                mAccess.SetCalcSucceed("V03");
                // An empty version with an empty unit resets every version: V01, seeded true, and
                // V03, set just before, both answer false.
                mAccess.SetNeedCalcFlag("", "");
                Assert.False(mAccess.IsCalced("V01"));
                Assert.False(mAccess.IsCalced("V03"));
                Assert.Equal("0101:一分厂:False,0102:二分厂:False,02:销售部:False", Flags("V01"));
            });
        }
    }
}
