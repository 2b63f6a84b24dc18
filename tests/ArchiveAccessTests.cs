/*
 * Tests ArchiveAccess against the account database reached through the fixture's login, one group
 * of lookups per test: the archive list and its keyword and name mappings, code-or-name searches,
 * XML matches, reference trees, group mappings, existence checks, entity units and currency rates.
 * Most tests only read seeded data, so their expected codes and names depend on it. The two tests
 * that write undo their changes: one rolls back a transaction on its own connection, and the other
 * runs a cleanup statement in finally. xUnit builds a new class instance, and so a new mAccess,
 * for each test, while the StandIn fixture is shared across the class.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>ArchiveAccess on the account's standard archives (data_archive.sql).</summary>
    public class ArchiveAccessTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Kept so that tests can open their own SqlConnection and run uncommitted writes apart
        /// from mAccess.
        /// </summary>
        private readonly string mConn;
        private readonly ArchiveAccess mAccess;

        public ArchiveAccessTests(StandIn standIn)
        {
            mConn = standIn.Login().AccountDatabaseConnectionString;
            mAccess = new ArchiveAccess(mConn);
        }

        /// <summary>
        /// Loads the XML and returns the code attribute of each element the XPath selects, in
        /// document order. GetAttribute gives an empty string for an element without the attribute,
        /// and the Cast fails if the XPath selects non-element nodes.
        /// </summary>
        private static string[] Codes(string xml, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.SelectNodes(xpath).Cast<XmlElement>().Select(e => e.GetAttribute("code")).ToArray();
        }

        [Fact]
        public void ArchivesAreTheCaliberTypesOfSortedArchivesAndTheProjectClasses()
        {
            // Order matters here: each sort archive comes just before its detail archive
            // (CustomerSort before Customer), and the project classes follow under their class
            // codes "00" and "01".
            Assert.Equal(new[] { "Department", "Person", "CustomerSort", "Customer", "Vendor", "InventorySort", "Inventory", "EntityUnit", "ForeignCurrency", "00", "01" },
                mAccess.GetArchives().Select(a => a.KeyWord));
            // Keywords and names map both ways: a keyword gives its display name, and a project
            // class name gives back its class code.
            Assert.Equal("客户", mAccess.GetArchiveName("Customer"));
            Assert.Equal("00", mAccess.GetArchiveKey("研发项目"));
            // A detail archive points at its sort archive object itself, hence Assert.Same.
            // Vendor's link is null here, but the shared-command test shows it becomes VendorSort
            // once bProvClass is TRUE.
            Assert.Same(mAccess.GetArchive("CustomerSort"), ((NonSortArchive)mAccess.GetArchive("Customer")).OrgingArchive);
            Assert.Null(((NonSortArchive)mAccess.GetArchive("Vendor")).OrgingArchive);
            Assert.Equal(new[] { "cPersonCode", "cPersonName", "cDepCode" }, mAccess.GetArchiveColumnNames("Person"));
            // The list is XML whose Archive elements carry a keyword attribute, and renaming it to
            // code lets Codes read it. For DEPTUNIT the list leaves out Department and
            // ForeignCurrency.
            Assert.Equal(new[] { "Person", "CustomerSort", "Customer", "Vendor", "InventorySort", "Inventory", "EntityUnit", "00", "01" },
                Codes(mAccess.GetCaliberTypeList(BGEnum.DrawUpOrganizationEnum.DEPTUNIT).Replace("keyword", "code"), "/Archives/Archive"));
            Assert.Equal(new[] { "Department", "Person" }, mAccess.GetArchives(BGEnum.DrawUpOrganizationEnum.ENTITYUNIT).Select(a => a.KeyWord).Take(2));
            // A value outside the enum's members is refused with an AppException, not treated as a
            // default.
            Assert.Equal("编制机构类型错误", Assert.Throws<AppException>(() => mAccess.GetArchives((BGEnum.DrawUpOrganizationEnum)9)).Message);
            // Only a project class counts as a big-sort archive, so an ordinary archive such as
            // Customer is false.
            Assert.True(mAccess.IsItemBigSortArchive("01"));
            Assert.False(mAccess.IsItemBigSortArchive("Customer"));
            // An unknown keyword and an unknown name fail with different messages.
            Assert.Equal("档案关键字不存在!", Assert.Throws<AppException>(() => mAccess.GetArchiveName("Nope")).Message);
            Assert.Equal("档案名称错误", Assert.Throws<AppException>(() => mAccess.GetArchiveKey("Nope")).Message);
        }

        [Fact]
        public void ArchiveDataIsFoundByCodeOrNameAndBySortCode()
        {
            // A hit comes back as code, an apostrophe, then name, and the search text can be
            // either the code or the name.
            Assert.Equal("C001'华东商贸", mAccess.GetArchiveDataByCodeOrName("Customer", "C001"));
            Assert.Equal("C002'街角小店", mAccess.GetArchiveDataByCodeOrName("Customer", "街角小店"));
            // For a project class the text before '@' is ignored ("x") and the part after it is
            // matched as an item code. The result joins sort 101 and item A01 with '@'.
            Assert.Equal("101@A01'新品研发", mAccess.GetArchiveDataByCodeOrName("00", "x@A01"));
            // The @S suffix searches the class's sorts instead, so "新品" finds sort 101 by its
            // name.
            Assert.Equal("101'新品", mAccess.GetArchiveDataByCodeOrName("00@S", "新品"));
            // 0201 is a department that isn't an entity unit, so it isn't found. A miss, like an
            // empty search text, gives an empty string rather than an exception.
            Assert.Equal("0202'销售二组", mAccess.GetArchiveDataByCodeOrName("EntityUnit", "0202"));
            Assert.Equal("", mAccess.GetArchiveDataByCodeOrName("EntityUnit", "0201"));
            Assert.Equal("", mAccess.GetArchiveDataByCodeOrName("Customer", ""));
            Assert.Equal("华东百货", mAccess.GetArchiveItemName("Customer", "C003"));
            // Filtering by "01" keeps C001 and C003 and drops C002.
            Assert.Equal(new[] { "C001", "C003" }, mAccess.GetArchiveBasicData("Customer", "01").Rows.Cast<DataRow>().Select(r => (string)r["code"]));
            // Only the named columns come back, in the order asked, so rows are read by position.
            // With null as the third argument, both persons are returned.
            DataTable persons = mAccess.GetArchiveColumnData("Person", new[] { "cPersonName", "cDepCode" }, null);
            Assert.Equal(new[] { "张三|0101", "李四|0201" }, persons.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1]));
        }

        [Fact]
        public void ArchiveDataIsMatchedByXml()
        {
            // A partial name match returns one root element that carries code and name as
            // attributes, under a gb2312 declaration.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"gb2312\"?><root code=\"C003\" name=\"华东百货\" />", mAccess.GetArchiveDataByXml("Customer", "百货"));
            // The @Item suffix searches the project class's items and adds the item's sortCode and
            // sortName.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"gb2312\"?><root code=\"A02\" name=\"工艺改良\" sortCode=\"102\" sortName=\"改良\" />", mAccess.GetArchiveDataByXml("00@Item", "工艺"));
            // No match gives an empty root element, not an error.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"gb2312\"?><root />", mAccess.GetArchiveDataByXml("Customer", "none"));
            // A single quote in the search text is refused with an AppException, and the message
            // ends with a space.
            Assert.Equal("非法字符 ' ", Assert.Throws<AppException>(() => mAccess.GetArchiveDataByXml("Customer", "a'b")).Message);
        }

        [Fact]
        public void ReferenceDataListsSortsAsATreeAndDetailsAndProjects()
        {
            // Empty filters return the whole tree: sorts 01 and 02 sit directly under Root, with
            // their sub-sorts nested inside.
            string depts = mAccess.GetArchiveRefernceData("Department", "", "", "");
            Assert.Equal(new[] { "01", "02" }, Codes(depts, "/Root/Sort"));
            Assert.Equal(new[] { "0201", "0202" }, Codes(depts, "/Root/Sort[@code='02']/Sort"));
            // For EntityUnit only 0202 qualifies, but its parent sort 02 is kept so the tree keeps
            // its shape.
            Assert.Equal(new[] { "02", "0202" }, Codes(mAccess.GetArchiveRefernceData("EntityUnit", "", "", ""), "//Sort"));
            // The fourth argument keeps sort 02 together with its descendants.
            Assert.Equal(new[] { "02", "0201", "0202" }, Codes(mAccess.GetArchiveRefernceData("Department", "", "", "02"), "//Sort"));
            // The third argument returns the sub-sorts of 01 without 01 itself.
            Assert.Equal(new[] { "0101", "0102" }, Codes(mAccess.GetArchiveRefernceData("Department", "", "01", ""), "//Sort"));
            // The second argument filters detail items by text, and they come back as NoSort
            // elements.
            Assert.Equal(new[] { "C001", "C003" }, Codes(mAccess.GetArchiveRefernceData("Customer", "华东", "", ""), "/Root/NoSort"));
            // A project class lists its items as Item elements coded sort@item.
            Assert.Equal(new[] { "101@A01", "102@A02" }, Codes(mAccess.GetArchiveRefernceData("00", "", "", ""), "/Root/Item"));
            // With @Sort, the text "1" matches sort 1 and its sub-sorts 101 and 102.
            Assert.Equal(new[] { "1", "101", "102" }, Codes(mAccess.GetArchiveRefernceData("00@Sort", "1", "", ""), "//Sort"));
        }

        [Fact]
        public void ChildDataFollowsTheGroupsMappings()
        {
            // Rows are sorted before comparing because their order isn't part of the contract
            // checked here.
            DataTable depts = mAccess.GetChildArchiveData("Department", "G1");
            Assert.Equal(new[] { "0101|财务科", "0102|人事科" }, depts.Rows.Cast<DataRow>().Select(r => r["code"] + "|" + r["name"]).OrderBy(s => s));
            Assert.Equal(new[] { "C001", "C003" }, mAccess.GetChildArchiveData("Customer", "GC").Rows.Cast<DataRow>().Select(r => (string)r["code"]).OrderBy(s => s));
            DataTable sorts = mAccess.GetChildArchiveData("00", "G1");
            // For a project class, each mapped sort row also names its archive key in sArcKey.
            Assert.Equal(new[] { "00|101", "00|102" }, sorts.Rows.Cast<DataRow>().Select(r => r["sArcKey"] + "|" + r["code"]).OrderBy(s => s));
            // A group code written as "x@GA" returns the class items mapped to group item GA,
            // coded sort@item.
            Assert.Equal("101@A01|新品研发", mAccess.GetChildArchiveData("00", "x@GA").Rows.Cast<DataRow>().Select(r => r["code"] + "|" + r["name"]).Single());
            // G2 is refused because a department sort and its own child codes map to the same
            // group sort.
            Assert.Equal("'部门'档案的分类编号'02'与子级编号对应同一个上级集团分类编号,非法!", Assert.Throws<AppException>(() => mAccess.GetChildArchiveData("Department", "G2")).Message);
            // A project class with no mappings at all raises an error instead of returning an
            // empty table.
            Assert.Equal("编号为 '01' 的项目大类没有下级对照.", Assert.Throws<AppException>(() => mAccess.GetChildArchiveData("01", "G1")).Message);
            Assert.Equal("美元", mAccess.GetForeignCurrencyContra("USD"));

            // Input for GetArchiveContraByChild: each row holds a child archive keyword and a
            // child code.
            DataTable children = new DataTable();
            children.Columns.Add("sChildArcKey");
            children.Columns.Add("sChildCode");
            children.Rows.Add("Department", "0101");
            children.Rows.Add("00", "101@A01");
            // Each result row is child key, child code, child name, group key, group code and
            // group name. Ordinal ordering puts "00" before "Department".
            Assert.Equal(new[] { "00|101@A01|新品研发|00|G1@GA|集团研发", "Department|0101|财务科|Department|G1|集团职能" },
                mAccess.GetArchiveContraByChild(children).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(s => s, StringComparer.Ordinal));
            // A group code with no data (G9) is dropped rather than raising an error.
            Assert.Equal(new[] { "G2|集团销售" }, mAccess.GetGroupArchiveItemName("Department", new[] { "G2", "G9" }).Rows.Cast<DataRow>().Select(r => r["code"] + "|" + r["name"]));
            // One unmapped child makes the whole call fail, and the message names the archive and
            // the code.
            children.Rows.Add("Department", "0202");
            Assert.Equal("'部门' 档案中编号为'0202'的项没有进行对照,操作失败!", Assert.Throws<AppException>(() => mAccess.GetArchiveContraByChild(children)).Message);
        }

        [Fact]
        public void ArchivesLoadOnASharedCommandAndRefuseDuplicateNamesAndPlusSigns()
        {
            // A private connection and transaction, so every write in this test can be rolled
            // back.
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.Transaction = conn.BeginTransaction();
                // Sets bProvClass to TRUE and adds customer C009, both uncommitted.
                cmd.CommandText = "update AccInformation set cValue=N'TRUE' where cName=N'bProvClass'"
                    + " insert into Customer (cCusCode, cCusName) values (N'C009', N'临时客户')";
                cmd.ExecuteNonQuery();
                // Built over the command, the instance loads archives inside the open transaction
                // and so sees both changes: Vendor now has VendorSort, and C009 is found.
                ArchiveAccess shared = new ArchiveAccess(cmd);
                Assert.Same(shared.GetArchive("VendorSort"), ((NonSortArchive)shared.GetArchive("Vendor")).OrgingArchive);
                Assert.Equal("C009'临时客户", shared.GetArchiveDataByCodeOrName("Customer", "C009"));

                // A project class named like an existing archive makes loading fail.
                cmd.CommandText = "insert into fitem (citem_class, citem_name) values (N'02', N'客户')";
                cmd.ExecuteNonQuery();
                Assert.Equal("加载档案失败:档案名称 '客户' 重复!", Assert.Throws<AppException>(() => new ArchiveAccess(cmd)).Message);
                // Renaming the class removes the name clash but adds a plus sign, which fails
                // loading for a different reason.
                cmd.CommandText = "update fitem set citem_name=N'a+b' where citem_class=N'02'";
                cmd.ExecuteNonQuery();
                Assert.Equal("加载档案失败:项目大类 'a+b' 的名称包含加号!", Assert.Throws<AppException>(() => new ArchiveAccess(cmd)).Message);
                // Rolling back undoes all three writes. The check below confirms that mAccess,
                // built from the connection string, doesn't see C009.
                cmd.Transaction.Rollback();
            }
            Assert.Equal("", mAccess.GetArchiveDataByCodeOrName("Customer", "C009"));
        }

        [Fact]
        public void ExistenceAndSortChecks()
        {
            using (SqlConnection conn = new SqlConnection(mConn))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // These checks run on a command the caller supplies: Customer has a sort archive
                // and Vendor has none.
                Assert.True(mAccess.IsArchiveSorted(cmd, "Customer"));
                Assert.False(mAccess.IsArchiveSorted(cmd, "Vendor"));
                // An empty string means the caliber's archive, ordinary archive or project class,
                // still exists. A deleted one returns a message.
                Assert.Equal("", mAccess.IsCaliberTypeExist(cmd, "客户"));
                Assert.Equal("", mAccess.IsCaliberTypeExist(cmd, "基建项目"));
                Assert.Equal("口径所在的档案'旧档案'已经被删除,无法更新!", mAccess.IsCaliberTypeExist(cmd, "旧档案"));
            }
            // Project class items are accepted both as sort@item and as a bare sort code.
            Assert.Equal("", mAccess.IsArchiveItemsExist("00", new[] { "101@A01", "1" }));
            // A missing code adds a newline-terminated message, while found codes add nothing.
            Assert.Equal("档案'客户'的编号为'C404'的内容不存在!\n", mAccess.IsArchiveItemsExist("Customer", new[] { "C001", "C404" }));
            DataTable data = new DataTable();
            data.Columns.Add("key");
            data.Columns.Add("code");
            data.Rows.Add("Customer", "C002");
            data.Rows.Add("00", "101@A01");
            // A row with a null key is skipped, so its code is never checked.
            data.Rows.Add(null, "ignored");
            // True while every keyed row exists. Adding one missing person turns the result false.
            Assert.True(mAccess.IsArchiveDataExit(data, "key", "code"));
            data.Rows.Add("Person", "P404");
            Assert.False(mAccess.IsArchiveDataExit(data, "key", "code"));
        }

        [Fact]
        public void EntityUnitsAndSubjectArchives()
        {
            // Entity units come back in code order.
            EntityUnitData units = mAccess.GetEntityUnitData();
            Assert.Equal(new[] { "001", "002" }, units.Rows.Cast<DataRow>().Select(r => (string)r["cComCode"]));
            DataRow unit = mAccess.GetU8EntityUnitData("002");
            Assert.Equal("分公司", unit["cComName"]);
            Assert.Equal(true, unit["bSeal"]);
            // The archives attached to a subject code come back in the subject's own order,
            // project classes included.
            Assert.Equal(new[] { "Person", "00" }, mAccess.GetCodeAuxillaryArchives("5001").Select(a => a.KeyWord));
            Assert.Equal(new[] { "Customer", "Department" }, mAccess.GetCodeAuxillaryArchives("1122").Select(a => a.KeyWord));
        }

        [Fact]
        public void CurrencyPrecisionAndExchangeRates()
        {
            // The one-argument overload returns an int. The two-argument one, given a bracketed
            // database name, returns the precision as a string.
            Assert.Equal(2, mAccess.GetCurrencyPrecision("美元"));
            Assert.Equal("4", mAccess.GetCurrencyPrecision("[UFDATA_001_2024]", "欧元"));
            // An unknown currency raises an AppException.
            Assert.Equal("外币日元不存在", Assert.Throws<AppException>(() => mAccess.GetCurrencyPrecision("日元")).Message);
            DataTable usd = mAccess.GetRateList("美元");
            // One row per period at full precision: 7.126, then 7.1.
            Assert.Equal(new[] { 7.126, 7.1 }, usd.Rows.Cast<DataRow>().Select(r => (double)r["nflat"]));
            ExchangeRateData data = mAccess.GetRateData();
            Assert.Equal(new[] { "美元", "欧元" }, data.Tables["ForeignCurrency"].Rows.Cast<DataRow>().Select(r => (string)r["cexch_name"]));
            // GetRateData rounds each rate to its currency's precision: 7.126 becomes 7.13 at two
            // places, and 7.81234 becomes 7.8123 at four. Math.Round only absorbs floating-point
            // noise.
            Assert.Equal(new[] { 7.13, 7.1, 7.8123 }, data.Tables["Rate"].Rows.Cast<DataRow>().Select(r => Math.Round((double)r["nflat"], 6)));
            // The no-argument overload returns all rates as XML text.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"GB2312\" ?><RateData>", mAccess.GetRateList());
        }

        [Fact]
        public void UpdateRateListAddsAndChangesRatesOrRefusesTooManyDecimals()
        {
            try
            {
                // bAdded='True' inserts a new rate. A row without it updates the existing rate for
                // that currency and period.
                mAccess.UpdateRateList("<RateData><Rate bAdded='True'><cexch_name>欧元</cexch_name><iperiod>2</iperiod><nflat>7.9</nflat></Rate>"
                    + "<Rate><cexch_name>美元</cexch_name><iperiod>2</iperiod><nflat>7.05</nflat></Rate></RateData>");
                // ShareString stays empty on success and carries the failure message otherwise.
                Assert.Equal("", mAccess.ShareString);
                Assert.Equal(new[] { 7.126, 7.05 }, mAccess.GetRateList("美元").Rows.Cast<DataRow>().Select(r => (double)r["nflat"]));
                Assert.Equal(new[] { 7.81234, 7.9 }, mAccess.GetRateList("欧元").Rows.Cast<DataRow>().Select(r => (double)r["nflat"]));

                // 7.055 has three decimals against the two allowed, so the whole batch fails.
                // Period 1 keeps 7.126 even though its new value 7 was valid.
                mAccess.UpdateRateList("<RateData><Rate><cexch_name>美元</cexch_name><iperiod>1</iperiod><nflat>7</nflat></Rate>"
                    + "<Rate><cexch_name>美元</cexch_name><iperiod>2</iperiod><nflat>7.055</nflat></Rate></RateData>");
                Assert.Equal("保存失败,美元汇率值7.055的小数位数超过规定的2位", mAccess.ShareString);
                Assert.Equal(new[] { 7.126, 7.05 }, mAccess.GetRateList("美元").Rows.Cast<DataRow>().Select(r => (double)r["nflat"]));
            }
            finally
            {
                // Restores the seeded rates whatever happened: it removes the added period-2 rate
                // and sets 美元 period 2 back to 7.1.
                using (SqlConnection conn = new SqlConnection(mConn))
                {
                    conn.Open();
                    new SqlCommand("delete from exch where cexch_name=N'欧元' and iperiod=2; update exch set nflat=7.1 where cexch_name=N'美元' and itype=4 and iperiod=2", conn).ExecuteNonQuery();
                }
            }
        }
    }
}
