/*
 * Tests OptionDataAccess. It reads and writes options as BO OptionData objects and clears groups
 * of budget data, all on one shared transaction. Most tests add rows with StandIn.Run inside
 * StandIn.InRolledBackTransaction, run a clear, then count what is left, so the seeded data is
 * unchanged afterwards. Refusals come back as exceptions whose message is a resource key, which
 * Refused extracts.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using OptionData = SELSARO.U8.Budget.BO.OptionData;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// The budget system's options TY1 and TY2 of data_types.sql, and the clearing of data, imports
    /// and waste budget data; writes run in rolled-back transactions.
    /// </summary>
    public class OptionDataAccessTests : IClassFixture<StandIn>
    {
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly OptionDataAccess mAccess;

        public OptionDataAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new OptionDataAccess(mLogin, mTrans);
        }

        /// <summary>
        /// Returns the message of whatever exception the job throws; the assertion fails if it
        /// throws none.
        /// </summary>
        private static string Refused(Action job)
        {
            return Assert.ThrowsAny<Exception>(job).Message;
        }

        [Fact]
        public void OptionsAreReadOneByOneAndAll()
        {
            OptionData two = mAccess.GetOptionData("TY2");
            Assert.Equal("TYOption2", two.Name);
            Assert.Equal("TY选项二", two.Caption);
            Assert.Equal("abc", two.Value);
            Assert.False(two.Visible);
            Assert.True(two.Enable);
            // The stamp is held as a string, and reading a stored option fills it.
            Assert.NotEqual("", two.Stamp);
            // An unknown id gives null instead of throwing.
            Assert.Null(mAccess.GetOptionData("TY9"));
            // Only the TY ids are kept, so other options in the account do not affect the result;
            // TY1 comes before TY2.
            Assert.Equal(new[] { "TY1", "TY2" }, mAccess.GetOptionDatas().Select(o => o.UID).Where(u => u.StartsWith("TY")));
            Assert.True(mAccess.Contains("TY1"));
            Assert.False(mAccess.Contains("TY9"));
        }

        [Fact]
        public void UpdateChangesStoredOptionsAndRefusesStaleStampsAndNewOnesThatExist()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                OptionData one = mAccess.GetOptionData("TY1");
                OptionData two = mAccess.GetOptionData("TY2");
                one.Value = "0";
                two.Visible = true;
                // An option with an unknown UID is inserted by the same Update call that changes
                // the two stored ones.
                OptionData three = new OptionData { UID = "TY3", Name = "TYOption3", Caption = "", Type = "", Value = "x", Default = "" };
                mAccess.Update(new OptionDataCollection { one, two, three });
                Assert.Equal("0", mAccess.GetOptionData("TY1").Value);
                Assert.Equal("x", mAccess.GetOptionData("TY3").Value);
                Assert.True(mAccess.GetOptionData("TY2").Visible);
            });
            OptionData stale = mAccess.GetOptionData("TY1");
            // A stamp that no longer matches makes Update throw System.Err.Update. An option built
            // new for a UID that already exists is refused with System.Err.Insert.
            stale.Stamp = "1";
            Assert.Equal("System.Err.Update", Refused(() => mAccess.Update(new OptionDataCollection { stale })));
            Assert.Equal("System.Err.Insert", Refused(() => mAccess.Update(new OptionDataCollection { new OptionData { UID = "TY2" } })));
            // TY1 reads 1 again: the rollback undid the update in the block, and the refused calls
            // wrote nothing.
            Assert.Equal("1", mAccess.GetOptionData("TY1").Value);
        }

        [Fact]
        public void DeleteRemovesAnOptionAndRefusesAMissingOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.Delete("TY1");
                Assert.False(mAccess.Contains("TY1"));
            });
            // Deleting an id that is not stored throws System.Err.Delete rather than doing
            // nothing.
            Assert.Equal("System.Err.Delete", Refused(() => mAccess.Delete("TY9")));
        }

        [Fact]
        public void ClearDataAccessClearsAGroupOfDataAndFailsWhenAnErrorIsAlreadyHeld()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                StandIn.Run(mTrans, "insert into BG_FormFactDatas (cFormCode, cItemCode, cTargetCode) values ('TYW1', 'TYI1', 'B1300001')");
                StandIn.Run(mTrans, "insert into BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, cVersionCode) values ('TYW1', 'TYI1', 'B1300001', 'V01')");
                // Type 2 empties BG_FormFactDatas but leaves the budget figure added beside it in
                // BG_FormBGDatas.
                Assert.True(mAccess.ClearDataAccess(2));
                Assert.Equal("", mAccess.ShareString);
                Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_FormFactDatas"));
                Assert.Equal(1, StandIn.Run(mTrans, "select count(*) from BG_FormBGDatas where cFormCode = 'TYW1'"));
                // With a message already in ShareString, the next clear returns false, so the
                // caller has to reset ShareString before clearing again.
                mAccess.ShareString = "earlier";
                Assert.False(mAccess.ClearDataAccess(1));
            });
        }

        [Fact]
        public void ClearImportEmptiesTheGroupsDataAndPutsTheYearIntoTheAccountsConnectionStrings()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                StandIn.Run(mTrans, "insert into BG_GroupFormData (cFormCode, cVersionCode) values ('TYW1', 'V01')");
                StandIn.Run(mTrans, "insert into BG_GroupFormBGDatas (cItemCode, cTargetCode, cVersionCode) values ('TYI1', 'B1300001', 'V01')");
                // One string has a lowercase database key and one a mixed-case key. Only the
                // lowercase one has its year rewritten to 2024, as does the BG_BudgetAccount
                // string that held 2022.
                StandIn.Run(mTrans, "insert into BG_CtrlAccount (cAccountID, cConnString) values ('TYC1', 'server=a;database=UFDATA_002_2023;uid=sa')");
                StandIn.Run(mTrans, "insert into BG_CtrlAccount (cAccountID, cConnString) values ('TYC2', 'server=a;Database=UFDATA_002_2023;')");
                StandIn.Run(mTrans, "insert into BG_BudgetAccount (cAccountID, cConnString) values ('TYB1', 'database=UFDATA_003_2022;')");
                // ClearImport also empties both group tables, whatever version their rows carry.
                Assert.True(mAccess.ClearImport());
                Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_GroupFormData"));
                Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_GroupFormBGDatas"));
                Assert.Equal("server=a;database=UFDATA_002_2024;uid=sa", StandIn.Run(mTrans, "select cConnString from BG_CtrlAccount where cAccountID = 'TYC1'"));
                Assert.Equal("server=a;Database=UFDATA_002_2023;", StandIn.Run(mTrans, "select cConnString from BG_CtrlAccount where cAccountID = 'TYC2'"));
                Assert.Equal("database=UFDATA_003_2024;", StandIn.Run(mTrans, "select cConnString from BG_BudgetAccount where cAccountID = 'TYB1'"));
            });
        }

        [Fact]
        public void ClearWasteBudgetDataRemovesFiguresOfMissingItemsListRowsStatesAndCellsNoInputCellHolds()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                StandIn.Run(mTrans, "insert into BG_Form (cFormCode, cFormName, cCaliberKey1) values ('TYW1', 'TY废数据表', 'Organ')");
                StandIn.Run(mTrans, "insert into BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) values ('TYW1', 'TYI1', '001', 1, 0)");
                StandIn.Run(mTrans, "insert into BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode1) values ('TYW1', 0, 1, 'G', 'TYI1', 'B1300001', '0101') insert into BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup) values ('TYW1', 1, 1, 'G')");
                // Format slots: {0} table, {1} id column, {2} and {6} add the version column and
                // its value for the budget table only, {3} id, {4} item, {5} organ code in the
                // first caliber.
                string figure = "insert into {0} ({1}, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3{2}) values ('{3}', 'TYW1', '{4}', 'B1300001', 'Organ', '{5}', '', '', '', ''{6})";
                StandIn.Run(mTrans, string.Format(figure, "BG_FormBGDatas", "cFBDId", ", cVersionCode", "7C000000-0000-0000-0000-000000000001", "TYI1", "0101", ", 'V01'"));
                StandIn.Run(mTrans, string.Format(figure, "BG_FormBGDatas", "cFBDId", ", cVersionCode", "7C000000-0000-0000-0000-000000000002", "TYI1", "0102", ", 'V01'"));
                StandIn.Run(mTrans, "ALTER TABLE BG_FormBGDatas DROP CONSTRAINT BG_Item_BG_FormBgDatas_FK");   // as a code change drops it, so that figures of a missing item can stay
                // Figure 3 uses item TYI9, which the test never creates; the clear removes it.
                StandIn.Run(mTrans, string.Format(figure, "BG_FormBGDatas", "cFBDId", ", cVersionCode", "7C000000-0000-0000-0000-000000000003", "TYI9", "0101", ", 'V01'"));
                // Figures 2 and 4 are for organ 0102. The only input cell of TYW1 fixes the first
                // caliber to 0101, so both are cleared while figure 1 for 0101 stays.
                StandIn.Run(mTrans, string.Format(figure, "BG_FormFactDatas", "cFFDId", "", "7C000000-0000-0000-0000-000000000004", "TYI1", "0102", ""));
                StandIn.Run(mTrans, "insert into BG_FormListBGDatas (cFBDId, iPeriodType, iPeriod) values ('7C000000-0000-0000-0000-000000000001', 0, 1)");
                // A list row for an id with no figure. It is cleared, while the list row of figure
                // 1 stays; the like filter counts only this test's ids.
                StandIn.Run(mTrans, "insert into BG_FormListBGDatas (cFBDId, iPeriodType, iPeriod) values ('7C000000-0000-0000-0000-000000000009', 0, 1)");
                // A state row for TYW1, version V01 and organ 0101; after the clear no state row
                // of TYW1 is left.
                StandIn.Run(mTrans, "insert into BG_FormData (cFormCode, cVersionCode, cOrganCode) values ('TYW1', 'V01', '0101')");
                mAccess.ClearWasteBudgetData();
                Assert.Equal(1, StandIn.Run(mTrans, "select count(*) from BG_FormBGDatas where cFormCode = 'TYW1'"));
                Assert.Equal("7C000000-0000-0000-0000-000000000001", StandIn.Run(mTrans, "select cFBDId from BG_FormBGDatas where cFormCode = 'TYW1'").ToString().ToUpper());
                Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_FormFactDatas where cFormCode = 'TYW1'"));
                Assert.Equal(1, StandIn.Run(mTrans, "select count(*) from BG_FormListBGDatas where cFBDId like '7C%'"));
                Assert.Equal(0, StandIn.Run(mTrans, "select count(*) from BG_FormData where cFormCode = 'TYW1'"));
            });
        }

        [Fact]
        public void ClearWasteBudgetDataTakesTheFormsOrgansForTheFirstCaliberWhenMakingAndDutyOrgansAreOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // bMakingDutyOrganSame is set and BG_FormOrgan lists only 0101 for TYW2. With no
                // organ fixed in the coordinate row, the clear keeps the 0101 figure, drops the
                // 0102 one, and keeps the state row for 0101.
                StandIn.Run(mTrans, "insert into BG_Form (cFormCode, cFormName, bMakingDutyOrganSame, cCaliberKey1) values ('TYW2', 'TY统一表', 1, 'Organ')");
                StandIn.Run(mTrans, "insert into BG_FormOrgan (cFormCode, cOrganCode) values ('TYW2', '0101')");
                StandIn.Run(mTrans, "insert into BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) values ('TYW2', 'TYI2', '001', 1, 0)");
                // The row coordinate leaves cCaliberCode1 unset, so the organs that count for the
                // first caliber come from BG_FormOrgan.
                StandIn.Run(mTrans, "insert into BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) values ('TYW2', 0, 1, 'G', 'TYI2', 'B1300001') insert into BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup) values ('TYW2', 1, 1, 'G')");
                foreach (string organ in new[] { "0101", "0102" })
                    StandIn.Run(mTrans, "insert into BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode) values ('TYW2', 'TYI2', 'B1300001', 'Organ', '" + organ + "', '', '', '', '', 'V01')");
                StandIn.Run(mTrans, "insert into BG_FormData (cFormCode, cVersionCode, cOrganCode) values ('TYW2', 'V01', '0101')");
                mAccess.ClearWasteBudgetData();
                Assert.Equal("0101", StandIn.Run(mTrans, "select cCaliberCode1 from BG_FormBGDatas where cFormCode = 'TYW2'"));
                Assert.Equal(1, StandIn.Run(mTrans, "select count(*) from BG_FormBGDatas where cFormCode = 'TYW2'"));
                Assert.Equal(1, StandIn.Run(mTrans, "select count(*) from BG_FormData where cFormCode = 'TYW2'"));
            });
        }
    }
}
