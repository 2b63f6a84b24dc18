/*
 * Checks that saving hypothesis values at submission replaces a form's values for each organ it
 * names, and that reading them back drops repeated codes. Nothing here rolls the writes back, so
 * the finally block saves the seeded H01 and H02 of MK01 at 0101 again, even when an assertion
 * fails.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>data_making.sql holds H01 and H02 of MK01 at 0101 and H01 at 0102, in V01.</summary>
    public class MakingHypothesisAccessTests : IClassFixture<StandIn>
    {
        private readonly MakingHypothesisAccess mAccess;

        public MakingHypothesisAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mAccess = new MakingHypothesisAccess(login, standIn.NewTransaction(login));
        }

        /// <summary>
        /// Builds a value for MK01 in V01; only the hypothesis code, value and organ vary.
        /// </summary>
        private static FormHypothesisValue Value(string hyp, double value, string organ = "0101")
        {
            FormHypothesisValue v = new FormHypothesisValue();
            v.VersionCode = "V01";
            v.FormCode = "MK01";
            v.OrganCode = organ;
            v.HypCode = hyp;
            v.HypValue = value;
            return v;
        }

        private string Read(string organ)
        {
            // Joins code=value pairs sorted as text, so the result does not depend on read order.
            // A double of 2 prints as 2.
            return string.Join(",", mAccess.ReadHypothesisWhenSubmitAfter("V01", "MK01", organ).Select(v => v.HypCode + "=" + v.HypValue).OrderBy(s => s));
        }

        [Fact]
        public void SavingReplacesTheFormsValuesAndReadingDropsRepeats()
        {
            Assert.Equal("H01=1.5,H02=2", Read("0101"));
            // Saving an empty collection leaves the stored values as they were.
            mAccess.SaveHypothesisWhenSubmit(new FormHypothesisValueCollection());
            Assert.Equal("H01=1.5,H02=2", Read("0101"));

            FormHypothesisValueCollection values = new FormHypothesisValueCollection();
            values.Add(Value("H01", 3.25));
            values.Add(Value("H03", 4));
            // H03 is added twice, and the read shows it once.
            values.Add(Value("H03", 4));
            try
            {
                mAccess.SaveHypothesisWhenSubmit(values);
                Assert.Equal("H01=3.25,H03=4", Read("0101"));
                // Organ 0102 keeps its own H01, so the save replaced values only at 0101.
                Assert.Equal("H01=9", Read("0102"));
                Assert.Empty(mAccess.ReadHypothesisWhenSubmitAfter("V01", "MK09", "0101"));
            }
            finally
            {
                values.Clear();
                values.Add(Value("H01", 1.5));
                values.Add(Value("H02", 2));
                mAccess.SaveHypothesisWhenSubmit(values);
            }
        }
    }
}
