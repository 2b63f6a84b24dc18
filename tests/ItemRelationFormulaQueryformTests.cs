/*
 * Checks three access classes on one shared transaction: ItemRelationAccess for ordered relations
 * between items, ItemformulaAccess for formulas with their item-target rows, and QueryformAccess
 * for query-form conditions. Reads run against the data_types.sql fixture, writes run inside
 * StandIn.InRolledBackTransaction, and several tests assert after that block that the fixture is
 * back as it was. The Forms script inserts query and budget forms inside each query-form test's
 * transaction. Refusals are compared by exception message through Refused.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Item relations, item formulas and query forms of data_types.sql (items TYI1 and TYI2, formulas
    /// TYF1 and TYF2, query form heads TYQ and TYQ1); writes run in rolled-back transactions.
    /// </summary>
    public class ItemRelationFormulaQueryformTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Shared by the three access objects and by StandIn.Run, so inside one rolled-back block
        /// each reads the rows the others wrote.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly ItemRelationAccess mRelations;
        private readonly ItemformulaAccess mFormulas;
        private readonly QueryformAccess mQueryforms;

        public ItemRelationFormulaQueryformTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mRelations = new ItemRelationAccess(login, mTrans);
            mFormulas = new ItemformulaAccess(login, mTrans);
            mQueryforms = new QueryformAccess(login, mTrans);
        }

        /// <summary>This area's relations as "order:left>right".</summary>
        private string[] MyRelations()
        {
            // Keeps only relations whose left item starts with TY, in the order GetItemRelations
            // returns.
            return mRelations.GetItemRelations().Where(r => r.LeftItemCode.StartsWith("TY"))
                .Select(r => r.Order + ":" + r.LeftItemCode + ">" + r.RightItemCode).ToArray();
        }

        private static ItemRelation Relation(int order, string left, string right)
        {
            // Fixes the group and organization codes so a test varies only order and items; the
            // right organization 01 is read back later.
            return new ItemRelation { Order = order, LeftItemCode = left, LeftGroupCode = "001", LeftOrganCode = "", RightItemCode = right, RightGroupCode = "002", RightOrganCode = "01" };
        }

        private static string Refused(Action job)
        {
            // ThrowsAny accepts AppException and plain Exception alike, so refusals of either kind
            // compare by message only.
            return Assert.ThrowsAny<Exception>(job).Message;
        }

        [Fact]
        public void GetItemRelationsReadsTheRelationsInOrder()
        {
            // The fixture's relations come back by order, 9101 then 9102; the first has an empty
            // right organization and a non-empty Stamp.
            Assert.Equal(new[] { "9101:TYI1>TYI2", "9102:TYI2>TYI1" }, MyRelations());
            ItemRelation first = mRelations.GetItemRelations().First(r => r.Order == 9101);
            Assert.Equal("001", first.LeftGroupCode);
            Assert.Equal("", first.RightOrganCode);
            Assert.NotEqual("", first.Stamp);
        }

        [Fact]
        public void UpdateReplacesEveryRelationAndDropsThoseOfMissingItems()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Update replaces every relation, not only this area's, so the unfiltered read
                // holds just two: the one to missing item TYI9 is dropped, the self-relation kept,
                // and they come back by order 2 then 3 though given 2, 1, 3.
                mRelations.Update(new ItemRelationCollection { Relation(2, "TYI2", "TYI1"), Relation(1, "TYI1", "TYI9"), Relation(3, "TYI1", "TYI1") });
                Assert.Equal(new[] { "2:TYI2>TYI1", "3:TYI1>TYI1" }, mRelations.GetItemRelations().Select(r => r.Order + ":" + r.LeftItemCode + ">" + r.RightItemCode));
                Assert.Equal("01", mRelations.GetItemRelations()[0].RightOrganCode);
            });
            // After rollback the fixture's two relations are back.
            Assert.Equal(2, MyRelations().Length);
        }

        [Fact]
        public void DeleteByLeftItemCodeAndDeleteRemoveOnesAndAll()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // DeleteByLeftItemCode removes only TYI1's relation, while Delete with no
                // arguments removes all, as the unfiltered read shows.
                mRelations.DeleteByLeftItemCode("TYI1");
                Assert.Equal(new[] { "9102:TYI2>TYI1" }, MyRelations());
                mRelations.Delete();
                Assert.Empty(mRelations.GetItemRelations());
            });
        }

        [Fact]
        public void ClearErrorRelationRemovesRelationsWhoseLeftItemAndGroupHaveNoBudgetFormula()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Of the two fixture relations only 9102, whose left item is TYI2, is removed.
                mRelations.ClearErrorRelation();
                Assert.Equal(new[] { "9101:TYI1>TYI2" }, MyRelations());
            });
        }

        [Fact]
        public void ItemFormulasAreReadWithTheItemsAndTargetsTheyCheck()
        {
            // TYF1 reads with target rows TYT1 then TYT2; ItemShow puts the item code in brackets
            // before the item name.
            Itemformula one = mFormulas.GetItemformula("TYF1");
            Assert.Equal("TY公式一", one.Name);
            Assert.Equal(1, one.Type);
            Assert.Equal("TY错一", one.ErrInfo);
            Assert.Equal(new[] { "TYT1", "TYT2" }, one.TargetAndItem.Select(t => t.UID));
            Assert.Equal("(TYI2)TY成本", one.TargetAndItem[1].ItemShow);
            Assert.Equal("本期实际发生额", one.TargetAndItem[1].TargetShow);
            // A missing code reads as null rather than throwing.
            Assert.Null(mFormulas.GetItemformula("TYF9"));
            Assert.Equal(new[] { "TYT3" }, mFormulas.GetItemformulas()["TYF2"].TargetAndItem.Select(t => t.UID));
            // Of the two asked item-target pairs only TYF2 matches, through its single row TYT3;
            // an empty request matches nothing.
            ItemTargetCollection asked = new ItemTargetCollection { new ItemTarget { ItemCode = "TYI2", TargetCode = "B1300001" }, new ItemTarget { ItemCode = "TYI1", TargetCode = "B2300001" } };
            Itemformula found = mFormulas.GetItemformulasByItemTarget(asked).Single();
            Assert.Equal(new[] { "TYT3" }, found.TargetAndItem.Select(t => t.UID));
            Assert.Empty(mFormulas.GetItemformulasByItemTarget(new ItemTargetCollection()));
            Assert.True(mFormulas.Contains("TYF2"));
            Assert.False(mFormulas.Contains("TYF9"));
            // IsHasChild takes a name: TY公式 counts as having children, while TY公式一 has none.
            Assert.True(mFormulas.IsHasChild("TY公式"));
            Assert.False(mFormulas.IsHasChild("TY公式一"));
        }

        [Fact]
        public void ItemFormulaUpdateInsertsNewFormulasAndReplacesTheTargetsOfStoredOnes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // One Update rewrites stored TYF2, replacing its target rows with TYT4, and
                // inserts TYF3 with TYT5.
                Itemformula two = mFormulas.GetItemformula("TYF2");
                two.Formula = "1>0";
                two.TargetAndItem = new ItemformulatargetCollection { new Itemformulatarget { UID = "TYT4", Name = "TYF2", ItemCode = "TYI1", TargetCode = "B2300001" } };
                Itemformula three = new Itemformula { Code = "TYF3", Name = "TY公式三", Formula = "2>1", ErrInfo = "", Stampe = "" };
                three.TargetAndItem.Add(new Itemformulatarget { UID = "TYT5", Name = "TYF3", ItemCode = "TYI2", TargetCode = "B2300001" });
                mFormulas.Update(new ItemformulaCollection { two, three });
                Assert.Equal("1>0", mFormulas.GetItemformula("TYF2").Formula);
                Assert.Equal(new[] { "TYT4" }, mFormulas.GetItemformula("TYF2").TargetAndItem.Select(t => t.UID));
                Assert.Equal(new[] { "TYT5" }, mFormulas.GetItemformula("TYF3").TargetAndItem.Select(t => t.UID));
                // TYF1 is saved with the targets it was read with, so its rows come back as TYT1
                // and TYT2.
                Itemformula one = mFormulas.GetItemformula("TYF1");
                one.Formula = "1>0";
                mFormulas.Update(new ItemformulaCollection { one });
                Assert.Equal(new[] { "TYT1", "TYT2" }, mFormulas.GetItemformula("TYF1").TargetAndItem.Select(t => t.UID));
            });
            Assert.False(mFormulas.Contains("TYF3"));
        }

        [Fact]
        public void ItemFormulaUpdateRefusesTakenNamesTakenCodesAndStaleStamps()
        {
            // A stamp of 1 is stale, so saving this copy fails as an update.
            Itemformula stale = mFormulas.GetItemformula("TYF2");
            stale.Stampe = "1";
            // A new code with the taken name TY公式一 is refused by name; the taken code TYF1 with an
            // empty Stampe fails as an insert.
            Assert.Equal("公式名称重复，请更改后保存！", Refused(() => mFormulas.Update(new ItemformulaCollection { new Itemformula { Code = "TYF9", Name = "TY公式一", Stampe = "" } })));
            Assert.Equal("System.Err.Insert", Refused(() => mFormulas.Update(new ItemformulaCollection { new Itemformula { Code = "TYF1", Name = "TY公式一", Stampe = "" } })));
            Assert.Equal("System.Err.Update", Refused(() => mFormulas.Update(new ItemformulaCollection { stale })));
        }

        [Fact]
        public void ItemFormulaDeleteRemovesAFormulaWithItsTargetsAndRefusesMissingOnesAndNamePrefixes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Deleting TYF1 leaves TYF2 as this area's only formula.
                mFormulas.Delete("TYF1");
                Assert.False(mFormulas.Contains("TYF1"));
                Assert.Equal(new[] { "TYF2" }, mFormulas.GetItemformulas().Where(f => f.Code.StartsWith("TY")).Select(f => f.Code));
            });
            // A missing code and the name TY公式, which is not a code, both fail with the delete
            // error.
            Assert.Equal("System.Err.Delete", Refused(() => mFormulas.Delete("TYF9")));
            Assert.Equal("System.Err.Delete", Refused(() => mFormulas.Delete("TY公式")));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // A formula named TY公式 counts as having children, so deleting it is refused with
                // HasChild.
                StandIn.Run(mTrans, "insert into BG_ItemFormula (cUID, cName) values (N'TYF0', N'TY公式')");
                Assert.Equal("System.Err.HasChild", Refused(() => mFormulas.Delete("TYF0")));
            });
            // The refused deletes and the rolled-back one leave TYF1 with both target rows.
            Assert.Equal(2, mFormulas.GetItemformula("TYF1").TargetAndItem.Count);
        }

        /// <summary>Query forms TYQ1 and TYQ2 (iFormType 5) and budget form TYB1, each on TYI1's B1300001, inside the test's transaction.</summary>
        private static readonly string Forms = string.Concat(new[] { "TYQ1:5", "TYQ2:5", "TYB1:0" }.Select(f => string.Format(
            "insert into BG_Form (cFormCode, cFormName, iFormType) values ('{0}', 'TY{0}', {1}) "
            + "insert into BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, iPeriodType) values ('{0}', 'TYI1', '001', 0) "
            + "insert into BG_FormItemTarget (cFormCode, cItemCode, cTargetCode) values ('{0}', 'TYI1', 'B1300001') ", f.Split(':'))));

        [Fact]
        public void GetQueryformReadsAQueryFormsConditionAndRefusesOtherForms()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The script adds TYQ1 and TYQ2 as query forms and TYB1 as a budget form, each on
                // TYI1's target B1300001.
                StandIn.Run(mTrans, Forms);
                // The name is TY plus the code from the script, giving TYTYQ1; version, periods
                // and condition come from the stored TYQ1 condition.
                CustomQueryFormContent form = mQueryforms.GetQueryform("TYQ1");
                Assert.Equal("TYTYQ1", form.BgForm.Name);
                Assert.Equal("TYI1", form.Items[0].ItemCode);
                Assert.Equal("V01", form.VersionCode);
                Assert.Equal(1, (int)form.PeriodType);
                Assert.Equal(2, form.PeriodStart);
                Assert.Equal(4, form.PeriodEnd);
                Assert.Equal("cItemCode='TYI1'", form.ConditionExpression);
                // TYQ2 is a query form without a stored condition, so it reads as null, while TYB1
                // is not a query form and is refused.
                Assert.Null(mQueryforms.GetQueryform("TYQ2"));
                Assert.Equal("分析表(TYB1)已经删除！", Refused(() => mQueryforms.GetQueryform("TYB1")));
            });
            // After rollback the TYQ1 condition is still found and TYQ still reports children, yet
            // GetQueryforms returns nothing once the inserted forms are gone.
            Assert.True(mQueryforms.Contains("TYQ1"));
            Assert.False(mQueryforms.Contains("TYQ2"));
            Assert.True(mQueryforms.IsHasChild("TYQ"));
            Assert.False(mQueryforms.IsHasChild("TYQ1"));
            Assert.Empty(mQueryforms.GetQueryforms());
        }

        [Fact]
        public void QueryformUpdateReplacesTheConditionAndDeleteRemovesIt()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                StandIn.Run(mTrans, Forms);
                CustomQueryFormContent form = mQueryforms.GetQueryform("TYQ1");
                // The first Update rewrites TYQ1's end period and clears its condition; pointing
                // the same object at TYQ2 makes the second Update store a condition for TYQ2,
                // which had none.
                form.PeriodEnd = 12;
                form.ConditionExpression = "";
                mQueryforms.Update(form);
                form.BgForm = new Form { Code = "TYQ2" };
                form.VersionCode = "V02";
                mQueryforms.Update(form);
                Assert.Equal(12, mQueryforms.GetQueryform("TYQ1").PeriodEnd);
                Assert.Equal("", mQueryforms.GetQueryform("TYQ1").ConditionExpression);
                Assert.Equal("V02", mQueryforms.GetQueryform("TYQ2").VersionCode);
                // Delete removes TYQ1's condition, so Contains no longer finds it.
                mQueryforms.Delete("TYQ1");
                Assert.False(mQueryforms.Contains("TYQ1"));
            });
            // Outside the block TYQ is refused as having children, and TYQ2, whose condition was
            // rolled back, fails with the delete error.
            Assert.Equal("System.Err.HasChild", Refused(() => mQueryforms.Delete("TYQ")));
            Assert.Equal("System.Err.Delete", Refused(() => mQueryforms.Delete("TYQ2")));
        }
    }
}
