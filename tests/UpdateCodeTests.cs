/*
 * Tests the code-change classes that UpdateCodeFactory returns for each BGEnum.UpdateCodeEnum
 * kind. Expression rewrites codes inside stored formula and alert text, Data rewrites code columns
 * across many tables, and Cel rewrites notes in the forms' saved workbooks; CellStyleUpdate is
 * also driven directly. Each test passes a key (an archive key, or Item, Hypothesis or Organ) and
 * a Hashtable from old code to new code to Update. It then reads single values back with raw SQL
 * on the same transaction, inside a rollback. Workbooks are built with the CELL50LibU cell
 * component, stored through FormAccess.SaveStyleFile and reloaded through GetStyleData so that
 * single cell notes can be inspected.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Utility = SELSARO.U8.Budget.SystemFramework.Utility;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Code changes carried by the classes UpdateCodeFactory hands out, each in a transaction rolled back.</summary>
    public class UpdateCodeTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// The factory, FormAccess and the raw SQL in Read all share mTrans, so queries see the
        /// uncommitted changes the update classes make.
        /// </summary>
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly UpdateCodeFactory mFactory;
        private readonly FormAccess mForms;

        public UpdateCodeTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mFactory = new UpdateCodeFactory(mLogin, mTrans);
            mForms = new FormAccess(mLogin, mTrans);
        }

        /// <summary>
        /// Saves the workbooks of forms CLF1, CLF2 and CLF3 as a form designer does: notes on cells of
        /// the first sheet (one cell left without a note) and one on a second sheet of CLF1.
        /// </summary>
        private void SaveStyles()
        {
            // CLF1's archive note holds CLA1 under both CLArch and Organ, so a change under one
            // key can be shown not to touch the other.
            SaveStyle("CLF1", "<ItemGroup Name=\"G1\"><Item Code=\"CLI1\" /><Archive Key=\"CLArch\" Code=\"CLA1\" /><Archive Key=\"Organ\" Code=\"CLA1\" /></ItemGroup>",
                "<Hypothesis><HypCode>CLH1</HypCode></Hypothesis>", "<Item Code=\"CLI1\" />");
            // CLF2 passes empty notes for the cells at (1,0) and (2,1), which lets the tests check
            // that empty notes survive an update.
            SaveStyle("CLF2", "<ItemGroup Name=\"G1\"><Item Code=\"CLI2\" /><Archive Key=\"CLArch\" Code=\"CLA2\" /></ItemGroup>", "", "");
            SaveStyle("CLF3", "<ItemGroup Name=\"G1\"><Archive Key=\"CLArch\" Code=\"CLA1\" /></ItemGroup>", "", "");
        }

        private void SaveStyle(string formCode, string note00, string note10, string note21)
        {
            CELL50LibU.CellClass cell = new CELL50LibU.CellClass();
            // The first sheet gets 3 columns by 2 rows with notes at (0,0), (1,0) and (2,1). The
            // second argument of SetCols/SetRows matches the sheet index that SetCellNote uses.
            cell.SetTotalSheets(2);
            cell.SetCols(3, 0);
            cell.SetRows(2, 0);
            cell.SetCellNote(0, 0, 0, note00);
            cell.SetCellNote(1, 0, 0, note10);
            cell.SetCellNote(2, 1, 0, note21);
            cell.SetCols(1, 1);
            cell.SetRows(1, 1);
            // The second sheet repeats the first note, which is used to show that only the first
            // sheet is rewritten.
            cell.SetCellNote(0, 0, 1, note00);
            object buffer = null;
            // SaveToBuffer fills the buffer through the ref argument, and the result is cast to a
            // byte array for storage.
            cell.SaveToBuffer(ref buffer);
            mForms.SaveStyleFile(formCode, (byte[])buffer);
        }

        /// <summary>The note of a cell (column, row, sheet) in the form's saved workbook.</summary>
        private string Note(string formCode, int col, int row, int sheet)
        {
            // The workbook is reloaded from the stored StyleFile bytes, so the note reflects what
            // the update saved.
            CELL50LibU.CellClass cell = Utility.CellFunction.GetCellFromStream(mForms.GetStyleData(formCode).StyleFile);
            return cell.GetCellNote(col, row, sheet);
        }

        private static Hashtable Map(params string[] oldNew)
        {
            Hashtable ht = new Hashtable();
            // Reads the arguments in pairs, so it expects an even count. For example,
            // Map("A","B","C","D") maps A to B and C to D.
            for (int i = 0; i < oldNew.Length; i += 2)
                ht[oldNew[i]] = oldNew[i + 1];
            return ht;
        }

        private string Read(string sql)
        {
            // Convert.ToString turns a null or DBNull result into an empty string.
            return Convert.ToString(StandIn.Run(mTrans, sql));
        }

        private void Update(BGEnum.UpdateCodeEnum kind, string key, Hashtable ht)
        {
            // The factory is asked again on every call. For an unknown kind it returns null, and
            // the call on it would then throw.
            mFactory.GetUpdateCodeAccessInstance(kind).Update(key, ht);
        }

        [Fact]
        public void ExpressionsTakeTheNewArchiveCodesOfTheirKeyOnly()
        {
            // An unknown enum value gets null instead of an exception.
            Assert.Null(mFactory.GetUpdateCodeAccessInstance((BGEnum.UpdateCodeEnum)99));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Update(BGEnum.UpdateCodeEnum.Expression, "UCArch", Map("UCA1", "UCA8", "UCA2", "UCA9", "UCA7", "UCA6"));
                // Only the code that follows the "UCArch" key in GETBG changes (UCA1 to UCA8). The
                // YSKZSJS call, which has no archive arguments, is left alone.
                Assert.Equal("GETBG(\"V01\",\"UCI1\",\"B1300001\",\"1\",\"3\",\"UCArch\",\"UCA8\")+YSKZSJS(\"UCI1\",\"B1300001\")", Read("select cExpr from BG_BudgetFormula where cPKID = 'UCBF1'"));
                Assert.Equal("YSKZSJS(\"UCI2\",\"B1300001\",\"UCArch\",\"UCA9\")", Read("select cExpr from BG_FactFormula where cPKID = 'UCFF1'"));
                Assert.Equal("IF(GETBG(\"V01\",\"UCI2\",\"B1300001\",\"1\",\"3\",\"UCArch\",\"UCA9\")>YSJSV(\"UCH1\"),1,0)", Read("select cExpr from BG_Alert where cAlertID = 'UCAL1'"));
                // The pair keyed "Organ" keeps UCA1 even though UCA1 is in the map.
                Assert.EndsWith("\"Organ\",\"UCA1\")", Read("select cFormula from BG_ItemFormula where cUID = 'UCIF1'"));
            });
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // This map swaps UCA1 and UCA2. The results show that each code is mapped once
                // from its original value: UCA1 becomes UCA2 and does not turn back into UCA1.
                Update(BGEnum.UpdateCodeEnum.Expression, "UCArch", Map("UCA1", "UCA2", "UCA2", "UCA1"));
                Assert.StartsWith("GETBG(\"V01\",\"UCI1\",\"B1300001\",\"1\",\"3\",\"UCArch\",\"UCA2\")", Read("select cExpr from BG_BudgetFormula where cPKID = 'UCBF1'"));
                Assert.Equal("YSKZSJS(\"UCI2\",\"B1300001\",\"UCArch\",\"UCA1\")", Read("select cExpr from BG_FactFormula where cPKID = 'UCFF1'"));
            });
        }

        [Fact]
        public void ItemAndHypothesisCodesChangeOnlyInTheirFunctionsCalls()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The Item key rewrites the item argument of both GETBG and YSKZSJS.
                Update(BGEnum.UpdateCodeEnum.Expression, "Item", Map("UCI1", "UCI7"));
                Assert.Equal("GETBG(\"V01\",\"UCI7\",\"B1300001\",\"1\",\"3\",\"UCArch\",\"UCA1\")+YSKZSJS(\"UCI7\",\"B1300001\")", Read("select cExpr from BG_BudgetFormula where cPKID = 'UCBF1'"));
                // A version written as the bare word 预算版本号 stays unquoted; SUM's argument is no item.
                Assert.Equal("ROUND(GETBG(预算版本号,\"UCI7\",\"B1300001\"),2)*SUM(\"UCI1\")", Read("select cExpr from BG_BudgetFormula where cPKID = 'UCBF2'"));
                // The Hypothesis key rewrites the argument of YSJSV. The item change made just
                // before in the same transaction remains visible.
                Update(BGEnum.UpdateCodeEnum.Expression, "Hypothesis", Map("UCH1", "UCH5"));
                Assert.Equal("YSJSV(\"UCH5\")+GETBG(\"V01\",\"UCI7\",\"B1300001\",\"1\",\"3\",\"Organ\",\"UCA1\")", Read("select cFormula from BG_ItemFormula where cUID = 'UCIF1'"));
                Assert.Contains(">YSJSV(\"UCH5\")", Read("select cExpr from BG_Alert where cAlertID = 'UCAL1'"));
            });
        }

        [Fact]
        public void DataRowsTakeTheNewArchiveCodesUnderTheirKey()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Columns for this key are rewritten in many tables. UCBF1's cCaliberCode2 still
                // reads UCA1 although UCA1 is mapped, so not every column holding a mapped code
                // changes.
                Update(BGEnum.UpdateCodeEnum.Data, "UCArch", Map("UCA1", "UCA8", "UCA2", "UCA9"));
                Assert.Equal("UCA8|UCA1", Read("select cCaliberCode1 + '|' + cCaliberCode2 from BG_BudgetFormula where cPKID = 'UCBF1'"));
                Assert.Equal("UCA9", Read("select cCaliberCode3 from BG_BudgetFormula where cPKID = 'UCBF2'"));
                Assert.Equal("UCA9", Read("select cCaliberCode1 from BG_FactFormula where cPKID = 'UCFF1'"));
                Assert.Equal("UCA9|UCO1", Read("select cCaliberCode1 + '|' + cCaliberCode2 from BG_FormBGDatas where cFormCode = 'UCF1'"));
                // In BG_AuthData the code column paired with cAuthKey2 = 'UCArch' takes the new
                // code, and the item in cAuthCode1 is left alone.
                Assert.Equal("UCI1|UCA8", Read("select cAuthCode1 + '|' + cAuthCode2 from BG_AuthData where cUserID = 'demo' and cAuthKey2 = 'UCArch'"));
                Assert.Equal("UCA8", Read("select cCaliberCode from BG_FormCaliber where cFormCode = 'UCF1'"));
                Assert.Equal("UCA9|UCO1", Read("select cCaliberCode1 + '|' + cCaliberCode2 from BG_FormCoordinateConstitute where cFormCode = 'UCF1'"));
                Assert.Equal("UCA8|UCO2", Read("select cCaliberCode1 + '|' + cCaliberCode2 from BG_FormInputCaliber where cFormCode = 'UCF1'"));
                // Contrast tables are covered as well: the control detail's budget archive code
                // and the subject master's first caliber code.
                Assert.Equal("UCA9", Read("select cBudgetArchiveCode from BG_CtrlContradistinguish_Detail where cCtrlArchiveCode = 'D01'"));
                Assert.Equal("UCA8", Read("select cCaliberCode1 from BG_SubjectContradistinguish_Master where cSubjectCode = 'UC6601'"));
            });
        }

        [Fact]
        public void OrganAndItemCodesChangeInTheirOwnColumnsToo()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // For Organ, the organ-specific columns cOrganCode and cLeftOrganCode change as
                // well as the caliber columns.
                Update(BGEnum.UpdateCodeEnum.Data, "Organ", Map("UCO1", "UCO6", "UCO2", "UCO5"));
                Assert.Equal("UCO6", Read("select cCaliberCode1 from BG_BudgetFormula where cPKID = 'UCBF2'"));
                Assert.Equal("UCO6", Read("select cOrganCode from BG_FormData where cFormCode = 'UCF2'"));
                // The single log row now carries UCO5, which was UCO2 before.
                Assert.Equal("1", Read("select count(*) from BG_MutualLog where cOrganCode = 'UCO5'"));
                // cRightOrganCode still reads UCO1 although UCO1 is mapped, so here only the left
                // column is rewritten. The item relation below behaves the same way.
                Assert.Equal("UCO6|UCO1", Read("select cLeftOrganCode + '|' + cRightOrganCode from BG_ItemRelation where iOrder = 9001"));

                // For Item, the item columns of formulas, relations, authorizations, coordinates
                // and subject contrasts all change.
                Update(BGEnum.UpdateCodeEnum.Data, "Item", Map("UCI1", "UCI7"));
                Assert.Equal("UCI7", Read("select cItemCode from BG_BudgetFormula where cPKID = 'UCBF1'"));
                Assert.Equal("UCI7|UCI1", Read("select cLeftItemCode + '|' + cRightItemCode from BG_ItemRelation where iOrder = 9001"));
                Assert.Equal("UCI7", Read("select cAuthCode1 from BG_AuthData where cUserID = 'demo' and cAuthKey2 = 'UCArch'"));
                Assert.Equal("UCI7", Read("select cItemCode from BG_FormCoordinateConstitute where cFormCode = 'UCF1'"));
                Assert.Equal("UCI7", Read("select cItemCode from BG_SubjectContradistinguish_Master where cSubjectCode = 'UC6601'"));
            });
        }

        [Fact]
        public void CellNotesOfTheFormsTakeTheNewArchiveCodesOfTheirKey()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SaveStyles();
                Update(BGEnum.UpdateCodeEnum.Cel, "CLArch", Map("CLA1", "CLA8", "CLA2", "CLA9"));
                // Only the CLArch entry changes; the Organ entry keeps CLA1.
                Assert.Equal("<ItemGroup Name=\"G1\"><Item Code=\"CLI1\" /><Archive Key=\"CLArch\" Code=\"CLA8\" /><Archive Key=\"Organ\" Code=\"CLA1\" /></ItemGroup>", Note("CLF1", 0, 0, 0));
                // A note without archive entries stays as it was.
                Assert.Equal("<Item Code=\"CLI1\" />", Note("CLF1", 2, 1, 0));
                Assert.Equal("<ItemGroup Name=\"G1\"><Item Code=\"CLI2\" /><Archive Key=\"CLArch\" Code=\"CLA9\" /></ItemGroup>", Note("CLF2", 0, 0, 0));
                // An empty note stays empty.
                Assert.Equal("", Note("CLF2", 1, 0, 0));
                // Only the first sheet, and only forms of the listed types (CLF3 is an input form).
                Assert.Contains("Code=\"CLA1\"", Note("CLF1", 0, 0, 1));
                Assert.Contains("Code=\"CLA1\"", Note("CLF3", 0, 0, 0));
            });
        }

        [Fact]
        public void CellNotesAndListOptionsTakeNewItemCodesAndNotesNewHypothesisCodes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SaveStyles();
                // The update class is used directly: Key and ItemTable are set, and then
                // UpdateStyleCell runs over the stored workbooks.
                CellStyleUpdate update = new CellStyleUpdate(mLogin, mTrans) { Key = "Item", ItemTable = Map("CLI1", "CLI7", "CLI2", "CLI6") };
                update.UpdateStyleCell();
                Assert.Equal("<ItemGroup Name=\"G1\"><Item Code=\"CLI7\" /><Archive Key=\"CLArch\" Code=\"CLA1\" /><Archive Key=\"Organ\" Code=\"CLA1\" /></ItemGroup>", Note("CLF1", 0, 0, 0));
                Assert.Equal("<Item Code=\"CLI7\" />", Note("CLF1", 2, 1, 0));
                // CLF2's item changes from CLI2 to CLI6 through the same map.
                Assert.Contains("Code=\"CLI6\"", Note("CLF2", 0, 0, 0));
                // Only the titles of item targets in the list option change.
                Assert.Equal("<Style><Cols><Col><Title Type=\"ItemTarget\" ItemCode=\"CLI7\" /></Col><Col><Title Type=\"Text\" ItemCode=\"CLI1\" /></Col><Col><Title Type=\"ItemTarget\" ItemCode=\"CLI6\" /></Col></Cols></Style>", mForms.GetStyleData("CLF2").StyleOption);

                // The same object is reused with a new key and a new map.
                update.Key = "Hypothesis";
                update.ItemTable = Map("CLH1", "CLH5");
                update.UpdateStyleCell();
                Assert.Equal("<Hypothesis><HypCode>CLH5</HypCode></Hypothesis>", Note("CLF1", 1, 0, 0));
                // The item change from the first pass is still present after the hypothesis pass.
                Assert.Equal("<Item Code=\"CLI7\" />", Note("CLF1", 2, 1, 0));
            });
            // The forms are saved in the caller's transaction only.
            Assert.Throws<AppException>(() => new CellStyleUpdate(mLogin, mTrans) { Key = "Item", ItemTable = Map() }.UpdateStyleCell());
        }
    }
}
