/*
 * Exercises CtrlVersionAccess against the fixture database, with the access object and the tests
 * sharing one transaction. Reads run directly. Every write runs inside
 * StandIn.InRolledBackTransaction, and the assertion after each block checks that the seeded
 * state, version V01 alone, is back. The two tests cover reads, batch inserts and updates keyed by
 * stamp, parent and child codes, and the messages for missing, duplicate and parent codes.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    public class CtrlVersionAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        /// <summary>
        /// Built on mTrans, so its statements run in the same transaction that
        /// InRolledBackTransaction rolls back.
        /// </summary>
        private readonly CtrlVersionAccess mAccess;

        public CtrlVersionAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new CtrlVersionAccess(login, mTrans);
        }

        private static CtrlVersionCollection Versions(params CtrlVersion[] versions)
        {
            CtrlVersionCollection c = new CtrlVersionCollection();
            foreach (CtrlVersion v in versions)
                c.Add(v);
            return c;
        }

        /// <summary>
        /// An empty stamp makes Update insert the version. A stamp read from the database makes it
        /// rewrite the stored row, as V01 shows in both tests.
        /// </summary>
        private static CtrlVersion Version(string code, string stamp)
        {
            return new CtrlVersion { VersionCode = code, Stamp = stamp };
        }

        [Fact]
        public void ControlVersionsAreReadAddedUpdatedAndDeleted()
        {
            CtrlVersion v01 = mAccess.GetCtrlVersion("V01");
            Assert.NotEqual("", v01.Stamp);
            Assert.Null(mAccess.GetCtrlVersion("V99"));
            Assert.False(mAccess.Contains("V99"));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // 01 and 0101 carry empty stamps and are inserted. V01 carries its current stamp
                // and is updated, which leaves it with a new stamp.
                mAccess.Update(Versions(Version("01", ""), Version("0101", ""), Version("V01", v01.Stamp)));
                CtrlVersionCollection all = mAccess.GetCtrlVersions();
                Assert.Equal(new[] { "01", "0101", "V01" }, all.Values.Select(v => v.VersionCode));
                Assert.NotEqual(v01.Stamp, all["V01"].Stamp);
                Assert.True(mAccess.Contains("0101"));
                // 0101 sits below 01 here, so 01 reports a child and 0101 none.
                Assert.True(mAccess.IsHasChild("01"));
                Assert.False(mAccess.IsHasChild("0101"));

                mAccess.Delete("0101");
                Assert.False(mAccess.Contains("0101"));
                // Delete with no code empties the whole table, but only until the rollback
                // restores V01.
                mAccess.Delete();
                Assert.Empty(mAccess.GetCtrlVersions());
            });
            Assert.Equal(new[] { "V01" }, mAccess.GetCtrlVersions().Values.Select(v => v.VersionCode));
        }

        [Fact]
        public void DeleteRefusesAParentAndAMissingCodeAndUpdateUndoesTheWholeBatch()
        {
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("V99")).Message);
            // V02 comes first in the batch yet is not kept after V01 fails as a duplicate insert,
            // so the failure undoes the whole Update.
            Assert.Equal("System.Err.Insert", Assert.Throws<AppException>(() => mAccess.Update(Versions(Version("V02", ""), Version("V01", "")))).Message);
            Assert.False(mAccess.Contains("V02"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.Update(Versions(Version("02", ""), Version("0201", "")));
                // 0201 lies below 02, so deleting 02 is refused with the HasChild key.
                Assert.Equal("System.Err.HasChild", Assert.Throws<AppException>(() => mAccess.Delete("02")).Message);
            });
            Assert.False(mAccess.Contains("02"));
        }
    }
}
