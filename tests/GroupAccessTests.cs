/*
 * Checks GroupAccess.GetGroups against seeded groups, with and without an account code, using a
 * login and transaction from the shared StandIn fixture. Each returned group is flattened to one
 * string, so the order of the result is part of the check.
 */
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    public class GroupAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;

        public GroupAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
        }

        /// <summary>
        /// Joins GroupID, GroupName and AuthID with bars, so an empty AuthID leaves a trailing bar,
        /// as in "G02|编制组|".
        /// </summary>
        private static string[] Describe(GroupCollection groups)
        {
            return groups.Select(g => g.GroupID + "|" + g.GroupName + "|" + g.AuthID).ToArray();
        }

        [Fact]
        public void GetGroupsListsTheGroupsWithRightsInTheLoginsAccountOrAnother()
        {
            LoginData login = mStandIn.Login();
            GroupAccess access = new GroupAccess(login, mStandIn.NewTransaction(login));
            Assert.Equal(new[] { "G01|预算管理组|Admin", "G02|编制组|" }, Describe(access.GetGroups()));
            Assert.Equal(new[] { "G03|Readers|" }, Describe(access.GetGroups("002")));
        }
    }
}
