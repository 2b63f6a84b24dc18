/*
 * Checks AuthSetAccess against the rights rows and controlled objects that the shared StandIn
 * fixture provides: sixteen-digit rights strings, the codes a login may see, module control,
 * lookups, saves and usage checks. Each test works through mAccess, built on the fixture's login
 * and a transaction wrapper opened in the constructor, or through As, which logs in as another
 * user. Writes run inside StandIn.InRolledBackTransaction, so later assertions and later tests see
 * the rows as before. Codes, Keys and Table turn results and key/code pairs into the strings and
 * collections that the assertions compare.
 */
using System;
using System.Collections;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// The rights of data_authset.sql on the controlled objects of data_rights.sql. Tests that need
    /// sixteen end-grade rights or the Item object (4444) add them in a transaction that is rolled
    /// back, as every write here is.
    /// </summary>
    public class AuthSetAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Relation IDs of the four controlled objects, passed as RelAuthID and to GetAuthRelation;
        /// the Item ID is the one AddItemObjectAndSixteenRights inserts.
        /// </summary>
        private const string Form = "11111111-1111-1111-1111-111111111111";
        private const string FormOrgan = "22222222-2222-2222-2222-222222222222";
        private const string Organ = "33333333-3333-3333-3333-333333333333";
        private const string Item = "44444444-4444-4444-4444-444444444444";

        private readonly StandIn mStandIn;
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;
        private readonly AuthSetAccess mAccess;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own login data and
        /// transaction wrapper while sharing the one StandIn.
        /// </summary>
        public AuthSetAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
            mAccess = new AuthSetAccess(mLogin, mTrans);
        }

        /// <summary>An access class working for one who is no administrator (bob, carl), on a wrapper of its own.</summary>
        private AuthSetAccess As(string user, string password)
        {
            LoginAccess login = new LoginAccess();
            // The assertion stops the test at once if the login fails, rather than building an
            // access object on unusable login data.
            Assert.True(login.Login("BG", "001", "2024", user, password, "2024-03-01", mStandIn.Server, ""));
            return new AuthSetAccess(login.GetLoginData(), null);
        }

        /// <summary>Inside the test's transaction: the Item object 4444 and rights up to digit 15.</summary>
        private void AddItemObjectAndSixteenRights()
        {
            // The command comes from the test's wrapper, so these inserts fall inside the
            // transaction that InRolledBackTransaction rolls back.
            System.Data.SqlClient.SqlCommand cmd = mTrans.NewCommand();
            // Makes Item a controlled object with both budget flags set, under the Item constant,
            // so GetAuthRelation(Item) finds it afterwards.
            cmd.CommandText = "INSERT INTO BG_AuthRelation (cRelAuthID, cRelAuthName, cRelAuthKey1, bBudgetMaking, bBudgetControl, iOrder, iCount) VALUES ('" + Item + "', N'项目', N'Item', 1, 1, 7, 1)";
            cmd.ExecuteNonQuery();
            // Enumerable.Range(3, 13) yields 3 through 15, so fourteen rights are inserted for
            // digits 0 and 3..15; with digits 1 and 2, which GetDigits(1) reports, that makes
            // sixteen.
            foreach (int digit in new[] { 0 }.Concat(Enumerable.Range(3, 13)))
            {
                // Each right is named AS plus its digit, sits under BG01 and is end-grade;
                // iFlowObj is 2 from digit 12 on and 1 below it, so digit 11 gets 1 and digit 12
                // gets 2.
                cmd.CommandText = "INSERT INTO BG_Auth (cAuthID, cAuthName, cSupAuthID, iOrder, iDigit, bEndGrade, iFlowObj) VALUES (N'AS" + digit + "', N'r', N'BG01', 9, " + digit + ", 1, " + (digit >= 12 ? 2 : 1) + ")";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Renders each AuthData as holder:code1/code2=rights and joins them with commas; the slash
        /// part is dropped when AuthCode2 is empty, so codes AS1 and AS01 give
        /// "...:AS1/AS01=1100000000000000". The collection's own order is kept, so assertions on
        /// the string also fix the row order.
        /// </summary>
        private static string Codes(IEnumerable auths)
        {
            return string.Join(",", auths.Cast<AuthData>().Select(a => a.UserID + ":" + a.AuthCode1 + (a.AuthCode2 == "" ? "" : "/" + a.AuthCode2) + "=" + a.Auths));
        }

        /// <summary>
        /// Reads the arguments as key, code pairs, so the count must be even, or keyCodes[i + 1]
        /// throws. The SortedList orders entries by key, so the order of the pairs doesn't matter,
        /// and a repeated key makes Add throw.
        /// </summary>
        private static SortedList Keys(params string[] keyCodes)
        {
            SortedList list = new SortedList();
            for (int i = 0; i < keyCodes.Length; i += 2)
                list.Add(keyCodes[i], keyCodes[i + 1]);
            return list;
        }

        /// <summary>
        /// Holds the same pairs as Keys, in the Hashtable shape that GetAuthDataCode and
        /// GetModuleAuth take.
        /// </summary>
        private static Hashtable Table(params string[] keyCodes)
        {
            return new Hashtable(Keys(keyCodes));
        }

        [Fact]
        public void RightsOfAUserJoinHisOwnRowsAndThoseOfHisGroups()
        {
            AuthRelationAccess relations = new AuthRelationAccess(mLogin, mTrans);
            AuthData anyForm = new AuthData { RelAuthID = Form, AuthKey1 = "Form" };
            // The user lookup passes isGroup false and the group lookup passes true. Neither sets
            // AuthCode1, so both read rights on Form without a code, and the group's string
            // carries only digit 3.
            Assert.Equal("1001000000000000", mAccess.GetAuth("carl", false, relations.GetAuthRelation(Form), anyForm));
            Assert.Equal("0001000000000000", mAccess.GetAuth("G02", true, relations.GetAuthRelation(Form), anyForm));
            AuthData as1 = new AuthData { RelAuthID = Form, AuthKey1 = "Form", AuthCode1 = "AS1" };
            // With AuthCode1 set, only the rights on form AS1 count.
            Assert.Equal("0110000000000000", mAccess.GetAuth("bob", false, relations.GetAuthRelation(Form), as1));

            AuthSetAccess bob = As("bob", "b");
            // isAll goes in by ref, and each assertion on it reads the value left by the call just
            // before it.
            bool isAll = true;
            // Digit 1 keeps only codes whose rights have that digit set. AS1 has 0110... and AS2
            // has 1000..., so only AS1 remains, while -1 keeps both.
            Assert.Equal(new[] { "AS1" }, bob.GetAuthDataCode(Table("Form", ""), ref isAll, 1).Keys.Cast<string>());
            Assert.False(isAll);
            Assert.Equal(new[] { "AS1", "AS2" }, bob.GetAuthDataCode(Table("Form", ""), ref isAll, -1).Keys.Cast<string>().OrderBy(c => c));
            // With two keys the single entry's key is a string[] of codes in key order, Form then
            // Organ, here AS1 and AS01 from the combined row.
            Hashtable both = bob.GetAuthDataCode(Table("Form", "", "Organ", ""), ref isAll, -1);
            Assert.Equal(new[] { "AS1", "AS01" }, (string[])both.Keys.Cast<object>().Single());
            Assert.Equal(new[] { "AS3" }, As("carl", "c").GetAuthDataCode(Table("Form", ""), ref isAll, -1).Keys.Cast<string>());
            // The fixture's login gets an empty table with isAll true, meaning its codes are not
            // restricted.
            Assert.Empty(mAccess.GetAuthDataCode(Table("Form", ""), ref isAll, 1));
            Assert.True(isAll);
        }

        [Fact]
        public void CodesOverKeysWithoutOneObjectComeFromTheSingleObjectsThatAreControlled()
        {
            AuthSetAccess bob = As("bob", "b");
            bool isAll = true;
            // Organ and Version have no combined object, so with the default ControlType no codes
            // come back.
            Assert.Empty(bob.GetAuthDataCode(Table("Organ", "", "Version", "V01"), ref isAll, -1));
            Assert.True(isAll);
            // With ControlType 2 the codes come from the single controlled objects; digit 12
            // leaves AS03, and isAll turns false.
            bob.ControlType = 2;
            Assert.Equal(new[] { "AS03" }, bob.GetAuthDataCode(Table("Organ", "", "Version", "V01"), ref isAll, 12).Keys.Cast<string>());
            Assert.False(isAll);
            // A fixed code the login holds no rights on gives no codes with isAll false, while
            // AS03, which it holds, gives no codes with isAll true.
            Assert.Empty(bob.GetAuthDataCode(Table("Organ", "AS99", "Version", "V01"), ref isAll, -1));
            Assert.False(isAll);
            Assert.Empty(bob.GetAuthDataCode(Table("Organ", "AS03", "Version", "V01"), ref isAll, -1));
            Assert.True(isAll);
        }

        [Fact]
        public void AbsentRightsGiveNoneAndOneObjectWithoutRightsDeniesAllOfACombination()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                AddItemObjectAndSixteenRights();
                AuthRelationAccess relations = new AuthRelationAccess(mLogin, mTrans);
                AuthRelation organ = relations.GetAuthRelation(Organ);
                // With the sixteen rights present the expected string has 1s on digits 0 to 11 and
                // 0s on 12 to 15, the digits inserted with iFlowObj 2.
                Assert.Equal("1111111111110000", mAccess.GetAuth("dave", false, organ, new AuthData { RelAuthID = Organ, AuthKey1 = "Organ" }));
                AuthData organAS03 = new AuthData { RelAuthID = Organ, AuthKey1 = "Organ", AuthCode1 = "AS03" };
                // Relations and data are built in the same order, Item then Organ, with one
                // AuthData per object.
                ArrayList itemAndOrgan = new ArrayList { relations.GetAuthRelation(Item), organ };
                Assert.Equal("1000000000000011", mAccess.GetAuth("bob", false, itemAndOrgan, new ArrayList { new AuthData { RelAuthID = Item, AuthKey1 = "Item", AuthCode1 = "I01" }, organAS03 }));
                ArrayList formAndOrgan = new ArrayList { relations.GetAuthRelation(Form), organ };
                // Form AS2 with organ AS03 keeps only digit 0; on the next line AS9, a form
                // without rights, turns every digit to 0 for the whole combination.
                Assert.Equal("1000000000000000", mAccess.GetAuth("bob", false, formAndOrgan, new ArrayList { new AuthData { RelAuthID = Form, AuthKey1 = "Form", AuthCode1 = "AS2" }, organAS03 }));
                Assert.Equal("0000000000000000", mAccess.GetAuth("bob", false, formAndOrgan, new ArrayList { new AuthData { RelAuthID = Form, AuthKey1 = "Form", AuthCode1 = "AS9" }, organAS03 }));
            });
        }

        [Fact]
        public void ModuleRightsFollowTheUserTheGroupOrTheAdministrator()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                AddItemObjectAndSixteenRights();
                // The fixture's login finds form AS3 with organ AS02 under control.
                Assert.True(mAccess.GetModuleAuth(Table("Form", "AS3", "Organ", "AS02")).IsControlQuery);
                // AuthUserID and AuthUserIsGroup are set together to switch whose rights
                // GetModuleAuth reads: the group G02 is controlled on AS4 but not on AS3.
                mAccess.AuthUserID = "G02";
                mAccess.AuthUserIsGroup = true;
                Assert.True(mAccess.GetModuleAuth(Table("Form", "AS4", "Organ", "AS02")).IsControlQuery);
                Assert.False(mAccess.GetModuleAuth(Table("Form", "AS3", "Organ", "AS02")).IsControlQuery);
                mAccess.AuthUserID = "bob";
                mAccess.AuthUserIsGroup = false;
                // Back to a single user, AS4 with AS02 is not controlled, while Organ with Version
                // and Version alone are.
                Assert.False(mAccess.GetModuleAuth(Table("Form", "AS4", "Organ", "AS02")).IsControlQuery);
                Assert.True(mAccess.GetModuleAuth(Table("Organ", "AS03", "Version", "V01")).IsControlQuery);
                Assert.True(mAccess.GetModuleAuth(Table("Version", "V01")).IsControlQuery);
            });
        }

        [Fact]
        public void KeysDigitsAndTermsReadTheRightsAndTheObjects()
        {
            // The digits come back unordered, hence the sort; the lookups below map both ways
            // between the IDs BG0101 and BG0102 and the digits 1 and 2.
            Assert.Equal(new[] { 1, 2 }, mAccess.GetDigits(1).Cast<int>().OrderBy(d => d));
            Assert.Equal(2, mAccess.GetAuthByAuthID("BG0102").Digit);
            // An unknown ID gives an object whose AuthID is null, not a null object.
            Assert.Null(mAccess.GetAuthByAuthID("BG99").AuthID);
            Assert.Equal("BG0101", mAccess.GetAuthByDigit("1").AuthID);
            Assert.Equal("BG0102", mAccess.GetAuthIDByAuthDigit(2));
            Assert.Equal(1, mAccess.GetAuthDigitByAuthID("BG0101"));
            Assert.Equal("11", mAccess.GetAuthString(1));
            Assert.Equal(new[] { "BG0101", "BG0102" }, mAccess.GetAllAuthCodes().Cast<string>().OrderBy(c => c));
            // GetAuthsByTerms filters by holder, relation ID and whether the holder is a group.
            Assert.Equal("bob:AS1=0110000000000000,bob:AS2=1000000000000000", Codes(mAccess.GetAuthsByTerms("bob", Form, false)));
            Assert.Equal("G02:AS3=0001000000000000", Codes(mAccess.GetAuthsByTerms("G02", Form, true)));
            // GetAuthsByRelAuthID returns every holder's rows on the combined object, users and
            // groups alike.
            Assert.Equal("bob:AS1/AS01=1100000000000000,G02:AS4/AS02=0100000000001000", Codes(mAccess.GetAuthsByRelAuthID(FormOrgan)));
            // The relation ID is compared ignoring case, and GetSingleAuthRelationByKeys's IDs are
            // upper-cased before comparing; a key set with no combined object gives null.
            Assert.Equal(FormOrgan, mAccess.GetAuthRelationByKeys(Keys("Form", "", "Organ", "")).RelAuthID, StringComparer.OrdinalIgnoreCase);
            Assert.Null(mAccess.GetAuthRelationByKeys(Keys("Organ", "", "Version", "")));
            Assert.Equal(new[] { Form, Organ }, mAccess.GetSingleAuthRelationByKeys(Keys("Form", "", "Organ", "")).Cast<AuthRelation>().Select(r => r.RelAuthID.ToUpperInvariant()));
        }

        [Fact]
        public void UpdateReplacesTheRowsOfOneHolderAndRegulateSetsADigitEverywhere()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                AuthDataCollection rows = new AuthDataCollection
                {
                    new AuthData { UserID = "bob", RelAuthID = Form, AuthKey1 = "Form", AuthCode1 = "AS5", Auths = "0100000000000000" },
                    new AuthData { UserID = "bob", RelAuthID = Form, AuthKey1 = "Form", AuthCode1 = "AS6", Auths = "0010000000000000" },
                };
                // Update replaces all of the holder's rows on Form, so the stored AS1 and AS2 rows
                // give way to AS5 and AS6.
                Assert.True(mAccess.Update("bob", Form, false, rows));
                Assert.Equal("bob:AS5=0100000000000000,bob:AS6=0010000000000000", Codes(mAccess.GetAuthsByTerms("bob", Form, false)));
                // RegulateAuthData(1, Form, true) sets digit 1 on every Form row of every holder:
                // 0100... and 0010... both become 0110..., and the other user's AS3 row becomes
                // 1110....
                Assert.True(mAccess.RegulateAuthData(1, Form, true));
                Assert.Equal("bob:AS5=0110000000000000,bob:AS6=0110000000000000", Codes(mAccess.GetAuthsByTerms("bob", Form, false)));
                Assert.Equal("carl:AS3=1110000000000000", Codes(mAccess.GetAuthsByTerms("carl", Form, false)));
                // delFormDatas("AS4") removes the combined row that names form AS4 and leaves the
                // AS1/AS01 row.
                Assert.True(mAccess.delFormDatas("AS4"));
                Assert.Equal("bob:AS1/AS01=1100000000000000", Codes(mAccess.GetAuthsByRelAuthID(FormOrgan)));
            });
            // Outside the rolled-back block the original rows are back.
            Assert.Equal("bob:AS1=0110000000000000,bob:AS2=1000000000000000", Codes(mAccess.GetAuthsByTerms("bob", Form, false)));
        }

        [Fact]
        public void AUserMakesOnlyTheFormsOrgansAndItemsHeHoldsRightsOn()
        {
            Assert.Equal(new[] { "AS1", "AS2" }, mAccess.GetFormsForMaking("bob", false).Select(f => f.Code).OrderBy(c => c));
            Assert.Equal(new[] { "AS3", "AS4" }, mAccess.GetFormsForMaking("carl", false).Select(f => f.Code).OrderBy(c => c));
            Assert.Equal(new[] { "AS3", "AS4" }, mAccess.GetFormsForMaking("G02", true).Select(f => f.Code).OrderBy(c => c));
            // One login is expected to get as many forms as FormAccess.GetForms returns, so its
            // forms are not narrowed by rights.
            Assert.Equal(new FormAccess(mLogin, mTrans).GetForms().Count, mAccess.GetFormsForMaking("demo", false).Count);
            Assert.Equal(new[] { "AS01", "AS03" }, mAccess.GetOrgansForMaking("bob", false).Select(o => o.OrganCode).OrderBy(c => c));
            // With the third argument true the organs narrow to AS03; with false, as many organs
            // come back as OrganAccess.GetOrgans returns.
            Assert.Equal(new[] { "AS03" }, mAccess.GetOrgansForItem("bob", false, true).Select(o => o.OrganCode));
            Assert.Equal(new OrganAccess(mLogin, mTrans).GetOrgans().Count, mAccess.GetOrgansForItem("bob", false, false).Count);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                AddItemObjectAndSixteenRights();
                // Once the Item object exists, the first user gets a single item and the second
                // user none.
                Item i01 = mAccess.GetItemsForOrgan("bob", false, true).Single();
                Assert.Equal("差旅费", i01.ItemName);
                Assert.Empty(mAccess.GetItemsForOrgan("carl", false, false));
            });
            // After the rollback removes the Item object, the same call includes I02.
            Assert.True(mAccess.GetItemsForOrgan("bob", false, true).Contains("I02"));
        }

        [Fact]
        public void AFailedSaveKeepsTheOldRows()
        {
            AuthDataCollection rows = new AuthDataCollection
            {
                new AuthData { UserID = "bob", RelAuthID = Form, AuthKey1 = "Form", AuthCode1 = "AS5", Auths = "0100000000000000" },
                new AuthData { UserID = "bob", RelAuthID = "no id", AuthKey1 = "Form", AuthCode1 = "AS6", Auths = "0010000000000000" },
            };
            Assert.Throws<FormatException>(() => mAccess.Update("bob", Form, false, rows));
            // This runs outside any rolled-back block, so the unchanged AS1 and AS2 rows show that
            // the first new row was not kept either.
            Assert.Equal("bob:AS1=0110000000000000,bob:AS2=1000000000000000", Codes(mAccess.GetAuthsByTerms("bob", Form, false)));
        }

        [Fact]
        public void WithoutAFormObjectEveryFormIsMadeAndTheSummaryListAddsTheStyles()
        {
            Assert.Equal(new[] { "AS1", "AS2" }, mAccess.GetFormsForSyn("bob", false).Select(f => f.Code).OrderBy(c => c));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                System.Data.SqlClient.SqlCommand cmd = mTrans.NewCommand();
                // Once every relation keyed Form is deleted, GetFormsForMaking returns every form.
                cmd.CommandText = "DELETE FROM BG_AuthRelation WHERE cRelAuthKey1 = N'Form'";
                cmd.ExecuteNonQuery();
                int forms = new FormAccess(mLogin, mTrans).GetForms().Count;
                Assert.Equal(forms, mAccess.GetFormsForMaking("bob", false).Count);
                FormCollection summary = mAccess.GetFormsForSyn("bob", false);
                // The summary list is every form plus two style entries. SY1 is one of them, typed
                // SynStyle, with GenreCode set to the enum's integer value as text.
                Assert.Equal(forms + 2, summary.Count);
                Assert.True(summary.Contain("AS1"));
                Form sy1 = summary["SY1"];
                Assert.Equal("月度汇总", sy1.Name);
                Assert.Equal(BGEnum.FormType.SynStyle, sy1.Type);
                Assert.Equal(((int)BGEnum.FormType.SynStyle).ToString(), sy1.GenreCode);
            });
        }

        [Fact]
        public void UsageChecksFindCodesAndKeysThatRightsReferTo()
        {
            // Each check that finds a use leaves a message that GetErrorMessage then reads.
            Assert.True(mAccess.IsItemsUsed("Form", "AS2"));
            Assert.Equal("预算表(AS2)已经被权限引用！", mAccess.GetErrorMessage());
            Assert.True(mAccess.IsItemsUsed("Organ", "AS02"));
            Assert.False(mAccess.IsItemsUsed("Item", "I02"));
            // The message names AS01, the code in use, and not the unused AS99.
            Assert.True(mAccess.IsArchiveItemsUsed("Organ", new ArrayList { "AS99", "AS01" }));
            Assert.Equal("关键字为Organ，档案编码为AS01的档案已经被权限引用！", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveItemsUsed("Item", new ArrayList { "I02" }));
            // An empty code list throws AppException rather than returning false.
            Assert.Throws<AppException>(() => mAccess.IsArchiveItemsUsed("Item", new ArrayList()));
            // IsArchiveUsed takes a key and a display name, and its message lists the controlled
            // objects built on that key.
            Assert.True(mAccess.IsArchiveUsed("Organ", "部门"));
            Assert.Equal("档案(部门)已经被受控对象(表样机构,机构)使用！", mAccess.GetErrorMessage());
            Assert.False(mAccess.IsArchiveUsed("Item", "项目"));
        }
    }
}
