/*
 * Checks CtrlAuditInfoPassAccess against the reviewer rows seeded for items CA01 and CA02, through
 * one login and one transaction built in the constructor. Reads are asserted directly. Update,
 * Adjust and Delete run inside StandIn.InRolledBackTransaction, and each test then asserts after
 * the block that the seeded rows are back, so every test starts from the same data. Targets sorts
 * the target codes so that assertions do not depend on the order in which the access returns rows.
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
    /// <summary>
    /// xUnit creates a new instance for each test but passes every instance the one StandIn
    /// fixture, so each test gets a fresh login, transaction and access object on shared seeded
    /// data.
    /// </summary>
    public class CtrlAuditInfoPassAccessTests : IClassFixture<StandIn>
    {
        private const string A1 = "c7a10000-0000-0000-0000-0000000000a1";
        /// <summary>
        /// Every access call goes through this transaction, so reads made after Update inside a
        /// rolled back block see the uncommitted rows.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly CtrlAuditInfoPassAccess mAccess;

        public CtrlAuditInfoPassAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new CtrlAuditInfoPassAccess(login, mTrans);
        }

        /// <summary>
        /// Reads the item's rows and returns only their target codes, sorted, so that two sets can
        /// be compared as arrays.
        /// </summary>
        private string[] Targets(string itemCode)
        {
            return mAccess.GetCtrlInfoPassData(itemCode).Select(d => d.TargetCode).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void ReviewersAreReadByItemAndUpdateReplacesAnItemsRows()
        {
            CtrlInfoPassDataCollection ca01 = mAccess.GetCtrlInfoPassData("CA01");
            // The expected IDs are listed in sequence, so the test relies on the access returning
            // CA01's rows in this order; ca01[0] and ca01[1] below depend on it.
            Assert.Equal(new[] { A1, "c7a10000-0000-0000-0000-0000000000a2", "c7a10000-0000-0000-0000-0000000000a3" }, ca01.Select(d => d.ID));
            CtrlInfoPassData a1 = ca01[0], a2 = ca01[1];
            // AssignMode is a short, so the expected value is cast to short; a boxed int 1 would
            // not equal a boxed short 1.
            Assert.Equal(new object[] { "CA01", "00001G01", "O1", "ann", false, true, false, true, "waiting", "passed", (short)1 },
                new object[] { a1.ItemCode, a1.TargetCode, a1.OrganCode, a1.UserID, a1.Group, a1.Email, a1.Note, a1.Portal, a1.WaitAuditInfo, a1.AuditInfo, a1.AssignMode });
            Assert.Equal(new object[] { true, false, true, false, "", "", (short)2 }, new object[] { a2.Group, a2.Email, a2.Note, a2.Portal, a2.WaitAuditInfo, a2.AuditInfo, a2.AssignMode });
            // Four rows in all: the three of CA01 above plus the single CA02 row that the rolled
            // back block below checks with Assert.Single.
            Assert.Equal(4, mAccess.GetCtrlInfoPassDatas().Count);
            Assert.True(mAccess.Contains("CA02"));
            Assert.False(mAccess.Contains("ZZ"));
            // An item without rows yields an empty collection rather than null.
            Assert.Empty(mAccess.GetCtrlInfoPassData("ZZ"));
            Assert.False(mAccess.IsHasChild(A1));

            a1.UserID = "carl";
            // The second row has an empty ID; after Update it has a 36-character ID, so Update
            // gives new rows a generated ID.
            CtrlInfoPassDataCollection changes = new CtrlInfoPassDataCollection { a1, new CtrlInfoPassData { ID = "", ItemCode = "CA01", TargetCode = "00004G01", OrganCode = "O3", UserID = "dave", Portal = true, WaitAuditInfo = "w", AuditInfo = "a", AssignMode = 3 } };
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.Update(changes);
                CtrlInfoPassDataCollection stored = mAccess.GetCtrlInfoPassData("CA01");
                // Only two targets remain for CA01, so Update replaces all of an item's rows with
                // the collection passed, dropping a2 and a3.
                Assert.Equal(new[] { "00001G01", "00004G01" }, Targets("CA01"));
                Assert.Equal("carl", stored.Single(d => d.ID == A1).UserID);
                CtrlInfoPassData added = stored.Single(d => d.ID != A1);
                Assert.Equal(36, added.ID.Length);
                Assert.Equal(new object[] { "O3", "dave", true, "w", "a", (short)3 }, new object[] { added.OrganCode, added.UserID, added.Portal, added.WaitAuditInfo, added.AuditInfo, added.AssignMode });
                // CA02 is not in the collection, so its row is left alone.
                Assert.Single(mAccess.GetCtrlInfoPassData("CA02"));
            });
            // Reads ann again because the block's changes were rolled back.
            Assert.Equal("ann", mAccess.GetCtrlInfoPassData("CA01")[0].UserID);
        }

        [Fact]
        public void AdjustKeepsOnlyTargetsThatTheItemsRulesStillName()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Adjust keeps 00001G01 and drops CA01's other two targets, according to the rules
                // that still apply to the item.
                mAccess.Adjust("CA01");
                Assert.Equal(new[] { "00001G01" }, Targets("CA01"));
                mAccess.Adjust("CA02");
                // For CA02, Adjust keeps nothing, so the item has no rows left.
                Assert.False(mAccess.Contains("CA02"));
            });
            Assert.Equal(3, mAccess.GetCtrlInfoPassData("CA01").Count);
        }

        [Fact]
        public void DeleteTakesAnItemATargetGroupOrListedTargetsAndRefusesAnItemWithoutRows()
        {
            // Deleting an item that has no rows throws, with the resource key as the message.
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("ZZ")).Message);
            // Update refuses an empty collection before writing anything.
            Assert.Throws<ArgumentOutOfRangeException>(() => mAccess.Update(new CtrlInfoPassDataCollection()));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Removes CA01's targets of group G01, leaving only 00003G02.
                mAccess.Delete("CA01", "G01");
                Assert.Equal(new[] { "00003G02" }, Targets("CA01"));
                // A listed code with no stored row (00009G02) is accepted without error.
                mAccess.Delete("CA01", new ArrayList { "00003G02", "00009G02" });
                Assert.False(mAccess.Contains("CA01"));
                mAccess.Delete("CA02");
                Assert.Empty(mAccess.GetCtrlInfoPassDatas());
            });
            // All four seeded rows are back after the rollback.
            Assert.Equal(4, mAccess.GetCtrlInfoPassDatas().Count);
        }
    }
}
