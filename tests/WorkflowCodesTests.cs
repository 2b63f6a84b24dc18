/*
 * Checks the workflow code tables through their access classes: rights, conditions, keywords,
 * objects and entries, each read, saved and deleted against seeded rows. Every fact builds its
 * access objects on the login and transaction taken in the constructor, asserts the seeded reads
 * first, and most facts then run their writes through Rolled. Each table's describe lambda
 * flattens a record into a pipe-joined string, so a whole list is compared in one assertion. The
 * refusal facts compare AppException messages such as System.Err.Insert, System.Err.Update,
 * System.Err.CodeRule, System.Err.NotParentCode, System.Err.HasChild and System.Err.Delete.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Workflow rights, conditions, keywords, objects and entries (data_workflow2.sql); writes are rolled back.</summary>
    public class WorkflowCodesTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Login taken from the shared fixture; every access object in a fact is built on it
        /// together with mTrans.
        /// </summary>
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;

        public WorkflowCodesTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            // xUnit builds a new instance of the class for each fact, so each fact gets its own
            // transaction from NewTransaction while the StandIn fixture is shared.
            mTrans = standIn.NewTransaction(mLogin);
        }

        private void Rolled(Action job)
        {
            // Runs the job on this fact's transaction through StandIn.InRolledBackTransaction;
            // asserts inside the job see its writes.
            StandIn.InRolledBackTransaction(mTrans, job);
        }

        private static string Refused(Action job)
        {
            // Assert.Throws matches AppException exactly, not a derived type, and the message is
            // returned so a fact can compare the error key.
            return Assert.Throws<AppException>(job).Message;
        }

        private static WF_Entity NewEntity(string id, string task, string dataKey, string act, string user)
        {
            // Key1 is Version with Code1 V02, and the other three key/code pairs are empty
            // strings, so a new entry reads back through describe as Version=V02,=.
            return new WF_Entity { PKID = id, TaskID = task, DataKey = dataKey, CurActPKID = act, CurUserID = user, Key1 = "Version", Code1 = "V02", Key2 = "", Code2 = "", Key3 = "", Code3 = "", Key4 = "", Code4 = "" };
        }

        [Fact]
        public void RightsAreReadInListOrderSavedAndDeleted()
        {
            WF_AuthAccess access = new WF_AuthAccess(mLogin, mTrans);
            // Fields in order: AuthID, AuthName, SupAuthID, Order, Digit, EndGrade.
            Func<WF_Auth, string> describe = a => a.AuthID + "|" + a.AuthName + "|" + a.SupAuthID + "|" + a.Order + "|" + a.Digit + "|" + a.EndGrade;
            WF_AuthCollection all = access.GetWF_Auths();
            // The list comes in Order (1, 2, 3), which puts BG0101 before its parent BG01; the
            // root BG has an empty SupAuthID, and each Digit equals its code's length (2, 6, 4).
            Assert.Equal(new[] { "BG|预算||1|2|False", "BG0101|审核|BG01|2|6|True", "BG01|审批|BG|3|4|False" }, all.Select(describe));
            Assert.Null(access.GetWF_Auth("ZZ"));
            // BG01 has a child because BG0101 extends it; the leaf BG0101 has none.
            Assert.True(access.Contains("BG01") && access.IsHasChild("BG01"));
            Assert.False(access.Contains("ZZ") || access.IsHasChild("BG0101"));

            Rolled(() =>
            {
                // One Update call takes both an edited stored right and a new one; the reads
                // afterwards show BG01 updated and BG0102 inserted.
                WF_Auth bg01 = all["BG01"];
                bg01.AuthName = "Approve";
                access.Update(new WF_AuthCollection { bg01, new WF_Auth { AuthID = "BG0102", AuthName = "Print", SupAuthID = "BG01", Order = 4, Digit = 6, EndGrade = true } });
                Assert.Equal("BG01|Approve|BG|3|4|False", describe(access.GetWF_Auth("BG01")));
                // BG0102 has Order 4, the highest, so it comes last.
                Assert.Equal("BG0102|Print|BG01|4|6|True", describe(access.GetWF_Auths().Last()));
                access.Delete("BG0102");
                Assert.False(access.Contains("BG0102"));
            });
        }

        [Fact]
        public void RightsSavesAndDeletesKeepTheCodingRuleTheStampsAndTheGrades()
        {
            WF_AuthAccess access = new WF_AuthAccess(mLogin, mTrans);
            WF_Auth bg = access.GetWF_Auth("BG");
            // BG01 is stored, so a stampless BG01 is refused as a duplicate insert.
            Assert.Equal("System.Err.Insert", Refused(() => access.Update(new WF_AuthCollection { new WF_Auth { AuthID = "BG01", AuthName = "x" } })));
            // A stamp that no longer matches the stored row is refused on update.
            bg.Stamp = "0.0001";
            Assert.Equal("System.Err.Update", Refused(() => access.Update(new WF_AuthCollection { bg })));
            // BG1 has three characters while the stored codes have 2, 4 and 6, so it breaks the
            // coding rule.
            Assert.Equal("System.Err.CodeRule", Refused(() => access.Update(new WF_AuthCollection { new WF_Auth { AuthID = "BG1", AuthName = "x" } })));
            // RG01 fits the rule, but no RG parent is stored.
            Assert.Equal("System.Err.NotParentCode", Refused(() => access.Update(new WF_AuthCollection { new WF_Auth { AuthID = "RG01", AuthName = "x" } })));
            // BG still has BG01 under it.
            Assert.Equal("System.Err.HasChild", Refused(() => access.Delete("BG")));
            // ZZ is not stored, so nothing is deleted and the delete is refused.
            Assert.Equal("System.Err.Delete", Refused(() => access.Delete("ZZ")));
            Rolled(() =>
            {
                // A stamped right that is no longer stored is written again.
                access.Update(new WF_AuthCollection { new WF_Auth { AuthID = "RG", AuthName = "调整", SupAuthID = "", Stamp = "0.0009" } });
                Assert.Equal("调整", access.GetWF_Auth("RG").AuthName);
            });
        }

        [Fact]
        public void ConditionsAreReadByNameSavedWithoutParametersAndDeleted()
        {
            WF_ConditionAccess access = new WF_ConditionAccess(mLogin, mTrans);
            // ClassName and Method are joined with a dot, followed by Parameter and Show.
            Func<WF_Condition, string> describe = c => c.ConditionID + "|" + c.ConditionName + "|" + c.ClassName + "." + c.Method + "|" + c.Parameter + "|" + c.Show;
            WF_ConditionCollection all = access.GetWF_Conditions();
            // Conditions come by ConditionName (Account, Amount, Big amount), not by ID; C101 is
            // stored with no parameter and Show false.
            Assert.Equal(new[] { "C2|Account|Budget.Rules.Organ.IsOrgan||True", "C1|Amount|Budget.Rules.Amount.Over|1000|True", "C101|Big amount|Budget.Rules.Amount.Over||False" }, all.Select(describe));
            // AssemblyName is read even though describe leaves it out.
            Assert.Equal("Budget.Rules", access.GetWF_Condition("C101").AssemblyName);
            Assert.Null(access.GetWF_Condition("C9"));
            // C1 has C101 beneath it; C101 has nothing beneath it.
            Assert.True(access.Contains("C2") && access.IsHasChild("C1"));
            Assert.False(access.Contains("C9") || access.IsHasChild("C101"));

            Rolled(() =>
            {
                WF_Condition c1 = all["C1"];
                c1.Method = "Under";
                c1.Parameter = "5";
                // One call updates C1 and inserts C102, the latter given Parameter 7 and Show
                // false.
                access.Update(new WF_ConditionCollection { c1, new WF_Condition { ConditionID = "C102", ConditionName = "Small", AssemblyName = "A", ClassName = "B", Method = "M", Parameter = "7", Show = false } });
                // Parameters and the shown flag are not written: a new condition is shown, with none.
                Assert.Equal("C1|Amount|Budget.Rules.Amount.Under|1000|True", describe(access.GetWF_Condition("C1")));
                // The AssemblyName A is not part of describe, so only B.M shows.
                Assert.Equal("C102|Small|B.M||True", describe(access.GetWF_Condition("C102")));
                // C102 is a leaf, so its delete goes through.
                access.Delete("C102");
                Assert.False(access.Contains("C102"));
            });
        }

        [Fact]
        public void ConditionKeywordAndObjectSavesAndDeletesKeepTheirRules()
        {
            // Nothing here is written, so no Rolled is needed; each table is refused on a changed
            // stamp, a duplicate insert, a missing parent, a code off the rule, a parent delete
            // and an unknown delete.
            WF_ConditionAccess conditions = new WF_ConditionAccess(mLogin, mTrans);
            WF_KeywordAccess keywords = new WF_KeywordAccess(mLogin, mTrans);
            WF_ObjectAccess objects = new WF_ObjectAccess(mLogin, mTrans);
            WF_Condition c2 = conditions.GetWF_Condition("C2");
            c2.Stamp = "0.0001";
            Assert.Equal("System.Err.Update", Refused(() => conditions.Update(new WF_ConditionCollection { c2 })));
            // C1 is stored, so the whole collection is refused even though C3 is new.
            Assert.Equal("System.Err.Insert", Refused(() => conditions.Update(new WF_ConditionCollection { new WF_Condition { ConditionID = "C1" }, new WF_Condition { ConditionID = "C3" } })));
            // C301 would sit under C3, which is not stored.
            Assert.Equal("System.Err.NotParentCode", Refused(() => conditions.Update(new WF_ConditionCollection { new WF_Condition { ConditionID = "C301" } })));
            // C has one character, shorter than the two-character top codes C1 and C2.
            Assert.Equal("System.Err.CodeRule", Refused(() => conditions.Update(new WF_ConditionCollection { new WF_Condition { ConditionID = "C" } })));
            // C1 has C101 beneath it.
            Assert.Equal("System.Err.HasChild", Refused(() => conditions.Delete("C1")));
            Assert.Equal("System.Err.Delete", Refused(() => conditions.Delete("C9")));

            WF_Keyword organ = keywords.GetWF_Keyword("Organ");
            organ.Stamp = "0.0001";
            Assert.Equal("System.Err.Update", Refused(() => keywords.Update(new WF_KeywordCollection { organ })));
            // Items is stored, so a stampless Items is a duplicate insert.
            Assert.Equal("System.Err.Insert", Refused(() => keywords.Update(new WF_KeywordCollection { new WF_Keyword { Key = "Items" } })));
            // Forms01 needs a Forms parent, and Forms is not stored.
            Assert.Equal("System.Err.NotParentCode", Refused(() => keywords.Update(new WF_KeywordCollection { new WF_Keyword { Key = "Forms01" } })));
            // Form has four characters, while the top keys Items and Organ have five.
            Assert.Equal("System.Err.CodeRule", Refused(() => keywords.Update(new WF_KeywordCollection { new WF_Keyword { Key = "Form" } })));
            // Organ has Organ01 beneath it.
            Assert.Equal("System.Err.HasChild", Refused(() => keywords.Delete("Organ")));
            Assert.Equal("System.Err.Delete", Refused(() => keywords.Delete("Forms")));

            WF_Object bg = objects.GetWF_Object("BG");
            bg.Stamp = "0.0001";
            Assert.Equal("System.Err.Update", Refused(() => objects.Update(new WF_ObjectCollection { bg })));
            // RG is a stored object, so a new RG is a duplicate.
            Assert.Equal("System.Err.Insert", Refused(() => objects.Update(new WF_ObjectCollection { new WF_Object { ObjID = "RG", ObjName = "x" } })));
            // XX01 needs an XX parent, which is not stored.
            Assert.Equal("System.Err.NotParentCode", Refused(() => objects.Update(new WF_ObjectCollection { new WF_Object { ObjID = "XX01", ObjName = "x" } })));
            // X has one character, shorter than the two-character top codes BG and RG.
            Assert.Equal("System.Err.CodeRule", Refused(() => objects.Update(new WF_ObjectCollection { new WF_Object { ObjID = "X", ObjName = "x" } })));
            Assert.Equal("System.Err.Delete", Refused(() => objects.Delete("XX")));
            // After all these refusals BG still holds its seeded name.
            Assert.Equal("预算", objects.GetWF_Object("BG").ObjName);
        }

        [Fact]
        public void KeywordsAreReadSavedAndDeleted()
        {
            WF_KeywordAccess access = new WF_KeywordAccess(mLogin, mTrans);
            // Key, Name, then Table.CodeField.NameField and IsDynamicCreate.
            Func<WF_Keyword, string> describe = k => k.Key + "|" + k.Name + "|" + k.Table + "." + k.CodeField + "." + k.NameField + "|" + k.IsDynamicCreate;
            WF_KeywordCollection all = access.GetWF_Keywords();
            // Keywords come sorted by Key; only Organ01 is dynamic.
            Assert.Equal(new[] { "Items|项目|BG_Item.cItemCode.cItemName|False", "Organ|部门|BG_Organ.cOrganCode.cOrganName|False", "Organ01|分厂|BG_Organ.cOrganCode.cOrganName|True" }, all.Select(describe));
            Assert.Equal("Organ01|分厂|BG_Organ.cOrganCode.cOrganName|True", describe(access.GetWF_Keyword("Organ01")));
            Assert.Null(access.GetWF_Keyword("Forms"));
            // Organ has Organ01 beneath it; Items has no child.
            Assert.True(access.Contains("Items") && access.IsHasChild("Organ"));
            Assert.False(access.Contains("Forms") || access.IsHasChild("Items"));

            Rolled(() =>
            {
                WF_Keyword items = access.GetWF_Keyword("Items");
                items.Name = "科目";
                // Items is saved in its own Update call before Forms is inserted in another.
                access.Update(new WF_KeywordCollection { items });
                access.Update(new WF_KeywordCollection { new WF_Keyword { Key = "Forms", Name = "表单", Table = "BG_Form", CodeField = "cFormCode", NameField = "cFormName", IsDynamicCreate = true } });
                Assert.Equal("Items|科目|BG_Item.cItemCode.cItemName|False", describe(access.GetWF_Keyword("Items")));
                // The dynamic flag is not written: a new keyword is not dynamic.
                Assert.Equal("Forms|表单|BG_Form.cFormCode.cFormName|False", describe(access.GetWF_Keyword("Forms")));
                // Organ01 is a leaf, so the delete goes through; the list then reads Forms, Items,
                // Organ, by key.
                access.Delete("Organ01");
                Assert.Equal(new[] { "Forms", "Items", "Organ" }, access.GetWF_Keywords().Select(k => k.Key));
            });
        }

        [Fact]
        public void ObjectsAreReadWithTheirRightsAndKeysSavedAndDeleted()
        {
            WF_ObjectAccess access = new WF_ObjectAccess(mLogin, mTrans);
            // Auths.Count and the comma-joined Keys come loaded with each object.
            Func<WF_Object, string> describe = o => o.ObjID + "|" + o.ObjName + "|" + o.CreateMode + "|" + o.BStart + "|" + o.Auths.Count + "|" + string.Join(",", o.Keys.Select(k => k.Key));
            WF_ObjectCollection all = access.GetWF_Objects();
            // BG keeps its keys in the order Version, Organ, which is not alphabetical; BG01 has
            // no rights or keys, so its count is 0 and its key list empty.
            Assert.Equal(new[] { "BG|预算|1|True|2|Version,Organ", "BG01|编制|0|False|0|", "RG|调整|2|False|1|Regulate" }, all.Select(describe));
            // The rights are sorted here because their read order is not asserted.
            Assert.Equal(new[] { "BG0101", "BG0102" }, access.GetWF_Object("BG").Auths.Select(a => a.AuthID).OrderBy(a => a));
            Assert.Null(access.GetWF_Object("XX"));
            Assert.True(access.Contains("BG01"));
            Assert.False(access.Contains("XX"));

            Rolled(() =>
            {
                WF_Object rg = all["RG"];
                rg.ObjName = "Adjust";
                rg.BStart = true;
                // The edited RG keeps its right and its Regulate key, and the new RG01 starts with
                // BStart false and no rights or keys.
                access.Update(new WF_ObjectCollection { rg, new WF_Object { ObjID = "RG01", ObjName = "Bill", CreateMode = 3 } });
                Assert.Equal("RG|Adjust|2|True|1|Regulate", describe(access.GetWF_Object("RG")));
                Assert.Equal("RG01|Bill|3|False|0|", describe(access.GetWF_Object("RG01")));
                access.Delete("RG01");
                Assert.False(access.Contains("RG01"));
            });
        }

        [Fact]
        public void EntriesAreReadByKeyActivityAndUserSavedMovedInAndDeleted()
        {
            WF_EntityAccess access = new WF_EntityAccess(mLogin, mTrans);
            // DataKey may itself hold pipes, such as V01|01|F1, so the joined strings of E01 and
            // E0101 carry more fields than that of E02.
            Func<WF_Entity, string> describe = e => e.PKID + "|" + e.TaskID + "|" + e.DataKey + "|" + e.IsJoin + "|" + e.CurActPKID + "/" + e.CurUserID + "|" + e.SrcActPKID + "/" + e.SrcUserID
                + "|" + e.Key1 + "=" + e.Code1 + "," + e.Key4 + "=" + e.Code4 + "|" + e.State;
            // Only entries starting with E0 are compared; E0101 came from A01 by bob and stands at
            // A0101 with carl, IsJoin true and State 2.
            Assert.Equal(new[] { "E01|T1|V01|01|F1|False|A01/ann|/|Version=V01,=|1", "E0101|T1|V01|02|F1|True|A0101/carl|A01/bob|Version=V01,=|2", "E02|T2|R001|False|A02/ann|/|=,Regulate=R001|0" },
                access.GetWF_Entitys().Where(e => e.PKID.StartsWith("E0")).Select(describe));
            Assert.Equal("V01|02|F1", access.GetWF_Entity("E0101").DataKey);
            Assert.Null(access.GetWF_Entity("E99"));
            // Only E01 stands at A01; E0101 only came from it.
            Assert.Equal(new[] { "E01" }, access.GetWF_EntitysInActivity("A01").Select(e => e.PKID));
            // ann is the current user of E01 and E02, and dave of none.
            Assert.Equal(new[] { "E01", "E02" }, access.GetEntityDataByUser("ann").Select(e => e.PKID).OrderBy(k => k));
            Assert.Empty(access.GetEntityDataByUser("dave"));
            // For ann, object BG and key Organ the result is the codes 01 and 02, as plain
            // objects.
            Assert.Equal(new object[] { "01", "02" }, access.GetEntityDataByUser("ann", "BG", "Organ").ToArray());
            Assert.True(access.Contains("E02") && access.IsHasChild("E01"));
            Assert.False(access.Contains("E99") || access.IsHasChild("E02"));

            // The definition an entry's current user has at its current activity.
            WF_ActivityDefineAccess defines = new WF_ActivityDefineAccess(mLogin, mTrans);
            // V01/01/F1 for ann gives D01, Regulate R001 gives D03, and bob has no definition for
            // the first.
            Assert.Equal("D01", defines.GetWF_ActivityDefine(new WF_EntityData { Version = "V01", Organ = "01", Form = "F1" }, "ann").PKID);
            Assert.Equal("D03", defines.GetWF_ActivityDefine(new WF_EntityData { Regulate = "R001" }, "ann").PKID);
            Assert.Null(defines.GetWF_ActivityDefine(new WF_EntityData { Version = "V01", Organ = "01", Form = "F1" }, "bob"));

            Rolled(() =>
            {
                WF_Entity e01 = access.GetWF_Entity("E01");
                e01.CurActPKID = "";
                e01.State = 3;
                // With the second argument false, E01 is updated and E03 inserted under the IDs
                // given.
                access.Update(new WF_EntityCollection { e01, NewEntity("E03", "T2", "R002", "A02", "bob") }, false);
                // E01 now has no current activity, which is why DeleteAll below leaves it.
                Assert.Equal("E01|T1|V01|01|F1|False|/|/|Version=V01,=|3", describe(access.GetWF_Entity("E01")));
                Assert.Equal("E03|T2|R002|False|A02/bob|/|Version=V02,=|0", describe(access.GetWF_Entity("E03")));

                // Moved in whole: an entry whose data key the task already has is skipped, the others get new keys.
                new WF_EntityAccess(mLogin, mTrans).Update(new WF_EntityCollection { NewEntity("X1", "T1", "V01|01|F1", "A01", "ann"), NewEntity("X2", "T1", "V02|01|F1", "A01", "ann") }, true);
                // The moved entry keeps its data key but not its given ID X2.
                WF_Entity moved = access.GetWF_Entitys().Single(e => e.DataKey == "V02|01|F1");
                Assert.Equal(36, moved.PKID.Length);
                // X1 shared E01's data key, so it was skipped: no other entry carries that key,
                // and the moved one stands at A01.
                Assert.Equal("A01|0", moved.CurActPKID + "|" + access.GetWF_Entitys().Count(e => e.DataKey == "V01|01|F1" && e.PKID != "E01"));
                // The same access object moves entries in whole after its own saves, and again after that.
                access.Update(new WF_EntityCollection { NewEntity("X3", "T1", "V03|01|F1", "A01", "ann") }, true);
                access.Update(new WF_EntityCollection { NewEntity("X4", "T1", "V04|01|F1", "A01", "ann") }, true);
                // X3 and X4 are stored under new 36-character keys, not under their given IDs.
                Assert.Equal(new[] { 36, 36 }, access.GetWF_Entitys().Where(e => e.DataKey == "V03|01|F1" || e.DataKey == "V04|01|F1").Select(e => e.PKID.Length));

                access.Delete("E03");
                Assert.False(access.Contains("E03"));
                // The entries standing at or coming from the task's activities go; E01 now stands at none.
                access.DeleteAll("T1");
                // Left are E01, standing at no activity since its update, and E02, which belongs
                // to T2.
                Assert.Equal(new[] { "E01", "E02" }, access.GetWF_Entitys().Select(e => e.PKID));
            });
        }

        [Fact]
        public void EntryChecksRunOnlyUnderACodingRule()
        {
            WF_EntityAccess access = new WF_EntityAccess(mLogin, mTrans);
            // Without a rule a new entry on a stored key is not refused first: the key breaks.
            Assert.Throws<SqlException>(() => access.Update(new WF_EntityCollection { NewEntity("E02", "T2", "R003", "A02", "ann") }, false));
            // Delete refusals do not wait for a rule: E01 still has E0101 under it, and E99 is
            // unknown.
            Assert.Equal("System.Err.HasChild", Refused(() => access.Delete("E01")));
            Assert.Equal("System.Err.Delete", Refused(() => access.Delete("E99")));
            // A refused save rolls back the whole transaction, so the rule is added and then removed.
            CodeRuleAccess rules = new CodeRuleAccess(mLogin, mTrans);
            // This rule row turns the entry save checks on; it is written on mTrans outside
            // Rolled, so finally must remove it.
            rules.Update(new CodeRuleCollection { new CodeRule { ObjectKey = "WF_Entity", ObjectName = "流程业务", Rule = "32" } });
            try
            {
                WF_Entity e02 = access.GetWF_Entity("E02");
                e02.Stamp = "0.0001";
                // Under the rule a changed stamp on E02 is refused.
                Assert.Equal("System.Err.Update", Refused(() => access.Update(new WF_EntityCollection { e02 }, false)));
                // The same stored-ID insert that broke the key without a rule is now refused
                // first.
                Assert.Equal("System.Err.Insert", Refused(() => access.Update(new WF_EntityCollection { NewEntity("E02", "T2", "R003", "A02", "ann") }, false)));
                // E0301 needs a stored E03, and none exists.
                Assert.Equal("System.Err.NotParentCode", Refused(() => access.Update(new WF_EntityCollection { NewEntity("E0301", "T2", "R003", "A02", "ann") }, false)));
                // E3 is refused by the coding rule.
                Assert.Equal("System.Err.CodeRule", Refused(() => access.Update(new WF_EntityCollection { NewEntity("E3", "T2", "R003", "A02", "ann") }, false)));
            }
            finally
            {
                // Removed in finally so the rule does not outlive this fact even if an assertion
                // fails.
                rules.Delete("WF_Entity");
            }
        }
    }
}
