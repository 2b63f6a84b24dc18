/*
 * Exercises GroupFormAccess on the group's form tables. A FormAccess on the same login and
 * transaction shows that the local form tables are not touched. Each test saves form CLG9 through
 * SaveGroupFormWithTwoItemGroups inside a rolled-back transaction. It then reads the form back
 * through form, style, hypothesis, item and name queries, and deletes it.
 */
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

        /// <summary>
        /// Returns the form codes that start with CL, sorted, so seed forms with other prefixes and
        /// the order of the collection do not affect the comparisons.
        /// </summary>
        private static string[] Codes(FormCollection forms)
        {
            return forms.Cast<Form>().Select(f => f.Code).Where(c => c.StartsWith("CL")).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void GroupFormsAreSavedReadAndDeletedInTheGroupsTables()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SaveGroupFormWithTwoItemGroups();
                Assert.Equal("集团新表", mAccess.GetForm("CLG9").Name);
                Assert.Equal(new[] { "CLG1", "CLG9" }, Codes(mAccess.GetForms()));
                // CLG9 is missing from FormAccess, so the save wrote only to the group tables; the
                // seeded CLG1 shows up through both access objects.
                Assert.Equal(new[] { "CLG1" }, Codes(mLocal.GetForms()).Where(c => c.StartsWith("CLG")));
                // The item targets come back in the order they were saved, each with its
                // input-point flag.
                Assert.Equal(new[] { "B1300001|True", "B1200002|False" }, mAccess.GetFormContent("CLG9").ItemTargets.Select(t => t.TargetCode + "|" + t.IsInputPoint));

                // After Delete, Contain and GetItemGroups find nothing while the local CLG1 stays.
                // After the rollback, GetForm on the unknown code throws AppException with the
                // message Form.Deleted.
                mAccess.Delete("CLG9");
                Assert.False(mAccess.Contain("CLG9"));
                Assert.Empty(mAccess.GetItemGroups("CLG9"));
                Assert.True(mLocal.Contain("CLG1"));
            });
            Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetForm("CLG9")).Message);
        }

        /// <summary>A group form CLG9 saved in the transaction with item CLG9I (input, group G) and CLC1 (group H).</summary>
        private void SaveGroupFormWithTwoItemGroups()
        {
            // CLG9I is stored as an item so that the later item queries (GetUsedItems,
            // GetInputItems, GetItemRef) can find it through this form.
            StandIn.Run(mTrans, "INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'CLG9I', N'集团项目')");
            // CaliberContents and DelCaliberCombinations are given empty objects instead of being
            // left null.
            FormContent content = new FormContent { BgForm = new Form { Code = "CLG9", Name = "集团新表", Type = BGEnum.FormType.InputForm, Designer = "demo" }, CaliberContents = new ArchiveContentCollection(), DelCaliberCombinations = new DataTable() };
            content.ItemTargets = new ItemTargetCollection
            {
                new ItemTarget { ItemCode = "CLG9I", ItemGroup = "G", TargetCode = "B1300001", IsInputPoint = true, PeriodType = (BGEnum.PeriodType)1 },
                new ItemTarget { ItemCode = "CLC1", ItemGroup = "H", TargetCode = "B1200002", IsInputPoint = false }
            };
            mAccess.SaveFormContent(content);
        }

        [Fact]
        public void GroupFormsStyleAndHypothesesAreWrittenToTheGroupsTables()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SaveGroupFormWithTwoItemGroups();
                StyleData style = mAccess.GetStyleData("CLG9");
                // Only Form is kept from the first read. The option, file and DynamicRefRow are
                // replaced, and the read-back checks DynamicRefRow.
                mAccess.SaveStyleData(new StyleData { Form = style.Form, StyleOption = "<S/>", StyleFile = new byte[] { 1 }, DynamicRefRow = 8 });
                Assert.Equal(8, mAccess.GetStyleData("CLG9").DynamicRefRow);

                // The hypothesis uses column -1 with the ByColumn dimension. It can be read
                // through GroupFormAccess but not FormAccess. Delete also clears its
                // BG_GroupFormHypothesis row, which StandIn.Rows then returns as an empty string.
                mAccess.SaveHypConstitute("CLG9", new FormHypothesisCollection { new FormHypothesis { Col = -1, Row = 2, HypCode = "FXH2", Dimension = BGEnum.HypothesisDimension.ByColumn } });
                Assert.Equal("FXH2", mAccess.GetFormHypothesis("CLG9").Single().HypCode);
                Assert.Empty(mLocal.GetFormHypothesis("CLG9"));
                mAccess.Delete("CLG9");
                Assert.Equal("", StandIn.Rows(mTrans, "SELECT cHypCode FROM BG_GroupFormHypothesis WHERE cFormCode = N'CLG9'"));
            });
        }

        [Fact]
        public void GroupFormsItemsAndNamesAreReadFromTheGroupsTables()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                SaveGroupFormWithTwoItemGroups();
                Assert.True(mAccess.IsHaveMoreItemGroup("CLG9"));
                Assert.Contains("CLG9I", mAccess.GetUsedItems().Cast<Item>().Select(i => i.ItemCode));
                Assert.DoesNotContain("CLG9I", mLocal.GetUsedItems().Cast<Item>().Select(i => i.ItemCode));
                // CLG9I, which has an input-point target, is returned as an input item.
                Assert.Equal(new object[] { "CLG9I" }, mAccess.GetInputItems(new ArrayList { "CLG9I" }).ToArray());
                Assert.Equal(new[] { "CLG9" }, Codes(mAccess.GetItemRef("CLG9I")));
                // Part of the form name is enough to match CLG9. The first argument is empty here
                // and in GetCodeName.
                Assert.Equal(new[] { "CLG9" }, mAccess.GetMatchedItems("", new QueryCondition { MatchCodeOrName = "集团新" }).Cast<Form>().Select(f => f.Code));
                Assert.Equal("集团新表", mAccess.GetCodeName("", "CLG9").Name);
                // The input target B1300001 of CLG9I leads to target group 001.
                Assert.Equal(new[] { "001" }, mAccess.GetInputTargetGroupsByItemCode("CLG9I").Cast<TargetGroup>().Select(g => g.Code));
            });
        }
    }
}
