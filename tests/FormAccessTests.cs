using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Xml;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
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

		private static string[] Codes(IEnumerable items, Func<object, string> code)
		{
			return items.Cast<object>().Select(code).Where(c => c.StartsWith("FX")).OrderBy(c => c).ToArray();
		}

		[Fact]
		public void FormDefinitionsAreReadSavedAndDeleted()
		{
			Form fx1 = mAccess.GetForm("FX1");
			Assert.Equal(new object[] { "Fx form one", "FXG", BGEnum.FormType.InputForm, BGEnum.SourceEnum.自定, (BGEnum.MoneyUnitEnum)1, "demo", "", 1, "Organ" },
				new object[] { fx1.Name, fx1.GenreCode, fx1.Type, fx1.Source, fx1.MoneyUnit, fx1.Designer, fx1.Auditor, fx1.RelativeYear, fx1.CaliberKeys.Cast<string>().Single() });
			Assert.NotEqual("", fx1.Stamp);
			Assert.True(mAccess.GetForm("FX3").IsDynamic && mAccess.GetForm("FX3").IsMakingDutyOrganSame);
			Assert.Equal(new[] { "FX1", "FX3" }, Codes(mAccess.GetForms(BGEnum.FormType.InputForm), f => ((Form)f).Code));
			Assert.Equal(new[] { "FX1", "FX2", "FX3" }, Codes(mAccess.GetForms(), f => ((Form)f).Code));
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetForm("FX9")).Message);

			FormContent content = new FormContent { BgForm = new Form { Code = "FX4", Name = "Fx new", Type = BGEnum.FormType.InputForm, Designer = "demo" }, CaliberContents = new ArchiveContentCollection(), DelCaliberCombinations = new DataTable() };
			content.ItemTargets = new ItemTargetCollection { new ItemTarget { ItemCode = "FX02", ItemGroup = "G", TargetCode = "B1300001", IsInputPoint = true } };
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				mAccess.SaveFormContent(content);
				Assert.True(mAccess.Contain("FX4"));
				content.BgForm = mAccess.GetForm("FX4");
				content.BgForm.Name = "Fx renamed";
				content.ItemTargets[0].TargetCode = "B1200002";
				mAccess.SaveFormContent(content);
				Assert.Equal("Fx renamed", mAccess.GetForm("FX4").Name);
				Assert.Equal("B1200002", mAccess.GetFormContent("FX4").ItemTargets.Single().TargetCode);

				mAccess.Delete("FX1");
				Assert.False(mAccess.Contain("FX1"));
				Assert.Empty(mAccess.GetFormHypothesis("FX1"));
				Assert.Empty(mAccess.GetItemGroups("FX1"));
			});
			Assert.True(mAccess.Contain("FX1"));
			Assert.False(mAccess.Contain("FX4"));
			Assert.Throws<AppException>(() => mAccess.Delete("FX1"));
		}

		[Fact]
		public void StyleDataIsSavedAndLoadedWithItsDirtyFlagAndSource()
		{
			StyleData saved = mAccess.GetStyleData("FX2");
			Assert.Equal(new object[] { "<StyleOption><StartX>3</StartX></StyleOption>", false, 4, "ann" }, new object[] { saved.StyleOption, saved.IsStyleDirty, saved.DynamicRefRow, saved.Form.Auditor });
			Assert.Equal(new byte[] { 10, 11, 12 }, saved.StyleFile);
			StyleData fresh = mAccess.GetStyleData("FX1");
			Assert.True(fresh.IsStyleDirty);
			Assert.Null(fresh.StyleFile);
			XmlDocument option = new XmlDocument();
			option.LoadXml(fresh.StyleOption);
			Assert.Equal("CostOther", option.SelectSingleNode("/StyleOption/RowTitle/Item").InnerText);
			Assert.Equal("Organ", ((XmlElement)option.SelectSingleNode("/StyleOption/ColTitle/Archive")).GetAttribute("Key"));
			Assert.True(mAccess.IsGroupStyleChanged("FX2"));
			Assert.False(mAccess.IsGroupStyleChanged("FX1"));

			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				mAccess.SaveStyleData(new StyleData { Form = fresh.Form, StyleOption = "<S/>", StyleFile = new byte[] { 1, 2 }, DynamicRefRow = 7 });
				mAccess.SetStyleDirty("FX1", false);
				mAccess.UpdateStyleSource("FX2", BGEnum.SourceEnum.集团);
				StyleData read = mAccess.GetStyleData("FX1");
				Assert.Equal(new object[] { "<S/>", false, 7 }, new object[] { read.StyleOption, read.IsStyleDirty, read.DynamicRefRow });
				Assert.Equal(new byte[] { 1, 2 }, read.StyleFile);
				Assert.False(mAccess.IsStyleDirty("FX1"));
				Assert.False(mAccess.IsGroupStyleChanged("FX2"));
			});
			Assert.Throws<AppException>(() => mAccess.SetStyleDirty("FX1", false));
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetStyleData("FX9")).Message);
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.IsStyleDirty("FX9")).Message);
		}

		[Fact]
		public void CoordinateAndHypothesisConstitutesAreSavedAndRead()
		{
			CoordinateConstituteTable layout = mAccess.GetDownCoordinateConstitute("FX1");
			Assert.Equal(new[] { "FX0101|0201|1", "FX0101|0202|2" }, layout.Rows.Cast<DataRow>().Select(r => r["cItemCode"] + "|" + r["cCaliberCode1"] + "|" + r["iPosition"]).OrderBy(s => s));
			FormHypothesisCollection hyps = mAccess.GetFormHypothesis("FX1");
			Assert.Equal(new[] { "FXH1|ByRow", "FXH2|ByRowAndColumn" }, hyps.Select(h => h.HypCode + "|" + h.Dimension).OrderBy(s => s));

			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				layout.Rows.RemoveAt(1);
				layout.Rows[0]["cCaliberCode2"] = "X";
				mAccess.SaveCoordinateConstitute("FX1", layout);
				mAccess.RegulateCaliberSequenceInCoordinateConstitute(mAccess.GetForm("FX1"));
				DataRow row = mAccess.GetDownCoordinateConstitute("FX1").Rows.Cast<DataRow>().Single();
				Assert.Equal("X||", row["cCaliberCode1"] + "|" + row["cCaliberCode2"] + "|" + row["cCaliberCode3"]);

				mAccess.SaveHypConstitute("FX1", new FormHypothesisCollection { new FormHypothesis { Col = -1, Row = 5, HypCode = "FXH2", Dimension = BGEnum.HypothesisDimension.ByColumn } });
				Assert.Equal("FXH2|ByColumn|5", mAccess.GetFormHypothesis("FX1").Select(h => h.HypCode + "|" + h.Dimension + "|" + h.Row).Single());
				Exception e = Assert.ThrowsAny<Exception>(() => mAccess.SaveHypConstitute("FX1", new FormHypothesisCollection { new FormHypothesis { HypCode = "FXH9" } }));
				Assert.Equal("插入的预算假设已经不存在，请重新刷新数据！", e.Message);
			});
			Assert.Equal(2, mAccess.GetFormHypothesis("FX1").Count);
			Assert.Throws<AppException>(() => mAccess.SaveCoordinateConstitute("FX1", layout));
		}

		[Fact]
		public void ContentCarriesItemsTargetsCalibersAndTakenCombinations()
		{
			FormContent content = mAccess.GetFormContent("FX1");
			Assert.IsType<FormContent>(content);
			Assert.Equal(new[] { "FX0101|B1300001|0|True", "FX02|B1300001|1|True", "FX02|B1200002|0|False" }, content.ItemTargets.Select(t => t.ItemCode + "|" + t.TargetCode + "|" + (short)t.PeriodType + "|" + t.IsInputPoint));
			Assert.Equal(new[] { "FX0101", "FX02" }, content.Items.Cast<Item>().Select(i => i.ItemCode).OrderBy(c => c));
			Assert.Equal(2, content.Targets.Count);
			ArchiveContent organ = content.CaliberContents.Single();
			Assert.Equal("机构分类", organ.Archive.Columns.Cast<ArchiveColumn>().Single().ColumnName);
			Assert.Equal(new[] { "0201|销售一组", "0202|销售二组" }, organ.ColumnData.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r["机构名称"]));
			Assert.Equal("0202", content.DelCaliberCombinations.Rows.Cast<DataRow>().Single()["Organ"]);
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetFormContent("FX9")).Message);
		}

		[Fact]
		public void InputItemsAndTheirFormsAreFound()
		{
			Assert.Equal(new[] { "FX0101|B1300001", "FX02|B1300001" }, mAccess.GetInputItemTargets("FX1").Select(t => t.ItemCode + "|" + t.TargetCode).OrderBy(s => s));
			Assert.Equal(new[] { "FX0101", "FX02" }, Codes(mAccess.GetInputItemByFormCode("FX1"), c => (string)c));
			Assert.Equal(new[] { "FX0102", "FX02" }, Codes(mAccess.GetInputItems(new ArrayList { "FX0102", "FX02", "FX01" }), c => (string)c));
			Assert.Empty(mAccess.GetInputItems(new ArrayList()));
			Assert.Equal(new[] { "FX0101", "FX0102", "FX02" }, Codes(mAccess.GetUsedItems(), i => ((Item)i).ItemCode));
			Assert.Equal("FX3", mAccess.GetInputFormCode("FX0102", "001"));
			Assert.Equal("", mAccess.GetInputFormCode("FX02", "002"));
			Assert.False(mAccess.IsInputPoint("FX02", "002"));
			Assert.Equal("FX1", mAccess.GetItemTargetFormCode(new ItemTarget { ItemCode = "FX02", TargetCode = "B1300001" }));
			Assert.Equal((BGEnum.PeriodType)1, mAccess.GetInputItemTargetGroup("FX02", "001").PeriodType);
			Assert.Null(mAccess.GetInputItemTargetGroup("FX02", "002"));

			ItemTargetGroupCollection asked = new ItemTargetGroupCollection { new ItemTargetGroup { ItemCode = "FX02", TargetGroup = "001" }, new ItemTargetGroup { ItemCode = "FX0102", TargetGroup = "001" } };
			Hashtable forms = mAccess.GetInputFormCodes(asked);
			Assert.Equal(new[] { "FX1", "FX3" }, new[] { (string)forms["FX02#001"], (string)forms["FX0102#001"] });
			Assert.True(asked["FX02#001"].IsInput);
			Assert.Equal((BGEnum.PeriodType)1, asked["FX0102#001"].PeriodType);
			asked.Add(new ItemTargetGroup { ItemCode = "FX02", TargetGroup = "002" });
			Assert.Equal("Form.NotInputPoint", Assert.Throws<AppException>(() => mAccess.GetInputFormCodes(asked)).Message);
		}

		[Fact]
		public void TargetGroupsOfItemsAreListedWhereTheFormTakesThem()
		{
			Assert.Equal("<TargetGroups><TargetGroup>收入</TargetGroup></TargetGroups>", mAccess.GetTargetGroupRef("FX02", "FX1"));
			Assert.Equal("<TargetGroups><TargetGroup>001</TargetGroup></TargetGroups>", mAccess.GetTargetGroupCodeRef("FX02", "FX1"));
			Assert.Equal("<TargetGroups></TargetGroups>", mAccess.GetTargetGroupCodeRef("FX02", "FX3"));
			Assert.Equal(new[] { "001|收入" }, mAccess.GetInputTargetGroupsByItemCode("FX01").Cast<TargetGroup>().Select(g => g.Code + "|" + g.Name));
			Assert.Empty(mAccess.GetInputTargetGroupsByItemCode("FX9"));
			TargetColumnCollection columns = mAccess.GetTargetColumns();
			Assert.Equal(new[] { "1", "2", "3", "4", "5" }, columns.Select(c => c.Code));
		}
	}
}
