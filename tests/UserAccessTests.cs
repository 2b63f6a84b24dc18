/*
 * Checks UserAccess's user lists against the fixture's users. GetUsers, called with no argument
 * and with code 002, gives different sets, and ann is Admin in one set but not the other.
 * GetAllUsers lists each user once and marks as Admin anyone who is Admin in either set.
 */
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    public class UserAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;

        public UserAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
        }

        private static string[] Describe(UserCollection users)
        {
            // Sorts the lines so that order doesn't matter. A user without an AuthID ends in "|".
            return users.Select(u => u.UserID + "|" + u.UserName + "|" + u.AuthID).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void GetUsersGivesAdministratorsDirectOrThroughAGroupAndTheOthersOnce()
        {
            LoginData login = mStandIn.Login();
            UserAccess access = new UserAccess(login, mStandIn.NewTransaction(login));
            Assert.Equal(new[] { "ann|Ann|Admin", "bob|Bob|", "carl|Carl|", "demo|演示|Admin" }, Describe(access.GetUsers()));
            Assert.Equal(new[] { "ann|Ann|", "dave|Dave|Admin" }, Describe(access.GetUsers("002")));
        }

        [Fact]
        public void GetAllUsersGivesEachUserOnceAndAdministratorsOfAnyAccountAsAdmin()
        {
            LoginData login = mStandIn.Login();
            UserAccess access = new UserAccess(login, mStandIn.NewTransaction(login));
            Assert.Equal(new[] { "ann|Ann|Admin", "bob|Bob|", "carl|Carl|", "dave|Dave|Admin", "demo|演示|Admin" },
                Describe(access.GetAllUsers()));
        }
    }
}
