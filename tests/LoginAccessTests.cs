/*
 * Checks the login against the fixture's server and accounts. A successful Login fills the
 * object's LoginData, which holds the system and account connection strings. It also makes
 * GetYearListByAccountID answer for the account that was logged into. Bad credentials make Login
 * return false. An unknown account, or an account that does not hold the year asked for, makes it
 * throw AppException.
 */
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    public class LoginAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;

        public LoginAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
        }

        [Fact]
        public void LoginPointsAtTheAccountDatabaseAndListsTheAccountsYears()
        {
            LoginAccess access = new LoginAccess();
            // Login must succeed first. GetLoginData and GetYearListByAccountID then read the
            // state of this same instance.
            Assert.True(access.Login("BG", "001", "2024", "demo", "secret", "2024-03-01", mStandIn.Server, ""));
            LoginData login = access.GetLoginData();
            Assert.Equal("演示", login.UserName);
            // The account database name is taken out of the connection string and is built from
            // the account code and the year.
            Assert.Equal("UFDATA_001_2024", LoginData.GetAccName(login.AccountDatabaseConnectionString));
            Assert.Equal(mStandIn.Server, LoginData.GetServerName(login.SysDatabaseConnectionString));

            DataTable years = access.GetYearListByAccountID().Tables[0];
            // iYear is read as a short. The years are sorted because the query's order is not what
            // is tested.
            Assert.Equal(new short[] { 2024, 2025 }, years.Rows.Cast<DataRow>().Select(r => (short)r["iYear"]).OrderBy(y => y));
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAndAnAccountWithoutTheYear()
        {
            // Credential failures come back as false.
            Assert.False(new LoginAccess().Login("BG", "001", "2024", "demo", "wrong", "2024-03-01", mStandIn.Server, ""));
            Assert.False(new LoginAccess().Login("BG", "001", "2024", "nobody", "secret", "2024-03-01", mStandIn.Server, ""));
            // Account and year problems are thrown instead of returned as false.
            Assert.Throws<AppException>(() => new LoginAccess().Login("BG", "009", "2024", "demo", "secret", "2024-03-01", mStandIn.Server, ""));
            Assert.Throws<AppException>(() => new LoginAccess().Login("BG", "002", "2025", "demo", "secret", "2024-03-01", mStandIn.Server, ""));
        }
    }
}
