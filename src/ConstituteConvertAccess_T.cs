/*
 * Converts local budget constitute rows into group-level rows, and turns XML cell notes into a
 * coordinate constitute table. For each local row, LocalConstituteToGroup opens the transaction
 * and finds the group making organ by organ-code prefix. It loads the group form's constitutes for
 * that item, target and organ under the set Version, and replaces their organ caliber with the
 * group organ. It then narrows them to the constitute that matches the local row's other calibers,
 * climbing archive code hierarchies where needed, and either fills the output row or marks it
 * invalid. Archives and sort-archive items are cached on the instance across calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using static SELSARO.U8.Budget.BO.BGEnum;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Holds per-instance caches (archives, sort-archive items) that persist across calls, so one
    /// instance reuses archive lookups made by earlier conversions.
    /// </summary>
    public class ConstituteConvertAccess : AccessBase
    {
        /// <summary>
        /// Passed as the version filter when group form constitutes are loaded; stays empty unless
        /// Version is set before converting.
        /// </summary>
        private string mVersion = "";
        /// <summary>
        /// Loaded on first use in GetUpSortCode and then reused for the life of the instance.
        /// </summary>
        private ArchiveCollection archives = null;
        private CustomArchiveAccess arcAccess;

        /// <summary>
        /// Maps a sort archive key to its ArchiveItemCollection, filled on demand by GetUpSortCode
        /// so each sort archive's items are read at most once per instance.
        /// </summary>
        private Hashtable htSortArcItems = new Hashtable();
        /// <summary>
        /// The archive access is built once here and bound to the same transaction that the queries
        /// in this class use.
        /// </summary>
        public ConstituteConvertAccess(SystemFramework.LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
            arcAccess = new CustomArchiveAccess(this.GetLoginData(), base.Transaction);
        }

        /// <summary>
        /// Write-only; nothing in this class reads it except as the version argument in
        /// LocalConstituteToGroup.
        /// </summary>
        public string Version
        {
            set { mVersion = value; }
        }

        /// <summary>
        /// Passes true, so output rows take their PeriodType from the group constitute and leave
        /// Period unset.
        /// </summary>
        public ConstituteTable LocalConstituteToGroup(ConstituteTable local)
        {
            return LocalConstituteToGroup(local, true);
        }

        public ConstituteTable LocalConstituteToGroup(ConstituteTable local, bool bConvertPeriodType)
        {
            // The extra bValid column flags each output row; invalid rows are still returned with
            // their id and bValid false rather than dropped.
            ConstituteTable group = new ConstituteTable();
            group.Columns.Add("bValid", typeof(bool));
            // An empty input gives an empty result without opening the transaction.
            if (local.Rows.Count == 0) return group;
            // Only the first row is checked, so every row is assumed to carry the organ as its
            // first caliber.
            if (local.Rows[0]["CaliberKey1"].ToString() != "Organ")
                throw new AppException("Group.005");

            // The transaction is opened here and closed in the finally block, so the helper
            // queries below must run inside this try.
            try
            {
                base.Transaction.Open();
                ArchiveCollection arcs = new CustomArchiveAccess(this.GetLoginData(), base.Transaction).GetArchives();
                FormAccess lFormAccess = new FormAccess(this.GetLoginData(), base.Transaction);
                GroupFormAccess gFormAccess = new GroupFormAccess(this.GetLoginData(), base.Transaction);
                FormCollection gForms = gFormAccess.GetForms();
                // Built once per call: the sort archive codes that have local items, looked up
                // when a dynamic form's caliber code has no separator.
                Hashtable htDownSortCode = GetDownSortCodes();
                // Caches FormConstituteData by item, target and local organ, so repeated local
                // rows reuse one group lookup. Rows that fail before caching are looked up again
                // each time.
                Hashtable htFomrDataEntry = new Hashtable();

                foreach (DataRow lrow in local.Rows)
                {
                    DataRow dr = group.NewRow();
                    dr["id"] = lrow["id"];
                    // The row is added before its fields are filled, so every later continue
                    // leaves it in the result with only id, bValid and whatever was set so far.
                    group.Rows.Add(dr);
                    dr["bValid"] = true;

                    string strLItemCode = lrow["ItemCode"].ToString();
                    string strTargetCode = lrow["TargetCode"].ToString();
                    string strCaliberCode1Local = lrow["CaliberCode1"].ToString();
                    // For example, item "A", target "T" and organ "0102" give the key A'T'0102.
                    string strFormDataKey = strLItemCode + "'" + strTargetCode + "'" + strCaliberCode1Local;
                    // 如果某指标某机构对应表内数已在下属数据中查询过，则从下属中取数据
                    FormConstituteData fcd = null;
                    FormConstituteCollection data = null;
                    if (htFomrDataEntry.ContainsKey(strFormDataKey))
                    {
                        fcd = (FormConstituteData)htFomrDataEntry[strFormDataKey];
                    }
                    else
                    {
                        //查询表
                        string groupTargetCode = BudgetTarget.GetTargetGroupCode(strTargetCode);
                        string strLocalFormCode = lFormAccess.GetInputFormCode(strLItemCode, groupTargetCode);
                        //每个机构转成一行 //单表时机构不转
                        Organ groupOrgan = GetGroupMakingOrgan(strLocalFormCode, strCaliberCode1Local);
                        // GetGroupMakingOrgan throws when no candidate rows exist, so null here
                        // means that no returned code was a literal prefix of the local organ
                        // code.
                        if (groupOrgan == null)
                        {
                            dr["bValid"] = false;
                            continue;
                        }
                        // Looked up by the group organ code, not by the local one.
                        data = gFormAccess.GetFormConstituteByItem(strLItemCode, strTargetCode, groupOrgan.OrganCode, this.mVersion);

                        // 集团编报机构替换本级机构
                        this.GroupReplaceOrgan(data, groupOrgan.OrganCode);
                        // 初始化下属表数据输入信息
                        fcd = new FormConstituteData(gForms[strLocalFormCode], data, this.GetCaliberDataInFormConstitutes(data));
                        // Caliber data is built after GroupReplaceOrgan, so its first column
                        // already holds the group organ code.
                        htFomrDataEntry.Add(strFormDataKey, fcd);
                    }

                    data = fcd.Constitutes;
                    dr["ItemCode"] = strLItemCode;
                    dr["TargetCode"] = strTargetCode;
                    // ItemCode and TargetCode are already written, so an invalid row still shows
                    // which item and target failed.
                    if (data == null || data.Count == 0)
                    {
                        dr["bValid"] = false;
                        continue;
                    }
                    if (data != null)
                    {
                        // Both branches take the period type from the first group constitute; only
                        // the false branch also copies the local Period.
                        if (bConvertPeriodType)
                        {
                            //区分当期期间期间类型，默认就转换
                            dr["PeriodType"] = data[0].PeriodType;
                        }
                        else
                        {
                            dr["PeriodType"] = data[0].PeriodType;
                            dr["Period"] = lrow["Period"];
                        }
                    }
                    dr["CaliberKey1"] = "Organ";
                    // This is the group organ code written into every constitute by
                    // GroupReplaceOrgan.
                    dr["CaliberCode1"] = data[0].Calibers[0].CaliberCode;


                    // Starts as every group caliber combination and is narrowed dimension by
                    // dimension below.
                    ArrayList caliberRows = this.DataTableToRowList(fcd.CaliberData);
                    bool bDynamic = fcd.FormData.IsDynamic;
                    // Non-dynamic forms match each of the local second and third calibers against
                    // the group rows and then copy the whole first surviving row.
                    if (!bDynamic)
                    {
                        for (int i = 2; i <= 3; i++)
                        {
                            string cKey = lrow["CaliberKey" + i.ToString()].ToString();

                            if (cKey == "")
                            {
                                continue;
                            }
                            // Each pass filters the survivors of the previous one, so a row must
                            // match both dimensions to remain.
                            caliberRows = this.FindMyGroupUpCaliberRows(lrow, i, caliberRows, arcs[cKey]);
                        }

                        if (caliberRows.Count == 0)
                        {
                            dr["bValid"] = false;
                        }
                        else
                        {
                            DataRow cr = (DataRow)caliberRows[0];
                            foreach (DataColumn col in fcd.CaliberData.Columns)
                            {
                                string cKey = col.ColumnName;
                                if (cKey == "Organ")
                                {
                                    continue;
                                }
                                // The slot follows the column position in the group caliber data.
                                // For example, the column at ordinal 2 goes to CaliberKey3 and
                                // CaliberCode3, whatever slot the local row used.
                                int i = col.Ordinal + 1;
                                dr["CaliberKey" + i.ToString()] = cKey;
                                dr["CaliberCode" + i.ToString()] = cr[col].ToString();
                            }
                        }
                    }
                    else
                    {
                        // Collects the local slots (2 or 3) whose codes must still be matched
                        // against group rows; slots resolved directly are not added.
                        ArrayList al = new ArrayList();
                        bool bValid = true;
                        for (int i = 2; i <= 3; i++)
                        {
                            string cKey = lrow["CaliberKey" + i.ToString()].ToString();

                            if (cKey == "")
                            {
                                continue;
                            }

                            string strCode = lrow["CaliberCode" + i.ToString()].ToString();
                            // A code with a separator holds a sort code, an item code and an organ
                            // code. Only the sort part is lifted to the group level, and the other
                            // two parts are kept.
                            if (ArchiveItemParse.HasCodeSeparatorChar(strCode))
                            {
                                //既有编码又有机构代码
                                string strSortCode = ArchiveItemParse.GetSortCode(strCode);
                                // Null when no item on the sort code's chain up the hierarchy has
                                // Source Self; the row then becomes invalid and the loop stops.
                                string strUpSortCode = GetUpSortCode(cKey, strSortCode);
                                if (strUpSortCode == null)
                                {
                                    dr["bValid"] = false;
                                    bValid = false;
                                    break;
                                }

                                dr["CaliberKey" + i.ToString()] = cKey;
                                // For example, if the up sort code is "01", the code's item part
                                // is "X" and its organ part is "0102", the result is 01'X'0102.
                                dr["CaliberCode" + i.ToString()] = strUpSortCode + "'" +
                                    ArchiveItemParse.GetCode(strCode) + "'" + ArchiveItemParse.GetOrganCode(strCode);
                            }
                            else
                            {
                                // For sort archives, or archives tied to one, a code found among
                                // the down sort codes is kept unchanged and needs no group-row
                                // match.
                                if (arcs[cKey].IsSort || arcs[cKey].HasSortArchive)
                                {
                                    ArchiveItemCollection aic = (ArchiveItemCollection)htDownSortCode[cKey];
                                    if (aic.Contains(strCode))
                                    {
                                        dr["CaliberKey" + i.ToString()] = cKey;
                                        dr["CaliberCode" + i.ToString()] = strCode;
                                        continue;
                                    }
                                    else
                                    {
                                        al.Add(i);
                                    }
                                }
                                else
                                {
                                    al.Add(i);
                                }
                            }
                        }

                        // Skips the rest when a separator code could not be lifted; bValid was
                        // already set false on the row.
                        if (!bValid) continue;
                        // Only the unresolved slots filter the group rows. With no such slots,
                        // caliberRows stays the full list.
                        foreach (int i in al)
                        {
                            //二维数据才能使用该方法!!!!!
                            string cKey = lrow["CaliberKey" + i.ToString()].ToString();

                            caliberRows = this.FindMyGroupUpCaliberRows(lrow, i, caliberRows, arcs[cKey]);
                        }

                        // No group combination matched the remaining local codes, or the group
                        // caliber data had no rows.
                        if (caliberRows.Count == 0)
                        {
                            dr["bValid"] = false;
                            continue;
                        }

                        //同二维动态查表不向下取数.一律不允许.
                        if (Convert.ToBoolean(lrow["bDynamic"]))
                        {
                            // The local row must fill calibers up to exactly as many slots as the
                            // group form has caliber keys.
                            if (!this.GetCaliberCountEqualWithGroupAndDynamic(fcd.FormData, lrow))
                            {
                                dr["bValid"] = false;
                                continue;
                            }
                        }
                        // Only the first surviving combination is used. Its codes overwrite the
                        // unresolved slots and may move them to the group column's slot.
                        DataRow cr = (DataRow)caliberRows[0];
                        foreach (int i in al)
                        {
                            //二维数据才能使用该方法!!!!!

                            string cKey = lrow["CaliberKey" + i.ToString()].ToString();
                            // The target slot is the column ordinal plus one, so a local
                            // third-slot key held in group column 1 is written to slot 2.
                            int ordinal = fcd.CaliberData.Columns[cKey].Ordinal + 1;
                            dr["CaliberKey" + ordinal.ToString()] = cKey;
                            dr["CaliberCode" + ordinal.ToString()] = cr[cKey].ToString();
                        }
                    }
                }

                return group;
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// Numbers the form's caliber keys from 1 in their order, so an Archive node's key selects
        /// the matching cCaliberCode column. Row notes are then parsed with direction 0 and column
        /// notes with direction 1 into one table.
        /// </summary>
        public CoordinateConstituteTable GetCoordinateConstitute(Form form, ArrayList rowNoteDocs, ArrayList colNoteDocs)
        {
            Hashtable htKeyOrders = new Hashtable();
            int i = 0;
            foreach (string strKey in form.CaliberKeys)
            {
                i++;
                htKeyOrders.Add(strKey, i);
            }

            CoordinateConstituteTable dtConstitute = new CoordinateConstituteTable();
            this.AnalysisCellNote(rowNoteDocs, 0, htKeyOrders, dtConstitute);
            this.AnalysisCellNote(colNoteDocs, 1, htKeyOrders, dtConstitute);
            return dtConstitute;
        }

        /// <summary>
        /// Returns the first code from the query's ordered results that is also a C# prefix of the
        /// local organ code. It throws an AppException when the form has no matching group organ
        /// row.
        /// </summary>
        private Organ GetGroupMakingOrgan(string formCode, string localOrganCode)
        {
            OrganCollection orgs = new OrganCollection();

            SqlCommand cmd = base.Transaction.NewCommand();
            // This matches any group organ whose code is a prefix of the local code. For example,
            // local "0102" matches rows "01" and "0102". The query reads the longest, most
            // specific match first.
            cmd.CommandText = "select cOrganCode from BG_GroupFormOrgan where cFormCode=@formCode" +
                " and @localOrganCode like cOrganCode+'%' order by len(cOrganCode) desc";
            // Null arguments are sent as empty strings.
            cmd.Parameters.AddWithValue("@formCode", formCode ?? "");
            cmd.Parameters.AddWithValue("@localOrganCode", localOrganCode ?? "");
            SqlDataReader sdr = cmd.ExecuteReader();
            while (sdr.Read())
            {
                Organ organ = new Organ();
                organ.OrganCode = sdr[0].ToString();
                orgs.Add(organ);
            }
            // The reader is closed before the loop below, so the command's connection is free for
            // later queries.
            sdr.Close();
            if (orgs.Count == 0)
                throw new AppException("取不到表(" + formCode + ")机构(" + localOrganCode + ")对应的集团编制机构!", 0);
            foreach (Organ organ in orgs)
            {
                if (localOrganCode.IndexOf(organ.OrganCode) == 0)
                {
                    return organ;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one string column per caliber key of the first constitute and one row per
        /// constitute. Every constitute must use only keys from the first one. An empty collection
        /// gives a table with no columns and no rows.
        /// </summary>
        private DataTable GetCaliberDataInFormConstitutes(FormConstituteCollection constitutes)
        {
            DataTable dt = new DataTable();
            if (constitutes.Count == 0) return dt;

            foreach (FormCaliber caliber in constitutes[0].Calibers)
            {
                dt.Columns.Add(caliber.CaliberKey, typeof(string));
            }

            foreach (FormConstitute constitute in constitutes)
            {
                DataRow dr = dt.NewRow();
                foreach (FormCaliber caliber in constitute.Calibers)
                {
                    dr[caliber.CaliberKey] = caliber.CaliberCode;
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// 返回所有有下属的档案的编码集合的Hashtable
        /// </summary>
        /// key	档案主键	System.String
        /// value	(编码集合)BG_ArchiveData (iSource = 0)	U8.Budget.BO.ArchiveItemCollection
        /// 
        private Hashtable GetDownSortCodes()
        {
            SqlCommand cmd = base.Transaction.NewCommand();
            CustomArchiveAccess arcA = new CustomArchiveAccess(this.GetLoginData(), base.Transaction);
            ArchiveCollection arcs = arcA.GetArchives();
            // Counts the sort archives only to return early when there are none, which avoids
            // issuing a query with an empty condition list.
            int i = 0;
            foreach (Archive arc in arcs)
            {
                if (arc.IsSort)
                {
                    i++;
                }
            }

            Hashtable ht = new Hashtable();
            if (i == 0) return ht;

            string strSQL = "select cKey,cItemCode from BG_ArchiveData where iSource = 0 and (";

            // Each sort archive key becomes its own parameter. With two sort archives, the
            // condition reads (cKey=@key0 or cKey=@key1) once the trailing or is trimmed.
            int paramIndex = 0;
            foreach (Archive arc in arcs)
            {
                if (arc.IsSort)
                {
                    ht.Add(arc.Key, new ArchiveItemCollection());
                    string paramName = "@key" + paramIndex.ToString();
                    paramIndex++;
                    strSQL += " cKey=" + paramName + " or";
                    cmd.Parameters.AddWithValue(paramName, arc.Key == null ? (object)DBNull.Value : arc.Key);
                }
            }

            // Removes the final "or" left by the loop; the space in front of it stays before the
            // closing bracket.
            strSQL = strSQL.Remove(strSQL.Length - 2, 2);
            strSQL += ")";
            cmd.CommandText = strSQL;

            DataTable tableItem = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tableItem);

            foreach (DataRow dr in tableItem.Rows)
            {
                string strKey = dr["cKey"].ToString();
                ArchiveItemCollection aic = (ArchiveItemCollection)ht[strKey];
                aic.Add(new ArchiveItem(dr["cItemCode"].ToString()));
            }

            // A non-sort archive with a sort archive shares the very collection object of its sort
            // key, so lookups on either key see the same codes.
            foreach (Archive arc in arcs)
            {
                if (!arc.IsSort)
                {
                    if (arc.HasSortArchive)
                    {
                        ArchiveItemCollection aic = (ArchiveItemCollection)ht[arc.SortKey];
                        ht.Add(arc.Key, aic);
                    }
                }
            }
            return ht;
        }

        /// <summary>
        /// Walks up from sortCode through the sort archive's coding rule until it finds an item
        /// whose Source is Self and returns its code. It returns null when the chain runs out or
        /// reaches a code that is not in the archive.
        /// </summary>
        private string GetUpSortCode(string arcKey, string sortCode)
        {
            if (this.archives == null)
            {
                this.archives = this.arcAccess.GetArchives();
            }
            string strArcSortKey = this.archives[arcKey].SortKey;
            //上级档案能对下属形成唯一对应的编码.并且不能重编
            ArchiveItemCollection aics = null;
            if (!htSortArcItems.ContainsKey(strArcSortKey))
            {
                aics = this.arcAccess.GetArchiveItems(strArcSortKey);
                htSortArcItems.Add(strArcSortKey, aics);
            }
            aics = (ArchiveItemCollection)htSortArcItems[strArcSortKey];

            // Null when sortCode itself is not an item of the sort archive; the loop is then
            // skipped and null is returned.
            ArchiveItem aiCur = aics[sortCode];

            CodeRule codeRule = new CodeRule();
            codeRule.Rule = this.archives[strArcSortKey].CodingRule;

            while (aiCur != null)
            {
                if (aiCur.Source == SourceEnum.Self)
                {
                    return aiCur.ItemCode;
                }
                // For example, if the rule returns "01" as the parent of "0102", "01" is tried
                // next. An empty parent ends the walk.
                string strParentCode = codeRule.GetParentCode(aiCur.ItemCode);
                if (strParentCode == "")
                {
                    aiCur = null;
                }
                else
                {
                    aiCur = aics[strParentCode];
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the row references only, so later filtering narrows a list while the DataTable
        /// stays unchanged.
        /// </summary>
        private ArrayList DataTableToRowList(DataTable dt)
        {
            ArrayList al = new ArrayList();
            foreach (DataRow dr in dt.Rows)
            {
                al.Add(dr);
            }
            return al;
        }

        /// <summary>
        /// 20110708 判断动态建表用例是否满足前提默认只含有两个维度
        /// </summary>
        /// <param name="form"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        private bool GetCaliberCountEqualWithGroupAndDynamic(Form form, DataRow dr)
        {
            // Holds the highest filled slot, not the number of filled slots. With CaliberKey1 and
            // CaliberKey3 set and CaliberKey2 empty it is 3.
            short i = 0;
            if (Convert.ToString(dr["CaliberKey1"]).Length > 0)
                i = 1;
            if (Convert.ToString(dr["CaliberKey2"]).Length > 0)
                i = 2;
            if (Convert.ToString(dr["CaliberKey3"]).Length > 0)
                i = 3;
            return form.CaliberKeys.Count.Equals(i);
        }

        /// <summary>
        /// 创建一个索引字段,每当caliberkeyindex_1为json中的字段时
        /// 将该字段到caliberkeyindex_2索引到的最小表中查找
        /// 原方法为先查找数据进行过滤,比如当ordinal_1='1200'时,第一次过滤后数据集中没有编码为1200的项目时
        /// 需要再次查找
        /// 新的方法可以完全杜绝多次查找.效率较高
        /// -----------------有bug.一次从一个维度遍历各个维度,但行不通,行不通的原因是由于往上累计的原因造成的.
        /// 比如
        /// 预算项目:1:a\a1,2:b\b1,预算部门1:x\x1, 预算部门2:m\m1
        /// 预算项目:1:a\a1,2:b\b1,预算部门1:y\y1, 预算部门2:n\n1
        /// 其中预算项目1为动态表,预算项目2和预算部门1/2为档案.
        /// 现在来求样本(1/2:a/b\a1/b1,x1/y1,m1/n1)即(预算项目1/2:a/b,预算部门1:x1或y1,预算部门2:m1或n1)
        /// 正确答案为:
        /// a,x1,m1
        /// b,y1,n1
        /// 在本系统中预算项目1查表|样本先到下属中找,b不存在下属m1,n1的数据,而a存在,但y1和n1并不存在于a行,x1和m1并不存在于b行,
        /// 结果为过滤掉m1和n1并且取了2*2*1即
        /// a,x1
        /// a,y1
        /// a,x1
        /// a,y1
        /// 根据本次需求分析,样本(a/b\a1/b1,x1/y1,x/m1/m/n1)预期结果只过滤掉b,n1
        /// a,x1
        /// a,x
        /// 1)好在本方FormCorrespondData中向上查找时有一个查找顺序问题.
        /// 如[a/x1,a/x,b/m1,b/m]则查找结果为a/x,a/x1找不到
        /// 如[b/x1,b/x,a/m1,a/m]则查找结果为b/m,a/m
        /// 可能会有影响
        /// 
        /// 20110712 性能调优
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="caliberKeyIndex"></param>
        /// <param name="rows"></param>
        /// <param name="arc"></param>
        /// <returns></returns>
        private ArrayList FindMyGroupUpCaliberRows(DataRow dr, int caliberKeyIndex, ArrayList rows, Archive arc)
        {
            // Keeps the rows whose value in the archive's column matches the local code in slot
            // caliberKeyIndex. An empty input list or a table without that column gives an empty
            // list.
            ArrayList al = new ArrayList();
            if (rows.Count == 0) return al;
            DataTable dt = ((DataRow)rows[0]).Table;
            if (!dt.Columns.Contains(arc.Key))
            {
                return al;
            }

            int i = caliberKeyIndex;
            string strCode = dr["CaliberCode" + i.ToString()].ToString();
            //关键
            if (arc.IsSort || arc.HasSortArchive)
            {
                foreach (DataRow dr1 in rows)
                {
                    string strKey = dr1[arc.Key].ToString();
                    if (strCode.IndexOf(strKey) == 0)
                    {
                        al.Add(dr1);
                        // For slot 3 only the first matching row is returned.
                        if (caliberKeyIndex == 3)//三维的数据上找,只找一个即可
                            return al;
                    }
                }
            }
            else
            {
                foreach (DataRow dr1 in rows)
                {
                    string strKey = dr1[arc.Key].ToString();
                    // Archives without a sort hierarchy need an exact code match.
                    if (strCode == strKey)
                    {
                        al.Add(dr1);
                        if (caliberKeyIndex == 3)//三维的数据上找,只找一个即可
                            return al;
                    }
                }
            }


            return al;
        }

        /// <summary>
        /// Adds one row per ItemGroup node that has no IsSum attribute, setting direction, position
        /// (the Pos text) and group name. Item, Target, TargetColumn, Period and Archive children
        /// then fill their columns. Every Archive key must be one of the form's caliber keys, since
        /// its order picks the cCaliberCode column.
        /// </summary>
        private void AnalysisCellNote(ArrayList noteDocs, short iDirection, Hashtable htKeyOrders, CoordinateConstituteTable dtConstitute)
        {
            foreach (System.Xml.XmlDocument doc in noteDocs)
            {
                System.Xml.XmlNodeList nodes = doc.DocumentElement.SelectNodes("ItemGroup");
                foreach (System.Xml.XmlNode node in nodes)//这里均为合法格
                {
                    if (node.Attributes["IsSum"] != null) continue;
                    DataRow dr = dtConstitute.NewRow();
                    dtConstitute.Rows.Add(dr);

                    // Pos must be an integer; Period Type and Value must fit in Int16.
                    int iPos = Convert.ToInt32(node.SelectSingleNode("Pos").InnerText);

                    dr["iDirection"] = iDirection;
                    dr["iPosition"] = iPos;
                    string strGroupName = node.Attributes["Name"].Value;
                    dr["cItemGroup"] = strGroupName;
                    string strArchiveKey = "";
                    string strOrder = "";
                    foreach (System.Xml.XmlNode child in node.ChildNodes)
                    {
                        switch (child.Name)
                        {
                            case "Item":
                                dr["cItemCode"] = child.Attributes["Code"].Value;
                                break;
                            case "Target":
                                dr["cTargetCode"] = child.Attributes["Code"].Value;
                                break;
                            case "TargetColumn":
                                dr["cColumnCode"] = child.Attributes["Code"].Value;
                                break;
                            case "Period":
                                dr["iPeriodType"] = Convert.ToInt16(child.Attributes["Type"].Value);
                                dr["iPeriod"] = Convert.ToInt16(child.Attributes["Value"].Value);
                                break;
                            case "Archive":
                                strArchiveKey = child.Attributes["Key"].Value;
                                strOrder = htKeyOrders[strArchiveKey].ToString();
                                dr["cCaliberCode" + strOrder] = child.Attributes["Code"].Value;
                                break;
                            default:
                                break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Changes the constitutes in place, so the cached FormConstituteData and its caliber table
        /// carry the group organ code.
        /// </summary>
        private void GroupReplaceOrgan(FormConstituteCollection data, string groupOrganCode)
        {
            foreach(FormConstitute d in data)
            {
                d.Calibers[0].CaliberCode = groupOrganCode;
            }
        }

    }

    /// <summary>
    /// Bundles the group form, its constitutes and their caliber table, and is cached in
    /// LocalConstituteToGroup per item, target and local organ.
    /// </summary>
    class FormConstituteData
    {
        private Form form;
        FormConstituteCollection constitutes;
        DataTable caliberData;
        public FormConstituteData(Form from, FormConstituteCollection constitutes, DataTable caliberData)
        {
            this.form = from;
            this.constitutes = constitutes;
            this.caliberData = caliberData;
        }

        public Form FormData
        {
            get { return form; }
        }

        public FormConstituteCollection Constitutes
        {
            get { return constitutes; }
        }

        public DataTable CaliberData
        {
            get { return caliberData; }
            set { caliberData = value; }
        }
    }

}
