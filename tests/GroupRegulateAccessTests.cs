/*
 * Exercises GroupRegulateAccess on adjustment bills (Regulatebill) and their lines
 * (Regulatebills). It covers reading group bills and the lower bills they merge, and reading bills
 * to report by version and upper organisation. It also covers inserting a group bill that tags the
 * bills it merges, setting states from exchange XML or an audit result, and deleting by code and
 * stamp. Read tests use the seed directly; write tests run in StandIn.InRolledBackTransaction and
 * check afterwards that the seed is unchanged. When no row matches, updates and deletes throw
 * AppException with the message System.Err.Update or System.Err.Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.DataExchange;
using Xunit;

namespace Budget.Tests
{
	/// <summary>Group adjustment bills and their lines (data_groupbg.sql); writes are rolled back.</summary>
	public class GroupRegulateAccessTests : IClassFixture<StandIn>
	{
		private readonly TransactionWrapper mTrans;
		private readonly GroupRegulateAccess mAccess;

		public GroupRegulateAccessTests(StandIn standIn)
		{
			LoginData login = standIn.Login();
			mTrans = standIn.NewTransaction(login);
			mAccess = new GroupRegulateAccess(login, mTrans);
		}

		/// <summary>
		/// Keeps only the bill codes of this seed (the GB prefix or the 01_/02_ prefixes), so other
		/// bills in the database do not disturb the comparisons.
		/// </summary>
		private static bool Ours(string billCode)
		{
			return billCode.StartsWith("GB") || billCode.StartsWith("01_") || billCode.StartsWith("02_");
		}

		/// <summary>
		/// Formats a line as bill|item|target|period|old&gt;new amount|old&gt;new text, with the
		/// amounts printed without decimals.
		/// </summary>
		private static string Line(Regulatebills l)
		{
			return l.BillCode + "|" + l.ItemCode + "|" + l.TargetCode + "|" + l.Period + "|" + l.DOldValue.ToString("0") + ">" + l.DNewValue.ToString("0") + "|" + l.SOldValue + ">" + l.SNewValue;
		}

		private static string[] Codes(IEnumerable<Regulatebill> bills)
		{
			return bills.Select(b => b.BillCode).Where(Ours).ToArray();
		}

		/// <summary>
		/// Every line uses caliber Organ 01, with the row set to period plus three; for example,
		/// period 2 gives row 5.
		/// </summary>
		private static Regulatebills NewLine(string item, string target, int period, decimal oldValue, decimal newValue)
		{
			return new Regulatebills { ItemCode = item, TargetCode = target, CaliberKey1 = "Organ", CaliberCode1 = "01", PeriodType = 1, Period = period, DOldValue = oldValue, DNewValue = newValue, Reason = "merged", Col = 3, Row = period + 3, FormCode = "GBF1" };
		}

		/// <summary>
		/// No BillCode is set here; the insert test shows a generated ten-digit code.
		/// </summary>
		private static Regulatebill NewGroupBill(params Regulatebills[] lines)
		{
			Regulatebill bill = new Regulatebill { RegulateDate = new DateTime(2024, 4, 1), FormCode = "GBF1", VersionCode = "V01", OrganCode = "01", Organizer = "demo", Submit = "demo", Type = 2, State = 5 };
			foreach (Regulatebills line in lines)
				bill.Bills.Add(line);
			return bill;
		}

		/// <summary>
		/// Builds the XML that UpdateGroupRegulateState reads: one Regulatebill element per bill,
		/// carrying its code and stamp.
		/// </summary>
		private static DataExchange Exchange(params Regulatebill[] bills)
		{
			return new DataExchange { ContentValueXML = "<Exchange><Regulatebills>" + string.Concat(bills.Select(b => "<Regulatebill BillCode='" + b.BillCode + "' Stamp='" + b.Stamp + "'/>")) + "</Regulatebills></Exchange>" };
		}

		[Fact]
		public void ContainsSeesAStoredBillOnly()
		{
			// Contains finds both an ordinary bill (GB01) and a group bill (GB90).
			Assert.True(mAccess.Contains("GB01"));
			Assert.True(mAccess.Contains("GB90"));
			Assert.False(mAccess.Contains("GB99"));
		}

		[Fact]
		public void GroupBillsAreReadWithTheirLinesInTheLocalesNames()
		{
			RegulatebillCollection groupBills = mAccess.GetGroupRegulatebillCollection();
			Assert.Equal(new[] { "GB90", "GB91" }, Codes(groupBills));
			Regulatebill gb91 = groupBills["GB91"];
			Assert.Equal("V02|Draft||0|6|dave|fine", gb91.VersionCode + "|" + gb91.VersionName + "|" + gb91.FormName + "|" + gb91.MoneyUnit + "|" + gb91.State + "|" + gb91.Auditor + "|" + gb91.AuditOpinion);
			// Among this seed's lines, the group line collection holds only GB90's single line;
			// GB91 has none, which the delete test relies on.
			Assert.Equal(new[] { "GB90|GBI1|GBT00001|1|7>9|>" }, mAccess.GetGroupRegulatebillsCollection().Where(l => Ours(l.BillCode)).Select(Line));

			Regulatebill gb90 = mAccess.GetGroupRegulateBillAndBills("GB90");
			Assert.Equal("GB90|2024-02-10|GBF1|集团调剂表|2|V01|集团版本|01|2|5", gb90.BillCode + "|" + gb90.RegulateDate.ToString("yyyy-MM-dd") + "|" + gb90.FormCode + "|" + gb90.FormName + "|" + gb90.MoneyUnit
				+ "|" + gb90.VersionCode + "|" + gb90.VersionName + "|" + gb90.OrganCode + "|" + gb90.Type + "|" + gb90.State);
			Assert.NotEmpty(gb90.Stamp);
			Regulatebills line = gb90.Bills.Single();
			Assert.Equal("收入|金额|Organ|01|3|6|merged|GBF1", line.ItemName + "|" + line.TargetAlias + "|" + line.CaliberKey1 + "|" + line.CaliberCode1 + "|" + line.Col + "|" + line.Row + "|" + line.Reason + "|" + line.FormCode);

			// GB05 is the bill GB90 merged: it carries GroupBillCode GB90 and one line equal to
			// GB90's.
			Regulatebill merged = mAccess.GetBillCollectionByGroupBillCode("GB90").Single();
			Assert.Equal("GB05|1|3|GB90|GB05|GBI1|GBT00001|1|7>9|>", merged.BillCode + "|" + merged.Type + "|" + merged.State + "|" + merged.GroupBillCode + "|" + Line(merged.Bills.Single()));

			// An unknown code gives an empty bill with no lines instead of null.
			Regulatebill missing = mAccess.GetGroupRegulateBillAndBills("GB99");
			Assert.Equal("", missing.BillCode);
			Assert.Empty(missing.Bills);
		}

		[Fact]
		public void BillsToReportAreReadByVersionAndUpperOrganisation()
		{
			// Returns the version's one group bill that has not been reported yet, or an empty
			// bill when there is none.
			Assert.Equal("GB90", mAccess.GetNotUpGroupRegulateBillByVersionCode("V01").BillCode);
			Assert.Equal("", mAccess.GetNotUpGroupRegulateBillByVersionCode("V03").BillCode);
			Assert.Equal(new[] { "GB01", "GB02" }, Codes(mAccess.GetBillCollectionByVersionCode("V01")));
			Assert.Equal(new[] { "GB01|GBI1|GBT00001|1|100>120|>", "GB02|GBI1|GBT00001|3|10>15|>", "GB01|GBI2|GBT00002|2|50>40|>" },
				mAccess.GetBillsCollectionByVersionCode("V01").Where(l => Ours(l.BillCode)).Select(Line));

			// Among this seed, the extra bills of V01 are 02_0001 of organisation 02, whose line
			// changes text from a to b rather than amounts.
			Regulatebill late = mAccess.GetExtraBillAndBillsByVersionCode("V01").Single(b => Ours(b.BillCode));
			Assert.Equal("02_0001|02|02_0001|GBI2|GBT00002|4|0>0|a>b", late.BillCode + "|" + late.OrganCode + "|" + Line(late.Bills.Single()));

			// Organisation 01 has two bills below it, each with one line; organisation 02 has
			// none.
			RegulatebillCollection up = mAccess.GetUpBillAndBillsByUpOrganCode("01");
			Assert.Equal(new[] { "01_0001|3|01_0001|GBI1|GBT00001|1|1>2|>", "01_0002|4|01_0002|GBI2|GBT00002|2|3>4|>" },
				up.Select(b => b.BillCode + "|" + b.State + "|" + Line(b.Bills.Single())).OrderBy(s => s));
			Assert.Empty(mAccess.GetUpBillAndBillsByUpOrganCode("02"));
		}

		[Fact]
		public void AGroupBillIsInsertedWithItsLinesAndTagsTheBillsItMerges()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Merges GB01 and GB02 into a new group bill, which is stored with both lines;
				// each listed bill's GroupBillCode is set to the new code.
				mAccess.InsertGroupRegulateBill(NewGroupBill(NewLine("GBI1", "GBT00001", 1, 110, 135), NewLine("GBI2", "GBT00002", 2, 50, 40)), "GB01,GB02");

				string code = mAccess.GetGroupRegulateBillAndBills("GB01").GroupBillCode;
				Assert.Matches("^[0-9]{10}$", code);
				Regulatebill bill = mAccess.GetGroupRegulateBillAndBills(code);
				Assert.Equal("2|5|V01|GBF1|demo", bill.Type + "|" + bill.State + "|" + bill.VersionCode + "|" + bill.FormCode + "|" + bill.Organizer);
				Assert.Equal(new[] { code + "|GBI1|GBT00001|1|110>135|>", code + "|GBI2|GBT00002|2|50>40|>" }, bill.Bills.Select(Line));
				Assert.Equal(new[] { "GB01", "GB02" }, mAccess.GetBillCollectionByGroupBillCode(code).Select(b => b.BillCode));
				// Once tagged, GB01 and GB02 leave the version's bill list. The version now has
				// two unreported group bills, GB90 and the new one, so the single read throws.
				Assert.Empty(Codes(mAccess.GetBillCollectionByVersionCode("V01")));
				AppException e = Assert.Throws<AppException>(() => mAccess.GetNotUpGroupRegulateBillByVersionCode("V01"));
				Assert.Equal("Regulate.HasMoreNotUpGroupBill", e.Message);
			});
			Assert.Equal(new[] { "GB90", "GB91" }, Codes(mAccess.GetGroupRegulatebillCollection()));
		}

		[Fact]
		public void AMergeWithoutLinesInsertsNoBillAndOneOfNoBillsUndoesItself()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// With no lines, no group bill is inserted, yet GB05's GroupBillCode reads as
				// empty afterwards.
				mAccess.InsertGroupRegulateBill(NewGroupBill(), "GB05");
				Assert.Equal("", mAccess.GetGroupRegulateBillAndBills("GB05").GroupBillCode);
				Assert.Equal(new[] { "GB90", "GB91" }, Codes(mAccess.GetGroupRegulatebillCollection()));
			});
			// GB98 and GB99 match no bill, so the tagging fails with System.Err.Update. No new
			// group bill is kept, and GB05 stays tagged GB90.
			AppException e = Assert.Throws<AppException>(() => mAccess.InsertGroupRegulateBill(NewGroupBill(NewLine("GBI1", "GBT00001", 1, 1, 2)), "GB98,GB99"));
			Assert.Equal("System.Err.Update", e.Message);
			Assert.Equal(new[] { "GB90", "GB91" }, Codes(mAccess.GetGroupRegulatebillCollection()));
			Assert.Equal("GB90", mAccess.GetGroupRegulateBillAndBills("GB05").GroupBillCode);
		}

		[Fact]
		public void ReportAndAuditSetTheStatesOfTheBillsGiven()
		{
			Regulatebill gb90 = mAccess.GetGroupRegulateBillAndBills("GB90");
			Regulatebill gb01 = mAccess.GetGroupRegulateBillAndBills("GB01");
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Both bills named in the XML, a group bill and an ordinary one, move to state 6
				// when their stamps match.
				mAccess.UpdateGroupRegulateState(Exchange(gb90, gb01));
				Assert.Equal(6, mAccess.GetGroupRegulateBillAndBills("GB90").State);
				Assert.Equal(6, mAccess.GetGroupRegulateBillAndBills("GB01").State);

				// Sets the state and audit opinion of the named bill; no stamp is given.
				mAccess.UpdateGroupRegulateAfterAuditDown(new Regulatebill { BillCode = "GB02", State = 4, AuditOpinion = "agreed" });
				Regulatebill gb02 = mAccess.GetGroupRegulateBillAndBills("GB02");
				Assert.Equal("4|agreed", gb02.State + "|" + gb02.AuditOpinion);
			});
			Assert.Equal(5, mAccess.GetGroupRegulateBillAndBills("GB90").State);
		}

		[Fact]
		public void AStaleStampOrAMissingBillChangesNoState()
		{
			Regulatebill gb90 = mAccess.GetGroupRegulateBillAndBills("GB90");
			// This stamp does not match GB01's. GB90, sent with its valid stamp in the same XML,
			// stays at state 5, so the failure changes neither bill.
			Regulatebill stale = new Regulatebill { BillCode = "GB01", Stamp = "0.0001" };
			Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.UpdateGroupRegulateState(Exchange(gb90, stale))).Message);
			Assert.Equal(5, mAccess.GetGroupRegulateBillAndBills("GB90").State);
			Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.UpdateGroupRegulateAfterAuditDown(new Regulatebill { BillCode = "GB99", State = 4 })).Message);
		}

		[Fact]
		public void DeletingAGroupBillByCodeAndStampFreesTheBillsItMerged()
		{
			Regulatebill gb90 = mAccess.GetGroupRegulateBillAndBills("GB90");
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Deleting GB90 also removes its lines and clears GB05's GroupBillCode.
				mAccess.DeleteGroupRegulateByBillCodeAndStamp("GB90", gb90.Stamp);
				Assert.False(mAccess.Contains("GB90"));
				Assert.DoesNotContain(mAccess.GetGroupRegulatebillsCollection(), l => l.BillCode == "GB90");
				Assert.Equal("", mAccess.GetGroupRegulateBillAndBills("GB05").GroupBillCode);
			});
			Assert.True(mAccess.Contains("GB90"));
		}

		[Fact]
		public void AStaleStampOrAGroupBillWithoutLinesDeletesNothing()
		{
			Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.DeleteGroupRegulateByBillCodeAndStamp("GB90", "0.0001")).Message);
			Regulatebill gb91 = mAccess.GetGroupRegulateBillAndBills("GB91");
			// GB91's stamp matches, but it has no lines, and the delete still fails and leaves it
			// stored.
			Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.DeleteGroupRegulateByBillCodeAndStamp("GB91", gb91.Stamp)).Message);
			Assert.True(mAccess.Contains("GB91"));
			Assert.Equal("GB90", mAccess.GetGroupRegulateBillAndBills("GB05").GroupBillCode);
			Assert.Single(mAccess.GetGroupRegulateBillAndBills("GB90").Bills);
		}
	}
}
