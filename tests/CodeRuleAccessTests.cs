/*
 * Tests CodeRuleAccess against stored coding rules and archive rows. It covers reading rules and
 * code lengths, and inserting, updating and deleting rules with a stamp check. It also covers the
 * lookups that tie a sort archive to the archive sorted by it, and the renumbering of codes
 * through related tables. Each test takes a login and a TransactionWrapper from the class fixture
 * and builds its access objects on that one wrapper. Writes run inside
 * StandIn.InRolledBackTransaction, and checks made after it returns show the stored values are
 * back. Every renumbering test calls UpdateDataBaseRelations with "add", then UpdateCodeRuleDatas,
 * then UpdateDataBaseRelations with "drop", in that order.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>The coding rules Organ and TOSort of data_organ.sql and the codes they grade; writes run in rolled-back transactions.</summary>
    public class CodeRuleAccessTests : IClassFixture<StandIn>
    {
        private readonly LoginData mLogin;
        /// <summary>
        /// Shared by CodeRuleAccess and any other access the test builds on it, so its open or
        /// transaction state after one call is what the next call starts from.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly CodeRuleAccess mAccess;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own login, wrapper
        /// and access while the StandIn fixture is shared by the class.
        /// </summary>
        public CodeRuleAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new CodeRuleAccess(mLogin, mTrans);
        }

        [Fact]
        public void GetCodeRuleGetCodeRulesContainsAndIsHasChildReadTheRules()
        {
            CodeRule organ = mAccess.GetCodeRule("Organ");
            Assert.Equal("222", organ.Rule);
            Assert.Equal("预算机构", organ.ObjectName);
            // Source is read into BGEnum.SourceEnum, and Organ and TOSort carry different values
            // of it; the TOSort check goes through the indexer of the full collection.
            Assert.Equal(BGEnum.SourceEnum.自定, organ.Source);
            // A stored rule carries a non-empty Stamp, which Update compares later to refuse an
            // out-of-date copy.
            Assert.NotEqual("", organ.Stamp);
            Assert.Equal(BGEnum.SourceEnum.集团, mAccess.GetCodeRules()["TOSort"].Source);
            // A missing key gives null rather than an exception, unlike Delete, which throws for a
            // missing key.
            Assert.Null(mAccess.GetCodeRule("TOMissing"));
            Assert.True(mAccess.Contains("TOSort"));
            Assert.False(mAccess.Contains("TOMissing"));
            // TO counts as having a child among the stored keys, while TOSort has none.
            Assert.True(mAccess.IsHasChild("TO"));
            Assert.False(mAccess.IsHasChild("TOSort"));
        }

        [Fact]
        public void UpdateInsertsNewRulesAndUpdatesStoredOnesAndDeleteAndUpdateCodeRuleChangeThem()
        {
            // Everything inside the lambda is undone, which the TOSort check after the block
            // relies on.
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                CodeRuleCollection rules = new CodeRuleCollection();
                // TONew is not stored, so Update inserts it and keeps the given Source.
                rules.Add(new CodeRule { ObjectKey = "TONew", ObjectName = "新", Rule = "13", Source = BGEnum.SourceEnum.集团 });
                // TOSort is already stored, so the same Update call changes its rule and name
                // instead of inserting a second row.
                rules.Add(new CodeRule { ObjectKey = "TOSort", ObjectName = "TO分类二", Rule = "222" });
                Assert.True(mAccess.Update(rules));
                CodeRule added = mAccess.GetCodeRule("TONew");
                Assert.Equal("13", added.Rule);
                Assert.Equal(BGEnum.SourceEnum.集团, added.Source);
                Assert.Equal("222", mAccess.GetCodeRule("TOSort").Rule);
                Assert.Equal("TO分类二", mAccess.GetCodeRule("TOSort").ObjectName);
                // Snapshot taken before UpdateCodeRule, so its Stamp goes out of date and using it
                // later must fail.
                CodeRule stale = mAccess.GetCodeRule("TOSort");
                mAccess.UpdateCodeRule("TOSort", "2222");
                Assert.Equal("2222", mAccess.GetCodeRule("TOSort").Rule);
                // Delete returns true when it removes a rule; for a missing key it throws, as
                // checked after the block.
                Assert.True(mAccess.Delete("TONew"));
                Assert.False(mAccess.Contains("TONew"));
                // The out-of-date snapshot fails the stamp check with the message key
                // System.Err.Update, not a silent overwrite.
                Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.Update(new CodeRuleCollection { stale })).Message);
            });
            // The stored TOSort rule reads 22 again, so both the Update and the UpdateCodeRule
            // inside the block were rolled back.
            Assert.Equal("22", mAccess.GetCodeRule("TOSort").Rule);
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("TOMissing")).Message);
        }

        [Fact]
        public void GetCodeLengthByKeyReadsTheLengthOfTheObjectsCodeColumn()
        {
            // The length of each object's code column comes back as a string: 20 for Organ, 12 for
            // Genre and 100 for TOSort.
            Assert.Equal("20", mAccess.GetCodeLengthByKey("Organ"));
            Assert.Equal("12", mAccess.GetCodeLengthByKey("Genre"));
            Assert.Equal("100", mAccess.GetCodeLengthByKey("TOSort"));
        }

        [Fact]
        public void TheWrapperIsLeftClosedAndWithoutAnOpenReaderForTheNextJobs()
        {
            // Built on the same wrapper before the code-rule read, so it inherits whatever state
            // that read leaves behind.
            ItemAccess items = new ItemAccess(mLogin, mTrans);
            // If this read left the wrapper open or a reader pending, the Open and Begin below or
            // the later reads would fail on the connection.
            mAccess.GetCodeLengthByKey("Organ");
            mTrans.Open();
            mTrans.Begin();
            // Closing after Begin leaves no SqlTransaction behind, which IsSqlTransactionExist
            // reports as false.
            mTrans.Close();
            Assert.False(mTrans.IsSqlTransactionExist);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Two identical reads in a row: the second fails if the first leaves a data reader
                // open on the connection. TO9 is not a stored item, so both give null.
                Assert.Null(items.GetCodeName("Item", "TO9"));
                Assert.Null(items.GetCodeName("Item", "TO9"));
            });
        }

        [Fact]
        public void TheCodesWithoutSortAreFoundThroughTheSortArchiveAndKeyedBySortItemAndOrganization()
        {
            // TOSort is the sort archive used by TODept. TOPlain has none, and that gives an empty
            // string rather than null.
            Assert.Equal("TODept", mAccess.GetNoSortKeyBySortKey("TOSort"));
            Assert.Equal("", mAccess.GetNoSortKeyBySortKey("TOPlain"));
            // The table maps old sort codes to new ones (1000 to 1001, 1005 to 1002). The result
            // is keyed by each full code sort'item'organ of TODept that uses an old sort, and each
            // value is the same code with the new sort, e.g. 1000'A1'9101 to 1001'A1'9101. Five
            // codes qualify.
            Hashtable sorts = mAccess.GetNoSortCodesforSort("TODept", new Hashtable { { "1000", "1001" }, { "1005", "1002" } });
            Assert.Equal("1001'A1'9101", sorts["1000'A1'9101"]);
            Assert.Equal("1002'A2'01", sorts["1005'A2'01"]);
            Assert.Equal(5, sorts.Count);
            // Here the table maps organ codes, and the organ is the third part of the key. 9100
            // becomes 9101. 01 maps to itself and its code is still listed, unchanged. Three codes
            // of TODept fall under these organs.
            Hashtable organs = mAccess.GetNoSortCodesforOrgan("TODept", new Hashtable { { "01", "01" }, { "9100", "9101" } });
            Assert.Equal("1001'A1'9101", organs["1001'A1'9100"]);
            Assert.Equal("1001'A1'01", organs["1001'A1'01"]);
            Assert.Equal(3, organs.Count);
        }

        [Fact]
        public void RenumberingOrganizationsCarriesTheNewCodesIntoTheRelatedTablesWhileTheKeysCascade()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // A form tied to organ 9101 gives BG_FormOrgan a row that the renumbering must
                // carry along.
                StandIn.Run(mTrans, "insert into BG_Form (cFormCode, cFormName) values ('TOF1', 'TO表') insert into BG_FormOrgan (cFormCode, cOrganCode) values ('TOF1', '9101')");
                mAccess.UpdateDataBaseRelations("Organ", "add", mTrans);
                // The first table renames 9101 to 9105. The second lists codes to insert, and 9106
                // with an empty value is created with its code as its name, as the first select
                // below shows.
                mAccess.UpdateCodeRuleDatas("Organ", new Hashtable { { "9101", "9105" } }, new Hashtable { { "9106", "" } }, mTrans);
                mAccess.UpdateDataBaseRelations("Organ", "drop", mTrans);
                Assert.Equal("9106", StandIn.Run(mTrans, "select cOrganName from BG_Organ where cOrganCode='9106'"));
                // After the rename, no row is left under the old code.
                Assert.Equal(0, Convert.ToInt32(StandIn.Run(mTrans, "select count(*) from BG_Organ where cOrganCode='9101'")));
                Assert.Equal(1, Convert.ToInt32(StandIn.Run(mTrans, "select count(*) from BG_FormOrgan where cFormCode='TOF1' and cOrganCode='9105'")));
                // TODept's archive rows and their column values under 9101 moved to 9105 as well.
                Assert.Equal("一部的A1", StandIn.Run(mTrans, "select cItemName from BG_ArchiveData where cKey='TODept' and cOrganCode='9105'"));
                Assert.Equal("Bob", StandIn.Run(mTrans, "select cColumnValue from BG_ArchiveColumnData where cKey='TODept' and cOrganCode='9105'"));
                // After the "drop" call, the same kind of rename fails on
                // FK_BG_FormOrgan_BG_Organ, so the cascade that let the first rename through is no
                // longer in force.
                SqlException refused = Assert.Throws<SqlException>(() =>
                    mAccess.UpdateCodeRuleDatas("Organ", new Hashtable { { "9105", "9107" } }, new Hashtable(), mTrans));
                Assert.Contains("FK_BG_FormOrgan_BG_Organ", refused.Message);
            });
            // The rollback brings organ 9101 back.
            Assert.Equal(1, Convert.ToInt32(StandIn.Run(mTrans, "select count(*) from BG_Organ where cOrganCode='9101'")));
        }

        [Fact]
        public void RenumberingItemsCarriesTheNewCodesIntoTheirBudgetFormulasAndKeepsTheRelationsKeys()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.UpdateDataBaseRelations("Item", "add", mTrans);
                // Q102 renamed Q109 is carried into the budget formula row QB3.
                mAccess.UpdateCodeRuleDatas("Item", new Hashtable { { "Q102", "Q109" } }, new Hashtable(), mTrans);
                mAccess.UpdateDataBaseRelations("Item", "drop", mTrans);
                Assert.Equal("Q109", StandIn.Run(mTrans, "select cItemCode from BG_BudgetFormula where cPKID='QB3'"));
                // The left item's key is back: a relation from an unknown item is refused.
                Assert.Contains("FK_BG_ItemRelation_BG_Item", Assert.Throws<SqlException>(() =>
                    StandIn.Run(mTrans, "insert into BG_ItemRelation (iOrder, cLeftItemCode, cRightItemCode) values (99, N'Q999', N'Q109')")).Message);
            });
        }

        [Fact]
        public void RenumberingASortArchiveRenamesItsCodesAndTheSortCodesOfTheArchiveOnIt()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.UpdateDataBaseRelations("TOSort", "add", mTrans);
                // 1001 is renamed 1003 within TOSort, and 30 is inserted with an empty value, so
                // its name is its code. The two TODept rows that used sort 1001 now carry sort
                // 1003.
                mAccess.UpdateCodeRuleDatas("TOSort", new Hashtable { { "1001", "1003" } }, new Hashtable { { "30", "" } }, mTrans);
                mAccess.UpdateDataBaseRelations("TOSort", "drop", mTrans);
                Assert.Equal("TO类一甲", StandIn.Run(mTrans, "select cItemName from BG_ArchiveData where cKey='TOSort' and cItemCode='1003'"));
                Assert.Equal("30", StandIn.Run(mTrans, "select cItemName from BG_ArchiveData where cKey='TOSort' and cItemCode='30'"));
                Assert.Equal(2, Convert.ToInt32(StandIn.Run(mTrans, "select count(*) from BG_ArchiveData where cKey='TODept' and cSortCode='1003'")));
            });
        }
    }
}
