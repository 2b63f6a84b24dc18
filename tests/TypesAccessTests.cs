/*
 * Exercises three coded hierarchies: budget types through GenreAccess, hypotheses through
 * HypothesisAccess and item types through ItemTypeAccess. Each goes through single and full reads,
 * batched Update, Delete, matching and conversion of group entries to custom. The three access
 * objects share one transaction, and every accepted write runs in StandIn.InRolledBackTransaction,
 * so the TY entries are back for the next test. Refusals are compared by message through Refused,
 * mostly "System.Err." keys and some full texts naming the code.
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
    /// Budget types, hypotheses and item types of data_types.sql (TY with TY01 and TY02 below it, rule
    /// '222'); writes run in rolled-back transactions.
    /// </summary>
    public class TypesAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// All three access objects are built on this transaction, as are StandIn.Run and the
        /// rolled-back blocks.
        /// </summary>
        private readonly TransactionWrapper mTrans;
        private readonly GenreAccess mGenres;
        private readonly HypothesisAccess mHyps;
        private readonly ItemTypeAccess mTypes;

        public TypesAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mGenres = new GenreAccess(login, mTrans);
            mHyps = new HypothesisAccess(login, mTrans);
            mTypes = new ItemTypeAccess(login, mTrans);
        }

        /// <summary>The codes of this area (they start with TY), in the order read.</summary>
        private static string[] Mine(IEnumerable objs)
        {
            // Each object is read by its runtime type: Genre and Hypothesis by their codes,
            // anything else cast to ItemType. Only codes starting with TY are kept, in read order.
            return objs.Cast<object>().Select(o => o is Genre ? ((Genre)o).GenreCode : o is Hypothesis ? ((Hypothesis)o).HypCode : ((ItemType)o).ItemTypeCode)
                .Where(c => c.StartsWith("TY")).ToArray();
        }

        private static string Refused(Action job)
        {
            // ThrowsAny accepts any exception type, so only the message is compared.
            return Assert.ThrowsAny<Exception>(job).Message;
        }

        [Fact]
        public void GenresAreReadOneByOneAndAllAndContainsSeesThem()
        {
            Genre one = mGenres.GetGenre("TY01");
            Assert.Equal("TY类型一", one.GenreName);
            // TY01 has no children, so End is true. Source 0 is the value
            // ConvertGroupGenresToCustom changes to 1.
            Assert.True(one.End);
            Assert.Equal((short)0, one.Source);
            Assert.NotEqual("", one.Stamp);
            Assert.Null(mGenres.GetGenre("TY99"));
            CodeName found = mGenres.GetCodeName("", "TY01");
            Assert.Equal("TY01|TY类型一", found.Code + "|" + found.Name);
            // An unknown code yields a CodeName with an empty code rather than null, unlike the
            // hypothesis lookup.
            Assert.Equal("", mGenres.GetCodeName("", "TY99").Code);
            Assert.Equal(new[] { "TY", "TY01", "TY02" }, Mine(mGenres.GetGenres()));
            Assert.True(mGenres.Contains("TY02"));
            Assert.False(mGenres.Contains("TY99"));
        }

        [Fact]
        public void GenresLowerAndLastLevelsAndChildrenAreFound()
        {
            GenreCollection asked = new GenreCollection { new Genre { GenreCode = "TY02" }, new Genre { GenreCode = "TY01" } };
            // Asking for TY02 and TY01 also returns their parent TY. An empty request returns
            // nothing.
            Assert.Equal(new[] { "TY", "TY01", "TY02" }, Mine(mGenres.GetDownGenres(asked)));
            Assert.Empty(mGenres.GetDownGenres(new GenreCollection()));
            // The last genres are the leaves, TY01 and TY02.
            Assert.Equal(new[] { "TY01", "TY02" }, Mine(mGenres.GetLastGenres()));
            Assert.True(mGenres.IsHasChild("TY"));
            Assert.False(mGenres.IsHasChild("TY01"));
        }

        [Fact]
        public void GenreUpdateInsertsAChildUnderALeafAndRenamesOneWithItsStamp()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Genre two = mGenres.GetGenre("TY02");
                two.GenreName = "TY类型二新";
                // One batch inserts a child under the leaf TY02 and renames TY02 with its stored
                // stamp. TY02 then stops being a leaf.
                mGenres.Update(new GenreCollection { new Genre { GenreCode = "TY0201", GenreName = "TY子类", Source = 1 }, two });
                Assert.Equal("TY子类", mGenres.GetGenre("TY0201").GenreName);
                Assert.False(mGenres.GetGenre("TY02").End);
                Assert.Equal("TY类型二新", mGenres.GetGenre("TY02").GenreName);
            });
            Assert.False(mGenres.Contains("TY0201"));
        }

        [Fact]
        public void GenreUpdateRefusesTakenCodesStaleStampsWrongLengthsMissingParentsAndChildrenOfUsedTypes()
        {
            Genre stale = mGenres.GetGenre("TY01");
            stale.Stamp = "1";
            // A new entry on a taken code fails as an insert and a changed stamp as an update.
            // Codes grow two characters per level, as TY, TY01 and TY0201 show, so TY0 of length 3
            // fits no level. TY0301 has no TY03 parent.
            Assert.Equal("System.Err.Insert", Refused(() => mGenres.Update(new GenreCollection { new Genre { GenreCode = "TY01", GenreName = "x" } })));
            Assert.Equal("System.Err.Update", Refused(() => mGenres.Update(new GenreCollection { stale })));
            Assert.Equal("System.Err.CodeRule", Refused(() => mGenres.Update(new GenreCollection { new Genre { GenreCode = "TY0", GenreName = "x" } })));
            Assert.Equal("System.Err.NotParentCode", Refused(() => mGenres.Update(new GenreCollection { new Genre { GenreCode = "TY0301", GenreName = "x" } })));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Once a form uses TY01 it can no longer get children, and the refusal is a full
                // message.
                StandIn.Run(mTrans, "insert into BG_Form (cFormCode, cFormName, cGenreCode) values ('TYF', 'TY表', 'TY01')");
                Assert.Equal("已经被预算表引用的预算类型，不能扩展下级预算类型！", Refused(() => mGenres.Update(new GenreCollection { new Genre { GenreCode = "TY0101", GenreName = "x" } })));
            });
        }

        [Fact]
        public void GenreDeleteRemovesALeafAndMakesItsParentALeafAgain()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Deleting both children makes TY a leaf again.
                mGenres.Delete("TY01");
                mGenres.Delete("TY02");
                Assert.Null(mGenres.GetGenre("TY01"));
                Assert.True(mGenres.GetGenre("TY").End);
            });
            Assert.True(mGenres.Contains("TY01"));
        }

        [Fact]
        public void GenreDeleteRefusesParentsMissingCodesAndTypesFormsUse()
        {
            // A parent refuses deletion, and an unknown code fails as a delete. A type a form uses
            // is refused with a message naming it.
            Assert.Equal("System.Err.HasChild", Refused(() => mGenres.Delete("TY")));
            Assert.Equal("System.Err.Delete", Refused(() => mGenres.Delete("TY09")));
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                StandIn.Run(mTrans, "insert into BG_Form (cFormCode, cFormName, cGenreCode) values ('TYF', 'TY表', 'TY02')");
                Assert.Equal("预算类型(TY02)已经被预算表引用！", Refused(() => mGenres.Delete("TY02")));
            });
        }

        [Fact]
        public void GenreMatchedItemsAreEveryTypeAndCodeNameNamesOne()
        {
            // The match text is not applied to genres: all three come back.
            Assert.Equal(new[] { "TY", "TY01", "TY02" }, Mine(mGenres.GetMatchedItems("Genre", new QueryCondition { MatchCodeOrName = "一" })));
            CodeName two = mGenres.GetCodeName("Genre", "TY02");
            Assert.Equal("TY02", two.Code);
            Assert.Equal("TY类型二", two.Name);
        }

        [Fact]
        public void ConvertGroupGenresToCustomNeedsATransactionAndMakesGroupTypesCustom()
        {
            // Without an open transaction the conversion throws AppException.
            Assert.Throws<AppException>(() => mGenres.ConvertGroupGenresToCustom());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mGenres.ConvertGroupGenresToCustom();
                // Inside one, every TY genre gets Source 1. After the rollback TY is back at 0.
                Assert.Equal(new short[] { 1, 1, 1 }, mGenres.GetGenres().Where(g => g.GenreCode.StartsWith("TY")).Select(g => g.Source));
            });
            Assert.Equal((short)0, mGenres.GetGenre("TY").Source);
        }

        [Fact]
        public void HypothesesAreReadOneByOneAndAllAndContainsSeesThem()
        {
            Hypothesis one = mHyps.GetHypothesis("TY01");
            Assert.Equal("TY增长率", one.HypName);
            Assert.Equal(1.5, one.HypValue);
            Assert.Equal((short)1, one.HypType);
            Assert.Equal("年增长", one.HypRemark);
            // A missing remark reads back as an empty string.
            Assert.Equal("", mHyps.GetHypothesis("TY02").HypRemark);
            Assert.Null(mHyps.GetHypothesis("TY99"));
            Assert.Equal(new[] { "TY", "TY01", "TY02" }, Mine(mHyps.GetHypothesiss()));
            Assert.True(mHyps.Contains("TY02"));
            Assert.False(mHyps.Contains("TY99"));
            Assert.True(mHyps.IsHasChild("TY"));
            Assert.False(mHyps.IsHasChild("TY02"));
        }

        [Fact]
        public void HypothesisUpdateInsertsNewOnesAndOverwritesStoredOnesWhateverTheirStamp()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                Hypothesis two = mHyps.GetHypothesis("TY02");
                two.HypValue = 6.5;
                two.Stamp = "1";
                Hypothesis gone = new Hypothesis { HypCode = "TY03", HypName = "TY新", HypValue = 2, Stamp = "9", End = true, HypRemark = "" };
                // TY02 is overwritten even though "1" is not its stored stamp. TY0301 is accepted
                // in the same batch that creates its parent TY03.
                mHyps.Update(new HypothesisCollection { two, gone, new Hypothesis { HypCode = "TY0301", HypName = "TY新子", HypRemark = "r" } });
                Assert.Equal(6.5, mHyps.GetHypothesis("TY02").HypValue);
                Assert.Equal(2, mHyps.GetHypothesis("TY03").HypValue);
                Assert.True(mHyps.Contains("TY0301"));
            });
            Assert.False(mHyps.Contains("TY03"));
        }

        [Fact]
        public void HypothesisUpdateAndDeleteRefuseTakenCodesMissingParentsParentsAndMissingCodes()
        {
            // A taken code, the missing parent TY05, a parent with children and an unknown code
            // give the four errors in turn.
            Assert.Equal("System.Err.Insert", Refused(() => mHyps.Update(new HypothesisCollection { new Hypothesis { HypCode = "TY01", HypName = "x" } })));
            Assert.Equal("System.Err.NotParentCode", Refused(() => mHyps.Update(new HypothesisCollection { new Hypothesis { HypCode = "TY0501", HypName = "x" } })));
            Assert.Equal("System.Err.HasChild", Refused(() => mHyps.Delete("TY")));
            Assert.Equal("System.Err.Delete", Refused(() => mHyps.Delete("TY09")));
        }

        [Fact]
        public void HypothesisDeleteRemovesALeaf()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Deleting the leaf TY01 leaves TY and TY02.
                mHyps.Delete("TY01");
                Assert.Equal(new[] { "TY", "TY02" }, Mine(mHyps.GetHypothesiss()));
            });
        }

        [Fact]
        public void HypothesisMatchedItemsAreTheMatchesWithTheirParentsAndCodeNameFindsByCodeOrName()
        {
            // Matching returns TY01 together with its parent TY. An empty condition returns all
            // three.
            Assert.Equal(new[] { "TY", "TY01" }, Mine(mHyps.GetMatchedItems("Hypothesis", new QueryCondition { MatchCodeOrName = "增长" })));
            Assert.Equal(new[] { "TY", "TY01", "TY02" }, Mine(mHyps.GetMatchedItems("Hypothesis", new QueryCondition())));
            Assert.Equal("TY汇率", mHyps.GetCodeName("Hypothesis", "TY02").Name);
            // The lookup accepts a name as well as a code, and an unknown value gives null.
            Assert.Equal("TY01", mHyps.GetCodeName("Hypothesis", "TY增长率").Code);
            Assert.Null(mHyps.GetCodeName("Hypothesis", "TY99"));
        }

        [Fact]
        public void ConvertGroupHypothesisesToCustomNeedsATransactionAndMakesGroupOnesCustom()
        {
            Assert.Throws<AppException>(() => mHyps.ConvertGroupHypothesisesToCustom());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Inside a transaction the conversion sets TY01 to Source 1.
                mHyps.ConvertGroupHypothesisesToCustom();
                Assert.Equal((short)1, mHyps.GetHypothesis("TY01").Source);
            });
        }

        [Fact]
        public void ItemTypesAreReadOneByOneAndAllWithLowerLevelsChildrenAndNoLastLevels()
        {
            ItemType one = mTypes.GetItemType("TY01");
            Assert.Equal("TY收入类", one.ItemTypeName);
            Assert.True(one.End);
            Assert.NotEqual("", one.Stamp);
            Assert.Null(mTypes.GetItemType("TY99"));
            Assert.Equal(new[] { "TY", "TY01", "TY02" }, Mine(mTypes.GetItemTypes()));
            // Asking for TY returns it with both children.
            Assert.Equal(new[] { "TY", "TY01", "TY02" }, Mine(mTypes.GetDownItemTypes(new ItemTypeCollection { new ItemType { ItemTypeCode = "TY" } })));
            // No item type counts as a last level, although TY01 is a leaf.
            Assert.Empty(mTypes.GetLastItemTypes());
            Assert.True(mTypes.Contains("TY01"));
            Assert.False(mTypes.Contains("TY99"));
            Assert.True(mTypes.IsHasChild("TY"));
            Assert.False(mTypes.IsHasChild("TY02"));
        }

        [Fact]
        public void ItemTypeUpdateInsertsAChildAndRenamesOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                ItemType two = mTypes.GetItemType("TY02");
                two.ItemTypeName = "TY费用新";
                // Renaming TY02 and adding TY0201 under it makes TY02 a branch and the new type a
                // leaf.
                mTypes.Update(new ItemTypeCollection { two, new ItemType { ItemTypeCode = "TY0201", ItemTypeName = "TY差旅" } });
                Assert.Equal("TY费用新", mTypes.GetItemType("TY02").ItemTypeName);
                Assert.False(mTypes.GetItemType("TY02").End);
                Assert.True(mTypes.GetItemType("TY0201").End);
            });
            Assert.False(mTypes.Contains("TY0201"));
        }

        [Fact]
        public void ItemTypeUpdateAndDeleteRefuseStaleStampsParentsMissingCodesAndTypesItemsHave()
        {
            ItemType stale = mTypes.GetItemType("TY02");
            stale.Stamp = "1";
            // A stale stamp, a taken code, a parent and an unknown code give their errors. TY01,
            // which an item uses, is refused with a message naming it.
            Assert.Equal("System.Err.Update", Refused(() => mTypes.Update(new ItemTypeCollection { stale })));
            Assert.Equal("System.Err.Insert", Refused(() => mTypes.Update(new ItemTypeCollection { new ItemType { ItemTypeCode = "TY02" } })));
            Assert.Equal("System.Err.HasChild", Refused(() => mTypes.Delete("TY")));
            Assert.Equal("System.Err.Delete", Refused(() => mTypes.Delete("TY09")));
            Assert.Equal("项目类型(TY01)已经被预算项目引用！", Refused(() => mTypes.Delete("TY01")));
        }

        [Fact]
        public void ItemTypeDeleteRemovesALeaf()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Deleting TY02 leaves TY with TY01 under it, so TY is still not a leaf.
                mTypes.Delete("TY02");
                Assert.Null(mTypes.GetItemType("TY02"));
                Assert.False(mTypes.GetItemType("TY").End);
            });
        }

        [Fact]
        public void ItemTypeMatchedItemsAreEveryTypeAndCodeNameIsEmpty()
        {
            // A null condition is accepted and returns every item type. The code lookup gives an
            // empty CodeName even for an existing code.
            Assert.Equal(new[] { "TY", "TY01", "TY02" }, Mine(mTypes.GetMatchedItems("ItemType", null)));
            Assert.Equal("", mTypes.GetCodeName("ItemType", "TY01").Code);
        }

        [Fact]
        public void ConvertGroupItemTypesToCustomNeedsATransactionAndMakesGroupTypesCustom()
        {
            // Without a transaction the conversion throws. Inside one, TY gets Source 1.
            Assert.Throws<AppException>(() => mTypes.ConvertGroupItemTypesToCustom());
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mTypes.ConvertGroupItemTypesToCustom();
                Assert.Equal((short)1, mTypes.GetItemType("TY").Source);
            });
        }
    }
}
