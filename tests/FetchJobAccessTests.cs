/*
 * Tests the fetch plan access, which stores each plan with its item codes and keeps one SQL Server
 * Agent job per plan in msdb. The Msdb helper reads the job's schedule, step command or count
 * straight from msdb's tables on the same wrapper, so each assert can check both the plan rows and
 * the job. Writes run inside StandIn.InRolledBackTransaction. The stale-stamp and missing-job
 * checks run outside it and then read the plan again to show that nothing changed.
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
    /// <summary>Fetch plans and their SQL Server Agent jobs (msdb's tables in the stand-in); writes are rolled back.</summary>
    public class FetchJobAccessTests : IClassFixture<StandIn>
    {
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly FetchJobAccess mAccess;

        public FetchJobAccessTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new FetchJobAccess(mLogin, mTrans);
        }

        /// <summary>A value of the plan's job in msdb, read on the wrapper's connection.</summary>
        private object Msdb(string sql, string jobName)
        {
            mTrans.Open();
            try
            {
                SqlCommand cmd = mTrans.NewCommand();
                cmd.CommandText = sql + " where j.name = @name";
                cmd.Parameters.AddWithValue("@name", jobName);
                return cmd.ExecuteScalar();
            }
            finally
            {
                mTrans.Close();
            }
        }

        /// <summary>
        /// Joins each job through sysjobschedules to its schedule and returns, comma-separated:
        /// freq_type, freq_interval, freq_relative_interval, freq_recurrence_factor,
        /// active_start_date and active_start_time.
        /// </summary>
        private const string Schedule = "select convert(varchar, s.freq_type) + ',' + convert(varchar, s.freq_interval) + ',' + convert(varchar, s.freq_relative_interval) + ',' + convert(varchar, s.freq_recurrence_factor) + ',' + convert(varchar, s.active_start_date) + ',' + convert(varchar, s.active_start_time) from msdb..sysjobs j join msdb..sysjobschedules js on js.job_id = j.job_id join msdb..sysschedules s on s.schedule_id = js.schedule_id";

        [Fact]
        public void UpdateFetchJobDataAddsAPlanWithItsJobThenChangesBoth()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Builds a new plan: a weekly run with Space 2 and Location 10, starting
                // 2024-03-04 07:15. "001" and "2024" come from the constructor and later appear in
                // the job name.
                FetchJobData plan = new FetchJobData("001", "2024") { PlanID = "FP10", PlanName = "周抓取", BeginPeriod = 2, EndPeriod = 4, Frequency = BGEnum.JobFrequencyEnum.Weekly, Space = 2, Location = 10, UserName = "demo", PlanDate = "2024-03-01", Startup = "2024-03-04 07:15:00", Script = "fetch FP10", IsStart = true };
                plan.ItemCodes.Add("I01");
                plan.ItemCodes.Add("I03");
                Assert.True(mAccess.UpdateFetchJobData(plan));

                FetchJobData read = mAccess.GetFetchPlanDataByPlanID("FP10");
                Assert.Equal(new object[] { "FP10", "周抓取", 2, 4, BGEnum.JobFrequencyEnum.Weekly, 2, 10, "demo", true, false }, new object[] { read.PlanID, read.PlanName, read.BeginPeriod, read.EndPeriod, read.Frequency, read.Space, read.Location, read.UserName, read.IsStart, read.IsDelete });
                Assert.Equal(new object[] { "I01", "I03" }, read.ItemCodes.ToArray());
                // Startup is compared as parsed dates, since it may read back in another text
                // format.
                Assert.Equal(DateTime.Parse("2024-03-04 07:15:00"), DateTime.Parse(read.Startup));
                Assert.Equal(plan.JobID, read.JobID);
                // Job names are built as BGFetch_ followed by the two constructor values and the
                // plan ID, joined by underscores.
                Assert.Equal("BGFetch_001_2024_FP10", read.JobName);
                // Traced from the plan: freq_type 8 for Weekly, Location 10 as freq_interval,
                // Space 2 as recurrence factor, and Startup split into 20240304 and 71500.
                Assert.Equal("8,10,0,2,20240304,71500", Msdb(Schedule, read.JobName));
                // The stored step command has a space in front of the script.
                Assert.Equal(" fetch FP10", Msdb("select s.command from msdb..sysjobs j join msdb..sysjobsteps s on s.job_id = j.job_id", read.JobName));

                read.Frequency = BGEnum.JobFrequencyEnum.Yearly;
                read.Space = 12;
                read.Location = 8;
                read.IsStart = false;
                read.ItemCodes.Remove("I01");
                read.Script = "fetch FP10";
                Assert.True(mAccess.UpdateFetchJobData(read));
                FetchJobData changed = mAccess.GetFetchPlanDataByPlanID("FP10");
                Assert.Equal(new object[] { BGEnum.JobFrequencyEnum.Yearly, false, false }, new object[] { changed.Frequency, changed.IsStart, changed.IsDelete });
                Assert.Equal(new object[] { "I03" }, changed.ItemCodes.ToArray());
                // After the change to Yearly the values read 32,8,16,12: Location 8 as interval
                // and Space 12 as recurrence factor, while the start date and time stay the same.
                Assert.Equal("32,8,16,12,20240304,71500", Msdb(Schedule, read.JobName));
                // Exactly one job with this name remains, so the second save changed the existing
                // job in place.
                Assert.Equal(1, Msdb("select count(*) from msdb..sysjobs j", read.JobName));
            });
        }

        [Fact]
        public void UpdateJobStateDisablesAndEnablesTheJobAndFailsForAMissingOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Jobs are addressed by name here, and a plan's IsStart follows whether its job is
                // enabled.
                Assert.True(mAccess.UpdateJobState("BGFetch_001_2024_FP01", false));
                Assert.False(mAccess.GetFetchPlanDataByPlanID("FP01").IsStart);
                Assert.True(mAccess.UpdateJobState("BGFetch_001_2024_FP01", true));
                Assert.True(mAccess.GetFetchPlanDataByPlanID("FP01").IsStart);
            });
            // A missing job is not caught, so the SqlException from msdb reaches the caller.
            Assert.Throws<SqlException>(() => mAccess.UpdateJobState("BGFetch_001_2024_FP99", true));
        }

        [Fact]
        public void GetAllFetchPlansAndGetFetchPlanDataByPlanIDReadThePlansWithTheirJobsState()
        {
            FetchJobData[] plans = mAccess.GetAllFetchPlans().Where(p => p.PlanID.StartsWith("FP0")).ToArray();
            Assert.Equal(new[] { "FP01", "FP02", "FP03" }, plans.Select(p => p.PlanID));
            Assert.Equal(new object[] { "月度抓取", 1, 3, BGEnum.JobFrequencyEnum.Monthly, 1, 5, true, false }, new object[] { plans[0].PlanName, plans[0].BeginPeriod, plans[0].EndPeriod, plans[0].Frequency, plans[0].Space, plans[0].Location, plans[0].IsStart, plans[0].IsDelete });
            Assert.Equal(new object[] { BGEnum.JobFrequencyEnum.Yearly, false, true }, new object[] { plans[1].Frequency, plans[1].IsStart, plans[1].IsDelete });
            Assert.Equal(new object[] { BGEnum.JobFrequencyEnum.Daily, false, false }, new object[] { plans[2].Frequency, plans[2].IsStart, plans[2].IsDelete });
            Assert.NotEqual("", plans[0].Stamp);

            FetchJobData one = mAccess.GetFetchPlanDataByPlanID("FP01");
            // The ID is lowercased before comparing, since a uniqueidentifier may read back in
            // upper case.
            Assert.Equal("f0000000-0000-0000-0000-000000000001", one.JobID.ToLowerInvariant());
            Assert.Equal(new object[] { "I01", "I02" }, one.ItemCodes.ToArray());
            // A missing plan reads as null, not as an empty plan.
            Assert.Null(mAccess.GetFetchPlanDataByPlanID("FP99"));
        }

        [Fact]
        public void IsPlanNameExistFindsAStoredName()
        {
            Assert.True(mAccess.IsPlanNameExist("年度抓取"));
            Assert.False(mAccess.IsPlanNameExist("半年抓取"));
        }

        [Fact]
        public void DeleteFetchPlanDropsThePlanItsItemsAndItsJob()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.DeleteFetchPlan(mAccess.GetFetchPlanDataByPlanID("FP01"));
                Assert.Null(mAccess.GetFetchPlanDataByPlanID("FP01"));
                Assert.Equal(0, Msdb("select count(*) from msdb..sysjobs j", "BGFetch_001_2024_FP01"));
            });
            // DeleteJobs does not throw for a missing job; it returns false and leaves a message
            // in ShareString.
            Assert.False(mAccess.DeleteJobs("BGFetch_001_2024_FP99"));
            Assert.Equal("作业不存在！", mAccess.ShareString);
        }

        [Fact]
        public void AStaleStampOrAMissingJobRefusesTheChangeAndKeepsTheJob()
        {
            FetchJobData plan = mAccess.GetFetchPlanDataByPlanID("FP03");
            // A stamp that doesn't match the stored one marks the object as stale.
            plan.Stamp = "1.0000";
            AppException stale = Assert.Throws<AppException>(() => mAccess.DeleteFetchPlan(plan));
            Assert.Equal("System.Err.Update", stale.Message);
            // The refused delete left FP03 readable and not flagged as deleted.
            Assert.False(mAccess.GetFetchPlanDataByPlanID("FP03").IsDelete);
            plan = mAccess.GetFetchPlanDataByPlanID("FP01");
            plan.Stamp = "1.0000";
            plan.Script = "fetch FP01";
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.UpdateFetchJobData(plan)).Message);
            // The refused update kept both of FP01's item codes, so the item codes are not
            // replaced before the stamp check fails.
            Assert.Equal(2, mAccess.GetFetchPlanDataByPlanID("FP01").ItemCodes.Count);
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.DeleteFetchPlan(plan)).Message);
            Assert.Equal(2, mAccess.GetFetchPlanDataByPlanID("FP01").ItemCodes.Count);

            // FP02 has no job to drop, so deleting the plan throws with a message built from the
            // plan's name.
            AppException missing = Assert.Throws<AppException>(() => mAccess.DeleteFetchPlan(mAccess.GetFetchPlanDataByPlanID("FP02")));
            Assert.Equal("方案(年度抓取)的作业删除失败", missing.Message);
        }
    }
}
