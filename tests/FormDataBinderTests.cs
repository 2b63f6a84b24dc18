/*
 * Tests FormDataBinder by handing it readers opened with hand-written queries shaped like the form
 * command manager's reads. One reader is bound in a single call into input item target groups with
 * their form codes. The other is bound one row at a time into form constitutes with their
 * calibers. The wrapper is opened once around both reads and closed in finally.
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
    /// <summary>The binder fills form objects from the readers FormAccess hands it, in the shape of the form command manager's reads.</summary>
    public class FormDataBinderTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;

        public FormDataBinderTests(StandIn standIn)
        {
            mTrans = standIn.NewTransaction(standIn.Login());
        }

        /// <summary>
        /// The wrapper must already be open; the caller closes the reader.
        /// </summary>
        private SqlDataReader Read(string sql)
        {
            SqlCommand cmd = mTrans.NewCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteReader();
        }

        [Fact]
        public void BindsInputItemTargetGroupsWithTheirFormsAndTheConstitutesOfAForm()
        {
            mTrans.Open();
            try
            {
                // As FormAccess.GetInputFormCodes binds the input groups of the pairs asked for.
                SqlDataReader dr = Read("select cFormCode,cItemCode,cTargetGroup,iPeriodType,bInput from BG_FormItemTargetGroup where bInput=1 and ((cItemCode=N'FM01' and cTargetGroup=N'001') or (cItemCode=N'FM02' and cTargetGroup=N'001'))");
                Hashtable formCodes;
                ItemTargetGroupCollection groups;
                new FormDataBinder(dr).BindItemTargetGroup(out formCodes, out groups);
                Assert.True(dr.IsClosed);
                Assert.Equal(new[] { "FM01#001", "FM02#001" }, groups.Select(g => g.HashKey).OrderBy(k => k));
                Assert.Equal((BGEnum.PeriodType)1, groups["FM02#001"].PeriodType);
                Assert.True(groups.GetItemTargetGroup("FM01", "001").IsInput);
                // Both groups belong to the seeded form FM1.
                Assert.Equal("FM1", formCodes["FM02#001"]);

                // As FormAccess.GetFormConstitute reads each row and binds it, each caliber read as [Archive.<key>].
                Form form = new Form();
                form.CaliberKeys.Add("Organ");
                dr = Read("select t.cItemCode,t.cTargetCode,g.iPeriodType,c.cCaliberCode as [Archive.Organ] from BG_FormItemTarget t"
                    + " inner join BG_FormItemTargetGroup g on g.cFormCode=t.cFormCode and g.cItemCode=t.cItemCode and right(t.cTargetCode,3)=g.cTargetGroup"
                    + " inner join BG_FormCaliber c on c.cFormCode=t.cFormCode where t.cFormCode=N'FM1' and g.bInput=1 order by t.iOrder,c.iOrder");
                FormDataBinder binder = new FormDataBinder(dr);
                // BindFormConstitute binds only the current row, so the reader is advanced before
                // each call. The expected four rows are two input items times the two Organ
                // caliber codes.
                FormConstitute[] constitutes = Enumerable.Range(0, 4).Select(i => { Assert.True(dr.Read()); return binder.BindFormConstitute(form); }).ToArray();
                Assert.False(dr.Read());
                // The reader is closed by hand, since the binder is not asked to read to the end
                // here.
                dr.Close();
                // Constitutes are keyed as item#target#caliber code, and the caliber comes from
                // the [Archive.Organ] column that matches the form's caliber key.
                Assert.Equal(new[] { "FM01#B1001#0101", "FM01#B1001#0102", "FM02#B1001#0101", "FM02#B1001#0102" }, constitutes.Select(c => c.HashKey));
                Assert.Equal((BGEnum.PeriodType)1, constitutes[3].PeriodType);
                Assert.Equal("Organ", constitutes[3].Calibers.Single().CaliberKey);
            }
            finally
            {
                mTrans.Close();
            }
        }
    }
}
