/*
 * Exercises TargetAccess against the shared database fixture: reading target groups with their
 * targets, adding, changing and deleting groups, setting aliases, the checks that stop a delete,
 * looking targets up by code, the analysis targets, and switching group-sourced data to custom.
 * Each test gets a fresh TargetAccess from Access(), and every one of them is built on the single
 * login and TransactionWrapper that the fixture hands to this class instance. Listings are
 * filtered on the GB, K and A2 prefixes (and, for targets, on 1), so only the codes that the
 * assertions name are compared.
 */
using System;
using System.Collections;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Every write runs in a transaction that the test rolls back. A TargetAccess keeps the groups it read, so each read after a write uses a new one.</summary>
    public class TargetAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own login and
        /// transaction from the fixture, and every TargetAccess made here shares both.
        /// </summary>
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;

        public TargetAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
        }

        private TargetAccess Access()
        {
            return new TargetAccess(mLogin, mTrans);
        }

        /// <summary>
        /// Renders the targets sorted by Code as code:name:alias, joined by commas, so storage
        /// order doesn't matter. A null Name or Alias concatenates as empty: a target with no alias
        /// gives "B2300001:本期实际发生额:".
        /// </summary>
        private static string Targets(TargetGroup group)
        {
            return string.Join(",", group.Targets.OrderBy(t => t.Code).Select(t => t.Code + ":" + t.Name + ":" + t.Alias));
        }

        private static BudgetTarget Target(string code, string name, string alias)
        {
            return new BudgetTarget { Code = code, Name = name, Alias = alias };
        }

        [Fact]
        public void TargetGroupsAreReadAddedChangedAliasedAndDeleted()
        {
            TargetGroupCollection groups = Access().GetTargetGroups();
            // After the prefix filter only 001 and 002 remain, and the sequence comparison
            // requires them in that order.
            Assert.Equal(new[] { "001", "002" }, groups.Select(g => g.Code).Where(c => !c.StartsWith("GB") && !c.StartsWith("K") && !c.StartsWith("A2")));
            TargetGroup income = groups["001"];
            Assert.Equal("收入", income.Name);
            // The flags, TargetType, Source and Stamp are all loaded with the group, not just Code
            // and Name.
            Assert.True(income.IsPeriodicity && income.IsTotal && !income.IsDefaultformula);
            Assert.Equal(2, income.TargetType);
            Assert.Equal(BGEnum.SourceEnum.集团, income.Source);
            Assert.NotEqual("", income.Stamp);
            // The three targets come in code order, and the middle one has an empty alias.
            Assert.Equal("B1300001:本期预算发生额:预算额,B2300001:本期实际发生额:,L1300001:累计预算发生额:累计", Targets(income));
            Assert.Equal("费用", Access().GetTargetGroup("002").Name);
            // An unknown group code gives back a group object whose Code is null, not a null
            // reference. GetTarget, by contrast, returns null for an unknown target.
            Assert.Null(Access().GetTargetGroup("009").Code);

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // IsPeriodicity is left at its default and reads back false.
                TargetGroup added = new TargetGroup { Code = "003", Name = "利润", IsTotal = true, TargetType = 3, Source = BGEnum.SourceEnum.自定 };
                added.Targets.Add(Target("B1300003", "本期预算利润", "利润"));
                // The null alias shows as an empty field in Targets(), whether it is stored as
                // null or as an empty string.
                added.Targets.Add(Target("B2300003", "本期实际利润", null));
                // Code 003 isn't stored yet, so Update inserts the group together with both of its
                // targets.
                Access().Update(added);
                TargetGroup stored = Access().GetTargetGroup("003");
                Assert.Equal("利润", stored.Name);
                Assert.True(stored.IsTotal && !stored.IsPeriodicity);
                Assert.Equal(BGEnum.SourceEnum.自定, stored.Source);
                Assert.Equal("B1300003:本期预算利润:利润,B2300003:本期实际利润:", Targets(stored));

                // Renaming the group, setting a flag, removing one target, renaming another and
                // adding a third are all saved by the single Update below.
                stored.Name = "毛利";
                stored.IsPeriodicity = true;
                stored.Targets.Remove("B2300003");
                stored.Targets["B1300003"].Name = "本期预算毛利";
                stored.Targets.Add(Target("L1300003", "累计预算毛利", "累计"));
                Access().Update(stored);
                // Entries with a null Name change only the alias. B1300001 belongs to group 001,
                // so UpdateAlias isn't limited to one group. An empty alias replaces the stored
                // one.
                Access().UpdateAlias(new TargetCollection { Target("L1300003", null, "累计毛利"), Target("B1300001", null, "") });
                stored = Access().GetTargetGroup("003");
                Assert.Equal("毛利", stored.Name);
                Assert.True(stored.IsPeriodicity);
                // B1300003 keeps its original alias after the rename. L1300003 carries the alias
                // from UpdateAlias, not the one it was added with.
                Assert.Equal("B1300003:本期预算毛利:利润,L1300003:累计预算毛利:累计毛利", Targets(stored));
                Assert.Equal("", Access().GetTarget("B1300001").Alias);

                // Deleting the group removes its targets too, so GetTarget finds nothing for
                // B1300003.
                Access().Delete("003");
                Assert.Equal(new[] { "001", "002" }, Access().GetTargetGroups().Select(g => g.Code).Where(c => !c.StartsWith("GB") && !c.StartsWith("K") && !c.StartsWith("A2")));
                Assert.Null(Access().GetTarget("B1300003"));
            });
        }

        [Fact]
        public void DeleteRefusesAGroupThatAFormOrAFigureUses()
        {
            // The group is built once but added again in each rolled-back transaction, because the
            // first rollback removes the stored group.
            TargetGroup group = new TargetGroup { Code = "052", Name = "K52" };
            group.Targets.Add(Target("B1300052", "K52预算", null));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Access().Update(group);
                // A form item row that points at group 052 through cTargetGroup is enough to block
                // the delete.
                StandIn.Run(mTrans, "insert into BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) values ('F7', 'I01', '052', 1, 1)");
                Assert.Equal("该指标组已经被预算表使用！", Assert.Throws<AppException>(() => Access().Delete("052")).Message);
            });
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Access().Update(group);
                // A budget data row that uses the group's target code B1300052 blocks the delete
                // with a different message.
                StandIn.Run(mTrans, "insert into BG_FormBGDatas (cItemCode, cTargetCode, cVersionCode) values ('I01', 'B1300052', 'V01')");
                Assert.Equal("该指标组已经存在数据，不允许删除！", Assert.Throws<AppException>(() => Access().Delete("052")).Message);
            });
        }

        [Fact]
        public void TargetsAreFoundByCodeOnceEachAndMissingOnesAreReported()
        {
            // One instance serves the whole test because nothing is written.
            TargetAccess access = Access();
            Assert.Equal(new[] { "B1200002", "B1300001", "B2300001", "L1300001" }, access.GetTargets().Select(t => t.Code).Where(c => !c.StartsWith("GB") && !c.StartsWith("1") && !c.StartsWith("A2")).OrderBy(c => c));
            Assert.Equal("本期实际发生额", access.GetTarget("B2300001").Name);
            // Targets come back in the store's order, not the list's: L1300001 is asked for first
            // but comes second. The unknown code X is dropped without an error.
            Assert.Equal(new[] { "B1200002:本期预算累计值", "L1300001:累计预算发生额" }, access.GetTargets(new ArrayList { "L1300001", "B1200002", "X" }).Select(t => t.Code + ":" + t.Name));
            // An empty code list yields an empty collection.
            Assert.Empty(access.GetTargets(new ArrayList()));

            TargetCollection missing;
            // Only Code matters here, since Name and Alias are blank. When every code is known,
            // the result is true and missing is empty.
            Assert.True(access.Contains(new TargetCollection { Target("B1300001", "", "") }, out missing));
            Assert.Empty(missing);
            // When some codes are unknown, the result is false and missing holds those codes in
            // the order they were given.
            Assert.False(access.Contains(new TargetCollection { Target("B1300001", "", ""), Target("B9900001", "", ""), Target("X", "", "") }, out missing));
            Assert.Equal(new[] { "B9900001", "X" }, missing.Select(t => t.Code));
        }

        [Fact]
        public void AnalysisTargetsAreThisPeriodsBudgetTargetsWithoutTheDimensionNames()
        {
            TargetAccess access = Access();
            // The first result is discarded. The second call on the same object must return the
            // same two targets, not a longer list.
            access.GetAnalysisTargets();
            TargetCollection analysis = access.GetAnalysisTargets();
            // Each analysis target mirrors a budget target with the second code character set to 0
            // and the name shortened, with the alias equal to the name. For example, B1300001
            // "本期预算发生额" becomes B0300001 "发生额", and B1200002 "本期预算累计值" becomes B0200002 "累计值".
            Assert.Equal(new[] { "B0300001:发生额:发生额", "B0200002:累计值:累计值" }, analysis.Select(t => t.Code + ":" + t.Name + ":" + t.Alias));
            // The list overload keeps only the codes it is given.
            Assert.Equal(new[] { "B0200002:累计值" }, Access().GetAnalysisTargets(new ArrayList { "B0200002" }).Select(t => t.Code + ":" + t.Name));
        }

        [Fact]
        public void GroupTargetsBecomeCustomInsideATransactionOnly()
        {
            // Outside a transaction the conversion throws AppException.
            Assert.Throws<AppException>(() => Access().ConvertGroupTargetsToCustom());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Access().ConvertGroupTargetsToCustom();
                Assert.Equal(BGEnum.SourceEnum.自定, Access().GetTargetGroup("001").Source);
            });
            // The rollback restores group 001's source to 集团.
            Assert.Equal(BGEnum.SourceEnum.集团, Access().GetTargetGroup("001").Source);
        }

        [Fact]
        public void AddingAGroupWhoseCodeIsStoredFailsAndKeepsNothing()
        {
            // Code 002 is already stored, so Update attempts an insert and fails.
            TargetGroup copy = new TargetGroup { Code = "002", Name = "Other" };
            copy.Targets.Add(Target("B1300002", "本期预算", ""));
            AppException e = Assert.Throws<AppException>(() => Access().Update(copy));
            Assert.Equal("System.Err.Insert", e.Message);
            // Neither the stored group nor the copy's target is changed: the name stays 费用 and
            // B1300002 is still unknown afterwards.
            Assert.Equal("费用", Access().GetTargetGroup("002").Name);
            Assert.Null(Access().GetTarget("B1300002"));
        }
    }
}
