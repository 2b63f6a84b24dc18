/*
 * Tests the access classes behind control rules against stored rows. These are caliber group
 * masters and their detail rows, rule lines keyed by rule id and sequence number, and subject
 * mappings keyed by account, item, target group and subject. FactCtrlDataAccess's table of
 * actual-spending rows is tested too. Every access object is built on the login and
 * TransactionWrapper the constructor takes from the fixture. Saving goes through Update with a
 * collection: rows without a Stamp are inserted, and stored rows change only while their Stamp
 * still matches. Writes run inside StandIn.InRolledBackTransaction, and checks after it show the
 * stored rows are back.
 */
using System;
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.Alert;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// The parts of control rules: caliber groups, rule lines, subject mappings and the actual-spending
    /// structure. Writes run in a transaction that the test rolls back, so the data stays as data_ctrlb.sql has it.
    /// </summary>
    public class CtrlRulePartsTests : IClassFixture<StandIn>
    {
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;

        public CtrlRulePartsTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
        }

        /// <summary>
        /// Each call returns a new access object, all on this test's wrapper, so calls inside and
        /// outside a rolled-back block go through the same one.
        /// </summary>
        private CtrlRulesCaliberGroup_MasterAccess Groups() { return new CtrlRulesCaliberGroup_MasterAccess(mLogin, mTrans); }
        private SubjectContradistinguish_MasterAccess Subjects() { return new SubjectContradistinguish_MasterAccess(mLogin, mTrans); }

        /// <summary>
        /// Packs the given groups, in the order given, into the collection type Update takes.
        /// </summary>
        private static CtrlRulesCaliberGroup_MasterCollection Of(params CtrlRulesCaliberGroup_Master[] items)
        {
            CtrlRulesCaliberGroup_MasterCollection objs = new CtrlRulesCaliberGroup_MasterCollection();
            foreach (CtrlRulesCaliberGroup_Master item in items)
                objs.Add(item);
            return objs;
        }

        /// <summary>
        /// Same as the overload above, for subject mappings.
        /// </summary>
        private static SubjectContradistinguish_MasterCollection Of(params SubjectContradistinguish_Master[] items)
        {
            SubjectContradistinguish_MasterCollection objs = new SubjectContradistinguish_MasterCollection();
            foreach (SubjectContradistinguish_Master item in items)
                objs.Add(item);
            return objs;
        }

        [Fact]
        public void CaliberGroupMastersAreReadAddedModifiedAndDeleted()
        {
            CtrlRulesCaliberGroup_MasterCollection groups = Groups().GetCtrlRulesCaliberGroup_Masters();
            // Codes come back in the order CG01, CG02.
            Assert.Equal(new[] { "CG01", "CG02" }, groups.Select(g => g.Code));
            Assert.Equal("部门项目组", groups["CG01"].Name);
            Assert.Equal("Project", groups["CG01"].CaliberKey2);
            // An unset caliber key reads as an empty string, not null.
            Assert.Equal("", groups["CG02"].CaliberKey3);
            Assert.NotEqual("", groups["CG02"].Stamp);
            // A missing code gives null rather than an exception.
            Assert.Null(Groups().GetCtrlRulesCaliberGroup_Master("CG99"));
            Assert.False(Groups().Contains("CG99"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // cg02 keeps its stored Stamp and is updated; cg03 has none and is inserted by the
                // same call.
                CtrlRulesCaliberGroup_Master cg02 = groups["CG02"];
                cg02.Name = "Projects 2";
                CtrlRulesCaliberGroup_Master cg03 = new CtrlRulesCaliberGroup_Master { Code = "CG03", Name = "New", CaliberKey1 = "Dept", CaliberKey2 = "", CaliberKey3 = "" };
                Groups().Update(Of(cg02, cg03));
                Assert.Equal("Projects 2", Groups().GetCtrlRulesCaliberGroup_Master("CG02").Name);
                Assert.Equal("Dept", Groups().GetCtrlRulesCaliberGroup_Master("CG03").CaliberKey1);

                // Deleting CG01 leaves CG02 and the new CG03; the rollback brings CG01 back.
                Groups().Delete("CG01");
                Assert.False(Groups().Contains("CG01"));
                Assert.Equal(new[] { "CG02", "CG03" }, Groups().GetCtrlRulesCaliberGroup_Masters().Select(g => g.Code));
            });
            Assert.True(Groups().Contains("CG01"));
        }

        [Fact]
        public void CaliberGroupMasterUpdateRefusesAStaleStampAndADuplicateCodeAndReinsertsAVanishedGroup()
        {
            // Read before the change below, so its Stamp is out of date once fresh is saved.
            CtrlRulesCaliberGroup_Master stale = Groups().GetCtrlRulesCaliberGroup_Master("CG01");
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                CtrlRulesCaliberGroup_Master fresh = Groups().GetCtrlRulesCaliberGroup_Master("CG01");
                fresh.Name = "changed";
                Groups().Update(Of(fresh));
                // Each update writes a new Stamp.
                Assert.NotEqual(stale.Stamp, Groups().GetCtrlRulesCaliberGroup_Master("CG01").Stamp);
                AppException e = Assert.Throws<AppException>(() => Groups().Update(Of(stale)));
                Assert.Equal("System.Err.Update", e.Message);
            });

            // No Stamp and a stored code: Update refuses with a plain Exception carrying the
            // duplicate-code message.
            CtrlRulesCaliberGroup_Master copy = new CtrlRulesCaliberGroup_Master { Code = "CG02", Name = "again", CaliberKey1 = "", CaliberKey2 = "", CaliberKey3 = "" };
            Exception dup = Assert.Throws<Exception>(() => Groups().Update(Of(copy)));
            Assert.Equal("该口径范围组编码已经存在！", dup.Message);

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // With CG01 deleted, the stale copy no longer meets a stored row, so Update
                // inserts it again instead of failing the stamp check.
                Groups().Delete("CG01");
                stale.Name = "back";
                Groups().Update(Of(stale));
                Assert.Equal("back", Groups().GetCtrlRulesCaliberGroup_Master("CG01").Name);
            });
        }

        [Fact]
        public void CaliberGroupDetailsAreReadByGroupAndAddedModifiedAndDeleted()
        {
            CtrlRulesCaliberGroup_DetailAccess access = new CtrlRulesCaliberGroup_DetailAccess(mLogin, mTrans);
            // Detail rows are read by group code. CG01 has two rows, both with P01 as second code
            // and an empty third code.
            CtrlRulesCaliberGroup_DetailCollection cg01 = access.GetCtrlRulesCaliberGroup_Detail("CG01");
            Assert.Equal(new[] { "D01", "D02" }, cg01.Select(d => d.CaliberCode1).OrderBy(c => c));
            Assert.All(cg01, d => Assert.Equal("P01", d.CaliberCode2));
            Assert.Equal("", cg01[0].CaliberCode3);
            // Three detail rows in all, so CG02 has one.
            Assert.Equal(3, access.GetCtrlRulesCaliberGroup_Details().Count);
            Assert.True(access.Contains("CG02"));
            Assert.False(access.Contains("CG99"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // CG02's only row is changed and a row for the new group CG03 is added, all in one
                // Update.
                CtrlRulesCaliberGroup_DetailCollection changes = access.GetCtrlRulesCaliberGroup_Detail("CG02");
                changes[0].CaliberCode1 = "P03";
                changes.Add(new CtrlRulesCaliberGroup_Detail { Code = "CG03", CaliberCode1 = "D09", CaliberCode2 = "", CaliberCode3 = "" });
                access.Update(changes);
                Assert.Equal("P03", access.GetCtrlRulesCaliberGroup_Detail("CG02").Single().CaliberCode1);
                Assert.Equal("D09", access.GetCtrlRulesCaliberGroup_Detail("CG03").Single().CaliberCode1);
                // A group's rows are saved one by one: the other row of CG01 keeps its codes.
                CtrlRulesCaliberGroup_DetailCollection cg01Changes = access.GetCtrlRulesCaliberGroup_Detail("CG01");
                // Only D01's row gets a third code, and the pairs below show D02 keeps its empty
                // one.
                cg01Changes.First(d => d.CaliberCode1 == "D01").CaliberCode3 = "X01";
                access.Update(cg01Changes);
                Assert.Equal(new[] { "D01/X01", "D02/" }, access.GetCtrlRulesCaliberGroup_Detail("CG01").Select(d => d.CaliberCode1 + "/" + d.CaliberCode3).OrderBy(c => c));

                // Delete removes every detail row of the group; a group with no rows, such as
                // CG99, raises nothing.
                access.Delete("CG01");
                access.Delete("CG99");
                Assert.Equal(new[] { "CG02", "CG03" }, access.GetCtrlRulesCaliberGroup_Details().Select(d => d.Code));
            });
            Assert.Equal(3, access.GetCtrlRulesCaliberGroup_Details().Count);
        }

        [Fact]
        public void RuleLinesAreReadByRuleAndLineAndAddedModifiedAndDeleted()
        {
            CtrlRulesDetailAccess access = new CtrlRulesDetailAccess(mLogin, mTrans);
            // Lines of one rule in sequence order; the collection indexer joins id and sequence
            // number with #.
            CtrlRulesDetailCollection ruleB = access.GetCtrlRulesDetails("RULE-B");
            Assert.Equal(new[] { 1, 2 }, ruleB.Select(d => d.SequenceNum));
            CtrlRulesDetail b2 = ruleB["RULE-B#2"];
            Assert.Equal(2, b2.Period);
            Assert.Equal("T0200001", b2.TargetCode);
            // CtrlPoint is a double and compares exactly with 1.2 here.
            Assert.Equal(1.2, b2.CtrlPoint);
            Assert.Equal(1, b2.CtrlMode);
            Assert.Equal("CG02", b2.CtrlCaliberGroupCode);
            Assert.Equal("", ruleB["RULE-B#1"].CtrlCaliberGroupCode);
            // The single-line read takes the sequence number as a string; a line that is not
            // stored gives null.
            Assert.Equal(">", access.GetCtrlRulesDetail("RULE-A", "1").CtrlSign);
            Assert.Null(access.GetCtrlRulesDetail("RULE-A", "2"));
            Assert.True(access.Contains("RULE-B", "2"));
            Assert.False(access.Contains("RULE-C", "1"));
            // Only lines whose ID starts with RULE- are counted: three.
            Assert.Equal(3, access.GetCtrlRulesDetails().Count(d => d.ID.StartsWith("RULE-")));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                CtrlRulesDetail a1 = access.GetCtrlRulesDetail("RULE-A", "1");
                a1.CtrlPoint = 0.9;
                a1.CtrlType = 2;
                CtrlRulesDetailCollection changes = new CtrlRulesDetailCollection();
                changes.Add(a1);
                // RULE-C has no lines yet, so this line is inserted while a1 is updated in the
                // same call.
                changes.Add(new CtrlRulesDetail { ID = "RULE-C", SequenceNum = 1, Period = 12, TargetCode = "T0100001", CtrlSign = "<", CtrlPoint = 5, CtrlMode = 0, CtrlCaliberGroupCode = "" });
                access.Update(changes);
                CtrlRulesDetail stored = access.GetCtrlRulesDetail("RULE-A", "1");
                Assert.Equal(0.9, stored.CtrlPoint);
                Assert.Equal(2, stored.CtrlType);
                Assert.Equal(12, access.GetCtrlRulesDetails("RULE-C").Single().Period);
                // One line of RULE-B is saved without touching its other line.
                CtrlRulesDetail b2changed = access.GetCtrlRulesDetail("RULE-B", "2");
                b2changed.CtrlPoint = 1.5;
                CtrlRulesDetailCollection lineChanges = new CtrlRulesDetailCollection();
                lineChanges.Add(b2changed);
                access.Update(lineChanges);
                Assert.Equal(new[] { "1:1", "2:1.5" }, access.GetCtrlRulesDetails("RULE-B").Select(d => d.SequenceNum + ":" + d.CtrlPoint));

                access.Delete("RULE-B", "1");
                Assert.Equal(new[] { "RULE-A#1", "RULE-B#2", "RULE-C#1" }, access.GetCtrlRulesDetails().Where(d => d.ID.StartsWith("RULE-")).Select(d => d.ID + "#" + d.SequenceNum));
            });
        }

        [Fact]
        public void SubjectMappingsAreReadByAccountItemAndSubjectAndAddedModifiedAndDeleted()
        {
            // All mappings of account A1. The indexer joins account, item, target group and
            // subject with #, as in A1#I01#001#1001.
            SubjectContradistinguish_MasterCollection a1 = Subjects().GetSubjectContradistinguish_Masters("A1");
            Assert.Equal(new[] { "1001", "100201", "2201" }, a1.Select(m => m.SubjectCode).OrderBy(c => c));
            SubjectContradistinguish_Master cash = a1["A1#I01#001#1001"];
            Assert.Equal("D01", cash.CaliberCode1);
            Assert.Equal(1, cash.CtrlDirection);
            Assert.Equal("", a1["A1#I01#001#100201"].Explain);
            // The ID is a separate 36-character value, not that joined key.
            Assert.Equal(36, cash.ID.Length);
            // Three parts return every mapping of one item and target group in an account, two for
            // I01/001. Four parts return one mapping or null.
            Assert.Equal(2, Subjects().GetSubjectContradistinguish_Master("A1", "I01", "001").Count);
            Assert.Equal("wages", Subjects().GetSubjectContradistinguish_Master("A1", "I02", "001", "2201").Explain);
            Assert.Null(Subjects().GetSubjectContradistinguish_Master("A1", "I02", "001", "1001"));
            Assert.True(Subjects().Contains("A2", "I01", "001", "1001"));
            Assert.False(Subjects().Contains("A2", "I02", "001", "2201"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // cash keeps its stored Stamp, so it is updated. added has an empty ID and Stamp,
                // so it is inserted by the same call.
                cash.Explain = "petty cash";
                cash.CtrlDirection = 0;
                SubjectContradistinguish_Master added = new SubjectContradistinguish_Master { ID = "", Stamp = "", AccountID = "A1", ItemCode = "I02", TargetGroup = "001", SubjectCode = "2211", CtrlDirection = 1, Explain = "bonus" };
                Subjects().Update(Of(cash, added));
                SubjectContradistinguish_Master stored = Subjects().GetSubjectContradistinguish_Master("A1", "I01", "001", "1001");
                Assert.Equal("petty cash", stored.Explain);
                Assert.Equal(0, stored.CtrlDirection);
                Assert.Equal("bonus", Subjects().GetSubjectContradistinguish_Master("A1", "I02", "001", "2211").Explain);

                // The three-part Delete clears I01/001 in A1 only; A2's mapping with the same
                // item, group and subject stays.
                Subjects().Delete("A1", "I01", "001");
                Assert.Empty(Subjects().GetSubjectContradistinguish_Master("A1", "I01", "001"));
                Assert.True(Subjects().Contains("A2", "I01", "001", "1001"));
            });
            // A1 has its three mappings again after the rollback.
            Assert.Equal(3, Subjects().GetSubjectContradistinguish_Masters("A1").Count);
        }

        [Fact]
        public void SaveCheckFindsMappedSubjectsAboveAndBelowTheCodeInOneAccount()
        {
            // For 100101 the mapping of its parent code 1001 is found. For 10 the mappings of
            // codes below it, 1001 and 100201, are found. 3001 has neither in A1.
            Assert.Equal(new[] { "1001" }, Subjects().GetSubjectContradistinguish_MasterForSaveCheck("A1", "100101").Select(m => m.SubjectCode));
            Assert.Equal(new[] { "1001", "100201" }, Subjects().GetSubjectContradistinguish_MasterForSaveCheck("A1", "10").Select(m => m.SubjectCode).OrderBy(c => c));
            Assert.Equal(new[] { "I01" }, Subjects().GetSubjectContradistinguish_MasterForSaveCheck("A2", "1001").Select(m => m.ItemCode));
            Assert.Empty(Subjects().GetSubjectContradistinguish_MasterForSaveCheck("A1", "3001"));
        }

        [Fact]
        public void SubjectMappingUpdateRefusesAStoredNewMappingAndAStaleStamp()
        {
            // Empty ID and Stamp ask for an insert, but A1/I02/001/2201 is already stored, so
            // Update fails with System.Err.Insert.
            SubjectContradistinguish_Master again = new SubjectContradistinguish_Master { ID = "", Stamp = "", AccountID = "A1", ItemCode = "I02", TargetGroup = "001", SubjectCode = "2201", CtrlDirection = 1 };
            Assert.Equal("System.Err.Insert", Assert.Throws<AppException>(() => Subjects().Update(Of(again))).Message);

            // Read before fresh is saved, so its Stamp is out of date by the second Update.
            SubjectContradistinguish_Master stale = Subjects().GetSubjectContradistinguish_Master("A1", "I02", "001", "2201");
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SubjectContradistinguish_Master fresh = Subjects().GetSubjectContradistinguish_Master("A1", "I02", "001", "2201");
                fresh.Explain = "changed";
                Subjects().Update(Of(fresh));
                Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => Subjects().Update(Of(stale))).Message);
            });
        }

        [Fact]
        public void MappingsOfAnItemAndTargetGroupAreFoundAndDeletedInEveryAccount()
        {
            // The two-part Contains and Delete look at an item and target group in every account
            // at once.
            Assert.True(Subjects().Contains("I01", "001"));
            Assert.False(Subjects().Contains("I01", "002"));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // After this, A1 keeps only its I02 mapping (2201) and A2 has none left.
                Subjects().Delete("I01", "001");
                Assert.False(Subjects().Contains("I01", "001"));
                Assert.Equal(new[] { "2201" }, Subjects().GetSubjectContradistinguish_Masters("A1").Select(m => m.SubjectCode));
                Assert.Empty(Subjects().GetSubjectContradistinguish_Masters("A2"));
            });
        }

        [Fact]
        public void FactDataStructureHoldsTheRowsOfAnItemAndItsSubitemsForOneTarget()
        {
            FactCtrlDataAccess access = new FactCtrlDataAccess(mLogin, mTrans);
            // Rows of item I01 and its subitem I0101 for target T0100001, in the first table of
            // the returned DataSet.
            DataTable rows = access.GetFactDataStructure("I01", "T0100001").Tables[0];
            Assert.Equal(new[] { "I01", "I0101" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["cItemCode"]).OrderBy(c => c));
            DataRow sub = rows.Select("cItemCode = 'I0101'").Single();
            Assert.Equal("D02", sub["cCaliberCode1"]);
            Assert.Equal("Project", sub["cCaliberKey2"]);
            // A missing caliber key comes back as DBNull here, unlike the empty strings of the
            // typed objects above.
            Assert.Equal(DBNull.Value, sub["cCaliberKey3"]);
            // The period is a string column, and the row id is 36 characters long.
            Assert.Equal("3", sub["cPeriod"]);
            Assert.Equal(36, ((string)sub["cRowID"]).Length);
            Assert.Equal(22, rows.Columns.Count);
            // Period amounts are decimals, so the expected value is 100m.
            Assert.Equal(100m, rows.Select("cItemCode = 'I01'").Single()["fPeriod1"]);
            // I03 has no rows for this target, and the table comes back empty rather than missing.
            Assert.Empty(access.GetFactDataStructure("I03", "T0100001").Tables[0].Rows.Cast<DataRow>());
        }
    }
}
