/*
 * Tests AuthRelationAccess over three seeded controlled-object definitions. Each has a name, up to
 * four key parts, budget-making and budget-control flags, an order and a key count. Reads go
 * through GetAuthRelations, ordered by Order, and GetAuthRelation by ID. Writes go through
 * UpdateAuthRelation, DelAuthRelation, UpdateOrders and RegulateOrders, whose effects are checked
 * inside the same transaction before it is rolled back.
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
    /// <summary>Every write runs in a transaction that the test rolls back, so the data stays as data_rights.sql has it.</summary>
    public class AuthRelationAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// IDs of the three seeded definitions.
        /// </summary>
        private const string Form = "11111111-1111-1111-1111-111111111111";
        private const string FormOrgan = "22222222-2222-2222-2222-222222222222";
        private const string Organ = "33333333-3333-3333-3333-333333333333";

        private readonly TransactionWrapper mTrans;
        private readonly AuthRelationAccess mAccess;

        public AuthRelationAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new AuthRelationAccess(login, mTrans);
        }

        private string[] Describe()
        {
            return mAccess.GetAuthRelations().Cast<AuthRelation>().Select(Describe).ToArray();
        }

        private static string Describe(AuthRelation r)
        {
            return r.RelAuthName + "|" + r.RelAuthKey1 + "|" + r.RelAuthKey2 + "|" + r.RelAuthKey3 + "|" + r.RelAuthKey4 + "|" + r.BudgetMaking + "|" + r.BudgetControl + "|" + r.Order + "|" + r.Count;
        }

        private static AuthRelation New(string name, string key1, string key2, int order)
        {
            // Two keys are used, so Count is 2.
            return new AuthRelation { RelAuthName = name, RelAuthKey1 = key1, RelAuthKey2 = key2, RelAuthKey3 = "", RelAuthKey4 = "", BudgetMaking = true, Order = order, Count = 2 };
        }

        [Fact]
        public void GetAuthRelationsReadsTheDefinitionsInOrderOneByIdAndTheirKeys()
        {
            // Ordered by Order: 1, 3, 5. Each Count equals the number of non-empty keys.
            Assert.Equal(new[] { "表样|Form||||True|False|1|1", "表样机构|Form|Organ|||True|True|3|2", "机构|Organ||||False|True|5|1" }, Describe());
            AuthRelation formOrgan = mAccess.GetAuthRelation(FormOrgan);
            Assert.Equal(FormOrgan, formOrgan.RelAuthID);
            Assert.Equal("表样机构|Form|Organ|||True|True|3|2", Describe(formOrgan));
            // An unknown ID throws a plain Exception rather than returning null.
            Exception e = Assert.Throws<Exception>(() => mAccess.GetAuthRelation(Guid.Empty.ToString()));
            Assert.Equal("该受控对象不存在！", e.Message);
            // Maps each name to its four keys joined by "<>", with empty keys included.
            Hashtable keys = mAccess.GetAllAuthKeys();
            Assert.Equal(3, keys.Count);
            Assert.Equal("Form<>Organ<><>", keys["表样机构"]);
        }

        [Fact]
        public void UpdateAuthRelationChangesStoredDefinitionsAndInsertsNewOnes()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                AuthRelation organ = mAccess.GetAuthRelation(Organ);
                organ.RelAuthName = "部门";
                organ.BudgetMaking = true;
                // One call updates an existing definition, matched by its ID, and inserts a new
                // one, returning true.
                Assert.True(mAccess.UpdateAuthRelation(new ArrayList { organ, New("机构项目", "Organ", "Item", 6) }));
                Assert.Equal(new[] { "表样|Form||||True|False|1|1", "表样机构|Form|Organ|||True|True|3|2", "部门|Organ||||True|True|5|1", "机构项目|Organ|Item|||True|False|6|2" }, Describe());
                // The inserted definition gets an ID, which GetAuthRelation can read back.
                AuthRelation added = mAccess.GetAuthRelations().Cast<AuthRelation>().Last();
                Assert.Equal("机构项目", mAccess.GetAuthRelation(added.RelAuthID).RelAuthName);
            });
        }

        [Fact]
        public void UpdateAuthRelationRefusesANewDefinitionWhoseKeysAreTakenAndKeepsNoneOfTheBatch()
        {
            AuthRelation organ = mAccess.GetAuthRelation(Organ);
            organ.RelAuthName = "部门";
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // The new definition repeats Form+Organ, so the whole batch fails and the rename
                // made earlier in the same batch isn't kept.
                Exception e = Assert.Throws<Exception>(() => mAccess.UpdateAuthRelation(new ArrayList { organ, New("又一表样机构", "Form", "Organ", 6) }));
                Assert.Equal("受控对象(又一表样机构)的构成存在重复！", e.Message);
                Assert.Equal("机构", mAccess.GetAuthRelation(Organ).RelAuthName);
                // Duplicates within one batch are caught too, and the message names the second
                // one.
                e = Assert.Throws<Exception>(() => mAccess.UpdateAuthRelation(new ArrayList { New("A", "Item", "", 7), New("B", "Item", "", 8) }));
                Assert.Equal("受控对象(B)的构成存在重复！", e.Message);
                Assert.Equal(3, mAccess.GetAuthRelations().Count);
            });
        }

        [Fact]
        public void DelAuthRelationDeletesADefinitionAndMovesTheLaterOnesUp()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Deleting order 3 moves the later definition from 5 to 4, and the earlier one
                // keeps 1.
                Assert.True(mAccess.DelAuthRelation(FormOrgan));
                Assert.Equal(new[] { "表样|1", "机构|4" }, mAccess.GetAuthRelations().Cast<AuthRelation>().Select(r => r.RelAuthName + "|" + r.Order));
            });
            // Outside the transaction, deleting an unknown ID throws, and all three definitions
            // remain.
            Assert.Throws<Exception>(() => mAccess.DelAuthRelation(Guid.Empty.ToString()));
            Assert.Equal(3, mAccess.GetAuthRelations().Count);
        }

        [Fact]
        public void UpdateOrdersSetsTheGivenOrdersAndRegulateOrdersNumbersThemFromOne()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Keys are IDs, and the lower-case one still matches. The unlisted definition
                // keeps its order 3.
                mAccess.UpdateOrders(new Hashtable { { Organ, 0 }, { Form.ToLowerInvariant(), 7 } });
                Assert.Equal(new[] { "机构|0", "表样机构|3", "表样|7" }, mAccess.GetAuthRelations().Cast<AuthRelation>().Select(r => r.RelAuthName + "|" + r.Order));
                // Renumbers from 1 in the current order, so 0, 3, 7 become 1, 2, 3.
                mAccess.RegulateOrders();
                Assert.Equal(new[] { "机构|1", "表样机构|2", "表样|3" }, mAccess.GetAuthRelations().Cast<AuthRelation>().Select(r => r.RelAuthName + "|" + r.Order));
            });
        }
    }
}
