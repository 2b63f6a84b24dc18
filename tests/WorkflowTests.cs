/*
 * Checks workflow tasks and the rows hung on them (activities with their actors, conditions and
 * definitions, menu keys, task keys, and object rights and keys) through their access classes
 * against seeded rows. Each fact takes a login and a transaction from the StandIn fixture, asserts
 * the seeded reads, and most run their writes through Rolled; the read after the first activity
 * fact shows the seed back. Update on a child collection replaces the rows of the owner ID the
 * collection carries, as the conditions of A01 and the rights of BG show. Refusals come back as
 * AppException, with a System.Err message or, for tasks, a text message and code 9999.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Workflow tasks, activities and objects (data_workflow.sql); writes are rolled back.</summary>
    public class WorkflowTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Login taken from the shared fixture; every access object in a fact is built on it
        /// together with mTrans.
        /// </summary>
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;

        public WorkflowTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            // xUnit builds a new instance for each fact, so each fact gets its own transaction
            // while the fixture is shared.
            mTrans = standIn.NewTransaction(mLogin);
        }

        private void Rolled(Action job)
        {
            // Runs the job on this fact's transaction through StandIn.InRolledBackTransaction.
            StandIn.InRolledBackTransaction(mTrans, job);
        }

        private static string[] Sorted(IEnumerable<string> items)
        {
            // Ordinal ordering, so expected arrays depend neither on the read order nor on the
            // culture.
            return items.OrderBy(i => i, StringComparer.Ordinal).ToArray();
        }

        private static WF_Activity NewActivity(string id, string task, params string[] actors)
        {
            // Builds an activity at ProIndex 3 with one actor row per user given, duplicates kept,
            // and empty condition and definition collections tied to the same ID.
            WF_Activity a = new WF_Activity { ActPKID = id, TaskID = task, ProIndex = 3, ProName = "复核" };
            a.Actors = new WF_ActivityActorCollection(id);
            foreach (string user in actors)
                a.Actors.Add(new WF_ActivityActor { ActPKID = id, UserID = user });
            a.Conditions = new WF_ActivityConditionCollection(id);
            a.Defines = new WF_ActivityDefineCollection(id);
            return a;
        }

        [Fact]
        public void ActivitiesAreSavedAndLoadedWithTheirActorsConditionsAndDefinitions()
        {
            WF_ActivityAccess access = new WF_ActivityAccess(mLogin, mTrans);
            WF_ActivityCollection t1 = access.GetWF_Activitys("T1");
            // T1's activities come in ProIndex order.
            Assert.Equal(new[] { "A01|T1|1|编制", "A0101|T1|2|审核" }, t1.Select(a => a.ActPKID + "|" + a.TaskID + "|" + a.ProIndex + "|" + a.ProName));
            WF_Activity a01 = t1["A01"];
            Assert.Equal(new[] { "ann", "bob" }, Sorted(a01.Actors.Select(x => x.UserID)));
            Assert.Equal(new[] { "C1", "C2" }, Sorted(a01.Conditions.Select(c => c.ConditionID)));
            // Each definition keeps the slot its keys were stored in: D0101 has Organ in Key1 and
            // Version in Key2.
            Assert.Equal(new[] { "D01|ann|Version=V01|Organ=01|W", "D0101|bob|Organ=02|Version=V01|R" },
                a01.Defines.Select(d => d.PKID + "|" + d.UserID + "|" + d.Key1 + "=" + d.Code1 + "|" + d.Key2 + "=" + d.Code2 + "|" + d.AuthString));
            // With no task given, all three stored activities come back.
            Assert.Equal(3, access.GetWF_Activitys().Count);
            Assert.Null(access.GetWF_Activity("A99"));

            Rolled(() =>
            {
                // The stamp read with A01 is kept to show that Update gives the row a new one.
                string stamp = a01.Stamp;
                a01.ProName = "Draft";
                // Removing bob leaves ann, and the save rewrites A01's actors from this
                // collection.
                a01.Actors.RemoveAt(1);
                WF_Activity a03 = NewActivity("A03", "T2", "dave");
                a03.Defines.Add(new WF_ActivityDefine { PKID = "D04", ActPKID = "A03", UserID = "dave", Key1 = "Regulate", Code1 = "R001" });
                // One call updates A01 with its child rows and inserts A03 with its actor and
                // definition.
                access.Update(new WF_ActivityCollection { a01, a03 });

                WF_Activity back = access.GetWF_Activity("A01");
                Assert.Equal("Draft", back.ProName);
                Assert.NotEqual(stamp, back.Stamp);
                Assert.Equal(new[] { "ann" }, back.Actors.Select(x => x.UserID));
                Assert.Equal(2, back.Conditions.Count);
                WF_Activity added = access.GetWF_Activity("A03");
                // A03's definition comes back with an empty Key2 where none was set.
                Assert.Equal("T2|dave|D04|Regulate=R001|", added.TaskID + "|" + added.Actors.Single().UserID + "|" + added.Defines.Single().PKID
                    + "|" + added.Defines[0].Key1 + "=" + added.Defines[0].Code1 + "|" + added.Defines[0].Key2);
                // A01 still has A0101 under it after the save.
                Assert.True(access.IsHasChild("A01"));
                Assert.False(access.IsHasChild("A0101"));
                access.Delete("A03");
                Assert.False(access.Contains("A03"));
            });
            // Outside Rolled the seeded name is back.
            Assert.Equal("编制", access.GetWF_Activity("A01").ProName);
        }

        [Fact]
        public void ActivityUpdateRefusesDuplicatesAndStaleStampsAndUndoesEverythingWhenAPartFails()
        {
            WF_ActivityAccess access = new WF_ActivityAccess(mLogin, mTrans);
            WF_Activity a01 = access.GetWF_Activity("A01");
            // A02 is stored, so a stampless A02 is a duplicate insert.
            Assert.Equal("System.Err.Insert", Assert.Throws<AppException>(() => access.Update(new WF_ActivityCollection { NewActivity("A02", "T2") })).Message);
            a01.Stamp = "0.0001";
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => access.Update(new WF_ActivityCollection { a01 })).Message);
            // The second actor row breaks the actors' key: the activity written before it goes too.
            Assert.Throws<SqlException>(() => access.Update(new WF_ActivityCollection { NewActivity("A04", "T1", "dave", "dave") }));
            Assert.False(access.Contains("A04"));
            // A99 is not stored, so the delete is refused.
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => access.Delete("A99")).Message);

            Rolled(() =>
            {
                // A stamped activity that is no longer stored is written again.
                WF_Activity gone = NewActivity("A05", "T1");
                gone.Stamp = "0.0009";
                access.Update(new WF_ActivityCollection { gone });
                Assert.True(access.Contains("A05"));
            });
        }

        [Fact]
        public void ActorsConditionsAndDefinitionsAreReadReplacedAndDeletedByActivity()
        {
            WF_ActivityActorAccess actors = new WF_ActivityActorAccess(mLogin, mTrans);
            WF_ActivityConditionAccess conditions = new WF_ActivityConditionAccess(mLogin, mTrans);
            WF_ActivityDefineAccess defines = new WF_ActivityDefineAccess(mLogin, mTrans);
            // A single read returns one row for the activity; A0101 has no condition, so that read
            // is null.
            Assert.Equal("carl", actors.GetWF_ActivityActor("A0101").UserID);
            Assert.Null(actors.GetWF_ActivityActor("A99"));
            Assert.Equal("C3", conditions.GetWF_ActivityCondition("A02").ConditionID);
            Assert.Null(conditions.GetWF_ActivityCondition("A0101"));
            Assert.Equal(new[] { "D02|carl|Version=V02" }, defines.GetWF_ActivityDefines("A0101").Select(d => d.PKID + "|" + d.UserID + "|" + d.Key1 + "=" + d.Code1));
            // An empty definition collection still carries the activity ID it was asked for.
            Assert.Equal("A99", defines.GetWF_ActivityDefines("A99").ActPKID);
            Assert.True(actors.Contains("A0101") && conditions.Contains("A01") && defines.Contains("A02"));
            // Contains on definitions matches activity IDs, so D01, a definition ID, is not found,
            // while IsHasChild below matches definition IDs.
            Assert.False(actors.Contains("A99") || conditions.Contains("A0101") || defines.Contains("D01"));
            // A child is a longer key that starts with the key given.
            Assert.True(actors.IsHasChild("A01") && conditions.IsHasChild("A0") && defines.IsHasChild("D01"));
            // A0 finds conditions under A01 or A02, while A01's only longer key, A0101, has no
            // condition.
            Assert.False(actors.IsHasChild("A02") || conditions.IsHasChild("A01") || defines.IsHasChild("D02"));

            Rolled(() =>
            {
                // The collection's own ActPKID picks the rows replaced.
                actors.Update(new WF_ActivityActorCollection("A02") { new WF_ActivityActor { ActPKID = "A02", UserID = "dave" }, new WF_ActivityActor { ActPKID = "A02", UserID = "bob" } });
                Assert.Equal(new[] { "bob", "dave" }, Sorted(actors.GetWF_ActivityActors("A02").Select(a => a.UserID)));
                // A01's conditions C1 and C2 are replaced by C9 alone.
                conditions.Update(new WF_ActivityConditionCollection("A01") { new WF_ActivityCondition { ActPKID = "A01", ConditionID = "C9" } });
                Assert.Equal(new[] { "C9" }, conditions.GetWF_ActivityConditions("A01").Select(c => c.ConditionID));
                defines.Update(new WF_ActivityDefineCollection("A02") { new WF_ActivityDefine { PKID = "D05", ActPKID = "A02", UserID = "bob", Key3 = "Form", Code3 = "F1", AuthString = "R" } });
                Assert.Equal(new[] { "D05|bob|Form=F1|R" }, defines.GetWF_ActivityDefines("A02").Select(d => d.PKID + "|" + d.UserID + "|" + d.Key3 + "=" + d.Code3 + "|" + d.AuthString));
                // Delete by activity ID removes only the rows of A01 itself; A0101's actor and
                // definitions stay.
                actors.Delete("A01");
                conditions.Delete("A02");
                defines.Delete("A01");
                Assert.False(actors.Contains("A01") || conditions.Contains("A02") || defines.Contains("A01"));
                Assert.True(actors.Contains("A0101") && defines.Contains("A0101"));
            });
        }

        [Fact]
        public void GetActivityDataByUserGivesTheCodesOfOneKeyInTheActivitiesTheUserActsOn()
        {
            WF_ActivityDefineAccess defines = new WF_ActivityDefineAccess(mLogin, mTrans);
            // ann under BG gets V01 for Version, while the same user and key give V03 under RG, so
            // the object narrows the result.
            Assert.Equal(new object[] { "V01" }, defines.GetActivityDataByUser("ann", "BG", "Version").ToArray());
            // The codes come back as objects, so they are cast before sorting.
            Assert.Equal(new[] { "01", "02" }, Sorted(defines.GetActivityDataByUser("ann", "BG", "Organ").Cast<string>()));
            Assert.Equal(new object[] { "V03" }, defines.GetActivityDataByUser("ann", "RG", "Version").ToArray());
            // carl's definitions give V02.
            Assert.Equal(new object[] { "V02" }, defines.GetActivityDataByUser("carl", "BG", "Version").ToArray());
            // dave has no codes under BG, and no definition of ann sets Form.
            Assert.Empty(defines.GetActivityDataByUser("dave", "BG", "Version"));
            Assert.Empty(defines.GetActivityDataByUser("ann", "BG", "Form"));
        }

        [Fact]
        public void ActivityMenuKeysOfATaskAreReadInMenuOrderAndReplacedWhole()
        {
            WF_ActivityKeyAccess keys = new WF_ActivityKeyAccess(mLogin, mTrans);
            // TaskID, Key, View, IsMustKey, IsDynamicCreate and Index, in that order.
            Func<WF_ActivityKeyCollection, string[]> describe = c => c.Select(k => k.TaskID + "|" + k.Key + "|" + k.View + "|" + k.IsMustKey + "|" + k.IsDynamicCreate + "|" + k.Index).ToArray();
            WF_ActivityKeyCollection t1 = keys.GetWF_ActivityKeys("T1");
            // Keys are read by Index.
            Assert.Equal(new[] { "T1|Audit|审核|False|True|1", "T1|Submit|提交|True|False|2" }, describe(t1));
            WF_ActivityKeyCollection none = keys.GetWF_ActivityKeys("T9");
            // An empty read still carries the task ID.
            Assert.Equal("T9", none.TaskID);
            Assert.Empty(none);

            Rolled(() =>
            {
                t1.RemoveAt(0);
                // Print is added with Index 0 and IsDynamicCreate left unset.
                t1.Add(new WF_ActivityKey { TaskID = "T1", Key = "Print", View = "打印", IsMustKey = true, Index = 0 });
                keys.Update(t1);
                // T1's keys are now exactly this collection; Print comes first, with Index 0.
                Assert.Equal(new[] { "T1|Print|打印|True|False|0", "T1|Submit|提交|True|False|2" }, describe(keys.GetWF_ActivityKeys("T1")));
                // Delete by task removes T1's keys only; T2 keeps its one key.
                keys.Delete("T1");
                Assert.Empty(keys.GetWF_ActivityKeys("T1"));
                Assert.Single(keys.GetWF_ActivityKeys("T2"));
            });
        }

        [Fact]
        public void ObjectRightsAndKeysAreReadReplacedWholeAndDeleted()
        {
            WF_ObjectAuthAccess auths = new WF_ObjectAuthAccess(mLogin, mTrans);
            WF_ObjectKeyAccess keys = new WF_ObjectKeyAccess(mLogin, mTrans);
            Assert.Equal(new[] { "BG0101", "BG0102" }, Sorted(auths.GetWF_ObjectAuths("BG").Select(a => a.AuthID)));
            // Object keys come in stored order, Version before Organ.
            Assert.Equal(new[] { "Version", "Organ" }, keys.GetWF_ObjectKeys("BG").Select(k => k.Key));
            Assert.Empty(auths.GetWF_ObjectAuths("XX"));
            Assert.Equal("XX", keys.GetWF_ObjectKeys("XX").ObjID);

            Rolled(() =>
            {
                // BG's two rights are replaced by BG0103 alone.
                auths.Update(new WF_ObjectAuthCollection("BG") { new WF_ObjectAuth { ObjID = "BG", AuthID = "BG0103" } });
                Assert.Equal(new[] { "BG0103" }, auths.GetWF_ObjectAuths("BG").Select(a => a.AuthID));
                keys.Update(new WF_ObjectKeyCollection("BG") { new WF_ObjectKey { ObjID = "BG", Key = "Form" }, new WF_ObjectKey { ObjID = "BG", Key = "Version" } });
                WF_ObjectKeyCollection back = keys.GetWF_ObjectKeys("BG");
                // The database numbers the keys in the order they are stored, after the ones it gave before.
                Assert.Equal(new[] { "Form", "Version" }, back.Select(k => k.Key));
                Assert.True(back[0].Index > 3 && back[1].Index == back[0].Index + 1);
                // Delete by object removes only that object's rows; RG keeps its one key.
                auths.Delete("RG");
                keys.Delete("BG");
                Assert.Empty(auths.GetWF_ObjectAuths("RG"));
                Assert.Empty(keys.GetWF_ObjectKeys("BG"));
                Assert.Single(keys.GetWF_ObjectKeys("RG"));
            });
        }

        [Fact]
        public void TasksAreReadWithTheirKeysSavedAndDeleted()
        {
            WF_TaskAccess tasks = new WF_TaskAccess(mLogin, mTrans);
            WF_Task t1 = tasks.GetWF_Task("T1");
            Assert.Equal("预算审批|BG|True|2024-01-05", t1.TaskName + "|" + t1.ObjID + "|" + t1.IsStart + "|" + t1.StartTime.ToString("yyyy-MM-dd"));
            Assert.Equal(new[] { "Organ=01", "Version=V01" }, Sorted(t1.TaskKeys.Select(k => k.Key + "=" + k.Code)));
            // EntityKeys are the task's menu keys in Index order, Audit then Submit.
            Assert.Equal(new[] { "Audit", "Submit" }, t1.EntityKeys.Select(k => k.Key));
            Assert.Null(tasks.GetWF_Task("T9"));
            WF_TaskCollection all = tasks.GetWF_Tasks();
            Assert.Equal(new[] { "T2", "T1" }, all.Select(t => t.TaskID));
            // A task with no stored start time reads as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, all["T2"].StartTime);
            Assert.True(tasks.Contains("T2") && tasks.IsHasActivity("T2"));
            Assert.False(tasks.Contains("T9") || tasks.IsHasActivity("T9"));

            Rolled(() =>
            {
                t1.TaskName = "Budget";
                t1.IsStart = false;
                WF_Task t3 = new WF_Task { TaskID = "T3", TaskName = "New", ObjID = "BG", StartTime = new DateTime(2024, 3, 1) };
                t3.TaskKeys = new WF_TaskKeyCollection("T3") { new WF_TaskKey { TaskID = "T3", Key = "Version", Code = "V02", View = "版本" } };
                t3.EntityKeys = new WF_ActivityKeyCollection("T3") { new WF_ActivityKey { TaskID = "T3", Key = "Submit", View = "提交", Index = 1 } };
                // One call updates T1 and inserts T3 with its task keys and menu keys.
                tasks.Update(new WF_TaskCollection { t1, t3 });
                WF_Task back = tasks.GetWF_Task("T1");
                // T1 keeps its two task keys through the update.
                Assert.Equal("Budget|False|2", back.TaskName + "|" + back.IsStart + "|" + back.TaskKeys.Count);
                WF_Task added = tasks.GetWF_Task("T3");
                Assert.Equal("New|2024-03-01|Version=V02|Submit", added.TaskName + "|" + added.StartTime.ToString("yyyy-MM-dd") + "|"
                    + added.TaskKeys.Single().Key + "=" + added.TaskKeys[0].Code + "|" + added.EntityKeys.Single().Key);
                tasks.Delete("T3");
                Assert.False(tasks.Contains("T3"));
            });
        }

        [Fact]
        public void TaskRulesRefuseADuplicateNameAStaleStampAndDeletingATaskWithActivitiesOrNone()
        {
            WF_TaskAccess tasks = new WF_TaskAccess(mLogin, mTrans);
            WF_Task t2 = tasks.GetWF_Task("T2");
            t2.TaskName = "预算审批";
            // A name another task already uses is refused with a text message and code 9999.
            AppException e = Assert.Throws<AppException>(() => tasks.Update(new WF_TaskCollection { t2 }));
            Assert.Equal("已经存在名称为[预算审批]的流程|9999", e.Message + "|" + e.Code);
            t2.TaskName = "Adjust";
            t2.Stamp = "0.0001";
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => tasks.Update(new WF_TaskCollection { t2 })).Message);
            WF_Task again = new WF_Task { TaskID = "T1", TaskName = "Other", ObjID = "BG" };
            // T1 is stored, so a new T1 is a duplicate insert.
            Assert.Equal("System.Err.Insert", Assert.Throws<AppException>(() => tasks.Update(new WF_TaskCollection { again })).Message);

            // T1 has activities, so the delete is refused with code 9999 and the task stays.
            e = Assert.Throws<AppException>(() => tasks.Delete("T1"));
            Assert.Equal("该流程定义了扩展活动信息，请先删除扩展活动信息！|9999", e.Message + "|" + e.Code);
            Assert.True(tasks.Contains("T1"));
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => tasks.Delete("T9")).Message);
        }

        [Fact]
        public void TaskKeysAreReadAndReplacedWholeWithAMissingViewStoredEmpty()
        {
            WF_TaskKeyAccess keys = new WF_TaskKeyAccess(mLogin, mTrans);
            Assert.Equal(new[] { "Organ|01|部门", "Version|V01|版本" }, Sorted(keys.GetWF_TaskKeys("T1").Select(k => k.Key + "|" + k.Code + "|" + k.View)));
            WF_TaskKeyCollection none = keys.GetWF_TaskKeys("T9");
            Assert.Equal("T9", none.TaskID);
            Assert.Empty(none);

            Rolled(() =>
            {
                // The Regulate key has no View set; the Organ key has one.
                keys.Update(new WF_TaskKeyCollection("T2") { new WF_TaskKey { TaskID = "T2", Key = "Regulate", Code = "R002" }, new WF_TaskKey { TaskID = "T2", Key = "Organ", Code = "03", View = "部门" } });
                Assert.Equal(new[] { "Organ|03|部门", "Regulate|R002|" }, Sorted(keys.GetWF_TaskKeys("T2").Select(k => k.Key + "|" + k.Code + "|" + k.View)));
                // Delete by task removes only T1's keys.
                keys.Delete("T1");
                Assert.Empty(keys.GetWF_TaskKeys("T1"));
            });
        }
    }
}
