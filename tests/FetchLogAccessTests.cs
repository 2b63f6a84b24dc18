/*
 * Tests the fetch log access. Logs are added in a batch and read newest first, and a single log
 * can be read, found or deleted by its key. Deleting a missing key is refused. The adding test
 * runs in a rolled-back transaction.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Fetch logs; writes are rolled back.</summary>
    public class FetchLogAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly FetchLogAccess mAccess;

        public FetchLogAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new FetchLogAccess(login, mTrans);
        }

        [Fact]
        public void UpdateAddsLogsThatReadNewestFirstAndDeleteRemovesOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // No FLId is set here, so the access gives each new log its key. FetchDate is
                // accepted with or without a time.
                mAccess.Update(new FetchLogCollection
                {
                    new FetchLog { FetchDate = "2024-04-01 10:00:00", BeginPeriod = 1, EndPeriod = 3, CheckOutPeriod = 3, Result = "成功" },
                    new FetchLog { FetchDate = "2024-05-01", BeginPeriod = 4, EndPeriod = 5, CheckOutPeriod = 0, Result = "" },
                });
                FetchLog[] logs = mAccess.GetFetchLogs().ToArray();
                // The May log comes first, then the April one, then the two seeded logs. Each
                // seeded log has begin period 1.
                Assert.Equal(new short[] { 4, 1, 1, 1 }, logs.Select(l => l.BeginPeriod));
                Assert.Equal(new object[] { DateTime.Parse("2024-04-01 10:00:00"), (short)3, (short)3, "成功" }, new object[] { DateTime.Parse(logs[1].FetchDate), logs[1].EndPeriod, logs[1].CheckOutPeriod, logs[1].Result });
                // logs[2] is a seeded log whose result is read by key.
                Assert.Equal("失败", mAccess.GetFetchLog(logs[2].FLId).Result);

                mAccess.Delete(logs[1].FLId);
                Assert.False(mAccess.Contains(logs[1].FLId));
                // Four logs were read before the delete, so three remain.
                Assert.Equal(3, mAccess.GetFetchLogs().Count);
            });
        }

        [Fact]
        public void AMissingLogReadsAsNoneAndCannotBeDeleted()
        {
            const string missing = "F1000000-0000-0000-0000-000000000099";
            Assert.True(mAccess.Contains("F1000000-0000-0000-0000-000000000001"));
            Assert.False(mAccess.Contains(missing));
            Assert.Null(mAccess.GetFetchLog(missing));
            // A missing key makes Delete throw rather than do nothing.
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete(missing)).Message);
        }
    }
}
