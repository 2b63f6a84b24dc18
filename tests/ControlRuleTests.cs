/*
 * Tests control rules, their masters, archive mappings, subject mappings and control facts on one
 * login and one transaction created in the constructor. Helpers build rule parameters,
 * subject-mapping packets and fresh access objects on that transaction. ConnectControlAccount adds
 * control account C2AC, which the subject checks need. Each write block runs in
 * InRolledBackTransaction, and assertions after a block confirm the seeded rows came back.
 * Refusals, such as stale stamps of 0.0001, duplicates and missing rows, are checked outside the
 * blocks. Some come back as returned message strings, others as AppException or Exception.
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
    /// <summary>
    /// Control rules (ControlRuleAccess, ControlRuleAddAccess) and their masters (CtrlRulesMasterAccess),
    /// on rules C2A/K2G and C2B/K2G of data_ctrl2.sql. Writes run in a transaction that the test rolls
    /// back, so the data stays as the data files have it.
    /// </summary>
    public class ControlRuleTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;
        private readonly LoginData mLogin;
        /// <summary>
        /// Every access the helpers create shares this transaction with InRolledBackTransaction.
        /// </summary>
        private readonly TransactionWrapper mTrans;

        public ControlRuleTests(StandIn standIn)
        {
            mStandIn = standIn;
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
        }

        /// <summary>
        /// Each call builds a new access on the shared login and transaction, so no state carries
        /// between calls.
        /// </summary>
        private ControlRuleAddAccess Add() { return new ControlRuleAddAccess(mLogin, mTrans); }
        private CtrlRulesMasterAccess Masters() { return new CtrlRulesMasterAccess(mLogin, mTrans); }
        private CtrlFactDatasAccess Facts() { return new CtrlFactDatasAccess(mLogin, mTrans); }

        /// <summary>
        /// Adds one detail line per period, with sequence numbers from 1 in argument order:
        /// Rule("C2C", "C2Dept", 3, 1) gives period 3 at sequence 1 and period 1 at sequence 2.
        /// With no periods the rule has no lines.
        /// </summary>
        private static CtrlRulePara Rule(string item, string key1, params int[] periods)
        {
            CtrlRulePara para = new CtrlRulePara { ItemCode = item, TargetGroup = "K2G", AverageFunction = 1, CaliberKey1 = key1 };
            for (int i = 0; i < periods.Length; i++)
                para.CtrlRulesDetail.Add(new CtrlRulesDetail { SequenceNum = i + 1, Period = periods[i], TargetCode = "12300K2G", CtrlSign = ">", CtrlPoint = 1, CtrlMode = 1, CtrlCaliberGroupCode = "" });
            return para;
        }

        /// <summary>
        /// All lines go into one packet for account C2AC, keyed by the first line's item. With no
        /// lines the collection stays empty rather than holding an empty packet.
        /// </summary>
        private static SubjectContradistinguishPacketCollection Packets(params SubjectContradistinguish[] lines)
        {
            SubjectContradistinguishPacketCollection packets = new SubjectContradistinguishPacketCollection();
            if (lines.Length == 0)
                return packets;
            SubjectContradistinguishPacket packet = new SubjectContradistinguishPacket { AccountID = "C2AC", ItemCode = lines[0].ItemCode, TargetGroup = "K2G" };
            foreach (SubjectContradistinguish line in lines)
                packet.SubjectContradistinguishCollection.Add(line);
            packets.Add(packet);
            return packets;
        }

        /// <summary>Adds control account C2AC, its database on the stand-in, inside the test's transaction.</summary>
        private void ConnectControlAccount()
        {
            SqlCommand cmd = mTrans.NewCommand();
            cmd.CommandText = "insert into BG_CtrlAccount (cAccountID, cServerCode, cDataSource, cUserName, cUserPassword, cConnString, IsGroupVer) values (N'C2AC', N'c2srv', N'UFDATA_902_2024', N'sa', N'', @c, 0)";
            // Copies the login's account-database connection string and swaps only the catalog, so
            // the control account reaches UFDATA_902_2024 on the same server with the same
            // credentials.
            cmd.Parameters.AddWithValue("@c", new SqlConnectionStringBuilder(mLogin.AccountDatabaseConnectionString) { InitialCatalog = "UFDATA_902_2024" }.ConnectionString);
            cmd.ExecuteNonQuery();
        }

        private static string Describe(CtrlFactDatas f)
        {
            // The 0.## format prints 10.00 as 10 and zero as 0, which the expected strings rely
            // on.
            return f.TargetCode + "|" + f.CaliberKey1 + ":" + f.CaliberCode1 + "|" + f.Period + "|" + f.Period1.ToString("0.##") + "," + f.Period4.ToString("0.##");
        }

        [Fact]
        public void UpdateSavesANewRuleWithItsLinesFactsAndSubjectMappings()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                ConnectControlAccount();
                SubjectContradistinguish line = new SubjectContradistinguish { ID = "1", AccountID = "C2AC", ItemCode = "C2C", SubjectCode = "660102", CaliberType1 = "C2Dept", CaliberCode1 = "D1", CtrlDirection = "1", Explain = "meals" };
                // Success comes back as the string "true"; problems come back as message strings,
                // as at the end of this block.
                Assert.Equal("true", Add().Update(Rule("C2C", "C2Dept", 3, 1), Packets(line), false));

                CtrlRulesMaster master = Masters().GetCtrlRulesMaster("C2C", "K2G");
                Assert.Equal("C2Dept|False", master.CaliberKey1 + "|" + master.StartCtrl);
                // Contains answers with the capitalized strings True or False, unlike Update's
                // lower-case true.
                Assert.Equal("True", Add().Contains("C2C", "K2G"));
                // The periods are sorted before comparing because the stored order of the lines is
                // not asserted.
                Assert.Equal(new[] { 1, 3 }, new CtrlRulesDetailAccess(mLogin, mTrans).GetCtrlRulesDetails(master.ID).Select(d => d.Period).OrderBy(p => p));
                // Facts are made for four targets times the two departments, D1 and D2, giving
                // eight rows, all zero. They take period 1, the smaller of the line periods 3 and
                // 1.
                Assert.Equal(new[] { "12100K2G|C2Dept:D1|1|0,0", "12100K2G|C2Dept:D2|1|0,0", "12200K2G|C2Dept:D1|1|0,0", "12200K2G|C2Dept:D2|1|0,0",
                    "12300K2G|C2Dept:D1|1|0,0", "12300K2G|C2Dept:D2|1|0,0", "12400K2G|C2Dept:D1|1|0,0", "12400K2G|C2Dept:D2|1|0,0" },
                    Facts().GetCtrlFactDatass("C2C", "K2G").Select(Describe).OrderBy(s => s));
                SubjectContradistinguish_Master mapping = new SubjectContradistinguish_MasterAccess(mLogin, mTrans).GetSubjectContradistinguish_Master("C2AC", "C2C", "K2G", "660102");
                Assert.Equal("C2Dept|D1|1|meals", mapping.CaliberType1 + "|" + mapping.CaliberCode1 + "|" + mapping.CtrlDirection + "|" + mapping.Explain);

                // An unknown item is reported through the returned message; nothing is thrown.
                Assert.Equal("预算项目不存在，无法保存该条控制规则！", Add().Update(Rule("C2X", "", 0), Packets(), false));
            });
            // Checked after the rollback, so the saved rule must be gone.
            Assert.Equal("False", Add().Contains("C2C", "K2G"));
        }

        /// <summary>Leaves only this area's rules (other areas' rules lack what the list reads), inside the test's transaction.</summary>
        private void OnlyOwnRules()
        {
            SqlCommand cmd = mTrans.NewCommand();
            // Runs on the test's transaction, so the rows it deletes return when the block rolls
            // back.
            cmd.CommandText = "delete from BG_CtrlRulesMaster where cItemCode not like N'C2%'";
            cmd.ExecuteNonQuery();
        }

        [Fact]
        public void ControlRulesAreListedWithNamesStartedAskedAndDeleted()
        {
            ControlRuleAccess rules = new ControlRuleAccess(mLogin, mTrans);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                OnlyOwnRules();
                CtrlRuleCollection list = rules.GetAllCtrlRule();
                // C2A comes before C2B; the unset third design key leaves an empty field after the
                // last comma.
                Assert.Equal(new[] { "C2A|C2 travel|C2费用|C2部门|C2Dept,C2Prj,|C2部门+C2项目|False", "C2B|C2 office|C2费用||C2Dept,C2Prj,|C2部门+C2项目|True" },
                    list.Select(r => r.ItemCode + "|" + r.ItemName + "|" + r.TargetGroupName + "|" + r.CaliberKeyName + "|" + r.DesignCaliberKey1 + "," + r.DesignCaliberKey2 + "," + r.DesignCaliberKey3 + "|" + r.DesignCaliberKeyName + "|" + r.StartCtrl));

                // The stamp read with the list is the concurrency token that SetCtrlRuleStart
                // checks.
                string stamp = list[0].Stamp;
                Assert.Equal("true", rules.SetCtrlRuleStart("C2A", "K2G", "true", stamp));
                Assert.Equal("true", rules.IsCtrlRuleStart("C2A", "K2G"));

                Assert.Equal("true", rules.DelCtrlRule("C2A", "K2G", Masters().GetCtrlRulesMaster("C2A", "K2G").Stamp, true));
                Assert.Null(Masters().GetCtrlRulesMaster("C2A", "K2G"));
                // Deleting the rule also removed its facts.
                Assert.Empty(Facts().GetCtrlFactDatass("C2A", "K2G"));
            });
            // IsCtrlRuleStart answers in lower case, and the rollback has undone the start.
            Assert.Equal("false", rules.IsCtrlRuleStart("C2A", "K2G"));
            // A stale stamp is refused before anything is written; a missing rule is told.
            Assert.Equal("Err:System.Err.Update", rules.SetCtrlRuleStart("C2A", "K2G", "true", "0.0001"));
            Assert.Equal("System.Err.Update", rules.DelCtrlRule("C2B", "K2G", "0.0001", false));
            Assert.Equal("Err:该条控制规则不存在！", rules.IsCtrlRuleStart("C2C", "K2G"));
        }

        private static CtrlRulesMasterCollection Of(params CtrlRulesMaster[] items)
        {
            CtrlRulesMasterCollection objs = new CtrlRulesMasterCollection();
            foreach (CtrlRulesMaster item in items)
                objs.Add(item);
            return objs;
        }

        [Fact]
        public void RuleMastersAreReadSavedCheckedAndDeleted()
        {
            CtrlRulesMaster c2a = Masters().GetCtrlRulesMaster("C2A", "K2G");
            // The seeded C2A master, with its fixed id, average function 1 and C2Dept as its only
            // caliber key.
            Assert.Equal("c2000000-0000-0000-0000-00000000000a|1|C2Dept||False", c2a.ID + "|" + c2a.AverageFunction + "|" + c2a.CaliberKey1 + "|" + c2a.CaliberKey2 + "|" + c2a.StartCtrl);
            Assert.NotEqual("", c2a.Stamp);
            // The one-argument overload returns every target group's master for the item as a
            // collection.
            Assert.Equal(new[] { "C2B#K2G" }, Masters().GetCtrlRulesMaster("C2B").Select(m => m.ItemCode + "#" + m.TargetGroup));
            Assert.Contains("C2A#K2G", Masters().GetCtrlRulesMasters().Select(m => m.ItemCode + "#" + m.TargetGroup));
            // Asked for C2A01, this returns the C2A master; C2 under K5G finds none and returns
            // null.
            Assert.Equal("C2A", Masters().GetCtrlRulesMasterForCheckOnly("C2A01", "K2G").ItemCode);
            Assert.Null(Masters().GetCtrlRulesMasterForCheckOnly("C2", "K5G"));
            Assert.True(Masters().Contains("C2B", "K2G"));
            Assert.False(Masters().Contains("C2C", "K2G"));
            // C2Dept counts as a rule caliber, but C2Prj does not, although it appears among the
            // design keys listed above.
            Assert.True(Masters().CheckCtrlRuleCaliber("C2Dept"));
            Assert.False(Masters().CheckCtrlRuleCaliber("C2Prj"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SqlCommand cmd = mTrans.NewCommand();
                // Setting a caliber group code on the C2B detail line lets the lookup by group
                // code find C2B.
                cmd.CommandText = "update BG_CtrlRulesDetail set cCaliberGroupCode=N'C2CG' where cID=N'c2000000-0000-0000-0000-00000000000b'";
                cmd.ExecuteNonQuery();
                Assert.Equal(new[] { "C2B" }, Masters().GetCtrlRulesMasterByCtrlCaliberGroupCode("C2CG").Select(m => m.ItemCode));

                // A master with no stamp and a new target group K3G is inserted as a second master
                // for C2A.
                Masters().Update(Of(new CtrlRulesMaster { ItemCode = "C2A", TargetGroup = "K3G", AverageFunction = 3, CaliberKey1 = "C2Dept" }));
                c2a.AverageFunction = 2;
                c2a.CaliberKey2 = "C2Prj";
                CtrlRulesMaster c2c = new CtrlRulesMaster { ItemCode = "C2C", TargetGroup = "K2G", AverageFunction = 1, CaliberKey1 = "C2Prj", StartCtrl = true };
                // One Update call takes both c2a, read earlier with its stamp, and the new c2c.
                Masters().Update(Of(c2a, c2c));
                Assert.Equal("2|C2Prj", Masters().GetCtrlRulesMaster("C2A", "K2G").AverageFunction + "|" + Masters().GetCtrlRulesMaster("C2A", "K2G").CaliberKey2);
                Assert.Equal("C2Prj|True", Masters().GetCtrlRulesMaster("C2C", "K2G").CaliberKey1 + "|" + Masters().GetCtrlRulesMaster("C2C", "K2G").StartCtrl);
                Assert.Equal("3|", Masters().GetCtrlRulesMaster("C2A", "K3G").AverageFunction + "|" + Masters().GetCtrlRulesMaster("C2A", "K3G").CaliberKey2);

                Assert.Equal("true", Masters().StartCtrlUpdate("C2C", "K2G", "True", Masters().GetCtrlRulesMaster("C2C", "K2G").Stamp));
                // c2c was saved with StartCtrl true; after StartCtrlUpdate returns true it reads
                // false.
                Assert.False(Masters().GetCtrlRulesMaster("C2C", "K2G").StartCtrl);

                Masters().Delete("C2C", "K2G", Masters().GetCtrlRulesMaster("C2C", "K2G").Stamp, false);
                Assert.False(Masters().Contains("C2C", "K2G"));
            });
            // The rollback restored the seeded average function 1 that c2a was changed from.
            Assert.Equal(1, Masters().GetCtrlRulesMaster("C2A", "K2G").AverageFunction);

            // A rule saved as new that is there already, a stale stamp, and a rule gone since it was read.
            AppException insert = Assert.Throws<AppException>(() => Masters().Update(Of(new CtrlRulesMaster { ItemCode = "C2A", TargetGroup = "K2G" })));
            Assert.Equal("System.Err.Insert", insert.Message);
            c2a.Stamp = "0.0001";
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => Masters().Update(Of(c2a))).Message);
            // Unlike Update's AppException, Delete reports this case with a plain Exception
            // carrying a message.
            Assert.Equal("该条控制记录已经被别人修改，请刷新界面后重试！", Assert.Throws<Exception>(() => Masters().Delete("C2C", "K2G", "0.0001", false)).Message);
        }

        [Fact]
        public void ArchiveMappingsAreReadSavedCheckedAndDeleted()
        {
            CtrlContradistinguish_MasterAccess maps = new CtrlContradistinguish_MasterAccess(mLogin, mTrans);
            CtrlContradistinguish_MasterCollection all = maps.GetCtrlContradistinguish_Masters("C2AC");
            // Mappings come back sorted by control archive key; after the update, item lands
            // between department and project.
            Assert.Equal(new[] { "department>C2Dept", "project>C2Prj" }, all.Select(m => m.CtrlArchiveKey + ">" + m.BudgetArchiveKey));
            Assert.Equal("C2Dept", maps.GetCtrlContradistinguish_Master("C2AC", "department").BudgetArchiveKey);
            Assert.Null(maps.GetCtrlContradistinguish_Master("C2AC", "person"));
            // Finds the mapping by its budget archive key, with an empty second argument.
            Assert.Equal("department", maps.GetCtrlContradistinguish_MasterBudget("C2AC", "", "C2Dept").CtrlArchiveKey);
            Assert.True(maps.Contains("C2AC", "project"));
            Assert.False(maps.Contains("A1", "project"));
            // True because D1 is in use, even though D9 is not. GetErrorMessage then names D1, so
            // it must be called after this check.
            Assert.True(maps.IsArchiveItemsUsed("C2Dept", new ArrayList { "D9", "D1" }));
            Assert.Equal("编码为<D1>档案被档案对照使用！", maps.GetErrorMessage());
            Assert.False(maps.IsArchiveItemsUsed("C2Dept", new ArrayList { "D2" }));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The collection is indexed by account and control archive key joined with #.
                CtrlContradistinguish_Master project = all["C2AC#project"];
                project.BudgetArchiveKey = "C2Per";
                CtrlContradistinguish_MasterCollection changes = new CtrlContradistinguish_MasterCollection();
                changes.Add(project);
                changes.Add(new CtrlContradistinguish_Master { AccountID = "C2AC", CtrlArchiveKey = "item", BudgetArchiveKey = "C2Item" });
                // One Update call changes the project mapping and inserts the item mapping.
                maps.Update(changes);
                Assert.Equal(new[] { "department>C2Dept", "item>C2Item", "project>C2Per" }, maps.GetCtrlContradistinguish_Masters("C2AC").Select(m => m.CtrlArchiveKey + ">" + m.BudgetArchiveKey));

                maps.Delete("C2AC", "item");
                Assert.False(maps.Contains("C2AC", "item"));
            });
            Assert.Equal("C2Prj", maps.GetCtrlContradistinguish_Master("C2AC", "project").BudgetArchiveKey);

            // A budget archive mapped twice, one that a rule controls by, a missing mapping, a stale stamp.
            CtrlContradistinguish_MasterCollection twice = new CtrlContradistinguish_MasterCollection();
            twice.Add(new CtrlContradistinguish_Master { AccountID = "C2AC", CtrlArchiveKey = "person", BudgetArchiveKey = "C2Dept" });
            // C2Dept is already the budget archive of the department mapping, so a second control
            // archive may not map to it.
            Assert.Equal("已经有控制档案与此预算档案形成对照", Assert.Throws<Exception>(() => maps.Update(twice)).Message);
            // The department mapping cannot be deleted because a rule controls by C2Dept.
            Assert.Equal("档案对照中的预算档案在控制规则中已被引用", Assert.Throws<Exception>(() => maps.Delete("C2AC", "department")).Message);
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => maps.Delete("C2AC", "person")).Message);
            CtrlContradistinguish_MasterCollection stale = new CtrlContradistinguish_MasterCollection();
            stale.Add(new CtrlContradistinguish_Master { AccountID = "C2AC", CtrlArchiveKey = "project", BudgetArchiveKey = "C2Prj", Stamp = "0.0001" });
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => maps.Update(stale)).Message);
        }

        /// <summary>
        /// Every line gets ID 1 and control direction 1; only the item, subject and caliber types
        /// and codes vary.
        /// </summary>
        private static SubjectContradistinguish Line(string item, string subject, string type1, string code1, string type2 = "", string code2 = "")
        {
            return new SubjectContradistinguish { ID = "1", AccountID = "C2AC", ItemCode = item, SubjectCode = subject, CaliberType1 = type1, CaliberCode1 = code1, CaliberType2 = type2, CaliberCode2 = code2, CtrlDirection = "1" };
        }

        [Fact]
        public void SubjectMappingsAreCheckedAgainstTheControlledSubjectsAuxiliaryItems()
        {
            // Both message prefixes name the server and database stored by ConnectControlAccount.
            const string second = "(第二种对应方式出错)在c2srv服务器UFDATA_902_2024账套的科目对照中，科目编码为";
            const string third = "(第三种对应方式出错)在c2srv服务器的UFDATA_902_2024账套的科目对照中的科目编码为";
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                ConnectControlAccount();
                // An account that is not in BG_CtrlAccount cannot be logged into, which is
                // reported as a message.
                Assert.Equal("无法登录控制账套，科目对照中的信息有错误！", Add().CheckCtrlRuleConstitute("C2XX", Line("C2C", "660101", "", ""), false));
                // A line with no caliber types passes.
                Assert.Equal("True", Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660101", "", ""), false));
                // Every type with a code: no type may be an auxiliary item of the subject, and every type must be mapped.
                Assert.Equal("True", Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660102", "C2Dept", "D1"), false));
                // Together with the line before, this shows C2Dept is an auxiliary item of 660101
                // but not of 660102.
                Assert.Equal(third + "660101的科目对照，预算项目有控制口径，每个控制口径类型都设置了明细值；对应科目不能以控制口径类型作为辅助核算项！",
                    Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660101", "C2Dept", "D1"), false));
                // C2Per has no archive mapping (only C2Dept and C2Prj are mapped), so the mapping
                // is incomplete; with the last argument true the same line passes.
                Assert.Equal(third + "660101的科目对照在档案对照中口径类型对照不完整！", Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660101", "C2Per", "X1"), false));
                Assert.Equal("True", Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660101", "C2Per", "X1"), true));
                // A type without a code must be an auxiliary item of the subject, one with a code must not.
                Assert.Equal("True", Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660101", "C2Dept", ""), false));
                // This failure returns the bare string False rather than a message.
                Assert.Equal("False", Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660102", "C2Dept", ""), false));
                Assert.Equal(second + "660101的科目对照，没有设置明细值的控制口径类型必须是科目辅助核算的子集！", Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660101", "C2Prj", ""), false));
                // The coded C2Prj is refused as an auxiliary item of 660103, while the uncoded
                // C2Dept raises no complaint.
                Assert.Equal(second + "660103的科目对照，设置了明细值的控制口径类型不能作为对应科目的辅助核算项！", Add().CheckCtrlRuleConstitute("C2AC", Line("C2C", "660103", "C2Dept", "", "C2Prj", "P1"), false));
            });
        }

        [Fact]
        public void ARuleIsCheckedAgainstItsFactsMappingsAndLinesBeforeItIsSaved()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // A mapping's codes must be among the rule's facts; a subject (or one above or below it) maps to one item.
                ConnectControlAccount();
                // D2 is accepted for C2A's facts and D3 is refused with the message below.
                Add().CheckRelativeClass(Line("C2A", "660101", "C2Dept", "D2"), "K2G");
                Assert.Equal("在控制帐套：c2srv-UFDATA_902_2024中的第1行科目对照所选的控制口径明细不是相对末级！",
                    Assert.Throws<Exception>(() => Add().CheckRelativeClass(Line("C2A", "660101", "C2Dept", "D3"), "K2G")).Message);
                Add().CheckSubjectCode("C2AC", Masters().GetCtrlRulesMaster("C2A", "K2G"), Line("C2A", "6601", "", ""));
                // 6601 stands above the 6601xx subjects and is already mapped to C2A, so mapping
                // it to C2B is refused.
                Assert.Equal("在控制帐套：c2srv中的第1行科目对照所选的科目或者其上级、下级科目已经和“C2A”预算项目进行了对照！",
                    Assert.Throws<Exception>(() => Add().CheckSubjectCode("C2AC", Masters().GetCtrlRulesMaster("C2B", "K2G"), Line("C2B", "6601", "", ""))).Message);
            });

            // The caliber keys of a rule with subject mappings stay as they are.
            CtrlRulesMaster c2a = Masters().GetCtrlRulesMaster("C2A", "K2G");
            Assert.Equal("true", Add().CheckCtrlRulesMaster(c2a));
            c2a.CaliberKey1 = "C2Prj";
            // Changing a caliber key of a rule that has subject mappings is refused, and the
            // refusal is returned, not thrown.
            Assert.Equal("保存失败！当前控制规则已经存在科目对照，请先删除相关的科目对照后再进行更改！", Add().CheckCtrlRulesMaster(c2a));
            Assert.Equal("true", Add().CheckCtrlRulesMaster(Masters().GetCtrlRulesMaster("C2B", "K2G")));

            // The smallest period of the lines; a rule without lines has none.
            CtrlRulePara para = Add().GetCtrlRulePara("C2A", "K2G");
            // With no third design key, both the key list and the name list end in an empty field.
            Assert.Equal("C2Dept|C2Dept,C2Prj,|C2部门,C2项目,", para.CaliberKey1 + "|" + para.DesignCaliberKey1 + "," + para.DesignCaliberKey2 + "," + para.DesignCaliberKey3 + "|" + para.DesignCaliberKey1Name + "," + para.DesignCaliberKey2Name + "," + para.DesignCaliberKey3Name);
            para.CtrlRulesDetail.Add(new CtrlRulesDetail { ID = para.ID, SequenceNum = 2, Period = 2 });
            // The result is a string: the smallest period among the loaded lines and the added
            // period 2.
            Assert.Equal("0", Add().GetSmallerPeriod(para.CtrlRulesDetail));
            Assert.Null(Add().GetCtrlRulePara("C2C", "K2G"));
            // An empty detail collection throws rather than returning a value.
            Assert.Equal("控制参数明细项不能为空！", Assert.Throws<Exception>(() => Add().GetSmallerPeriod(new CtrlRulesDetailCollection())).Message);

            // A started rule is not changed; mappings that fit no way, or map a subject twice, undo the whole save.
            Assert.Equal("该项目对应的控制规则已经启动，您无法修改该条控制规则！", Add().Update(Rule("C2B", ""), Packets(), false));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                ConnectControlAccount();
                // The same line made CheckCtrlRuleConstitute return False above; here Update turns
                // it into a message about the account.
                Assert.Equal("在c2srv服务器UFDATA_902_2024账套中的科目对照不符合要求！", Add().Update(Rule("C2C", "C2Dept", 0), Packets(Line("C2C", "660102", "C2Dept", "")), false));
            });
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                ConnectControlAccount();
                AppException twice = Assert.Throws<AppException>(() => Add().Update(Rule("C2C", "C2Dept", 0), Packets(Line("C2C", "660102", "C2Dept", "D1"), Line("C2D", "660102", "C2Dept", "D2")), false));
                // The same subject 660102 mapped to C2C and C2D throws with code 9999.
                Assert.Equal("在科目对照中，同一科目不能对照多个预算项目，请检查|9999", twice.Message + "|" + twice.Code);
            });
            Assert.False(Masters().Contains("C2C", "K2G"));
        }

        private string[] FactsOf(string item)
        {
            // Sorted into an array so the tests can use Contains and compare whole sets.
            return Facts().GetCtrlFactDatass(item, "K2G").Select(Describe).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void SavingARulesFactsKeepsTheFiguresOfTheCalibersItKeepsAndRebuildsTheRest()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // A new combination on the input form gets rows of its own; the stored ones keep their figures.
                SqlCommand cmd = mTrans.NewCommand();
                // Adds the new input combination D3/P1 on form C2F, within the transaction.
                cmd.CommandText = "insert into BG_FormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2, cCaliberCode3, bInput) values (N'C2F', N'D3', N'P1', N'', 1)";
                cmd.ExecuteNonQuery();
                CtrlRulesMaster c2a = Masters().GetCtrlRulesMaster("C2A", "K2G");
                Add().SaveCtrlFactDatas(c2a, "0");
                // The eight seeded rows for D1 and D2 plus four new ones for D3 make 12 rows. The
                // seeded figures stay, and the D3 rows start at zero.
                Assert.Equal(12, FactsOf("C2A").Length);
                Assert.Contains("12200K2G|C2Dept:D1|0|10,0", FactsOf("C2A"));
                Assert.Contains("12300K2G|C2Dept:D2|0|5,0", FactsOf("C2A"));
                Assert.Contains("12300K2G|C2Dept:D3|0|0,0", FactsOf("C2A"));

                // Fewer keys sum the figures over the keys dropped; quarters take the sum of their months
                // (amounts so far) or their last month (amounts of the period).
                c2a.CaliberKey1 = "";
                // With period 1 larger than the stored 0 and only a key removed, the figures are
                // summed rather than rebuilt.
                Add().SaveCtrlFactDatas(c2a, "1");
                Assert.Equal(new[] { "12100K2G|:|1|0,0", "12200K2G|:|1|60,0", "12300K2G|:|1|3,0", "12400K2G|:|1|0,0" }, FactsOf("C2A"));

                // A key added, or a period smaller than the stored one, rebuilds the facts from the input form.
                c2a.CaliberKey1 = "C2Prj";
                Add().SaveCtrlFactDatas(c2a, "1");
                Assert.Equal(new[] { "12100K2G|C2Prj:P1|1|0,0", "12100K2G|C2Prj:P2|1|0,0", "12200K2G|C2Prj:P1|1|0,0", "12200K2G|C2Prj:P2|1|0,0",
                    "12300K2G|C2Prj:P1|1|0,0", "12300K2G|C2Prj:P2|1|0,0", "12400K2G|C2Prj:P1|1|0,0", "12400K2G|C2Prj:P2|1|0,0" }, FactsOf("C2A"));
                Add().SaveCtrlFactDatas(Masters().GetCtrlRulesMaster("C2B", "K2G"), "0");
                // C2B, which has no keys, ends with one zero row per target.
                Assert.Equal(new[] { "12100K2G|:|0|0,0", "12200K2G|:|0|0,0", "12300K2G|:|0|0,0", "12400K2G|:|0|0,0" }, FactsOf("C2B"));
            });
            // Read by id after the rollback, this seeded fact row keeps its figures 40 and 60.
            Assert.Equal("12300K2G|:|1|40,60", Describe(Facts().GetCtrlFactDatas("C2-B3")));
        }
    }
}
