/*
 * Tests OrganAccess over the organization tree, whose test codes start with 9 and nest by prefix,
 * such as 91, 9101 and 910201. Mine keeps only those codes, so other organizations in the account
 * do not matter. Reads use the fixture's login, and As logs in as another user on a separate
 * transaction to check granted units. Writes run in rolled-back transactions, and assertions after
 * each block show the tree as it was. Refusals are AppExceptions carrying either a resource key or
 * a full message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>The organizations of data_organ.sql (91 and the codes below it); writes run in rolled-back transactions.</summary>
    public class OrganAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly OrganAccess mAccess;

        public OrganAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new OrganAccess(mLogin, mTrans);
        }

        /// <summary>The codes of this area's organizations (they start with 9), in the order given.</summary>
        private static string[] Mine(IEnumerable organs)
        {
            return organs.Cast<Organ>().Select(o => o.OrganCode).Where(c => c.StartsWith("9")).ToArray();
        }

        /// <summary>
        /// Logs into account 001 for year 2024 on the fixture's server as the given user. It
        /// returns an access on a new transaction for that login, so that user's rights decide what
        /// is returned.
        /// </summary>
        private OrganAccess As(string user, string password)
        {
            LoginAccess access = new LoginAccess();
            Assert.True(access.Login("BG", "001", "2024", user, password, "2024-03-01", mStandIn.Server, ""));
            LoginData login = access.GetLoginData();
            return new OrganAccess(login, mStandIn.NewTransaction(login));
        }

        private static Organ New(string code, string name)
        {
            return new Organ { OrganCode = code, OrganName = name };
        }

        /// <summary>Form TOF1 drawn up by 9101 and 910201, inside the test's transaction (other areas list every form's units).</summary>
        private const string FormOrgans = "insert into BG_Form (cFormCode, cFormName) values ('TOF1', 'TO表') insert into BG_FormOrgan (cFormCode, cOrganCode) values ('TOF1', '9101') insert into BG_FormOrgan (cFormCode, cOrganCode) values ('TOF1', '910201')";

        [Fact]
        public void GetOrganGetOrgansChildrenAndAncestorsReadTheTree()
        {
            Organ hq = mAccess.GetOrgan("91");
            Assert.Equal("TO总部", hq.OrganName);
            Assert.Equal("hq@to", hq.EMail);
            Assert.Equal("TO甲", hq.OrganClass);
            Assert.Equal((short)1, hq.Source);
            Assert.NotEqual("", hq.Stamp);
            // 9101 is the unit read with UpOrgan set, the one GetUpOrgans returns below.
            Assert.True(mAccess.GetOrgan("9101").UpOrgan);
            Assert.Null(mAccess.GetOrgan("9199"));
            Assert.Equal(new[] { "91", "9101", "9102", "910201", "9103" }, Mine(mAccess.GetOrgans()));
            Assert.Equal(new[] { "9101", "9102", "910201", "9103" }, Mine(mAccess.GetChildOrgans("91")));
            // The result holds 9102 itself along with 91. Its order is not fixed, so it is sorted
            // before comparing.
            Assert.Equal(new[] { "91", "9102", "910201" }, Mine(mAccess.GetAncestorOrgans("9102")).OrderBy(c => c));
        }

        [Fact]
        public void GetOrgansByAuthGivesAnAdministratorAllAndOthersTheirGrantedUnitsWithTheUnitsAbove()
        {
            // The fixture's login sees the same units as GetOrgans, in the same order.
            Assert.Equal(Mine(mAccess.GetOrgans()), Mine(mAccess.GetOrgansByAuth()));
            // A user other than the fixture's login gets its granted units plus the units above
            // them: one user gets 9101 and 91, the other 910201 with 9102 and 91.
            Assert.Equal(new[] { "91", "9101" }, Mine(As("bob", "b").GetOrgansByAuth()));
            Assert.Equal(new[] { "91", "9102", "910201" }, Mine(As("carl", "c").GetOrgansByAuth()));
        }

        [Fact]
        public void GetOrgansByFormCodeAndByFormOrganGiveTheFormsUnitsWithTheUnitsAbove()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                StandIn.Run(mTrans, FormOrgans);
                // The form's units 9101 and 910201 come with their parents 9102 and 91, while 9103
                // is left out. An unknown form gives an empty list.
                Assert.Equal(new[] { "91", "9101", "9102", "910201" }, Mine(mAccess.GetOrgansByFormCode("TOF1")));
                Assert.Empty(mAccess.GetOrgansByFormCode("TOF9"));
                // GetOrgansByFormOrgan covers every form's units; within the 9 range only TOF1's
                // rows exist, so the result matches.
                Assert.Equal(new[] { "91", "9101", "9102", "910201" }, Mine(mAccess.GetOrgansByFormOrgan()));
            });
        }

        [Fact]
        public void TheOwnParentUpperAndFirstOrganizationsAndTheClassesAreRead()
        {
            Assert.Equal("01", mAccess.GetOwnerOrgan().OrganCode);
            Assert.True(mAccess.GetParentOrgan().Parent);
            Assert.Equal(new[] { "9101" }, Mine(mAccess.GetUpOrgans()));
            // The first organization's code has two characters, the length of a top-level code.
            Assert.Equal(2, mAccess.GetFirstOrgan().OrganCode.Length);
            ArrayList classes = mAccess.GetOrganClasses();
            Assert.Contains("TO甲", classes.Cast<string>());
            Assert.Equal(1, classes.Cast<string>().Count(c => c == "TO乙"));
        }

        [Fact]
        public void GetOwnerOrganThrowsWhenNoUnitIsTheOwnOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // With no unit flagged bOwner, GetOwnerOrgan throws instead of returning null.
                StandIn.Run(mTrans, "update BG_Organ set bOwner=0");
                Assert.Equal("没有本级机构！", Assert.Throws<AppException>(() => mAccess.GetOwnerOrgan()).Message);
            });
        }

        [Fact]
        public void ContainsAndIsHasChildSeeTheCodesBelow()
        {
            Assert.True(mAccess.Contains("910201"));
            Assert.False(mAccess.Contains("9199"));
            // IsHasChild is true for 9102, which has 910201 below it, and false for 9101, which
            // has none.
            Assert.True(mAccess.IsHasChild("9102"));
            Assert.False(mAccess.IsHasChild("9101"));
        }

        [Fact]
        public void UpdateInsertsNewOrganizationsParentsInTheBatchAndUpdatesOneWithItsStamp()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                OrganCollection batch = new OrganCollection();
                // The child 910401 comes before its parent 9104 in the batch and is still
                // inserted, so the parent check takes units from the same batch into account.
                batch.Add(New("910401", "TO四部一组"));
                batch.Add(New("9104", "TO四部"));
                Organ two = mAccess.GetOrgan("9102");
                two.OrganName = "TO二部新";
                two.AuditAuth = true;
                // The edited 9102 keeps the stamp GetOrgan gave it, so its update passes the stamp
                // check.
                batch.Add(two);
                Assert.True(mAccess.Update(batch));
                Assert.Equal("TO四部一组", mAccess.GetOrgan("910401").OrganName);
                Assert.True(mAccess.GetOrgan("9102").AuditAuth);
                Assert.Equal("TO二部新", mAccess.GetOrgan("9102").OrganName);
            });
            // After the rollback the new parent is gone as well as its child.
            Assert.False(mAccess.Contains("9104"));
        }

        [Fact]
        public void UpdateRefusesStaleStampsTakenCodesWrongLengthsMissingParentsAndASecondReportingUnit()
        {
            Organ stale = mAccess.GetOrgan("9103");
            stale.Stamp = "1";
            Organ taken = New("9103", "again");
            Organ up = New("910101", "TO一部一组");
            up.UpOrgan = true;
            // Each case runs alone in its own batch: a stamp that no longer matches, a code
            // already taken, a three-character code that breaks the code rule, a code whose parent
            // 9199 does not exist, and a reporting unit under 9101, which is itself one.
            // StartsWith allows messages that carry more text after the key.
            var cases = new[] { Tuple.Create(stale, "System.Err.Update"), Tuple.Create(taken, "System.Err.Insert"),
                Tuple.Create(New("910", "x"), "System.Err.CodeRule"), Tuple.Create(New("919901", "x"), "System.Err.NotParentCode"),
                Tuple.Create(up, "编码为:910101的机构所在的机构链中已经定义了上报机构") };
            foreach (var c in cases)
            {
                OrganCollection batch = new OrganCollection();
                batch.Add(c.Item1);
                Assert.StartsWith(c.Item2, Assert.Throws<AppException>(() => mAccess.Update(batch)).Message);
            }
            // 9103 keeps its name, so none of the refused batches wrote anything.
            Assert.Equal("TO三部", mAccess.GetOrgan("9103").OrganName);
        }

        [Fact]
        public void DeleteRemovesALeafAndRefusesAMissingCode()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Assert.True(mAccess.Delete("9103"));
                Assert.False(mAccess.Contains("9103"));
            });
            Assert.True(mAccess.Contains("9103"));
            // A missing code throws System.Err.Delete rather than returning false.
            Assert.Equal("System.Err.Delete", Assert.Throws<AppException>(() => mAccess.Delete("9199")).Message);
        }

        [Fact]
        public void DeleteRefusesAUnitWithUnitsBelowOrOneThatFillsForms()
        {
            // A unit with units below it is refused outright. Inside the block, the leaf 910201 is
            // refused because TOF1 lists it as a unit that draws up the form.
            Assert.Equal("System.Err.HasChild", Assert.Throws<AppException>(() => mAccess.Delete("9102")).Message);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                StandIn.Run(mTrans, FormOrgans);
                Assert.Equal("编码为:910201的机构，已经定义为编制机构，不允许删除，请先在编制机构指定模块将其删除",
                    Assert.Throws<AppException>(() => mAccess.Delete("910201")).Message);
            });
            Assert.True(mAccess.Contains("910201"));
        }

        [Fact]
        public void ImportDepartmentFillsAnEmptyRegisterWithTheUnitAndItsDepartments()
        {
            // Import is refused while BG_Organ holds any unit, so the block empties BG_FormOrgan
            // and then BG_Organ first.
            Assert.Equal("已经存在预算机构数据，无法导入部门档案！", Assert.Throws<AppException>(() => mAccess.ImportDepartment()).Message);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                StandIn.Run(mTrans, "delete from BG_FormOrgan delete from BG_Organ");
                mAccess.ImportDepartment();
                // The account's unit becomes organ 0, flagged as owner and with the audit right,
                // and the departments 001 and 00101 are placed below it. The organization code
                // rule is then 122.
                Organ unit = mAccess.GetOrgan("0");
                Assert.Equal("演示单位", unit.OrganName);
                Assert.True(unit.Owner);
                Assert.True(unit.AuditAuth);
                Assert.Equal("管理部", mAccess.GetOrgan("001").OrganName);
                Assert.Equal("财务科", mAccess.GetOrgan("00101").OrganName);
                Assert.Equal("122", new CodeRuleAccess(mLogin, mTrans).GetCodeRule("Organ").Rule);

                // With account 001 flagged as a company version in ufsystem, a second import
                // writes the rule 142222 instead.
                StandIn.Run(mTrans, "delete from BG_Organ update ufsystem..UA_Account set cIsCompanyVer='1' where cAcc_Id='001'");
                mAccess.ImportDepartment();
                Assert.Equal("142222", new CodeRuleAccess(mLogin, mTrans).GetCodeRule("Organ").Rule);
            });
            // After the rollback the code rule is back to 222, the value the archive test expects.
            Assert.Equal("222", new CodeRuleAccess(mLogin, mTrans).GetCodeRule("Organ").Rule);
        }

        [Fact]
        public void GetCodeNameAndGetMatchedItemsFindUnitsByCodeOrName()
        {
            // GetCodeName matches either a name or a code. No match gives an empty code instead of
            // null.
            CodeName byName = mAccess.GetCodeName("Organ", "TO一部");
            Assert.Equal("9101", byName.Code);
            Assert.Equal("TO二部一组", mAccess.GetCodeName("Organ", "910201").Name);
            Assert.Equal("", mAccess.GetCodeName("Organ", "nothing").Code);
            // The text matches 9102 and 910201 by name, and 91 above them is returned too. An
            // empty condition returns every unit in GetOrgans order.
            ArrayList matched = mAccess.GetMatchedItems("Organ", new QueryCondition { MatchCodeOrName = "TO二部" });
            Assert.Equal(new[] { "91", "9102", "910201" }, Mine(matched).OrderBy(c => c));
            Assert.Equal(Mine(mAccess.GetOrgans()), Mine(mAccess.GetMatchedItems("Organ", new QueryCondition())));
        }

        [Fact]
        public void AsACaliberArchiveTheOrganizationsGiveTheirArchiveItemsAndColumnData()
        {
            // The organizations also serve as the archive for the caliber key Organ, with code
            // rule 222 and three columns. Other keys and names are not found.
            Archive archive = mAccess.GetArchive("Organ");
            Assert.Equal("预算机构", archive.Name);
            Assert.Equal("222", archive.CodingRule);
            Assert.Equal(new[] { "OrganCode", "OrganName", "OrganClass" }, archive.Columns.Select(c => c.ColumnCode));
            Assert.True(mAccess.ContainArchive("Organ") && mAccess.ContainArchiveName("预算机构"));
            Assert.False(mAccess.ContainArchive("Item") || mAccess.ContainArchiveName("Item"));

            Assert.Equal("TO三部", mAccess.GetCaliberItems("Organ")["9103"].CaliberName);
            Assert.Null(mAccess.GetCaliberItem("Organ", "9199"));
            Assert.Equal("TO一部", mAccess.GetCaliberItem("Organ", "9101").CaliberName);
            CaliberItemCollection asked = new CaliberItemCollection();
            asked.Add(new CaliberItem("9103", ""));
            asked.Add(new CaliberItem("9199", ""));
            asked.Add(new CaliberItem("91", ""));
            // Only the asked codes that exist come back, in code order. ContainCaliberItems
            // returns false and puts the missing ones in gone.
            Assert.Equal(new[] { "91", "9103" }, mAccess.GetCaliberItems("Organ", asked).Select(i => i.CaliberCode));
            CaliberItemCollection gone;
            Assert.False(mAccess.ContainCaliberItems("Organ", asked, out gone));
            Assert.Equal(new[] { "9199" }, gone.Select(i => i.CaliberCode));

            // Columns are asked for by their display names. The result starts with a cCode column
            // and has one row, in code order, for each asked unit that exists.
            ArchiveColumnData data = mAccess.GetCaliberArchiveColumnData("Organ", asked, new ArrayList { "机构名称", "机构分类" });
            Assert.Equal(new[] { "cCode", "机构名称", "机构分类" }, data.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "91|TO总部|TO甲", "9103|TO三部|TO乙" }, data.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }
    }
}
