/*
 * Builds the budget fact-fetch structures for form and organ pairs, gives each one its execution
 * formula, and pulls actual figures from the control fact data. Both GetFactFetchStructures
 * overloads ask FormOrganAccess for form/organ pairs and call BG_GetFactFetchStructure once per
 * pair. They map the rows through BindFactFetchStructure, drop repeated PKIDs, and hand the set to
 * FiltrateFactFetchStructures, which matches each structure against the FactFormula definitions
 * one caliber level at a time. Each public method works through the Transaction inherited from
 * AccessBase, opening it on entry and closing it in a finally block. Only FetchFromCtrlFact also
 * begins, commits or rolls back a database transaction, and ReleaseSqlServerMemory briefly lowers
 * and then restores the server memory cap.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Utility;

namespace SELSARO.U8.Budget.Access {

    /// <summary>
    /// 实现描述：远程接口，提取数取值函数实现框接口定义
    /// </summary>
    public class FactFetchAccess : AccessBase {
        #region 构造函数

        /// <summary>
        /// The login and transaction wrapper go to AccessBase, and every method here uses them. The
        /// helper access objects created below get the same login and transaction.
        /// </summary>
        public FactFetchAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans) {
        }
        #endregion 构造函数

        #region 私有方法

        /// <summary>
        /// Maps one row of BG_GetFactFetchStructure to a structure. A NULL text column becomes an
        /// empty string through DBNull.ToString(). Expr is filled here, but
        /// FiltrateFactFetchStructures later overwrites it with the matched formula's expression.
        /// </summary>
        private FactFetchStructure BindFactFetchStructure(SqlDataReader dr) {
            FactFetchStructure objInfo = new FactFetchStructure();

            objInfo.ItemCode = dr["cItemCode"].ToString();
            objInfo.TargetCode = dr["cTargetCode"].ToString();
            objInfo.CaliberKey1 = dr["cCaliberKey1"].ToString();
            objInfo.CaliberCode1 = dr["cCaliberCode1"].ToString();
            objInfo.CaliberKey2 = dr["cCaliberKey2"].ToString();
            objInfo.CaliberCode2 = dr["cCaliberCode2"].ToString();
            objInfo.CaliberKey3 = dr["cCaliberKey3"].ToString();
            objInfo.CaliberCode3 = dr["cCaliberCode3"].ToString();
            // iPeriodType is read as a 16-bit integer before it is turned into the enum, so the
            // column must hold a non-null value in that range.
            objInfo.PeriodType = BGEnum.ToPeriodType(Convert.ToInt16(dr["iPeriodType"]));
            objInfo.Expr = dr["cExpr"].ToString();

            return objInfo;
        }

        #endregion 私有方法

        //基本的服务定义

        #region 提取指标及其对应的整套表明细公式结构

        /// <summary>
        /// 获得提取指标及其对应的整套表明细公式结构
        /// </summary>
        /// <returns>预算提取指标表明细公式结构集合</returns>
        public FactFetchStructureCollection GetFactFetchStructures() {
            // Collects structures from every form/organ pair. Contains on PKID keeps the first row
            // when two pairs yield the same structure.
            FactFetchStructureCollection objs = new FactFetchStructureCollection();

            // Open is paired with Close in the finally block, so the connection is released on
            // success and on error.
            this.Transaction.Open();
            try {
                //查找所有口径组的归集规则
                //从口径归集规则表中获得应该执行的以何方式进行数据的归集
                //前六个字段表示的是查找获得的记录的有关口径组并非真正的口径
                //它们是由于组合查询产生的影响。
                //最后应该只返回(ItemCode,TargetCode,CaliberClass,CaliberCode)
                FormOrganCollection objFormOrgans = new FormOrganAccess(
                        this.GetLoginData(), this.Transaction).GetFormOrgansForFactFetch(new ItemCollection());

                // An empty ItemCollection is passed, so the form/organ list is not narrowed by
                // items.
                foreach (FormOrgan objFormOrgan in objFormOrgans) {
                    //根据所定义的口径组合替换某一算式中的口径（并进行组合扩展）
                    SqlCommand cmd1 = this.Transaction.NewCommand(SqlCommandTimeOut.BudgetExecute);
                    cmd1.CommandText = "BG_GetFactFetchStructure";
                    cmd1.CommandType = CommandType.StoredProcedure;
                    cmd1.Parameters.Add("@formCode", SqlDbType.NVarChar, 10);
                    cmd1.Parameters.Add("@organCode", SqlDbType.NVarChar, 20);
                    cmd1.Parameters["@formCode"].Value = objFormOrgan.FormCode;
                    cmd1.Parameters["@organCode"].Value = objFormOrgan.OrganCode;
                    // The reader must be closed before the next pair's command runs on the same
                    // connection.
                    SqlDataReader dr = cmd1.ExecuteReader();
                    while (dr.Read()) {
                        FactFetchStructure objInfo = BindFactFetchStructure(dr);
                        // Duplicates are removed by PKID here. Structures with different PKIDs but
                        // the same item, target and calibers are merged later by the caliber key
                        // in FiltrateFactFetchStructures.
                        if (objs.Contains(objInfo.PKID) == false) objs.Add(objInfo);
                    }
                    dr.Close();
                }

                // The result goes through the formula matching while the transaction is still
                // open, because FactFormulaAccess uses the same transaction.
                return FiltrateFactFetchStructures(objs);
            } catch (Exception ex) {
                throw ex;
            } finally {
                this.Transaction.Close();
            }
        }

        #endregion 

        #region 提取指标及其对应的局部明细公式结构

        /// <summary>
        /// 获得提取指标及其对应的量表明细公式结构
        /// </summary>
        /// <param name="items">在报表中所使用的项目集合</param>
        /// <param name="organCode">机构过滤条件</param>
        /// <returns>预算提取指标表明细公式结构集合</returns>
        public FactFetchStructureCollection GetFactFetchStructures(ItemCollection items, string organCode) {
            //如果该Item不在，而OrganCode对应的提取数据结构必须全部的刷新
            if (organCode.Length == 0 && (items == null || items.Count == 0))
                return this.GetFactFetchStructures();

            // This point is reached only when an organ prefix or items are given. With both empty,
            // the call returns the full set from the parameterless overload. organCode must not be
            // null, because its Length is read first.
            FactFetchStructureCollection objs = new FactFetchStructureCollection();

            this.Transaction.Open();
            try {
                //查找所有口径组的归集规则
                //从口径归集规则表中获得应该执行的以何方式进行数据的归集
                //前六个字段表示的是查找获得的记录的有关口径组并非真正的口径
                //它们是由于组合查询产生的影响。
                //最后应该只返回(ItemCode,TargetCode,CaliberClass,CaliberCode)
                FormOrganCollection objFormOrgans = new FormOrganAccess(
                        this.GetLoginData(), this.Transaction).GetFormOrgansForFactFetch(items);

                // Pairs are kept only when their OrganCode starts with organCode. For example,
                // "01" keeps "0102" and skips "0201". An empty organCode gives an IndexOf of 0, so
                // it keeps every pair.
                foreach (FormOrgan objFormOrgan in objFormOrgans) {
                    //假如当前的口径与输入的OrganCode不相符则直接跳过
                    if (objFormOrgan.OrganCode.IndexOf(organCode) != 0)
                        continue;
                    //根据所定义的口径组合替换某一算式中的口径（并进行组合扩展）
                    SqlCommand cmd1 = this.Transaction.NewCommand(SqlCommandTimeOut.BudgetExecute);
                    cmd1.CommandText = "BG_GetFactFetchStructure";
                    cmd1.CommandType = CommandType.StoredProcedure;
                    cmd1.Parameters.Add("@formCode", SqlDbType.NVarChar, 10);
                    cmd1.Parameters.Add("@organCode", SqlDbType.NVarChar, 20);
                    cmd1.Parameters["@formCode"].Value = objFormOrgan.FormCode;
                    cmd1.Parameters["@organCode"].Value = objFormOrgan.OrganCode;
                    SqlDataReader dr = cmd1.ExecuteReader();
                    while (dr.Read()) {
                        // The same prefix test is applied to CaliberCode1, so the first caliber
                        // carries the organ code for each row.
                        FactFetchStructure objInfo = BindFactFetchStructure(dr);

                        //激活用来过滤机构的口径
                        if (objInfo.CaliberCode1.IndexOf(organCode) != 0)
                            continue;

                        // This uses the same first-wins PKID check as the full overload.
                        if (objs.Contains(objInfo.PKID) == false) objs.Add(objInfo);
                    }
                    dr.Close();
                }

                // The filtered set is matched against the formulas in the same way as the full
                // overload.
                return this.FiltrateFactFetchStructures(objs);
            } catch (Exception ex) {
                throw ex;
            } finally {
                this.Transaction.Close();
            }
        }
        #endregion 

        #region 从中间库中提取数据

        /// <summary>
        /// 从中间库中提取数据
        /// </summary>
        /// <param name="beginPeriod">开始期间</param>
        /// <param name="endPeriod">结束期间</param>
        /// <returns>提取记录数</returns>
        public long FetchFromCtrlFact(int beginPeriod, int endPeriod) {
            // formCode is declared outside the try block so the catch block can log the form being
            // processed when the failure happened. It stays empty if the failure comes before the
            // loop.
            string formCode = "";
            try {

                // Open comes before Begin, so every per-form fetch below commits or rolls back as
                // one unit.
                this.Transaction.Open();
                this.Transaction.Begin();

                long recordCount = 0;

                //将所有表作为存储过程的参数
                SqlCommand cmd = this.Transaction.NewCommand(SqlCommandTimeOut.BudgetExecute);
                // This selects each form that has an input row whose item and target group, joined
                // with '#', appear in BG_CtrlRulesMaster.
                cmd.CommandText = "select distinct cFormCode from bg_formitemTargetGroup\nwhere cITemCode + '#' + cTargetGroup  in (select cITemCode + '#' + cTargetGroup from BG_CtrlRulesMaster) and bInput = 1";
                SqlDataReader dr = cmd.ExecuteReader();

                ArrayList forms = new ArrayList();
                while (dr.Read())
                    forms.Add(dr[0].ToString());
                // The form codes are buffered and the reader is closed before the same command is
                // reused for the stored procedure.
                dr.Close();

                // Parameters are added only after the select has run, so they do not affect the
                // first query.
                cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 10);
                cmd.Parameters.Add("@beginPeriod", SqlDbType.Int);
                cmd.Parameters.Add("@endPeriod", SqlDbType.Int);

                // The same command object is switched to the stored procedure. Its parameter
                // values are reset on each pass of the loop.
                cmd.CommandText = "[BG_FetchFromCtrlFactDatas]";
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (string formItem in forms) {
                    formCode = formItem;
                    cmd.Parameters["@formCode"].Value = formItem;
                    cmd.Parameters["@beginPeriod"].Value = beginPeriod;
                    cmd.Parameters["@endPeriod"].Value = endPeriod;
                    // The scalar from each form is added to the running total. For example, forms
                    // returning 10 and 5 give 15.
                    recordCount = recordCount + Convert.ToInt64(cmd.ExecuteScalar());
                }

                // The commit runs only after every form has succeeded, so a failure in any form
                // undoes all of them.
                this.Transaction.Commit();
                return recordCount;
            } catch (Exception ex) {
                // The form code is logged before the rollback, and then the exception is raised
                // again for the caller.
                LogFile.WriteLog("出错的预算表:" + formCode);
                this.Transaction.RollBack();
                throw ex;
            } finally {
                this.Transaction.Close();
            }
        }

        #endregion 从中间库中提取数据

        /// <summary>
        /// Forces SQL Server to shrink its memory use by dropping the max server memory setting and
        /// then putting back its earlier value. It runs without a database transaction.
        /// </summary>
        public void ReleaseSqlServerMemory() {
            try {
                this.Transaction.Open();
                SqlCommand cmd = this.Transaction.NewCommand();
                // sp_configure shows 'max server memory' only when advanced options are on. This
                // setting stays at 1 afterwards.
                cmd.CommandText = "sp_configure 'show advanced options', 1\nRECONFIGURE";
                cmd.ExecuteNonQuery();

                // config_value is read from the last row returned. This is the configured cap,
                // which is in megabytes for this option.
                cmd.CommandText = "sp_configure 'max server memory'";
                SqlDataReader dr = cmd.ExecuteReader();
                string memory = "";
                while (dr.Read())
                    memory = dr["config_value"].ToString();
                dr.Close();

                // The cap is set to 512 MB and applied with RECONFIGURE so that the server gives
                // up memory above that limit.
                cmd.CommandText = "sp_configure 'max server memory', 512\nRECONFIGURE";
                cmd.ExecuteNonQuery();

                // The value read earlier is passed back as a parameter, so the cap returns to what
                // it was before this call.
                cmd.CommandText = "sp_configure 'max server memory', @memory\nRECONFIGURE";
                cmd.Parameters.AddWithValue("@memory", memory);
                cmd.ExecuteNonQuery();
            } finally {
                this.Transaction.Close();
            }
        }

        #region 私用函数

        /// <summary>
        /// Gives each structure the single formula that fits its three calibers and drops
        /// structures whose item, target and caliber key matches one already kept. It throws when a
        /// level has no match, or when more than one formula remains after the third level.
        /// </summary>
        private FactFetchStructureCollection FiltrateFactFetchStructures(FactFetchStructureCollection objs) {
            Hashtable hash = new Hashtable();
            //定义处理后的结果
            FactFetchStructureCollection objsResult = new FactFetchStructureCollection();

            //加载所有的执行数公式定义；该定义为包含多个口径组合的计算公式
            FactFormulaCollection objsAllFormulas =
                new FactFormulaAccess(this.GetLoginData(), this.Transaction).GetFactFormulas();

            // The key joins item, target and the three caliber key/code pairs with '#'. The first
            // structure seen for a key wins.
            foreach (FactFetchStructure objInfo in objs) {
                if (hash.Contains(objInfo.ItemCode + "#"
                    + objInfo.TargetCode + "#"
                    + objInfo.CaliberKey1 + "#"
                    + objInfo.CaliberCode1 + "#"
                    + objInfo.CaliberKey2 + "#"
                    + objInfo.CaliberCode2 + "#"
                    + objInfo.CaliberKey3 + "#"
                    + objInfo.CaliberCode3) == false) {
                    //获得符合的第一组口径定义项目
                    ArrayList chaoses0 = new ArrayList();
                    // Level one first looks for an exact match on item, target, CaliberKey1 and
                    // CaliberCode1, checked against the full formula list.
                    foreach (FactFormula objFormula in objsAllFormulas) {
                        if (objInfo.ItemCode == objFormula.ItemCode
                            && objInfo.TargetCode == objFormula.TargetCode) {
                            if (objInfo.CaliberKey1 == objFormula.CaliberKey1) {
                                if (objInfo.CaliberCode1 == objFormula.CaliberCode1) {
                                    chaoses0.Add(objFormula);
                                }
                            }
                        }
                    }

                    //检查点
                    if (chaoses0.Count <= 0) {
                        // If there is no exact match, a formula whose CaliberCode1 is a prefix of
                        // the structure's code is accepted instead. For example, structure
                        // "010203" matches formulas "01" and "0102". A formula with an empty code
                        // matches every structure in this fallback.
                        foreach (FactFormula objFormula in objsAllFormulas) {
                            if (objInfo.ItemCode == objFormula.ItemCode
                                && objInfo.TargetCode == objFormula.TargetCode) {
                                if (objInfo.CaliberKey1 == objFormula.CaliberKey1) {
                                    //查询非全路径选择
                                    if (objInfo.CaliberCode1.IndexOf(objFormula.CaliberCode1) == 0) {
                                        chaoses0.Add(objFormula);
                                    }
                                }
                            }
                        }

                        //继续对取出的对象进行重复过滤
                        for (int i = chaoses0.Count - 1; i >= 0; i--) {
                            // Index i is walked backwards so that RemoveAt does not shift entries
                            // still to be checked.
                            bool repeated = false;
                            int j = 0;
                            while (j < chaoses0.Count) {
                                string CaliberCode_i = ((FactFormula)chaoses0[i]).CaliberCode1;
                                string CaliberCode_j = ((FactFormula)chaoses0[j]).CaliberCode1;
                                //重复性检查
                                if (CaliberCode_j.IndexOf(CaliberCode_i) == 0 && CaliberCode_i != CaliberCode_j) {
                                    // Candidate i is dropped when some other candidate's code
                                    // starts with it but is longer. From "01" and "0102", only
                                    // "0102" survives, and an empty code is dropped whenever a
                                    // longer code matched. Two identical codes both survive.
                                    repeated = true;
                                    break;
                                }
                                j = j + 1;
                            }
                            if (repeated) {
                                chaoses0.RemoveAt(i);
                                continue;
                            }
                        }

                    }

                    //检查点
                    if (chaoses0.Count <= 0)
                        throw new Exception("获得执行数公式构成出错！(错误发生在对执行数公式第一口径的过滤操作中)\n"
                            + "可能是预算项目" + objInfo.ItemCode + "的执行数公式与预算表的结构不相符。");

                    //获得符合的第二组口径定义项目
                    ArrayList chaoses1 = new ArrayList();
                    // Level two searches only the level-one survivors, this time on CaliberKey2
                    // and CaliberCode2.
                    foreach (FactFormula objFormula in chaoses0) {
                        if (objInfo.ItemCode == objFormula.ItemCode
                            && objInfo.TargetCode == objFormula.TargetCode) {
                            if (objInfo.CaliberKey2 == objFormula.CaliberKey2) {
                                if (objInfo.CaliberCode2 == objFormula.CaliberCode2) {
                                    chaoses1.Add(objFormula);
                                }
                            }
                        }
                    }

                    //检查点
                    if (chaoses1.Count <= 0) {
                        // The same prefix fallback and most-specific pruning are applied to the
                        // second caliber.
                        foreach (FactFormula objFormula in chaoses0) {
                            if (objInfo.ItemCode == objFormula.ItemCode
                                && objInfo.TargetCode == objFormula.TargetCode) {
                                if (objInfo.CaliberKey2 == objFormula.CaliberKey2) {
                                    //查询非全路径选择
                                    if (objInfo.CaliberCode2.IndexOf(objFormula.CaliberCode2) == 0) {
                                        chaoses1.Add(objFormula);
                                    }
                                }
                            }
                        }

                        //继续对取出的对象进行重复过滤
                        for (int i = chaoses1.Count - 1; i >= 0; i--) {
                            // This is the same backward pruning as level one, applied to
                            // CaliberCode2.
                            bool repeated = false;
                            int j = 0;
                            while (j < chaoses1.Count) {
                                string CaliberCode_i = ((FactFormula)chaoses1[i]).CaliberCode2;
                                string CaliberCode_j = ((FactFormula)chaoses1[j]).CaliberCode2;
                                //重复性检查
                                if (CaliberCode_j.IndexOf(CaliberCode_i) == 0 && CaliberCode_i != CaliberCode_j) {
                                    repeated = true;
                                    break;
                                }
                                j = j + 1;
                            }
                            if (repeated) {
                                chaoses1.RemoveAt(i);
                                continue;
                            }
                        }

                    }

                    //检查点
                    if (chaoses1.Count <= 0)
                        throw new Exception("获得执行数公式构成出错！(错误发生在对执行数公式第二口径的过滤操作中)\n"
                            + "可能是预算项目" + objInfo.ItemCode + "的执行数公式与预算表的结构不相符。");

                    //获得符合的第三组口径定义项目
                    ArrayList chaoses2 = new ArrayList();
                    // Level three narrows the level-two survivors by CaliberKey3 and CaliberCode3.
                    foreach (FactFormula objFormula in chaoses1) {
                        if (objInfo.ItemCode == objFormula.ItemCode
                            && objInfo.TargetCode == objFormula.TargetCode) {
                            if (objInfo.CaliberKey3 == objFormula.CaliberKey3) {
                                if (objInfo.CaliberCode3 == objFormula.CaliberCode3) {
                                    chaoses2.Add(objFormula);
                                }
                            }
                        }
                    }

                    //检查点
                    if (chaoses2.Count <= 0) {
                        // This is the third-caliber prefix fallback. Its pruning leaves more than
                        // one formula only when identical codes or unrelated codes remain, which
                        // triggers the duplicate-definition error below.
                        foreach (FactFormula objFormula in chaoses1) {
                            if (objInfo.ItemCode == objFormula.ItemCode
                                && objInfo.TargetCode == objFormula.TargetCode) {
                                if (objInfo.CaliberKey3 == objFormula.CaliberKey3) {
                                    //查询非全路径选择
                                    if (objInfo.CaliberCode3.IndexOf(objFormula.CaliberCode3) == 0) {
                                        chaoses2.Add(objFormula);
                                    }
                                }
                            }
                        }

                        //继续对取出的对象进行重复过滤
                        for (int i = chaoses2.Count - 1; i >= 0; i--) {
                            // This is the same backward pruning, applied to CaliberCode3.
                            bool repeated = false;
                            int j = 0;
                            while (j < chaoses2.Count) {
                                string CaliberCode_i = ((FactFormula)chaoses2[i]).CaliberCode3;
                                string CaliberCode_j = ((FactFormula)chaoses2[j]).CaliberCode3;
                                //重复性检查
                                if (CaliberCode_j.IndexOf(CaliberCode_i) == 0 && CaliberCode_i != CaliberCode_j) {
                                    repeated = true;
                                    break;
                                }
                                j = j + 1;
                            }
                            if (repeated) {
                                chaoses2.RemoveAt(i);
                                continue;
                            }
                        }

                    }

                    //检查点
                    if (chaoses2.Count <= 0)
                        throw new Exception("获得执行数公式构成出错！(错误发生在对执行数公式第三口径的过滤操作中)");

                    //检查点
                    if (chaoses2.Count > 1)
                        throw new Exception("获得执行数公式构成出错！(执行数公式相同项目和指标的口径明细定义重复)");

                    // Exactly one formula remains at this point, and its expression replaces the
                    // Expr read from the database.
                    objInfo.Expr = ((FactFormula)chaoses2[0]).Expr;

                    string key = objInfo.ItemCode + "#"
                    + objInfo.TargetCode + "#"
                    + objInfo.CaliberKey1 + "#"
                    + objInfo.CaliberCode1 + "#"
                    + objInfo.CaliberKey2 + "#"
                    + objInfo.CaliberCode2 + "#"
                    + objInfo.CaliberKey3 + "#"
                    + objInfo.CaliberCode3;
                    // The key is recorded so that later structures with the same item, target and
                    // calibers are skipped.
                    hash.Add(key, objInfo);
                    objsResult.Add(objInfo);
                }

            }

            return objsResult;
        }

        #endregion

    }
}
