/*
 * Exercises ItemAccess on the Q items of the seed. Reads cover single items, lists, children and
 * upper levels, and lookups by code or name. Update and Delete depend on the Item coding rule that
 * SetItemRule writes. Writing tests run inside StandIn.InRolledBackTransaction and assert
 * afterwards that the seed is back. Refusals are checked by exception type and message: some carry
 * a key such as System.Err.Delete, others a full text naming the item.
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
    /// Budget items of data_item.sql (codes Q...). Saving and deleting need the Item coding rule, which each
    /// such test sets inside its rolled-back transaction ("2222": Q1, Q101, Q10101).
    /// </summary>
    public class ItemAccessTests : IClassFixture<StandIn>
    {
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly ItemAccess mAccess;

        public ItemAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new ItemAccess(mLogin, mTrans);
        }

        /// <summary>
        /// The delete and insert run as one command text on the test transaction, so this rule goes
        /// away with the rollback.
        /// </summary>
        private void SetItemRule()
        {
            SqlCommand cmd = mTrans.NewCommand();
            cmd.CommandText = "DELETE FROM BG_CodeRule WHERE cObjectKey = N'Item' INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule) VALUES (N'Item', N'Item', N'2222')";
            cmd.ExecuteNonQuery();
        }

        private static Item NewItem(string code, string name, string type)
        {
            // Every new item gets Source 1; the update test sets the stored Q3 to 0 to show that
            // Update also writes Source.
            return new Item { ItemCode = code, ItemName = name, ItemTypeCode = type, Source = 1 };
        }

        private static ItemCollection Items(params Item[] items)
        {
            ItemCollection objs = new ItemCollection();
            foreach (Item item in items)
                objs.Add(item);
            return objs;
        }

        private static string[] Codes(IEnumerable items)
        {
            // Keeps only the Q codes, in the order returned.
            return items.Cast<Item>().Select(i => i.ItemCode).Where(c => c.StartsWith("Q")).ToArray();
        }

        [Fact]
        public void GetItemAndGetItemsReadOneAllOrTheListedItems()
        {
            Item q2 = mAccess.GetItem("Q2");
            // Q2 is a leaf (End true) whose Source comes back as a short 0; Q1 has children, so
            // its End is false.
            Assert.Equal(new object[] { "Q管理费", "QT2", true, (short)0 }, new object[] { q2.ItemName, q2.ItemTypeCode, q2.End, q2.Source });
            Assert.NotEqual("", q2.Stamp);
            Assert.False(mAccess.GetItem("Q1").End);
            Assert.Null(mAccess.GetItem("Q9"));
            Assert.Equal(new[] { "Q1", "Q101", "Q102", "Q2", "Q3", "Q4", "Q5" }, Codes(mAccess.GetItems()));
            // Unknown codes are dropped, and the result is Q101 then Q2 instead of the given
            // order; an empty list throws AppException.
            Assert.Equal(new[] { "Q101", "Q2" }, Codes(mAccess.GetItems(new ArrayList { "Q2", "Q101", "Q9" })));
            Assert.Throws<AppException>(() => mAccess.GetItems(new ArrayList()));
        }

        [Fact]
        public void GetChildItemAndGetDownItemsReadTheLowerAndUpperLevels()
        {
            Assert.Equal(new[] { "Q101", "Q102" }, Codes(mAccess.GetChildItem("Q1")).OrderBy(c => c));
            Assert.Empty(mAccess.GetChildItem("Q101"));
            // GetDownItems adds the upper level Q1 of Q101 and Q102 and fills names from storage,
            // so Q102 gets its stored name although an empty one was given.
            ItemCollection down = mAccess.GetDownItems(Items(NewItem("Q101", "", ""), NewItem("Q102", "", ""), NewItem("Q3", "", "")));
            Assert.Equal(new[] { "Q1", "Q101", "Q102", "Q3" }, Codes(down));
            Assert.Equal("Q外销", down["Q102"].ItemName);
            ItemCollection none = new ItemCollection();
            // An empty collection is returned as the same instance.
            Assert.Same(none, mAccess.GetDownItems(none));
        }

        [Fact]
        public void GetCodeNameAndGetMatchedItemsFindItemsByCodeOrName()
        {
            // The second argument may be a name or a code: Q内销 finds Q101 by name, Q1 is found by
            // code, and an unknown value gives null.
            CodeName byName = mAccess.GetCodeName("Item", "Q内销");
            Assert.Equal(new[] { "Q101", "Q内销" }, new[] { byName.Code, byName.Name });
            Assert.Equal("Q销售", mAccess.GetCodeName("Item", "Q1").Name);
            Assert.Null(mAccess.GetCodeName("Item", "Q9"));
            // Q外 matches Q102 and also returns its parent Q1, listed first; an empty condition
            // returns the same Q codes as GetItems.
            ArrayList matched = mAccess.GetMatchedItems("Item", new QueryCondition { MatchCodeOrName = "Q外" });
            Assert.Equal(new[] { "Q1", "Q102" }, Codes(matched));
            Assert.Equal("QT1", ((Item)matched[1]).ItemTypeCode);
            Assert.Equal(Codes(mAccess.GetItems()), Codes(mAccess.GetMatchedItems("Item", new QueryCondition())));
        }

        [Fact]
        public void ContainsAndIsHasChildSeeStoredCodesAndTheirLowerLevels()
        {
            Assert.True(mAccess.Contains("Q2"));
            Assert.False(mAccess.Contains("Q9"));
            Assert.True(mAccess.IsHasChild("Q1"));
            Assert.False(mAccess.IsHasChild("Q101"));
            // IsHasChild is false both for a leaf and for a code that is not stored.
            Assert.False(mAccess.IsHasChild("Q9"));
        }

        [Fact]
        public void UpdateInsertsNewItemsUnderTheirParentsAndRenamesStoredOnes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SetItemRule();
                Item q3 = mAccess.GetItem("Q3");
                q3.ItemName = "Q杂项";
                q3.Source = 0;
                // Q601 comes before its parent Q6 in the batch and the batch still succeeds. Q103
                // goes under the stored Q1, and Q3, read with its stamp, is updated in place.
                mAccess.Update(Items(NewItem("Q601", "Q六一", "QT2"), NewItem("Q6", "Q六", "QT2"), NewItem("Q103", "Q代销", "QT1"), q3));
                Item q6 = mAccess.GetItem("Q6");
                // Q6 has End false because Q601 is below it; the new leaves Q601 and Q103 have End
                // true.
                Assert.Equal(new object[] { "Q六", "QT2", false, (short)1 }, new object[] { q6.ItemName, q6.ItemTypeCode, q6.End, q6.Source });
                Assert.True(mAccess.GetItem("Q601").End);
                Assert.True(mAccess.GetItem("Q103").End);
                Assert.Equal(new object[] { "Q杂项", (short)0 }, new object[] { mAccess.GetItem("Q3").ItemName, mAccess.GetItem("Q3").Source });
                // NewItem sets no stamp, so giving it the stored code Q2 fails with
                // System.Err.Insert.
                AppException e = Assert.Throws<AppException>(() => mAccess.Update(Items(NewItem("Q2", "again", "QT2"))));
                Assert.Equal("System.Err.Insert", e.Message);
            });
            Assert.Null(mAccess.GetItem("Q6"));
        }

        [Fact]
        public void DeleteRemovesItemsChildFirstAndGivesTheParentBackItsLastLevel()
        {
            Assert.Equal("ItemAccess::Delete Needs SqlTransaction!", Assert.Throws<AppException>(() => mAccess.Delete("Q3")).Message);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SetItemRule();
                mAccess.Update(Items(NewItem("Q6", "Q六", "QT2"), NewItem("Q601", "Q六一", "QT2"), NewItem("Q602", "Q六二", "QT2")));
                mAccess.Delete("Q601");
                // Q6 still has Q602, so it stays a non-leaf. The comma list that follows names the
                // parent before its child, and both are removed.
                Assert.False(mAccess.GetItem("Q6").End);
                mAccess.Delete("Q6,Q602");
                Assert.Null(mAccess.GetItem("Q6"));
                Assert.Null(mAccess.GetItem("Q602"));
                mAccess.Delete("Q3");
                Assert.False(mAccess.Contains("Q3"));
                // A code that is not stored fails with System.Err.Delete.
                Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("Q9")).Message);
            });
            Assert.True(mAccess.Contains("Q3"));
        }

        [Fact]
        public void ConvertGroupItemsToCustomMakesGroupItemsCustomInsideATransactionOnly()
        {
            // Outside a transaction the conversion throws. Inside, the group item Q2 moves from
            // Source 0 to 1, and the rollback restores 0.
            Assert.Throws<AppException>(() => mAccess.ConvertGroupItemsToCustom());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.ConvertGroupItemsToCustom();
                Assert.Equal((short)1, mAccess.GetItem("Q2").Source);
            });
            Assert.Equal((short)0, mAccess.GetItem("Q2").Source);
        }

        [Fact]
        public void UpdateRefusesCodesOutsideTheRuleMissingParentsOtherTypesAndParentsWithFormulasOrInputPoints()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SetItemRule();
                // Under the rule, valid codes have 2, 4 or 6 characters; Q10 has 3.
                Assert.Equal("System.Err.CodeRule", Assert.Throws<AppException>(() => mAccess.Update(Items(NewItem("Q10", "x", "QT1")))).Message);
                // Q901's parent Q9 is not stored.
                Assert.Equal("项目[(Q901)x]的上级项目不存在！", Assert.Throws<AppException>(() => mAccess.Update(Items(NewItem("Q901", "x", "QT1")))).Message);
                Assert.Equal("项目[(Q301)x]的项目类型必须与上级项目一致！", Assert.Throws<AppException>(() => mAccess.Update(Items(NewItem("Q301", "x", "QT2")))).Message);
                // A parent added in the same batch counts too: Q7 is QT1, so Q701 as QT2 is
                // refused.
                Assert.Equal("项目[(Q701)x]的项目类型必须与上级项目一致！", Assert.Throws<AppException>(() => mAccess.Update(Items(NewItem("Q7", "x", "QT1"), NewItem("Q701", "x", "QT2")))).Message);
                // The parent Q101 already has a budget formula, so no lower level may be added
                // under it.
                Assert.Equal("编码为Q10101的预算项目的上级项目已经存在预算公式，不允许扩展下级！", Assert.Throws<AppException>(() => mAccess.Update(Items(NewItem("Q10101", "x", "QT1")))).Message);
                // Q5 already has input points, so Q501 is refused.
                Assert.Equal("预算项目(Q5)已经定义了录入点,不能增加下级项目！", Assert.Throws<AppException>(() => mAccess.Update(Items(NewItem("Q501", "x", "QT1")))).Message);
                Item lost = NewItem("Q9", "x", "QT1");
                // Q9 is given a stamp but is not stored, and Update fails with System.Err.Delete.
                lost.Stamp = "0.0001";
                Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Update(Items(lost))).Message);
                // An unknown type code, QT9, raises a plain Exception rather than AppException.
                Assert.Equal("所选项目类型已经不存在，请重新保存！", Assert.Throws<Exception>(() => mAccess.Update(Items(NewItem("Q8", "x", "QT9")))).Message);
            });
        }

        [Fact]
        public void DeleteRefusesItemsWithChildrenRightsFormulasAndOtherUses()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SetItemRule();
                Assert.Equal("System.Err.HasChild", Assert.Throws<AppException>(() => mAccess.Delete("Q1")).Message);
                Assert.Equal("预算项目(Q2)已经被权限引用！", Assert.Throws<AppException>(() => mAccess.Delete("Q2")).Message);
                // Q4's refusal appends a detail text to this prefix and carries Code 9999.
                AppException used = Assert.Throws<AppException>(() => mAccess.Delete("Q4"));
                Assert.StartsWith("预算项目(Q4)已经被使用!详细错误：", used.Message);
                Assert.Equal(9999, used.Code);
                Assert.Equal("预算项目(Q5)已经被预算表引用！", Assert.Throws<AppException>(() => mAccess.Delete("Q5")).Message);
                mAccess.Update(Items(NewItem("Q6", "Q六", "QT2")));
                // Q6 is refused first for its fact formula. Once that is removed, an inter-form
                // audit formula added through ItemformulatargetAccess refuses it again.
                new FactFormulaAccess(mLogin, mTrans).Update("Q6", new FactFormulaCollection { new FactFormula { ItemCode = "Q6", TargetCode = "B2300001", CaliberKey1 = "", CaliberCode1 = "", CaliberKey2 = "", CaliberCode2 = "", CaliberKey3 = "", CaliberCode3 = "", Expr = "1" } });
                Assert.Equal("预算项目(Q6)已经定义实际数公式！", Assert.Throws<AppException>(() => mAccess.Delete("Q6")).Message);
                new FactFormulaAccess(mLogin, mTrans).DeleteByItemCode("Q6");
                new ItemformulatargetAccess(mLogin, mTrans).Update(new ItemformulatargetCollection { new Itemformulatarget { UID = "QU6", Name = "QF6", ItemCode = "Q6", TargetCode = "B1300001" } });
                Assert.Equal("预算项目(Q6)已经定义表间审核公式！", Assert.Throws<AppException>(() => mAccess.Delete("Q6")).Message);
                mAccess.Update(Items(NewItem("Q7", "Q七", "QT2")));
                // A single budget value row in BG_FormBGDatas is enough to block deleting Q7.
                StandIn.Run(mTrans, "insert into BG_FormBGDatas (cItemCode, cTargetCode, cVersionCode) values ('Q7', 'B1300001', 'V01')");
                Assert.Equal("预算项目(Q7)已经存在预算数！", Assert.Throws<AppException>(() => mAccess.Delete("Q7")).Message);
            });
        }
    }
}
