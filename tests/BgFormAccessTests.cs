using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Free budget forms (data_bgform.sql). BgFormAccess commits its own writes, so each test puts
    /// back what it changed.
    /// </summary>
    public class BgFormAccessTests : IClassFixture<StandIn>
    {
        private const string Style = "<Style><Cell id=\"BF101\" name=\"BF内销\"/><Cell id=\"BF2\" name=\"BF费用\"/></Style>";
        private readonly string mConn;
        private readonly BgFormAccess mAccess;

        public BgFormAccessTests(StandIn standIn)
        {
            mConn = standIn.Login().AccountDatabaseConnectionString;
            mAccess = new BgFormAccess(mConn);
        }

        private object Exec(string sql)
        {
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }

        private static string Zip(string xml)
        {
            MemoryStream buffer = new MemoryStream();
            using (GZipStream zip = new GZipStream(buffer, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                zip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(buffer.ToArray());
        }

        private static string[] Rows(DataTable table, params string[] columns)
        {
            return table.Rows.Cast<DataRow>().Select(r => string.Join("|", columns.Select(c => r[c].ToString()))).OrderBy(s => s).ToArray();
        }

        /// <summary>A form's lines as the line adapters take them, added.</summary>
        private static DataTable Lines(string formCode, params string[] itemTargets)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "cFormCode", "cItemGroup", "cItemCode", "cTargetCode", "cColumnCode", "cCaliberKey1", "cCaliberCode1", "cCaliberKey2", "cCaliberCode2", "cCaliberKey3", "cCaliberCode3" })
                table.Columns.Add(column, typeof(string));
            table.Columns.Add("iDirection", typeof(short));
            table.Columns.Add("iPosition", typeof(int));
            table.Columns.Add("iPeriod", typeof(short));
            for (int i = 0; i < itemTargets.Length; i++)
            {
                string[] parts = itemTargets[i].Split('/');
                DataRow row = table.Rows.Add(formCode);
                row["cItemCode"] = parts[0];
                row["cTargetCode"] = parts[1];
                row["iDirection"] = (short)0;
                row["iPosition"] = i + 1;
                row["iPeriod"] = (short)1;
            }
            return table;
        }

        [Fact]
        public void FormsAreListedByTypeAndReadByCode()
        {
            BgFormHeadData all = mAccess.BgFormList(-1);
            Assert.Equal(new[] { "BFF1", "BFF2", "BFF3", "BFF4" }, all.Rows.Cast<DataRow>().Select(r => (string)r["cFormCode"]).Where(c => c.StartsWith("BF")));
            Assert.Equal(new[] { "BFF2" }, mAccess.BgFormList(1).Rows.Cast<DataRow>().Select(r => (string)r["cFormCode"]).Where(c => c.StartsWith("BF")));
            DataRow bff1 = mAccess.GetBgFormByID("BFF1").Rows.Find("BFF1");
            Assert.Equal("BF部门预算|demo|demo|True|2", string.Join("|", bff1["cFormName"], bff1["cDesign"], bff1["cAudit"], bff1["bDepartment"], bff1["iState"]));
            Assert.Equal(0, mAccess.GetBgFormByID("BFX").Rows.Count);
        }

        [Fact]
        public void SaveAddsAndChangesFormsAndRefusesATakenCode()
        {
            BgFormHeadData table = mAccess.GetBgFormByID("BFF2");
            table.Rows[0]["cFormName"] = "BF查询表二";
            DataRow added = table.Rows.Add("BFF9", "BF新表", null, "M");
            added["iFormType"] = (short)1;
            added["cUnit"] = "元";
            try
            {
                Assert.True(mAccess.BgFormSave(table));
                Assert.Equal("BF查询表二", mAccess.GetBgFormByID("BFF2").Rows[0]["cFormName"]);
                DataRow bff9 = mAccess.GetBgFormByID("BFF9").Rows[0];
                Assert.Equal("BF新表|1|元|1|False", string.Join("|", bff9["cFormName"], bff9["iFormType"], bff9["cUnit"], bff9["iState"], bff9["bDepartment"]));

                BgFormHeadData again = new BgFormHeadData();
                again.Rows.Add("BFF9", "BF重复");
                Assert.Equal("预算表保存失败，请重新进入后重试！", Assert.Throws<Exception>(() => mAccess.BgFormSave(again)).Message);
            }
            finally
            {
                Exec("DELETE FROM BG_Form WHERE cFormCode = 'BFF9'; UPDATE BG_Form SET cFormName = N'BF查询表' WHERE cFormCode = 'BFF2'");
            }
        }

        [Fact]
        public void UpdateBgFormsReplacesTheLinesOfAFormOrQueryForm()
        {
            try
            {
                mAccess.UpdateBgForms(Lines("BFF1", "BF101/1111", "BF102/1121", "BF2/1141"), "1", "BFF1");
                mAccess.UpdateBgForms(Lines("BFF2", "BF101/1121"), "0", "BFF2");
                Assert.Equal(new[] { "1|BF101|1111", "2|BF102|1121", "3|BF2|1141" }, Rows(mAccess.GetFormStyleData("BFF1"), "iPosition", "cItemCode", "cTargetCode"));
                Assert.Equal("BF101", Exec("SELECT cItemCode FROM BG_QueryForms WHERE cFormCode = 'BFF2'"));
                Assert.True(mAccess.IsItemInForm("BF102", "", "BFF2"));
                Assert.False(mAccess.IsItemInForm("BF102", "", "BFF1"));
            }
            finally
            {
                mAccess.UpdateBgForms(Lines("BFF2", "BF102/1121"), "0", "BFF2");
                Exec("DELETE FROM BG_Forms WHERE cFormCode = 'BFF1'; INSERT INTO BG_Forms (cFormCode, iPosition, cItemCode, iPeriod, cTargetCode, cCaliberKey1, cCaliberCode1) "
                    + "VALUES ('BFF1', 1, 'BF101', 1, '1121', 'Department', 'BFD1'), ('BFF1', 2, 'BF2', 1, '1141', 'Department', 'BFD1')");
            }
        }

        [Fact]
        public void DeleteTakesTheFormWithItsLines()
        {
            BgFormHeadData table = new BgFormHeadData();
            table.Rows.Add("BFF8", "BF临时表");
            mAccess.BgFormSave(table);
            mAccess.UpdateBgForms(Lines("BFF8", "BF101/1121"), "1", "BFF8");
            Assert.True(mAccess.BgFormDel("BFF8"));
            Assert.Equal(0, mAccess.GetBgFormByID("BFF8").Rows.Count);
            Assert.Equal(0, mAccess.GetFormStyleData("BFF8").Rows.Count);
        }

        [Fact]
        public void AModelFileIsSavedAndLoaded()
        {
            try
            {
                Assert.True(mAccess.BgFormFileSave("BFF1", new byte[] { 1, 2, 250 }));
                Assert.Equal(new byte[] { 1, 2, 250 }, mAccess.BgFormFileLoad("BFF1"));
                Assert.Null(mAccess.BgFormFileLoad("BFF2"));
                Assert.Null(mAccess.BgFormFileLoad("BFX"));
            }
            finally
            {
                Exec("UPDATE BG_Form SET dFile = NULL WHERE cFormCode = 'BFF1'");
            }
        }

        [Fact]
        public void TheStyleIsReadUnzippedAndChangedOnlyInItsLook()
        {
            Assert.Equal(Style, mAccess.GetBgFormStyle("BFF1"));
            string restyled = Style.Replace("<Style>", "<Style font=\"宋体\">");
            try
            {
                mAccess.BgFormUpdateStyle("BFF1", Zip(restyled));
                Assert.Equal(restyled, mAccess.GetBgFormStyle("BFF1"));
                Exception e = Assert.Throws<Exception>(() => mAccess.BgFormUpdateStyle("BFF1", Zip("<Style><Cell id=\"BF101\" name=\"BF内销\"/></Style>")));
                Assert.Equal("预算表样已经过期，请重新创建格式或者设置。", e.Message);
                Assert.Equal(restyled, mAccess.GetBgFormStyle("BFF1"));
            }
            finally
            {
                mAccess.BgFormUpdateStyle("BFF1", Zip(Style));
            }
        }

        [Fact]
        public void TheFormsToDistributeAreTheAuditedDepartmentFormsWithTheirLines()
        {
            DataSet data = mAccess.GetBgFormData();
            Assert.Equal(new[] { "BFF1", "BFF4" }, Rows(data.Tables["BG_GroupForm"], "cFormCode").Where(c => c.StartsWith("BF")));
            Assert.Equal(new[] { "BFF1|BF101", "BFF1|BF2", "BFF4|BF2" }, Rows(data.Tables["BG_GroupForms"], "cFormCode", "cItemCode").Where(c => c.StartsWith("BF")));
            Assert.Equal(new[] { "BFF1" }, Rows(mAccess.GetBgFormData("BFD1", "Department").Tables["BG_GroupForm"], "cFormCode"));
            Assert.Null(mAccess.GetBgFormData("BFD9", "Department"));
            Assert.Equal("'BFF4'", mAccess.GetDistributeBgFormCodesFromGroup("BFD2", "Department"));
            Assert.Equal("", mAccess.GetDistributeBgFormCodesFromGroup("BFD1", "Department"));
            Assert.True(mAccess.IsDeptExist("Department", "BFD2"));
            Assert.False(mAccess.IsDeptExist("Department", "BFD9"));
        }

        [Fact]
        public void TheFormsSentAreReceivedAsGroupFormsWithTheirLines()
        {
            DataSet sent = mAccess.GetBgFormData("BFD1", "Department");
            foreach (DataTable table in sent.Tables)
                foreach (DataRow row in table.Rows)
                    row.SetAdded();
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.Transaction = conn.BeginTransaction();
                mAccess.GroupBgFormSave(sent, cmd);
                cmd.Parameters.Clear();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT cFormName + '|' + cDesign + '|' + cUnit + '|' + cPeriod FROM BG_GroupForm WHERE cFormCode = 'BFF1'";
                Assert.Equal("BF部门预算|demo|元|M", cmd.ExecuteScalar());
                cmd.CommandText = "SELECT COUNT(*) FROM BG_GroupForms WHERE cFormCode = 'BFF1' AND cCaliberCode1 = 'BFD1'";
                Assert.Equal(2, cmd.ExecuteScalar());
                cmd.Transaction.Rollback();
            }
        }

        [Fact]
        public void PeriodsUnitsAndConsultYearAreReadByFormAndByItem()
        {
            Assert.Equal("M", mAccess.GetBgFormPeriod("BFF1"));
            Assert.Equal("", mAccess.GetBgFormPeriod("BFX"));
            Assert.Equal("元", mAccess.GetBgFormUnit("BFF1"));
            Assert.Equal("万元", mAccess.GetBgFormUnit("BFF2"));
            Assert.Equal(2023, mAccess.GetBgFormConsultYear("BFF1"));
            Assert.Equal(new[] { "BFF1|M|BF2", "BFF4|Y|BF2" }, Rows(mAccess.GetPeriodByProject("'BF2','BF102'"), "cFormCode", "cPeriod", "cItemCode"));
            Assert.Equal(new[] { "BFF1|1|BF2", "BFF4|0|BF2" }, Rows(mAccess.GetSourceByProject("'BF2'"), "cFormCode", "iSource", "cItemCode"));
        }

        [Fact]
        public void AuditSetsTheStateAndLinesAndCancellingKeepsTheLines()
        {
            try
            {
                Assert.True(mAccess.SetFormState("BFF2", "", Lines("BFF2", "BF102/1121", "BF101/1141"), true, "ann", 0));
                Assert.Equal("ann", mAccess.GetFormState("BFF2"));
                Assert.True(mAccess.IsItemInForm("BF101", "", ""));
                Assert.True(mAccess.SetFormState("BFF2", "", Lines("BFF2"), false, "ann", 0));
                Assert.Equal("", mAccess.GetFormState("BFF2"));
                Assert.Equal("1|", string.Join("|", Exec("SELECT iState FROM BG_Form WHERE cFormCode = 'BFF2'"), Exec("SELECT cAudit FROM BG_Form WHERE cFormCode = 'BFF2'")));
                Assert.True(mAccess.IsItemInForm("BF101", "", ""));
            }
            finally
            {
                mAccess.UpdateBgForms(Lines("BFF2", "BF102/1121"), "0", "BFF2");
            }
        }

        [Fact]
        public void StateChangesAreRefusedWithoutAUserOnAStaleStyleOrOnceSubmitted()
        {
            Assert.Equal("审核人姓名不能为空！", Assert.Throws<Exception>(() => mAccess.SetFormState("BFF2", "", Lines("BFF2"), true, "", 0)).Message);
            Assert.Equal("预算表样文件已经过期，请重新创建！", Assert.Throws<Exception>(() => mAccess.SetFormState("BFF1", "<Style/>", Lines("BFF1"), true, "ann", 1)).Message);
            Exec("INSERT INTO BG_FormData (cFormCode, cVersionCode, iState) VALUES ('BFF1', 'V01', 2)");
            try
            {
                Assert.Equal("已经提交的预算表不能弃审！", Assert.Throws<Exception>(() => mAccess.SetFormState("BFF1", "", Lines("BFF1"), false, "ann", 1)).Message);
                Assert.Equal("demo", mAccess.GetFormState("BFF1"));
            }
            finally
            {
                Exec("DELETE FROM BG_FormData WHERE cFormCode = 'BFF1'");
            }
        }

        [Fact]
        public void TheItemsOfFormsAreReadByFormByTypeAndByItem()
        {
            Assert.Equal(new[] { "BFF1|BF101", "BFF1|BF2" }, Rows(mAccess.GetProjectFromTable("BFF1", "", ""), "cFormCode", "cItemCode"));
            Assert.Equal(new[] { "BFF1|BF101", "BFF1|BF2", "BFF4|BF2" }, Rows(mAccess.GetProjectFromTable("", "0", ""), "cFormCode", "cItemCode").Where(c => c.StartsWith("BF")));
            Assert.Equal(new[] { "BFF1|BF部门预算|BF2", "BFF4|BF集团费用|BF2" }, Rows(mAccess.GetProjectFromTable("", "", "'BF2'"), "cFormCode", "cFormName", "cItemCode"));
            Assert.Equal(new[] { "BFF1|BF部门预算|1141", "BFF4|BF集团费用|1141" }, Rows(mAccess.GetFormsProjectData("BF2"), "cFormCode", "cFormName", "cTargetCode"));
            Assert.Equal(new[] { "BF101|1121", "BF2|1141" }, Rows(mAccess.GetFormsDataItemAndTargetByItemList("'BF101','BF2'"), "cItemCode", "cTargetCode"));
            Assert.True(mAccess.IsItemInForm("BF102", "", ""));
            Assert.False(mAccess.IsItemInInputForm("BF102", "", ""));
        }

        [Fact]
        public void IsFormExistNamesTheFormsThatAreGone()
        {
            DataTable codes = new DataTable();
            codes.Columns.Add("cACCode");
            codes.Rows.Add("BFF1");
            codes.Rows.Add("BFX");
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                Assert.False(mAccess.IsFormExist(codes, "cACCode", conn.CreateCommand()));
                Assert.Equal("预算表：[BFX]已经不存在！\n", mAccess.ShareString);
                codes.Rows.RemoveAt(1);
                Assert.True(mAccess.IsFormExist(codes, "cACCode", conn.CreateCommand()));
            }
        }
    }
}
