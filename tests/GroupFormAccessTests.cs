using System;
using System.Collections;
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>GroupFormAccess on the group's forms of data_cell.sql (CLG1); writes run in a transaction rolled back.</summary>
    public class GroupFormAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly GroupFormAccess mAccess;
        private readonly FormAccess mLocal;

        public GroupFormAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new GroupFormAccess(login, mTrans);
            mLocal = new FormAccess(login, mTrans);
        }

        private static string[] Codes(FormCollection forms)
        {
            return forms.Cast<Form>().Select(f => f.Code).Where(c => c.StartsWith("CL")).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void GroupFormsAreSavedReadAndDeletedInTheGroupsTables()
        {
            FormContent content = new FormContent { BgForm = new Form { Code = "CLG9", Name = "集团新表", Type = BGEnum.FormType.InputForm, Designer = "demo" }, CaliberContents = new ArchiveContentCollection(), DelCaliberCombinations = new DataTable() };
            content.ItemTargets = new ItemTargetCollection
            {
                new ItemTarget { ItemCode = "CLC1", ItemGroup = "G", TargetCode = "B1300001", IsInputPoint = true, PeriodType = (BGEnum.PeriodType)1 },
                new ItemTarget { ItemCode = "CLC1", ItemGroup = "G", TargetCode = "B1200002", IsInputPoint = false }
            };
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.SaveFormContent(content);
                Assert.Equal("集团新表", mAccess.GetForm("CLG9").Name);
                Assert.Equal(new[] { "CLG1", "CLG9" }, Codes(mAccess.GetForms()));
                Assert.Equal(new[] { "CLG1" }, Codes(mLocal.GetForms()).Where(c => c.StartsWith("CLG")));
                Assert.Equal(new[] { "B1300001|True", "B1200002|False" }, mAccess.GetFormContent("CLG9").ItemTargets.Select(t => t.TargetCode + "|" + t.IsInputPoint));

                mAccess.Delete("CLG9");
                Assert.False(mAccess.Contain("CLG9"));
                Assert.Empty(mAccess.GetItemGroups("CLG9"));
                Assert.True(mLocal.Contain("CLG1"));
            });
            Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetForm("CLG9")).Message);
        }
    }
}
