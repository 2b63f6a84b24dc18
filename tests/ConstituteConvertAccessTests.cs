/*
 * Tests ConstituteConvertAccess in two ways. It builds a coordinate constitute table from XML cell
 * notes placed on a form's rows and columns. It also converts local input-point rows into the
 * group's organ codes, sort codes and period type. The access is created once per test class
 * instance on a fresh transaction, and none of these tests writes. Local and Rows build and
 * flatten ConstituteTable rows so that whole results can be compared as strings.
 */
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
    /// <summary>ConstituteConvertAccess on form CLG1 of data_cell.sql, local and the group's.</summary>
    public class ConstituteConvertAccessTests : IClassFixture<StandIn>
    {
        private readonly ConstituteConvertAccess mAccess;

        public ConstituteConvertAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mAccess = new ConstituteConvertAccess(login, standIn.NewTransaction(login));
        }

        private static XmlDocument Notes(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>Local input points of item CLC1, target B1300001, in period 3, by organ and CLSort code.</summary>
        private static ConstituteTable Local(params string[] organSort)
        {
            // Reads its arguments in organ/sort pairs; the id is the 1-based pair number, so i = 0
            // gives 1 and i = 2 gives 2.
            ConstituteTable local = new ConstituteTable();
            for (int i = 0; i < organSort.Length; i += 2)
                local.Rows.Add(i / 2 + 1, "CLC1", "B1300001", 0, 3, "Organ", organSort[i], "CLSort", organSort[i + 1], "", "", false);
            return local;
        }

        private static string[] Rows(ConstituteTable group)
        {
            // Flattens only the columns the conversion changes, plus id, so one string per row can
            // be compared.
            return group.Rows.Cast<DataRow>().Select(r => r["id"] + "|" + r["bValid"] + "|" + r["CaliberCode1"] + "|" + r["CaliberKey2"] + "|" + r["CaliberCode2"] + "|" + r["PeriodType"] + "|" + r["Period"]).ToArray();
        }

        [Fact]
        public void CellNotesGiveTheFormsCoordinateConstitute()
        {
            Form form = new Form();
            // The order of the caliber keys decides the output column: Organ lands in
            // cCaliberCode1 and CLSort in cCaliberCode2, as the expected rows show.
            form.CaliberKeys.Add("Organ");
            form.CaliberKeys.Add("CLSort");
            // The sum group S, marked IsSum, produces no row; only G1 and G2 appear in the result.
            ArrayList rowNotes = new ArrayList { Notes("<root><ItemGroup Name=\"G1\"><Pos>3</Pos><Item Code=\"CLC1\" /><Target Code=\"B1300001\" /><Period Type=\"1\" Value=\"2\" /><Archive Key=\"CLSort\" Code=\"71\" /></ItemGroup>"
                + "<ItemGroup Name=\"S\" IsSum=\"1\"><Pos>4</Pos></ItemGroup></root>") };
            ArrayList colNotes = new ArrayList { Notes("<root><ItemGroup Name=\"G2\"><Pos>5</Pos><Archive Key=\"Organ\" Code=\"81\" /><TargetColumn Code=\"1\" /></ItemGroup></root>") };
            CoordinateConstituteTable table = mAccess.GetCoordinateConstitute(form, rowNotes, colNotes);
            // Row notes give iDirection 0 and column notes 1, iPosition comes from Pos, and the
            // column group's TargetColumn fills cColumnCode.
            Assert.Equal(new[] { "0|3|G1|CLC1|B1300001||1|2||71", "1|5|G2|||1|||81|" },
                table.Rows.Cast<DataRow>().Select(r => string.Join("|", new[] { "iDirection", "iPosition", "cItemGroup", "cItemCode", "cTargetCode", "cColumnCode", "iPeriodType", "iPeriod", "cCaliberCode1", "cCaliberCode2" }.Select(c => r[c]))));
        }

        [Fact]
        public void LocalConstitutesTakeTheGroupsOrgansCodesAndPeriodType()
        {
            // 8101 and 8102 are made by the group's organ 81, 8201 by 82; sort codes are lifted to the
            // group's codes they start with, where the group form takes input for them.
            ConstituteTable group = mAccess.LocalConstituteToGroup(Local("8101", "7101", "8102", "7301", "8201", "7201", "8101", "7202", "8201", "7102"));
            // 7102 lifts to 71, which is valid with organ 81 in row 1 but not with 82 in row 5, so
            // validity depends on the organ/sort pair. Invalid rows lose their CLSort key and
            // code, and the period is blanked while the period type becomes 2.
            Assert.Equal(new[] { "1|True|81|CLSort|71|2|", "2|False|81|||2|", "3|True|82|CLSort|72|2|", "4|True|81|CLSort|72|2|", "5|False|82|||2|" }, Rows(group));
            Assert.Equal("CLC1|B1300001", group.Rows[0]["ItemCode"] + "|" + group.Rows[0]["TargetCode"]);
            // With false passed, the local period 3 is kept instead of being blanked.
            Assert.Equal("1|True|81|CLSort|71|2|3", Rows(mAccess.LocalConstituteToGroup(Local("8101", "7101"), false)).Single());
        }

        [Fact]
        public void LocalConstitutesNeedTheOrganFirstAndAGroupOrganAbove()
        {
            // An empty input still returns a table with the bValid column, so callers can read it
            // without checking for it.
            ConstituteTable none = mAccess.LocalConstituteToGroup(new ConstituteTable());
            Assert.Empty(none.Rows);
            Assert.True(none.Columns.Contains("bValid"));
            ConstituteTable byDept = Local("8101", "7101");
            // Moving CLSort into the first key means Organ is no longer first, which gives error
            // Group.005.
            byDept.Rows[0]["CaliberKey1"] = "CLSort";
            Assert.Equal("Group.005", Assert.Throws<AppException>(() => mAccess.LocalConstituteToGroup(byDept)).Message);
            // Organ 8301 is refused where 8101 and 8201 convert.
            Assert.Throws<AppException>(() => mAccess.LocalConstituteToGroup(Local("8301", "7101")));
        }
    }
}
