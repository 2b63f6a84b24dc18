/*
 * Checks StaticFormQueryAccess against the forms that the test data loads. It reads a form's cell
 * layout for an organ, its budget, text and execution figures for an organ and version, and the
 * analysis layout. Only reads are made and no transaction is begun, so every call sees the data as
 * loaded. Rows turns the first table of a returned DataSet into an array of rows.
 */
using System;
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Forms of data_making.sql: MK01 takes the organ chosen (three cells, item I01, target groups
    /// 001 and 002), MK03 keeps its cells' organs (target 10100001), MK05 is an analysis form.
    /// </summary>
    public class StaticFormQueryAccessTests : IClassFixture<StandIn>
    {
        private readonly StaticFormQueryAccess mAccess;

        public StaticFormQueryAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mAccess = new StaticFormQueryAccess(login, standIn.NewTransaction(login));
        }

        private static DataRow[] Rows(DataSet data)
        {
            return data.Tables[0].Rows.Cast<DataRow>().ToArray();
        }

        [Fact]
        public void AFormsLayoutComesWithItsBudgetActualTextAndAnalysisFigures()
        {
            // Sorting by row times ten plus column reads the cells row by row, for example row 1
            // column 2 gives 12 and comes before row 2 column 1, which gives 21. This holds only
            // while a form has fewer than ten columns.
            DataRow[] cells = Rows(mAccess.GetStructure("MK01", "0101")).OrderBy(r => (int)r["iRowPos"] * 10 + (int)r["iColPos"]).ToArray();
            Assert.Equal(new[] { "I0101", "I0101", "I01" }, cells.Select(r => r["cItemCode"]));
            Assert.Equal(new short[] { 1, 2, 1 }, cells.Select(r => (short)r["iPeriod"]));
            // MK01 puts the organ it was asked for, 0101, into every cell's first caliber.
            Assert.All(cells, r => Assert.Equal("0101", r["cCaliberCode1"]));
            Assert.Equal(new[] { true, true, false }, cells.Select(r => (bool)r["bInput"]));
            // fPeriod comes back as the string "0", not a number.
            Assert.Equal("0", cells[0]["fPeriod"]);

            BudgetData data = mAccess.GetBudgetData("MK01", "01", "V01");
            BudgetDataAntetype.BG_FormBGDatasRow budget = data.BG_FormBGDatas.Rows.Cast<BudgetDataAntetype.BG_FormBGDatasRow>().Single(r => r.cTargetCode == "11100001");
            // The key is upper-cased before the compare, so the letter case of the stored GUID
            // text doesn't matter.
            Assert.Equal("B0000000-0000-0000-0000-000000000001", budget.cFBDId.ToUpperInvariant());
            Assert.Equal(new object[] { 100m, 200m }, new[] { budget["fPeriod1"], budget["fPeriod2"] });
            DataRow actual = data.BG_FormBGDatas.Rows.Cast<DataRow>().Single(r => (string)r["cTargetCode"] == "12100001");
            // The actual figure for 12100001 comes back in the same table as the budget figure,
            // with period type 0 and version V01.
            Assert.Equal(new object[] { "V01", (short)0, 90m, 10m }, new[] { actual["cVersionCode"], actual["iPeriodType"], actual["fPeriod1"], actual["fPeriod3"] });
            // Exactly two rows: the budget row and the actual row above.
            Assert.Equal(2, data.BG_FormBGDatas.Rows.Count);

            BudgetDataText text = mAccess.GetBudgetTextData("MK01", "01", "V01");
            // Text figures are read through the same BG_FormBGDatas property, but the table
            // carries its own name.
            Assert.Equal("BG_FormBGTextDatas", text.BG_FormBGDatas.TableName);
            Assert.Equal(new[] { "新产品" }, text.BG_FormBGDatas.Rows.Cast<DataRow>().Select(r => r["fPeriod1"]));

            DataRow analysis = Rows(mAccess.GetAnalyStructure("MK05")).Single();
            Assert.Equal(new object[] { 3, 2, "11100001" }, new[] { analysis["iRowPos"], analysis["iColPos"], analysis["cTargetCode"] });
            // A form with no analysis layout, or an unknown form such as MK09, gives an empty
            // table rather than an error.
            Assert.Empty(Rows(mAccess.GetAnalyStructure("MK01")));
            Assert.Empty(Rows(mAccess.GetStructure("MK09", "0101")));
        }

        [Fact]
        public void AFormThatKeepsItsCellsOrgansMatchesTargetsByTheirLastSixCharacters()
        {
            // MK03 keeps its cell's organ "01" instead of taking the 0101 it was asked for.
            Assert.Equal("01", Rows(mAccess.GetStructure("MK03", "0101")).Single()["cCaliberCode1"]);
            BudgetData data = mAccess.GetBudgetData("MK03", "0101", "V01");
            // Figures are formatted to eight decimals and sorted, so the check depends neither on
            // the decimal scale nor on the row order.
            Assert.Equal(new[] { "11100001:30.00000000", "12100001:25.00000000" }, Rows(data).Select(r => r["cTargetCode"] + ":" + ((decimal)r["fPeriod1"]).ToString("F8")).OrderBy(s => s));
            Assert.Equal(new[] { "厂房" }, Rows(mAccess.GetBudgetTextData("MK03", "0101", "V01")).Select(r => r["fPeriod1"]));
            // For organ 02 and version V03, no row for 11100001 is read.
            Assert.Empty(Rows(mAccess.GetBudgetData("MK01", "02", "V03")).Where(r => (string)r["cTargetCode"] == "11100001"));
        }

        [Fact]
        public void TheExecutionViewReadsActualTargetsAndOnlyActualFigures()
        {
            // The execution layout lists the actual targets; 12100001 appears in two cells.
            Assert.Equal(new[] { "12100001", "12100001", "12170002" }, Rows(mAccess.GetExecStructure("MK01", "0101")).Select(r => (string)r["cTargetCode"]).OrderBy(c => c));
            Assert.All(Rows(mAccess.GetExecStructure("MK01", "0101")), r => Assert.Equal("0101", r["cCaliberCode1"]));

            // Single asserts that only one actual row exists for organ 01 and version V02.
            BudgetDataAntetype.BG_FormBGDatasRow actual = mAccess.GetExecBudgetData("MK01", "01", "V02").BG_FormBGDatas.Rows.Cast<BudgetDataAntetype.BG_FormBGDatasRow>().Single();
            Assert.Equal("F0000000-0000-0000-0000-000000000001", actual.cFBDId.ToUpperInvariant());
            Assert.Equal("V02", actual.cVersionCode);
            // Organ 02 has no actual figure for V02, so the result is empty.
            Assert.Empty(Rows(mAccess.GetExecBudgetData("MK01", "02", "V02")));
            // MK03 read with organ 02 still finds its figure of 25.
            Assert.Equal(25m, Rows(mAccess.GetExecBudgetData("MK03", "02", "V01")).Single()["fPeriod1"]);
        }
    }
}
