/*
 * Rights can be read by key, by user or group, and as the forms and organizations a user may use.
 * Update replaces all of one user's rows, Delete removes one row unless rows depend on it, and
 * rights strings from several sources are merged position by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
	/// <summary>The authorizations A2U* of bob, carl and carl's group G02 (data_auth2.sql); writes are rolled back.</summary>
	public class UserAuthAccessTests : IClassFixture<StandIn>
	{
		private readonly StandIn mStandIn;
		private readonly LoginData mLogin;
		private readonly TransactionWrapper mTrans;
		private readonly UserAuthAccess mAccess;

		public UserAuthAccessTests(StandIn standIn)
		{
			mStandIn = standIn;
			mLogin = standIn.Login();
			mTrans = standIn.NewTransaction(mLogin);
			mAccess = new UserAuthAccess(mLogin, mTrans);
		}

		private static string[] Mine(IEnumerable<UserAuth> auths)
		{
			// Filters by UID prefix and keeps the returned order, so callers also check ordering.
			return auths.Where(a => a.UID.StartsWith("A2U")).Select(a => a.UID).ToArray();
		}

		private static string[] Mine(IEnumerable items, Func<object, string> code)
		{
			// Works on non-generic collections via a code selector, then filters on the A2 prefix
			// and sorts.
			return items.Cast<object>().Select(code).Where(c => c.StartsWith("A2")).OrderBy(c => c).ToArray();
		}

		private static UserAuth NewAuth(string user, bool group, string form, string dept, string auth)
		{
			return new UserAuth { UserID = user, IsGroup = group, FormCode = form, DeptCode = dept, Auth = auth };
		}

		[Fact]
		public void AuthorizationsAreReadByKeyAllTogetherAndByUserInEitherOrder()
		{
			// A2U11 comes before A2U2, so the rows are returned in ordinal string order of UID.
			Assert.Equal(new[] { "A2U1", "A2U11", "A2U2", "A2U3", "A2U4" }, Mine(mAccess.GetUserAuths()));
			UserAuth a2u2 = mAccess.GetUserAuth("A2U2");
			Assert.Equal("G02|True|A2F1|A20101|0011", a2u2.UserID + "|" + a2u2.IsGroup + "|" + a2u2.FormCode + "|" + a2u2.DeptCode + "|" + a2u2.Auth);
			Assert.NotEmpty(a2u2.Stamp);
			Assert.Null(mAccess.GetUserAuth("A2U9"));
			Assert.True(mAccess.Contains("A2U4"));
			Assert.False(mAccess.Contains("A2U9"));

			// The group flag is passed as the text "False" or "True".
			Assert.Equal(new[] { "A2U3", "A2U4" }, Mine(mAccess.GetUserAuthsByUser("carl", "False")));
			// Ordering by department reverses the default order of carl's two rows.
			Assert.Equal(new[] { "A2U4", "A2U3" }, Mine(mAccess.GetUserAuthsByUser("carl", "False", BGEnum.AuthOrder.Dept)));
			Assert.Equal(new[] { "A2U2" }, Mine(mAccess.GetUserAuthsByUser("G02", "True")));
			// Under the non-group flag, G02 has no rows.
			Assert.Empty(Mine(mAccess.GetUserAuthsByUser("G02", "False")));
		}

		[Fact]
		public void UpdateReplacesTheAuthorizationsOfOneUser()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				UserAuthCollection auths = new UserAuthCollection { NewAuth("carl", false, "A2F2", "A202", "0001"), NewAuth("carl", false, "A2F1", "A2", "1111") };
				mAccess.Update(auths, "carl", "False");
				UserAuthCollection read = mAccess.GetUserAuthsByUser("carl", "False");
				Assert.Equal(new[] { "A2F1|A2|1111", "A2F2|A202|0001" }, read.Where(a => a.FormCode.StartsWith("A2")).Select(a => a.FormCode + "|" + a.DeptCode + "|" + a.Auth));
				// Every row has a 36-character UID, the length of a GUID in its default text
				// format. Only the two new rows remain, because A2U3 and A2U4 were replaced.
				Assert.All(read, a => Assert.Equal(36, a.UID.Length));
				// Rows of other users, such as G02's A2U2, are untouched.
				Assert.True(mAccess.Contains("A2U2"));

				// An empty collection removes all of G02's rows and leaves carl's two rows.
				mAccess.Update(new UserAuthCollection(), "G02", "True");
				Assert.Empty(mAccess.GetUserAuthsByUser("G02", "True"));
				Assert.Equal(2, mAccess.GetUserAuthsByUser("carl", "False").Count);
			});
			// After the rollback, carl's original row A2U3 is back.
			Assert.True(mAccess.Contains("A2U3"));
		}

		[Fact]
		public void DeleteRemovesOneAuthorizationButNotOneWithRowsBelowItOrAMissingOne()
		{
			// A row with dependent rows fails with System.Err.HasChild, and a missing key fails
			// with System.Err.Delete.
			Assert.Equal("System.Err.HasChild", Assert.Throws<AppException>(() => mAccess.Delete("A2U1")).Message);
			Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("A2U9")).Message);
			Assert.True(mAccess.IsHasChild("A2U1"));
			Assert.False(mAccess.IsHasChild("A2U11"));
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				mAccess.Delete("A2U11");
				Assert.False(mAccess.Contains("A2U11"));
				// Once A2U11 is gone, A2U1 no longer has children, so A2U11 was its only dependent
				// row and A2U1 can now be deleted.
				Assert.False(mAccess.IsHasChild("A2U1"));
				mAccess.Delete("A2U1");
				Assert.Equal(new[] { "A2U2", "A2U3", "A2U4" }, Mine(mAccess.GetUserAuths()));
			});
		}

		[Fact]
		public void TheFormsAndOrganizationsAUserMayUseTakeHisGroupsOnlyWhenAllAreAskedFor()
		{
			Func<object, string> organ = o => ((Organ)o).OrganCode;
			Func<object, string> form = f => ((Form)f).Code;
			Assert.Equal(new[] { "A201", "A20101" }, Mine(mAccess.GetAllOrganByUser("carl", false), organ));
			Assert.Equal(new[] { "A201", "A20101" }, Mine(mAccess.GetAuthOrgans("carl", false), organ));
			Assert.Equal(new[] { "A201", "A202" }, Mine(mAccess.GetAllOrganByUser("bob", false), organ));
			Assert.Equal(new[] { "A20101" }, Mine(mAccess.GetAuthOrgans("G02", true), organ));
			Assert.Equal(new[] { "A2F1", "A2F2" }, Mine(mAccess.GetAllFormByUser("carl", false), form));
			Assert.Equal(new[] { "A2F1" }, Mine(mAccess.GetAuthForms("G02", true), form));

			// After this update carl's own row grants only A2F3 in A202. GetAllFormByUser adds
			// A2F1 from his group, while GetAuthForms returns A2F3 alone.
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				mAccess.Update(new UserAuthCollection { NewAuth("carl", false, "A2F3", "A202", "1") }, "carl", "False");
				Assert.Equal(new[] { "A2F1", "A2F3" }, Mine(mAccess.GetAllFormByUser("carl", false), form));
				Assert.Equal(new[] { "A2F3" }, Mine(mAccess.GetAuthForms("carl", false), form));
				Assert.Equal(new[] { "A20101", "A202" }, Mine(mAccess.GetAllOrganByUser("carl", false), organ));
			});

			// For demo, both lists hold every organ and every form.
			Assert.Equal(new OrganAccess(mLogin, mTrans).GetOrgans().Count, mAccess.GetAuthOrgans("demo", false).Count);
			Assert.Equal(new FormAccess(mLogin, mTrans).GetForms().Count, mAccess.GetAllFormByUser("demo", false).Count);
		}

		[Fact]
		public void AUsersRightsOnInputFormsJoinHisOwnAndHisGroupsRights()
		{
			// The organ-only and form-only lookups each return a four-character string that joins
			// carl's own rights with his group's. A user with nothing for the organ gets "".
			Assert.Equal("1011", mAccess.GetUserAuth("carl", false, "A20101", ""));
			Assert.Equal("0100", mAccess.GetUserAuth("carl", false, "", "A2F2"));
			Assert.Equal("", mAccess.GetUserAuth("bob", false, "A202", ""));
			Assert.Equal(new[] { "0110000000000", "1100000000001" }, mAccess.GetAuthCodes("bob", false).Cast<string>().Where(a => a.Length == 13).OrderBy(a => a));
			// Merging works position by position: "1000", "0110" and "0010" give "1110".
			Assert.Equal("1110", mAccess.GetMAXUserAuths(new ArrayList { "1000", "0110", "0010" }));

			Assert.False(mAccess.GetModuleAuth("A201", "A2F1").IsControlQuery);
			LoginAccess bob = new LoginAccess();
			// The second argument of the access below is null, so bob's access runs on his own
			// login data.
			Assert.True(bob.Login("BG", "001", "2024", "bob", "b", "2024-03-01", mStandIn.Server, ""));
			UserAuthAccess asBob = new UserAuthAccess(bob.GetLoginData(), null);
			Assert.True(asBob.GetModuleAuth("A201", "A2F1").IsControlQuery);
			Assert.False(asBob.GetModuleAuth("A202", "A2F2").IsControlQuery);
		}
	}
}
