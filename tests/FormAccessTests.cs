/*
 * Tests FormAccess on the stored forms FX1, FX2 and FX3. It covers form definitions and their
 * content, style data and its dirty flag, the coordinate, hypothesis and input-caliber layouts,
 * and analysis conditions and target columns. It also covers the audit flag, lookups of input
 * items and target groups, checks of where archives and items are used, and the constitutes that
 * place budget cells. Each test builds one FormAccess on the login and TransactionWrapper it gets
 * from the class fixture. Writes run inside StandIn.InRolledBackTransaction, and reads after the
 * block check the stored state. Several writes called again after the block are expected to throw
 * AppException.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
	/// <summary>FormAccess on the forms of data_formx.sql (FX1, FX2, FX3); writes run in a transaction rolled back.</summary>
	public class FormAccessTests : IClassFixture<StandIn>
	{
		private readonly TransactionWrapper mTrans;
		private readonly FormAccess mAccess;

		public FormAccessTests(StandIn standIn)
		{
			LoginData login = standIn.Login();
			mTrans = standIn.NewTransaction(login);
			mAccess = new FormAccess(login, mTrans);
		}

		/// <summary>
		/// Maps any collection to codes with the given selector, keeps only codes starting with FX
		/// and sorts them. Rows of other forms or items therefore never enter a comparison.
		/// </summary>
		private static string[] Codes(IEnumerable items, Func<object, string> code)
		{
			return items.Cast<object>().Select(code).Where(c => c.StartsWith("FX")).OrderBy(c => c).ToArray();
		}

		[Fact]
		public void FormDefinitionsAreReadSavedAndDeleted()
		{
			Form fx1 = mAccess.GetForm("FX1");
			// Nine fields in one assert; the form has a single caliber key, Organ.
			Assert.Equal(new object[] { "Fx form one", "FXG", BGEnum.FormType.InputForm, BGEnum.SourceEnum.自定, (BGEnum.MoneyUnitEnum)1, "demo", "", 1, "Organ" },
				new object[] { fx1.Name, fx1.GenreCode, fx1.Type, fx1.Source, fx1.MoneyUnit, fx1.Designer, fx1.Auditor, fx1.RelativeYear, fx1.CaliberKeys.Cast<string>().Single() });
			Assert.NotEqual("", fx1.Stamp);
			// FX3 reads true for both IsDynamic and IsMakingDutyOrganSame.
			Assert.True(mAccess.GetForm("FX3").IsDynamic && mAccess.GetForm("FX3").IsMakingDutyOrganSame);
			// Filtered by type, FX2 drops out; it reads back as an analysis form later.
			Assert.Equal(new[] { "FX1", "FX3" }, Codes(mAccess.GetForms(BGEnum.FormType.InputForm), f => ((Form)f).Code));
			Assert.Equal(new[] { "FX1", "FX2", "FX3" }, Codes(mAccess.GetForms(), f => ((Form)f).Code));
			// A missing form throws AppException with Form.Deleted rather than returning null.
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetForm("FX9")).Message);

			// The empty caliber collection and table give FX4 no calibers and no combinations.
			FormContent content = new FormContent { BgForm = new Form { Code = "FX4", Name = "Fx new", Type = BGEnum.FormType.InputForm, Designer = "demo" }, CaliberContents = new ArchiveContentCollection(), DelCaliberCombinations = new DataTable() };
			content.ItemTargets = new ItemTargetCollection { new ItemTarget { ItemCode = "FX02", ItemGroup = "G", TargetCode = "B1300001", IsInputPoint = true } };
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// The first save inserts FX4 with its one item target.
				mAccess.SaveFormContent(content);
				Assert.True(mAccess.Contain("FX4"));
				// Re-reading FX4 before changing it turns the second save into an update of that
				// form and its item target.
				content.BgForm = mAccess.GetForm("FX4");
				content.BgForm.Name = "Fx renamed";
				content.BgForm.IsRowMaking = true;
				content.ItemTargets[0].TargetCode = "B1200002";
				mAccess.SaveFormContent(content);
				Assert.Equal("Fx renamed", mAccess.GetForm("FX4").Name);
				Assert.True(mAccess.GetForm("FX4").IsRowMaking);
				Assert.Equal("B1200002", mAccess.GetFormContent("FX4").ItemTargets.Single().TargetCode);

				// Deleting FX1 also clears its hypotheses and item groups.
				mAccess.Delete("FX1");
				Assert.False(mAccess.Contain("FX1"));
				Assert.Empty(mAccess.GetFormHypothesis("FX1"));
				Assert.Empty(mAccess.GetItemGroups("FX1"));
			});
			Assert.True(mAccess.Contain("FX1"));
			Assert.False(mAccess.Contain("FX4"));
			Assert.Throws<AppException>(() => mAccess.Delete("FX1"));
			// An item that no longer exists undoes the whole save.
			content.BgForm = new Form { Code = "FX6", Name = "Fx lost" };
			// FX9 is not a stored item, so the save is refused with the message below and FX6 is
			// not left behind.
			content.ItemTargets[0].ItemCode = "FX9";
			Assert.Equal("该预算表的预算项目已经不存在，请重新保存！", Assert.ThrowsAny<Exception>(() => mAccess.SaveFormContent(content)).Message);
			Assert.False(mAccess.Contain("FX6"));
		}

		[Fact]
		public void StyleDataIsSavedAndLoadedWithItsDirtyFlagAndSource()
		{
			// FX2 has stored style: its option XML, a clear dirty flag, reference row 4, and the
			// form itself with its auditor.
			StyleData saved = mAccess.GetStyleData("FX2");
			Assert.Equal(new object[] { "<StyleOption><StartX>3</StartX></StyleOption>", false, 4, "ann" }, new object[] { saved.StyleOption, saved.IsStyleDirty, saved.DynamicRefRow, saved.Form.Auditor });
			Assert.Equal(new byte[] { 10, 11, 12 }, saved.StyleFile);
			// FX1 has no stored style, so it reads as dirty with no file. Its option is built from
			// the form, with CostOther among the row titles and the Organ archive among the column
			// titles.
			StyleData fresh = mAccess.GetStyleData("FX1");
			Assert.True(fresh.IsStyleDirty);
			Assert.Null(fresh.StyleFile);
			XmlDocument option = new XmlDocument();
			option.LoadXml(fresh.StyleOption);
			Assert.Equal("CostOther", option.SelectSingleNode("/StyleOption/RowTitle/Item").InnerText);
			Assert.Equal("Organ", ((XmlElement)option.SelectSingleNode("/StyleOption/ColTitle/Archive")).GetAttribute("Key"));
			// Only FX2 reports a changed group style.
			Assert.True(mAccess.IsGroupStyleChanged("FX2"));
			Assert.False(mAccess.IsGroupStyleChanged("FX1"));

			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Saves FX1's style, then clears its dirty flag in a separate call.
				mAccess.SaveStyleData(new StyleData { Form = fresh.Form, StyleOption = "<S/>", StyleFile = new byte[] { 1, 2 }, DynamicRefRow = 7 });
				mAccess.SetStyleDirty("FX1", false);
				// Setting FX2's style source makes IsGroupStyleChanged false for it.
				mAccess.UpdateStyleSource("FX2", BGEnum.SourceEnum.集团);
				StyleData read = mAccess.GetStyleData("FX1");
				Assert.Equal(new object[] { "<S/>", false, 7 }, new object[] { read.StyleOption, read.IsStyleDirty, read.DynamicRefRow });
				Assert.Equal(new byte[] { 1, 2 }, read.StyleFile);
				Assert.False(mAccess.IsStyleDirty("FX1"));
				Assert.False(mAccess.IsGroupStyleChanged("FX2"));
			});
			Assert.Throws<AppException>(() => mAccess.SetStyleDirty("FX1", false));
			// For a missing form, both reads throw Form.Deleted.
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetStyleData("FX9")).Message);
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.IsStyleDirty("FX9")).Message);
		}

		[Fact]
		public void CoordinateAndHypothesisConstitutesAreSavedAndRead()
		{
			CoordinateConstituteTable layout = mAccess.GetDownCoordinateConstitute("FX1");
			// Each entry is item|first caliber code|position; rows with an empty item or code are
			// part of the layout too.
			Assert.Equal(new[] { "||1", "||1", "|0202|2", "FX0101||1", "FX0101|02|4", "FX0101|0201|1", "FX0101|0201|2", "FX02|0201|3" }, layout.Rows.Cast<DataRow>().Select(r => r["cItemCode"] + "|" + r["cCaliberCode1"] + "|" + r["iPosition"]).OrderBy(s => s));
			FormHypothesisCollection hyps = mAccess.GetFormHypothesis("FX1");
			Assert.Equal(new[] { "FXH1|ByRow", "FXH2|ByRowAndColumn" }, hyps.Select(h => h.HypCode + "|" + h.Dimension).OrderBy(s => s));

			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Keeps only the first row and gives it X as its second caliber code.
				while (layout.Rows.Count > 1)
					layout.Rows.RemoveAt(1);
				layout.Rows[0]["cCaliberCode2"] = "X";
				mAccess.SaveCoordinateConstitute("FX1", layout);
				// After regulation, X sits in the first caliber slot and the other two are empty.
				mAccess.RegulateCaliberSequenceInCoordinateConstitute(mAccess.GetForm("FX1"));
				DataRow row = mAccess.GetDownCoordinateConstitute("FX1").Rows.Cast<DataRow>().Single();
				Assert.Equal("X||", row["cCaliberCode1"] + "|" + row["cCaliberCode2"] + "|" + row["cCaliberCode3"]);

				// Saving replaces all of FX1's hypotheses, so only FXH2 by column at row 5
				// remains.
				mAccess.SaveHypConstitute("FX1", new FormHypothesisCollection { new FormHypothesis { Col = -1, Row = 5, HypCode = "FXH2", Dimension = BGEnum.HypothesisDimension.ByColumn } });
				Assert.Equal("FXH2|ByColumn|5", mAccess.GetFormHypothesis("FX1").Select(h => h.HypCode + "|" + h.Dimension + "|" + h.Row).Single());
				// An unknown hypothesis code fails with an exception.
				Exception e = Assert.ThrowsAny<Exception>(() => mAccess.SaveHypConstitute("FX1", new FormHypothesisCollection { new FormHypothesis { HypCode = "FXH9" } }));
				Assert.Equal("插入的预算假设已经不存在，请重新刷新数据！", e.Message);
			});
			// The rollback brings back FX1's two hypotheses.
			Assert.Equal(2, mAccess.GetFormHypothesis("FX1").Count);
			Assert.Throws<AppException>(() => mAccess.SaveCoordinateConstitute("FX1", layout));
		}

		[Fact]
		public void ContentCarriesItemsTargetsCalibersAndTakenCombinations()
		{
			FormContent content = mAccess.GetFormContent("FX1");
			Assert.IsType<FormContent>(content);
			// Item targets come in stored order, each with its period type as a short and its
			// input flag.
			Assert.Equal(new[] { "FX0101|B1300001|0|True", "FX02|B1300001|1|True", "FX02|B1200002|0|False" }, content.ItemTargets.Select(t => t.ItemCode + "|" + t.TargetCode + "|" + (short)t.PeriodType + "|" + t.IsInputPoint));
			Assert.Equal(new[] { "FX0101", "FX02" }, content.Items.Cast<Item>().Select(i => i.ItemCode).OrderBy(c => c));
			Assert.Equal(2, content.Targets.Count);
			// The single caliber content is the organ archive, with one column and rows of code
			// and name.
			ArchiveContent organ = content.CaliberContents.Single();
			Assert.Equal("机构分类", organ.Archive.Columns.Cast<ArchiveColumn>().Single().ColumnName);
			Assert.Equal(new[] { "0201|销售一组", "0202|销售二组" }, organ.ColumnData.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r["机构名称"]));
			// The combination table holds one row, with 0202 in its Organ column.
			Assert.Equal("0202", content.DelCaliberCombinations.Rows.Cast<DataRow>().Single()["Organ"]);
			// The content read throws Form.Deleted for a missing form as well.
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetFormContent("FX9")).Message);
		}

		[Fact]
		public void InputItemsAndTheirFormsAreFound()
		{
			Assert.Equal(new[] { "FX0101|B1300001", "FX02|B1300001" }, mAccess.GetInputItemTargets("FX1").Select(t => t.ItemCode + "|" + t.TargetCode).OrderBy(s => s));
			Assert.Equal(new[] { "FX0101", "FX02" }, Codes(mAccess.GetInputItemByFormCode("FX1"), c => (string)c));
			// Only the given codes that are input items come back, so FX01 drops out; an empty
			// list gives an empty result.
			Assert.Equal(new[] { "FX0102", "FX02" }, Codes(mAccess.GetInputItems(new ArrayList { "FX0102", "FX02", "FX01" }), c => (string)c));
			Assert.Empty(mAccess.GetInputItems(new ArrayList()));
			Assert.Equal(new[] { "FX0101", "FX0102", "FX02" }, Codes(mAccess.GetUsedItems(), i => ((Item)i).ItemCode));
			// FX0102 is input for group 001 on FX3. FX02 has no input form for 002, so the result
			// is an empty string.
			Assert.Equal("FX3", mAccess.GetInputFormCode("FX0102", "001"));
			Assert.Equal("", mAccess.GetInputFormCode("FX02", "002"));
			Assert.False(mAccess.IsInputPoint("FX02", "002"));
			Assert.Equal("FX1", mAccess.GetItemTargetFormCode(new ItemTarget { ItemCode = "FX02", TargetCode = "B1300001" }));
			Assert.Equal((BGEnum.PeriodType)1, mAccess.GetInputItemTargetGroup("FX02", "001").PeriodType);
			Assert.Null(mAccess.GetInputItemTargetGroup("FX02", "002"));

			ItemTargetGroupCollection asked = new ItemTargetGroupCollection { new ItemTargetGroup { ItemCode = "FX02", TargetGroup = "001" }, new ItemTargetGroup { ItemCode = "FX0102", TargetGroup = "001" } };
			// Looks up the input form of each asked item and group, keyed item#group. It also
			// fills IsInput and PeriodType on the asked objects.
			Hashtable forms = mAccess.GetInputFormCodes(asked);
			Assert.Equal(new[] { "FX1", "FX3" }, new[] { (string)forms["FX02#001"], (string)forms["FX0102#001"] });
			Assert.True(asked["FX02#001"].IsInput);
			Assert.Equal((BGEnum.PeriodType)1, asked["FX0102#001"].PeriodType);
			asked.Add(new ItemTargetGroup { ItemCode = "FX02", TargetGroup = "002" });
			// One pair that is not an input point makes the whole call throw Form.NotInputPoint.
			Assert.Equal("Form.NotInputPoint", Assert.Throws<AppException>(() => mAccess.GetInputFormCodes(asked)).Message);
		}

		[Fact]
		public void TargetGroupsOfItemsAreListedWhereTheFormTakesThem()
		{
			// Both return XML lists, the first of group names and the second of group codes; FX3
			// takes no group of FX02, so its list is empty.
			Assert.Equal("<TargetGroups><TargetGroup>收入</TargetGroup></TargetGroups>", mAccess.GetTargetGroupRef("FX02", "FX1"));
			Assert.Equal("<TargetGroups><TargetGroup>001</TargetGroup></TargetGroups>", mAccess.GetTargetGroupCodeRef("FX02", "FX1"));
			Assert.Equal("<TargetGroups></TargetGroups>", mAccess.GetTargetGroupCodeRef("FX02", "FX3"));
			Assert.Equal(new[] { "001|收入" }, mAccess.GetInputTargetGroupsByItemCode("FX01").Cast<TargetGroup>().Select(g => g.Code + "|" + g.Name));
			Assert.Empty(mAccess.GetInputTargetGroupsByItemCode("FX9"));
			TargetColumnCollection columns = mAccess.GetTargetColumns();
			// Every target column, codes 1 to 5.
			Assert.Equal(new[] { "1", "2", "3", "4", "5" }, columns.Select(c => c.Code));
		}

		[Fact]
		public void CaliberCombinationsAreReadAndReplacedWithTheirInputFlags()
		{
			// One archive for FX0101 and group 001; a pair that is not an input point throws
			// Form.NotInputPoint.
			Assert.Equal("预算机构", mAccess.GetFormCaliberTypes("FX0101", "001").Cast<Archive>().Single().Name);
			Assert.Equal("Form.NotInputPoint", Assert.Throws<AppException>(() => mAccess.GetFormCaliberTypes("FX02", "002")).Message);
			// The used organ caliber codes include 0201 and 0202.
			Assert.Superset(new[] { "0201", "0202" }.ToHashSet(), mAccess.GetUsedCaliberItems("Organ").Cast<CaliberItem>().Select(i => i.CaliberCode).ToHashSet());
			InputCaliberCombinationTable table = mAccess.GetInputCaliberCombinationTable("FX1");
			// Both stored combinations of FX1 are input.
			Assert.Equal(new[] { "0201|1", "0202|1" }, table.Rows.Cast<DataRow>().Select(r => r["cCaliberCode1"] + "|" + r["bInput"]).OrderBy(s => s));

			FormContent content = mAccess.GetFormContent("FX1");
			DataTable combinations = new DataTable();
			combinations.Columns.Add("Organ");
			foreach (string code in new[] { "02", "0201", "01" })
				combinations.Rows.Add(code);
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// The organ archive is graded, so "02" is cleared as the parent of "0201".
				mAccess.InsertInputFormCaliberCombinations(content, combinations);
				// 01 and 0201 are input; 02 stays with bInput 0.
				table = mAccess.GetInputCaliberCombinationTable("FX1");
				Assert.Equal(new[] { "01|1", "02|0", "0201|1" }, table.Rows.Cast<DataRow>().Select(r => r["cCaliberCode1"] + "|" + r["bInput"]).OrderBy(s => s));
				// Clears 01's input flag and drops 0201's row, then saves: two rows without input
				// remain.
				table.Select("cCaliberCode1 = '01'")[0]["bInput"] = 0;
				table.Rows.Remove(table.Select("cCaliberCode1 = '0201'")[0]);
				mAccess.SaveInputCaliberCombinationTable("FX1", table);
				Assert.Equal(2, mAccess.GetInputCaliberCombinationTable("FX1").Select("bInput = 0").Length);
				// Saving an empty table leaves the stored rows as they are, still two.
				mAccess.SaveInputCaliberCombinationTable("FX1", new InputCaliberCombinationTable());
				Assert.Equal(2, mAccess.GetInputCaliberCombinationTable("FX1").Rows.Count);
				// 31 rows: the last one fills the batch, which is flushed with nothing left after it.
				combinations.Clear();
				// Codes 10 to 40, 31 rows.
				for (int i = 10; i < 41; i++)
					combinations.Rows.Add(i.ToString());
				mAccess.InsertInputFormCaliberCombinations(content, combinations);
				Assert.Equal(31, mAccess.GetInputCaliberCombinationTable("FX1").Rows.Count);
				// An empty table clears every combination of the form.
				mAccess.InsertInputFormCaliberCombinations(content, new DataTable());
				Assert.Empty(mAccess.GetInputCaliberCombinationTable("FX1").Rows.Cast<DataRow>());
			});
			Assert.Throws<AppException>(() => mAccess.SaveInputCaliberCombinationTable("FX1", table));
		}

		[Fact]
		public void AnalysisConditionsAndTargetColumnsAreSavedReadAndDeleted()
		{
			// FX2 stores target columns 1 and 3 with their name keys.
			Assert.Equal(new[] { "1|TargetColumn.BgData", "3|TargetColumn.Difference" }, mAccess.GetTargetColumns("FX2").Select(c => c.Code + "|" + c.Name));
			AnalysisCondition condition = mAccess.GetAnalysisCondition("FX2");
			Assert.Equal(new object[] { "V01", (BGEnum.PeriodType)1, 2, 3 }, new object[] { condition.VersionCode, condition.PeriodType, condition.StartMonth, condition.EndMonth });
			Assert.Null(mAccess.GetAnalysisCondition("FX1"));
			// FX2's content comes back as an AnalysisFormContent with its columns, condition and
			// single target.
			AnalysisFormContent content = Assert.IsType<AnalysisFormContent>(mAccess.GetFormContent("FX2"));
			Assert.Equal(2, content.TargetColumns.Count);
			Assert.Equal("V01", content.Condition.VersionCode);
			Assert.Equal("发生额", content.Targets.Cast<BudgetTarget>().Single().Name);

			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				TargetColumnCollection columns = mAccess.GetTargetColumns();
				// Drops column 1 and saves the other four for FX1.
				columns.RemoveAt(0);
				mAccess.SaveAnalysisTargetColumn("FX1", columns);
				Assert.Equal(new[] { "2", "3", "4", "5" }, mAccess.GetTargetColumns("FX1").Select(c => c.Code).OrderBy(c => c));
				mAccess.SaveAnalysisCondition("FX1", new AnalysisCondition { VersionCode = "V02", PeriodType = (BGEnum.PeriodType)0, StartMonth = 1, EndMonth = 12 });
				Assert.Equal(12, mAccess.GetAnalysisCondition("FX1").EndMonth);
				// Saving an empty collection removes all of FX1's target columns.
				mAccess.SaveAnalysisTargetColumn("FX1", new TargetColumnCollection());
				Assert.Empty(mAccess.GetTargetColumns("FX1"));
				// Deleting both the condition and the columns leaves FX2 with neither.
				mAccess.DeleteAnalysisCondition("FX2");
				mAccess.DeleteAnalysisTargetColumn("FX2");
				Assert.Null(mAccess.GetAnalysisCondition("FX2"));
				Assert.Empty(mAccess.GetTargetColumns("FX2"));
			});
			Assert.Throws<AppException>(() => mAccess.SaveAnalysisCondition("FX1", condition));
			Assert.Throws<AppException>(() => mAccess.DeleteAnalysisTargetColumn("FX2"));
		}

		[Fact]
		public void AuditFlagIsSetAndCleared()
		{
			Assert.True(mAccess.IsAudited("FX2"));
			Assert.False(mAccess.IsAudited("FX1"));
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// A user name sets the auditor and null clears the audit.
				mAccess.UpdateAuditStateFlag("FX1", "bob");
				mAccess.UpdateAuditStateFlag("FX2", null);
				Assert.Equal("bob", mAccess.GetForm("FX1").Auditor);
				Assert.False(mAccess.IsAudited("FX2"));
			});
			Assert.Throws<AppException>(() => mAccess.UpdateAuditStateFlag("FX1", "bob"));
		}

		[Fact]
		public void UsesOfArchivesItemsGenresAndFormsAreFound()
		{
			// IsArchiveUsed also stores a message naming the forms, which GetErrorMessage returns.
			Assert.True(mAccess.IsArchiveUsed("Organ", "预算机构"));
			Assert.Contains("FX1,", mAccess.GetErrorMessage());
			Assert.False(mAccess.IsArchiveUsed("FXNone", "none"));
			// S1'A1 is reported as A1. A9 is not used, so only A1 and A2 appear in the message. An
			// empty list throws.
			Assert.True(mAccess.IsArchiveItemsUsed("FXArc", new ArrayList { "S1'A1", "A2", "A9" }));
			Assert.Equal("Fx archive(A1,A2)被预算表(FX2)使用！\n", mAccess.GetErrorMessage());
			Assert.False(mAccess.IsArchiveItemsUsed("FXArc", new ArrayList { "A9" }));
			Assert.Throws<AppException>(() => mAccess.IsArchiveItemsUsed("FXArc", new ArrayList()));
			Assert.Equal(new[] { "FX1", "FX2" }, Codes(mAccess.GetItemRef("FX02"), f => ((Form)f).Code));
			Assert.Empty(mAccess.GetItemRef("FX01"));
			// Matching on code or name with Fx finds all three forms; GetCodeName looks a form up
			// by its name.
			Assert.Equal(new[] { "FX1", "FX2", "FX3" }, Codes(mAccess.GetMatchedItems("", new QueryCondition { MatchCodeOrName = "Fx" }), f => ((Form)f).Code));
			Assert.Equal("FX2", mAccess.GetCodeName("", "Fx analysis").Code);
			Assert.Null(mAccess.GetCodeName("", "FX9"));
			// GetUsedGenres is called on a wrapper the test opens, and the finally block closes it
			// even when the assert fails.
			mTrans.Open();
			try
			{
				Assert.Contains("FXG", mAccess.GetUsedGenres().Select(g => g.GenreCode));
			}
			finally
			{
				mTrans.Close();
			}
			Assert.Equal(new[] { "Cost", "Other" }, mAccess.GetItemGroups("FX1").Cast<string>().OrderBy(g => g));
			// FX1 has two item groups, Cost and Other; FX3 does not have more than one.
			Assert.True(mAccess.IsHaveMoreItemGroup("FX1"));
			Assert.False(mAccess.IsHaveMoreItemGroup("FX3"));
		}

		[Fact]
		public void CellsComeAsConstitutesAndAParentCodeBesideItsChildLosesItsInput()
		{
			// A static form takes the input cells as the procedure gives them, the parent code 02 too.
			FormConstituteCollection cells = mAccess.GetCoordinateConstitute("FX1", "", "V01");
			// The keys join item, target and caliber code with #, and the parent code 02 is among
			// them.
			Assert.Equal(new[] { "FX0101#B1300001#02", "FX0101#B1300001#0201", "FX0101#B1300001#0202" }, cells.Select(c => c.HashKey).OrderBy(k => k));
			// Period coordinates are indexed by period. Periods 1 and 2 sit at column 1, rows 1
			// and 2, and period 3 has none.
			CoordinateCollection places = ((FormCoordinateConstitute)cells["FX0101#B1300001#0201"]).PeriodCoordinates;
			Assert.Equal("1,1|1,2", places[1].Col + "," + places[1].Row + "|" + places[2].Col + "," + places[2].Row);
			Assert.Null(places[3]);

			// The pass over graded codes drops 02, the parent of 0201, or keeps it as no input.
			DataRow[] rows = mAccess.GetCoordinateConstitute("V01", "FX1", "", true).Tables[0].Rows.Cast<DataRow>().ToArray();
			// With true, 02 is gone and 0201 appears twice.
			Assert.Equal(new[] { "0201", "0201", "0202" }, rows.Select(r => (string)r["cCaliberCode1"]).OrderBy(c => c));
			rows = mAccess.GetCoordinateConstitute("V01", "FX1", "", false).Tables[0].Rows.Cast<DataRow>().ToArray();
			// With false, 02 stays with bInput false. Ordinal order puts '0' before '|', so
			// 0201|False comes first.
			Assert.Equal(new[] { "0201|False", "02|False" }, rows.Where(r => !(bool)r["bInput"]).Select(r => r["cCaliberCode1"] + "|" + r["bInput"]).OrderBy(c => c, StringComparer.Ordinal));

			// Figures of a parent and its child code together are refused.
			BudgetData data = new BudgetData();
			// Rows for FX0102 under 0201 and 0202 pass the check.
			data.BG_FormBGDatas.Rows.Add(null, "FX3", "FX0102", "B1300001", (short)1, "Organ", "0201");
			data.BG_FormBGDatas.Rows.Add(null, "FX3", "FX0102", "B1300001", (short)1, "Organ", "0202");
			mAccess.CheckUpData(data);
			data.BG_FormBGDatas.Rows.Add(null, "FX3", "FX0102", "B1300001", (short)1, "Organ", "02");
			// Adding their parent 02 beside them raises AppException with code 9999.
			Assert.Equal(9999, Assert.Throws<AppException>(() => mAccess.CheckUpData(data)).Code);
		}

		[Fact]
		public void InputConstitutesOfAnItemComeFromItsInputFormAndOfAParentFromItsChildren()
		{
			// A caliber code narrows the result to that one constitute; an empty code returns both
			// of FX02's organs.
			Assert.Equal(new[] { "FX02#B1300001#0201" }, mAccess.GetFormConstitute("FX02", "B1300001", "0201", "V01").Select(c => c.HashKey));
			FormConstituteCollection all = mAccess.GetFormConstitute("FX02", "B1300001", "", "V01");
			Assert.Equal(new[] { "FX02#B1300001#0201", "FX02#B1300001#0202" }, all.Select(c => c.HashKey).OrderBy(k => k));
			Assert.Equal((BGEnum.PeriodType)1, all[0].PeriodType);
			// FX3's organ is its making organ, read from BG_FormOrgan (set here: other areas list the organs there).
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// The insert runs on the wrapper's own command, so it is inside the rolled-back
				// transaction.
				SqlCommand cmd = mTrans.NewCommand();
				cmd.CommandText = "insert into BG_FormOrgan (cFormCode, cOrganCode) values (N'FX3', N'0201')";
				cmd.ExecuteNonQuery();
				Assert.Equal(new[] { "FX0102#B1300001#0201" }, mAccess.GetFormConstitute("FX0102", "B1300001", "", "V01").Select(c => c.HashKey));
			});
			// B1200002 is not an input point for FX02, so AppException is thrown with a message
			// naming both.
			Assert.Equal("项目(FX02)、指标(B1200002)不是录入点!", Assert.Throws<AppException>(() => mAccess.GetFormConstitute("FX02", "B1200002", "", "V01")).Message);

			// FX0101 on FX1 and FX0102 on the dynamic FX3 gather onto FX01; the organ codes are cut
			// back to the top ones (02 for 0201 and 0202), with the largest period type.
			FormConstituteCollection parent = mAccess.GetFormConstituteByItem("FX01", "B1300001", "", "V01");
			// Two constitutes, for organ codes 01 and 02.
			Assert.Equal(new[] { "FX01#B1300001#01", "FX01#B1300001#02" }, parent.Select(c => c.HashKey).OrderBy(k => k));
			Assert.All(parent, c => Assert.Equal((BGEnum.PeriodType)1, c.PeriodType));
			// No item under FX01 is input for B12's group, so it has no constitutes there.
			Assert.Empty(mAccess.GetFormConstituteByItem("FX01", "B1200002", "", "V01"));
		}

		[Fact]
		public void ADirtyStyleGetsTheDefaultLayoutOfItsKindOfForm()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Once FX2 is marked dirty, GetStyleData builds the default option of its kind of
				// form instead of returning the stored one.
				mAccess.SetStyleDirty("FX2", true);
				Assert.Equal("<StyleOption><StartX>2</StartX><StartY>1</StartY><IsSubSumNeeded>false</IsSubSumNeeded><RowTitle><Item><Group>Cost</Group></Item><Target /><TargetColumn /></RowTitle><ColTitle><Period /></ColTitle></StyleOption>",
					mAccess.GetStyleData("FX2").StyleOption);
				Form list = new Form { Code = "FX5", Name = "Fx list", IsListForm = true };
				mAccess.SaveFormContent(new FormContent { BgForm = list, ItemTargets = new ItemTargetCollection(), CaliberContents = new ArchiveContentCollection(), DelCaliberCombinations = new DataTable() });
				// A list form gets an empty style option.
				Assert.Equal("", mAccess.GetStyleData("FX5").StyleOption);
			});
		}
	}
}
