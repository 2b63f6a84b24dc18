/*
 * Checks FormOrganAccess, which reads and writes pairs of a form and an organization, against the
 * forms A2F1..A2F3 and organizations A2.. of the fixture. Each test builds its access object on a
 * transaction from the shared StandIn fixture. WithPairs inserts three pairs on that transaction
 * before running the checks inside a rolled-back block, so no test sees another's rows. The
 * helpers reduce pairs and forms to strings and keep only codes starting with A2, so rows from
 * other fixture areas never enter the expected arrays.
 */
using System;
using System.Collections;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
	/// <summary>
	/// The forms A2F1..A2F3 and organizations A2.. of data_auth2.sql, with the pairs A2P1..A2P3 that each
	/// test gives them inside its transaction, which is rolled back.
	/// </summary>
	public class FormOrganAccessTests : IClassFixture<StandIn>
	{
		/// <summary>
		/// Shared by mAccess and the raw SQL sent through StandIn.Run, so rows inserted by SQL are
		/// visible to the access reads.
		/// </summary>
		private readonly TransactionWrapper mTrans;
		private readonly FormOrganAccess mAccess;

		public FormOrganAccessTests(StandIn standIn)
		{
			LoginData login = standIn.Login();
			mTrans = standIn.NewTransaction(login);
			mAccess = new FormOrganAccess(login, mTrans);
		}

		/// <summary>
		/// Keeps the collection's order and drops every string not starting with A2, so codes A1X
		/// and A2F1 give just A2F1; items are cast to object so non-generic collections fit.
		/// </summary>
		private static string[] Mine(IEnumerable items, Func<object, string> code)
		{
			return items.Cast<object>().Select(code).Where(c => c.StartsWith("A2")).ToArray();
		}

		/// <summary>
		/// Does not sort, so the expected arrays compared with it also fix the order the access
		/// method returns.
		/// </summary>
		private static string[] Pairs(FormOrganCollection pairs)
		{
			return Mine(pairs, p => ((FormOrgan)p).PKID + "|" + ((FormOrgan)p).FormCode + "|" + ((FormOrgan)p).OrganCode);
		}

		private static string[] Forms(FormCollection forms)
		{
			return Mine(forms, f => ((Form)f).Code).OrderBy(c => c).ToArray();
		}

		/// <summary>
		/// Splits each string on the bar: A2P4|A2F3|A202 gives PKID A2P4, FormCode A2F3 and
		/// OrganCode A202, and a string with fewer than three parts throws.
		/// </summary>
		private static FormOrganCollection NewPairs(params string[] pairs)
		{
			FormOrganCollection objs = new FormOrganCollection();
			foreach (string pair in pairs)
			{
				string[] parts = pair.Split('|');
				objs.Add(new FormOrgan { PKID = parts[0], FormCode = parts[1], OrganCode = parts[2] });
			}
			return objs;
		}

		/// <summary>Runs a job on the pairs A2P1 (A2F1, A2), A2P2 (A2F2, A201) and A2P3 (A2F1, A20101), rolled back after.</summary>
		private void WithPairs(Action job)
		{
			// The inserts run first on the same transaction, so job sees A2F1 at both A2 and
			// A20101 and A2F2 at A201, the layout the tests below reason about.
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				StandIn.Run(mTrans, "INSERT INTO BG_FormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'A2P1', N'A2F1', N'A2')");
				StandIn.Run(mTrans, "INSERT INTO BG_FormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'A2P2', N'A2F2', N'A201')");
				StandIn.Run(mTrans, "INSERT INTO BG_FormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'A2P3', N'A2F1', N'A20101')");
				job();
			});
		}

		[Fact]
		public void PairsFormsAndOrganizationsAreReadByKeyFormAndOrganization()
		{
			// Outside WithPairs the key is absent, so a missing pair reads as null rather than
			// throwing.
			Assert.Null(mAccess.GetFormOrgan("A2P1"));
			WithPairs(() =>
			{
				Assert.Equal(new[] { "A2P1|A2F1|A2", "A2P2|A2F2|A201", "A2P3|A2F1|A20101" }, Pairs(mAccess.GetFormOrgans()));
				Assert.Equal("A2F2|A201", mAccess.GetFormOrgan("A2P2").FormCode + "|" + mAccess.GetFormOrgan("A2P2").OrganCode);
				Assert.Null(mAccess.GetFormOrgan("A2P9"));
				Assert.True(mAccess.Contains("A2P3"));
				Assert.False(mAccess.Contains("A2P9"));
				Assert.Equal(new[] { "A2P1|A2F1|A2", "A2P3|A2F1|A20101" }, Pairs(mAccess.GetFormOrgansByFormCode("A2F1")));
				Assert.Equal(new[] { "A2P2|A2F2|A201" }, Pairs(mAccess.GetFormOrgansByOrganCode("A201")));
				// A20101 holds only A2F1, through A2P3; the down codes of A2 give only A2F1,
				// without the A2F2 paired with A201.
				Assert.Equal(new object[] { "A2F1" }, mAccess.GetFormCodes("A20101").ToArray());
				Assert.Equal(new object[] { "A2F1" }, mAccess.GetDownFormCodes("A2").ToArray());

				Form form = mAccess.GetFormsByOrganCode("A2").Cast<Form>().Single();
				// Enum values are cast to int, so money unit 2 and type 0 compare as numbers, and
				// caliber keys are joined with commas.
				Assert.Equal("A2F1|A2收入表|ann|Organ,A2K|2|1|0", form.Code + "|" + form.Name + "|" + form.Designer + "|" + string.Join(",", form.CaliberKeys.Cast<string>()) + "|" + (int)form.MoneyUnit + "|" + form.RelativeYear + "|" + (int)form.Type);
				// Unlike GetFormsByOrganCode, this also returns A2F2 from A201 and marks it as a
				// list form, while A202, which has no pair, yields nothing.
				Assert.Equal(new[] { "A2F1|False", "A2F2|True" }, Mine(mAccess.GetAllFormsByOrganCode("A2"), f => ((Form)f).Code + "|" + ((Form)f).IsListForm).OrderBy(c => c));
				Assert.Empty(mAccess.GetAllFormsByOrganCode("A202"));

				OrganCollection organs = mAccess.GetOrgansByFormCode("A2F1");
				Assert.Equal(new[] { "A2", "A20101" }, Mine(organs, o => ((Organ)o).OrganCode).OrderBy(c => c));
				Assert.Equal("A2总部|a2@x|2024|0", organs["A2"].OrganName + "|" + organs["A2"].EMail + "|" + organs["A2"].Year.Trim() + "|" + organs["A2"].Source);
				// Each name joins an organization name and a form name with an apostrophe, one per
				// pair; ordinal sorting keeps the order independent of culture.
				Assert.Equal(new[] { "A2一部'A2 list", "A2一部一组'A2收入表", "A2总部'A2收入表" }, mAccess.GetFormOrganNames().Cast<string>().Where(n => n.StartsWith("A2")).OrderBy(n => n, StringComparer.Ordinal));
			});
		}

		[Fact]
		public void AnOrganizationCanTakeTheInputFormsThatNoOrganizationAboveItOrBelowItsSubordinatesHas()
		{
			WithPairs(() =>
			{
				// A2F1 sits at A2, above these organizations, so it never appears; A2F2 sits at
				// A201, above A20101, so A20101 can take nothing.
				Assert.Equal(new[] { "A2F2" }, Forms(mAccess.GetCanUseFormsByOrganCode("A201")));
				Assert.Equal(new[] { "A2F2" }, Forms(mAccess.GetCanUseFormsByOrganCode("A202")));
				Assert.Empty(Forms(mAccess.GetCanUseFormsByOrganCode("A20101")));
			});
		}

		[Fact]
		public void GetFormOrgansForFactFetchReadsThePairsOfFormsWhoseInputItemsHaveFactFormulas()
		{
			WithPairs(() =>
			{
				// A null item list returns every pair, sorted here because the order is not fixed;
				// A2I2 with the unmatched A2I9 narrows it to A2F2's pair, and adding A2I1 brings
				// the A2F1 pairs back.
				Assert.Equal(new[] { "A2P1|A2F1|A2", "A2P2|A2F2|A201", "A2P3|A2F1|A20101" }, Pairs(mAccess.GetFormOrgansForFactFetch(null)).OrderBy(p => p));
				ItemCollection items = new ItemCollection { new Item { ItemCode = "A2I" } };
				Assert.Equal(3, Pairs(mAccess.GetFormOrgansForFactFetch(items)).Length);
				items = new ItemCollection { new Item { ItemCode = "A2I2" }, new Item { ItemCode = "A2I9" } };
				Assert.Equal(new[] { "A2P2|A2F2|A201" }, Pairs(mAccess.GetFormOrgansForFactFetch(items)));
				items.Add(new Item { ItemCode = "A2I1" });
				Assert.Equal(3, Pairs(mAccess.GetFormOrgansForFactFetch(items)).Length);
			});
		}

		[Fact]
		public void UpdateAddsPairsAndDeleteRemovesOneByItsKey()
		{
			WithPairs(() =>
			{
				// Update with only a collection adds both A202 pairs and leaves the existing ones;
				// Delete then removes A2P3 by key, leaving A2F1 only at A2.
				mAccess.Update(NewPairs("A2P4|A2F3|A202", "A2P5|A2F2|A202"));
				Assert.Equal(new[] { "A2P4|A2F3|A202", "A2P5|A2F2|A202" }, Pairs(mAccess.GetFormOrgansByOrganCode("A202")));
				mAccess.Delete("A2P3");
				Assert.Equal(new[] { "A2P1|A2F1|A2" }, Pairs(mAccess.GetFormOrgansByFormCode("A2F1")));
				// A failing delete rolls the whole transaction back.
				Assert.Equal("System.Err.Delete", Assert.Throws<Exception>(() => mAccess.Delete("A2P9")).Message);
			});
		}

		[Fact]
		public void UpdateByFormOrOrganizationReplacesItsPairsAndClearsTheDroppedOrganizationsData()
		{
			WithPairs(() =>
			{
				// With true the last argument is a form code, and A2F1's pairs become exactly the
				// given ones: A2P3 is dropped, A2P6 added and A2F2's pair kept.
				mAccess.Update(NewPairs("A2P1|A2F1|A2", "A2P6|A2F1|A202"), true, "A2F1");
				Assert.Equal(new[] { "A2P1|A2F1|A2", "A2P6|A2F1|A202" }, Pairs(mAccess.GetFormOrgansByFormCode("A2F1")));
				Assert.Equal(new[] { "A2P2|A2F2|A201" }, Pairs(mAccess.GetFormOrgansByFormCode("A2F2")));

				// Form data in state 1 is cleared when A201 drops A2F2 below, whereas state 2 in
				// the next test is refused.
				StandIn.Run(mTrans, "INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, iState) VALUES (N'A2F2', N'V03', N'A201', 1)");
				// With false the last argument is an organization code, so A201's pairs become
				// just A2P7.
				mAccess.Update(NewPairs("A2P7|A2F3|A201"), false, "A201");
				Assert.Equal(new[] { "A2P7|A2F3|A201" }, Pairs(mAccess.GetFormOrgansByOrganCode("A201")));
				Assert.Empty(Pairs(mAccess.GetFormOrgansByFormCode("A2F2")));
				Assert.Equal(0, StandIn.Run(mTrans, "SELECT COUNT(*) FROM BG_FormData WHERE cFormCode = N'A2F2'"));
				mAccess.Update(new FormOrganCollection(), false, "A201");
				Assert.Empty(Pairs(mAccess.GetFormOrgansByOrganCode("A201")));
			});
		}

		[Fact]
		public void UpdateByKeyRefusesAnUnknownOrganizationAndTheDropOfASubmittedForm()
		{
			WithPairs(() =>
			{
				// A299 is not among the organizations, so the save is refused with code 9999.
				AppException unknown = Assert.Throws<AppException>(() => mAccess.Update(NewPairs("A2P8|A2F1|A299"), true, "A2F1"));
				Assert.Equal("保存的预算机构不存在，请重新刷新后保存！|9999", unknown.Message + "|" + unknown.Code);
			});
			WithPairs(() =>
			{
				// A separate rolled-back block; with state 2 data, dropping A2F2 by form is
				// refused with a message naming organization A201 and form A2F2.
				StandIn.Run(mTrans, "INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, iState) VALUES (N'A2F2', N'V03', N'A201', 2)");
				Exception submitted = Assert.Throws<Exception>(() => mAccess.Update(new FormOrganCollection(), true, "A2F2"));
				Assert.Equal("删除本级编制机构数据时出错(编制机构A201的A2F2预算表已经提交)！", submitted.Message);
			});
		}

		[Fact]
		public void IsLegalityMakingOrganAcceptsTheFormsOrganizationsAndTheOrganizationsAboveThem()
		{
			WithPairs(() =>
			{
				// A form's own organizations and those above them pass: A201 is above A20101 for
				// A2F1 and A2 above A201 for A2F2; A20101 is below A2F2's organization, A202 is
				// neither A2F1's organization nor above one, and A2F9 has no pairs.
				Assert.True(mAccess.IsLegalityMakingOrgan("A2F1", "A20101"));
				Assert.True(mAccess.IsLegalityMakingOrgan("A2F1", "A201"));
				Assert.True(mAccess.IsLegalityMakingOrgan("A2F2", "A2"));
				Assert.False(mAccess.IsLegalityMakingOrgan("A2F2", "A20101"));
				Assert.False(mAccess.IsLegalityMakingOrgan("A2F1", "A202"));
				Assert.False(mAccess.IsLegalityMakingOrgan("A2F9", "A2"));
			});
		}
	}
}
