/*
 * Checks CtrlFactDatasAccess on seeded control facts: plain reads, writes and deletes, the facts
 * grid and control report XML, the structure check of a form's facts against the stored ones, and
 * the form-level resave and start guard. Facts() makes a new access object on the test's single
 * transaction each time, so every call sees the writes before it. Writes and rule starts run
 * inside rolled back blocks. Helpers flatten facts and XML nodes into strings so that each
 * assertion compares one value.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Xml;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Control facts (CtrlFactDatasAccess) of rules C2A/K2G (monthly, by C2Dept) and C2B/K2G (quarterly)
    /// of data_ctrl2.sql. Writes run in a transaction that the test rolls back.
    /// </summary>
    public class CtrlFactDatasTests : IClassFixture<StandIn>
    {
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;

        public CtrlFactDatasTests(StandIn standIn)
        {
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
        }

        /// <summary>
        /// A new access object each call; all of them share mTrans, so what one saves the next one
        /// reads.
        /// </summary>
        private CtrlFactDatasAccess Facts() { return new CtrlFactDatasAccess(mLogin, mTrans); }

        private static CtrlFactDatasCollection Of(params CtrlFactDatas[] items)
        {
            CtrlFactDatasCollection objs = new CtrlFactDatasCollection();
            foreach (CtrlFactDatas item in items)
                objs.Add(item);
            return objs;
        }

        /// <summary>
        /// Each fact gets a fresh GUID RowID and Period "0"; the period amounts stay at their
        /// defaults unless a test sets them.
        /// </summary>
        private static CtrlFactDatas Fact(string item, string target, string key1, string code1, string key2 = "", string code2 = "")
        {
            return new CtrlFactDatas { RowID = Guid.NewGuid().ToString(), ItemCode = item, TargetCode = target, CaliberKey1 = key1, CaliberCode1 = code1, CaliberKey2 = key2, CaliberCode2 = code2, Period = "0" };
        }

        private static string Keys(CtrlFactDatas f)
        {
            // For example, a fact keyed only by C2Dept D1 gives "C2Dept:D1,:,:".
            return f.CaliberKey1 + ":" + f.CaliberCode1 + "," + f.CaliberKey2 + ":" + f.CaliberCode2 + "," + f.CaliberKey3 + ":" + f.CaliberCode3;
        }

        private static string Values(CtrlFactDatas f)
        {
            // The amounts use "0.##" with the invariant culture, so 10.00 prints as "10" and zero
            // as "0", whatever the machine's culture.
            return f.TargetCode + "|" + Keys(f) + "|" + f.Period + "|" + f.Period1.ToString("0.##", CultureInfo.InvariantCulture) + "," + f.Period4.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static XmlDocument Xml(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        [Fact]
        public void FactsAreReadSavedAndDeleted()
        {
            // C2A/K2G has eight stored facts.
            Assert.Equal(8, Facts().GetCtrlFactDatass("C2A", "K2G").Count);
            CtrlFactDatas a2 = Facts().GetCtrlFactDatas("C2-A2");
            Assert.Equal("12200K2G|C2Dept:D1,:,:|0|10,0", Values(a2));
            // The period list holds twelve amounts; C2-A2 has 10, 20 and 30 in its first three.
            Assert.Equal(new decimal[] { 10, 20, 30, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, Facts().GetCtrlFactDatasPeriodList(a2).Cast<decimal>());
            Assert.True(Facts().Contains("C2-A2"));
            Assert.False(Facts().Contains("C2-X"));
            // An unknown row ID gives null.
            Assert.Null(Facts().GetCtrlFactDatas("C2-X"));
            Assert.Equal(new[] { "C2A" }, Facts().GetItemsByCaliber("C2Dept", "D1", "K2G").Cast<string>());
            // An empty key and code match C2B, whose facts carry no caliber keys.
            Assert.Equal(new[] { "C2B" }, Facts().GetItemsByCaliber("", "", "K2G").Cast<string>());
            // No item has facts under department D9.
            Assert.Empty(Facts().GetItemsByCaliber("C2Dept", "D9", "K2G"));

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                CtrlFactDatas b3 = Facts().GetCtrlFactDatas("C2-B3");
                b3.Period1 = 45;
                CtrlFactDatas k5 = Fact("C2B", "12500K5G", "", "");
                k5.Period1 = 7;
                // A changed stored fact and a new one in target group K5G are saved in one call.
                Facts().Update(Of(b3, k5));
                // Only Period1 changed to 45; the stored Period "1" and Period4 of 60 are kept.
                Assert.Equal("12300K2G|:,:,:|1|45,60", Values(Facts().GetCtrlFactDatas("C2-B3")));
                Assert.Equal(new[] { "12500K5G|:,:,:|0|7,0" }, Facts().GetCtrlFactDatass("C2B", "K5G").Select(Values));

                // Delete by item and group removes C2B's K2G facts only; the K5G fact just added
                // stays.
                Facts().Delete("C2B", "K2G");
                Assert.Empty(Facts().GetCtrlFactDatass("C2B", "K2G"));
                Assert.Single(Facts().GetCtrlFactDatass("C2B", "K5G"));
            });
            // C2B's four K2G facts are back after the rollback.
            Assert.Equal(4, Facts().GetCtrlFactDatass("C2B", "K2G").Count);
        }

        [Fact]
        public void TheFactsGridShowsARowPerCaliberCodeWithItsTargetsByMonth()
        {
            // The grid comes back as an XML string whose root holds the item and rule settings.
            XmlDocument grid = Xml(Facts().GetFactDataFromDB("C2A", "K2G"));
            XmlElement head = grid.DocumentElement;
            Assert.Equal("C2 travel|0|C2Dept|C2部门|false", head.GetAttribute("ItemName") + "|" + head.GetAttribute("Period") + "|" + head.GetAttribute("CaliberCode1") + "|" + head.GetAttribute("CaliberCode1Name") + "|" + head.GetAttribute("StartCtrl"));
            // One Row per caliber code, each with Period 12, so the rows are monthly.
            Assert.Equal(new[] { "D1 Sales 12", "D2 Plant 12" }, head.SelectNodes("Row").Cast<XmlElement>().Select(r => r.GetAttribute("CaliberCode1") + " " + r.GetAttribute("CaliberCode1Name") + " " + r.GetAttribute("Period")));
            // The XPath walks from D1's row to month 2 and to the Target element for 12200K2G.
            XmlElement target = (XmlElement)head.SelectSingleNode("Row[@CaliberCode1='D1']/Month[@No='2']/Target[@Code='12200K2G']");
            Assert.Equal("实际累计|20", target.GetAttribute("Name") + "|" + decimal.Parse(target.GetAttribute("Value"), CultureInfo.InvariantCulture).ToString("0.##"));
            // Every month of a row lists four targets; D2's month 12 is checked.
            Assert.Equal(4, head.SelectNodes("Row[@CaliberCode1='D2']/Month[@No='12']/Target").Count);

            // An unknown item is reported through a returned "Err:" string rather than an
            // exception.
            Assert.Equal("Err:当前项目不存在！", Facts().GetFactDataFromDB("C2X", "K2G"));
            // An item that exists but has no rule for the group throws instead.
            Assert.Equal("当前项目的控制规则不存在!", Assert.Throws<Exception>(() => Facts().GetFactDataFromDB("C2C", "K2G")).Message);
        }

        /// <summary>
        /// Builds the report query XML: one caliber key and code, target group K2G, and one
        /// cItemCode element per item.
        /// </summary>
        private static string Condition(string key, string code, params string[] items)
        {
            return "<c><cCaliberKey>" + key + "</cCaliberKey><cCaliberCode>" + code + "</cCaliberCode><cTargetGroup>K2G</cTargetGroup>"
                + string.Concat(items.Select(i => "<cItemCode>" + i + "</cItemCode>")) + "</c>";
        }

        /// <summary>
        /// Reads the Budget and Fact attributes of one Figure in one Period, printed as
        /// "budget/fact".
        /// </summary>
        private static string Figure(XmlNode row, int period, int no)
        {
            XmlElement f = (XmlElement)row.SelectSingleNode("Period[@No='" + period + "']/Figure[@No='" + no + "']");
            return decimal.Parse(f.GetAttribute("Budget"), CultureInfo.InvariantCulture).ToString("0.##") + "/" + decimal.Parse(f.GetAttribute("Fact"), CultureInfo.InvariantCulture).ToString("0.##");
        }

        [Fact]
        public void TheControlReportSetsTheStartedRulesFactsBesideTheirBudgetWithRunningTotals()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // Enough end-grade rights for a right string to reach the control query's digit (12).
                for (int digit = 3; digit <= 13; digit++)
                    StandIn.Run(mTrans, "insert into BG_Auth (cAuthID, cAuthName, iOrder, iDigit, bEndGrade) values (N'C2R" + digit + "', N'C2 right " + digit + "', " + digit + ", " + digit + ", 1)");
                CtrlRulesMasterAccess masters = new CtrlRulesMasterAccess(mLogin, mTrans);
                // Starts the C2A/K2G rule, passing the stamp just read, before the report is asked
                // for.
                masters.StartCtrlUpdate("C2A", "K2G", "true", masters.GetCtrlRulesMaster("C2A", "K2G").Stamp);

                // By department D1: the department leaves the row; the amounts so far (budget 100 a month)
                // run on from month to month.
                XmlElement items = (XmlElement)Xml(Facts().GetCtrlReportData(Condition("C2Dept", "D1", "C2A", "C2B", "C2D"))).DocumentElement.SelectSingleNode("items");
                // C2A is reported by month: PeriodCount 12, PeriodType 0, and 15 data rows.
                Assert.Equal("C2A|C2 travel|true|C2费用|12|0|15", string.Join("|", new[] { "ItemCode", "ItemName", "TargetRelation", "TargetGroupName", "PeriodCount", "PeriodType", "TotalDataRowCount" }.Select(n => items.SelectSingleNode(n).InnerText)));
                XmlNode row = items.SelectSingleNode("Row");
                // The department is the filter here, so it is left out of the row.
                Assert.Equal("", row.SelectSingleNode("CaliberCode1").InnerText);
                Assert.Equal(new[] { "0/0", "100/10", "100/10", "100/10" }, Enumerable.Range(0, 4).Select(n => Figure(row, 1, n)));
                // Figure 2 runs on from month to month: month 1 has 100/10 and month 2 adds
                // 100/20, giving 200/30.
                Assert.Equal(new[] { "100/10", "100/20", "200/30", "200/30" }, Enumerable.Range(0, 4).Select(n => Figure(row, 2, n)));
                // By month 12 the budget totals 12 × 100 = 1200, while the facts stop at 10 + 20 +
                // 30 = 60.
                Assert.Equal("1200/60", Figure(row, 12, 2));

                // Every caliber code: a row per department, and C2B by quarter (no budget).
                XmlDocument all = Xml(Facts().GetCtrlReportData(Condition("", "", "C2A", "C2B")));
                // Without a filter, C2A has 12 periods, 27 rows and one row per department; C2B
                // has 4 periods, 7 rows and no caliber code.
                Assert.Equal(new[] { "C2A 12 27 D1,D2", "C2B 4 7 " }, all.DocumentElement.SelectNodes("items").Cast<XmlElement>().Select(i => i.SelectSingleNode("ItemCode").InnerText + " "
                    + i.SelectSingleNode("PeriodCount").InnerText + " " + i.SelectSingleNode("TotalDataRowCount").InnerText + " " + string.Join(",", i.SelectNodes("Row/CaliberCode1").Cast<XmlNode>().Select(c => c.InnerText))));
                XmlNode c2b = all.DocumentElement.SelectSingleNode("items[ItemCode='C2B']/Row");
                // C2B has no budget, so every budget figure is 0.
                Assert.Equal("0/25 0/40", Figure(c2b, 2, 1) + " " + Figure(c2b, 2, 2));
            });
        }

        [Fact]
        public void FormStructuresAreCheckedAgainstTheStoredFactsAndLaidOutInTheirCaliberOrder()
        {
            // Another target group with other caliber keys is an error; a code under a stored one is covered;
            // a code of its own is new, laid out as the stored rows are.
            Hashtable stored = new Hashtable(), errors = new Hashtable(), added = new Hashtable();
            // The three facts are a fact in K5G with another key, a fact under a stored department
            // code, and a fact whose C2Dept key sits in the second slot. The check fills stored
            // with C2A's stored facts, adds an error keyed by item and group for the first, and
            // records the third as new.
            Facts().CheckCtrlFactDatasStructure(Of(Fact("C2A", "12200K5G", "C2Prj", "P1"), Fact("C2A", "12200K2G", "C2Dept", "D101"), Fact("C2A", "12200K2G", "", "", "C2Dept", "D3")), stored, errors, added, false);
            Assert.Equal(new[] { "预算项目编码:C2A指标组编码:K5G;" }, errors.Keys.Cast<string>());
            Assert.Equal(new[] { "C2A#K2G#C2Dept#D3####" }, added.Keys.Cast<string>());
            // The new fact's key is moved into the first slot, matching the stored C2A layout.
            Assert.Equal("C2Dept:D3,:,:", Keys((CtrlFactDatas)added["C2A#K2G#C2Dept#D3####"]));
            Assert.Equal(8, ((CtrlFactDatasCollection)stored["C2A"]).Count);

            // With the detail check, a code above a stored one is an error as well.
            errors.Clear();
            // With the detail flag set, "D", a code above the stored D1, is reported as an error.
            Facts().CheckCtrlFactDatasStructure(Of(Fact("C2A", "12200K2G", "C2Dept", "D")), stored, errors, added, true);
            Assert.Equal(new[] { "预算项目编码:C2A指标组编码:K2G;" }, errors.Keys.Cast<string>());

            CtrlFactDatas turned = Facts().ChangeCaliberKey(Fact("C2A", "12200K2G", "C2Prj", "P1", "C2Dept", "D1"), (CtrlFactDatasCollection)stored["C2A"]);
            // Only the stored layout's C2Dept key is kept, in the first slot; the C2Prj key is
            // dropped.
            Assert.Equal("C2Dept:D1,:,:", Keys(turned));
            CtrlFactDatas same = Fact("C2C", "12200K2G", "C2Prj", "P1");
            // With no stored facts to follow, the same instance comes back unchanged.
            Assert.Same(same, Facts().ChangeCaliberKey(same, new CtrlFactDatasCollection()));
        }

        [Fact]
        public void AFormsRulesHaveTheirFactsCheckedAndSavedAgainAndTheirStartGuardsTheForm()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // An empty string means the form's facts fit the stored structure.
                Assert.Equal("", Facts().GetFactDatasForListForm("C2F"));
                Facts().ReSaveAllCtrlFactDataByFormCode("C2F");
                Assert.Equal("12200K2G|C2Dept:D1,:,:|0|10,0", Values(Facts().GetCtrlFactDatass("C2A", "K2G").Single(f => f.TargetCode == "12200K2G" && f.CaliberCode1 == "D1")));
                // After the resave, the values of both items still read as seeded.
                Assert.Equal("12200K2G|:,:,:|1|15,25", Values(Facts().GetCtrlFactDatass("C2B", "K2G").Single(f => f.TargetCode == "12200K2G")));

                // Facts of C2A in another target group by other keys: the form's rows for C2A/K2G do not fit, and that rule is left as it is.
                CtrlFactDatas k5 = Fact("C2A", "12500K5G", "C2Prj", "P1");
                // Stores a C2A fact in another group under another key, so the C2F form's C2A/K2G
                // rows no longer fit.
                Facts().Update(Of(k5));
                Assert.Equal("Err:在把该预算表新增的记录加入到控制实际数结构中时发生口径类型或者口径明细不匹配的情况，请重新保存下列组合 预算项目编码:C2A指标组编码:K2G;; 的控制规则来刷新控制实际数结构！",
                    Facts().GetFactDatasForListForm("C2F"));
                // The mismatch is only reported; C2A/K2G keeps its eight facts.
                Assert.Equal(8, Facts().GetCtrlFactDatass("C2A", "K2G").Count);

                // A started rule on the form's groups keeps the form from changing.
                Assert.Equal("编号为C2F的预算表对应的控制规则已经启动，不允许修改！", Facts().CheckOrganCaliberForChange("C2F"));
                CtrlRulesMasterAccess masters = new CtrlRulesMasterAccess(mLogin, mTrans);
                // Stops the C2B rule; after that the form may change, and the check returns
                // "false".
                masters.StartCtrlUpdate("C2B", "K2G", "false", masters.GetCtrlRulesMaster("C2B", "K2G").Stamp);
                Assert.Equal("false", Facts().CheckOrganCaliberForChange("C2F"));
                // A form with no started rules gives "true".
                Assert.Equal("true", Facts().CheckOrganCaliberForChange("C2Z"));
            });
        }
    }
}
