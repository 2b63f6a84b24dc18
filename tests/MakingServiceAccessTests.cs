/*
 * Exercises the access that moves budget data between organs and the group. It fills bills and
 * requested cells with figures, sends audit states and figures up and down as DataSets or XML,
 * imports them, and sums group figures. It also reads analysis forms, clears or adjusts data, sets
 * who made or audited forms, and copies one version into another. Inputs are built by adding rows
 * to typed tables through Row, Period and States. Results are read either from the returned tables
 * or from the database through Rows, on the same wrapper whose transaction InRolledBackTransaction
 * undoes. Failures surface as AppException messages equal to resource keys, or as false together
 * with ShareString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// The forms MS1, MS2, MSG, MSA, MSX, MSN and MSD of data_makingsvc.sql, their figures in V02 and
    /// V03 and their states; every write runs in a transaction that the test rolls back.
    /// </summary>
    public class MakingServiceAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// The access object and Rows share this wrapper, so reads inside a rolled-back block see
        /// the writes made before the rollback.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly MakingServiceAccess mAccess;

        public MakingServiceAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new MakingServiceAccess(login, mTrans);
        }

        /// <summary>Rows read back on the wrapper's connection.</summary>
        private DataRow[] Rows(string sql)
        {
            // Opens the wrapper for one query and closes it in finally, so a failing fill still
            // closes it. The command comes from the wrapper rather than from a new connection.
            mTrans.Open();
            try
            {
                SqlCommand cmd = mTrans.NewCommand();
                cmd.CommandText = sql;
                DataTable table = new DataTable();
                new SqlDataAdapter(cmd).Fill(table);
                return table.Rows.Cast<DataRow>().ToArray();
            }
            finally
            {
                mTrans.Close();
            }
        }

        /// <summary>
        /// Flattens each row to the listed columns joined by '|' and sorts the results, so
        /// assertions do not depend on row order. Convert.ToString turns DBNull into an empty
        /// string, which is why missing values appear as nothing between bars.
        /// </summary>
        private static string[] Texts(DataRow[] rows, params string[] columns)
        {
            return rows.Select(r => string.Join("|", columns.Select(c => Convert.ToString(r[c])))).OrderBy(s => s).ToArray();
        }

        /// <summary>
        /// Appends one row by position to BG_FormBGDatas: form, item, target, caliber key Organ
        /// with the organ code, and version, with the remaining columns null, zero, empty or false.
        /// The positions must match the typed table's column order. The same table is returned so
        /// calls can be nested to add several rows.
        /// </summary>
        private static T Row<T>(T table, string form, string item, string target, string organ, string version) where T : BudgetDataAntetype
        {
            table.BG_FormBGDatas.Rows.Add(null, form, item, target, (short)0, "Organ", organ, "", "", "", "", version, null, false);
            return table;
        }

        /// <summary>
        /// Writes column fPeriod followed by the number, so period 2 sets fPeriod2. Figures get
        /// decimals and text tables get strings.
        /// </summary>
        private static void Period(BudgetDataAntetype data, int row, int period, object value)
        {
            data.BG_FormBGDatas.Rows[row]["fPeriod" + period] = value;
        }

        /// <summary>
        /// Adds each array to BG_State as one row, with values in column order.
        /// </summary>
        private static FormData States(params object[][] rows)
        {
            FormData data = new FormData();
            foreach (object[] row in rows)
                data.BG_State.Rows.Add(row);
            return data;
        }

        [Fact]
        public void BillsTakeTheOldValueOfTheirPeriodAndCellsAskedForTheirFigures()
        {
            // With PeriodType 1 and Period 2 the bill takes 40 from the V03 figures into
            // DOldValue. With PeriodType 0 and a text target it takes the text into SOldValue
            // instead.
            Regulatebills quarter = new Regulatebills { ItemCode = "MSI1", TargetCode = "11100001", CaliberKey1 = "Organ", CaliberCode1 = "0201", PeriodType = 1, Period = 2 };
            mAccess.FillRegulateData(quarter, "V03");
            Assert.Equal(40m, quarter.DOldValue);

            Regulatebills text = new Regulatebills { ItemCode = "MSI1", TargetCode = "11170002", CaliberKey1 = "Organ", CaliberCode1 = "0201", PeriodType = 0, Period = 3 };
            mAccess.FillRegulateData(text, "V03");
            Assert.Equal("铝材", text.SOldValue);

            // A cell with no figure keeps the bill's value.
            Regulatebills missing = new Regulatebills { ItemCode = "MSI1", TargetCode = "11100001", CaliberKey1 = "Organ", CaliberCode1 = "0209", Period = 1, DOldValue = 3m };
            mAccess.FillRegulateData(missing, "V03");
            Assert.Equal(3m, missing.DOldValue);

            // Cells asked for with the figures of the analysis form's input groups; then those a condition keeps.
            Func<BudgetDataCell> cells = () =>
            {
                BudgetDataCell asked = new BudgetDataCell();
                // Asks for periods 1, 2 and 4 of MSI1 at 0201 on the analysis form MSN, which come
                // back as 10, 20 and 40. A new set is built for each call so the second query
                // starts from unfilled cells.
                foreach (short period in new short[] { 1, 2, 4 })
                    asked.Tables[0].Rows.Add(null, null, "MSN", null, "MSI1", period, (short)0, "11100001", null, "Organ", "0201", "", "", "", "");
                return asked;
            };
            CustomQueryFormContent query = new CustomQueryFormContent { VersionCode = "V03" };
            Assert.Equal(new[] { "1|10.00000000", "2|20.00000000", "4|40.00000000" }, Texts(mAccess.FillBudgetData(query, cells()).Tables[0].Select(), "iPeriod", "fPeriod"));
            // The condition is checked against each cell's figure: only 20 and 40 exceed 15, so
            // periods 2 and 4 remain.
            query.ConditionExpression = "fPeriodNumber > 15";
            Assert.Equal(new[] { "2", "4" }, Texts(mAccess.FillBudgetData(query, cells()).Tables[0].Select(), "iPeriod"));
        }

        [Fact]
        public void AuditStatesGoUpAreReadDownAndAreImported()
        {
            FormData up = mAccess.BudgetAuditingUp("V03", "0201", BGEnum.FormType.Aim);
            Assert.Equal(new[] { "MSA|目标表|0201|3|4", "MSA|目标表|0202|4|4" }, Texts(up.BG_State.Select("cFormCode = 'MSA'"), "cFormCode", "cFormName", "cOrganCode", "iState", "iFormType"));
            // The execution variant takes only the organ, with no version or type, and brings the
            // execution form MSX.
            Assert.Equal(new[] { "MSX|0201" }, Texts(mAccess.ExecBudgetAuditingUp("0201").Select("cFormCode LIKE 'MS%'"), "cFormCode", "cOrganCode"));

            // The states come down as an XML document whose root holds BG_FormData elements. For
            // organ 02 it includes the rows of both 0201 and 0202, and an organ with nothing made
            // throws Making.NoData.
            string down = mAccess.BudgetAuditingDown("V03", "02").OuterXml;
            Assert.StartsWith("<Root><BG_FormData>", down);
            Assert.Contains("<cOrganCode>0201</cOrganCode>", down);
            Assert.Contains("<cOrganCode>0202</cOrganCode>", down);
            Assert.Equal("Making.NoData", Assert.Throws<AppException>(() => mAccess.BudgetAuditingDown("V03", "0209")).Message);

            FormData states = States(new object[] { "MS1", null, "V03", "0201", "bob", "bob", "ann", "fine", null, (short)3, null },
                new object[] { "MSG", null, "V03", "0202", "carl", "carl", "ann", null, null, (short)4, null });
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.True(mAccess.BudgetAuditingImport(states));
                // The imported states land in BG_GroupFormData and are read back on the same
                // transaction before the rollback.
                Assert.Equal(new[] { "MS1|0201|ann|fine|1|3|0", "MSG|0202|ann||0|4|0" },
                    Texts(Rows("SELECT * FROM BG_GroupFormData WHERE cVersionCode = 'V03'"), "cFormCode", "cOrganCode", "cAuditor", "cAuditOpinion", "iSource", "iState", "iFormType"));
            });
        }

        [Fact]
        public void AuditStatesGoUpOnlyWhenEveryGroupFormHasOneAndComeDownOnlyWhenTheGroupHasThemAll()
        {
            // The execution form MSX has no state in any version.
            Assert.Equal("Making.5608", Assert.Throws<AppException>(() => mAccess.BudgetAuditingUp("V03", "0201", BGEnum.FormType.InputChg)).Message);
            // In the group's version V01 the group has audited MSG, which it has no form of.
            Assert.Equal("Making.5607", Assert.Throws<AppException>(() => mAccess.BudgetAuditingDown("V01", "02")).Message);
            // The group's states of a version not kept are refused.
            Assert.Equal("Making.5009", Assert.Throws<AppException>(() => mAccess.BudgetAuditingImport(States(new object[] { "MS1", null, "V09", "0201", "bob", "bob", "ann", null, null, (short)3, null }))).Message);
            // MS1 is only made at 0203 in V02.
            Assert.Equal("Making.NoData", Assert.Throws<AppException>(() => mAccess.BudgetAuditingDown("V02", "0203")).Message);
        }

        [Fact]
        public void BudgetAndGoalFiguresGoDownAndAreImported()
        {
            // Going down for 02, the budget figures include text figures next to numbers but leave
            // out MSI2, which only GoalDataDown sends. V02 has no goal data, so that call returns
            // null.
            string budget = mAccess.BudgetDataDown("V03", "02").OuterXml;
            Assert.Contains("<cCaliberCode1>0202</cCaliberCode1>", budget);
            Assert.Contains("<fPeriod3>铝材</fPeriod3>", budget);
            Assert.DoesNotContain("MSI2", budget);
            Assert.Contains("<cItemCode>MSI2</cItemCode>", mAccess.GoalDataDown("V03", "02").OuterXml);
            Assert.Null(mAccess.GoalDataDown("V02", "02"));

            BudgetData numbers = Row(new BudgetData(), "MS1", "MSI1", "11100001", "0201", "V03");
            Period(numbers, 0, 1, 99m);
            BudgetDataText texts = Row(new BudgetDataText(), "MS1", "MSI1", "11170002", "0201", "V03");
            Period(texts, 0, 2, "铜材");
            FormData head = States(new object[] { "MS1", null, "V03", "0201", "dave", null, null, null, null, null, (short)0 });
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Afterwards MS1 holds only the imported 0201 rows, so its seeded figures under 02
                // were replaced. The head gives no state, yet the stored row shows state 1. The
                // 0202 state row, absent from the head, keeps its own values.
                Assert.True(mAccess.BudgetDataImport(BGEnum.FormType.Normal, head, numbers, texts, "'MS1'", "02"));
                Assert.Equal(new[] { "0201|99.00000000|" }, Texts(Rows("SELECT * FROM BG_FormBGDatas WHERE cFormCode = 'MS1'"), "cCaliberCode1", "fPeriod1", "fPeriod2"));
                Assert.Equal(new[] { "|铜材" }, Texts(Rows("SELECT * FROM BG_FormBGTextDatas WHERE cFormCode = 'MS1'"), "fPeriod1", "fPeriod2"));
                Assert.Equal(new[] { "0201|dave|1", "0202|carl|4" }, Texts(Rows("SELECT * FROM BG_FormData WHERE cFormCode = 'MS1' AND cVersionCode = 'V03'"), "cOrganCode", "cOrganizer", "iState"));
            });
        }

        [Fact]
        public void GroupFiguresAreImportedOverTheGroupsInputGroupsAndSummed()
        {
            // first holds MSG rows at 0201 and 0202 with no figures. After all three imports only
            // MSG at 0203 and MSA at 0201 remain, so each import of a form replaces its earlier
            // rows rather than adding to them. Empty periods are stored as 0.
            BudgetData first = Row(Row(new BudgetData(), "MSG", "MSI1", "11100001", "0201", "V03"), "MSG", "MSI1", "11100001", "0202", "V03");
            BudgetData goal = Row(new BudgetData(), "MSA", "MSI2", "11100001", "0201", "V03");
            Period(goal, 0, 1, 7m);
            BudgetData second = Row(new BudgetData(), "MSG", "MSI1", "11100001", "0203", "V03");
            Period(second, 0, 2, 5m);
            BudgetDataText text = Row(new BudgetDataText(), "MSG", "MSI1", "11170001", "0201", "V03");
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.True(mAccess.GroupBudgetDataImport(first, new BudgetDataText()));
                Assert.True(mAccess.GroupGoalDataImport(goal, new BudgetDataText()));
                Assert.True(mAccess.GroupBudgetDataImport(second, text));
                Assert.Equal(new[] { "MSA|MSI2|0201|7.00000000|0.00000000", "MSG|MSI1|0203|0.00000000|5.00000000" },
                    Texts(Rows("SELECT * FROM BG_GroupFormBGDatas WHERE cFormCode LIKE 'MS%'"), "cFormCode", "cItemCode", "cCaliberCode1", "fPeriod1", "fPeriod2"));
                Assert.Equal(new[] { "MSI1|0201|" }, Texts(Rows("SELECT * FROM BG_GroupFormBGTextDatas WHERE cFormCode LIKE 'MS%'"), "cItemCode", "cCaliberCode1", "fPeriod1"));

                // GetGroupData reads the figure rows from the set's second table; the first is
                // BG_FormData. Rows with the same form, item, target and organ are summed: the two
                // 0201 rows give 10 + 5 = 15, and 0202 keeps 1. All rows are stamped with V03.
                DataSet sums = new DataSet();
                sums.Tables.Add("BG_FormData");
                BudgetData rows = Row(Row(Row(new BudgetData(), "MS1", "MSI1", "11100001", "0201", "V02"), "MS1", "MSI1", "11100001", "0201", "V02"), "MS1", "MSI1", "11100001", "0202", "V02");
                Period(rows, 0, 1, 10m);
                Period(rows, 1, 1, 5m);
                Period(rows, 2, 1, 1m);
                sums.Tables.Add(rows.BG_FormBGDatas.Copy());
                DataSet summed = mAccess.GetGroupData("V03", sums);
                Assert.Equal("BG_FormBgDatas", summed.Tables[1].TableName);
                Assert.Equal(new[] { "0201|V03|15.00000000", "0202|V03|1.00000000" }, Texts(summed.Tables[1].Select(), "cCaliberCode1", "cVersionCode", "fPeriod1"));
                // The overload taking a summed set and true sums again and leaves the version
                // empty. The result's table comes back named BG_FormBgDatas, with that casing.
                Assert.Equal(new[] { "0201||15.00000000", "0202||1.00000000" }, Texts(mAccess.GetGroupData(summed, true).Tables[1].Select(), "cCaliberCode1", "cVersionCode", "fPeriod1"));
            });
        }

        [Fact]
        public void GroupImportsRefuseAnUnknownVersionOrItemAndARowSentTwice()
        {
            // An empty pair of tables imports nothing and succeeds.
            Assert.True(mAccess.GroupBudgetDataImport(new BudgetData(), new BudgetDataText()));
            Assert.Equal("Making.5009", Assert.Throws<AppException>(() => mAccess.GroupGoalDataImport(Row(new BudgetData(), "MSA", "MSI2", "11100001", "0201", "V09"), new BudgetDataText())).Message);
            Assert.Equal("Group.002", Assert.Throws<AppException>(() => mAccess.GroupBudgetDataImport(Row(new BudgetData(), "MSG", "MSI9", "11100001", "0201", "V03"), new BudgetDataText())).Message);
            BudgetDataText twice = Row(Row(new BudgetDataText(), "MSG", "MSI1", "11170001", "0201", "V03"), "MSG", "MSI1", "11170001", "0201", "V03");
            Assert.Equal("Group.003", Assert.Throws<AppException>(() => mAccess.GroupBudgetDataImport(Row(new BudgetData(), "MSG", "MSI1", "11100001", "0201", "V03"), twice)).Message);
            // None of the refused imports left rows in the group table.
            Assert.Empty(Rows("SELECT * FROM BG_GroupFormBGDatas WHERE cFormCode LIKE 'MS%'"));

            // A sum of a row without its item is refused as a whole.
            DataSet sums = new DataSet();
            sums.Tables.Add("BG_FormData");
            sums.Tables.Add(Row(new BudgetData(), "MS1", null, "11100001", "0201", "V03").BG_FormBGDatas.Copy());
            // This refusal returns null instead of throwing, and ShareString names the missing
            // column.
            Assert.Null(mAccess.GetGroupData("V03", sums));
            Assert.Contains("cItemCode", mAccess.ShareString);
        }

        [Fact]
        public void ExecutionFiguresGoUpAddedUpForTheOrgan()
        {
            // For organ 01 the execution figures of MSI1 come back as one row under caliber key
            // EntityUnit and code 01, added up to 12.
            DataSet up = mAccess.ExecBudgetDataUp("01");
            Assert.Equal(new[] { "MSX|01" }, Texts(up.Tables["BG_FormData"].Select("cFormCode LIKE 'MS%'"), "cFormCode", "cOrganCode"));
            Assert.Equal(new[] { "EntityUnit|01|12.00000000" }, Texts(up.Tables["BG_FormFactDatas"].Select("cItemCode = 'MSI1'"), "cCaliberKey1", "cCaliberCode1", "fPeriod1"));
        }

        [Fact]
        public void AnalysisCellsSumsAndCoordinatesAreRead()
        {
            // Each cell of the analysis form with its figure in the months asked.
            Form form = new Form { Code = "MSN", Type = BGEnum.FormType.AnalysisForm };
            // Asking from month 2 on drops the first column's month-1 figure, so that cell reads 0
            // while the month-2 column keeps 20.
            Assert.Equal(new[] { "3|1|10.00000000", "3|2|20.00000000" }, Texts(mAccess.AnalyQuery("V03", 1, 12, form).Tables[0].Select("iRowPos = 3"), "iRowPos", "iColPos", "fPeriod"));
            Assert.Equal(new[] { "3|1|0.00000000", "3|2|20.00000000" }, Texts(mAccess.AnalyQuery("V03", 2, 12, form).Tables[0].Select("iRowPos = 3"), "iRowPos", "iColPos", "fPeriod"));

            // Each analysis cell is listed with its item and period; a sum cell shows the marker
            // 『SUM』 as its item.
            Assert.Equal(new[] { "1|1|MSI1|0", "1|2|『SUM』|1", "2|1|MSI1|1" }, Texts(mAccess.GetAnalySumData().Tables[0].Select("cFormCode = 'MSN'"), "iRowPos", "iColPos", "cItemCode", "iPeriod"));

            // With true only the input cell at 0201 is returned; with false two rows come back.
            Assert.Equal(new[] { "1|1|0201|True" }, Texts(mAccess.GetCoordinateConstitute("V03", "MS1", "0201", true).Tables[0].Select(), "iRowPos", "iColPos", "cCaliberCode1", "bInput"));
            Assert.Equal(2, mAccess.GetCoordinateConstitute("V03", "MS1", "0201", false).Tables[0].Rows.Count);
        }

        [Fact]
        public void GroupFiguresGoUpToTheGroupFormsOrgans()
        {
            // A detail target's figures of several organs are not added up for the organ above them.
            BudgetData up = (BudgetData)mAccess.GroupBudgetDataUp("V03", "MSG", "02", BGEnum.BudgetDataType.Number, "", 1);
            Assert.Equal(new[] { "MS1|0201|V03|10.00000000" }, Texts(up.BG_FormBGDatas.Select(), "cFormCode", "cCaliberCode1", "cVersionCode", "fPeriod1"));
            // A last argument of 0 returns positioned cells as a BudgetDataCell instead of
            // BudgetData, so the caller's cast depends on that argument.
            BudgetDataCell cells = (BudgetDataCell)mAccess.GroupBudgetDataUp("V03", "MSG", "0201", BGEnum.BudgetDataType.Number, "", 0);
            Assert.Equal(new[] { "1|1|0201|10.00000000" }, Texts(cells.Tables[0].Select(), "iRowPos", "iColPos", "cCaliberCode1", "fPeriod"));
        }

        [Fact]
        public void DynamicWasteRowsAboveTheCellsOrganGo()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // 02 is above the cells' organ 0201; 0_ is not, its _ being no wildcard.
                mAccess.ClearDynamicWasteData("V02", "MSD", "", BGEnum.BudgetDataType.Number);
                Assert.Equal(new[] { "0_", "0201", "0202" }, Texts(Rows("SELECT * FROM BG_FormBGDatas WHERE cItemCode = 'MSI3' AND cVersionCode = 'V02'"), "cCaliberCode1"));
                // The overload naming the fact tables clears those instead, leaving the MSI3 fact
                // rows at 0201 and 0202.
                mAccess.ClearDynamicWasteData("V02", "MSD", "", BGEnum.BudgetDataType.Number, "BG_FormFactDatas", "BG_FormFactListBGDatas");
                Assert.Equal(new[] { "0201", "0202" }, Texts(Rows("SELECT * FROM BG_FormFactDatas WHERE cItemCode = 'MSI3'"), "cCaliberCode1"));
            });
        }

        [Fact]
        public void AdjustDataIsReadAndDeletedByItemAndTargetGroup()
        {
            Assert.Equal(new[] { "0201|10.00000000", "0202|5.00000000" }, Texts(mAccess.GetFormAdjustData(BGEnum.BudgetDataType.Number, "'MSI1<001'").Tables[0].Select(), "cCaliberCode1", "fPeriod1"));
            Assert.Equal(new[] { "钢材" }, Texts(mAccess.GetFormAdjustData(BGEnum.BudgetDataType.Text, "'MSI1<002','MSI2<002'").Tables[0].Select(), "fPeriod1"));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Groups are quoted item<target literals. With the second flag true, the figure
                // and text tables lose MSI1 while the fact table keeps its two rows. The call with
                // that flag false removes the fact rows too.
                mAccess.SetFormAdjustData(false, true, false, "'MSI1<001','MSI1<002'");
                Assert.Empty(Rows("SELECT * FROM BG_FormBGDatas WHERE cItemCode = 'MSI1'"));
                Assert.Empty(Rows("SELECT * FROM BG_FormBGTextDatas WHERE cItemCode = 'MSI1'"));
                Assert.Equal(2, Rows("SELECT * FROM BG_FormFactDatas WHERE cItemCode = 'MSI1'").Length);
                // The states of forms that no organ makes go.
                Assert.Empty(Rows("SELECT * FROM BG_FormData WHERE cFormCode LIKE 'MS%'"));
                mAccess.SetFormAdjustData(false, false, false, "'MSI1<001'");
                Assert.Empty(Rows("SELECT * FROM BG_FormFactDatas WHERE cItemCode = 'MSI1'"));

                // An empty source version leaves the three MSI3 fact rows; naming V02 leaves only
                // the one at 0201.
                mAccess.AdjustExecDataForDynamic("", "V03");
                Assert.Equal(3, Rows("SELECT * FROM BG_FormFactDatas WHERE cItemCode = 'MSI3'").Length);
                mAccess.AdjustExecDataForDynamic("V02", "V03");
                Assert.Equal(new[] { "0201" }, Texts(Rows("SELECT * FROM BG_FormFactDatas WHERE cItemCode = 'MSI3'"), "cCaliberCode1"));
            });
        }

        [Fact]
        public void MakingPersonsAreSetAndTakenBack()
        {
            const string states = "SELECT * FROM BG_FormData WHERE cFormCode IN ('MS1', 'MS2') AND cVersionCode = 'V02'";
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // With the submit status the call fills the submitter and opinion and sets state
                // 2. With the audit status it fills the auditor and sets state 3.
                mAccess.SetMakingPerson("V02", "MS1", "0203", "ok", FormStatusEnum.strSubmit, "carl");
                mAccess.SetMakingPerson("V02", "MS2", "0201", "", FormStatusEnum.strAudit, "ann");
                Assert.Equal(new[] { "MS1|0203|bob|carl||ok|2", "MS2||bob||ann||3" }, Texts(Rows(states), "cFormCode", "cOrganCode", "cOrganizer", "cSubmit", "cAuditor", "cAuditOpinion", "iState"));

                // Setting the list person stores the given state and empties the auditor and
                // opinion, as the later read shows for both forms.
                mAccess.SetFormListPerson("V02", "MS1", "0203", 4, "dave");
                mAccess.SetCancelFormListPerson("V02", "MS2", "0202", 3);
                mAccess.SetFormListPerson("V02", "MS2", "0202", 1, "dave");
                Assert.Equal(new[] { "MS1|0203|bob|carl|||4", "MS2||dave||||1" }, Texts(Rows(states), "cFormCode", "cOrganCode", "cOrganizer", "cSubmit", "cAuditor", "cAuditOpinion", "iState"));
            });
        }

        [Fact]
        public void VersionDataCopyCopiesFiguresStatesAndListRows()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Copying V03 into V02 brings V03's MSI1 figures and texts; an empty fPeriod4
                // stays empty.
                Assert.True(mAccess.VersionDataCopy("V03", "V02"));
                Assert.Equal(new[] { "MS1|0201|10.00000000|40.00000000", "MS1|0202|5.00000000|" }, Texts(Rows("SELECT * FROM BG_FormBGDatas WHERE cVersionCode = 'V02' AND cItemCode = 'MSI1'"), "cFormCode", "cCaliberCode1", "fPeriod1", "fPeriod4"));
                Assert.Equal(new[] { "钢材" }, Texts(Rows("SELECT * FROM BG_FormBGTextDatas WHERE cVersionCode = 'V02' AND cItemCode = 'MSI1'"), "fPeriod1"));
                // A released state comes back as audited.
                Assert.Equal(new[] { "MS1|0201|3", "MS1|0202|3", "MS1|0203|1", "MSA|0201|3", "MSA|0202|3" }, Texts(Rows("SELECT * FROM BG_FormData WHERE cVersionCode = 'V02' AND cFormCode IN ('MS1', 'MSA')"), "cFormCode", "cOrganCode", "iState"));
                // List rows are matched to the copied figure rows through cFBDId, so the join
                // shows that they were copied along with them.
                Assert.Equal(new[] { "bob|1" }, Texts(Rows("SELECT l.* FROM BG_FormListBGDatas l INNER JOIN BG_FormBGDatas d ON d.cFBDId = l.cFBDId WHERE d.cVersionCode = 'V02' AND d.cItemCode = 'MSI1'"), "cOrganizer", "iOrder"));
            });
        }
    }
}
