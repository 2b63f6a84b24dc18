/*
 * Tests the form organ item access against the FX rows of data_formx.sql. It reads by form, by
 * organ, by organ code prefix, by a list of forms and an organ, and reads which items to hide and
 * whether a row exists. It also tests Add, Del, UpdateState and the form-organ sync. Writes run in
 * a transaction that is rolled back, and the row count after it shows the seeded rows are back.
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
	/// <summary>The items that organizations show on forms (data_formx.sql: FX1 for 0201 and 0202); writes run in a transaction rolled back.</summary>
	public class FormOrganItemAccessTests : IClassFixture<StandIn>
	{
		private readonly TransactionWrapper mTrans;
		private readonly FormOrganItemAccess mAccess;

		public FormOrganItemAccessTests(StandIn standIn)
		{
			LoginData login = standIn.Login();
			mTrans = standIn.NewTransaction(login);
			mAccess = new FormOrganItemAccess(login, mTrans);
		}

		/// <summary>
		/// Keeps only FX forms and flattens each row to form|organ|item|shown, in read order.
		/// </summary>
		private static string[] Rows(FormOrganItemCollection items)
		{
			return items.Where(i => i.FormCode.StartsWith("FX")).Select(i => i.FormCode + "|" + i.OrganCode + "|" + i.ItemCode + "|" + i.BShow).ToArray();
		}

		private static FormOrganItem Item(string form, string organ, string item, bool show)
		{
			return new FormOrganItem { FormCode = form, OrganCode = organ, ItemCode = item, BShow = show };
		}

		[Fact]
		public void RowsAreReadAddedDeletedAndShownOrHidden()
		{
			Assert.Equal(new[] { "FX1|0201|FX0101|True", "FX1|0201|FX02|False", "FX1|0202|FX02|False" }, Rows(mAccess.GetFormOrganItemByForm("FX1")));
			Assert.Equal(new[] { "FX1|0202|FX02|False" }, Rows(mAccess.GetFormOrganItemByOrgan("0202")));
			// The organ code 02 takes in the rows of both 0201 and 0202, so all three rows are
			// read.
			Assert.Equal(3, Rows(mAccess.GetAllFormOrganItemByOrgan("02")).Length);
			Assert.Equal(3, Rows(mAccess.GetFormOrganItems()).Length);
			Assert.Equal(new[] { "FX1|0202|FX02|False" }, Rows(mAccess.GetDownFormOrganItems(new ArrayList { "FX1" }, "0202")));
			Assert.Equal(new[] { "FX02" }, mAccess.GetNeedHideItems("FX1", "02").Cast<string>());
			Assert.True(mAccess.IsExists("FX1", "0201", "FX0101"));
			Assert.False(mAccess.IsExists("FX1", "0202", "FX0101"));

			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// A row that exists keeps its flag; the new one takes the one given.
				mAccess.Add(new ArrayList { Item("FX1", "0201", "FX0101", false), Item("FX1", "0202", "FX0101", false) });
				// Deleting a row that doesn't exist (FX9) is ignored without error.
				mAccess.Del(new ArrayList { Item("FX1", "0201", "FX02", true), Item("FX1", "0201", "FX9", true) });
				Assert.Equal(new[] { "FX1|0201|FX0101|True", "FX1|0202|FX0101|False", "FX1|0202|FX02|False" }, Rows(mAccess.GetFormOrganItemByForm("FX1")));
				// UpdateState sets the rows in the "Add" list to shown and those in the "Del" list
				// to hidden, whatever BShow the objects carry: FX1|0202|FX02 becomes True and
				// FX1|0201|FX0101 becomes False.
				mAccess.UpdateState(new Hashtable { { "Add", new ArrayList { Item("FX1", "0202", "FX02", false) } }, { "Del", new ArrayList { Item("FX1", "0201", "FX0101", true) } } });
				Assert.Equal(new[] { "FX1|0201|FX0101|False", "FX1|0202|FX02|True", "FX1|0202|FX0101|False" }, Rows(mAccess.GetFormOrganItemByForm("FX1")));
			});
			Assert.Equal(3, Rows(mAccess.GetFormOrganItemByForm("FX1")).Length);
		}

		[Fact]
		public void SyncAddsTheItemsOfNewFormOrganPairsAndDropsThePairsNoLongerGiven()
		{
			FormOrganCollection pairs = new FormOrganCollection { new FormOrgan { PKID = "1", FormCode = "FX1", OrganCode = "0202" }, new FormOrgan { PKID = "2", FormCode = "FX1", OrganCode = "01" } };
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// FX1 has two item groups, so 01 gets no rows; 0201 is no longer given.
				mAccess.SnyChcFormOrgan(pairs, true, "FX1");
				Assert.Equal(new[] { "FX1|0202|FX02|False" }, Rows(mAccess.GetFormOrganItemByForm("FX1")));
				// With false, the third argument is an organ: 0202 gets FX3's item, shown, and
				// loses its FX1 rows, since FX1 is no longer paired with it.
				mAccess.SnyChcFormOrgan(new FormOrganCollection { new FormOrgan { PKID = "1", FormCode = "FX3", OrganCode = "0202" } }, false, "0202");
				Assert.Equal(new[] { "FX3|0202|FX0102|True" }, Rows(mAccess.GetFormOrganItemByOrgan("0202")));
			});
		}
	}
}
