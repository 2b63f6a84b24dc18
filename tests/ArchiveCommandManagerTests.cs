/*
 * Tests the command managers for user-defined archives: a head (key, name, sort key, source), its
 * columns, its items and each item's column values. Every manager is built over the test's
 * TransactionWrapper. Its commands come with named parameters that the caller fills before
 * running, and Run sets only the names it is given, so a later run reuses values left by the
 * previous one. Writes run inside InRolledBackTransaction so the seeded Project archive keeps its
 * three items, and read-only tests open and close the wrapper around their queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>The commands of archives, their columns and codes, run as the archive access class runs them.</summary>
    public class ArchiveCommandManagerTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// One wrapper per test instance. The managers take it, so their commands share its
        /// connection and any transaction begun on it.
        /// </summary>
        private readonly TransactionWrapper mTrans;

        public ArchiveCommandManagerTests(StandIn standIn)
        {
            mTrans = standIn.NewTransaction(standIn.Login());
        }

        /// <summary>Sets the command's parameters by name (pairs of name and value) and runs it.</summary>
        private static int Run(SqlCommand cmd, params object[] values)
        {
            // values are read two at a time, name then value, so callers pass an even count.
            // Parameters not named keep their earlier values.
            for (int i = 0; i < values.Length; i += 2)
                cmd.Parameters[(string)values[i]].Value = values[i + 1];
            return cmd.ExecuteNonQuery();
        }

        /// <summary>Each row read, its columns joined by '|'.</summary>
        private static List<string> Read(SqlCommand cmd)
        {
            List<string> rows = new List<string>();
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    // DBNull joins as empty text, which is why absent fields show as "||".
                    object[] values = new object[dr.FieldCount];
                    dr.GetValues(values);
                    rows.Add(string.Join("|", values));
                }
            }
            return rows;
        }

        private static ArchiveItemCollection Items(params string[] codes)
        {
            ArchiveItemCollection items = new ArchiveItemCollection();
            foreach (string code in codes)
                items.Add(new ArchiveItem { ItemCode = code, OrganCode = "" });
            return items;
        }

        private SqlCommand ItemSelect(ArchiveItemCollection items)
        {
            // Numbered @cItemCode/@cOrganCode parameters, starting at 1, exist only for fewer than
            // 50 items. With null or 50 or more there are none, and every item is returned, so
            // parameters are filled only in the first case.
            SqlCommand cmd = new ItemCommandManager(mTrans).GetSelectCommand(items);
            cmd.Parameters["@cKey"].Value = "Project";
            int i = 0;
            if (items != null && items.Count < 50)
                foreach (ArchiveItem item in items)
                {
                    i++;
                    cmd.Parameters["@cItemCode" + i].Value = item.ItemCode;
                    cmd.Parameters["@cOrganCode" + i].Value = item.OrganCode;
                }
            return cmd;
        }

        [Fact]
        public void TheManagersSaveReadAndDeleteAnArchiveItsColumnsCodesAndValues()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                HeadCommandManager head = new HeadCommandManager(mTrans);
                ColumnCommandManager columns = new ColumnCommandManager(mTrans);
                ItemCommandManager items = new ItemCommandManager(mTrans);

                // Inserts with source 1, then updates the name and sets source 0. UpdateCommand
                // returns the rows affected, which is one here.
                Run(head.InsertCommnad, "@cKey", "Fund", "@cName", "Funds", "@cSortKey", "", "@iSource", (short)1);
                Assert.Equal(1, Run(head.UpdateCommand, "@cKey", "Fund", "@cName", "资金", "@cSortKey", "", "@iSource", (short)0));
                string[] newColumns = { "C1|Owner|2", "C2|Bank|1" };
                foreach (string column in newColumns)
                {
                    string[] c = column.Split('|');
                    // Columns are inserted against their order value, so the select later shows
                    // iOrder ordering: C2 (1) comes before C1 (2).
                    Run(columns.InsertCommnad, "@cKey", "Fund", "@cColumnCode", c[0], "@cColumnName", c[1], "@iDataType", (short)0,
                        "@iDataLength", (short)20, "@Precision", (short)0, "@cColumnType", "General", "@iOrder", short.Parse(c[2]));
                }
                // The update changes name, length and order, but passes no column type or
                // precision, so those keep their inserted values.
                Run(columns.UpdateCommand, "@cKey", "Fund", "@cColumnCode", "C2", "@cColumnName", "Bank name", "@iDataType", (short)0,
                    "@iDataLength", (short)40, "@iOrder", (short)1);
                foreach (string code in new[] { "A01", "A02" })
                    Run(items.InsertCommnad, "@cKey", "Fund", "@cItemCode", code, "@cItemName", "Fund " + code, "@cSortCode", "", "@cOrganCode", "", "@iSource", (short)1);
                Assert.Equal(1, Run(items.UpdateCommand, "@cKey", "Fund", "@cItemCode", "A02", "@cOrganCode", "", "@cItemName", "Reserve", "@cSortCode", "", "@iSource", (short)0));
                // Later calls set only what changes: the A02 row reuses key Fund, column C1 and
                // the empty organ, and the third call writes C2 for A02.
                Run(columns.InsertColumnDataCmd, "@cKey", "Fund", "@cItemCode", "A01", "@cColumnCode", "C1", "@cOrganCode", "", "@cColumnValue", "Ann");
                Run(columns.InsertColumnDataCmd, "@cItemCode", "A02", "@cColumnValue", "Bob");
                Run(columns.InsertColumnDataCmd, "@cColumnCode", "C2", "@cColumnValue", "BOC");
                Assert.Equal(1, Run(columns.UpdateColumnDataCmd, "@cKey", "Fund", "@cItemCode", "A01", "@cColumnCode", "C1", "@cOrganCode", "", "@cColumnValue", "Amy"));

                SqlCommand select = head.SelectCommand;
                select.Parameters["@cKey"].Value = "Fund";
                // The row starts with key, name, empty sort key and source 0. The field after
                // those varies, so only its presence is checked.
                string header = Assert.Single(Read(select));
                Assert.StartsWith("Fund|资金||0|", header);
                Assert.NotEqual("", header.Substring("Fund|资金||0|".Length));
                select = columns.GetSelectCommand();
                select.Parameters["@cKey"].Value = "Fund";
                // Fields are key, code, name, column type, data type, length, precision and order,
                // with rows sorted by order.
                Assert.Equal(new[] { "Fund|C2|Bank name|General|0|40|0|1", "Fund|C1|Owner|General|0|20|0|2" }, Read(select));
                select = items.GetSelectCommand(null);
                select.Parameters["@cKey"].Value = "Fund";
                // Item fields are code, name, sort code, organ code and source.
                Assert.Equal(new[] { "A01|Fund A01|||1", "A02|Reserve|||0" }, Read(select));
                select = columns.GetSelectColumnDataCommand();
                select.Parameters["@cKey"].Value = "Fund";
                // Values come back with item, organ, the column's name rather than its code, and
                // the value. They are sorted because row order isn't asserted.
                Assert.Equal(new[] { "A01||Owner|Amy", "A02||Bank name|BOC", "A02||Owner|Bob" }, Read(select).OrderBy(r => r));
                // This overload numbers its item parameters from 0, not 1, and reports the column
                // by code (C1).
                select = columns.GetSelectColumnDataCommand(Items("A02"), new ArrayList { "C1" });
                select.Parameters["@cKey"].Value = "Fund";
                select.Parameters["@cItemCode0"].Value = "A02";
                select.Parameters["@cOrganCode0"].Value = "";
                Assert.Equal(new[] { "A02||C1|Bob" }, Read(select));

                // Deleting an item removes its column values too: A01's one value goes, and A02's
                // two remain.
                Run(items.DeleteCommand, "@cKey", "Fund", "@cItemCode", "A01", "@cOrganCode", "");
                select = columns.GetSelectColumnDataCommand();
                select.Parameters["@cKey"].Value = "Fund";
                Assert.Equal(2, Read(select).Count);
                // Key and organ carry over from the previous run.
                Run(items.DeleteCommand, "@cItemCode", "A02");
                Assert.Empty(Read(select));
                // Columns go before the head. The head select still holds @cKey Fund from earlier,
                // so an empty result means the head is gone.
                Run(columns.DeleteCommand, "@cKey", "Fund");
                Run(head.DeleteCommand, "@cKey", "Fund");
                select = head.SelectCommand;
                Assert.Empty(Read(select));
                select = columns.GetSelectCommand();
                select.Parameters["@cKey"].Value = "Fund";
                Assert.Empty(Read(select));
            });
        }

        [Fact]
        public void TheItemSelectFiltersByCodeAndOrganUnderFiftyConditionsAndRefusesAnEmptyOne()
        {
            mTrans.Open();
            try
            {
                // P09 doesn't exist and drops out. Rows come back in code order although P03 was
                // given first.
                Assert.Equal(new[] { "P01|Road works|||1", "P03|Road lights|||1" }, Read(ItemSelect(Items("P03", "P01", "P09"))));
                Assert.Equal(3, Read(ItemSelect(null)).Count);
                List<string> many = new List<string>();
                for (int i = 0; i < 50; i++)
                    many.Add("X" + i);
                // Fifty codes reach the limit, so no filter applies and all three items return,
                // even though no X code exists.
                Assert.Equal(3, Read(ItemSelect(Items(many.ToArray()))).Count);
                // An empty collection, unlike null, is refused with ApplicationException while the
                // command is being built.
                Assert.Throws<ApplicationException>(() => ItemSelect(Items()));
            }
            finally
            {
                mTrans.Close();
            }
        }

        [Fact]
        public void CodesAreFoundByTextInCodeOrNameOrByAListAndEmptyListsAreRefused()
        {
            ItemCommandManager items = new ItemCommandManager(mTrans);
            mTrans.Open();
            try
            {
                // "road" finds names containing "Road", and "02" finds code P02, so the match
                // covers both code and name.
                Assert.Equal(new[] { "P01|Road works|||1", "P03|Road lights|||1" }, Read(items.GetSelectCommand("Project", new QueryCondition { MatchCodeOrName = "road" })));
                Assert.Equal(new[] { "P02|Bridge|||0" }, Read(items.GetSelectCommand("Project", new QueryCondition { MatchCodeOrName = "02" })));
                Assert.Equal(3, Read(items.GetSelectCommand("Project", new QueryCondition())).Count);

                // With a code list and an empty second list, only code and name come back.
                // "O'Neil" simply matches nothing.
                SqlCommand cmd = items.GetSelectCommand(new ArrayList { "P02", "O'Neil" }, new ArrayList());
                cmd.Parameters["@cKey"].Value = "Project";
                Assert.Equal(new[] { "P02|Bridge" }, Read(cmd));
                // A null second list is refused, and so is an empty column list when selecting
                // column data.
                Assert.Throws<AppException>(() => items.GetSelectCommand(new ArrayList { "P02" }, null));
                Assert.Throws<AppException>(() => new ColumnCommandManager(mTrans).GetSelectColumnDataCommand(Items("P01"), new ArrayList()));
            }
            finally
            {
                mTrans.Close();
            }
        }

        [Fact]
        public void ACachedCommandRunsInATransactionBegunAfterItWasMade()
        {
            ItemCommandManager items = new ItemCommandManager(mTrans);
            mTrans.Open();
            // Fetched while no transaction is open, the cached command has no transaction.
            SqlCommand before = items.InsertCommnad;
            Assert.Null(before.Transaction);
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Inside the transaction, the same cached object comes back, now attached to the
                // transaction, so a command cached early still takes part in a later transaction.
                SqlCommand inside = items.InsertCommnad;
                Assert.NotNull(inside.Transaction);
                Assert.Same(inside, items.InsertCommnad);
                Run(inside, "@cKey", "Project", "@cItemCode", "P04", "@cItemName", "Tunnel", "@cSortCode", "", "@cOrganCode", "", "@iSource", (short)1);
            });
            // After rollback P04 is gone and the three seeded items remain.
            Assert.Equal(3, Read(ItemSelect(null)).Count);
            mTrans.Close();
        }
    }
}
