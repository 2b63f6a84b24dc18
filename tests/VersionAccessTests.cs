/*
 * Tests VersionAccess on the three stored versions V01 to V03. It covers the list as a DataTable,
 * the source lookup with its error for an unknown code, counts and existence checks, XML-driven
 * adds, modifies and deletes, single deletes, receiving the group's versions as a DataSet, and
 * converting group versions to custom. Version() rereads the whole list on every call, so it
 * reflects the latest write. UpdateVersionList and the conversion throw AppException outside a
 * transaction.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>Every write runs in a transaction that the test rolls back, so the data stays as data.sql has it.</summary>
    public class VersionAccessTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;
        private readonly TransactionWrapper mTrans;
        private readonly VersionAccess mAccess;

        public VersionAccessTests(StandIn standIn)
        {
            mStandIn = standIn;
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new VersionAccess(login, mTrans);
        }

        private DataRow Version(string code)
        {
            // Returns null when the code is absent and throws if the code appears twice.
            return mAccess.GetVersionList().Rows.Cast<DataRow>().SingleOrDefault(r => (string)r["cVersionCode"] == code);
        }

        private static XmlDocument Xml(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        [Fact]
        public void GetVersionListReadsEveryVersionWithTheColumnsTypes()
        {
            DataTable versions = mAccess.GetVersionList();
            Assert.Equal("Version", versions.TableName);
            Assert.Equal(new[] { "V01", "V02", "V03" }, versions.Rows.Cast<DataRow>().Select(r => (string)r["cVersionCode"]).OrderBy(c => c));
            DataRow v01 = Version("V01");
            Assert.Equal("集团版本", v01["cVersionName"]);
            // State and source come back boxed as Int16, so the expected values are cast to short;
            // a boxed int would not be equal.
            Assert.Equal((short)1, v01["iVersionState"]);
            Assert.Equal((short)0, v01["iSource"]);
            // A missing remark is DBNull, not an empty string.
            Assert.Equal(DBNull.Value, Version("V02")["cVersionRemark"]);
        }

        [Fact]
        public void GetVersionSourceTellsGroupFromCustomAndRefusesAnUnknownCode()
        {
            Assert.Equal(BGEnum.SourceEnum.集团, mAccess.GetVersionSource("V01"));
            Assert.Equal(BGEnum.SourceEnum.自定, mAccess.GetVersionSource("V03"));
            AppException e = Assert.Throws<AppException>(() => mAccess.GetVersionSource("V99"));
            // The message names the unknown code in brackets.
            Assert.Equal("版本[V99]不存在！", e.Message);
        }

        [Fact]
        public void GetVersionCountAndIsVesionExistSeeTheStoredVersions()
        {
            Assert.Equal(3, mAccess.GetVersionCount());
            Assert.True(mAccess.IsVesionExist("V02"));
            Assert.False(mAccess.IsVesionExist("V99"));
        }

        [Fact]
        public void UpdateVersionListAddsModifiesAndDeletesInsideATransactionOnly()
        {
            // The changes are two additions and a change to V03 whose element has no
            // cVersionRemark.
            XmlDocument changes = Xml("<Versions>"
                + "<Version bAdded='true'><cVersionCode>V10</cVersionCode><cVersionName>New</cVersionName><cVersionRemark>r10</cVersionRemark></Version>"
                + "<Version bAdded='true'><cVersionCode>V11</cVersionCode><cVersionName>Newer</cVersionName><cVersionRemark></cVersionRemark></Version>"
                + "<Version bAdded='false'><cVersionCode>V03</cVersionCode><cVersionName>Plan C</cVersionName></Version>"
                + "</Versions>");
            Assert.Throws<AppException>(() => mAccess.UpdateVersionList(changes, "AddModify"));
            Assert.Null(Version("V10"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.UpdateVersionList(changes, "AddModify");
                DataRow v10 = Version("V10");
                Assert.Equal("New", v10["cVersionName"]);
                // New versions get state 0 and source 1, while V01, a 集团 version, has source 0.
                Assert.Equal((short)0, v10["iVersionState"]);
                Assert.Equal((short)1, v10["iSource"]);
                Assert.Equal("r10", v10["cVersionRemark"]);
                Assert.Equal("Plan C", Version("V03")["cVersionName"]);
                // Omitting cVersionRemark keeps V03's stored remark.
                Assert.Equal("second plan", Version("V03")["cVersionRemark"]);
                Assert.Equal(5, mAccess.GetVersionCount());

                // In Delete mode each Delete element names a version to remove.
                mAccess.UpdateVersionList(Xml("<Versions><Delete>V10</Delete><Delete>V03</Delete></Versions>"), "Delete");
                Assert.Equal(new[] { "V01", "V02", "V11" }, mAccess.GetVersionList().Rows.Cast<DataRow>().Select(r => (string)r["cVersionCode"]).OrderBy(c => c));
            });
            // The rollback restores V03's name.
            Assert.Equal("Plan B", Version("V03")["cVersionName"]);
        }

        [Fact]
        public void DeleteVersionRemovesOneVersion()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.DeleteVersion("V02");
                Assert.False(mAccess.IsVesionExist("V02"));
                Assert.Equal(2, mAccess.GetVersionCount());
            });
        }

        [Fact]
        public void ReceiveDownVersionDataStoresTheGroupsVersionsAsGroupVersions()
        {
            DataSet fromGroup = mAccess.GetDownVersionData();
            DataTable groupVersions = fromGroup.Tables[0];
            DataRow v03 = groupVersions.Rows.Cast<DataRow>().Single(r => (string)r["cVersionCode"] == "V03");
            v03["cVersionName"] = "Group plan";
            v03["cVersionRemark"] = DBNull.Value;
            // The values follow the column order of the table: code, name, state, source, remark.
            groupVersions.Rows.Add("V20", "Group only", (short)1, (short)0, DBNull.Value);

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // An empty string means success. The command comes from mTrans, so the writes run
                // inside the test's transaction.
                Assert.Equal("", mAccess.ReceiveDownVersionData(mTrans.NewCommand(), fromGroup));
                DataRow stored = Version("V03");
                Assert.Equal("Group plan", stored["cVersionName"]);
                // Received versions are stored with source 0, even for V03, which was custom
                // before.
                Assert.Equal((short)0, stored["iSource"]);
                // A DBNull remark is stored as an empty string.
                Assert.Equal("", stored["cVersionRemark"]);
                DataRow added = Version("V20");
                // V20 was sent with state 1 but is stored with state 0.
                Assert.Equal((short)0, added["iVersionState"]);
                Assert.Equal((short)0, added["iSource"]);
                Assert.Equal("", added["cVersionRemark"]);
            });
        }

        [Fact]
        public void ConvertGroupVersionsToCustomMakesEveryVersionCustomInsideATransactionOnly()
        {
            Assert.Throws<AppException>(() => mAccess.ConvertGroupVersionsToCustom());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.ConvertGroupVersionsToCustom();
                Assert.Equal(BGEnum.SourceEnum.自定, mAccess.GetVersionSource("V01"));
            });
            // The rollback restores V01's source to 集团.
            Assert.Equal(BGEnum.SourceEnum.集团, mAccess.GetVersionSource("V01"));
        }
    }
}
