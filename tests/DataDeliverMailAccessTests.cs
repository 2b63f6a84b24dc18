/*
 * Checks DataDeliverMailAccess on the seeded setting M1, with the access object and the tests
 * sharing one transaction. The first test changes M1 and inserts a new setting in one Update call,
 * then deletes the new one, all inside a rolled-back transaction. The second test shows the
 * failures for a differing stamp, an ID already taken and a missing ID, and then checks that M1 is
 * unchanged after them.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.DataExchange;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Mail delivery settings; writes are rolled back.</summary>
    public class DataDeliverMailAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly DataDeliverMailAccess mAccess;

        public DataDeliverMailAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new DataDeliverMailAccess(login, mTrans);
        }

        [Fact]
        public void UpdateAddsAndChangesSettingsAndDeleteRemovesOne()
        {
            // An empty ID matches no setting and gives null.
            Assert.Null(mAccess.GetDataDeliverMail(""));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                DataDeliverMail m1 = mAccess.GetDataDeliverMail("M1");
                Assert.Equal(new object[] { "smtp.example.com", 25, "bg", "pw" }, new object[] { m1.MailServer, m1.Port, m1.UserName, m1.PassWord });
                m1.Port = 465;
                // One Update both rewrites M1, which carries its stored stamp, and inserts a
                // setting that starts with an empty ID.
                mAccess.Update(new DataDeliverMailCollection { m1, new DataDeliverMail { ID = "", MailServer = "mail.example.org", Port = 587, UserName = "u2", PassWord = "p2" } });

                DataDeliverMail[] mails = mAccess.GetDataDeliverMails().ToArray();
                Assert.Equal(465, mails.Single(m => m.ID == "M1").Port);
                // The inserted setting is told apart by having an ID other than M1.
                DataDeliverMail added = mails.Single(m => m.ID != "M1");
                Assert.Equal(new object[] { "mail.example.org", 587, "u2", "p2" }, new object[] { added.MailServer, added.Port, added.UserName, added.PassWord });

                mAccess.Delete(added.ID);
                Assert.False(mAccess.Contains(added.ID));
                Assert.True(mAccess.Contains("M1"));
            });
        }

        [Fact]
        public void UpdateRefusesAStaleStampOrATakenIdAndDeleteAMissingRow()
        {
            DataDeliverMail stale = mAccess.GetDataDeliverMail("M1");
            // A stamp that differs from the stored one makes Update fail rather than overwrite the
            // row.
            stale.Stamp = "1.0000";
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.Update(new DataDeliverMailCollection { stale })).Message);
            // An empty stamp asks for an insert, which fails because M1 already exists.
            DataDeliverMail taken = new DataDeliverMail { ID = "M1", MailServer = "x", Stamp = "" };
            Assert.Equal("System.Err.Insert", Assert.Throws<AppException>(() => mAccess.Update(new DataDeliverMailCollection { taken })).Message);
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("M9")).Message);
            // None of the failed calls changed M1's stored port of 25.
            Assert.Equal(25, mAccess.GetDataDeliverMail("M1").Port);
        }
    }
}
