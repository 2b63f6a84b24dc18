/*
 * Tests AuthAccess on the seeded budget rights: the full list in order, and the rights of a single
 * flow object.
 */
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    public class AuthAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;

        public AuthAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
        }

        private static string[] Describe(AuthCollection auths)
        {
            // Flattens each right to ID, name, parent, order, digit, end-grade flag and flow
            // object so that lists compare as strings.
            return auths.Select(a => a.AuthID + "|" + a.AuthName + "|" + a.SupAuthID + "|" + a.Order + "|" + a.Digit + "|" + a.IsEndGrade + "|" + a.FlowObj).ToArray();
        }

        [Fact]
        public void GetAuthsListsTheRightsInOrderOrThoseOfOneFlowObject()
        {
            LoginData login = mStandIn.Login();
            AuthAccess access = new AuthAccess(login, mStandIn.NewTransaction(login));
            // BG01 is the top right, with no parent and digit 0, and isn't end-grade. Its two
            // children name BG01 as parent.
            Assert.Equal(new[] { "BG01|预算编制||1|0|False|0", "BG0101|录入|BG01|2|1|True|1", "BG0102|审核|BG01|3|2|True|1" }, Describe(access.GetAuths()));
            Assert.Equal(new[] { "BG0101", "BG0102" }, access.GetAuths(1).Select(a => a.AuthID).OrderBy(id => id));
            // An unknown flow object gives an empty list, not an exception.
            Assert.Empty(access.GetAuths(9));
        }
    }
}
