using System;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using Xunit;

namespace Budget.Tests
{
    public class AnalysisConditionAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;

        public AnalysisConditionAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
        }

        [Fact]
        public void SaveReadAndDeleteKeepNothingAndReadNothing()
        {
            var login = mStandIn.Login();
            AnalysisConditionAccess access = new AnalysisConditionAccess(login, mStandIn.NewTransaction(login));
            access.Save("F01", new AnalysisCondition());
            access.Save("F02", new AnalysisCondition());
            Assert.Null(access.GetAnalysisCondition("F01"));
            access.Delete("F02");
            Assert.Null(access.GetAnalysisCondition("F02"));
        }
    }
}
