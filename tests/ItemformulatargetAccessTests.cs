/*
 * Checks the access class for formula item-target rows against seeded rows, through one
 * transaction that each test instance opens from the fixture's login. Reads are compared with the
 * fixture rows. Every write runs inside InRolledBackTransaction, so the assertions placed after
 * that block see the stored rows again. Uids keeps only UIDs that start with "Q", so other rows in
 * the table do not disturb the comparisons. Rows packs single objects into the collection that
 * Update takes.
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
    /// The items and targets of audit formulas in data_item.sql: QU1 (Q101, B1300001) and QU2 (Q102, B1200002) of
    /// formula QF1, QU21 (Q101, B2300001) of QF2; Q101 is an input point of form QF1 in target group 001.
    /// </summary>
    public class ItemformulatargetAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// The access object and InRolledBackTransaction share this transaction, so a rollback
        /// undoes every write the access made. xUnit builds a new instance for each test, so each
        /// test gets a fresh transaction.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly ItemformulatargetAccess mAccess;

        public ItemformulatargetAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new ItemformulatargetAccess(login, mTrans);
        }

        private static string[] Uids(ItemformulatargetCollection rows)
        {
            // Keeps the order the collection returns, so the array comparisons also check the
            // order of the rows.
            return rows.Where(r => r.UID.StartsWith("Q")).Select(r => r.UID).ToArray();
        }

        private static ItemformulatargetCollection Rows(params Itemformulatarget[] rows)
        {
            // Update takes a collection, so one call can mix rows that are already stored with new
            // ones.
            ItemformulatargetCollection objs = new ItemformulatargetCollection();
            foreach (Itemformulatarget row in rows)
                objs.Add(row);
            return objs;
        }

        [Fact]
        public void GetItemformulatargetsReadAllOrAFormulasRowsWithWhatTheyShow()
        {
            ItemformulatargetCollection all = mAccess.GetItemformulatargets();
            Assert.Equal(new[] { "QU1", "QU2", "QU21" }, Uids(all));
            Itemformulatarget qu1 = all.Single(r => r.UID == "QU1");
            Assert.Equal(new[] { "QF1", "Q101", "B1300001", "(QF1)Q收入表", "(Q101)Q内销", "本期预算发生额" },
                new[] { qu1.Name, qu1.ItemCode, qu1.TargetCode, qu1.FormName, qu1.ItemShow, qu1.TargetShow });
            // The stamp comes from the stored row, so a row read back must carry a non-empty
            // value.
            Assert.NotEqual("", qu1.Stamp);
            Itemformulatarget qu2 = all.Single(r => r.UID == "QU2");
            // QU2 has an empty form name but QU1 has one, so the form name depends on the row's
            // item. Q101 is an input point of a form and Q102 is not.
            Assert.Equal(new[] { "", "(Q102)Q外销", "本期预算累计值" }, new[] { qu2.FormName, qu2.ItemShow, qu2.TargetShow });
            ItemformulatargetCollection qf2 = mAccess.GetItemformulatargetsByName("QF2");
            Assert.Equal(new[] { "QU21" }, Uids(qf2));
            // QU21 belongs to formula QF2, yet it shows QF1's form because its item is Q101. This
            // shows again that the form follows the item, not the formula.
            Assert.Equal(new[] { "(QF1)Q收入表", "本期实际发生额" }, new[] { qf2[0].FormName, qf2[0].TargetShow });
            // An unknown formula gives an empty collection, while an unknown UID gives null.
            Assert.Empty(mAccess.GetItemformulatargetsByName("QF9"));
            Assert.Equal("Q102", mAccess.GetItemformulatarget("QU2").ItemCode);
            Assert.Null(mAccess.GetItemformulatarget("QU9"));
            Assert.True(mAccess.Contains("QU21"));
            Assert.False(mAccess.Contains("QU9"));
        }

        [Fact]
        public void UpdateInsertsNewRowsAndRewritesStoredOnes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Itemformulatarget qu1 = mAccess.GetItemformulatarget("QU1");
                qu1.Name = "QF3";
                qu1.TargetCode = "L1300001";
                // One call rewrites QU1, which moves it to QF3 with a new target, and inserts QU3.
                mAccess.Update(Rows(qu1, new Itemformulatarget { UID = "QU3", Name = "QF3", ItemCode = "Q3", TargetCode = "B1200002" }));
                ItemformulatargetCollection qf3 = mAccess.GetItemformulatargetsByName("QF3");
                Assert.Equal(new[] { "QU1", "QU3" }, Uids(qf3));
                Assert.Equal(new[] { "L1300001", "Q3", "B1200002" }, new[] { qf3[0].TargetCode, qf3[1].ItemCode, qf3[1].TargetCode });
                // The newly inserted row gets a stamp when it is stored.
                Assert.NotEqual("", qf3[1].Stamp);
            });
            // After the rollback, QU1 has its fixture target again.
            Assert.Equal("B1300001", mAccess.GetItemformulatarget("QU1").TargetCode);
            // Item Q9 does not exist, so Update throws a plain Exception with this text and
            // inserts nothing.
            Exception e = Assert.Throws<Exception>(() => mAccess.Update(Rows(new Itemformulatarget { UID = "QU4", Name = "QF4", ItemCode = "Q9", TargetCode = "B1300001" })));
            Assert.Equal("预算项目不存在或者已经被修改！", e.Message);
            Assert.False(mAccess.Contains("QU4"));
        }

        [Fact]
        public void DeleteRemovesOneRowWithoutLongerUidsUnderIt()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.Delete("QU21");
                Assert.False(mAccess.Contains("QU21"));
            });
            // QU2 is refused because QU21 is stored under it. QU9 is refused because no such row
            // exists. Each refusal is an AppException whose message is a resource key.
            Assert.Equal("System.Err.HasChild", Assert.Throws<AppException>(() => mAccess.Delete("QU2")).Message);
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("QU9")).Message);
            Assert.True(mAccess.Contains("QU21"));
        }

        [Fact]
        public void DeleteByFormulaRemovesEveryRowOfTheFormula()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.DeleteByFormula("QF1");
                // Deleting an unknown formula is not an error; it deletes nothing.
                mAccess.DeleteByFormula("QF9");
                Assert.Equal(new[] { "QU21" }, Uids(mAccess.GetItemformulatargets()));
            });
        }

        [Fact]
        public void IsUseItemAndIsHasChildSeeItemsAndLongerUidsInUse()
        {
            Assert.True(mAccess.IsUseItem("Q101"));
            Assert.False(mAccess.IsUseItem("Q3"));
            // Only QU2 has a longer UID that starts with it, so only QU2 counts as having a child.
            Assert.True(mAccess.IsHasChild("QU2"));
            Assert.False(mAccess.IsHasChild("QU21"));
        }
    }
}
