/*
 * Exercises MakingListAccess against the seeded list rows of form ML1. Each test builds typed
 * BudgetData sets or row XML, calls one access method, and reads the outcome back through the List
 * and Exec string views or through direct SQL. Every write the tests expect to succeed runs inside
 * StandIn.InRolledBackTransaction on the shared mTrans, so later tests still start from the seed.
 * Several refused calls run outside it, and the checks after them show the data unchanged.
 * Expected List strings run in rising order value, so an order change moves a row within the
 * string.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;
using Xunit;

namespace Budget.Tests
{
	/// <summary>
	/// List form ML1 of data_makinglist.sql in V01 (a control version): at 0101 numeric row N1
	/// (January made, February submitted) and text row T1 (January audited); at 0102 row N2.
	/// </summary>
	public class MakingListAccessTests : IClassFixture<StandIn>
	{
		/// <summary>
		/// N1, N2 and T1 are the cFBDId keys of the seeded rows. The keys starting with 3 in the
		/// save test are rows that do not exist yet.
		/// </summary>
		private const string N1 = "10000000-0000-0000-0000-000000000001";
		private const string N2 = "10000000-0000-0000-0000-000000000002";
		private const string T1 = "20000000-0000-0000-0000-000000000001";
		/// <summary>
		/// The access object is built on this transaction, so the rolled-back blocks and
		/// StandIn.Run see the same uncommitted writes.
		/// </summary>
		private readonly TransactionWrapper mTrans;
		private readonly MakingListAccess mAccess;

		public MakingListAccessTests(StandIn standIn)
		{
			LoginData login = standIn.Login();
			mTrans = standIn.NewTransaction(login);
			mAccess = new MakingListAccess(login, mTrans);
		}

		/// <summary>The list of ML1 in V01 as "N|T organ-period:state:order" of rows at the organ (all when "").</summary>
		private string List(string organ)
		{
			// An empty organ passes false for the flag, and rows of every organ come back. The
			// -9999 values in the integer slots leave periods and states unfiltered, as the
			// all-organ string in the query test shows.
			DataTable rows = mAccess.QueryBudgetDataList("ML1", "V01", organ, null, "", "", "", -9999, -9999, organ != "", -9999).Tables[0];
			// Each row becomes kind, organ, period, state and order. For example, numeric N1 at
			// period 2 in state 1 with order 2 reads "N0101-2:1:2".
			return string.Join(",", rows.Rows.Cast<DataRow>().Select(r => ((bool)r["bIsText"] ? "T" : "N") + r["cCaliberCode1"] + "-" + r["iPeriod"] + ":" + r["iState"] + ":" + r["iOrder"]));
		}

		private static string Rows(params string[] ids)
		{
			// Each argument is "id/period", split on '/'. Rows(N1 + "/2") gives one row element
			// with cFBDId N1, iPeriodType 0 and iPeriod 2. Callers add iOrder by replacing "/>",
			// which only touches row elements because "</rows>" contains no "/>".
			return "<rows>" + string.Concat(ids.Select(r => "<row cFBDId='" + r.Split('/')[0] + "' iPeriodType='0' iPeriod='" + r.Split('/')[1] + "'/>")) + "</rows>";
		}

		/// <summary>
		/// Adds one period-type-0 row of form ML1 in version V01 under the Organ caliber only. The
		/// first period figure is whatever is passed: a decimal for numeric sets, a string for text
		/// sets.
		/// </summary>
		private static void AddRow(BudgetDataAntetype set, string id, string item, string target, string organ, object period1, params int[] listPeriods)
		{
			DataRow row = set.BG_FormBGDatas.NewRow();
			row["cFBDId"] = id;
			row["cFormCode"] = "ML1";
			row["cItemCode"] = item;
			row["cTargetCode"] = target;
			row["iPeriodType"] = (short)0;
			row["cCaliberKey1"] = "Organ";
			row["cCaliberCode1"] = organ;
			row["cCaliberKey2"] = row["cCaliberCode2"] = row["cCaliberKey3"] = row["cCaliberCode3"] = "";
			row["cVersionCode"] = "V01";
			row["bDynamic"] = false;
			row["fPeriod1"] = period1;
			set.BG_FormBGDatas.Rows.Add(row);
			// Only sets that carry a BG_FormListBGDatas table get list rows. Each list period p
			// adds (id, p, p + 2), and the third value reads back as the order: period 3 gives
			// order 5 in the save test.
			DataTable lists = set.Tables["BG_FormListBGDatas"];
			if (lists != null)
				foreach (int period in listPeriods)
					lists.Rows.Add(id, (short)period, period + 2);
		}

		[Fact]
		public void SavedRowsGetTheirListRowsAndUnderAControlVersionTheirExecutionRows()
		{
			BudgetData data = new BudgetData();
			BudgetDataText text = new BudgetDataText();
			BudgetDataList list = new BudgetDataList();
			BudgetDataListText listText = new BudgetDataListText();
			// The plain and list sets get the same numeric rows: N1 at 0101 with list period 3,
			// and a new row at organ 02 with list period 1.
			foreach (BudgetDataAntetype set in new BudgetDataAntetype[] { data, list })
			{
				AddRow(set, N1, "ML01", "B1300001", "0101", 11m, 3);
				AddRow(set, "30000000-0000-0000-0000-000000000001", "ML01", "B1300001", "02", 7m, 1);
			}
			foreach (BudgetDataAntetype set in new BudgetDataAntetype[] { text, listText })
				AddRow(set, "30000000-0000-0000-0000-000000000002", "ML02", "B1370001", "02", "road", 1);

			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// The order XML moves N1's period-2 list row to order 9 during the save. Success
				// comes back as the string "true".
				Assert.Equal("true", mAccess.SaveBudgetDataList(data, text, list, listText, Rows(N1 + "/2").Replace("/>", " iOrder='9'/>"), "V01", "ML1", "0101", "dave"));
				// The new N1 period-3 row has order 5, the two organ-02 rows order 3, and the
				// reordered period-2 row sits last at order 9. All new rows start in state 0.
				Assert.Equal("N0101-1:0:1,N0102-1:0:1,T0101-1:2:1,N02-1:0:3,T02-1:0:3,N0101-3:0:5,N0101-2:1:9", List(""));
				Assert.Equal(11m, StandIn.Run(mTrans, "select fPeriod1 from BG_FormBGDatas where cFBDId = '" + N1 + "'"));
				// The new text list row at organ 02 takes the user passed to the save as its
				// organizer.
				Assert.Equal("dave", StandIn.Run(mTrans, "select cOrganizer from BG_FormListBGDatas l inner join BG_FormBGTextDatas d on d.cFBDId = l.cFBDId where d.cCaliberCode1 = '02'"));
				// The numeric rows get execution rows (N1 has one) and list rows; the text target has no execution target.
				Assert.Equal("B2300001-0101:13,B2300001-02:1", Exec());
			});
			// A list row past the made state cannot be saved over: nothing is kept.
			list = new BudgetDataList();
			// This set's N1 period-2 row is already submitted in the seed, which makes the whole
			// save refuse.
			AddRow(list, N1, "ML01", "B1300001", "0101", 11m, 2);
			// The refusal returns "false" and leaves its message in ShareString instead of
			// throwing. The checks after it show fPeriod1 still at 10 and the list untouched.
			Assert.Equal("false", mAccess.SaveBudgetDataList(data, text, list, listText, "", "V01", "ML1", "0101", "dave"));
			Assert.Equal("要保存的预算行数据不是编制状态，请重新刷新数据！", mAccess.ShareString);
			Assert.Equal(10m, StandIn.Run(mTrans, "select fPeriod1 from BG_FormBGDatas where cFBDId = '" + N1 + "'"));
			Assert.Equal("N0101-1:0:1,N0102-1:0:1,T0101-1:2:1,N0101-2:1:2", List(""));
		}

		[Fact]
		public void SavingUnderAVersionWithoutControlWritesNoExecutionRows()
		{
			BudgetData data = new BudgetData();
			BudgetDataList list = new BudgetDataList();
			foreach (BudgetDataAntetype set in new BudgetDataAntetype[] { data, list })
				AddRow(set, N1, "ML01", "B1300001", "0101", 4m, 1);
			// Both sets move to V02, the version without control.
			data.BG_FormBGDatas.Rows[0]["cVersionCode"] = list.BG_FormBGDatas.Rows[0]["cVersionCode"] = "V02";
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				Assert.Equal("true", mAccess.SaveBudgetDataList(data, new BudgetDataText(), list, new BudgetDataListText(), "", "V02", "ML1", "0101", "dave"));
				Assert.Equal(1, mAccess.QueryBudgetDataList("ML1", "V02", "0101", null, "dave", "", "", 1, 1, true, 0).Tables[0].Rows.Count);
				// The execution view still holds only the seeded 0101 period-1 row; nothing was
				// added for the saved row.
				Assert.Equal("B2300001-0101:1", Exec());
			});
		}

		[Fact]
		public void TheListIsQueriedByOrganStatePersonAndPeriodWithItsExecutionSide()
		{
			// With an organ given, the flag is true and only the 0101 rows come back.
			Assert.Equal("N0101-1:0:1,T0101-1:2:1,N0101-2:1:2", List("0101"));
			Assert.Equal("N0101-1:0:1,N0102-1:0:1,T0101-1:2:1,N0101-2:1:2", List(""));
			// The caliber table is keyed by caliber position 1 and holds a key and a code. Its
			// 0102 outweighs the organ argument 0101, so only N2 returns.
			Hashtable organ = new Hashtable { { 1, new ArrayList { "Organ", "0102" } } };
			Assert.Equal(new[] { N2 }, Ids(mAccess.QueryBudgetDataList("ML1", "V01", "0101", organ, "", "", "", -9999, -9999, true, -9999)));
			// Persons in the first two slots, period range 2..2 and state 1 pick N1's submitted
			// period-2 row.
			Assert.Equal(new[] { N1 }, Ids(mAccess.QueryBudgetDataList("ML1", "V01", "0101", null, "bob", "bob", "", 2, 2, true, 1)));
			// A person in the third slot, with no organ, finds the audited text row T1.
			Assert.Equal(new[] { T1 }, Ids(mAccess.QueryBudgetDataList("ML1", "V01", "", null, "", "", "ann", -9999, -9999, false, -9999)));
			// An organ that is not end grade sees the rows of the organs under it.
			Assert.Equal(3, Ids(mAccess.QueryBudgetDataList("ML1", "V01", "01", null, "", "", "", -9999, -9999, false, -9999)).Length);
			Assert.Empty(Ids(mAccess.QueryBudgetDataList("ML1", "V01", "02", null, "", "", "", -9999, -9999, false, -9999)));
			// The same organ under V02 comes back empty, so the version filters the list.
			Assert.Empty(Ids(mAccess.QueryBudgetDataList("ML1", "V02", "0101", null, "", "", "", -9999, -9999, true, -9999)));

			// The execution side of 0101 holds one row, for target B2300001 rather than the list's
			// B1300001.
			DataRow exec = mAccess.QueryExecBudgetDataList("ML1", "0101", null, -9999, -9999, true).Tables[0].Rows.Cast<DataRow>().Single();
			Assert.Equal("B2300001", exec["cTargetCode"]);
			Assert.Equal(1, exec["iOrder"]);
			Assert.Empty(mAccess.QueryExecBudgetDataList("ML1", "0102", null, -9999, -9999, true).Tables[0].Rows);
			// A known form gives its period type, here 0. An unknown form gives -1 instead of
			// throwing.
			Assert.Equal(0, mAccess.GetPeriodType("ML1"));
			Assert.Equal(-1, mAccess.GetPeriodType("ML9"));
		}

		private static string[] Ids(DataSet set)
		{
			// Distinct keeps each id once, so N1 with two list periods counts once.
			return set.Tables[0].Rows.Cast<DataRow>().Select(r => r["cFBDId"].ToString()).Distinct().ToArray();
		}

		/// <summary>The execution rows of ML01 as "target-organ:periods listed".</summary>
		private string Exec()
		{
			// An empty organ with a false flag reads execution rows of every organ.
			DataTable rows = mAccess.QueryExecBudgetDataList("ML1", "", null, -9999, -9999, false).Tables[0];
			// Rows are grouped by target and organ, groups are sorted by key, and each group's
			// periods are sorted and joined without a separator. Periods 1 and 3 at 0101 give
			// "B2300001-0101:13".
			return string.Join(",", rows.Rows.Cast<DataRow>().GroupBy(r => r["cTargetCode"] + "-" + r["cCaliberCode1"]).OrderBy(g => g.Key)
				.Select(g => g.Key + ":" + string.Join("", g.Select(r => r["iPeriod"].ToString()).OrderBy(p => p))));
		}

		[Fact]
		public void TheLastOrderAndTheLinesOfTheListAreRead()
		{
			// The result is the highest order among the organ's list rows: 2 at 0101 (N1 period 2)
			// and 1 at 0102.
			Assert.Equal(2, mAccess.GetBudgetListRow("ML1", "V01", "0101"));
			Assert.Equal(1, mAccess.GetBudgetListRow("ML1", "V01", "0102"));
			// The execution count works the same way and gives 0 for an organ with no execution
			// rows.
			Assert.Equal(1, mAccess.GetExecBudgetListRow("ML1", "0101"));
			Assert.Equal(0, mAccess.GetExecBudgetListRow("ML1", "0102"));
			Hashtable organ = new Hashtable { { 1, new ArrayList { "Organ", "0101" } } };
			// This overload takes a caliber table, three person slots, a period range and a state.
			Assert.Equal(2, mAccess.GetBudgetListRow("ML1", "V01", "", organ, "bob", "", "", 1, 2, -9999));
			Assert.Equal(1, mAccess.GetBudgetListRow("ML1", "V01", "", organ, "", "", "ann", -9999, -9999, 2));
			// An empty caliber table with period 3, where no list row exists, gives 0.
			Assert.Equal(0, mAccess.GetBudgetListRow("ML1", "V01", "", new Hashtable(), "", "", "", 3, 3, -9999));

			// Each list line of the form at the organ is keyed item#target#organ. The keys are
			// sorted because the returned order is not checked.
			FormConstituteCollection lines = mAccess.getListFormConstitue("ML1", "V01", "0101");
			Assert.Equal(new[] { "ML01#B1300001#0101", "ML02#B1370001#0101" }, lines.Cast<FormConstitute>().Select(c => c.HashKey).OrderBy(k => k));
		}

		[Fact]
		public void RowsAreSubmittedAndTakenBack()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Both rows move from state 0 to 1 and record the submitter passed.
				mAccess.SubmitBudgetDataList(Rows(N1 + "/1", N2 + "/1"), "carl");
				Assert.Equal("N0101-1:1:1,N0102-1:1:1,T0101-1:2:1,N0101-2:1:2", List(""));
				Assert.Equal("carl", StandIn.Run(mTrans, "select cSubmitter from BG_FormListBGDatas where cFBDId = '" + N2 + "'"));
				// isAllSameState holds at 0102, whose only row is now submitted, but not at 0101,
				// where T1 stays in state 2. isHaveState asks whether any row at the organ is in
				// the state.
				Assert.True(mAccess.isAllSameState("ML1", "V01", "0102", 1));
				Assert.False(mAccess.isAllSameState("ML1", "V01", "0101", 1));
				Assert.True(mAccess.isHaveState("ML1", "V01", "0101", 2));
				Assert.False(mAccess.isHaveState("ML1", "V01", "0102", 0));

				// Taking back N1 period 2 returns it to state 0 and sets its submitter to an empty
				// string.
				mAccess.CancelSubmitBudgetDataList(Rows(N1 + "/2"));
				Assert.Equal("N0101-1:1:1,N0102-1:1:1,T0101-1:2:1,N0101-2:0:2", List(""));
				Assert.Equal("", StandIn.Run(mTrans, "select cSubmitter from BG_FormListBGDatas where cFBDId = '" + N1 + "' and iPeriod = 2"));
			});
			// One row not made stops the batch: the rows before it stay as they were.
			Exception e = Assert.Throws<Exception>(() => mAccess.SubmitBudgetDataList(Rows(N2 + "/1", N1 + "/2"), "carl"));
			Assert.Equal("要提交的行数据不是编制状态，请重新刷新数据！", e.Message);
			// Cancelling needs state 1, and N2 period 1 is in state 0.
			e = Assert.Throws<Exception>(() => mAccess.CancelSubmitBudgetDataList(Rows(N2 + "/1")));
			Assert.Equal("要取消提交的行数据不是提交状态，请重新刷新数据！", e.Message);
			Assert.Equal("N0101-1:0:1,N0102-1:0:1,T0101-1:2:1,N0101-2:1:2", List(""));
		}

		[Fact]
		public void RowsAreAuditedAndTakenBack()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Auditing moves N1 period 2 from state 1 to 2 and records the auditor. Cancelling
				// T1's audit moves it from 2 back to 1 and empties the auditor.
				mAccess.AuditingBudgetDataList(Rows(N1 + "/2"), "dave");
				mAccess.CancelAuditingBudgetDataList(Rows(T1 + "/1"));
				Assert.Equal("N0101-1:0:1,N0102-1:0:1,T0101-1:1:1,N0101-2:2:2", List(""));
				Assert.Equal("dave", StandIn.Run(mTrans, "select cAuditor from BG_FormListBGDatas where cFBDId = '" + N1 + "' and iPeriod = 2"));
				Assert.Equal("", StandIn.Run(mTrans, "select cAuditor from BG_FormListBGDatas where cFBDId = '" + T1 + "'"));
			});
			// Auditing needs state 1 and cancelling needs state 2. Each refusal throws a plain
			// Exception carrying its message.
			Exception e = Assert.Throws<Exception>(() => mAccess.AuditingBudgetDataList(Rows(N1 + "/1"), "dave"));
			Assert.Equal("要审核的行数据不是提交状态，请重新刷新数据！", e.Message);
			e = Assert.Throws<Exception>(() => mAccess.CancelAuditingBudgetDataList(Rows(N1 + "/2")));
			Assert.Equal("要取消审核的行数据不是审核状态，请重新刷新数据！", e.Message);
		}

		[Fact]
		public void DeletedListRowsTakeTheirFiguresAndEmptiedRowsAlongAndTheOrdersClose()
		{
			BudgetDataList list = new BudgetDataList();
			BudgetDataListText listText = new BudgetDataListText();
			// Each set names one list row to drop through its DSBudgetDataLists table: N1 period 1
			// and T1 period 1.
			AddRow(list, N1, "ML01", "B1300001", "0101", 10m);
			list.DSBudgetDataLists.Rows.Add(N1, (short)1, 1);
			AddRow(listText, T1, "ML02", "B1370001", "0101", "new hall");
			listText.DSBudgetDataLists.Rows.Add(T1, (short)1, 1);
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				Assert.True(mAccess.DelBudgetDataList(list, listText, "V01", "ML1", "0101"));
				// N1's period-2 row closes up from order 2 to 1.
				Assert.Equal("N0101-2:1:1", List("0101"));
				// The deleted period's figure drops to 0 while period 2 keeps 20, so N1's data row
				// stays. T1 had no other list row, and its text row goes.
				Assert.Equal(0m, StandIn.Run(mTrans, "select fPeriod1 from BG_FormBGDatas where cFBDId = '" + N1 + "'"));
				Assert.Equal(20m, StandIn.Run(mTrans, "select fPeriod2 from BG_FormBGDatas where cFBDId = '" + N1 + "'"));
				Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_FormBGTextDatas where cFormCode = 'ML1'"));
				// The execution row lost its only list row, so it went too.
				Assert.Equal("", Exec());
				Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_FormFactDatas where cItemCode = 'ML01'"));
			});
		}

		[Fact]
		public void AnOrgansExecutionDataIsDeletedUnlessItsFormIsSubmitted()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// A BG_FormData row in state 2 for 0102 makes the call for that organ return
				// false, with the Making.5029 resource text in ShareString.
				StandIn.Run(mTrans, "insert into BG_FormData (cFormCode, cVersionCode, cOrganCode, iState) values ('ML1', 'V01', '0102', 2)");
				Assert.False(mAccess.DelOrganDataForFact("ML1", "0102"));
				Assert.Equal(BudgetResMgr.GetResString("Making.5029"), mAccess.ShareString);
				// For 0101 the call succeeds, and the Exec view is empty afterwards.
				Assert.True(mAccess.DelOrganDataForFact("ML1", "0101"));
				Assert.Equal("", Exec());
			});
		}

		[Fact]
		public void AFormThatStillMatchesItsRowsKeepsThemAndTheExecutionSideIsCompleted()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// With the form's items unchanged, all four list rows stay.
				Assert.True(mAccess.AdjustBudgetData("ML1"));
				Assert.Equal(4, mAccess.QueryBudgetDataList("ML1", "V01", "", null, "", "", "", -9999, -9999, false, -9999).Tables[0].Rows.Count);

				// Execution rows are rebuilt from the V01 lists: 0101 gets periods 1 and 2, and
				// 0102 gets period 1.
				mAccess.AdjustExecDatasForLists("V01");
				Assert.Equal("B2300001-0101:12,B2300001-0102:1", Exec());

				// Once the form's items change, every row of the form goes.
				StandIn.Run(mTrans, "delete from BG_FormItemTarget where cFormCode = 'ML1' and cItemCode = 'ML02'");
				// This ML9 row shares item, target and Organ caliber with N1 but belongs to
				// another form and version.
				StandIn.Run(mTrans, "insert into BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cVersionCode) values ('ML9', 'ML01', 'B1300001', 'Organ', '0101', 'V02')");
				Assert.True(mAccess.AdjustBudgetData("ML1"));
				// Another form's row of the same item, target and calibers stays.
				Assert.Equal(1, StandIn.Run(mTrans, "select count(*) from BG_FormBGDatas where cFormCode = 'ML9'"));
				Assert.Equal("", List(""));
				Assert.Equal("", Exec());
				Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_FormFactDatas where cItemCode = 'ML01'"));
				Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_FormBGTextDatas where cFormCode = 'ML1'"));
			});
		}

		[Fact]
		public void OrdersAreSetReadAndCleared()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// N1 period 1 gets order 4 and moves to the end. The 0101 execution row follows,
				// so its highest order becomes 4.
				mAccess.UpdateOrder(Rows(N1 + "/1").Replace("/>", " iOrder='4'/>"), mTrans);
				Assert.Equal("N0101-1:0:4", List("0101").Split(',').Last());
				Assert.Equal(4, mAccess.GetExecBudgetListRow("ML1", "0101"));

				// clearRepeatRow renumbers the 0101 orders back to 1, 1, 2 and the execution order
				// back to 1.
				Assert.True(mAccess.clearRepeatRow("ML1", "V01", "0101"));
				Assert.Equal("N0101-1:0:1,T0101-1:2:1,N0101-2:1:2", List("0101"));
				Assert.Equal(1, mAccess.GetExecBudgetListRow("ML1", "0101"));

				// The key holds organ 0101, empty fields between "<>" separators and a trailing 1.
				// Both 0101 rows with period 1 and order 1 take order 3, and the "Exec" call sets
				// the execution row to 5.
				mAccess.doClearRepeat("Budget", "ML1", "V01", new Hashtable { { "0101<><><>1", 3 } });
				mAccess.doClearRepeat("Exec", "ML1", "V01", new Hashtable { { "0101<><><>1", 5 } });
				Assert.Equal("N0101-2:1:2,N0101-1:0:3,T0101-1:2:3", List("0101"));
				Assert.Equal(5, mAccess.GetExecBudgetListRow("ML1", "0101"));
			});
		}
	}
}
