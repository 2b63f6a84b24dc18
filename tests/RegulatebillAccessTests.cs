/*
 * Exercises RegulatebillAccess on adjustment bills. Tests build bills with NewBill and NewLine,
 * write them, and compare header fields and lines as pipe-joined strings. UpdateBill, UnAuditBill,
 * UpdateBillState and DeleteBillByBillCodeAndStamp take the stamp the caller holds. A wrong stamp
 * throws AppException with "System.Err.Update" and leaves the bill as it was. Accepted writes run
 * inside StandIn.InRolledBackTransaction on the shared transaction, so each test starts from the
 * seeded bills.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
	/// <summary>An organisation's adjustment bills A2B1, A2B2 (and the group bill A2B9) of data_auth2.sql; writes are rolled back.</summary>
	public class RegulatebillAccessTests : IClassFixture<StandIn>
	{
		/// <summary>
		/// The access object shares this transaction with StandIn.Run and the rolled-back blocks.
		/// </summary>
		private readonly TransactionWrapper mTrans;
		private readonly RegulatebillAccess mAccess;

		public RegulatebillAccessTests(StandIn standIn)
		{
			LoginData login = standIn.Login();
			mTrans = standIn.NewTransaction(login);
			mAccess = new RegulatebillAccess(login, mTrans);
		}

		private static string Line(Regulatebills l)
		{
			// A line reads item|target|organ|period|old>new figure|old>new text. Figures print
			// without decimals, so old 5 and new 8 give "5>8", and empty texts give ">".
			return l.ItemCode + "|" + l.TargetCode + "|" + l.CaliberCode1 + "|" + l.Period + "|" + l.DOldValue.ToString("0") + ">" + l.DNewValue.ToString("0") + "|" + l.SOldValue + ">" + l.SNewValue;
		}

		private static string[] Mine(IEnumerable<Regulatebill> bills)
		{
			// Keeps the bills of this area, whose codes start with A2, in the order the collection
			// returns them.
			return bills.Select(b => b.BillCode).Where(c => c.StartsWith("A2")).ToArray();
		}

		private static Regulatebill NewBill(params Regulatebills[] lines)
		{
			// Every test bill belongs to form A2F1, version V03 and organ A202, with type 1, state
			// 1 and up organ A2, and carries the lines given.
			Regulatebill bill = new Regulatebill { RegulateDate = new DateTime(2024, 6, 1), FormCode = "A2F1", VersionCode = "V03", OrganCode = "A202", Organizer = "carl", Submit = "", Auditor = "", Type = 1, State = 1, UpOrganCode = "A2" };
			foreach (Regulatebills line in lines)
				bill.Bills.Add(line);
			return bill;
		}

		private static Regulatebills NewLine(string item, string target, int period, decimal oldValue, decimal newValue, string oldText, string newText)
		{
			// Lines sit under Organ caliber A202 with period type 1. The period also sets the row
			// and the reason, so period 3 gives row 3 and reason "r3".
			return new Regulatebills { ItemCode = item, TargetCode = target, CaliberKey1 = "Organ", CaliberCode1 = "A202", PeriodType = 1, Period = period, DOldValue = oldValue, DNewValue = newValue, SOldValue = oldText, SNewValue = newText, Reason = "r" + period, Col = 2, Row = period, FormCode = "A2F1" };
		}

		[Fact]
		public void InsertBillNumbersTheBillAndReadsItBackWithItsLinesInTheLocalesNames()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// InsertBill returns the new bill code and stamp in one string, split on the
				// apostrophe.
				string[] codeAndStamp = mAccess.InsertBill(NewBill(NewLine("A2I1", "A2T00001", 1, 5, 8, "", ""), NewLine("A2I2", "A2T00002", 2, 0, 0, "a", "b"))).Split('\'');
				string code = codeAndStamp[0];
				// The access layer assigns the code as ten digits.
				Assert.Matches("^[0-9]{10}$", code);
				// The batch read is keyed by bill code, and asking for A2B2 alongside shows
				// several codes can be requested at once.
				Regulatebill bill = mAccess.GetRegulateBillAndBillsCollection(new[] { code, "A2B2" })[code];
				Assert.Equal(codeAndStamp[1], bill.Stamp);
				Assert.Equal("2024-06-01|A2F1|A2收入表|2|V03|Plan B|A202|carl|1|1", bill.RegulateDate.ToString("yyyy-MM-dd") + "|" + bill.FormCode + "|" + bill.FormName + "|" + bill.MoneyUnit
					+ "|" + bill.VersionCode + "|" + bill.VersionName + "|" + bill.OrganCode + "|" + bill.Organizer + "|" + bill.Type + "|" + bill.State);
				Assert.Equal(new[] { "A2I1|A2T00001|A202|1|5>8|>", "A2I2|A2T00002|A202|2|0>0|a>b" }, bill.Bills.Select(Line));
				// This read adds the item name and target alias. Lines are sorted by item because
				// the read order is not asserted.
				Assert.Equal(new[] { "A2收入|金额", "A2 costs|数量" }, mAccess.GetRegulatebillsCollection(code).OrderBy(l => l.ItemCode).Select(l => l.ItemName + "|" + l.TargetAlias));

				Regulatebill up = NewBill(NewLine("A2I1", "A2T00001", 3, 1, 2, "", ""));
				// InsertUpBillAsRegulatebill keeps the code set on the bill and its lines instead
				// of numbering a new one.
				up.BillCode = "A202_0001";
				up.Bills[0].BillCode = "A202_0001";
				mAccess.InsertUpBillAsRegulatebill(up);
				Assert.Equal(new[] { "A2I1|A2T00001|A202|3|1>2|>" }, mAccess.GetRegulatebillsCollection("A202_0001").Select(Line));
			});
			// Outside the rolled-back block, the up bill is gone again.
			Assert.False(mAccess.Contains("A202_0001"));
		}

		[Fact]
		public void UpdateBillReplacesTheLinesAndRefusesAStaleStamp()
		{
			Regulatebill bill = mAccess.GetRegulatebill("A2B1");
			string oldStamp = bill.Stamp;
			bill.AuditOpinion = "redo";
			bill.Bills.Add(NewLine("A2I2", "A2T00002", 4, 1, 3, "", ""));
			bill.Bills[0].BillCode = "A2B1";
			// With a stamp other than the stored one, UpdateBill throws and the bill keeps its two
			// lines.
			bill.Stamp = "0.0001";
			Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.UpdateBill(bill)).Message);
			Assert.Equal(2, mAccess.GetRegulatebillsCollection("A2B1").Count);
			bill.Stamp = oldStamp;
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// The update returns a new stamp, stores the audit opinion and replaces the lines.
				// Only the added line remains, so the bill as read held no lines of its own.
				string newStamp = mAccess.UpdateBill(bill);
				Assert.NotEqual(oldStamp, newStamp);
				Regulatebill read = mAccess.GetRegulatebill("A2B1");
				Assert.Equal(newStamp + "|redo", read.Stamp + "|" + read.AuditOpinion);
				Assert.Equal(new[] { "A2I2|A2T00002|A202|4|1>3|>" }, mAccess.GetRegulatebillsCollection("A2B1").Select(Line));
			});
		}

		[Fact]
		public void AuditBillAndUnAuditBillChangeTheStateUnderTheStamp()
		{
			// Un-auditing A2B2 with a wrong stamp throws, and its header still starts with state 3
			// and its auditor.
			Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.UnAuditBill("A2B2", "0.0001")).Message);
			Assert.Equal("3|ann", Header("A2B2").Substring(0, 5));
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				Regulatebill bill = mAccess.GetRegulatebill("A2B1");
				bill.State = 3;
				bill.Auditor = "ann";
				// Auditing stores the bill's state and auditor and returns the new stamp, which
				// un-auditing must be given. Un-auditing returns another stamp, sets state 2 and
				// empties the auditor.
				string audited = mAccess.AuditBill(bill);
				Assert.Equal("3|ann|" + audited, Header("A2B1"));
				string unaudited = mAccess.UnAuditBill("A2B1", audited);
				Assert.NotEqual(audited, unaudited);
				Assert.Equal("2||" + unaudited, Header("A2B1"));
			});
		}

		private string Header(string code)
		{
			Regulatebill bill = mAccess.GetRegulatebill(code);
			// The header string reads state|auditor|stamp.
			return bill.State + "|" + bill.Auditor + "|" + bill.Stamp;
		}

		[Fact]
		public void UpdateBillStateSetsStateSubmitterAndAuditorUnderTheStamp()
		{
			string stamp = mAccess.GetRegulatebill("A2B2").Stamp;
			// A wrong stamp and an unknown code throw the same error.
			Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.UpdateBillState("A2B2", "5", "", "", "0.0001")).Message);
			Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.UpdateBillState("A2B8", "5", "", "", stamp)).Message);
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// The state arrives as a string. Submitter and auditor are stored as given, and a
				// new stamp comes back.
				string newStamp = mAccess.UpdateBillState("A2B2", "4", "carl", "dave", stamp);
				Regulatebill bill = mAccess.GetRegulatebill("A2B2");
				Assert.Equal("4|carl|dave|" + newStamp, bill.State + "|" + bill.Submit + "|" + bill.Auditor + "|" + bill.Stamp);
			});
		}

		[Fact]
		public void DeleteBillByBillCodeAndStampRemovesHeaderLinesAndEffectsOnlyUnderItsStamp()
		{
			string stamp = mAccess.GetRegulatebill("A2B2").Stamp;
			// Appending a digit makes the stamp mismatch, and the bill stays.
			Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.DeleteBillByBillCodeAndStamp("A2B2", stamp + "1")).Message);
			Assert.True(mAccess.Contains("A2B2"));
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// A matching stamp removes the header, lines and effect rows of A2B2 only.
				mAccess.DeleteBillByBillCodeAndStamp("A2B2", stamp);
				Assert.False(mAccess.Contains("A2B2"));
				Assert.Empty(mAccess.GetRegulatebillsCollection("A2B2"));
				Assert.Empty(mAccess.GetRegulateEffectDataByBillCode("A2B2"));
				Assert.True(mAccess.Contains("A2B1"));
			});
		}

		[Fact]
		public void InsertRegulateEffectReplacesABillsEffects()
		{
			// A2B2's seeded effects sit at organs A2 and A201.
			Assert.Equal(new[] { "A2I1|A2T00001|A2|1|900>920|>", "A2I1|A2T00001|A201|1|130>150|>" }, mAccess.GetRegulateEffectDataByBillCode("A2B2").Select(Line));
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				RegulatebillsCollection effects = new RegulatebillsCollection { NewLine("A2I2", "A2T00002", 2, 3, 4, "", ""), NewLine("A2I1", "A2T00001", 1, 6, 7, "", "") };
				foreach (Regulatebills effect in effects)
					effect.BillCode = "A2B2";
				// The effects passed replace all earlier ones of the bill. They read back sorted
				// by item, A2I1 first though passed second, with names, alias and reason.
				mAccess.InsertRegulateEffect("A2B2", effects);
				RegulatebillsCollection read = mAccess.GetRegulateEffectDataByBillCode("A2B2");
				Assert.Equal(new[] { "A2I1|A2T00001|A202|1|6>7|>", "A2I2|A2T00002|A202|2|3>4|>" }, read.Select(Line));
				Assert.Equal("A2收入|金额|r1", read[0].ItemName + "|" + read[0].TargetAlias + "|" + read[0].Reason);
			});
		}

		[Fact]
		public void BillsAreListedByTypeAndVersionsTellTheirBills()
		{
			RegulatebillCollection bills = mAccess.GetRegulatebillCollection();
			// The full list holds both bills of this area, and its headers carry the same stamp as
			// a single read.
			Assert.Equal(new[] { "A2B1", "A2B2" }, Mine(bills));
			Assert.Equal("ann|ok|A2|" + bills["A2B2"].Stamp, bills["A2B2"].Auditor + "|" + bills["A2B2"].AuditOpinion + "|" + bills["A2B2"].UpOrganCode + "|" + mAccess.GetRegulatebill("A2B2").Stamp);
			// An unknown code gives null instead of throwing.
			Assert.Null(mAccess.GetRegulatebill("A2B8"));
			Assert.True(mAccess.IsVersionHasRegulateBill("V03"));
			Assert.False(mAccess.IsVersionHasRegulateBill("V99"));
			// V03 holds a bill not yet audited. Setting A2B1 to state 3 clears the last such bill.
			Assert.True(mAccess.IsVersionHasNotAuditedRegulateBill("V03"));
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				mAccess.UpdateBillState("A2B1", "3", "bob", "ann", mAccess.GetRegulatebill("A2B1").Stamp);
				Assert.False(mAccess.IsVersionHasNotAuditedRegulateBill("V03"));
			});
		}

		[Fact]
		public void GetRegulateBillCollectionByItemTargetPeriodReadsTheBillsOfTheCellsInTheDates()
		{
			// Each condition value is item,target,period type. The call rewrites the dictionary
			// values in place into parameterized SQL, as the check on key "1" shows.
			StringDictionary conditions = new StringDictionary { { "0", "A2I1,A2T00001,1" }, { "1", "A2I2,A2T00002,1" } };
			RegulatebillCollection bills = mAccess.GetRegulateBillCollectionByItemTargetPeriod(conditions, "", "", "V03");
			Assert.Equal(new[] { "A2B1", "A2B2" }, Mine(bills));
			// A2B1's lines cover both cells, and their stamps match those of a plain read.
			Assert.Equal(new[] { "A2I1|A2T00001|A201|1|100>130|>", "A2I2|A2T00002|A201|2|0>0|low>high" }, bills["A2B1"].Bills.Select(Line));
			Assert.Equal(mAccess.GetRegulatebill("A2B1").Stamp, bills["A2B1"].Stamp);
			Assert.Equal(mAccess.GetRegulatebillsCollection("A2B1").Select(l => l.Stamp).OrderBy(t => t), bills["A2B1"].Bills.Select(l => l.Stamp).OrderBy(t => t));
			Assert.Equal("cItemCode=@itemCode1 and cTargetCode=@targetCode1 and iPeriodType=@periodType1", conditions["1"]);

			// A start bound alone finds no bill of this area for A2I2's cell. Start and end bounds
			// together keep only A2B2 for A2I1, and an end bound alone keeps none.
			bills = mAccess.GetRegulateBillCollectionByItemTargetPeriod(new StringDictionary { { "0", "A2I2,A2T00002,1" } }, "2024-04-15", "", "V03");
			Assert.Empty(Mine(bills));
			bills = mAccess.GetRegulateBillCollectionByItemTargetPeriod(new StringDictionary { { "0", "A2I1,A2T00001,1" } }, "2024-04-15", "2024-05-31", "V03");
			Assert.Equal(new[] { "A2B2" }, Mine(bills));
			Assert.Equal(new[] { "A2I1|A2T00001|A201|1|130>150|>" }, bills["A2B2"].Bills.Select(Line));
			Assert.Empty(Mine(mAccess.GetRegulateBillCollectionByItemTargetPeriod(new StringDictionary { { "0", "A2I1,A2T00001,1" } }, "", "2024-03-31", "V03")));
		}

		[Fact]
		public void GetRegulatebillByConstitutesFindsAnotherBillOfTheSameCell()
		{
			RegulatebillsCollection lines = mAccess.GetRegulatebillsCollection("A2B1");
			Regulatebills sameCell = lines.Single(l => l.ItemCode == "A2I1");
			// A2B1's A2I1 line finds A2B2, another bill on the same cell in V03. Under V02, or for
			// A2I2, which no other bill touches, the result is null.
			Assert.Equal("A2B2", mAccess.GetRegulatebillByConstitutes(sameCell, "V03").BillCode);
			Assert.Null(mAccess.GetRegulatebillByConstitutes(sameCell, "V02"));
			Assert.Null(mAccess.GetRegulatebillByConstitutes(lines.Single(l => l.ItemCode == "A2I2"), "V03"));
		}
	}
}
