/*
 * Checks the access class for making budgets: saving and reading budget figures and texts per
 * form, organ and version; actual figures; form heads and their state rows; attached files;
 * deletions; and a full submit, audit and release with the sibling access classes. Every access
 * shares the one transaction from the fixture, and writes run inside InRolledBackTransaction. Rows
 * builds input rows, Cells flattens a cell query into "rowcol:value" strings, States does the same
 * for state rows, and FormOrgans writes the organs that draw up each form. Messages from refused
 * saves are read from ShareString after the call.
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
using SELSARO.U8.Budget.SystemFramework.Resources;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Forms of data_makingx.sql: MX01 made by each organ (cells 11 and 12 budget figures of periods 1
    /// and 2, 21 a budget text, 31 an actual figure of period 3, 41 an actual text), MX02 made once
    /// for organ 01 (21 a preset cell), MX03 a goal form audited in V02 and half audited in V03 with
    /// the group's figures, MX04 a dynamic form; MX05 is designed in a test, its layout from sheet notes.
    /// Writes are rolled back.
    /// </summary>
    public class MakingAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// The same login and transaction also build the other access classes in the flow tests, so
        /// all of their writes roll back together.
        /// </summary>
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly MakingAccess mAccess;

        public MakingAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new MakingAccess(mLogin, mTrans);
        }

        private static T Rows<T>(T data, string form, string target, string organ, string version, params object[] periods) where T : BudgetDataAntetype
        {
            // Appends one row to the data set's figure table and returns the same data set, so
            // calls can be nested to add several rows (see the actual-figures test).
            DataRow r = data.BG_FormBGDatas.NewRow();
            r["cFormCode"] = form;
            // MX02 uses item I02, and every other form uses I01.
            r["cItemCode"] = form == "MX02" ? "I02" : "I01";
            r["cTargetCode"] = target;
            r["iPeriodType"] = (short)0;
            r["cCaliberKey1"] = "Organ";
            r["cCaliberCode1"] = organ;
            // The chained assignment sets the keys and codes of calibers 2 and 3 to empty strings.
            r["cCaliberKey2"] = r["cCaliberCode2"] = r["cCaliberKey3"] = r["cCaliberCode3"] = "";
            r["cVersionCode"] = version;
            r["bDynamic"] = false;
            for (int i = 0; i < periods.Length; i++)
                r["fPeriod" + (i + 1)] = periods[i] ?? DBNull.Value;
            data.BG_FormBGDatas.Rows.Add(r);
            return data;
        }

        /// <summary>Saves MX01 as 0201 (10, 20 and the text 甲) and 0202 (30, 40) make it.</summary>
        private void SaveMx01(string version)
        {
            Assert.True(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX01", "11100001", "0201", version, 10m, 20m),
                Rows(new BudgetDataText(), "MX01", "11170002", "0201", version, "甲"), version, "MX01", "0201", 0, "bob"));
            // The second organ has no text, so it saves an empty text set.
            Assert.True(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX01", "11100001", "0202", version, 30m, 40m),
                new BudgetDataText(), version, "MX01", "0202", 0, "carl"));
        }

        /// <summary>Each cell as row, column and value: "11:10.00000000".</summary>
        private static string[] Cells(DataSet cells)
        {
            // Cells are sorted by row times ten plus column, so row 2 column 1 sorts as 21, ahead
            // of row 3. Joining strings turns DBNull into "", which gives entries such as "31:".
            return cells.Tables[0].Rows.Cast<DataRow>().OrderBy(r => (int)r["iRowPos"] * 10 + (int)r["iColPos"])
                .Select(r => r["iRowPos"] + "" + r["iColPos"] + ":" + r["fPeriod"]).ToArray();
        }

        /// <summary>The state rows of the forms MX01-MX03 as form/organ:state.</summary>
        private static string[] States(StateData states)
        {
            // The comparison uses the default string order, so the expected arrays are written
            // already sorted.
            return states.BG_State.Rows.Cast<DataRow>().Where(r => ((string)r["cFormCode"]).StartsWith("MX"))
                .Select(r => r["cFormCode"] + "/" + r["cOrganCode"] + ":" + r["iState"]).OrderBy(s => s).ToArray();
        }

        /// <summary>
        /// The organs that draw up MX01 (0201, 0202), MX02 (01) and MX03 (0201, 0202), written inside
        /// the test's transaction: no class in the build writes them, and other areas count every
        /// organ named there.
        /// </summary>
        private void FormOrgans()
        {
            // The command comes from the shared transaction, so these inserts roll back with the
            // test.
            SqlCommand cmd = mTrans.NewCommand();
            cmd.CommandText = "INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'MX01', N'0201') INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'MX01', N'0202') "
                + "INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'MX02', N'01') INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'MX03', N'0201') "
                + "INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'MX03', N'0202')";
            // The five inserts go in one batch.
            cmd.ExecuteNonQuery();
        }

        private string Organizer(string version, string form, string organ)
        {
            // GetFormHeadInfo returns an object that holds a string array, and its first entry is
            // the organizer.
            return ((string[])mAccess.GetFormHeadInfo(version, form, organ))[0];
        }

        [Fact]
        public void SavedBudgetFiguresComeBackInTheCellsOfTheirOrgan()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SaveMx01("V02");
                // Cells 31 and 41 stay empty because only budget figures and text were saved.
                // Reading organ 0201 returns only that organ's values.
                Assert.Equal(new[] { "11:10.00000000", "12:20.00000000", "21:甲", "31:", "41:" }, Cells(mAccess.BudgetQuery("V02", "MX01", "0201")));
                BudgetDataCell cells = mAccess.BudgetQuery("V02", "MX01", "0202");
                Assert.Equal(new[] { "11:30.00000000", "12:40.00000000", "21:", "31:", "41:" }, Cells(cells));
                Assert.All(cells.Tables[0].Rows.Cast<DataRow>(), r => Assert.Equal("0202", r["cCaliberCode1"]));
                string[] head = (string[])mAccess.GetFormHeadInfo("V02", "MX01", "0201");
                // The head gives the organizer, the save date formatted as today's date, and an
                // empty third entry.
                Assert.Equal(new[] { "bob", DateTime.Now.ToString("yyyy-MM-dd"), "" }, head);
                Assert.Equal("carl", Organizer("V02", "MX01", "0202"));
            });

            // A version that is not kept is refused, and the save writes nothing.
            Assert.False(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX01", "11100001", "0201", "V99", 1m), new BudgetDataText(), "V99", "MX01", "0201", 0, "bob"));
            Assert.Equal(BudgetResMgr.GetResString("Making.5009"), mAccess.ShareString);
            Assert.Equal("", Organizer("V99", "MX01", "0201"));
            // So is a figure too large for its column.
            Assert.False(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX01", "11100001", "0201", "V02", 1e15m), new BudgetDataText(), "V02", "MX01", "0201", 0, "bob"));
            Assert.Equal(BudgetResMgr.GetResString("Making.5101"), mAccess.ShareString);
        }

        [Fact]
        public void ASaveCanFirstDeleteTheOrgansOldRowsAndOnlyTheOrganizersSaveRecordsTheForm()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SaveMx01("V02");
                // A save with no rows, while IsSaveAndDelOldData is off, leaves the stored figures
                // in place.
                Assert.True(mAccess.SaveBudgetData(new BudgetData(), new BudgetDataText(), "V02", "MX01", "0201", 0, "ann"));
                Assert.Equal("11:10.00000000", Cells(mAccess.BudgetQuery("V02", "MX01", "0201"))[0]);
                // With this flag on, the empty save clears the organ's figures in this version.
                // Its text stays (cell 21), and the other organ's figures stay too.
                mAccess.IsSaveAndDelOldData = true;
                Assert.True(mAccess.SaveBudgetData(new BudgetData(), new BudgetDataText(), "V02", "MX01", "0201", 0, "ann"));
                Assert.Equal(new[] { "11:", "12:", "21:甲", "31:", "41:" }, Cells(mAccess.BudgetQuery("V02", "MX01", "0201")));
                Assert.Equal("11:30.00000000", Cells(mAccess.BudgetQuery("V02", "MX01", "0202"))[0]);
                Assert.Equal("ann", Organizer("V02", "MX01", "0201"));

                // The saves without an organizer write the figures only.
                Assert.True(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX01", "11100001", "0201", "V03", 5m)));
                Assert.True(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX01", "11100001", "0202", "V03", 6m), Rows(new BudgetDataText(), "MX01", "11170002", "0202", "V03", "乙")));
                // Cell 12 is empty because V03 got only a period-1 figure.
                Assert.Equal(new[] { "11:6.00000000", "12:", "21:乙", "31:", "41:" }, Cells(mAccess.BudgetQuery("V03", "MX01", "0202")));
                Assert.Equal("11:5.00000000", Cells(mAccess.BudgetQuery("V03", "MX01", "0201"))[0]);
                Assert.Equal("", Organizer("V03", "MX01", "0202"));
            });

            // An error the save does not name (a row without a target) reaches the caller.
            Assert.Throws<SqlException>(() => mAccess.SaveBudgetData(Rows(new BudgetData(), "MX01", null, "0201", "V02", 1m), new BudgetDataText(), "V02", "MX01", "0201", 0, "bob"));
        }

        [Fact]
        public void TheConsultQueryAndTheQueryDataReadTheOrgansRowsOfTheForm()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SaveMx01("V02");
                Assert.True(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX02", "11100001", "01", "V02", 5m), new BudgetDataText(), "V02", "MX02", "", 0, "ann"));

                // The consult query returns figures in Tables[0] and texts in Tables[1], limited
                // to the version, form and organ given.
                DataSet consult = mAccess.BudgetConsultQuery("V02", "MX01", "0201");
                DataRow figures = consult.Tables[0].Rows.Cast<DataRow>().Single();
                Assert.Equal(new object[] { "0201", 10m, 20m }, new[] { figures["cCaliberCode1"], figures["fPeriod1"], figures["fPeriod2"] });
                Assert.Equal(new object[] { "甲" }, consult.Tables[1].Rows.Cast<DataRow>().Select(r => r["fPeriod1"]));
                Assert.Equal(new object[] { 30m }, mAccess.BudgetConsultQuery("V02", "MX01", "0202").Tables[0].Rows.Cast<DataRow>().Select(r => r["fPeriod1"]));
                Assert.Empty(mAccess.BudgetConsultQuery("V02", "MX01", "0202").Tables[1].Rows);
                // MX02 was saved with an empty organ argument and is read back with an empty
                // organ.
                Assert.Equal(new object[] { 5m }, mAccess.BudgetConsultQuery("V02", "MX02", "").Tables[0].Rows.Cast<DataRow>().Select(r => r["fPeriod1"]));

                Assert.Equal(new[] { "11:10.00000000", "12:20.00000000", "21:甲", "31:", "41:" }, Cells(mAccess.GetQueryData("V02", "MX01", "0201")));
                // MX02 lays out only cells 11 and 21.
                Assert.Equal(new[] { "11:5.00000000", "21:" }, Cells(mAccess.GetQueryData("V02", "MX02", "")));
            });
        }

        [Fact]
        public void ActualFiguresAreSavedOrUpdatedAndShownUpToThePeriodAsked()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Actual figures carry an empty version and only a period-3 value, one row for
                // each organ.
                BudgetData actual = Rows(Rows(new BudgetData(), "MX01", "12100001", "0201", "", null, null, 7m), "MX01", "12100001", "0202", "", null, null, 8m);
                Assert.True(mAccess.SaveExecBudgetData(actual, Rows(new BudgetDataText(), "MX01", "12170002", "0201", "", "说明")));
                // Saving the same row again with a new value replaces the stored figure, so cell
                // 31 later reads 9, not 7.
                actual.BG_FormBGDatas.Rows[0]["fPeriod3"] = 9m;
                Assert.True(mAccess.SaveExecBudgetData(actual));

                Assert.Equal(new[] { "11:", "12:", "21:", "31:9.00000000", "41:说明" }, Cells(mAccess.ExecBudgetQuery("MX01", "0201", 3)));
                Assert.Equal("31:8.00000000", Cells(mAccess.ExecBudgetQuery("MX01", "0202", 3))[3]);
                // When period 2 is asked for, the period-3 figure is hidden, but the actual text
                // in cell 41 is still shown.
                Assert.Equal(new[] { "31:", "41:说明" }, Cells(mAccess.ExecBudgetQuery("MX01", "0201", 2)).Skip(3));
            });

            // A row without a target is refused with the server's message.
            Assert.False(mAccess.SaveExecBudgetData(Rows(new BudgetData(), "MX01", null, "0201", "", 1m)));
            Assert.Contains("cTargetCode", mAccess.ShareString);
        }

        [Fact]
        public void SavingAFormsHeadMakesOrReopensItsStateRow()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                FormOrgans();
                FormData head = new FormData();
                // Values go in column order, and the last value is iState. MX03 is sent in state
                // 4.
                head.BG_State.Rows.Add("MX01", null, "V03", "0201", "bob", null, null, null, null, null, (short)0);
                head.BG_State.Rows.Add("MX02", null, "V03", "", "ann", null, null, null, null, null, (short)0);
                head.BG_State.Rows.Add("MX03", null, "V03", "0201", "dave", null, null, null, null, null, (short)4);
                Assert.True(mAccess.SaveFormHeadData(head));
                // The second save changes the organizer of a row that is already stored. The
                // expected state list still has one MX01/0201 entry.
                head.BG_State.Rows[0]["cOrganizer"] = "carl";
                Assert.True(mAccess.SaveFormHeadData(head));

                StateData states = mAccess.TableStateListAll("V03");
                // Every organ in the head, MX03 included, ends in state 1. MX01/0202 was not in
                // the head and keeps state 0.
                Assert.Equal(new[] { "MX01/0201:1", "MX01/0202:0", "MX02/:1", "MX03/0201:1", "MX03/0202:1" }, States(states));
                DataRow mx03 = states.BG_State.Select("cFormCode = 'MX03' and cOrganCode = '0201'").Single();
                // Reopening clears the submitter and auditor, and the state list adds the organ's
                // name.
                Assert.Equal(new object[] { "dave", DBNull.Value, DBNull.Value, "销售一组" }, new[] { mx03["cOrganizer"], mx03["cSubmit"], mx03["cAuditor"], mx03["cOrganName"] });
                Assert.Equal("carl", Organizer("V03", "MX01", "0201"));
                // MX02 was saved with an empty organ, yet its organizer is found when organ 0201
                // is asked for.
                Assert.Equal("ann", Organizer("V03", "MX02", "0201"));
            });
        }

        [Fact]
        public void AttachedFilesAreSavedOncePerNameListedNewestFirstAndDeleted()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                AccessoriesData files = new AccessoriesData();
                // Values go in column order: form, organ, file name, uploader, upload time.
                files.Tables[0].Rows.Add("MX01", "0201", "a.doc", "bob", new DateTime(2024, 3, 1));
                files.Tables[0].Rows.Add("MX01", "0201", "b.xls", "ann", new DateTime(2024, 3, 2));
                files.Tables[0].Rows.Add("MX01", "0202", "c.doc", "carl", new DateTime(2024, 3, 3));
                mAccess.SaveAccessoriesData(files);
                AccessoriesData again = new AccessoriesData();
                again.Tables[0].Rows.Add("MX01", "0201", "a.doc", "dave", new DateTime(2024, 3, 5));
                // Saving a.doc again replaces its row, so the file is listed once, with the later
                // uploader.
                mAccess.SaveAccessoriesData(again);

                AccessoriesData stored = mAccess.GetAccessoriesData("MX01", "0201");
                // a.doc comes first because its upload time is now the newest.
                Assert.Equal(new[] { "a.doc:dave", "b.xls:ann" }, stored.Tables[0].Rows.Cast<DataRow>().Select(r => r["cFileName"] + ":" + r["cUpUserName"]));
                // The row is only marked deleted. DeleteAccessoriesData then removes the stored
                // rows marked that way.
                stored.Tables[0].Rows[0].Delete();
                mAccess.DeleteAccessoriesData(stored);
                Assert.Equal(new object[] { "b.xls" }, mAccess.GetAccessoriesData("MX01", "0201").Tables[0].Rows.Cast<DataRow>().Select(r => r["cFileName"]));
                Assert.Empty(mAccess.GetAccessoriesData("MX02", "0201").Tables[0].Rows);
            });
        }

        [Fact]
        public void TheFormsStatesAreListedCheckedAndSummedUpPerVersion()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                FormOrgans();
                // Before any write, only the fixture states are present: MX03 is at 3 for organ
                // 0201 and at 1 for 0202, and the other forms are at 0.
                Assert.Equal(new[] { "MX01/0201:0", "MX01/0202:0", "MX02/:0", "MX03/0201:3", "MX03/0202:1" }, States(mAccess.TableStateListAll("V03")));
                // An empty form or organ argument does not filter; the rows are picked by state
                // and by the other argument.
                Assert.Equal(new[] { "MX03/0202:1" }, States(mAccess.TableStateList("V03", 1, "MX03", "")));
                Assert.Equal(new[] { "MX03/0201:3" }, States(mAccess.TableStateList("V03", 3, "", "0201")));
                // The form list is passed as quoted SQL text, and the state condition as an SQL
                // fragment. When no row matches, the result is null, not an empty set.
                Assert.Equal(new[] { "MX03/0201:3", "MX03/0202:1" }, States(mAccess.FormState("V03", "'MX01','MX03'", "> 0")));
                Assert.Null(mAccess.FormState("V03", "'MX01'", "> 0"));

                // MX03 has organs with states above 0 in V03, so it counts as submitted there. In
                // V01 it does not.
                Assert.False(mAccess.FormIsNotSubmit("V03", "MX03"));
                Assert.True(mAccess.FormIsNotSubmit("V01", "MX03"));
                Assert.True(mAccess.FormIsNotSubmit("MX01"));
                // The check holds for 02 at state 1, but not for 0201, whose MX03 state is 3.
                Assert.True(mAccess.FormIsExistOrgan("V03", "MX03", "02", 1));
                Assert.False(mAccess.FormIsExistOrgan("V03", "MX03", "0201", 1));
                // The organs come back as a quoted, comma-ready list. When none match state 2, the
                // result is an empty string.
                Assert.Equal("'0202'", mAccess.GetAllOrgan("V03", "demo", 1));
                Assert.Equal("", mAccess.GetAllOrgan("V03", "demo", 2));
                bool all;
                // With audit true, the list no longer holds 0201, which is still listed when audit
                // is false.
                Func<bool, string[]> organs = audit => mAccess.GetAllOrgan(audit, out all).Tables[0].Rows.Cast<DataRow>().Select(r => r["cOrganCode"] + ":" + r["cOrganName"]).ToArray();
                Assert.Contains("0201:销售一组", organs(false));
                Assert.Contains("0202:销售二组", organs(true));
                Assert.DoesNotContain("0201:销售一组", organs(true));

                // Summing up needs every goal form sent down to be audited.
                Assert.Equal(FormStatusEnum.Audited, mAccess.GetFormUpState("V02", BGEnum.FormType.Aim));
                Assert.Equal("Making.5601", Assert.Throws<AppException>(() => mAccess.GetFormUpState("V03", BGEnum.FormType.Aim)).Message);
                Assert.Equal("Making.5610", Assert.Throws<AppException>(() => mAccess.GetFormUpState("V02", BGEnum.FormType.AuditTable)).Message);
            });
        }

        [Fact]
        public void TheVersionsHoldingFormsOfATypeAreListed()
        {
            // Only versions that hold forms of the type asked for are listed; there are none for
            // audit tables.
            DataTable versions = mAccess.GetVersionStateList((int)BGEnum.FormType.Aim).Tables[0];
            Assert.Equal(new[] { "V02:Draft", "V03:Plan B" }, versions.Rows.Cast<DataRow>().Select(r => r["cVersionCode"] + ":" + r["cVersionName"]));
            Assert.Empty(mAccess.GetVersionStateList((int)BGEnum.FormType.AuditTable).Tables[0].Rows);
        }

        [Fact]
        public void AFormsFiguresOrAVersionsDataAreDeleted()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                FormOrgans();
                SaveMx01("V02");
                SaveMx01("V03");
                // This clears one organ's figures and text in one version, and leaves the other
                // organ alone.
                mAccess.ResetFormRowMaking("V02", "MX01", "0201");
                Assert.Equal(new[] { "11:", "12:", "21:", "31:", "41:" }, Cells(mAccess.BudgetQuery("V02", "MX01", "0201")));
                Assert.Equal("11:30.00000000", Cells(mAccess.BudgetQuery("V02", "MX01", "0202"))[0]);
                // Afterwards the text of V03 organ 0201 remains, but the figures are gone from
                // every version. So this removes only the form's figure rows.
                mAccess.DelBudgetDataByForm("MX01");
                Assert.Equal(new[] { "11:", "12:", "21:甲", "31:", "41:" }, Cells(mAccess.BudgetQuery("V03", "MX01", "0201")));
                Assert.Equal("11:", Cells(mAccess.BudgetQuery("V02", "MX01", "0202"))[0]);

                // A version's data goes only while none of its forms is submitted.
                XmlDocument version = new XmlDocument();
                // A new version is added through VersionAccess, so that deleting a whole version
                // can be tried on it.
                version.LoadXml("<Versions><Version bAdded='true'><cVersionCode>VX</cVersionCode><cVersionName>X</cVersionName><cVersionRemark></cVersionRemark></Version></Versions>");
                new VersionAccess(mLogin, mTrans).UpdateVersionList(version, "AddModify");
                SaveMx01("VX");
                // No VX form has been submitted, so its figures go and every state row reads 0.
                Assert.True(mAccess.DelVersionData("VX"));
                Assert.Equal(new[] { "11:", "12:", "21:", "31:", "41:" }, Cells(mAccess.BudgetQuery("VX", "MX01", "0201")));
                Assert.Equal(new[] { "MX01/0201:0", "MX01/0202:0", "MX02/:0", "MX03/0201:0", "MX03/0202:0" }, States(mAccess.TableStateListAll("VX")));
                // V02 holds audited MX03 forms, so the delete is refused, ShareString starts with
                // the Making.5003 text, and V02's heads stay.
                Assert.False(mAccess.DelVersionData("V02"));
                Assert.StartsWith(BudgetResMgr.GetResString("Making.5003"), mAccess.ShareString);
                Assert.Equal("carl", Organizer("V02", "MX01", "0202"));
            });
        }

        [Fact]
        public void AFormMadeHereIsSubmittedAuditedReleasedAndReadBack()
        {
            MakingSubmitAccess submit = new MakingSubmitAccess(mLogin, mTrans);
            MakingAuditingAccess audit = new MakingAuditingAccess(mLogin, mTrans);
            MakingReleaseAccess release = new MakingReleaseAccess(mLogin, mTrans);
            MakingHypothesisAccess hypotheses = new MakingHypothesisAccess(mLogin, mTrans);
            StaticFormQueryAccess query = new StaticFormQueryAccess(mLogin, mTrans);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                FormOrgans();
                Assert.True(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX01", "11100001", "0201", "V03", 10m, 20m),
                    Rows(new BudgetDataText(), "MX01", "11170002", "0201", "V03", "甲"), "V03", "MX01", "0201", 0, "bob"));
                // Release is refused while the form is neither submitted nor audited.
                Assert.False(release.ReleaseCheck("V03", true));
                FormHypothesisValueCollection values = new FormHypothesisValueCollection();
                values.Add(new FormHypothesisValue { VersionCode = "V03", FormCode = "MX01", OrganCode = "0201", HypCode = "H01", HypValue = 2.5 });
                // The hypothesis values are saved before submitting and read back after the
                // release.
                hypotheses.SaveHypothesisWhenSubmit(values);
                Assert.True(submit.SubmitBudget("V03", "MX01", "0201", "", "bob"));
                Assert.True(audit.DoAuditing("V03", "MX01", "0201", "", "ann"));
                Assert.True(release.ReleaseCheck("V03", true));
                Assert.True(release.ReleaseBudget("V03", true));

                DataRow state = mAccess.TableStateListAll("V03").BG_State.Select("cFormCode = 'MX01' and cOrganCode = '0201'").Single();
                // After release the state is 4. The same user is organizer and submitter, and the
                // auditor is recorded.
                Assert.Equal(new object[] { (short)4, "bob", "bob", "ann" }, new[] { state["iState"], state["cOrganizer"], state["cSubmit"], state["cAuditor"] });
                DataRow figures = query.GetBudgetData("MX01", "0201", "V03").BG_FormBGDatas.Rows.Cast<DataRow>().Single();
                Assert.Equal(new object[] { "11100001", 10m, 20m }, new[] { figures["cTargetCode"], figures["fPeriod1"], figures["fPeriod2"] });
                Assert.Equal(new object[] { "甲" }, query.GetBudgetTextData("MX01", "0201", "V03").BG_FormBGDatas.Rows.Cast<DataRow>().Select(r => r["fPeriod1"]));
                Assert.Equal("H01=2.5", string.Join(",", hypotheses.ReadHypothesisWhenSubmitAfter("V03", "MX01", "0201").Select(v => v.HypCode + "=" + v.HypValue)));
            });
        }

        /// <summary>A header's note on the sheet: one item group at the position given, with the parts given.</summary>
        private static XmlDocument Note(CELL50LibU.CellClass sheet, int col, int row, int position, string parts)
        {
            // Writes the item group into the cell note. The note is then read back and wrapped in
            // a root element, so it loads as one XML document.
            sheet.SetCellNote(col, row, 0, "<ItemGroup Name=\"G\"><Pos>" + position + "</Pos>" + parts + "</ItemGroup>");
            XmlDocument note = new XmlDocument();
            note.LoadXml("<root>" + sheet.GetCellNote(col, row, 0) + "</root>");
            return note;
        }

        [Fact]
        public void AFormLaidOutFromItsSheetsNotesIsMadeSubmittedAuditedAndReleased()
        {
            // MX05 is organized by organ and has two input points: a figure target and a text
            // target.
            Form form = new Form { Code = "MX05", Name = "编制丙表", Type = BGEnum.FormType.InputForm, Designer = "demo", IsMakingDutyOrganSame = true };
            form.CaliberKeys.Add("Organ");
            FormContent content = new FormContent { BgForm = form, CaliberContents = new ArchiveContentCollection(), DelCaliberCombinations = new DataTable(), ItemTargets = new ItemTargetCollection {
                new ItemTarget { ItemCode = "I01", ItemGroup = "I01", TargetCode = "11100001", IsInputPoint = true },
                new ItemTarget { ItemCode = "I01", ItemGroup = "I01", TargetCode = "11170002", IsInputPoint = true } } };
            // Rows 1 and 2 of the sheet give the item and target, columns 1 and 2 the period.
            CELL50LibU.CellClass sheet = new CELL50LibU.CellClass();
            // Row 0 and column 0 are kept for the header notes, which leaves a 2 by 2 body.
            sheet.SetCols(3, 0);
            sheet.SetRows(3, 0);
            // Row headers sit in column 0 and column headers in row 0, with positions 1 and 2.
            // Item, target and period are the parts that GetCoordinateConstitute works from.
            ArrayList rows = new ArrayList { Note(sheet, 0, 1, 1, "<Item Code=\"I01\" /><Target Code=\"11100001\" />"), Note(sheet, 0, 2, 2, "<Item Code=\"I01\" /><Target Code=\"11170002\" />") };
            ArrayList cols = new ArrayList { Note(sheet, 1, 0, 1, "<Period Type=\"0\" Value=\"1\" />"), Note(sheet, 2, 0, 2, "<Period Type=\"0\" Value=\"2\" />") };
            FormAccess forms = new FormAccess(mLogin, mTrans);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The form and then its coordinates must be stored before saving, so that
                // BudgetQuery can lay out cells 11, 12, 21 and 22.
                forms.SaveFormContent(content);
                forms.SaveCoordinateConstitute("MX05", new ConstituteConvertAccess(mLogin, mTrans).GetCoordinateConstitute(form, rows, cols));
                Assert.True(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX05", "11100001", "0201", "V03", 10m, 20m),
                    Rows(new BudgetDataText(), "MX05", "11170002", "0201", "V03", "丙"), "V03", "MX05", "0201", 0, "bob"));
                // Cell 22 is empty because the text was saved only for period 1.
                Assert.Equal(new[] { "11:10.00000000", "12:20.00000000", "21:丙", "22:" }, Cells(mAccess.BudgetQuery("V03", "MX05", "0201")));

                MakingAuditingAccess audit = new MakingAuditingAccess(mLogin, mTrans);
                Assert.True(new MakingSubmitAccess(mLogin, mTrans).SubmitBudget("V03", "MX05", "0201", "", "bob"));
                Assert.True(audit.DoAuditing("V03", "MX05", "0201", "", "ann"));
                Assert.True(new MakingReleaseAccess(mLogin, mTrans).ReleaseBudget("V03", true));
                // The first two entries of the auditing info are the state and the auditor.
                Assert.Equal(new[] { "4", "ann" }, ((string[])audit.GetAuditingInfo("V03", "MX05", "0201", false)).Take(2));
            });
        }

        [Fact]
        public void TheGroupsFiguresOfAFormSentDownAreReadForAnOrgan()
        {
            // These read the group figures of the fixture for each organ and version. MX01 has
            // none, so its query gives no rows.
            Assert.Equal(new[] { "11:60.00000000", "21:目标" }, Cells(mAccess.GroupBudgetQuery("V02", "MX03", "0201")));
            Assert.Equal(new[] { "11:70.00000000", "21:" }, Cells(mAccess.GroupBudgetQuery("V02", "MX03", "0202")));
            Assert.Equal(new[] { "11:80.00000000", "21:" }, Cells(mAccess.GroupBudgetQuery("V03", "MX03", "0201")));
            Assert.Empty(mAccess.GroupBudgetQuery("V02", "MX01", "0201").Tables[0].Rows);
        }

        [Fact]
        public void SavingADynamicFormDropsTheOrgansRowsAboveItsRowsCodes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SqlCommand cmd = mTrans.NewCommand();
                // A code rule for Project is written inside the transaction, and the dynamic save
                // looks at it.
                cmd.CommandText = "INSERT INTO BG_CodeRule (cObjectKey, cRule) VALUES (N'Project', N'22')";
                cmd.ExecuteNonQuery();
                BudgetData data = new BudgetData();
                foreach (string project in new[] { "P01", "P0101", "P02" })
                {
                    // Rows appends to the shared data set, so the newest row is the last one, and
                    // its second caliber becomes the project.
                    DataRow r = Rows(data, "MX04", "11100001", "0201", "V02", 1m).BG_FormBGDatas.Rows[data.BG_FormBGDatas.Rows.Count - 1];
                    r["cCaliberKey2"] = "Project";
                    r["cCaliberCode2"] = project;
                }
                // Only the P0101 row is dynamic, and its third caliber is set to DBNull.
                data.BG_FormBGDatas.Rows[1]["bDynamic"] = true;
                data.BG_FormBGDatas.Rows[1]["cCaliberKey3"] = data.BG_FormBGDatas.Rows[1]["cCaliberCode3"] = DBNull.Value;
                Assert.True(mAccess.SaveBudgetData(data, new BudgetDataText(), "V02", "MX04", "0201", 0, "bob"));
                Func<string[]> projects = () => mAccess.GetSingleRowData("MX04", "0201", "I01", "11100001").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["cCaliberCode2"]).OrderBy(c => c).ToArray();
                // P01, which starts P0101's code, is dropped when the data is saved. P02 stays.
                Assert.Equal(new[] { "P0101", "P02" }, projects());

                // Making the form again first takes away the organ's dynamic rows.
                mAccess.ResetDynamicRowMaking("V02", "MX04", "0201");
                Assert.Equal(new[] { "P02" }, projects());
            });
        }

        [Fact]
        public void PresetCellsAreFilledFromTheFiguresOfTheAccountDatabaseGiven()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.True(mAccess.SaveBudgetData(Rows(new BudgetData(), "MX02", "11100001", "01", "V02", 5m), new BudgetDataText(), "V02", "MX02", "", 0, "ann"));
                BudgetDataCell cells = mAccess.BudgetQuery("V02", "MX02", "");
                Assert.Equal(new[] { "11:5.00000000", "21:" }, Cells(cells));
                // The query fills the preset cell 21 from the figures of the account database
                // named. It changes the cells it is given, so the same object is checked again
                // afterwards.
                mAccess.BudgetForepartQuery("V02", "MX02", "", cells, BGEnum.FormType.Basic, "UFDATA_001_2024");
                Assert.Equal(new[] { "11:5.00000000", "21:5.00000000" }, Cells(cells));
            });
        }
    }
}
