/*
 * Exercises GroupFormOrganAccess on pairs of group form and organisation code. GetOrgans reads the
 * organisation codes of one form. Update replaces the stored pairs with the given collection, and
 * UpdatePart replaces only the related codes of the same form. Writes run in rolled-back
 * transactions on the constructor's transaction.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>The organizations group forms apply to; writes are rolled back.</summary>
    public class GroupFormOrganAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly GroupFormOrganAccess mAccess;

        public GroupFormOrganAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new GroupFormOrganAccess(login, mTrans);
        }

        private static FormOrgan Pair(string pkid, string form, string organ)
        {
            return new FormOrgan { PKID = pkid, FormCode = form, OrganCode = organ };
        }

        [Fact]
        public void UpdateReplacesEveryPairAndGetOrgansReadsAFormsOrganizations()
        {
            // In the seed, G01 has the codes 01, 0101 and 02; an empty form code gives none.
            Assert.Equal(new object[] { "01", "0101", "02" }, mAccess.GetOrgans("G01").Cast<object>().OrderBy(o => o));
            Assert.Empty(mAccess.GetOrgans(""));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.Update(new FormOrganCollection { Pair("N1", "G01", "03"), Pair("N2", "G03", "01") });
                Assert.Equal(new[] { "N1:G01:03", "N2:G03:01" }, mAccess.GetFormOrgans().Select(p => p.PKID + ":" + p.FormCode + ":" + p.OrganCode).OrderBy(p => p));
                // After delete, GetFormOrgans returns an empty collection.
                mAccess.delete();
                Assert.Empty(mAccess.GetFormOrgans());
            });
        }

        [Fact]
        public void UpdatePartReplacesTheOrganizationsAboveAndBelowTheGivenOnesOfTheSameForm()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // 01 is a prefix of both new codes, and 0101 starts with 010, so both are
                // replaced. 02 is related to neither and stays, and G02's own 01 is untouched.
                mAccess.UpdatePart(new FormOrganCollection { Pair("N1", "G01", "0102"), Pair("N2", "G01", "010") });
                Assert.Equal(new object[] { "010", "0102", "02" }, mAccess.GetOrgans("G01").Cast<object>().OrderBy(o => o));
                Assert.Equal(new object[] { "01" }, mAccess.GetOrgans("G02").Cast<object>());
            });
        }
    }
}
