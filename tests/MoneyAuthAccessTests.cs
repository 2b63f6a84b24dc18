/*
 * Checks how MoneyAuthAccess reads and writes the BG_MoneyAuth amount rights. Each call uses a new
 * access on one shared transaction. Describe flattens the rights into user|item|amount|group
 * strings in table order, so whole sets compare in one assertion. The updates write the whole
 * DataSet back; the tests cover kept ids, rows marked deleted, and a right removed by another call
 * in between. Each test ends by asserting, or relying on, the seeded pair being intact after the
 * rollback.
 */
using System;
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Every write runs in a transaction that the test rolls back, so the data stays as data_rights.sql has it.</summary>
    public class MoneyAuthAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Ids of the two seeded rights. They are used to check that stored ids survive an update
        /// and to delete a right by id.
        /// </summary>
        private static readonly Guid Bob = new Guid("AAAAAAAA-0000-0000-0000-000000000001");
        private static readonly Guid G02 = new Guid("AAAAAAAA-0000-0000-0000-000000000002");

        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;

        public MoneyAuthAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
        }

        /// <summary>
        /// A fresh access per call keeps a ShareString set by an earlier call out of the next
        /// assertion; all of them still share mTrans.
        /// </summary>
        private MoneyAuthAccess Access()
        {
            return new MoneyAuthAccess(mLogin, mTrans);
        }

        private string[] Describe()
        {
            // The amount is formatted to two places, so a stored 5000.5 compares as 5000.50;
            // bIsGroup prints as True or False.
            return Access().GetMoneyAuthData().Tables["BG_MoneyAuth"].Rows.Cast<DataRow>()
                .Select(r => r["cUserCode"] + "|" + r["cItemCode"] + "|" + ((decimal)r["fMoney"]).ToString("0.00") + "|" + r["bIsGroup"]).ToArray();
        }

        [Fact]
        public void GetMoneyAuthDataReadsTheAmountRights()
        {
            DataTable rights = Access().GetMoneyAuthData().Tables[0];
            Assert.Equal("BG_MoneyAuth", rights.TableName);
            Assert.Equal(new[] { Bob, G02 }, rights.Rows.Cast<DataRow>().Select(r => (Guid)r["cAuthID"]));
            Assert.Equal(new[] { "bob|I01|5000.50|False", "G02|I02|20000.00|True" }, Describe());
        }

        [Fact]
        public void UpdateMoneyAuthDataWritesTheWholeSetBackKeepingTheIdsOfStoredRights()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                MoneyAuthData data = Access().GetMoneyAuthData();
                DataTable rights = data.Tables[0];
                rights.Rows[0]["fMoney"] = 6000m;
                // SetModified marks an untouched row as changed, so the update handles it as well
                // even though no value differs.
                rights.Rows[1].SetModified();
                // The new row has a null id. The following assertions show it stored next to the
                // others, with the first seeded id still present.
                rights.Rows.Add(DBNull.Value, "carl", "I02", 100m, false);
                Assert.True(Access().UpdateMoneyAuthData(data));
                Assert.Equal(new[] { "bob|I01|6000.00|False", "carl|I02|100.00|False", "G02|I02|20000.00|True" }, Describe());
                Assert.Contains(Bob, Access().GetMoneyAuthData().Tables[0].Rows.Cast<DataRow>().Select(r => (Guid)r["cAuthID"]));
            });
        }

        [Fact]
        public void UpdateMoneyAuthDataKeepsTheUnchangedRightsAndLeavesOutTheDeletedOnes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                MoneyAuthData data = Access().GetMoneyAuthData();
                // Delete only marks the row, so it stays in the table with a deleted state; the
                // update then leaves it out of what is stored.
                data.Tables[0].Rows[1].Delete();
                data.Tables[0].Rows.Add(DBNull.Value, "carl", "I02", 100m, false);
                Assert.True(Access().UpdateMoneyAuthData(data));
                Assert.Equal(new[] { "bob|I01|5000.50|False", "carl|I02|100.00|False" }, Describe());
            });
        }

        [Fact]
        public void UpdateMoneyAuthDataRefusesASetWithARightDeletedMeanwhile()
        {
            // The set is read before the transaction, so it still holds the right that is deleted
            // inside it. The update then finds that stored right missing, returns false and sets
            // ShareString.
            MoneyAuthData data = Access().GetMoneyAuthData();
            data.Tables[0].Rows[0]["fMoney"] = 1m;
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The id is passed as a string, the same form DeleteMoneyAuthData takes below.
                Assert.True(Access().DeleteMoneyAuthData(Bob.ToString()));
                MoneyAuthAccess access = Access();
                Assert.False(access.UpdateMoneyAuthData(data));
                Assert.Equal("记录已经被其他人修改或删除", access.ShareString);
            });
            Assert.Equal(new[] { "bob|I01|5000.50|False", "G02|I02|20000.00|True" }, Describe());
        }

        [Fact]
        public void DeleteMoneyAuthDataDeletesOneRightAndReportsAMissingOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                MoneyAuthAccess access = Access();
                Assert.True(access.DeleteMoneyAuthData(G02.ToString()));
                Assert.Equal(new[] { "bob|I01|5000.50|False" }, Describe());
                // A second delete of the same id finds no row and returns false with a fixed
                // message in ShareString rather than throwing.
                Assert.False(access.DeleteMoneyAuthData(G02.ToString()));
                Assert.Equal("删除失败，并发错误", access.ShareString);
            });
            // Both seeded rights are back once the block has rolled back.
            Assert.Equal(2, Describe().Length);
        }
    }
}
