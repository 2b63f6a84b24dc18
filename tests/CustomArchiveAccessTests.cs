/*
 * Drives CustomArchiveAccess, and at the end CaliberArchiveAccessFactory, against the seeded
 * archives TOSort, TODept and TOPlain. The tests share one login and one transaction with the
 * access object. Writes run inside StandIn.InRolledBackTransaction, and a check after each block
 * confirms that the seeded rows are back. The helpers flatten DataTables to pipe-joined strings
 * and build item and caliber collections, so each assertion compares plain string arrays. A TODept
 * code is unique only together with its organization, written code'organ, and as a caliber code it
 * also carries its sort code in front, as 1001'A1'01.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// The archives TOSort, TODept (codes with a sort code and an organization) and TOPlain of data_organ.sql;
    /// writes run in rolled-back transactions.
    /// </summary>
    public class CustomArchiveAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Kept so the last test can build a factory on the same login and transaction as mAccess.
        /// </summary>
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly CustomArchiveAccess mAccess;

        public CustomArchiveAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new CustomArchiveAccess(mLogin, mTrans);
        }

        /// <summary>
        /// Joins every cell of a row with a pipe. A DBNull cell becomes an empty field, which is
        /// why A2'01 ends in a bare pipe in the data test.
        /// </summary>
        private static string[] Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        private static ArchiveItemCollection Items(params ArchiveItem[] items)
        {
            ArchiveItemCollection all = new ArchiveItemCollection();
            foreach (ArchiveItem item in items)
                all.Add(item);
            return all;
        }

        /// <summary>
        /// Caliber items get an empty name, because only their codes are used by the lookups they
        /// feed.
        /// </summary>
        private static CaliberItemCollection Calibers(params string[] codes)
        {
            CaliberItemCollection all = new CaliberItemCollection();
            foreach (string code in codes)
                all.Add(new CaliberItem(code, ""));
            return all;
        }

        /// <summary>
        /// Every column built here has a data length of 20. Order sets the column's place among the
        /// archive's columns.
        /// </summary>
        private static ArchiveColumn Column(string code, string name, BGEnum.ColumnType type, BGEnum.ColumnDataType dataType, int order)
        {
            return new ArchiveColumn { ColumnCode = code, ColumnName = name, Type = type, DataType = dataType, DataLength = 20, Order = order };
        }

        [Fact]
        public void GetArchivesGetArchiveAndGetArchiveItemsReadTheArchivesWithTheirColumnsAndCodes()
        {
            // Only keys starting with TO are compared, and they are sorted, so other archives in
            // the database and the returned order do not affect the result.
            Assert.Equal(new[] { "TODept", "TOPlain", "TOSort" }, mAccess.GetArchives().Select(a => a.Key).Where(k => k.StartsWith("TO")).OrderBy(k => k));
            Archive dept = mAccess.GetArchive("TODept");
            Assert.Equal("TO部门项目", dept.Name);
            Assert.Equal("TOSort", dept.SortKey);
            Assert.Equal(BGEnum.SourceEnum.自定, dept.Source);
            Assert.NotEqual("", dept.TimeStamp);
            Assert.Equal("22", mAccess.GetArchive("TOSort").CodingRule);
            Assert.True(mAccess.GetArchive("TOSort").IsSort);
            // Asking for a key that is not stored throws the Archive.Deleted key rather than
            // returning null.
            Assert.Equal("Archive.Deleted", Assert.Throws<AppException>(() => mAccess.GetArchive("TOGone")).Message);

            ArchiveColumnCollection columns = mAccess.GetArchiveColumns("TODept");
            // The seven columns come back in their stored order, not sorted by code.
            Assert.Equal(new[] { "CD", "NM", "SC", "SN", "OC", "ON", "G1" }, columns.Select(c => c.ColumnCode));
            Assert.Equal(BGEnum.ColumnType.OrganName, columns["ON"].Type);
            Assert.Equal(50, columns["NM"].DataLength);

            ArchiveItemCollection items = mAccess.GetArchiveItems("TODept");
            // A1 exists under the organizations 01 and 9101, so it yields two items whose unique
            // codes join the code and the organization with an apostrophe.
            Assert.Equal(new[] { "A1'01", "A1'9101", "A2'01" }, items.Select(i => i.UniqueCode));
            Assert.True(items["A1'01"].IsOwnerOrgan);
            Assert.Equal("一部的A1", items["A1'9101"].ItemName);
            // The indexer also accepts the bare code A2, which here matches the single item A2'01.
            Assert.Equal("1002", items["A2"].SortCode);
            // Only asked pairs that exist come back. A9 under 01 is not in the archive and is
            // dropped without an error.
            ArchiveItemCollection asked = mAccess.GetArchiveItems("TODept", Items(new ArchiveItem { ItemCode = "A1", OrganCode = "01" }, new ArchiveItem { ItemCode = "A9", OrganCode = "01" }));
            Assert.Equal(new[] { "A1'01" }, asked.Select(i => i.UniqueCode));
            Assert.Equal(new[] { "P1" }, mAccess.GetDownItemCodes("TOPlain"));
            // TODept is the one archive whose SortKey is TOSort.
            Assert.Equal(new[] { "TODept" }, mAccess.GetArchiveBySortKey("TOSort").Cast<string>());
            Assert.Contains("Organ", mAccess.GetReservedKeys().Cast<string>());
        }

        [Fact]
        public void GetArchiveColumnDataFillsTheCodesSortAndOrganizationNamesAndTheGeneralColumns()
        {
            // Each row starts with the unique code and then follows the columns CD, NM, SC, SN,
            // OC, ON and G1 in order. A2'01 has no G1 value, so its last field is empty.
            Assert.Equal(new[] { "A1'01|A1|项目A1|1001|TO类一甲|01|管理部|Ann", "A1'9101|A1|一部的A1|1001|TO类一甲|9101|TO一部|Bob", "A2'01|A2|项目A2|1002|TO类一乙|01|管理部|" },
                Rows(mAccess.GetArchiveColumnData("TODept")));
            // TOPlain has no organization part, so its unique code equals its item code.
            Assert.Equal(new[] { "P1|P1|TO普通一|first", "P2|P2|TO普通二|" }, Rows(mAccess.GetArchiveColumnData("TOPlain")));

            // With a list, the columns are picked by column name rather than column code, and the
            // first field is then the bare item code, as A1 shows in both of its rows.
            ArchiveColumnData some = mAccess.GetArchiveColumnData("TODept", null, new ArrayList { "分类名称", "机构名称", "负责人" });
            Assert.Equal(new[] { "A1|TO类一甲|管理部|Ann", "A1|TO类一甲|TO一部|Bob", "A2|TO类一乙|管理部|" }, Rows(some));
            // A name that matches no column throws Archive.ColumnDeleted instead of being skipped.
            Assert.Equal("Archive.ColumnDeleted", Assert.Throws<AppException>(() => mAccess.GetArchiveColumnData("TODept", null, new ArrayList { "gone" })).Message);
        }

        [Fact]
        public void SaveArchiveInsertsAndRewritesAnArchiveWithItsColumnsAndAddsNewColumnsToEveryCode()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The archive is built without a TimeStamp, so SaveArchive inserts it together
                // with both columns.
                Archive fresh = new Archive { Key = "TONew", Name = "TO新", SortKey = "", Source = BGEnum.SourceEnum.集团 };
                fresh.Columns.Add(Column("NC", "编码", BGEnum.ColumnType.Code, BGEnum.ColumnDataType.Str, 0));
                fresh.Columns.Add(Column("NG", "金额", BGEnum.ColumnType.General, BGEnum.ColumnDataType.Mon, 1));
                mAccess.SaveArchive(fresh);
                Archive stored = mAccess.GetArchive("TONew");
                Assert.Equal(BGEnum.SourceEnum.集团, stored.Source);
                Assert.Equal(BGEnum.ColumnDataType.Mon, mAccess.GetArchiveColumns("TONew")["NG"].DataType);
                stored.Name = "TO新二";
                // After this second save the archive's columns are NN alone. NC and NG do not
                // survive it.
                stored.Columns.Add(Column("NN", "名称", BGEnum.ColumnType.Name, BGEnum.ColumnDataType.Str, 0));
                mAccess.SaveArchive(stored);
                Assert.Equal("TO新二", mAccess.GetArchive("TONew").Name);
                Assert.Equal(new[] { "NN" }, mAccess.GetArchiveColumns("TONew").Select(c => c.ColumnCode));

                Archive plain = mAccess.GetArchive("TOPlain");
                ArchiveColumnCollection added = new ArchiveColumnCollection();
                added.Add(Column("PX", "数量", BGEnum.ColumnType.General, BGEnum.ColumnDataType.Qty, 3));
                // The overload that takes a column collection adds PX to TOPlain and gives every
                // existing code a value for it, which is 0 for this quantity column.
                mAccess.SaveArchive(plain, added);
                Assert.Equal(new[] { "P1|P1|TO普通一|first|0", "P2|P2|TO普通二||0" }, Rows(mAccess.GetArchiveColumnData("TOPlain")));
            });
            // The rollback removed TONew, its columns and the extra PX column.
            Assert.False(mAccess.ContainArchive("TONew"));
            // A non-empty TimeStamp on a key that is not stored makes SaveArchive report the
            // archive, by its name, as deleted.
            Archive gone = new Archive { Key = "TOGone", Name = "TO无", TimeStamp = "1" };
            Assert.Equal("档案(TO无)已经被删除!", Assert.Throws<AppException>(() => mAccess.SaveArchive(gone)).Message);
        }

        [Fact]
        public void SaveArchiveItemsAndSaveArchiveColumnDataInsertAndUpdateCodesAndValues()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // A3 carries no TimeStamp and is inserted. A2 carries a non-empty one, which is
                // enough to update the existing A2'01 row, here its name and sort code.
                mAccess.SaveArchiveItems("TODept", Items(
                    new ArchiveItem { ItemCode = "A3", ItemName = "项目A3", SortCode = "20", OrganCode = "01", IsOwnerOrgan = true },
                    new ArchiveItem { ItemCode = "A2", ItemName = "项目A2新", SortCode = "20", OrganCode = "01", IsOwnerOrgan = true, TimeStamp = "x" }));
                ArchiveItemCollection items = mAccess.GetArchiveItems("TODept");
                Assert.Equal("20", items["A3'01"].SortCode);
                Assert.Equal("项目A2新", items["A2'01"].ItemName);

                Archive plain = mAccess.GetArchive("TOPlain");
                // Columns are loaded separately before SaveArchiveColumnData uses them.
                plain.Columns = mAccess.GetArchiveColumns("TOPlain");
                ArchiveColumnData values = new ArchiveColumnData();
                // The two names give a three-column table with the code first, so each row is
                // code, organization and value. TOPlain rows use an empty organization.
                values.BuildTable(new ArrayList { "cOrgan", "备注" });
                values.Rows.Add("P1", "", "changed");
                // AcceptChanges turns P1's row from Added to Unchanged, while P2's row stays
                // Added. Both values end up stored, and P1's replaces first.
                values.Rows[0].AcceptChanges();
                values.Rows.Add("P2", "", "second");
                mAccess.SaveArchiveColumnData(plain, values);
                Assert.Equal(new[] { "P1|P1|TO普通一|changed", "P2|P2|TO普通二|second" }, Rows(mAccess.GetArchiveColumnData("TOPlain")));
            });
            // Outside the rolled-back block, A2 carries its seeded name again.
            Assert.Equal("项目A2", mAccess.GetArchiveItems("TODept")["A2"].ItemName);
        }

        [Fact]
        public void SaveArchiveItemsNamesATakenCodeAMissingArchiveAndADeletedCode()
        {
            // Each case pairs an archive, one item and the exact message expected. The cases are a
            // code already present, an archive that does not exist, and a TimeStamp on P9, which
            // is not stored.
            var cases = new[] {
                Tuple.Create("TOPlain", new ArchiveItem { ItemCode = "P1", ItemName = "again", SortCode = "" }, "编码(P1)重复！"),
                Tuple.Create("TOGone", new ArchiveItem { ItemCode = "X1", ItemName = "x", SortCode = "" }, "该档案已经不存在！"),
                Tuple.Create("TOPlain", new ArchiveItem { ItemCode = "P9", ItemName = "x", SortCode = "", TimeStamp = "x" }, "编码(P9)已经删除,不能更新！") };
            foreach (var c in cases)
                Assert.Equal(c.Item3, Assert.Throws<AppException>(() => mAccess.SaveArchiveItems(c.Item1, Items(c.Item2))).Message);
            // None of the failed saves left a row, so TOPlain still has only P1 and P2.
            Assert.Equal(2, mAccess.GetArchiveItems("TOPlain").Count);
        }

        [Fact]
        public void DeleteArchiveItemsAndDeleteArchiveRemoveCodesValuesColumnsAndTheArchive()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Only A1 under 01 goes. A1 under 9101 stays, and field 7 of its row, the G1
                // value, is still Bob.
                mAccess.DeleteArchiveItems("TODept", Items(new ArchiveItem { ItemCode = "A1", OrganCode = "01", IsOwnerOrgan = true }));
                Assert.Equal(new[] { "A1'9101|Bob" }, Rows(mAccess.GetArchiveColumnData("TODept")).Where(r => r.StartsWith("A1")).Select(r => r.Split('|')[0] + "|" + r.Split('|')[7]));
                mAccess.DeleteArchiveItems("TOPlain", Items(new ArchiveItem("P1"), new ArchiveItem("P2")));
                Assert.False(mAccess.ContainItems("TOPlain"));
                // With its codes gone, DeleteArchive removes TOPlain and its column definitions.
                mAccess.DeleteArchive("TOPlain");
                Assert.False(mAccess.ContainArchive("TOPlain"));
                Assert.Empty(mAccess.GetArchiveColumns("TOPlain"));
            });
            Assert.True(mAccess.ContainArchive("TOPlain"));
        }

        [Fact]
        public void TheUseChecksFindSortArchivesInUseCodesWithCodesBelowAndSortCodesInUse()
        {
            // TOSort is the sort archive of TODept, so it counts as in use, and the message names
            // TODept by its display name.
            Assert.True(mAccess.IsArchiveUsed("TOSort", "TO分类"));
            Assert.Equal("当前档案已被档案(TO部门项目)作为所属分类引用！", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveUsed("TOPlain", "TO普通"));
            // Code 10 has 1001 and 1002 below it, so it is reported on its own.
            Assert.True(mAccess.IsArchiveItemsUsed("TOSort", new ArrayList { "10" }));
            Assert.Equal("(10)有下级,不能删除！", mAccess.GetErrorMessage());
            // 20 is free and 1001 is the sort code of TODept's A1. Only the used code is reported,
            // and this message ends with a newline, unlike the one for codes below.
            Assert.True(mAccess.IsArchiveItemsUsed("TOSort", new ArrayList { "20", "1001" }));
            Assert.Equal("编码(1001)被档案(TO部门项目)引用为分类编码！\n", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveItemsUsed("TOSort", new ArrayList { "20" }));
            // No archive refers to TOPlain's P1, so nothing is reported.
            Assert.False(mAccess.IsArchiveItemsUsed("TOPlain", new ArrayList { "P1" }));
        }

        [Fact]
        public void TheContainsChecksSeeArchivesNamesCodesAndTheLastGradeOfASortArchive()
        {
            Assert.True(mAccess.ContainArchive("TOPlain"));
            Assert.False(mAccess.ContainArchive("TOGone"));
            Assert.True(mAccess.ContainArchiveName("TO普通"));
            Assert.False(mAccess.ContainArchiveName("TO无"));
            Assert.True(mAccess.ContainItems("TOSort"));
            // A name does not count against the archive that owns it, only against another key.
            Assert.False(mAccess.IsArchiveNameUsedByOther(new Archive { Key = "TOPlain", Name = "TO普通" }));
            Assert.True(mAccess.IsArchiveNameUsedByOther(new Archive { Key = "TOOther", Name = "TO普通" }));
            ArrayList missing;
            // Returns false and fills missing with just the codes that were not found, here 99.
            Assert.False(mAccess.ContainArchiveItems("TOSort", new ArrayList { "10", "99" }, out missing));
            Assert.Equal(new[] { "99" }, missing.Cast<string>());
            Assert.Equal("Not Supported!", Assert.Throws<AppException>(() => mAccess.ContainArchiveItems("TODept", new ArrayList { "A1" }, out missing)).Message);
            // 10 is left out because it has codes below it. The three end codes come back ordered
            // by code.
            Assert.Equal(new[] { "1001", "1002", "20" }, mAccess.GetEndArchiveItems("TOSort").Select(i => i.ItemCode));
            // On TOPlain the call throws BG.NotImplemented rather than returning an empty list.
            Assert.Equal("BG.NotImplemented", Assert.Throws<AppException>(() => mAccess.GetEndArchiveItems("TOPlain")).Message);
        }

        [Fact]
        public void UpdateColumnOrderReordersTheColumnsAndTheGradedArchivesAreListed()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The new order exists only inside the transaction, and the rollback restores PC,
                // PN, PG.
                mAccess.UpdateColumnOrder("TOPlain", "PG", "-1");
                Assert.Equal(new[] { "PG", "PC", "PN" }, mAccess.GetArchiveColumns("TOPlain").Select(c => c.ColumnCode));
            });
            // The graded list holds the organization archive and TOSort, but neither TODept nor
            // TOPlain.
            ArrayList graded = mAccess.GetSortArchiveKeyList();
            Assert.Contains("Organ", graded.Cast<string>());
            Assert.Equal(new[] { "TOSort" }, graded.Cast<string>().Where(k => k.StartsWith("TO")));
        }

        [Fact]
        public void GetCodeNameAndGetMatchedItemsFindCodesByCodeOrName()
        {
            // A name match returns the full caliber code: sort code, item code and organization
            // joined by apostrophes.
            CodeName dept = mAccess.GetCodeName("TODept", "一部的A1");
            Assert.Equal("1001'A1'9101", dept.Code);
            // TODept also resolves a bare sort code such as 10, to the sort's name.
            Assert.Equal("TO类一", mAccess.GetCodeName("TODept", "10").Name);
            Assert.Equal("TO普通二", mAccess.GetCodeName("TOPlain", "P2").Name);
            // A missing code returns an object with an empty Code rather than null.
            Assert.Equal("", mAccess.GetCodeName("TOPlain", "P9").Code);
            // The parent 10 comes back together with 1001, whose name holds the text, in code
            // order.
            Assert.Equal(new[] { "10", "1001" }, mAccess.GetMatchedItems("TOSort", new QueryCondition { MatchCodeOrName = "类一甲" }).Cast<ArchiveItem>().Select(i => i.ItemCode));
            Assert.Equal(new[] { "P1", "P2" }, mAccess.GetMatchedItems("TOPlain", new QueryCondition { MatchCodeOrName = "普通" }).Cast<ArchiveItem>().Select(i => i.ItemCode));
            Assert.Empty(mAccess.GetMatchedItems("TOPlain", new QueryCondition { MatchCodeOrName = "none" }));
        }

        [Fact]
        public void AsACaliberArchiveTheCodesAreGivenWithTheirSortAndOrganizationAndTheirColumnData()
        {
            // Sort codes and items are mixed, each item placed under its sort code, in ordinal
            // string order: 1001'A1'01 follows 1001 and comes before 1002.
            Assert.Equal(new[] { "10", "1001", "1001'A1'01", "1001'A1'9101", "1002", "1002'A2'01", "20" }, mAccess.GetCaliberItems("TODept").Select(i => i.CaliberCode));
            Assert.Equal(new[] { "P1", "P2" }, mAccess.GetCaliberItems("TOPlain").Select(i => i.CaliberCode));
            CaliberItemCollection asked = Calibers("1001'A1'9101", "10", "1009'A9'01");
            // Only stored codes come back, with their names, in the order they were asked.
            // 1009'A9'01 is not stored.
            Assert.Equal(new[] { "1001'A1'9101|一部的A1", "10|TO类一" }, mAccess.GetCaliberItems("TODept", asked).Select(i => i.CaliberCode + "|" + i.CaliberName));
            CaliberItemCollection gone;
            // Returns false and puts the one caliber code that is not stored into gone.
            Assert.False(mAccess.ContainCaliberItems("TODept", asked, out gone));
            Assert.Equal(new[] { "1009'A9'01" }, gone.Select(i => i.CaliberCode));
            Assert.Equal("TO普通二", mAccess.GetCaliberItem("TOPlain", "P2").CaliberName);

            // Codes and names are picked by column name. Sort code 10 has no 负责人 value, so its
            // last field is empty.
            Assert.Equal(new[] { "1001'A1'01|A1|项目A1|Ann", "1001'A1'9101|A1|一部的A1|Bob", "10|10|TO类一|" },
                Rows(mAccess.GetCaliberArchiveColumnData("TODept", Calibers("1001'A1'01", "1001'A1'9101", "10"), new ArrayList { "编码", "名称", "负责人" })));
            Assert.Equal(new[] { "P2|TO普通二" }, Rows(mAccess.GetCaliberArchiveColumnData("TOPlain", Calibers("P2"), new ArrayList { "名称" })));
            // Each archive name between plus signs is replaced by its key: TO普通 becomes TOPlain
            // and 预算机构 becomes Organ.
            Assert.Equal("TOPlain+Organ", mAccess.ReplaceCaliberKey("TO普通+预算机构"));
        }

        [Fact]
        public void TheFactoryListsTheOrganizationsFirstWithoutTheSortArchivesAndServesEachKey()
        {
            // Built on the same login and transaction as mAccess, so it sees the same rows.
            CaliberArchiveAccessFactory factory = new CaliberArchiveAccessFactory(mLogin, mTrans);
            ArchiveCollection archives = factory.GetArchives();
            // The organization archive is listed before every custom archive.
            Assert.Equal("Organ", archives[0].Key);
            // TOSort, a sort archive, is left out of the factory's list.
            Assert.Equal(new[] { "TODept", "TOPlain" }, archives.Select(a => a.Key).Where(k => k.StartsWith("TO")).OrderBy(k => k));
            ICaliberArchiveAccess organs = factory.GetCaliberAccessInstance("Organ");
            Assert.IsType<OrganAccess>(organs);
            // One shared CustomArchiveAccess serves every custom key, while Organ gets an
            // OrganAccess.
            Assert.Same(factory.GetCaliberAccessInstance("TODept"), factory.GetCaliberAccessInstance("TOPlain"));
            Assert.IsType<CustomArchiveAccess>(factory.GetCaliberAccessInstance("TOPlain"));
            Assert.Equal("TO一部", organs.GetCaliberItem("Organ", "9101").CaliberName);
            Assert.Equal("TO类一", factory.GetCaliberAccessInstance("TODept").GetCaliberItem("TODept", "10").CaliberName);
        }
    }
}
