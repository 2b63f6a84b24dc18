/*
 * Tests the form formula access. Formulas are read by form or by ID, added and changed in one
 * Update, and deleted by ID or by form. Each write is refused for a stale stamp, a missing form, a
 * formula that has a child, or a missing ID. Writes that succeed run in a rolled-back transaction,
 * and the last test reads FF02 again to show the refused update wrote nothing.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>The formulas of budget forms; writes are rolled back.</summary>
    public class FormformulaAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly FormformulaAccess mAccess;

        public FormformulaAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new FormformulaAccess(login, mTrans);
        }

        [Fact]
        public void GetFormformulasByFormReadsAFormsFormulas()
        {
            Formformula[] f01 = mAccess.GetFormformulasByForm("F01").ToArray();
            // A form's formulas read in ID order, and an unknown form reads as an empty
            // collection.
            Assert.Equal(new[] { "FF01", "FF0101" }, f01.Select(f => f.ID));
            Assert.Equal(new object[] { "F01", 1, "合计不符", "A1=B1+C1" }, new object[] { f01[0].FormCode, f01[0].Type, f01[0].ErrInfo, f01[0].Formula });
            Assert.Empty(mAccess.GetFormformulasByForm("F09"));
        }

        [Fact]
        public void UpdateAddsAndChangesFormulas()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Formformula ff02 = mAccess.GetFormformula("FF02");
                ff02.Formula = "B3<C3";
                mAccess.Update(new FormformulaCollection { ff02, new Formformula { ID = "", FormCode = "F02", Type = 3, ErrInfo = "为负", Formula = "D3>=0" } });
                Formformula[] f02 = mAccess.GetFormformulasByForm("F02").ToArray();
                Assert.Equal("B3<C3", f02.Single(f => f.ID == "FF02").Formula);
                Formformula added = f02.Single(f => f.ID != "FF02");
                Assert.Equal(new object[] { 3, "为负", "D3>=0", 36 }, new object[] { added.Type, added.ErrInfo, added.Formula, added.ID.Length });
            });
        }

        [Fact]
        public void DeleteAndDeleteByFormCodeRemoveFormulasAndTheirParentsLoseAChild()
        {
            Assert.True(mAccess.IsHasChild("FF01"));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // FF0101 is FF01's child, and deleting it leaves FF01 with no child, so FF01
                // becomes deletable.
                mAccess.Delete("FF0101");
                Assert.False(mAccess.Contains("FF0101"));
                Assert.True(mAccess.Contains("FF01"));
                Assert.False(mAccess.IsHasChild("FF01"));
                // Deleting by form removes only F01's formulas; F02's single formula stays.
                mAccess.DeleteByFormCode("F01");
                Assert.Empty(mAccess.GetFormformulasByForm("F01"));
                Assert.Single(mAccess.GetFormformulasByForm("F02"));
            });
        }

        [Fact]
        public void TheWritesRefuseAStaleStampAMissingFormAParentAndAMissingRow()
        {
            Formformula stale = mAccess.GetFormformula("FF02");
            stale.Stamp = "1.0000";
            Assert.Equal("System.Err.Update", Assert.Throws<AppException>(() => mAccess.Update(new FormformulaCollection { stale })).Message);
            Formformula noForm = new Formformula { ID = "", FormCode = "F09", Formula = "A1>0" };
            // A missing form throws a plain Exception, not an AppException, and Assert.Throws
            // requires that exact type.
            Assert.Equal("请确定预算表是否存在。", Assert.Throws<Exception>(() => mAccess.Update(new FormformulaCollection { noForm })).Message);
            // FF01 still has FF0101 as its child, so it cannot be deleted.
            Assert.Equal("System.Err.HasChild", Assert.Throws<AppException>(() => mAccess.Delete("FF01")).Message);
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("FF09")).Message);
            Assert.Equal("B3<=C3", mAccess.GetFormformula("FF02").Formula);
        }
    }
}
