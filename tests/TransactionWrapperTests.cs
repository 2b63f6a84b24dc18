/*
 * Checks the nesting rules of TransactionWrapper through writes made by VersionAccess.
 * Begin/Commit and Open/Close may each nest, and only the outermost Commit reaches the database. A
 * RollBack at any depth ends the transaction and discards every write made under it. Results are
 * checked with IsVesionExist, including through a second, independent transaction.
 */
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.SystemFramework;
using System.Xml;
using Xunit;

namespace Budget.Tests
{
    public class TransactionWrapperTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;

        public TransactionWrapperTests(StandIn standIn)
        {
            mStandIn = standIn;
        }

        /// <summary>
        /// Builds the XML that UpdateVersionList reads for one added version (bAdded='true').
        /// </summary>
        private static XmlDocument NewVersion(string code)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Versions><Version bAdded='true'><cVersionCode>" + code
                + "</cVersionCode><cVersionName>n</cVersionName><cVersionRemark/></Version></Versions>");
            return doc;
        }

        [Fact]
        public void OnlyTheOutermostCommitCommitsAndRollBackUndoesTheWhole()
        {
            LoginData login = mStandIn.Login();
            TransactionWrapper trans = mStandIn.NewTransaction(login);
            VersionAccess access = new VersionAccess(login, trans);

            trans.Open();
            trans.Begin();
            access.UpdateVersionList(NewVersion("V40"), "AddModify");
            trans.Begin();
            trans.Commit();
            // The inner Commit only lowers the depth, so the transaction is still open.
            Assert.True(trans.IsSqlTransactionExist);
            trans.RollBack();
            Assert.False(trans.IsSqlTransactionExist);
            // The later Commit finds no transaction left, and V40 stays absent.
            trans.Commit();
            trans.Close();
            Assert.False(access.IsVesionExist("V40"));

            trans.Open();
            // Two Opens need two Closes.
            trans.Open();
            trans.Begin();
            access.UpdateVersionList(NewVersion("V41"), "AddModify");
            trans.Commit();
            trans.Close();
            trans.Close();
            // Reading through a separate transaction shows that V41 was really committed. The
            // cleanup delete is then seen by the first access.
            VersionAccess other = new VersionAccess(login, mStandIn.NewTransaction(login));
            Assert.True(other.IsVesionExist("V41"));
            other.DeleteVersion("V41");
            Assert.False(access.IsVesionExist("V41"));
        }
    }
}
