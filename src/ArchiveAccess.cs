/*
 * Keeps the account's usable archive types in m_arcList and answers archive lookups, reference and
 * fuzzy-match queries, group-to-account mapping queries and existence checks against the account
 * database, and also reads and updates exchange rates. Both constructors fill the list through
 * LoadArchives and then link archives in SetArcOrgRelation. Later calls therefore see a list
 * already pruned of unsorted customer, inventory and vendor sort archives, extended with item big
 * sort archives from fitem, and free of duplicate names. Queries get their command from
 * GetRightCommand, which either opens the given connection or reuses the shared m_cmd, so each
 * caller resets text and parameters itself.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using static SELSARO.U8.Budget.BO.BGEnum;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    #region 档案
    /// <summary>
    /// 档案管理
    /// </summary>
    public class ArchiveAccess : AccessBase
    {
        #region 成员变量
        /// <summary>
        /// 用来保存所有口径可以用的档案
        /// </summary>
        private ArrayList m_arcList;
        
        /// <summary>
        /// Created on first use by GetChildArchiveData and kept for later calls there; the other
        /// methods build their own local ArchiveConfig instead of using this field.
        /// </summary>
        private ArchiveConfig arcConfig;

        /// <summary>
        /// 使用命令对象进行查询
        /// </summary>
        /// <remarks>
        /// 比如有的查询有临时表的参与,如果使用SqlConnection进行查询就会查询不到该临时表
        /// ,这时必须将查询语句放到一个命令对象中;另外当进行查询时,如果已经打开一个数据
        /// 库连接时,有时候也会查询不到内容,这时使用命令对象进行查询是一种有效手段
        /// </remarks>
        private SqlCommand m_cmd = null;

        #endregion

        /// <summary>
        /// LoadArchives must run before SetArcOrgRelation, because the relation step looks archives
        /// up by key in m_arcList; ShareString starts empty once both have finished.
        /// </summary>
        public ArchiveAccess(string connStr)
            : base(connStr)
        {
            m_arcList = new ArrayList();
            LoadArchives();
            SetArcOrgRelation();
            ShareString = "";
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <remarks>
        /// 比如有的查询有临时表的参与,如果使用SqlConnection进行查询就会查询不到该临时表
        /// ,这时必须将查询语句放到一个命令对象中;另外当进行查询时,如果已经打开一个数据
        /// 库连接时,有时候也会查询不到内容,这时使用命令对象进行查询是一种有效
        /// 手段
        /// </remarks>
        /// <param name="cmd">命令对象</param>
        public ArchiveAccess(SqlCommand cmd)
            : base("")
        {
            // Stored before loading because LoadArchives and SetArcOrgRelation already route their
            // queries through GetRightCommand, which checks m_cmd; assigned later, the load would
            // not use this command.
            m_cmd = cmd;
            m_arcList = new ArrayList();
            LoadArchives();
            SetArcOrgRelation();
            ShareString = "";
        }

        //设置档案和市县级预算机构的关系
        private void SetArcOrgRelation()
        {
            // The three flags are read again here rather than kept from LoadArchives; they decide
            // below whether detail archives get a link to their sort archive.
            bool isCustomerSorted = false;
            bool isInventorySorted = false;
            bool isVendorSorted = false;
            //获取客户,存货,供应商档案是否分类
            SqlConnection conn;
            SqlCommand cmd;
            conn = GetSqlConnection();
            try
            {
                // With m_cmd set, conn is never opened and the three checks run on the shared
                // command; otherwise conn is opened inside GetRightCommand and closed in finally.
                cmd = GetRightCommand(conn);
                isCustomerSorted = IsArchiveSorted(cmd, "Customer");
                isInventorySorted = IsArchiveSorted(cmd, "Inventory");
                isVendorSorted = IsArchiveSorted(cmd, "Vendor");
            }
            catch (Exception e)
            {
                // Any failure, database or otherwise, is rethrown as AppException carrying only
                // the original message, and the finally block still closes conn.
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }

            //获取档案的关联
            ArchiveConfig arcConfigLocal = new ArchiveConfig();

            //设置档案和预算机构的关系
            for (int i = 0; i < m_arcList.Count; i++)
            {
                // The casts below rely on IsSort: a sort archive is always a SortArchive and a
                // detail archive a NonSortArchive. The loop links sort archives to the detail
                // archive they organize, and detail archives to their sort archive, as named by
                // ArchiveConfig.
                Archive ca = (Archive)m_arcList[i];
                //设置客户,存货,供应商档案编码级次和预算部门编码级次的关联
                if (ca.IsSort)
                {
                    SortArchive sa = (SortArchive)ca;
                    string key = arcConfigLocal.GetOrgedArchive(ca.KeyWord);
                    // An empty key from the configuration means no link, and OrgedArchive keeps
                    // whatever value it had.
                    if (key != "")
                    {
                        sa.OrgedArchive = (NonSortArchive)GetArchive(key);
                    }
                }
                //设置客户,存货,供应商档案和预算机构的关联
                else
                {
                    NonSortArchive na = (NonSortArchive)ca;
                    string key = arcConfigLocal.GetOrgingArchive(ca.KeyWord);
                    // For Customer, Inventory and Vendor a link is made only when the account has
                    // classification switched on for that archive. Otherwise OrgingArchive is
                    // forced to null and GetArchive(key) is not called, so no lookup is attempted
                    // that would throw when the key is not in m_arcList.
                    if (key != "")
                    {
                        //客户,存货,供应商档案如果没有分类,则不设置关联档案
                        if ((ca.KeyWord == "Customer") && (!isCustomerSorted))
                        {
                            na.OrgingArchive = null;
                        }
                        else if ((ca.KeyWord == "Inventory") && (!isInventorySorted))
                        {
                            na.OrgingArchive = null;
                        }
                        else if ((ca.KeyWord == "Vendor") && (!isVendorSorted))
                        {
                            na.OrgingArchive = null;
                        }
                        else
                        {
                            // Any other detail archive with a configured key is linked
                            // unconditionally; GetArchive throws AppException if that key is not
                            // in m_arcList.
                            na.OrgingArchive = (SortArchive)GetArchive(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取汇率档案数据
        /// </summary>
        /// <param name="strCurrencyName">外币币种名称</param>
        /// <returns>汇率档案数据</returns>
        public DataTable GetRateList(string strCurrencyName)
        {
            // Only null is rejected; an empty name still runs the query and returns an empty
            // table.
            if (strCurrencyName == null)
            {
                throw new AppException("外币名不能为空");
            }
            SqlConnection conn = GetSqlConnection();
            try
            {
                //001和004分别表示固定汇率与浮动汇率
                string strSql = "select iperiod,nflat from exch where (cexch_name=@currencyName) and (itype=4) order by iperiod";
                conn.Open();
                SqlDataAdapter adapter = new SqlDataAdapter(strSql,conn);
                adapter.SelectCommand.Parameters.AddWithValue("@currencyName", strCurrencyName);
                DataSet ds = new DataSet();
                // The single select fills one table, so Tables[0] holds this currency's rates
                // sorted by iperiod.
                adapter.Fill(ds);
                return ds.Tables[0];
            }
            catch (SqlException e)
            {
                // Only SqlException is translated here; other exceptions pass through unchanged,
                // and the connection is closed in either case.
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 获取某档案的沙箱数据
        /// </summary>
        /// <param name="strKey">档案Key</param>
        /// <param name="sortCode">多级核算时，小类编码</param>
        /// <returns>数据表</returns>
        public DataTable GetArchiveBasicData(string strKey, string sortCode)
        {
            // GetArchive throws AppException for an unknown key, so ar is never null below.
            Archive ar = GetArchive(strKey);
            string[] codes = null;
            // A null sortCode passes null codes to GetBasicData; a given code is wrapped in a
            // one-element array, e.g. "01" becomes {"01"}.
            if(sortCode != null)
            {
                codes = new string[] {sortCode};
            }
            DataSet ds = ar.GetBasicData(codes, true);
            // A null DataSet yields an empty DataTable rather than null, so callers can read Rows
            // without a null check.
            if (ds != null)
            {
                return ds.Tables[0];
            }
            return new DataTable();
        }

        /// <summary>
        /// 加载项目大类档案
        /// </summary>
        /// <param name="cmd">命令对象</param>
        private void LoadItemBigSortArchives(SqlCommand cmd)
        {
            // Reuses the caller's command, which LoadArchives has already pointed at an open
            // connection or at m_cmd. The reader must be closed before the caller issues its next
            // statement on the same command.
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "select citem_class,citem_name from fitem";
            SqlDataReader reader = cmd.ExecuteReader();
            string strConn = AccountSqlConnectionString;
            while (reader.Read())
            {
                string key = reader["citem_class"].ToString();
                string name = reader["citem_name"].ToString();
                //项目大类名称中如果含有“+”就不加载
                if (name.IndexOf("+") != -1)
                {
                    // The reader is closed before throwing so the connection behind cmd is free
                    // again; LoadArchives then rewraps the exception with its own load-failure
                    // prefix.
                    reader.Close();
                    throw new AppException("项目大类 '" + name + "' 的名称包含加号!");
                }
                // Each fitem row becomes one ItemBigSortArchive keyed by citem_class, sharing
                // m_cmd just like the archives read from BG_CaliberType.
                Archive ar = new ItemBigSortArchive(key, name,  strConn, m_cmd);
                m_arcList.Add(ar);
            }
            reader.Close();
        }

        /// <summary>
        /// 取得合适的命令对象
        /// </summary>
        /// <param name="conn">连接对象</param>
        /// <returns>命令对象</returns>
        private SqlCommand GetRightCommand(SqlConnection conn)
        {
            // A fresh command is created first and simply dropped when m_cmd is set.
            SqlCommand rcmd = new SqlCommand();
            // Without a shared command, conn is opened here and the caller's finally block closes
            // it. With m_cmd set, conn stays unopened and the shared command is returned, so every
            // caller must set CommandText, CommandType and Parameters itself before executing.
            if (m_cmd == null)
            {
                conn.Open();
                rcmd.Connection = conn;
            }
            else
            {
                rcmd = m_cmd;
            }
            return rcmd;
        }

        /// <summary>
        /// 加载档案类型
        /// </summary>
        private void LoadArchives()
        {
            // The account connection string is read once and handed to every archive object
            // created below.
            string strAcctConn = AccountSqlConnectionString;

            SqlConnection conn = GetSqlConnection();
            try
            {
                //加载档案
                string strSql = "SELECT * FROM BG_CaliberType ";

                // Clears leftover parameters so that, when m_cmd is reused, none of them are sent
                // with this plain select.
                SqlCommand cmd = GetRightCommand(conn);
                cmd.Parameters.Clear();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;

                SqlDataAdapter  da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                da.Fill(ds);
                
                Archive archive = null;
                string strCaliberKey = null;
                string strCaliberName = null;
                bool bSort = false;
                bool bCaliber = false;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // The columns are cast directly to string and bool, so a DBNull in
                    // cCaliberKey, cCaliberName, bSort or bCaliber throws and the whole load fails
                    // with AppException.
                    strCaliberKey = (string)row["cCaliberKey"];
                    strCaliberName = (string)row["cCaliberName"];
                    bSort = (bool)row["bSort"];
                    bCaliber = (bool)row["bCaliber"];
                    // bSort picks SortArchive or NonSortArchive; the third constructor argument is
                    // false for every archive read from BG_CaliberType.
                    if (bSort)
                    {
                        archive = new SortArchive(strCaliberKey, strCaliberName, false, bCaliber, strAcctConn, m_cmd);
                    }
                    else
                    {
                        archive = new NonSortArchive(strCaliberKey, strCaliberName, false, bCaliber, strAcctConn, m_cmd);
                    }
                    // List order follows the table rows, and the fitem archives are appended
                    // afterwards. HandleArchiveSortedOrNot runs between the two steps, so it can
                    // only remove archives read from BG_CaliberType. GetArchive takes the first
                    // match, so this order also decides lookups.
                    m_arcList.Add(archive);
                }

                //处理客户,存货,供应商档案是否已经分类的情况
                HandleArchiveSortedOrNot(cmd);

                //装载项目大类档案
                LoadItemBigSortArchives(cmd);

                //进行档案名称的合法性判断
                //判断档案名称是否为空的过程在加载扩展档案的时候进行，此处判断档案之间是否重复
                    for (int i = 0; i < m_arcList.Count - 1; i++)
                    {
                        // Compares every pair once: i stops before the last archive and j starts
                        // after i, so n archives give n*(n-1)/2 comparisons, e.g. 3 archives give
                        // pairs (0,1), (0,2) and (1,2). Clashes between configured archives and
                        // item big sort archives are caught too, and GetArchiveKey relies on names
                        // being unique.
                        Archive arch = (Archive)m_arcList[i];
                        for (int j = i + 1; j < m_arcList.Count; j++)
                        {
                            Archive archT = (Archive)m_arcList[j];
                            if (arch.Name == archT.Name)
                            {
                                throw new AppException("档案名称 '" + arch.Name + "' 重复!");
                            }
                        }
                    }
                
            }
            catch (Exception e)
            {
                // Every failure inside the load, including the duplicate-name and plus-sign
                // errors, is rewrapped with the load-failure prefix, so the constructor only ever
                // throws AppException from here.
                throw new AppException("加载档案失败:" + e.Message);
            }
            finally
            {
                conn.Close();
            }
        }
        
        /// <summary>
        /// 处理客户,存货,供应商档案是否已经分类的情况
        /// </summary>
        /// <remarks>
        /// 如果没有分类就将它们从档案集合中删除
        /// </remarks>
        /// <param name="cmd">命令对象</param>
        private void HandleArchiveSortedOrNot(SqlCommand cmd)
        {
            //判断客户,存货,供应商档案是否分类
            bool isCustomerSorted = IsArchiveSorted(cmd, "Customer");
            // The three checks run one after another on the loading command, each closing its
            // reader before the next one executes.
            bool isInventorySorted = IsArchiveSorted(cmd, "Inventory");
            bool isVendorSorted = IsArchiveSorted(cmd, "Vendor");

            //客户档案没有分类,将客户分类档案移除
            if (!isCustomerSorted)
            {
                //将CustomerSort从m_arcList中移除
                for (int j = 0; j < m_arcList.Count; j++)
                {
                    // Only the first archive keyed CustomerSort is removed, and the break stops
                    // the loop right after RemoveAt, so the shifted indexes are never used.
                    Archive ca = (Archive)m_arcList[j];
                    if (ca.KeyWord == "CustomerSort")
                    {
                        m_arcList.RemoveAt(j);
                        break;
                    }
                }
            }

            //存货档案没有分类,将存货分类档案移除
            if (!isInventorySorted)
            {
                //将InventorySort从m_arcList中移除
                for (int j = 0; j < m_arcList.Count; j++)
                {
                    // Same single removal for InventorySort; if no such archive was loaded, the
                    // list is unchanged.
                    Archive ca = (Archive)m_arcList[j];
                    if (ca.KeyWord == "InventorySort")
                    {
                        m_arcList.RemoveAt(j);
                        break;
                    }
                }
            }

            //供应商档案没有分类,将供应商分类档案移除
            if (!isVendorSorted)
            {
                //将VendorSort从m_arcList中移除
                for (int j = 0; j < m_arcList.Count; j++)
                {
                    // Same single removal for VendorSort.
                    Archive ca = (Archive)m_arcList[j];
                    if (ca.KeyWord == "VendorSort")
                    {
                        m_arcList.RemoveAt(j);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 获取口径档案类型列表
        /// </summary>
        /// <param name="orgType">编制机构类型</param>
        /// <returns></returns>
        public string GetCaliberTypeList(DrawUpOrganizationEnum orgType)
        {
            // GetArchives(orgType) has already dropped the archive standing for the drawing-up
            // organization itself, and it throws for an unsupported organization type.
            Archive[] arcs = GetArchives(orgType);

            // Starts from an empty Archives root. Each caliber archive adds an element such as
            // <Archive keyword="Person" name="..."/>, and InnerXml returns the text with the
            // GB2312 declaration in front.
            string baseStr = "<?xml version=\"1.0\" encoding=\"GB2312\"?><Archives/>";
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(baseStr);
            for (int i = 0; i < arcs.Length; i++)
            {
                // Only caliber archives are written to the list.
                if (arcs[i].IsCaliber)
                {
                    XmlElement xmlElement = xmlDocument.CreateElement("Archive");
                    xmlDocument.DocumentElement.AppendChild(xmlElement);

                    XmlAttribute attr = xmlElement.SetAttributeNode("keyword", null);
                    attr.Value = arcs[i].KeyWord;

                    attr = xmlElement.SetAttributeNode("name", null);
                    attr.Value = arcs[i].Name;
                }
            }

            return xmlDocument.InnerXml;
        }

        /// <summary>
        /// 根据关键字获取档案名称
        /// </summary>
        /// <param name="strKey">档案关键字</param>
        /// <returns>指定档案关键字的档案名称</returns>
        public string GetArchiveName(string strKey)
        {
            // Searches a copy of m_arcList by KeyWord and returns the first match; an unknown key
            // throws instead of returning null.
            Archive[] arcs = GetArchives();
            for (int i = 0; i < arcs.Length; i++)
            {
                if (arcs[i].KeyWord == strKey)
                {
                    return arcs[i].Name;
                }
            }
            throw new AppException("档案关键字不存在!");
        }

        /// <summary>
        /// 根据档案名称获取关键字
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public string GetArchiveKey(string strName)
        {
            // The name lookup is unambiguous because LoadArchives rejects duplicate names; the
            // comparison is exact and case-sensitive.
            Archive[] arcs = GetArchives();
            for (int i = 0; i < arcs.Length; i++)
            {
                if (arcs[i].Name == strName)
                {
                    return arcs[i].KeyWord;
                }
            }
            throw new AppException("档案名称错误");
        }

        /// <summary>
        /// 获取汇率数据
        /// </summary>
        /// <returns>汇率档案数据</returns>
        public ExchangeRateData GetRateData()
        {
            // Both selects share one adapter and connection; because the connection is not opened
            // here, the adapter opens and closes it around each Fill.
            SqlConnection conn = GetSqlConnection();
            try
            {
                // Currencies whose iotherused is -1 are left out of ForeignCurrency. The Rate
                // table, however, gets every type-4 rate, so TrimRateValue only rounds rates of
                // currencies that are listed.
                string strSql = "select cexch_name,bcal,idec,nerror from ForeignCurrency where iotherused <> -1";
                SqlDataAdapter da = new SqlDataAdapter(strSql,conn);
                ExchangeRateData rateData = new ExchangeRateData();
                rateData.DataSetName = "RateData";
                da.Fill(rateData,"ForeignCurrency");

                // Changing SelectCommand's text and filling again adds a second table named Rate
                // to the same DataSet.
                strSql = "select cexch_name,iperiod,nflat from exch where iType=4";
                da.SelectCommand.CommandText = strSql;
                da.Fill(rateData,"Rate");

                //截去汇率值的多余小数位
                TrimRateValue(rateData);
                return rateData;
            }
            catch (Exception e)
            {
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 截去汇率值的多余小数位
        /// </summary>
        /// <remarks>汇率值的小数位的用户取值不能大于其在外币档案中设置的小数位</remarks>
        /// <param name="rateData">汇率数据</param>
        private void TrimRateValue(DataSet rateData)
        {
            // Tables[0] is read as the currency list and Tables[1] as the rates, following the
            // fill order in GetRateData; each currency's idec caps the decimals of its own rates.
            foreach (DataRow fcRow in rateData.Tables[0].Rows)
            {
                string cexch_name = (string)fcRow["cexch_name"];
                // idec is unboxed as short, so the column must arrive as a 16-bit integer for this
                // cast to succeed.
                int idec = (int)((short)fcRow["idec"]);
                // Picks this currency's rate rows with a filter expression built from its name.
                DataRow[] rateRows = rateData.Tables[1].Select("cexch_name='"+cexch_name+"'");
                foreach (DataRow row in rateRows)
                {
                    double nflat = (double)row["nflat"];
                    // Writes the rounded value back into the DataSet, so both the returned data
                    // and its XML carry the trimmed rates.
                    row["nflat"] = RoundRate(nflat,idec);
                }
            }
        }

        /// <summary>
        /// 对汇率值进行四舍五入
        /// </summary>
        /// <param name="rate">汇率值</param>
        /// <param name="iPrecision">汇率值的精度</param>
        /// <returns>处理后的汇率值</returns>
        private double RoundRate(double rate,int iPrecision)
        {
            // Works on the text of the double. The digits after the dot in rate.ToString() are
            // counted, and a value with no dot, or with no more than iPrecision decimals, is
            // returned unchanged.
            string strRate = rate.ToString();
            int iDot = strRate.IndexOf(".");
            if (iDot == -1)
            {
                return rate;
            }
            else if ((strRate.Length - iDot - 1) <= iPrecision)
            {
                return rate;
            }
            else
            {
                // Example with rate 1.23456 and iPrecision 2: strRate is "1.23456" and iDot is 1,
                // so strTmp is the first 4 characters, "1.23", and c is '4', giving 1.23. With
                // 1.2356, c is '5' and 0.01 is added, giving about 1.24.
                string strTmp = strRate.Substring(0,iDot+iPrecision+1);
                double dRet = Convert.ToDouble(strTmp);
                char c = strRate[iDot + iPrecision + 1];
                // Only the first dropped digit decides and later digits are ignored, so 1.2349
                // with iPrecision 2 gives 1.23.
                if (c >= '5')
                {
                    // 1 / 10^iPrecision is one unit in the last kept place, e.g. 0.001 for three
                    // decimals; the sum is a double, so it can carry binary representation error.
                    dRet += (1 / Math.Pow(10, iPrecision));
                }
                return dRet;
            }
        }

        /// <summary>
        /// 获取外币档案中的汇率数据
        /// </summary>
        /// <returns>外汇汇率档案</returns>
        public string GetRateList()
        {   
            // GetXml returns the DataSet without an XML declaration, so one naming GB2312 is
            // prepended. The document root is RateData, the name set in GetRateData.
            ExchangeRateData rateData = GetRateData();
            string strHead = "<?xml version=\"1.0\" encoding=\"GB2312\" ?>";
            return strHead + rateData.GetXml();
        }

        /// <summary>
        /// 根据从Customization端传来的更新外汇汇率的xml串来更新外汇 
        /// </summary>
        /// <param name="updateXml">汇率更新xml</param>
        public void UpdateRateList(string updateXml)
        {
            //清除公用变量
            ShareString="";

            // ShareString was emptied just above so that, after the early return below, it holds
            // only the message written by IsRateValid.
            SqlConnection conn = GetSqlConnection();
            SqlTransaction tran = null;
            try
            {
                conn.Open();
                // The check, the inserts and the updates all run in one RepeatableRead transaction
                // named Rate, so either every change is kept or none is.
                tran = conn.BeginTransaction(IsolationLevel.RepeatableRead, "Rate");

            // One command bound to the transaction serves the check, insert and update steps; each
            // step resets its own text and parameters.
            SqlCommand cmd = new SqlCommand("", conn);
                cmd.Transaction = tran;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(updateXml);
                //检查外币小数位数和汇率小数位数合法性
                if (!IsRateValid(cmd, xmlDoc))
                {
                    // A failed check rolls back without raising an exception; no rate is written
                    // and the reason stays in ShareString.
                    tran.Rollback("Rate");
                return;
            }

                //插入新汇率
                InsertRate(cmd, xmlDoc);
                //更新老汇率
                ModifyRate(cmd, xmlDoc);
                // The inserts run before the updates. The two steps handle different Rate nodes,
                // split by the bAdded attribute, so no row is both inserted and updated.
                tran.Commit();
        }
            catch (Exception e)
            {
                // tran is still null only when Open or BeginTransaction failed, and then there is
                // nothing to roll back.
                if (tran != null)
                {
                    tran.Rollback("Rate");
                }
                throw new AppException(e.Message);
        }
            finally
        {
            conn.Close();
        }
        }

        /// <summary>
        /// 判断汇率值的合法性
        /// </summary>
        /// <param name="doc">xml文档对象</param>
        /// <returns>真或假</returns>
        private bool IsRateValid(SqlCommand cmd, XmlDocument doc)
        {
            // Checks every nflat element anywhere in the document; a value without a dot passes
            // without a database lookup.
            XmlNodeList rateNodes = doc.SelectNodes(".//nflat");
            for (int i = 0; i < rateNodes.Count; i++)
            {
                string strFlat = rateNodes.Item(i).InnerText;

                //如果汇率值是小数
                int iDot = strFlat.IndexOf(".");
                if (iDot != -1)
                {
                    XmlNode parentNode = rateNodes.Item(i).ParentNode;
                    // The currency name comes from the cexch_name sibling of the nflat node.
                    // GetCurrencyPrecision throws for an unknown currency, which aborts the whole
                    // update through the caller's catch.
                    string cexch_name = parentNode.SelectSingleNode("cexch_name").InnerText;
                    int idec = GetCurrencyPrecision(cmd, cexch_name);
                    // Example: strFlat "1.2345" gives iDot 1 and 4 decimals; with idec 3 the
                    // message is appended to ShareString and false is returned at this first bad
                    // value.
                    if (idec < strFlat.Length - iDot - 1)
                    {
                        ShareString = ShareString+"保存失败,"+cexch_name+"汇率值"+strFlat+"的小数位数超过规定的"+idec.ToString()+"位";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 获取外币的小数位数
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="sFcName">外币名</param>
        /// <returns>小数位数</returns>
        private int GetCurrencyPrecision(SqlCommand cmd,string sFcName)
        {
            // Runs on the caller's command, so inside UpdateRateList the lookup takes part in the
            // open transaction; parameters are cleared first because the command is shared.
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "select idec from ForeignCurrency where cexch_name=@currencyName";
            cmd.Parameters.Clear();
            // A null name is sent as an empty string.
            cmd.Parameters.AddWithValue("@currencyName", sFcName ?? "");
            SqlDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                // idec is unboxed as byte here, so the column must come back as a tinyint for this
                // cast to hold.
                int result = (int)((byte)reader["idec"]);
                reader.Close();
                return result;
            }
            else
            {
                reader.Close();
                // The reader is closed before throwing so the connection is free again while the
                // exception propagates.
                throw new AppException("外币" + sFcName + "不存在");
            }
        }

        /// <summary>
        /// 获取外币的小数位数
        /// </summary>
        /// <param name="sFcName">外币名</param>
        /// <returns>小数位数</returns>
        public int GetCurrencyPrecision(string sFcName)
        {
            // Opens its own connection from AccountSqlConnectionString rather than going through
            // GetRightCommand, so m_cmd is never used here.
            SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("", conn);
                return GetCurrencyPrecision(cmd, sFcName);
            }
            catch (SqlException e)
            {
                // Only SqlException is wrapped; the AppException for an unknown currency passes
                // through unchanged.
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 插入新汇率
        /// </summary>
        /// <param name="cmd">命令对象</param>
        /// <param name="doc">xml文档对象</param>
        private void InsertRate(SqlCommand cmd,XmlDocument doc)
        {
            // Only Rate nodes whose bAdded attribute is exactly 'True' are inserted; ModifyRate
            // handles the nodes that have no such attribute.
            XmlNodeList nlRates = doc.SelectNodes(".//Rate[@bAdded='True']");
            string strSql="";
            cmd.Parameters.Clear();
            for (int i = 0; i < nlRates.Count; i++)
            {
                XmlNode curRate = nlRates.Item(i);
                string cexch_name = curRate.SelectSingleNode("cexch_name").InnerText;
                string iperiod = curRate.SelectSingleNode("iperiod").InnerText;
                string nflat = curRate.SelectSingleNode("nflat").InnerText;
                // Each node appends its own insert with numbered parameters, e.g. the first uses
                // @name0, @period0 and @flat0, so one batch runs them all. cdate receives the same
                // @period value as iperiod, and itype is always 4.
                strSql+=" insert into exch(cexch_name,iperiod,itype,cdate,nflat)"+
                        "values(@name"+i+",@period"+i+",4,@period"+i+",@flat"+i+")";
                cmd.Parameters.AddWithValue("@name" + i, cexch_name);
                cmd.Parameters.AddWithValue("@period" + i, iperiod);
                cmd.Parameters.AddWithValue("@flat" + i, nflat);
            }
            // With no new rates the batch stays empty and nothing is executed.
            if (strSql != "")
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
            }
        }

     /// <summary>
     /// 更新老汇率
     /// </summary>
     /// <param name="cmd">命令对象</param>
     /// <param name="doc">xml文档对象</param>
        private void ModifyRate(SqlCommand cmd, XmlDocument doc)
        {
            // Walks all Rate nodes but updates only those without a bAdded attribute; a node whose
            // bAdded holds any value other than 'True' is neither inserted nor updated.
            XmlNodeList nlRates = doc.SelectNodes(".//Rate");
            string strSql="";
            cmd.Parameters.Clear();
            for (int i = 0; i < nlRates.Count; i++)
            {
                XmlNode curRate = nlRates.Item(i);
                XmlNode batt = curRate.SelectSingleNode("@bAdded");
                if (batt == null)
                {
                    string cexch_name = curRate.SelectSingleNode("cexch_name").InnerText;
                    string iperiod = curRate.SelectSingleNode("iperiod").InnerText;
                    string nflat = curRate.SelectSingleNode("nflat").InnerText;
                    // Parameter numbers follow the node position, so they can skip values, e.g.
                    // only @flat1 when node 0 is a new rate. Each update matches on currency name
                    // and period.
                    strSql+=" update exch set nflat=@flat"+i+
                        " where cexch_name=@name"+i+" and iperiod=@period"+i;
                    cmd.Parameters.AddWithValue("@name" + i, cexch_name);
                    cmd.Parameters.AddWithValue("@period" + i, iperiod);
                    cmd.Parameters.AddWithValue("@flat" + i, nflat);
                }
            }
            // No statement runs when every Rate node was a new one.
            if (strSql != "")
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 获取档案所有列的名称
        /// </summary>
        /// <param name="strKey">档案关键字</param>
        /// <returns>数据表</returns>
        public string[] GetArchiveColumnNames(string strKey)
        {
            // Delegates to the archive object; an unknown key throws from GetArchive first.
            Archive ar = GetArchive(strKey);
            return ar.GetColumnNames();
        }

        /// <summary>
        /// 根据编码批量获取档案名称
        /// </summary>
        /// <param name="strKey">档案关键字</param>
        /// <param name="strCodes">编码</param>
        /// <returns></returns>
        public System.Data.DataTable GetArchiveItemName(string strKey,string[] strCodes)
        {
            // The table comes straight from the archive's own batch lookup.
            Archive ar = GetArchive(strKey);
            return ar.GetArchiveItemName(strCodes);
        }

        /// <summary>
        /// 根据编码获取档案名称
        /// </summary>
        /// <param name="strKey">档案关键字</param>
        /// <param name="strCode">编码</param>
        /// <returns>档案名称</returns>
        public string GetArchiveItemName(string strKey, string strCode)
        {
            // Single-code form of the lookup above, answered by the same archive object.
            Archive ar = GetArchive(strKey);
            return ar.GetArchiveItemName(strCode);
        }

        /// <summary>
        /// 根据名称或者编码精确匹配指定档案中的记录
        /// </summary>
        /// <param name="sKey">档案关键字</param>
        /// <param name="sCodeOrName">编码或者名称</param>
        /// <returns>匹配记录的编码和名称(编码=名称)</returns>
        public string GetArchiveDataByCodeOrName(string sKey, string sCodeOrName)
        {
            // Null, empty or apostrophe-containing input returns an empty string before any query;
            // the result uses an apostrophe to separate code from name.
            if (sCodeOrName == null || sCodeOrName == "" || sCodeOrName.IndexOf("'") != -1)
            {
                return "";
            }
            // The key chooses the table. With '@', the part before it is an item big sort key and
            // the character after it picks items ('I') or sorts. A two-character key without '@'
            // is itself an item big sort key, and any other key is looked up in ArchiveConfig.
            int index = sKey.IndexOf('@');
            string strData = "";//档案表名
            string strCode = "";//编码字段名
            string strName = "";//名称字段名
            string strJCodeCol = "";//项目分类编码字段名
            //如果是项目档案或者项目大类分类档案
            if (index !=-1)
            {
                string arcKey = sKey.Substring(0,index);//项目大类档案
                ItemBigSortArchive ibsa = (ItemBigSortArchive)GetArchive(arcKey);
                //如果是项目档案
                if (sKey[index + 1] == 'I')
                {
                    strData = ibsa.GetItemDataTable();
                    // Items addressed through the key are matched and returned by their plain item
                    // code.
                    strJCodeCol = strCode = ibsa.GetItemCodeField();
                    strName = ibsa.GetItemNameField();
                }
                //项目大类内分类
                else
                {
                    strData = ibsa.GetSortDataTable();
                    strJCodeCol = strCode = ibsa.GetSortCodeField();
                    strName = ibsa.GetSortNameField();
                }
            }
            else if (sKey.Length == 2)
            {
                ItemBigSortArchive ibsa = (ItemBigSortArchive)GetArchive(sKey);
                // Under a two-character key, an '@' in the input means sort@item: the part after
                // '@' is matched against the item code, and the returned code is built as sort
                // code + '@' + item code. Example: input "A1@0003" searches item code "0003".
                int pos = sCodeOrName.IndexOf('@');
                //如果编码中含有@，则代表查找的是项目档案
                if (pos != -1)
                {
                    strData = ibsa.GetItemDataTable();
                    strCode = ibsa.GetItemCodeField();
                    strName = ibsa.GetItemNameField();
                    sCodeOrName = sCodeOrName.Substring(pos+1, sCodeOrName.Length - pos-1);
                    string sortCode = ibsa.GetSortCodeField();
                    strJCodeCol = "(" + sortCode + "+'@'+" + strCode + ")";
                }
                //如果编码中不含@，代表是查找的项目大类内的分类
                else
                {
                    strData = ibsa.GetSortDataTable();
                    // Input without '@' is matched against the sort code and sort name.
                    strJCodeCol = strCode = ibsa.GetSortCodeField();
                    strName = ibsa.GetSortNameField();
                }
            }
            else
            {
                //从配置文件中获取档案对应信息
                ArchiveConfig arcConfig = new ArchiveConfig();

                //获取档案对应的表名
                //获取档案对应的编码字段名
                //获取档案对应的名称字段名
                strData = arcConfig.GetDataTable(sKey);
                strJCodeCol = strCode = arcConfig.GetCodeField(sKey);
                strName = arcConfig.GetNameField(sKey);
            }

            // strJCodeCol is what comes back as code, while strCode is what is compared; they
            // differ only in the sort@item case. The value must equal either the code or the name
            // exactly.
            string strSql = "select " + strJCodeCol + " As code," +
                strName + " As name from " + strData + " where (" +
                strCode + "=@codeOrName or " +
                strName+"=@codeOrName)";

            //如果是单位档案，需要排除预算机构
            if (sKey == "EntityUnit")
            {
                // For EntityUnit, codes of organs flagged bOwner or bParent in BG_Organ are
                // excluded from the match.
                strSql += " and  " + strCode + " not in (select cOrganCode from BG_Organ where bOwner=1 or bParent=1)";
            }

            //获取档案连接
            SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
            try
            {
                //执行查询
                SqlCommand cmd = GetRightCommand(conn);
                // GetRightCommand opens conn unless m_cmd is set; the single parameter is added
                // after clearing any left on a shared command.
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@codeOrName", sCodeOrName);
                SqlDataReader reader = cmd.ExecuteReader();

                //查找成功
                string strRet = "";
                // Only the first matching row is used, e.g. code 01 with name Cash gives
                // "01'Cash"; no match gives an empty string.
                if (reader.Read())
                {
                    strRet = reader["code"].ToString() + '\'' + reader["name"].ToString();
                }
                reader.Close();
                return strRet;
            }
            catch (SqlException e)
            {
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 根据匹配条件，组合成XML返回
        /// 设计此方法的原因是增加模糊匹配节点数
        /// </summary>
        /// <param name="strKey">档案键值</param>
        /// <param name="strMatch">匹配条件</param>
        /// <returns>
        /// 按name和code模糊匹配出的节点
        /// 以xml返回，格式为：
        /// <root code= "" name ="" />
        /// </returns>
        public string GetArchiveDataByXml (string strKey, string strMatch)
        {
            // An apostrophe in the match text is rejected with AppException. Null is allowed and
            // becomes an empty match, and LIKE '%%' then accepts every non-null value.
            if (strMatch != null && strMatch.IndexOf("'") != -1)
            {
                throw new AppException("非法字符 ' ");
            }

            SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
            //默认
            string strSql = "";
            bool isJItem = false;

            string strCode = "";//编码字段名
            string strName = "";//名称字段名
            try
            {
                // Keys without '@' are single-level archives described by ArchiveConfig. Keys with
                // '@' carry an item big sort key before it and a suffix after it: exactly "Item"
                // selects items, and any other suffix selects sorts.
                int index = strKey.IndexOf('@');

                //单级核算类型
                if (index == -1)
                {
                    //取得预制好的档案
                    Archive ar = this.GetArchive(strKey);

                    ArchiveConfig arcConfig = new ArchiveConfig();

                    string strData = arcConfig.GetDataTable(strKey);
                    strCode = arcConfig.GetCodeField(strKey);
                    strName = arcConfig.GetNameField(strKey);
                    // top 1 returns at most one row whose code or name contains the text anywhere;
                    // with no ORDER BY, the database decides which row comes first when several
                    // match.
                    strSql = "select top 1 " + strCode + " As code," +
                        strName + " As name from " + strData + " where (" +
                        strCode + " like '%'+@match+'%' or " +
                        strName + " like '%'+@match+'%')";
                    // EntityUnit drops codes of organs flagged bOwner or bParent, as in
                    // GetArchiveDataByCodeOrName.
                    if (strKey == "EntityUnit")
                        strSql += " and " + strCode + " not in (select cOrganCode from BG_Organ where bOwner=1 or bParent=1) ";
                }
                else//项目核算类型
                {
                    string arcKey = strKey.Substring(0, index);//项目大类档案
                    // The cast throws InvalidCastException if the part before '@' names an archive
                    // that is not an item big sort archive.
                    ItemBigSortArchive ibsa = (ItemBigSortArchive)this.GetArchive(arcKey);

                    //查询项目档案
                    if (strKey.Substring(index + 1, strKey.Length - index - 1) == "Item")
                    {
                        // isJItem makes the result carry the item's sortCode and sortName as extra
                        // attributes.
                        isJItem = true;
                        //条件字段及表定义
                        string strItemData = ibsa.GetItemDataTable();
                        string strItemCode = ibsa.GetItemCodeField();
                        string strItemName = ibsa.GetItemNameField();
                        string strSortData = ibsa.GetSortDataTable();
                        string strSortCode = ibsa.GetSortCodeField();
                        string strSortName = ibsa.GetSortNameField();

                        // Items are joined to their sort table on the shared sort code column so
                        // the sort's code and name come back with the item.
                        strSql = "select top 1 " + strItemCode + " As code," +
                            strItemName + " As name," +
                            strSortData + "." + strSortCode + " As sortCode," +
                            strSortData + "." + strSortName + " As sortName from " +
                            strItemData + " inner join " + strSortData + " on " +
                            strItemData + "." + strSortCode + "=" + strSortData + "." + strSortCode +
                            " where " + strItemCode + " like '%'+@match+'%' or " +
                            strItemName + " like '%'+@match+'%'";
                    }else
                    {
                        //条件字段及表定义
                        string strSortData = ibsa.GetSortDataTable();
                        string strSortCode = ibsa.GetSortCodeField();
                        string strSortName = ibsa.GetSortNameField();

                        //获取查询表达式
                        strSql = "select top 1 " + strSortCode + " As code," +
                            strSortName + " As name from " + strSortData +
                            " where " + strSortCode + " like '%'+@match+'%' or " +
                            strSortName + " like '%'+@match+'%'";
                    }
                }

                //命令对象
                SqlCommand cmd = GetRightCommand(conn);
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@match", strMatch ?? "");
                DataSet ds = new DataSet("root");// 保证序列化到xml后的根节点名称始终为root
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(ds, "item");

                // The result is a single root element. With a match, code and name become
                // attributes on it, e.g. <root code="01" name="Cash"/>; without one it stays
                // <root/> after its declaration.
                string baseStr = "<?xml version='1.0' encoding='gb2312'?><root/>";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(baseStr);
                
                //如果没有row直接返回空
                if (ds.Tables[0].Rows.Count>0)
                {
                    //添加属性
                    xmlDocument.DocumentElement.SetAttributeNode("code", null).Value = ds.Tables[0].Rows[0]["code"].ToString();
                    xmlDocument.DocumentElement.SetAttributeNode("name", null).Value = ds.Tables[0].Rows[0]["name"].ToString();
                    //如果是大类内项目的匹配，需要添加大类相关信息
                    if (isJItem)
                    {
                        xmlDocument.DocumentElement.SetAttributeNode("sortCode", null).Value = ds.Tables[0].Rows[0]["sortCode"].ToString();
                        xmlDocument.DocumentElement.SetAttributeNode("sortName", null).Value = ds.Tables[0].Rows[0]["sortName"].ToString();
                    }
                }
                return xmlDocument.InnerXml;
            }
            catch (SqlException e)
            {
                // Only SqlException gets the fuzzy-match prefix; an unknown key still throws the
                // AppException from GetArchive.
                throw new AppException("模糊匹配获取口径档案数据失败:" + e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 根据输入判断类似于邻近匹配的方式的到精确档案值
        /// 邻近匹配：如果输入是 a00 但实际没有a00相应的值如有a0001 a0002 则取第一个符合的返回
        /// </summary>
        /// <param name="strKey">档案键值</param>
        /// <param name="strInput">输入判断的字符串</param>
        /// <returns>
        /// 包含有与输入字符串符合的编码和名称的串
        /// 分级档案格式为 ： <Root><Sort code=""  name="" /></Root>
        /// 明细档案格式为 ： <Root><NoSort code=""  name="" /></Root>
        /// 如果strKey为ArcListByNode 则输入的strInput 为节点key eg：Customer 如果 SortByDept 则代表部门分类
        /// </returns>
        /// <remarks>
        /// 如果输入为明细档案，则neededEndGradeCodes和authCodes为""
        /// </remarks>
        /// <param name="strKey">档案关键字</param>
        /// <param name="strInput">输入</param>
        /// <param name="neededEndGradeCodes">需要提取到末级的编码,多个码之间用逗号隔开</param>
        /// <param name="authCodes">用户的权限码</param>
        /// <returns>档案数据</returns>
        public string GetArchiveRefernceData(string strKey, string strInput
            , string sNeededEndGradeCodes,string strAuthCodes)
        {
            //临时函数提供项目大类编辑控件查询用
            int GroupFlag = -1;
            // A key with '@' is split into a main key and a suffix. The suffix "Sort" returns the
            // main archive's sort tree; any other suffix returns its items, which requires the
            // main archive to be an ItemBigSortArchive.
            GroupFlag = strKey.IndexOf('@');
            //如果是单核算档类型
            if (GroupFlag != -1)
            {
                //单核算大类
                string MainStrKey;
                //项目核算大类
                MainStrKey = strKey.Substring(0, GroupFlag);
                // The main archive is cast to SortArchive, so a detail archive key before '@'
                // throws InvalidCastException.
                SortArchive sa = (SortArchive)GetArchive(MainStrKey);
                if (strKey.Substring(GroupFlag + 1, strKey.Length - GroupFlag -1) == "Sort")
                {
                    return sa.GetSortsByXml(strInput, sNeededEndGradeCodes, strAuthCodes);
                }
                ItemBigSortArchive sb = (ItemBigSortArchive)sa;
                    return sb.GetItemsByXml(strInput);
            }


            // Without '@', the archive's own kind decides: item big sort archives return items,
            // other sort archives return sorts filtered by end-grade and authorization codes, and
            // detail archives return individuals.
            Archive ar = this.GetArchive(strKey);  
            //如果是分类档案
            if (ar.IsSort)
            {
                SortArchive sar = (SortArchive)ar;

                //客户, 供应商, 存货, 部门, 项目
                string sResult="";
                if( sar is ItemBigSortArchive)
                {
                    ItemBigSortArchive ibsa = (ItemBigSortArchive) sar;
                    //项目
                    sResult = ibsa.GetItemsByXml(strInput);
                }else
                {
                    //获取整个分类数据
                    sResult = sar.GetSortsByXml(strInput, sNeededEndGradeCodes,strAuthCodes);
                }
                return sResult;
            }
            else//非分类档案
            {
                NonSortArchive nsar = (NonSortArchive)ar;

                //编码处理
                string strData = "";

                //单位档案， 需要过滤掉单位中的预算机构
                if (strKey == "EntityUnit")
                {
                    // EntityUnit is answered from the Department sort tree, with each Sort node
                    // whose code is a parent or own organ removed. The XPath finds the first such
                    // node anywhere in the tree, and removing it also removes its children.
                    SortArchive sArchiveDept = (SortArchive)this.GetArchive("Department");
                    strData = sArchiveDept.GetSortsByXml(strInput, sNeededEndGradeCodes, strAuthCodes);
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(strData);
                    DataTable slaves = GetSuper_OwnerOrgan();
                    foreach (DataRow row in slaves.Rows)
                    {
                        string code = row["code"].ToString();
                        XmlNode n = xmldoc.SelectSingleNode(".//Sort[@code='" + code + "']");
                        if (n != null)
                        {
                            n.ParentNode.RemoveChild(n);
                        }
                    }
                    strData = xmldoc.InnerXml;
                }
                else
                {
                    // Detail archives ignore the end-grade and authorization codes.
                    strData = nsar.GetIndividualsByXml(strInput);
                }
                return strData;
            }
        }

        /// <summary>
        /// 获取上级预算机构和本级预算机构
        /// </summary>
        /// <returns>DataTable：上级预算机构和本级预算机构的编码</returns>
        private DataTable GetSuper_OwnerOrgan()
        {
            SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
            try
            {
                // Returns the codes of organs flagged as parent or own in BG_Organ, in a single
                // column named code.
                string strSql = "select cOrganCode As code from BG_Organ where bParent=1 or bOwner=1";
                SqlCommand cmd = GetRightCommand(conn);
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                return dt;
            }
            catch (SqlException e)
            {
                throw new AppException("获取上级和本级预算机构失败:" + e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 获取编码档案相关档案类型列表
        /// </summary>
        /// <param name="code">编码</param>
        /// <returns>档案类型列表</returns>
        public Archive[] GetCodeAuxillaryArchives(string code)
        {
            // Null is rejected up front; the code itself is passed as a parameter.
            if (code == null)
            {
                throw new AppException("GetCodeAuxillaryArchives 参数为null");
            }

            SqlConnection conn = GetSqlConnection();
            try
            {
                string strConn = AccountSqlConnectionString;
                // One row of the code table holds a flag for each auxiliary kind, plus the item
                // class in cass_item.
                string strSql = "select bperson,bcus,bsup,bdept,bitem,cass_item from code where ccode=@code";
                SqlCommand cmd = GetRightCommand(conn);
                cmd.CommandText = strSql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@code", code);
                SqlDataReader reader = cmd.ExecuteReader();

                //档案集合
                ArrayList arcList = new ArrayList();
                
                //开始查询档案
                reader.Read();
                // Only the first row returned for the code is read, and its flags are cast
                // straight to bool.
                bool person = (bool)reader["bperson"];//职员
                bool customer = (bool)reader["bcus"];//客户
                bool vendor = (bool)reader["bsup"];//供应商
                bool dept = (bool)reader["bdept"];//部门
                bool jItem = (bool)reader["bitem"];//项目
                string strArcKey = "";
                // Archives are added in a fixed order: Person, Customer, Vendor, Department, then
                // the item big sort archive named by cass_item. Each lookup throws if that archive
                // is not in m_arcList.
                if (person)
                {
                    strArcKey = "Person";
                    arcList.Add(this.GetArchive(strArcKey));
                }
                if (customer)
                {
                    strArcKey = "Customer";
                    arcList.Add(this.GetArchive(strArcKey));
                }
                if (vendor)
                {
                    strArcKey = "Vendor";
                    arcList.Add(this.GetArchive(strArcKey));
                }
                if (dept)
                {
                    strArcKey = "Department";
                    arcList.Add(this.GetArchive(strArcKey));
                }
                if (jItem)
                {
                    strArcKey = (string)reader["cass_item"];
                    arcList.Add(this.GetArchive(strArcKey));
                }
                reader.Close();
                // The list is copied into an array of exactly its size, which is empty when no
                // flag is set.
                Archive[] ars = new Archive[arcList.Count];
                arcList.CopyTo(ars);
                return ars;
            }
            catch (SqlException e)
            {
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 获取档案数据
        /// </summary>
        /// <param name="strKey">档案关键字</param>
        /// <param name="columnNames">要求的档案数据列</param>
        /// <returns>数据表</returns>
        public DataTable GetArchiveColumnData(string strKey,string[] columnNames, string sortCode)
        {
            // Same code-wrapping rule as GetArchiveBasicData: a sortCode becomes a one-element
            // array, and null stays null.
            string[] codes = null;
            if (sortCode != null)
            {
                codes = new string[] {sortCode};
            }
            DataSet ds = GetArchive(strKey).GetArchiveColumnData(columnNames, codes, true);
            if ((ds != null)
                && (ds.Tables.Count>0))//包含多表的dataset,只取第一张表
            {
                return (ds.Tables[0]);
            }
            // An empty table is returned instead of null when the archive gives nothing back.
            return new DataTable();
        }

        /// <summary>
        /// Returns the caliber archives minus the one standing for the drawing-up organization
        /// type: EntityUnit for ENTITYUNIT and Department for DEPTUNIT. Any other value throws
        /// AppException after the caliber filtering.
        /// </summary>
        public Archive[] GetArchives(DrawUpOrganizationEnum OrgType)
        {
            ArrayList alResult = new ArrayList();
            //取得口径档案
            for (int i = 0; i < m_arcList.Count; i++)
            {
                Archive ca = (Archive)m_arcList[i];
                if (ca.IsCaliber)
                {
                    alResult.Add(m_arcList[i]);
                }
            }

            string strKey = "";
            switch (OrgType)
            {
                case DrawUpOrganizationEnum.ENTITYUNIT:
                    strKey = "EntityUnit";
                    break;
                case DrawUpOrganizationEnum.DEPTUNIT:
                    strKey = "Department";
                    break;
                default:
                    throw new AppException("编制机构类型错误");
            }
            //清除预算机构
            for (int i = 0; i < alResult.Count; i++)
            {
                Archive ca = (Archive)alResult[i];
                if (ca.KeyWord == strKey)
                {
                    // Only the first archive with that key is removed, and then the loop stops.
                    alResult.RemoveAt(i);
                    break;
                }
            }
            Archive[] listAC = new Archive[alResult.Count];
            alResult.CopyTo(listAC);

            return listAC;
        }
        /// <summary>
        /// 取得所有档案
        /// </summary>
        /// <returns>档案列表</returns>
        public Archive[] GetArchives()
        {
            // Returns a copy of the list, so callers can change the array without touching
            // m_arcList; the archive objects themselves are shared.
            Archive[] resList = new Archive[m_arcList.Count];
            m_arcList.CopyTo(resList);
            return resList;
        }

        /// <summary>
        /// 取得项目大类对照的子级项目大类或项目档案
        /// </summary>
        /// <param name="cArcKey">项目大类的编号</param>
        /// <param name="cParentCode">父项编码</param>
        /// <returns>子集项目大类或项目档案数据</returns>
        public DataTable GetChildItemBigSortArchiveData(string cArcKey, string cParentCode)
        {
            // Returns rows with sArcKey, code and name, plus bEnd for sorts, for the account's
            // item data mapped under a group parent code.
            SqlConnection conn = GetSqlConnection();
            SqlDataReader reader = null;
            try
            {
            //组织dataTable
                DataTable dt = new DataTable("child");
            // sArcKey is defined before filling so the adapter appends code, name and, for sorts,
            // bEnd next to it; its values are written after the fill.
            dt.Columns.Add("sArcKey", System.Type.GetType("System.String"));
            dt.Columns.Add("code", System.Type.GetType("System.String"));
            dt.Columns.Add("name", System.Type.GetType("System.String"));

                SqlCommand cmd = GetRightCommand(conn);
                cmd.CommandType = CommandType.Text;
            // Finds which account item big sort is mapped to the group key cArcKey under the Fitem
            // mapping; only the first row found is used.
            cmd.CommandText = "select cChildCode from GrpArchContrapose " +
                "inner join GrpArchCode on GrpArchContrapose.ArchID=GrpArchCode.ArchID " +
                "where GrpArchCode.cArchName='Fitem' and cParentCode=@arcKey";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@arcKey", cArcKey);
            string cKeyTemp = "";
            reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    cKeyTemp = (string)reader["cChildCode"];
                }
                reader.Close();
                // Without a mapping there is nothing to query, so the call fails with the group
                // key in the message.
                if (cKeyTemp == "")
                {
                    throw new AppException("编号为 '" + cArcKey + "' 的项目大类没有下级对照.");
                }

                string strSql = "";
                // An '@' in cParentCode means the parent is an item written as sort@item; without
                // one, the parent is a sort code.
                int pos = cParentCode.IndexOf('@');
                ItemBigSortArchive ar = (ItemBigSortArchive)this.GetArchive(cKeyTemp);
                string strItemData = ar.GetItemDataTable();
                string strItemCode = ar.GetItemCodeField();
                string strItemName = ar.GetItemNameField();
                string strSortData = ar.GetSortDataTable();
                string strSortCode = ar.GetSortCodeField();
                string strSortName = ar.GetSortNameField();
                string strIsEnd = ar.GetSortIsEndField();
                //如果是项目
                if (pos != -1)
                {
                    // Example: cParentCode "A1@0003" gives parentCode "0003"; each returned code
                    // is the item's sort code + '@' + the child item code.
                    string parentCode = cParentCode.Substring(pos + 1, cParentCode.Length - pos - 1);
                    strSql = "select (" + strItemData + "." + strSortCode + "+'@'+GrpArchContrapose.cChildCode) as code," +
                        strItemData + "." + strItemName + " as name " +
                        " from GrpArchContrapose inner join " + strItemData +
                        " on GrpArchContrapose.cChildCode=" + strItemData + "." + strItemCode +
                        " inner join GrpArchCode on GrpArchContrapose.ArchID=GrpArchCode.ArchID" +
                        " where cParentCode=@parentCode and GrpArchCode.cArchName='fitemss'+@childKey";
                    cmd.Parameters.AddWithValue("@parentCode", parentCode);
                }//如果是项目分类
                else
                {
                // Sort children match every parent code starting with cParentCode, so parent "01"
                // also brings children mapped under "0101"; bEnd marks end-level sorts for
                // CheckUnValidContra.
                strSql = "select GrpArchContrapose.cChildCode AS code, " + strSortData + "." + strIsEnd + " As bEnd," +
                    strSortData + "." + strSortName + " AS name " +
                "FROM GrpArchContrapose INNER JOIN " + strSortData + " ON GrpArchContrapose.cChildCode = " + strSortData + "." + strSortCode +
                " INNER JOIN GrpArchCode ON GrpArchContrapose.ArchID = GrpArchCode.ArchID " +
                "WHERE GrpArchContrapose.cParentCode like @parentCode+'%' " +
                "AND GrpArchCode.cArchName = 'fitemss'+@childKey+'class'";
                cmd.Parameters.AddWithValue("@parentCode", cParentCode);
            }
                // Parameters are added without clearing, so @arcKey from the mapping query stays
                // on the command; the second statement uses only @parentCode and @childKey.
                cmd.Parameters.AddWithValue("@childKey", cKeyTemp);

                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.Fill(dt);

                //为每条记录添加档案标示
            foreach (DataRow row in dt.Rows)
            {
                // Every row is tagged with the account item big sort key found above.
                row["sArcKey"] = cKeyTemp;
            }

            //检查对照是否是从上级项目分类对照到末级项目分类
                if (cParentCode.IndexOf("@") == -1)
                {
                    // Only sort results are checked, since item results have no bEnd column.
                    CheckUnValidContra(ar.KeyWord, ar.Name, dt);
                }

                return dt;
            }
            catch (SqlException e)
            {
                // A SqlException here is reported as a missing mapping; AppExceptions raised above
                // pass through as they are.
                throw new AppException("项目分类或项目没有进行对照,操作失败:" + e.Message);
            }
            finally
            {
                if (reader != null)
                {
                    // The reader is closed again in finally in case an exception left it open;
                    // closing an already closed reader has no effect.
                    reader.Close();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 根据合法性规则检查档案对照数据的合法性
        /// </summary>
        /// <param name="sArcKey">当前档案关键字</param>
        /// <param name="sArcName">当前档案名称</param>
        /// <param name="dtContra">合法性检查上级非末级对照到下级数据是否为末级</param>
        private void CheckUnValidContra(string sArcKey, string sArcName, DataTable dtContra)
        {
            //取的其中非末级的项目分类对照数据
            DataRow[] rows = dtContra.Select("bEnd=0");
            // Takes the non-end sorts (bEnd = 0). For each one, any other row whose code starts
            // with that code is a sort below it that is mapped to the same group parent, and that
            // case is rejected.
            foreach (DataRow row in rows)
            {
                string code = row["code"].ToString();

                //寻找非末级的项目分类对照单中包含code的项目分类
                //如果存在两个以上,说明在子级有多个项目分类对照到父级
                DataRow[] rowsExist = dtContra.Select("code like '" + code + "%'");
                // Example: with rows "01" (bEnd 0) and "0101", the filter code like '01%' finds
                // two rows, so AppException is thrown. The row always matches itself, hence the
                // test for more than one.
                if (rowsExist.Length > 1)
                {
                    string strExp = "'" + sArcName + "'档案的分类编号'" + code + "'与子级编号对应同一个上级集团分类编号,非法!";
                    // A two-character key is an item big sort, so the message uses the item big
                    // sort wording.
                    if (sArcKey.Length == 2)//项目档案
                    {
                        strExp = "'" + sArcName + "'项目大类的项目分类编号'" + code + "'与子级编号对应同一个上级集团分类编号,非法!";
                    }
                    throw new AppException(strExp);
                }
            }
        }

        /// <summary>
        /// 获取项目大类档案的对照数据
        /// </summary>
        /// <returns>项目大类档案的对照数据</returns>
        public DataTable GetItemBigSortContra()
        {
            string sAcctConn = AccountSqlConnectionString;

            // Goes through GetRightCommand, so conn is opened only when m_cmd is not set.
            SqlConnection conn = new SqlConnection(sAcctConn);
            try
            {
                SqlCommand cmd = GetRightCommand(conn);
                // Lists every Fitem mapping as a child key and parent key pair; callers search it
                // by cChildCode.
                string strSql = "select cChildCode,cParentCode from GrpArchContrapose inner join GrpArchCode"
                    + " on GrpArchContrapose.ArchID=GrpArchCode.ArchID where GrpArchCode.cArchName='Fitem'";
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                // DataTable.Select compares strings case-insensitively by default, so this also
                // picks parent keys written as "CH" and rewrites them to lower-case "ch", the form
                // the later comparisons use.
                DataRow[] rows = ds.Tables[0].Select("cParentCode='ch'");
                foreach (DataRow row in rows)
                {
                    row["cParentCode"] = "ch";
                }
                return ds.Tables[0];
            }
            catch (SqlException e)
            {
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 获取子级档案对照数据
        /// </summary>
        /// <param name="cArcKey">档案编号</param>
        /// <param name="cParentCode">父级编号</param>
        /// <returns>子级档案对照数据集</returns>
        public DataTable GetChildArchiveData(string cArcKey, string cParentCode)
        {
            // The shared arcConfig is created once and reused by later calls.
            if (arcConfig == null)
            {
                arcConfig = new ArchiveConfig();
            }
            DataTable dtResult = null;

            //整理档案
            Archive ar = this.GetArchive(cArcKey);
            //如果是项目大类档案
            if (cArcKey.Length == 2)
            {
                // A two-character key is an item big sort and takes the item-specific query;
                // GetArchive above has already thrown for an unknown key.
                return GetChildItemBigSortArchiveData(cArcKey, cParentCode);
            }
            //其他档案
            else
            {
                //从配置文件中获取档案对应信息
                string strData = arcConfig.GetDataTable(cArcKey);
                string strCode = arcConfig.GetCodeField(cArcKey);
                string strName = arcConfig.GetNameField(cArcKey);

                //判断是否分级
                string strSql = "select sArcKey=@arcKey, "
                        + "cChildCode as code,"
                        + strName+" as name ";
                // For sort archives the parent code is matched as a prefix: substring(cParentCode,
                // 1, n) with n the length of cParentCode, e.g. parent "01" matches stored codes
                // "01" and "0102". bEnd is returned for the validity check.
                if (ar.IsSort)
                {
                    string strIsEnd = arcConfig.GetIsEndField(cArcKey);
                    strSql = strSql
                        + ","+ strIsEnd +" as bEnd "
                        + "from GrpArchContrapose inner join " + strData
                        + " on GrpArchContrapose.cChildCode=" + strData + "." + strCode
                        + " "
                        + "where (substring(cParentCode,1,"+cParentCode.Length+")=@parentCode)";
                }
                else
                {
                    strSql = strSql
                        + "from GrpArchContrapose inner join " + strData
                        + " on GrpArchContrapose.cChildCode=" + strData + "." + strCode
                        + " ";
                    // Detail archives need an exact parent code.
                    strSql = strSql + "where (cParentCode=@parentCode)";
                }

                // Restricts the mapping rows to the archive type whose GrpArchCode name equals the
                // cArchKey configured for this caliber key in BG_CaliberType.
                strSql = strSql + "and(ArchID in("
                        +"select ArchID from GrpArchCode,BG_CaliberType "
                        +"where cCaliberKey=@arcKey and cArchKey = cArchName))";
                //获取档案连接
                SqlConnection conn = GetSqlConnection();
                try
                {
                    //根据父编码查询对照表
                    SqlCommand cmd = GetRightCommand(conn);
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = strSql;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@arcKey", cArcKey);
                    cmd.Parameters.AddWithValue("@parentCode", cParentCode);
                    DataSet ds = new DataSet();
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.SelectCommand = cmd;
                    adapter.Fill(ds);

                    //如果没有找到对应的上级编码，那么这样情况下代表对照没有实施
                    dtResult = ds.Tables[0];
                    if (ar.IsSort)
                    {
                        // Sort results go through CheckUnValidContra, which throws when a non-end
                        // sort and a code below it are mapped to the same parent.
                        CheckUnValidContra(ar.KeyWord, ar.Name, dtResult);
                    }
                    return dtResult;
                }
                catch (SqlException e)
                {
                    // The database message is kept in ShareString, while the thrown message says
                    // the archive has not been distributed.
                    this.ShareString = e.Message;
                    string arcName = GetArchive(cArcKey).Name;
                    throw new AppException("档案'" + arcName + "'还没有下发!无法进行口径转换\n");
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 取得集团的项目大类档案的数据
        /// </summary>
        /// <returns>
        /// DataTable主键为：sArcKey，code
        /// 返回的列有：code,sArcKey,name
        /// </returns>
        public DataTable GetGroupItemBigSortArchiveItemName(string sArcKey, string[] sCodes)
        {
            SqlConnection conn = GetSqlConnection();

            try
            {
                SqlCommand cmd = GetRightCommand(conn);
                cmd.Parameters.Clear();
                string strSql = "";
                // Table names follow fitemss + key + _ContraRef for items and fitemss + key +
                // class_ContraRef for sorts; a key equal to "ch" in any case switches to the
                // inventory reference tables and columns.
                string ArcJData = "fitemss" + sArcKey + "_ContraRef";
                string ArcJDataCode = "citemcode";
                string ArcJDataName = "citemname";
                //如果是存货,则对应其他名称字段
                string ArcJClass = "fitemss" + sArcKey + "class_ContraRef";
                string ArcJCCode = "citemccode";
                string ArcJCName = "citemcname";
                if (sArcKey.ToLower() == "ch")
                {
                    ArcJData = "Inventory_ContraRef";
                    ArcJDataCode = "cInvCode";
                    ArcJDataName = "cInvName";
                    ArcJClass = "InventoryClass_ContraRef";
                    ArcJCCode = "cInvCcode";
                    ArcJCName = "cInvCname";
                }

                int pos = -1;
                // Each code adds one select joined by union. An '@' marks an item written as
                // sort@item, whose part after '@' is matched; a code without '@' is a sort code.
                // Example: {"A1@0001","A1"} gives an item select with @code0 = "0001" and a sort
                // select with @code1 = "A1".
                for (int i = 0; i < sCodes.Length; i++)
                {
                    string sCode = sCodes[i];
                    pos = sCode.IndexOf('@');
                    if (pos != -1)
                    {
                        sCode = sCode.Substring(pos + 1, sCode.Length - pos - 1);
                        strSql = strSql+" select ("+ArcJCCode+"+'@'+"+ArcJDataCode+") as code," +
                    ArcJDataName + " as name" +
                    " from " + ArcJData + " where " + ArcJDataCode + "=@code" + i + " ";
                    }
                    else
                    {
            strSql = strSql+" select " + ArcJCCode + " as code," + 
                ArcJCName + " as name" +
                " from " + ArcJClass + " where " + ArcJCCode + "=@code" + i + " ";
        }
                    cmd.Parameters.AddWithValue("@code" + i, sCode);
                    strSql = strSql +" union ";
                }
                // The trailing union is cut at its last occurrence. An empty code array would
                // leave the text empty and make Substring throw, which GetGroupArchiveItemName
                // prevents by rejecting empty arrays.
                pos = strSql.LastIndexOf("union");
                strSql = strSql.Substring(0, pos);

                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                // union removes duplicate rows, so a repeated code comes back once.
                return ds.Tables[0];
            }
            catch (SqlException e)
            {
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 取得集团的档案的数据
        /// </summary>
        /// <param name="sArcKey"></param>
        /// <param name="sItemCodes"></param>
        /// <returns>
        /// DataTable主键为：sArcKey，code
        /// 返回的列有：code,sArcKey,name
        /// </returns>
        public DataTable GetGroupArchiveItemName(string sArcKey, string[] sItemCodes)
        {
            // Null or empty code arrays are rejected; a two-character key goes to the item big
            // sort version.
            if(sItemCodes == null ||sItemCodes.Length == 0)
            {
                throw new AppException("根据编号获取集团档案名称时,参数错误!");
            }
            if (sArcKey.Length == 2)
            {
                return GetGroupItemBigSortArchiveItemName(sArcKey, sItemCodes);
            }
            else
            {
                Archive ar = GetArchive(sArcKey);
                //从配置文件中获取档案对应信息
                ArchiveConfig arcConfig = new ArchiveConfig();
                string strData = arcConfig.GetDataTable(sArcKey);
                // Group names are read from the archive's table with the _ContraRef suffix, using
                // the same code and name columns as the account table.
                string strDataRef = strData + "_ContraRef";

                SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
                try
                {
                    SqlCommand cmd = GetRightCommand(conn);
                    cmd.Parameters.Clear();

                    string colCode = arcConfig.GetCodeField(ar.KeyWord);
                    string colName = arcConfig.GetNameField(ar.KeyWord);

                    string strSql = "select "+colCode+" As code ,"+colName+" As name from "+strDataRef+" ";

                    //动态组织where语句
                    for(int i=0;i<sItemCodes.Length;i++)
                    {
                        // Builds an IN list of numbered parameters, e.g. three codes give where
                        // col in (@code0,@code1,@code2); null codes are sent as empty strings.
                        if (i == 0)
                        {
                            strSql = strSql + "where "+colCode+" in (";
                        }
                        strSql = strSql + "@code" + i;
                        cmd.Parameters.AddWithValue("@code" + i, sItemCodes[i] ?? "");

                        if (i < sItemCodes.Length-1)
                        {
                            strSql += ",";
                        }

                        if (i == sItemCodes.Length - 1)
                        {
                            strSql += ")";
                        }
                    }

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = strSql;
                    DataSet ds = new DataSet();
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.SelectCommand = cmd;
                    adapter.Fill(ds);
                    return ds.Tables[0];
                }
                catch (Exception e)
                {
                    // Every exception is wrapped, including errors raised by ArchiveConfig.
                    throw new AppException(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 根据档案对照,获取上级档案
        /// </summary>
        /// <param name="childTable">子级档案数据</param>
        /// <returns>获得的上级档案的数据</returns>
        public DataTable GetArchiveContraByChild(DataTable childTable)
        {
            // An empty input table is returned itself, without any query.
            if (childTable.Rows.Count == 0)
            {
                return childTable;
            }

            //项目档案对应的关键字集合
            string[] inventoryClassKeys = GetItemBigSortArcKeys();

            //项目大类档案的对照数据
            DataTable dtItemBigSortArchiveContra = GetItemBigSortContra();

            // The item big sort keys and their Fitem mappings are loaded before this, each on its
            // own connection, and the archive list is copied here; all are reused for every row.
            Archive[] archives = GetArchives();
            ArchiveConfig arcConfig = new ArchiveConfig();
            //生成一个sql
            string strSql = "";
            string strData = "";
            string strDataRef = "";
            string strCode = "";
            string strName = "";
            string strJRefCode = "";
            int pos = -1;
            ArrayList parameters = new ArrayList();
            int paramIndex = 0;
            // childTable must have sChildArcKey and sChildCode columns. Each row adds one select
            // to a union, and every row's key must be a known archive key, otherwise AppException
            // is thrown before any query runs.
            foreach (DataRow row in childTable.Rows)
            {
                string sChildArcKey = row["sChildArcKey"].ToString();
                bool bExit = false;
                for (int i = 0; i < archives.Length; i++)
                {
                    if (sChildArcKey == archives[i].KeyWord)
                    {
                        bExit = true;
                    }
                }
                if (!bExit)
                {
                    throw new AppException("编号为 '" + sChildArcKey + "' 的项目大类不存在,无法对照到上级集团项目大类!");
                }
                string childCode = row["sChildCode"].ToString();

                //判断是否是项目或者项目分类，如果不是则按照普通方式处理
                bool bExit2 = false;
                // Rows whose key is an item class code from fitem take the item branch; all other
                // rows are handled through ArchiveConfig.
                for (int i = 0; i < inventoryClassKeys.Length; i++)
                {
                    if (sChildArcKey == inventoryClassKeys[i])
                    {
                        bExit2 = true;
                    }
                }
                // Parameter names carry the row index, e.g. row 0 uses @key0 and @code0, plus
                // @parentKey0 for items, so values never collide across the union.
                string keyParam = "@key" + paramIndex;
                string codeParam = "@code" + paramIndex;
                parameters.Add(new SqlParameter(keyParam, sChildArcKey));
                //如果不是项目或者是项目分类，则按照档案处理
                if (!bExit2)
                {
                    strData = arcConfig.GetDataTable(sChildArcKey);
                    strDataRef = strData + "_ContraRef";
                    strCode = arcConfig.GetCodeField(sChildArcKey);
                    strName = arcConfig.GetNameField(sChildArcKey);
                    // For ordinary archives the returned parent key equals the child key, and the
                    // parent name comes from the _ContraRef copy of the archive's table.
                    strSql = strSql
                            + "select " + keyParam + " as sChildArcKey, cChildCode As sChildCode,"
                            + strData + "." + strName + " As sChildName," + keyParam + " As sParentArcKey ,cParentCode As sParentCode ,"
                            + strDataRef + "." + strName + " As sParentName "
                            + "from BG_CaliberType "
                            + "INNER JOIN GrpArchCode ON BG_CaliberType.cArchKey = GrpArchCode.cArchName "
                            + "INNER JOIN GrpArchContrapose ON GrpArchContrapose.ArchID = GrpArchCode.ArchID "
                            + "INNER JOIN " + strData + " ON GrpArchContrapose.cChildCode = " + strData + "." + strCode
                            + " INNER JOIN " + strDataRef + " ON GrpArchContrapose.cParentCode = " + strDataRef + "." + strCode + " "
                            + "where cCaliberKey = " + keyParam + " and cChildCode = " + codeParam + " \n";
                    parameters.Add(new SqlParameter(codeParam, childCode));
                }
                else//如果是项目或项目类
                {
                    //搜索相关项目分类所对应的父级项目分类
                    DataRow[] rows = dtItemBigSortArchiveContra.Select("cChildCode='" + sChildArcKey + "'");
                    //所有项目档案所属的分类都会在其对照单中有相应的记录所以下面的条件判断式不会出现
                    if (rows.Length == 0)
                    {
                        // Every item class needs a Fitem mapping; the first mapped parent key is
                        // used, lower-cased so the 'ch' comparisons below match.
                        throw new AppException("编号为 '" + sChildArcKey + "' 的项目大类没有进行对照!");
                    }

                    string parentArchKey = rows[0]["cParentCode"].ToString().ToLower();
                    string parentKeyParam = "@parentKey" + paramIndex;
                    parameters.Add(new SqlParameter(parentKeyParam, parentArchKey));

                    //判断是项目，还是项目大类
                    pos = childCode.IndexOf("@");
                    //如果是项目
                    ItemBigSortArchive ar = (ItemBigSortArchive)this.GetArchive(sChildArcKey);
                    if (pos != -1)
                    {
                        strJRefCode = ar.GetSortCodeField();

                        // Example: sChildCode "A1@0003" matches cChildCode "0003"; the returned
                        // child and parent codes are rebuilt as sort code + '@' + item code from
                        // their own tables.
                        string cChildCodeTmp = childCode.Substring(pos + 1, childCode.Length - pos - 1);
                        strData = ar.GetItemDataTable();
                        // A parent key "ch" uses the inventory reference tables; any other key
                        // uses fitemss + key + _ContraRef for items and fitemss + key +
                        // Class_ContraRef for sorts.
                        if (parentArchKey == "ch")
                        {
                            strDataRef = "Inventory_ContraRef";
                        }
                        else
                        {
                            strDataRef = "fitemss" + parentArchKey + "_ContraRef";
                        }
                        strCode = ar.GetItemCodeField();
                        strName = ar.GetItemNameField();
                        strSql = strSql
                                + "select " + keyParam + " as sChildArcKey, ("
                                + strData + "." + strJRefCode + "+'@'+cChildCode) As sChildCode,"
                                + strData + "." + strName + " As sChildName," + parentKeyParam + " As sParentArcKey ,("
                                + strDataRef + "." + strJRefCode + "+'@'+cParentCode" + ") As sParentCode ,"
                                + strDataRef + "." + strName + " As sParentName "
                                + "from GrpArchCode "
                                + "INNER JOIN GrpArchContrapose ON GrpArchContrapose.ArchID = GrpArchCode.ArchID "
                                + "INNER JOIN " + strData + " ON GrpArchContrapose.cChildCode = " + strData + "." + strCode
                                + " INNER JOIN " + strDataRef + " ON GrpArchContrapose.cParentCode = " + strDataRef + "." + strCode + " "
                                + "where cArchName = 'fitemss'+" + keyParam + " and cChildCode = " + codeParam + " \n";
                        parameters.Add(new SqlParameter(codeParam, cChildCodeTmp));
                    }
                    else//如果是项目分类
                    {
                        strData = ar.GetSortDataTable();
                        if (parentArchKey == "ch")
                        {
                            strDataRef = "InventoryClass_ContraRef";
                        }
                        else
                        {
                            strDataRef = "fitemss" + parentArchKey + "Class_ContraRef";
                        }
                        strCode = ar.GetSortCodeField();
                        strName = ar.GetSortNameField();
                        strSql = strSql
                                + "select " + keyParam + " as sChildArcKey, cChildCode As sChildCode,"
                                + strData + "." + strName + " As sChildName," + parentKeyParam + " As sParentArcKey ,cParentCode As sParentCode ,"
                                + strDataRef + "." + strName + " As sParentName "
                                + "from GrpArchCode "
                                + "INNER JOIN GrpArchContrapose ON GrpArchContrapose.ArchID = GrpArchCode.ArchID "
                                + "INNER JOIN " + strData + " ON GrpArchContrapose.cChildCode = " + strData + "." + strCode
                                + " INNER JOIN " + strDataRef + " ON GrpArchContrapose.cParentCode = " + strDataRef + "." + strCode + " "
                                + "where cArchName = 'fitemss'+" + keyParam + "+'class' and cChildCode = " + codeParam + " \n";
                        // Sort codes are matched whole, without splitting.
                        parameters.Add(new SqlParameter(codeParam, childCode));
                    }
                }

                paramIndex++;
                // Each select ends with a union, which the step after the loop trims at its last
                // occurrence.
                strSql += " union ";
            }

            pos = strSql.LastIndexOf("union");
            strSql = strSql.Substring(0, pos);

            SqlConnection conn=new SqlConnection(AccountSqlConnectionString);
            try
            {
                SqlCommand cmd=GetRightCommand(conn);
                cmd.CommandType=CommandType.Text;

                cmd.CommandText=strSql;
                cmd.Parameters.Clear();
                foreach (SqlParameter parameter in parameters)
                {
                    cmd.Parameters.Add(parameter);
                }

                SqlDataAdapter da=new SqlDataAdapter();
                da.SelectCommand=cmd;

                DataSet ds=new DataSet("ContraData");
                da.Fill(ds,"Contra");

                //检查集团档案的合法性,只考虑一级对应的关系
                foreach(DataRow row in childTable.Rows)
                {
                    string sChildArchKey=row["sChildArcKey"].ToString();
                    string sChildCode=row["sChildCode"].ToString();

                    // Every input row must have a result row with the same child key and code; the
                    // first row without one throws, naming its archive.
                    DataRow[] rows=ds.Tables[0].Select("sChildArcKey='"+sChildArchKey+"' and sChildCode='"+sChildCode+"'");
                    if(rows.Length==0)
                    {
                        string sChildArchKeyName=this.GetArchive(sChildArchKey).Name;
                        string temp="'"+sChildArchKeyName+"' 档案中编号为'"+sChildCode+"'的项没有进行对照,操作失败!";

                        throw new AppException(temp);
                    }

                }


                //变换项目类对照的大类编号
                DataRow[] jRows = ds.Tables[0].Select("sParentArcKey='ch'");
                foreach (DataRow row in jRows)
                {
                    // Select matched 'ch' case-insensitively, so any casing of that parent key
                    // becomes lower-case "ch".
                    row["sParentArcKey"] = "ch";
                }

                return ds.Tables[0];
            }
            catch(Exception e)
            {
                // A database message about an invalid object name is replaced with one saying
                // items or item sorts were not distributed; any other error, including the
                // AppException above, is rewrapped with its own message.
                if(e.Message.IndexOf("对象名")!=-1&&
                    e.Message.IndexOf("无效")!=-1)
                {
                    throw new AppException("项目或项目分类没有下发,操作失败,请检查档案对照!");
                }
                else
                {
                    throw new AppException(e.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 获取完整的U8的单位信息表
        /// </summary>
        /// <param name="code">某个单位的编码</param>
        /// <returns></returns>
        public DataRow GetU8EntityUnitData(string code)
        {
            // Filters the full Company list by cComCode; with no match, rows is empty and rows[0]
            // throws IndexOutOfRangeException.
            EntityUnitData table = GetEntityUnitData();
            DataRow[] rows = table.Select("cComCode='" + code + "'");
            return rows[0];
        }

        /// <summary>
        /// 获取完整的U8的单位信息表
        /// </summary>
        /// <returns></returns>
        public EntityUnitData GetEntityUnitData()
        {
            SqlConnection conn = GetSqlConnection();
            try
            {
                string strSql = "select cComCode,cComName,cComAbbName,cAppSrvName,cUID,cPWD,cAccId,bSeal,bGetData,cComMemo,cComEmail from Company";
                conn.Open();
                SqlDataAdapter da = new SqlDataAdapter(strSql, conn);
                // The typed EntityUnitData table is added to a DataSet so the adapter fills it by
                // its TableName.
                EntityUnitData dt = new EntityUnitData();
                DataSet ds = new DataSet();
                ds.Tables.Add(dt);
                da.Fill(ds, dt.TableName);
                return dt;
            }
            catch (Exception e)
            {
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 判断指定的档案是否是项目大类
        /// </summary>
        /// <param name="sArcKey">档案关键字</param>
        /// <returns></returns>
        public bool IsItemBigSortArchive(string sArcKey)
        {
            //单账套默认的是2位大类
            SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
            try
            {
                SqlCommand cmd = GetRightCommand(conn);
                cmd.CommandType = CommandType.Text;
                // A key counts as an item big sort when fitem has a citem_class equal to it; null
                // is sent as an empty string.
                cmd.CommandText = "select citem_class from fitem where citem_class=@arcKey";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@arcKey", sArcKey ?? "");
                DataSet ds = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (SqlException e)
            {
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 单账套默认的是2位大类
        /// </summary>
        public string[] GetItemBigSortArcKeys()
        {
            SqlConnection conn = GetSqlConnection();
            try
            {
                SqlCommand cmd = GetRightCommand(conn);
                cmd.CommandType = CommandType.Text;
                // Returns every citem_class in fitem in the order the database gives them; a
                // DBNull code would fail the string cast.
                cmd.CommandText = "select citem_class as code from fitem";
                DataSet ds = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                string[] keys = new string[ds.Tables[0].Rows.Count];
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    keys[i] = (string)ds.Tables[0].Rows[i]["code"];
                }
                return keys;
            }
            catch (SqlException e)
            {
                throw new AppException("获取所有项目大类编码失败!" + e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 根据档案关键字获取档案对象
        /// </summary>
        /// <exception cref="AppException">不存在关键字对应的档案</exception>
        /// <param name="strKey">档案关键字</param>
        /// <returns>档案</returns>
        public Archive GetArchive(string strKey)
        {
            // Linear search in load order, where the first archive with an equal KeyWord wins;
            // callers across this class rely on the AppException below to reject unknown keys.
            for (int i = 0; i < m_arcList.Count; i++)
            {
                Archive ca = (Archive)m_arcList[i];
                if (ca.KeyWord == strKey)
                {
                    return ca;
                }
            }
            AppException ex = new AppException("档案关键字'" + strKey + "'不存在!");
            throw ex;
        }

        /// <summary>
        /// 判断档案是否已经分类
        /// </summary>
        /// <exception cref="AppException">发生相关操作异常</exception>
        /// <param name="cmd">命令对象</param>
        /// <param name="sKey">档案的关键字{Customer;Customer;Vendor}</param>
        /// <returns>
        /// false:档案没有分类
        /// true：档案已经分类
        /// </returns>
        public bool IsArchiveSorted(SqlCommand cmd, string sKey)
        {
            bool result;
            try
            {
                // The setting row is chosen by a fixed name for each key. Keys other than
                // customer, inventory and vendor add no name, so the statement ends at cName= and
                // its failure surfaces as AppException.
                string sql = "select cValue from AccInformation where cSysID='AA' and cName=";
                switch (sKey.ToLower())
                {
                    case "customer":
                        sql = sql + "'bCustClass'";
                        break;
                    case "inventory":
                        sql = sql + "'bGoodClass'";
                        break;
                    case "vendor":
                        sql = sql + "'bProvClass'";
                        break;
                }
                // The given command is used as is; this statement has no parameters, so leftover
                // ones are not cleared.
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                SqlDataReader reader = cmd.ExecuteReader();
                string temp = "";
                if (reader.Read())
                {
                    temp = (string)reader["cValue"];
                }
                reader.Close();
                // A missing row leaves temp empty and gives false; the stored value is compared
                // case-insensitively with "true".
                if (temp.ToLower() == "true")
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception e)
            {
                throw new AppException(e.Message);
            }
            return result;
        }

        /// <summary>
        /// 判断口径所在的档案是否存在
        /// </summary>
        /// <remarks>
        /// 如果档案关键字sArcKey代表项目大类,则档案名称应该为项目大类:sCaliberName
        /// 将必须存在这个项目大类;否则为项目分类,此分类使用大类对应到末级总账为
        /// 判断依据
        /// </remarks>
        /// <exception cref="AppException">发生数据库操作异常</exception>
        /// <param name="cmd">命令对象</param>
        /// <param name="sArcName">口径所在档案的名称</param>
        /// <returns>
        /// 如果档案存在返回"";
        /// 否则返回具体的信息
        /// </returns>
        public string IsCaliberTypeExist(SqlCommand cmd, string sArcName)
        {
            // Runs two lookups on the caller's command: first a caliber type with this name in
            // BG_CaliberType, then an item big sort whose citem_name is this name.
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "select cCaliberKey from BG_CaliberType where cCaliberName=@arcName";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@arcName", sArcName ?? "");
            SqlDataReader reader = cmd.ExecuteReader();
            bool isNonSort = reader.Read();
            reader.Close();
            bool isSort = false;
            // Only the text changes; the @arcName parameter added above is still on the command
            // and binds the second query.
            cmd.CommandText = "select citem_class from fitem where citem_name=@arcName";
            reader = cmd.ExecuteReader();
            isSort = reader.Read();
            reader.Close();
            // Returns a message only when neither lookup finds a row; an empty string means the
            // archive exists.
            if (!isNonSort && !isSort)
            {
                return "口径所在的档案'" + sArcName + "'已经被删除,无法更新!";
            }
            return "";
        }


        /// <summary>
        /// 判断档案中是否存在指定编码的数据实体
        /// </summary>
        /// <param name="sArcKey">档案键值</param>
        /// <param name="sCodes">可以是编码(对于项目大类为:@编码)的数组</param>
        /// <returns>
        /// true:如果档案中存储指定编码的实体
        /// false:档案中没有指定编码的实体
        /// </returns>
        public string IsArchiveItemsExist(string sArcKey, string[] sCodes)
        {
            // GetArchive runs first so an unknown key fails before the name query.
            Archive ar = GetArchive(sArcKey);
            DataTable dtArcData = GetArchiveItemName(sArcKey, sCodes);
            string temp = "";
            for (int i = 0; i < sCodes.Length; i++)
            {
                // Each requested code must appear as a code in the returned table; every missing
                // code adds its own line, and the result is empty when all exist.
                if (dtArcData.Select("code='" + sCodes[i] + "'").Length == 0)
                {
                    temp = temp + "档案'" + ar.Name + "'的编号为'" + sCodes[i] + "'的内容不存在!\n";
                }
            }
            return temp;
        }

        /// <summary>
        /// 判断档案数据是否存在
        /// </summary>
        /// <remarks>
        /// 档案数据集中必须包含有档案Key与编码列
        /// 如果mvSrcArcData的行数为0,则返回真
        /// </remarks>
        /// <exception cref="AppException">发生数据库操作等异常</exception>
        /// <param name="dtArcData">
        /// 档案数据集
        /// </param>
        /// <param name="cCaliberKeyCol">档案Key列</param>
        /// <param name="cCaliberCodeCol">编码列</param>
        /// <returns>
        /// true:全部存在
        /// false:部分或全部不存在
        /// </returns>
        public bool IsArchiveDataExit(DataTable dtArcData, 
            string cCaliberKeyCol, string cCaliberCodeCol)
        {
            // With nothing to check, everything counts as existing.
            if (dtArcData.Rows.Count == 0)
            {
                return true;
            }
            ArchiveConfig arcConfig = new ArchiveConfig();

            string strSql = "";
            int pos = -1;
            ArrayList parameters = new ArrayList();
            int paramIndex = 0;
            foreach (DataRow row in dtArcData.Rows)
            {
                // Rows with a null caliber key are skipped here and in the comparison below, so a
                // table holding only such rows returns true.
                if (!row.IsNull(cCaliberKeyCol))
                {
                    string sCaliberKey = row[cCaliberKeyCol].ToString();
                    string sCaliberCode = row[cCaliberCodeCol].ToString();
                    string sData = arcConfig.GetDataTable(sCaliberKey);
                    string sCode = arcConfig.GetCodeField(sCaliberKey);
                    string sSelect = sCode;
                    // A key with no data table in ArchiveConfig is treated as an item big sort.
                    // Its code is either sort@item, matched on the item table and returned as sort
                    // code + '@' + item code, or a plain sort code.
                    if (sData == null)//项目档案
                    {
                        ItemBigSortArchive ibsa = (ItemBigSortArchive)GetArchive(sCaliberKey);
                        string skCode = "";
                        pos = sCaliberCode.IndexOf("@");
                        //如果是项目
                        if (pos != -1)
                        {
                            sData = ibsa.GetItemDataTable();
                            sCode = ibsa.GetItemCodeField();
                            skCode = ibsa.GetSortCodeField();
                            sSelect = skCode + "+'@'+" + sCode;
                            sCaliberCode = sCaliberCode.Substring(pos + 1, sCaliberCode.Length - pos - 1);
                        }
                        else//项目大类
                        {
                            sData = ibsa.GetSortDataTable();
                            sCode = ibsa.GetSortCodeField();
                            sSelect = sCode;
                        }
                    }

                    // Example: two rows give select @key0 as cCaliberKey, code as cCaliberCode
                    // from table where code=@code0 union select @key1 ..., and the trailing union
                    // is removed after the loop.
                    strSql = strSql
                            + "select @key" + paramIndex + " as cCaliberKey , "
                            + "" + sSelect + " as cCaliberCode from "
                            + "" + sData + " "
                            + "where " + sCode + "=@code" + paramIndex + " union ";
                    parameters.Add(new SqlParameter("@key" + paramIndex, sCaliberKey));
                    parameters.Add(new SqlParameter("@code" + paramIndex, sCaliberCode));
                    paramIndex++;
                }
            }
            if (strSql == "")
            {
                return true;
            }
            pos = strSql.LastIndexOf("union");
            strSql = strSql.Substring(0, pos);



            SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
            try
            {
                SqlCommand cmd = GetRightCommand(conn);
                cmd.CommandText = strSql;
                cmd.Parameters.Clear();
                foreach (SqlParameter parameter in parameters)
                {
                    cmd.Parameters.Add(parameter);
                }

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable("ArchiveData");
                da.Fill(dt);
                foreach (DataRow row in dtArcData.Rows)
                {
                    if (!row.IsNull(cCaliberKeyCol))
                    {
                        string sCaliberKey = row[cCaliberKeyCol].ToString();
                        string sCaliberCode = row[cCaliberCodeCol].ToString();

                        // Each checked row needs a result row with the same key and code, and the
                        // first missing one returns false at once. For items the query returns
                        // sort + '@' + item, the same form the input used, so the two compare
                        // equal.
                        DataRow[] rows = dt.Select("cCaliberKey='" + sCaliberKey + "'"
                            + " and cCaliberCode='" + sCaliberCode + "'");
                        if (rows.Length == 0)
                        {
                            //无法找到记录，直接返回
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (SqlException e)
            {
                throw new AppException("检查档案数据是否存在发生错误:" + e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 获取外币的小数位数
        /// </summary>
        /// <param name="dbName">数据库名</param>
        /// <param name="sFcName">外币名</param>
        /// <returns>小数位数</returns>
        public string GetCurrencyPrecision(string dbName, string sFcName)
        {
            SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
            try
            {
                // The database name is bracket-quoted and the table is addressed as
                // database..ForeignCurrency, the default schema of that database; only the
                // currency name is a parameter.
                string strSql = "select idec from " +
                    QuoteDatabaseName(dbName) + "..ForeignCurrency" +
                    " where cexch_name=@currencyName";
                conn.Open();
                SqlCommand cmd = new SqlCommand(strSql, conn);
                cmd.Parameters.AddWithValue("@currencyName", sFcName ?? "");
                // ExecuteScalar yields the first column of the first row, returned as text, e.g.
                // "2".
                string idec = cmd.ExecuteScalar().ToString();
                return idec;
            }
            catch (SqlException e)
            {
                throw new AppException(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 将数据库名作为标识符加上方括号
        /// </summary>
        /// <param name="dbName">数据库名</param>
        /// <returns>加上方括号的数据库名</returns>
        private static string QuoteDatabaseName(string dbName)
        {
            // A null or empty name gives an empty string.
            if (string.IsNullOrEmpty(dbName))
            {
                return "";
            }
            SqlCommandBuilder builder = new SqlCommandBuilder();
            string name = dbName;
            // An already bracketed name is unquoted first so it is not quoted twice.
            // QuoteIdentifier then wraps it in brackets and doubles any ']' inside, e.g. "Db]1"
            // becomes "[Db]]1]" and "[Db1]" stays "[Db1]".
            if (name.Length > 1 && name.StartsWith("[") && name.EndsWith("]"))
            {
                name = builder.UnquoteIdentifier(name);
            }
            return builder.QuoteIdentifier(name);
        }

        /// <summary>
        /// 获取外币的档案对照
        /// </summary>
        /// <param name="sParentCurrencyName">集团外币名称</param>
        /// <returns>账套外币名称</returns>
        public string GetForeignCurrencyContra(string sParentCurrencyName)
        {
            SqlConnection conn = new SqlConnection(AccountSqlConnectionString);
            SqlDataReader reader = null;
            try
            {
                // Looks up the account currency mapped to a group currency name among mapping rows
                // with ArchID 2; the first row found is returned.
                string strSql = "select cChildCode from GrpArchContrapose " +
                    "where cParentCode=@parentName and ArchID=2";
                SqlCommand cmd = GetRightCommand(conn);
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@parentName", sParentCurrencyName ?? "");
                reader = cmd.ExecuteReader();

                //查找一个指定集团外币的对照
                if (reader.Read())
                {
                    return reader["cChildCode"].ToString();
                }
                else
                {
                    // With no mapping an AppException is thrown. It is not a SqlException, so the
                    // catch below lets it through with its own message, and the reader is still
                    // closed in finally.
                    throw new AppException("币种 '" + sParentCurrencyName + "' 没有下级对照,请设置档案对照!");
                }
            }
            catch (SqlException e)
            {
                throw new AppException("外币对照失败!" + e.Message);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                conn.Close();
            }
        }
    }
#endregion
}
