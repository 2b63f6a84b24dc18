/*
 * Saves a control rule with its detail lines, its control fact-data rows and its subject mappings
 * for each account, and reads a rule back for editing. Update runs the save inside one
 * serializable transaction. It refuses started rules and unknown items and checks the master
 * against the stored copy. It then replaces master and details and calls SaveCtrlFactDatas, which
 * regenerates or reshapes the fact rows when caliber keys or the smallest period change. Last, it
 * checks and rewrites each account's subject mappings against the archive items read through that
 * account's connection string. Helpers report problems either by throwing or by returning a
 * message string, and Update rolls back and hands such a message on as its own return value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 控制规则新增相关处理类
    /// </summary>
    public class ControlRuleAddAccess : AccessBase
    {	
		/// <summary>
		/// Cache for GetAuxillaryCaliberType, keyed "accountID#caliberType" and holding the
		/// CtrlContradistinguish_Master row found for that pair. Update clears it at the start of
		/// each subject-mapping packet, so cached entries live only while one packet is being
		/// checked.
		/// </summary>
		private System.Collections.Hashtable hsahTypeAuxillaryCalibers =new System.Collections.Hashtable();
        /// <summary>
        /// 对象构造函数
        /// </summary>
        /// <param name="objLogin"></param>
        /// <param name="objTrans"></param>
        public ControlRuleAddAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base( objLogin,objTrans)
        {
        }

        #region 保存控制规则新增时的相关处理

        /// <summary>
        /// 验证数据的正确性
        /// </summary>
        /// <param name="objCtrlRulesMaster"></param>
        /// <returns></returns>
        private bool ValidityData(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster)
        {
            // The incoming rule is wrapped in a one-element collection so that the loop below can
            // test it against LastCollection, which holds the stored rules it must be compared
            // with.
            SELSARO.U8.Budget.BO.CtrlRulesMasterCollection insertCollection = new SELSARO.U8.Budget.BO.CtrlRulesMasterCollection();
            SELSARO.U8.Budget.BO.CtrlRulesMasterCollection LastCollection = new SELSARO.U8.Budget.BO.CtrlRulesMasterCollection();
            insertCollection.Add(objCtrlRulesMaster);

            SELSARO.U8.Budget.BO.CtrlRulesMaster objtemp;
            SELSARO.U8.Budget.BO.CtrlRulesMaster objLast;
            // With the single rule added above, only the stored master for the same ItemCode and
            // TargetGroup is fetched. A null result leaves LastCollection empty, so the rule is
            // then treated as having no stored counterpart.
            if (insertCollection.Count == 1)
            {
                foreach (SELSARO.U8.Budget.BO.CtrlRulesMaster obj in insertCollection)
                {
                    SELSARO.U8.Budget.BO.CtrlRulesMaster objDelete = new SELSARO.U8.Budget.Access.CtrlRulesMasterAccess(base.GetLoginData(), base.Transaction).GetCtrlRulesMaster(obj.ItemCode, obj.TargetGroup);
                    if (objDelete != null)
                        LastCollection.Add(objDelete);
                }
            }
            else
            {
                LastCollection = new SELSARO.U8.Budget.Access.CtrlRulesMasterAccess(base.GetLoginData(), base.Transaction).GetCtrlRulesMasters();
            }

            // Both lookups use the key ItemCode + "#" + TargetGroup, which is the key
            // LastCollection is searched by, so a rule for item "I01" and group "G01" is looked up
            // as "I01#G01".
            foreach (SELSARO.U8.Budget.BO.CtrlRulesMaster obj in insertCollection)
            {
                objtemp = obj;
                // An empty stamp marks the rule as new. If a stored rule with the same key already
                // exists, the save is refused with the "System.Err.Insert" application error.
                if (objtemp.Stamp.ToString() == "")
                {
                    if (LastCollection.Contains(objtemp.ItemCode + "#" + objtemp.TargetGroup))
                    {
                        throw new SELSARO.U8.Budget.SystemFramework.AppException("System.Err.Insert");
                    }
                }
                else
                {
                    // A non-empty stamp marks an edit of an existing rule. The stored stamp must
                    // equal the incoming one, otherwise "System.Err.Update" is thrown, so a rule
                    // whose stored copy has a different stamp from the one the caller read is not
                    // overwritten.
                    if (LastCollection.Contains(objtemp.ItemCode + "#" + objtemp.TargetGroup))
                    {
                        objLast = LastCollection[objtemp.ItemCode + "#" + objtemp.TargetGroup];

                        if (objtemp.Stamp != objLast.Stamp)
                        {
                            throw new SELSARO.U8.Budget.SystemFramework.AppException("System.Err.Update");
                        }
                    }
                    else
                    {
                        // The caller sent a stamp, but no stored rule exists for the key, so the
                        // stamp is blanked and the rule is handled like a new one from here on.
                        objtemp.Stamp = "";
                    }
                }
            }
            // Problems are reported only by the exceptions above, so callers use this method for
            // its throws and its stamp reset rather than its return value.
            return true;
        }

        /// <summary>
        /// 是否已经存在该种控制规则
        /// </summary>
        /// <param name="cItemCode"></param>
        /// <param name="cTargetGroup"></param>
        /// <returns></returns>
        public string Contains(string cItemCode, string cTargetGroup)
        {
            // The lookup result is returned as text, which callers compare as a string.
            return new CtrlRulesMasterAccess(base.GetLoginData() , base.Transaction).Contains(cItemCode, cTargetGroup).ToString();
        }

        /// <summary>
        /// 获取控制参数明细中期间的最小值
        /// </summary>
        /// <param name="objCtrlRulesDetailCollection"></param>
        /// <returns></returns>
        public string GetSmallerPeriod(SELSARO.U8.Budget.BO.CtrlRulesDetailCollection objCtrlRulesDetailCollection)
        {
            // 1000 works as a "nothing found" sentinel: any detail with a smaller period replaces
            // it. For periods 3, 1 and 2 the loop ends at 1 and returns "1".
            int iTempPeriod = 1000;
            foreach (CtrlRulesDetail obj in objCtrlRulesDetailCollection)
            {
                if (iTempPeriod > obj.Period)
                {
                    iTempPeriod = obj.Period;
                }
            }
            // The sentinel still standing means the collection was empty, or every period was 1000
            // or more, and both cases raise the same error. Update calls this after writing
            // details, so the throw rolls the whole save back.
            if (iTempPeriod == 1000)
            {
                throw (new Exception("控制参数明细项不能为空！"));
            }
            else
            {
                return(iTempPeriod.ToString());
            }
        }

        /// <summary>
        /// 保存控制规则
        /// </summary>
        /// <param name="objCtrlRulePara">控制规则对象</param>
        /// <param name="objSubjectContradistinguishPacketCollection">科目对照对象</param>
        /// <param name="bCancelThirdRule">是否取消科目对照三条规则中的第三条规则</param>
        /// <returns>返回结果</returns>
        public string Update(SELSARO.U8.Budget.BO.CtrlRulePara objCtrlRulePara,
            SELSARO.U8.Budget.BO.SubjectContradistinguishPacketCollection objSubjectContradistinguishPacketCollection, bool bCancelThirdRule)
        {
            // The master row is built from the parameter object field by field. Its ID is not
            // copied, so the ID used for the detail lines is read back after the master is
            // written.
            SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster = new SELSARO.U8.Budget.BO.CtrlRulesMaster();
            objCtrlRulesMaster.ItemCode = objCtrlRulePara.ItemCode;
            objCtrlRulesMaster.TargetGroup = objCtrlRulePara.TargetGroup;
            objCtrlRulesMaster.AverageFunction = objCtrlRulePara.AverageFunction;
            objCtrlRulesMaster.CaliberKey1 = objCtrlRulePara.CaliberKey1;
            objCtrlRulesMaster.CaliberKey2 = objCtrlRulePara.CaliberKey2;
            objCtrlRulesMaster.CaliberKey3 = objCtrlRulePara.CaliberKey3;
            objCtrlRulesMaster.StartCtrl = objCtrlRulePara.StartCtrl;
            objCtrlRulesMaster.Stamp = objCtrlRulePara.Stamp;
            
            // Single-element collection in the form CtrlRulesMasterAccess.Update takes it.
            SELSARO.U8.Budget.BO.CtrlRulesMasterCollection collcCtrlRulesMaster = new CtrlRulesMasterCollection();
            collcCtrlRulesMaster.Add(objCtrlRulesMaster);
            // Everything from here to Commit or RollBack happens in one serializable transaction.
            // Each early return rolls back explicitly, and the finally block closes the
            // transaction on every path.
            base.Transaction.Open();
            base.Transaction.Begin(IsolationLevel.Serializable);
            try
            {

                // IsCtrlRuleStart answers with a string, and only the exact text "true" blocks the
                // edit.
                if (new ControlRuleAccess(base.GetLoginData(), base.Transaction).IsCtrlRuleStart(objCtrlRulesMaster.ItemCode, objCtrlRulesMaster.TargetGroup) == "true")
                {
                    base.Transaction.RollBack();
                    return "该项目对应的控制规则已经启动，您无法修改该条控制规则！";
                }

                //判断预算项目是否存在
                SELSARO.U8.Budget.BO.Item objItem = new ItemAccess(base.GetLoginData(), base.Transaction).GetItem(objCtrlRulesMaster.ItemCode);
                if (objItem == null)
                {
                    base.Transaction.RollBack();
                    return "预算项目不存在，无法保存该条控制规则！";
                }

                //验证控制规则是否可以进行更新的操作
                string retStr = CheckCtrlRulesMaster(objCtrlRulesMaster);
                // CheckCtrlRulesMaster returns "true" or a message. A message is thrown so that
                // the catch block below rolls back and the caller receives it as an exception
                // rather than as a return value.
                if (retStr != "true")
                {
                    throw new System.Exception(retStr);
                }
                // Throws on a stamp conflict. It runs before the delete so that a conflicting save
                // never removes the stored master.
                ValidityData(objCtrlRulesMaster);
                // The stored master is deleted and the new one inserted, rather than updated in
                // place. The delete is passed the incoming stamp.
                new SELSARO.U8.Budget.Access.CtrlRulesMasterAccess(base.GetLoginData(), base.Transaction).Delete(objCtrlRulesMaster.ItemCode, objCtrlRulesMaster.TargetGroup, objCtrlRulesMaster.Stamp, false);

                new SELSARO.U8.Budget.Access.CtrlRulesMasterAccess(base.GetLoginData(), base.Transaction).Update(collcCtrlRulesMaster);

                // The freshly inserted master is read back to learn its ID, and every detail line
                // is tied to that ID before the details are saved.
                string cID = new CtrlRulesMasterAccess(base.GetLoginData(), base.Transaction).GetCtrlRulesMaster(objCtrlRulesMaster.ItemCode, objCtrlRulesMaster.TargetGroup).ID;
                foreach (SELSARO.U8.Budget.BO.CtrlRulesDetail obj in objCtrlRulePara.CtrlRulesDetail)
                {
                    obj.ID = cID;
                }
                new SELSARO.U8.Budget.Access.CtrlRulesDetailAccess(base.GetLoginData(), base.Transaction).Update(objCtrlRulePara.CtrlRulesDetail);
                
                //保持控制实际数
                string sSmallerPeriod = GetSmallerPeriod(objCtrlRulePara.CtrlRulesDetail);
                // The smallest period among the new detail lines drives how fact-data rows are
                // rebuilt or folded in SaveCtrlFactDatas. An empty detail list throws inside
                // GetSmallerPeriod before anything is saved.
                SaveCtrlFactDatas(objCtrlRulesMaster, sSmallerPeriod);

                //整理审核数据
                using (CtrlAuditInfoPassAccess objCtrlAuditInfoPassAccess = new CtrlAuditInfoPassAccess(GetLoginData(), Transaction))
                {
                    // The using block disposes the audit access object after Adjust has run for
                    // this item.
                    objCtrlAuditInfoPassAccess.Adjust(objCtrlRulesMaster.ItemCode);
                }

                
                // With no mapping packets, the rule save is committed as it stands. Otherwise each
                // packet replaces one account's mappings for its item and target group.
                if (objSubjectContradistinguishPacketCollection.Count > 0)
                {
                    foreach (SELSARO.U8.Budget.BO.SubjectContradistinguishPacket obj in objSubjectContradistinguishPacketCollection)
                    {
                        string cItemCode = obj.ItemCode;
                        string cCtrlAccountID = obj.AccountID;
                        //删除该账套预算项目的科目对照
                        new SELSARO.U8.Budget.Access.SubjectContradistinguish_MasterAccess(base.GetLoginData(), base.Transaction).Delete(cCtrlAccountID, cItemCode, obj.TargetGroup);
                        // Archive-key lookups are cached per packet. Clearing here means each
                        // account's packet starts by reading current mapping rows.
                        hsahTypeAuxillaryCalibers.Clear();
                        foreach (SELSARO.U8.Budget.BO.SubjectContradistinguish objSubjectContradistinguish in obj.SubjectContradistinguishCollection)
                        {
                            // CheckRelativeClass and CheckSubjectCode throw on failure, which
                            // reaches the catch block. CheckCtrlRuleConstitute instead returns
                            // text.
                            CheckRelativeClass(objSubjectContradistinguish, obj.TargetGroup);
                            CheckSubjectCode(cCtrlAccountID, objCtrlRulesMaster, objSubjectContradistinguish);
                            //判断控制规则是否符合要求
                            string s = CheckCtrlRuleConstitute(cCtrlAccountID, objSubjectContradistinguish, bCancelThirdRule);
                            // CheckCtrlRuleConstitute returns bool.ToString() for a finished
                            // check, that is "True" or "False" with a capital letter, and any
                            // other text is a ready-made error message. "False" is turned into a
                            // generic message naming the account's server and data source.
                            if (s != "True")
                            {
                                if (s == "False")
                                {
                                    SELSARO.U8.Budget.BO.CtrlAccount objCtrlAccount = new CtrlAccountAccess(GetLoginData(), Transaction).GetCtrlAccount(cCtrlAccountID);
                                    base.Transaction.RollBack();
                                    return "在" + objCtrlAccount.ServerCode + "服务器" + objCtrlAccount.DataSource + "账套中的科目对照不符合要求！";
                                }
                                else
                                {
                                    base.Transaction.RollBack();				
                                    return s;
                                }
                            }
                            
                            //保存科目对照
                            SELSARO.U8.Budget.BO.SubjectContradistinguish_Master objSubjectContradistinguish_Master = new SELSARO.U8.Budget.BO.SubjectContradistinguish_Master();
                            // The new mapping row gets an empty ID and stamp. Its caliber pairs,
                            // direction, subject and explanation come from the submitted mapping,
                            // and its target group comes from the packet.
                            objSubjectContradistinguish_Master.ID = "";
                            objSubjectContradistinguish_Master.Stamp = "";
                            objSubjectContradistinguish_Master.AccountID = cCtrlAccountID;
                            objSubjectContradistinguish_Master.CaliberType1 = objSubjectContradistinguish.CaliberType1;
                            objSubjectContradistinguish_Master.CaliberType2 = objSubjectContradistinguish.CaliberType2;
                            objSubjectContradistinguish_Master.CaliberType3 = objSubjectContradistinguish.CaliberType3;
                            objSubjectContradistinguish_Master.CaliberCode1 = objSubjectContradistinguish.CaliberCode1;
                            objSubjectContradistinguish_Master.CaliberCode2 = objSubjectContradistinguish.CaliberCode2;
                            objSubjectContradistinguish_Master.CaliberCode3 = objSubjectContradistinguish.CaliberCode3;
                            // CtrlDirection is converted with Convert.ToInt32, so a value that
                            // cannot be converted throws and rolls back the whole save.
                            objSubjectContradistinguish_Master.CtrlDirection = System.Convert.ToInt32(objSubjectContradistinguish.CtrlDirection);
                            objSubjectContradistinguish_Master.SubjectCode = objSubjectContradistinguish.SubjectCode;
                            objSubjectContradistinguish_Master.Explain = objSubjectContradistinguish.Explain;
                            objSubjectContradistinguish_Master.ItemCode = objSubjectContradistinguish.ItemCode;
                            objSubjectContradistinguish_Master.TargetGroup = obj.TargetGroup;
                            SELSARO.U8.Budget.BO.SubjectContradistinguish_MasterCollection coll_Master = new SELSARO.U8.Budget.BO.SubjectContradistinguish_MasterCollection();
                            coll_Master.Add(objSubjectContradistinguish_Master);
                            // Rows are written one at a time, each right after its own checks
                            // pass. A later failing mapping therefore relies on the rollback to
                            // undo the rows already written in this transaction.
                            new SELSARO.U8.Budget.Access.SubjectContradistinguish_MasterAccess(base.GetLoginData(), base.Transaction).Update(coll_Master);                 
                        }              
                    }
                    base.Transaction.Commit();
                    return "true";
                }
                else
                {
                    base.Transaction.Commit();
                    return "true";
                }
            }
            catch (Exception ex)
            {
                base.Transaction.RollBack();
                // A failure whose message contains the mapping table's name is reported as one
                // subject mapped to several items, with application error number 9999. Any other
                // exception is rethrown after the rollback.
                if (ex.Message.IndexOf("BG_SubjectContradistinguish_Master") >= 0)
                {
                    throw new SELSARO.U8.Budget.SystemFramework.AppException("在科目对照中，同一科目不能对照多个预算项目，请检查", 9999);
                }
                else
                {
                    throw (ex);
                }                
            }
            finally
            {
                base.Transaction.Close();
            }
        }

        /// <summary>
        /// 检查科目映射的相对分类
        /// </summary>
        /// <param name="objSubjectContradistinguish">科目映射对象</param>
        /// <param name="cTargetGroup">控制指标</param>
        public void CheckRelativeClass(SELSARO.U8.Budget.BO.SubjectContradistinguish objSubjectContradistinguish, string cTargetGroup)
        {
            // The account's server code and data source are read only to build the error message
            // below.
            string cCardNumber = "";
            string ServerCode = "";
            SELSARO.U8.Budget.BO.CtrlAccount objCtrlAccount = new CtrlAccountAccess(GetLoginData(), Transaction).GetCtrlAccount(objSubjectContradistinguish.AccountID);
            ServerCode = objCtrlAccount.ServerCode;
            cCardNumber = objCtrlAccount.DataSource;
            SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCtrlFactDatasCollection = new CtrlFactDatasAccess(GetLoginData(), Transaction).GetCtrlFactDatass(objSubjectContradistinguish.ItemCode,cTargetGroup);
            // With no fact rows stored for the item and target group, there is nothing to check
            // the mapping against, so the check passes silently.
            if (objCtrlFactDatasCollection.Count > 0)
            {
                bool bResult = false;
                // The mapping passes if at least one fact row agrees with every non-empty
                // type/code pair. A pair with an empty type or code is not checked. The continue
                // statements move to the next row as soon as one pair fails.
                foreach (SELSARO.U8.Budget.BO.CtrlFactDatas obj in objCtrlFactDatasCollection)
                {
                    if (objSubjectContradistinguish.CaliberType1 != "" && objSubjectContradistinguish.CaliberCode1 != "")
                    {
                        if (SubCheckRelativeClass(objSubjectContradistinguish.CaliberType1, objSubjectContradistinguish.CaliberCode1, obj) == false)
                        {
                            continue;
                        }
                    }
                    if (objSubjectContradistinguish.CaliberType2 != "" && objSubjectContradistinguish.CaliberCode2 != "")
                    {
                        if (SubCheckRelativeClass(objSubjectContradistinguish.CaliberType2, objSubjectContradistinguish.CaliberCode2, obj) == false)
                        {
                            continue;
                        }
                    }
                    if (objSubjectContradistinguish.CaliberType3 != "" && objSubjectContradistinguish.CaliberCode3 != "")
                    {
                        if (SubCheckRelativeClass(objSubjectContradistinguish.CaliberType3, objSubjectContradistinguish.CaliberCode3, obj) == false)
                        {
                            continue;
                        }
                    }
                    bResult = true;
                    break;
                }
                // Example: the mapping sets type "dept" with code "01", and the stored rows carry
                // dept codes "0101" and "0102" only. No row matches, so the method throws, naming
                // the mapping's ID as the row number.
                if (bResult == false)
                {
                    throw new System.Exception("在控制帐套：" + ServerCode + "-" + cCardNumber + "中的第" + objSubjectContradistinguish.ID + "行科目对照所选的控制口径明细不是相对末级！");
                }
            }
        }

        /// <summary>
        /// 验证科目是否已经存在
        /// </summary>
        /// <param name="cAccountID">账套</param>
        /// <param name="objCtrlRulesMaster">控制规则</param>
        /// <param name="objSubjectContradistinguish">科目对照</param>
        public void CheckSubjectCode(string cAccountID, SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster, SELSARO.U8.Budget.BO.SubjectContradistinguish objSubjectContradistinguish)
        {
		    // The mapping rows returned for this account and subject code are the ones the save
		    // must not clash with.
		    SELSARO.U8.Budget.BO.SubjectContradistinguish_MasterCollection coll = new SubjectContradistinguish_MasterAccess(base.GetLoginData(), base.Transaction).GetSubjectContradistinguish_MasterForSaveCheck(cAccountID,objSubjectContradistinguish.SubjectCode);
            foreach (SELSARO.U8.Budget.BO.SubjectContradistinguish_Master obj in coll)
	        {
                // A row mapped to the same item is accepted, because Update has already deleted
                // this item's mappings for the account. A row mapped to another item throws,
                // naming that item and the server code.
                if (obj.ItemCode != objCtrlRulesMaster.ItemCode)
                {
			        string serverCode = new CtrlAccountAccess(base.GetLoginData() , base.Transaction).GetCtrlAccount(cAccountID).ServerCode;
                    throw new System.Exception("在控制帐套：" + serverCode + "中的第" + objSubjectContradistinguish.ID + "行科目对照所选的科目或者其上级、下级科目已经和“" + obj.ItemCode + "”预算项目进行了对照！");
		        }
	        }	
        }

        /// <summary>
        /// SubChecked
        /// </summary>
        /// <param name="CaliberType"></param>
        /// <param name="CaliberCode"></param>
        /// <param name="objCtrlFactDatas"></param>
        /// <returns></returns>
        private bool SubCheckRelativeClass(string CaliberType, string CaliberCode, SELSARO.U8.Budget.BO.CtrlFactDatas objCtrlFactDatas)
        {
            // The row's key slots are tried in order 1, 2, 3. The first slot whose key equals
            // CaliberType decides the result by comparing its code. Example: keys
            // ("dept","proj","") with codes ("01","A","") give true for ("dept","01"), false for
            // ("dept","02") and false for ("person","01").
            if (CaliberType == objCtrlFactDatas.CaliberKey1)
            {
                if (CaliberCode == objCtrlFactDatas.CaliberCode1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (CaliberType == objCtrlFactDatas.CaliberKey2)
            {
                if (CaliberCode == objCtrlFactDatas.CaliberCode2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (CaliberType == objCtrlFactDatas.CaliberKey3)
            {
                if (CaliberCode == objCtrlFactDatas.CaliberCode3)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region 获取控制规则参数对象


        /// <summary>
        /// 获取控制规则参数对象
        /// </summary>
        /// <param name="cItemCode"></param>
        /// <param name="cTargetGroup"></param>
        /// <returns></returns>
        public SELSARO.U8.Budget.BO.CtrlRulePara GetCtrlRulePara(string cItemCode, string cTargetGroup)
        {
            // The transaction is opened for reads without Begin, and finally closes it whether the
            // read succeeds or throws.
            base.Transaction.Open();
            try
            {
                SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster = new SELSARO.U8.Budget.Access.CtrlRulesMasterAccess(base.GetLoginData(), base.Transaction).GetCtrlRulesMaster(cItemCode, cTargetGroup);
                // No stored master for the item and target group yields null rather than an empty
                // parameter object.
                if (objCtrlRulesMaster != null)
                {
                    SELSARO.U8.Budget.BO.CtrlRulePara objCtrlRulePara = new SELSARO.U8.Budget.BO.CtrlRulePara();

                    SELSARO.U8.Budget.BO.CtrlRulesDetailCollection collCtrlRulesDetail = new SELSARO.U8.Budget.Access.CtrlRulesDetailAccess(base.GetLoginData(), base.Transaction).GetCtrlRulesDetails(objCtrlRulesMaster.ID);
                    // Each detail line gets a display name: empty when it has no caliber group
                    // code, otherwise the Name of that group's master row.
                    foreach (SELSARO.U8.Budget.BO.CtrlRulesDetail obj in collCtrlRulesDetail)
                    {
                        if (obj.CtrlCaliberGroupCode == "")
                        {
                            obj.CtrlCaliberGroupName = "";
                        }
                        else
                        {
                            obj.CtrlCaliberGroupName = new SELSARO.U8.Budget.Access.CtrlRulesCaliberGroup_MasterAccess(base.GetLoginData(), base.Transaction).GetCtrlRulesCaliberGroup_Master(obj.CtrlCaliberGroupCode).Name;
                        }
                    }

                    // These caliber keys are the ones the design side shares for the item and
                    // target group. The archive catalogue is loaded only when there is at least
                    // one key.
                    System.Collections.ArrayList arr_CaliberKey = new SELSARO.U8.Budget.Access.FormAccess(base.GetLoginData(), base.Transaction).GetTheSameCaliberKey(cItemCode, cTargetGroup);
                    SELSARO.U8.Budget.BO.ArchiveCollection objAch = new ArchiveCollection();
                    SELSARO.U8.Budget.BO.ArchiveCollection AchTemp = new ArchiveCollection();

                    if (arr_CaliberKey.Count > 0)
                    {
                        CaliberArchiveAccessFactory objec = new SELSARO.U8.Budget.Access.CaliberArchiveAccessFactory(this.GetLoginData(), base.Transaction);
                        AchTemp = objec.GetArchives();
                    }
                    // Each shared key is looked up in the loaded archive collection, and the
                    // matching Archive entries are collected in objAch.
                    foreach (string caliberkey in arr_CaliberKey)
                    {
                        objAch.Add(AchTemp[caliberkey]);
                    }

                    // Three slots preset to "" so that unused design keys come back as empty
                    // strings. More than three archives in objAch would not fit these arrays.
                    string[] DesignCaliberKeyName = new string[] { "", "", "" };
                    string[] DesignCaliberKeyKey = new string[] { "", "", "" };

                    for (int i = 0; i < objAch.Count; i++)
                    {
                        DesignCaliberKeyKey[i] = ((SELSARO.U8.Budget.BO.Archive)objAch.Values[i]).Key;
                        DesignCaliberKeyName[i] = ((SELSARO.U8.Budget.BO.Archive)objAch.Values[i]).Name;

                    }
                    // Example: a single shared key fills slot 1 with that archive's Key and Name,
                    // and slots 2 and 3 stay "".
                    objCtrlRulePara.DesignCaliberKey1 = DesignCaliberKeyKey[0];
                    objCtrlRulePara.DesignCaliberKey2 = DesignCaliberKeyKey[1];
                    objCtrlRulePara.DesignCaliberKey3 = DesignCaliberKeyKey[2];
                    objCtrlRulePara.DesignCaliberKey1Name = DesignCaliberKeyName[0];
                    objCtrlRulePara.DesignCaliberKey2Name = DesignCaliberKeyName[1];
                    objCtrlRulePara.DesignCaliberKey3Name = DesignCaliberKeyName[2];
                    
                    objCtrlRulePara.ID = objCtrlRulesMaster.ID;
                    objCtrlRulePara.ItemCode = objCtrlRulesMaster.ItemCode;
                    objCtrlRulePara.AverageFunction = objCtrlRulesMaster.AverageFunction;
                    objCtrlRulePara.Stamp = objCtrlRulesMaster.Stamp;
                    objCtrlRulePara.TargetGroup = objCtrlRulesMaster.TargetGroup;
                    objCtrlRulePara.CtrlRulesDetail = collCtrlRulesDetail;
                    objCtrlRulePara.CaliberKey1 = objCtrlRulesMaster.CaliberKey1;
                    objCtrlRulePara.CaliberKey2 = objCtrlRulesMaster.CaliberKey2;
                    objCtrlRulePara.CaliberKey3 = objCtrlRulesMaster.CaliberKey3;
                    return objCtrlRulePara;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                throw (ex);
            }
            finally
            {
                base.Transaction.Close();
            }
        }


        #region 科目对照检查

        

        /// <summary>
        /// 检查科目对照规则是否符合要求
        /// </summary>
        /// <param name="cAccountID">账套</param>
        /// <param name="objSubjectContradistinguish">科目对照</param>
        /// <param name="bCancelThirdRule">是否取消科目对照三条规则中的第三条规则</param>
        /// <returns>返回结果</returns>
        public string CheckCtrlRuleConstitute(string cAccountID, SELSARO.U8.Budget.BO.SubjectContradistinguish objSubjectContradistinguish, bool bCancelThirdRule)
        {           
            try
            {
                SELSARO.U8.Budget.BO.CtrlAccount objCtrlAccount = new CtrlAccountAccess(base.GetLoginData(), base.Transaction).GetCtrlAccount(cAccountID);
                if (objCtrlAccount != null)
                {
                    // The archive adapter connects with the control account's own connection
                    // string, and GetCodeAssistant returns the archive items attached to the
                    // subject code, or null or an empty array when there are none.
                    SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8ArchiveAccess u8ArchiveAccess = new SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8ArchiveAccess(objCtrlAccount.ConnString);
                    SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8Archive[] arcs = u8ArchiveAccess.GetCodeAssistant(objSubjectContradistinguish.SubjectCode);
                    //判断控制口径类型是否都为空
                    bool bError = false;		
                    // A mapping with no caliber types starts out as passing. Both rule blocks
                    // below are then skipped and the method returns "True".
                    if (objSubjectContradistinguish.CaliberType1 == "" && objSubjectContradistinguish.CaliberType2 == "" && objSubjectContradistinguish.CaliberType3 == "")
                    {
                        bError = true;
                    }

                    string sErrorMessageHead = "(第二种对应方式出错)在" + objCtrlAccount.ServerCode + "服务器" + objCtrlAccount.DataSource + "账套的科目对照中，";
                    string sTempMessage = "";

                    // The second rule applies when at least one caliber type has no detail code.
                    // Each of the three pairs is checked by CheckSecondMethod, and the first
                    // message that is not "true" is returned as it stands.
                    if (((objSubjectContradistinguish.CaliberType1 != "" && objSubjectContradistinguish.CaliberCode1 == "") || 
                        (objSubjectContradistinguish.CaliberType2 != "" && objSubjectContradistinguish.CaliberCode2 == "") || 
                        (objSubjectContradistinguish.CaliberType3 != "" && objSubjectContradistinguish.CaliberCode3 == "")) == true)
                    {
                        if (arcs != null && arcs.Length > 0)
                        {		
                            //根据第二种方式检查
                            sTempMessage = CheckSecondMethod(cAccountID, objSubjectContradistinguish.CaliberType1, objSubjectContradistinguish.CaliberCode1, arcs, sErrorMessageHead, objSubjectContradistinguish.SubjectCode);
                            if (sTempMessage != "true")
                            {				
                                return sTempMessage;			
                            }
                            sTempMessage = CheckSecondMethod(cAccountID, objSubjectContradistinguish.CaliberType2, objSubjectContradistinguish.CaliberCode2, arcs, sErrorMessageHead, objSubjectContradistinguish.SubjectCode);
                            if (sTempMessage != "true")
                            {				
                                return sTempMessage;			
                            }
                            sTempMessage = CheckSecondMethod(cAccountID, objSubjectContradistinguish.CaliberType3, objSubjectContradistinguish.CaliberCode3, arcs, sErrorMessageHead, objSubjectContradistinguish.SubjectCode);
                            if (sTempMessage != "true")
                            {				
                                return sTempMessage;			
                            }
                            // All three pairs passed the second rule, so the mapping is accepted
                            // and the third rule is skipped.
                            bError = true;
                        }
                        else
                        {
                            // A type without code on a subject with no archive items leaves bError
                            // false. The third block's own condition is then false too, so the
                            // method ends with "False", which Update turns into its generic
                            // mapping error.
                            bError = false;
                        }
                    }
                
                    if (bError == false)
                    {
                        sErrorMessageHead = "(第三种对应方式出错)在" + objCtrlAccount.ServerCode + "服务器的" + objCtrlAccount.DataSource + "账套的科目对照中的";
                        // The third rule applies only when every non-empty caliber type also has a
                        // detail code.
                        if (!((objSubjectContradistinguish.CaliberType1 != "" && objSubjectContradistinguish.CaliberCode1 == "") || (objSubjectContradistinguish.CaliberType2 != "" && objSubjectContradistinguish.CaliberCode2 == "") || (objSubjectContradistinguish.CaliberType3 != "" && objSubjectContradistinguish.CaliberCode3 == "")))                                                          
                        {
                            // A subject without archive items passes the third rule at once,
                            // through the else branch below.
                            if (arcs != null && arcs.Length > 0)
                            {
                                string sCaliberType = null;
                                //CaliberType1
                                if (objSubjectContradistinguish.CaliberType1 != "")
                                {
                                    // The caliber type is translated to the archive key of its
                                    // mapping for this account. A missing mapping is an error
                                    // unless bCancelThirdRule is set, in which case the keyword
                                    // comparison below still runs with a null key.
                                    sCaliberType = GetAuxillaryCaliberType(cAccountID, objSubjectContradistinguish.CaliberType1);
                                    if (sCaliberType == null)
                                    {
                                        if (bCancelThirdRule == false)
                                        {
                                            return sErrorMessageHead + "科目编码为" + objSubjectContradistinguish.SubjectCode + "的科目对照在档案对照中口径类型对照不完整！";
                                        }
                                    }
                                    // ret turns false when the translated key is also one of the
                                    // subject's archive keywords. A detailed caliber type that is
                                    // also an archive item of the subject is rejected. The same
                                    // steps repeat below for types 2 and 3.
                                    bool ret = true;
                                    foreach (SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8Archive obj in arcs)
                                    {
                                        if (sCaliberType == obj.KeyWord)	
                                        {
                                            ret = false;
                                            break;
                                        }
                                    }
                                    if (ret == false)
                                    {
                                        return sErrorMessageHead + "科目编码为" + objSubjectContradistinguish.SubjectCode + "的科目对照，预算项目有控制口径，每个控制口径类型都设置了明细值；对应科目不能以控制口径类型作为辅助核算项！";
                                    }
                                }
                                //CaliberType2
                                if (objSubjectContradistinguish.CaliberType2 != "")
                                {
                                    sCaliberType = GetAuxillaryCaliberType(cAccountID, objSubjectContradistinguish.CaliberType2);
                                    if (sCaliberType == null)
                                    {
                                        if (bCancelThirdRule == false)
                                        {
                                            return sErrorMessageHead + "科目编码为" + objSubjectContradistinguish.SubjectCode + "的科目对照在档案对照中口径类型对照不完整！";
                                        }
                                    }
                                    bool ret = true;
                                    foreach (SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8Archive obj in arcs)
                                    {
                                        if (sCaliberType == obj.KeyWord)	
                                        {
                                            ret = false;
                                            break;
                                        }
                                    }
                                    if (ret == false)
                                    {
                                        return sErrorMessageHead + "科目编码为" + objSubjectContradistinguish.SubjectCode + "的科目对照，预算项目有控制口径，每个控制口径类型都设置了明细值；对应科目不能以控制口径类型作为辅助核算项！";
                                    }
                                }
                                //CaliberType3
                                if (objSubjectContradistinguish.CaliberType3 != "")
                                {
                                    sCaliberType = GetAuxillaryCaliberType(cAccountID, objSubjectContradistinguish.CaliberType3);
                                    if (sCaliberType == null)
                                    {
                                        if (bCancelThirdRule == false)
                                        {
                                            return sErrorMessageHead + "科目编码为" + objSubjectContradistinguish.SubjectCode + "的科目对照在档案对照中口径类型对照不完整！";
                                        }
                                    }
                                    bool ret = true;
                                    foreach (SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8Archive obj in arcs)
                                    {
                                        if (sCaliberType == obj.KeyWord)	
                                        {
                                            ret = false;
                                            break;
                                        }
                                    }
                                    if (ret == false)
                                    {
                                        return sErrorMessageHead + "科目编码为" + objSubjectContradistinguish.SubjectCode + "的科目对照，预算项目有控制口径，每个控制口径类型都设置了明细值；对应科目不能以控制口径类型作为辅助核算项！";
                                    }
                                }
                                bError = true;
                            }
                            else
                            {
                                bError = true;
                            }
                        }
                    }
                    // "True" or "False" from bool.ToString(); Update compares against these
                    // capitalized forms.
                    return bError.ToString();
                }
                else
                {
                    return "无法登录控制账套，科目对照中的信息有错误！";
                }
            }
            catch (System.Exception ex)
            {                
                // Any exception during the check is returned as text, not thrown. Update treats
                // such text as a message and rolls back.
                return ex.Message;
            }
        }

        /// <summary>
        /// 科目映射辅助项检查（冲混）
        /// </summary>
        /// <param name="cAccountID"></param>
        /// <param name="CaliberType"></param>
        /// <returns></returns>
        private string GetAuxillaryCaliberType(string cAccountID, string CaliberType)
        {
            try
            {
            
			    // Cache hit: the stored row's CtrlArchiveKey is returned without querying.
			    if(hsahTypeAuxillaryCalibers.Contains(cAccountID + "#" + CaliberType))
			    {
				    return ((SELSARO.U8.Budget.BO.CtrlContradistinguish_Master)hsahTypeAuxillaryCalibers[cAccountID + "#" + CaliberType]).CtrlArchiveKey;
			    }
			    else
			    {
				    SELSARO.U8.Budget.BO.CtrlContradistinguish_Master obj = new CtrlContradistinguish_MasterAccess(base.GetLoginData(), base.Transaction).GetCtrlContradistinguish_MasterBudget(cAccountID,"",CaliberType);
				    // Only found rows are cached. A missing mapping returns null each time and is
				    // queried again on the next call.
				    if(obj != null)
				    {
					    hsahTypeAuxillaryCalibers.Add(cAccountID + "#" + CaliberType, obj);
					    return obj.CtrlArchiveKey;
				    }
				    else
				    {
					    return null;
				    }
			    }
            }
            catch(System.Exception ex)
            {
                throw (ex);
            }
            
        }

        /// <summary>
        /// 第二种检查方式方式（冲混）
        /// </summary>
        /// <param name="cAccountID"></param>
        /// <param name="CaliberType"></param>
        /// <param name="CaliberCode"></param>
        /// <param name="arcs"></param>
        /// <param name="sErrorMessageHead"></param>
        /// <param name="SubjectCode"></param>
        /// <returns></returns>
        public string CheckSecondMethod(string cAccountID, string CaliberType, string CaliberCode, SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8Archive[] arcs, string sErrorMessageHead, string SubjectCode)
        {
            try
            {		
                string sCaliberType = null;
                // A type with a detail code must map to an archive key that is not among the
                // subject's archive keywords. Example: "dept" mapped to keyword "D", and the
                // subject's archives include "D", so an error is returned.
                if (CaliberType != "" && CaliberCode != "")
                {
                    sCaliberType = GetAuxillaryCaliberType(cAccountID, CaliberType);
                    if (sCaliberType == null)
                    {
                        return sErrorMessageHead + "科目编码为" + SubjectCode + "的科目对照在档案对照中口径类型对照不完整！";
                    }
                    foreach (SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8Archive obj in arcs)
                    {
                        if (sCaliberType == obj.KeyWord)	
                        {
                            return sErrorMessageHead + "科目编码为" + SubjectCode + "的科目对照，设置了明细值的控制口径类型不能作为对应科目的辅助核算项！";
                        }
                    }
                }
                // A type without a detail code must map to a key that is among the subject's
                // archive keywords. With "dept" mapped to "D", archives ("D","P") pass, while
                // archives ("P") return the subset error.
                if (CaliberType != "" && CaliberCode == "")
                {
                    sCaliberType = GetAuxillaryCaliberType(cAccountID, CaliberType);
                    if (sCaliberType == null)
                    {
                        return sErrorMessageHead + "科目编码为" + SubjectCode + "的科目对照在档案对照中口径类型对照不完整！";
                    }
                    bool bTempResult = false;
                    foreach (SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter.U8Archive obj in arcs)
                    {
                        if (sCaliberType == obj.KeyWord)	
                        {
                            bTempResult = true;
                            break;
                        }
                    }
                    if (bTempResult == false)
                    {
                        return sErrorMessageHead + "科目编码为" + SubjectCode + "的科目对照，没有设置明细值的控制口径类型必须是科目辅助核算的子集！";
                    }
                }
                // A pair with an empty type, or one passing both checks, gives "true" in lower
                // case, which is what CheckCtrlRuleConstitute tests for.
                return "true";
            }
            catch
            {
                // Any exception, for example from the mapping lookup, becomes the generic
                // mapping-check error for this subject.
                return sErrorMessageHead + "科目编码为" + SubjectCode + "的科目对照，检查科目对应方式出错！";
            }
        }
        #endregion

        #endregion

        #region 是否允许修改控制规则


        /// <summary>
        /// 是否允许修改控制规则
        /// </summary>
        /// <param name="objCtrlRulesMaster"></param>
        /// <returns></returns>
        public string CheckCtrlRulesMaster(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster)
        {
            try
            {
                // Only an already stored rule can be blocked. A new rule, for which the lookup
                // yields null, returns "true".
                SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMasterLast = new SELSARO.U8.Budget.Access.CtrlRulesMasterAccess(base.GetLoginData(), base.Transaction).GetCtrlRulesMaster(objCtrlRulesMaster.ItemCode, objCtrlRulesMaster.TargetGroup);
                string sError = "";
                if (objCtrlRulesMasterLast != null)
                {
                    // The keys are compared slot by slot, so swapping them, for example stored (A,
                    // B) and new (B, A), counts as a change even though the set of keys is the
                    // same.
                    if (objCtrlRulesMasterLast.CaliberKey1 != objCtrlRulesMaster.CaliberKey1 || objCtrlRulesMasterLast.CaliberKey2 != objCtrlRulesMaster.CaliberKey2 || objCtrlRulesMasterLast.CaliberKey3 != objCtrlRulesMaster.CaliberKey3)
                    {
                        // Changing caliber keys is refused while subject mappings exist for the
                        // item and target group, because those mappings were checked against the
                        // old keys.
                        if (new SELSARO.U8.Budget.Access.SubjectContradistinguish_MasterAccess(base.GetLoginData() , base.Transaction).Contains(objCtrlRulesMaster.ItemCode, objCtrlRulesMaster.TargetGroup))
                        {
                            sError = "保存失败！当前控制规则已经存在科目对照，请先删除相关的科目对照后再进行更改！";
                            return sError;
                        }
                    }
                }
                return "true";
            }
            catch
            {
                // Any exception during this check is reported as a failed check message rather
                // than thrown.
                return "验证控制规则是否可以更新时出错！";
            }
        }


        #endregion

        #region 保存控制实际数
        /// <summary>
        /// 保存控制实际数
        /// </summary>
        /// <param name="objCtrlRulesMaster"></param>
        /// <param name="sSmallerPeriod"></param>
        public void SaveCtrlFactDatas(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster, string sSmallerPeriod)
        {
            // objCollection1 is the structure the fact rows should have now, built from the input
            // form's constitution and deduplicated by CheckCtrlFactDatasStructure, which throws on
            // inconsistent structures.
            SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCollection1 = null;
            //根据指标构成得到数据结构
            objCollection1 = CheckCtrlFactDatasStructure(objCtrlRulesMaster, sSmallerPeriod);

            //获取原始的控制实际数结构
            SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCollection2 = new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(base.GetLoginData(), base.Transaction).GetCtrlFactDatass(objCtrlRulesMaster.ItemCode, objCtrlRulesMaster.TargetGroup);

            //如果没有原始数据，直接保存计算的数据
            if (objCollection2.Count <= 0)
            {
                // No stored fact rows: the computed structure is written as new rows.
                SaveCtrlFactDatasForNewAll(objCtrlRulesMaster, sSmallerPeriod, objCollection1);
                return;
            }

            int iOldCtrlPeriod ;
            string sCaliberKeyChanage;
            //如果原始期间大于新的期间，直接保存计算的数据
            iOldCtrlPeriod = System.Convert.ToInt32(((SELSARO.U8.Budget.BO.CtrlFactDatas)objCollection2.Values[0]).Period);
            if (iOldCtrlPeriod > System.Convert.ToInt32(sSmallerPeriod))
            {
                SaveCtrlFactDatasForNewAll(objCtrlRulesMaster, sSmallerPeriod, objCollection1);
                return;
            }
            else
            {
                // "add" (a key was added, with or without removals) also regenerates everything.
                // "sub" replaces the stored rows with sums over the remaining keys. "same" keeps
                // the stored rows.
                sCaliberKeyChanage = CheckCaliberKeyChange(objCtrlRulesMaster, (SELSARO.U8.Budget.BO.CtrlFactDatas)objCollection2.Values[0]);		
       
                //如果口径类型是新增		
                if (sCaliberKeyChanage == "add")
                {
                    SaveCtrlFactDatasForNewAll(objCtrlRulesMaster, sSmallerPeriod, objCollection1);
                    return;
                }
                //如果口径类型是减少
                if (sCaliberKeyChanage == "sub")
                {		
                    // After a key is removed, the stored rows are re-read grouped without the
                    // dropped key, so amounts that differed only in that key are added together.
                    objCollection2 = GetSumCtrlFactDatasCollection(objCtrlRulesMaster, (SELSARO.U8.Budget.BO.CtrlFactDatas)objCollection2.Values[0]);
                }
            
                //如果期间进行改变
                if (iOldCtrlPeriod != System.Convert.ToInt32(sSmallerPeriod))
                {
                    // Reached only when the stored period is smaller than the new one. New period
                    // 2 or 3 folds the twelve period columns into Period1. Any other new period
                    // folds them into Period1, 4, 7 and 10. The third character of TargetCode
                    // picks the folding rule for each row.
                    if ((System.Convert.ToInt32(sSmallerPeriod) == 2) || (System.Convert.ToInt32(sSmallerPeriod) == 3))
                    {
                        // Example for digit "2" or "5": columns of 10 each give Period1 = 120 and
                        // the other eleven 0. Digit "1" keeps Period1 and zeroes the rest.
                        foreach (SELSARO.U8.Budget.BO.CtrlFactDatas obj in objCollection2)
                        {
                            if (obj.TargetCode.Substring(2, 1) == "5")
                            {
                                obj.Period1 = obj.Period1 + obj.Period2 + obj.Period3 + obj.Period4 + obj.Period5 + obj.Period6 + obj.Period7 + obj.Period8 + obj.Period9 + obj.Period10 + obj.Period11 + obj.Period12;
                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period4 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period7 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period10 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;
                            }
                            else if (obj.TargetCode.Substring(2, 1) == "1")	//期初余额
                            {
                                obj.Period1 = obj.Period1;
                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period4 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period7 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period10 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;

                            }
                            else if (obj.TargetCode.Substring(2, 1) == "2")	//累计值
                            {
                                obj.Period1 =  obj.Period1 + obj.Period2 + obj.Period3 + obj.Period4 + obj.Period5 + obj.Period6 + obj.Period7 + obj.Period8 + obj.Period9 + obj.Period10 + obj.Period11 + obj.Period12;
                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period4 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period7 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period10 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;

                            }
                            else if ((obj.TargetCode.Substring(2, 1) == "3") ||(obj.TargetCode.Substring(2, 1) == "4"))	//发生额、实耗数
                            {
                                // Digits "3" and "4" take a single column instead of a sum:
                                // Period10 when the row's Period is "1", Period12 when it is "0".
                                // For any other value Period1 keeps its own amount. Columns 2 to
                                // 12 are zeroed either way.
                                if (obj.Period == "1")
                                {
                                    obj.Period1 = obj.Period10;
                                }
                                if (obj.Period == "0")
                                {
                                    obj.Period1 = obj.Period12;
                                }
                                
                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period4 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period7 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period10 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;

                            }
                        }
                    }
                    else
                    {						
                        // Grouped folding over three-column blocks. Example: with columns 1 to 12
                        // equal to 1 to 12, digit "2" or "5" gives Period1 = 6, Period4 = 15,
                        // Period7 = 24 and Period10 = 33, and the other columns become 0.
                        foreach (SELSARO.U8.Budget.BO.CtrlFactDatas obj in objCollection2)
                        {
                            if (obj.TargetCode.Substring(2, 1) == "5")
                            {
                                obj.Period1 =  obj.Period1 +  obj.Period2 + obj.Period3;
                                obj.Period4 = obj.Period4 + obj.Period5 + obj.Period6; 
                                obj.Period7 = obj.Period7 + obj.Period8 + obj.Period9;  
                                obj.Period10 = obj.Period10 + obj.Period11 + obj.Period12; 

                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;
                            }
                            else if (obj.TargetCode.Substring(2, 1) == "1")	//期初余额
                            {						 
                                obj.Period1 = obj.Period1;
                                obj.Period4 = obj.Period4; 
                                obj.Period7 = obj.Period7; 
                                obj.Period10 = obj.Period10; 
                             
                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;
                            }
                            else if (obj.TargetCode.Substring(2, 1) == "2")	//累计值
                            {
                                obj.Period1 =  obj.Period1 +  obj.Period2 + obj.Period3;
                                obj.Period4 = obj.Period4 + obj.Period5 + obj.Period6; 
                                obj.Period7 = obj.Period7 + obj.Period8 + obj.Period9;  
                                obj.Period10 = obj.Period10 + obj.Period11 + obj.Period12; 

                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;
                            }
                            else if (obj.TargetCode.Substring(2, 1) == "3")	//发生额
                            {
                                // Digits "3" and "4" take the last column of each block (3, 6, 9,
                                // 12) instead of summing. Digit "1" keeps the first column of each
                                // block.
                                obj.Period1 = obj.Period3;
                                obj.Period4 = obj.Period6; 
                                obj.Period7 = obj.Period9; 
                                obj.Period10 = obj.Period12; 

                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;
                            }
                            else if (obj.TargetCode.Substring(2, 1) == "4")	//实耗数
                            {                               
                                obj.Period1 = obj.Period3;
                                obj.Period4 = obj.Period6; 
                                obj.Period7 = obj.Period9; 
                                obj.Period10 = obj.Period12; 

                                obj.Period2 = 0;
                                obj.Period3 = 0;
                                obj.Period5 = 0;
                                obj.Period6 = 0;
                                obj.Period8 = 0;
                                obj.Period9 = 0;
                                obj.Period11 = 0;
                                obj.Period12 = 0;
                            }
                        }						
                    }
                }		

                // An empty new structure still goes through SaveCtrlFactDatasForNewAll, which
                // deletes the stored rows and writes none.
                if (objCollection1.Count <= 0)
                {
                    SaveCtrlFactDatasForNewAll(objCtrlRulesMaster, sSmallerPeriod, objCollection1);
                    return;
                }
                //调用合并次序关系数据的函数
                CompareCtrlFactDatasCollection(objCollection1, objCollection2);

                //删除原始数据，保存新增数据
                SaveCtrlFactDatasForUpdateAll(objCtrlRulesMaster, objCollection2);     
            }

        }

        /// <summary>
        /// 根据新的编码结构，进行映射操作
        /// </summary>
        /// <param name="objCollection1"></param>
        /// <param name="objCollection2"></param>
        private void CompareCtrlFactDatasCollection(SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCollection1, SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCollection2)
        {
            // RowIDs for added rows continue from the existing row count. With 3 stored rows the
            // first added row gets RowID "4".
            int iOldRowCount = objCollection2.Count;
            SELSARO.U8.Budget.BO.CtrlFactDatasCollection collTemp = new SELSARO.U8.Budget.BO.CtrlFactDatasCollection();

            //只剩下现有在老的集合里没有的值
            foreach (SELSARO.U8.Budget.BO.CtrlFactDatas objNew in objCollection1)
            {
                bool bContain = false;
                // Stored rows with the same coding structure as a new row take over the new row's
                // period, and that new row is not added again.
                foreach (SELSARO.U8.Budget.BO.CtrlFactDatas objOld in objCollection2)
                {
                    //如果编码结构相同
                    if (objCollection2.CompareCtrlFactDatas(objNew, objOld) == true)
                    {
                        bContain = true;
                        objOld.Period = objNew.Period;
                    }
                }

                if (bContain == false)
                {
                    SELSARO.U8.Budget.BO.CtrlFactDatas objTemp = new SELSARO.U8.Budget.BO.CtrlFactDatas();

                    // A new row with no stored match gets its caliber fields through
                    // AddCtrlFactDatasForCompare, with the entry returned by objCollection2[0]
                    // passed in as the template row.
                    objCollection2.AddCtrlFactDatasForCompare(objNew.CaliberKey1, objNew.CaliberCode1, objCollection2[0], objTemp);
                    objCollection2.AddCtrlFactDatasForCompare(objNew.CaliberKey2, objNew.CaliberCode2, objCollection2[0], objTemp);
                    objCollection2.AddCtrlFactDatasForCompare(objNew.CaliberKey3, objNew.CaliberCode3, objCollection2[0], objTemp);                                        

                    objTemp.ItemCode = objNew.ItemCode;
                    objTemp.Period = objNew.Period;
                    objTemp.TargetCode = objNew.TargetCode;

                    //添加实际数的时候，如果指标组是5，那么加两个
                    string oldTargetCode = objNew.TargetCode;
                    // Digit "5" in the third position adds one copy of the row with the second
                    // TargetCode character set to "2". Other digits add four copies whose third
                    // character is 1 to 4. Only the copies in biTemp are stored, and objTemp
                    // serves as a scratch row.
                    if (objTemp.TargetCode.Substring(2, 1) == "5")
                    {
                        iOldRowCount++ ;

                        SELSARO.U8.Budget.BO.CtrlFactDatas biTemp = new SELSARO.U8.Budget.BO.CtrlFactDatas();

                        objTemp.RowID = iOldRowCount.ToString();
                        objTemp.TargetCode = oldTargetCode.Substring(0, 1) + "2" + oldTargetCode.Substring(2, oldTargetCode.Length - 2);

                        biTemp.RowID = objTemp.RowID;
                        biTemp.ItemCode = objTemp.ItemCode;
                        biTemp.TargetCode = objTemp.TargetCode;
                        biTemp.Period = objTemp.Period;
                        biTemp.CaliberKey1 = objTemp.CaliberKey1;
                        biTemp.CaliberKey2 = objTemp.CaliberKey2;
                        biTemp.CaliberKey3 = objTemp.CaliberKey3;
                        biTemp.CaliberCode1 = objTemp.CaliberCode1;
                        biTemp.CaliberCode2 = objTemp.CaliberCode2;
                        biTemp.CaliberCode3 = objTemp.CaliberCode3;
                        biTemp.Stamp = objTemp.Stamp;
                        collTemp.Add(biTemp);
                    }
                    else
                    {
                        for (int i = 1; i < 5; i++)
                        {
                            iOldRowCount++;

                            SELSARO.U8.Budget.BO.CtrlFactDatas biTemp = new SELSARO.U8.Budget.BO.CtrlFactDatas();

                            objTemp.RowID = iOldRowCount.ToString();
                            // Example: TargetCode "A9B0123" with i = 2 becomes "A22" + "0123" =
                            // "A220123". The copies share item, period and caliber fields, and get
                            // consecutive RowIDs.
                            objTemp.TargetCode = oldTargetCode.Substring(0, 1) + "2" + i.ToString() + oldTargetCode.Substring(3, oldTargetCode.Length -3);

                            biTemp.RowID = objTemp.RowID;
                            biTemp.ItemCode = objTemp.ItemCode;
                            biTemp.TargetCode = objTemp.TargetCode;
                            biTemp.Period = objTemp.Period;
                            biTemp.CaliberKey1 = objTemp.CaliberKey1;
                            biTemp.CaliberKey2 = objTemp.CaliberKey2;
                            biTemp.CaliberKey3 = objTemp.CaliberKey3;
                            biTemp.CaliberCode1 = objTemp.CaliberCode1;
                            biTemp.CaliberCode2 = objTemp.CaliberCode2;
                            biTemp.CaliberCode3 = objTemp.CaliberCode3;
                            biTemp.Stamp = objTemp.Stamp;
                            collTemp.Add(biTemp);
                        }
                    }
                }
            }
            // Additions are buffered in collTemp and appended after the scan, so objCollection2 is
            // not changed while the loops above enumerate it.
            foreach (SELSARO.U8.Budget.BO.CtrlFactDatas obj in collTemp)
            {
                objCollection2.Add(obj);
            }

            // Second pass: stored rows that match no row of the new structure are marked for
            // removal by RowID.
            System.Collections.ArrayList arr_rowID = new System.Collections.ArrayList();
            foreach (SELSARO.U8.Budget.BO.CtrlFactDatas objOld in objCollection2)
            {
                bool bContain = false;
                foreach (SELSARO.U8.Budget.BO.CtrlFactDatas objNew in objCollection1)
                {
                    //如果编码结构相同
                    if (objCollection2.CompareCtrlFactDatas(objNew, objOld) == true)
                    {
                        bContain = true;
                        break;
                    }
                }
                if (bContain == false)
                {
                    arr_rowID.Add(objOld.RowID);
                }
            }
            
            // Removal happens after the scan, by RowID, so the enumeration above runs over an
            // unchanged collection.
            for (int i = 0; i < arr_rowID.Count; i++)
            {
                objCollection2.Remove((string)arr_rowID[i]);
            }
        }

        /// <summary>
        /// 获取合并次序关系数据集合
        /// </summary>
        /// <param name="objOldCtrlFactDatas"></param>
        /// <returns></returns>
        private SELSARO.U8.Budget.BO.CtrlFactDatasCollection GetSumCtrlFactDatasCollection(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster,SELSARO.U8.Budget.BO.CtrlFactDatas objOldCtrlFactDatas)
        {
            // The transaction is opened here and closed in finally. SaveCtrlFactDatas then uses
            // the returned rows in place of the stored ones.
            SELSARO.U8.Budget.Access.CtrlFactDatasAccess objac = new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(GetLoginData(),Transaction);
            base.Transaction.Open();
            try
            {
                //因为绑定数据与key有关，所以必须以下换
                bool[] temp = new bool[] { false, false, false };
                // A stored key that is not among the rule's three keys is blanked. The SQL below
                // then outputs empty literals for that slot and leaves it out of GROUP BY, so
                // amounts are summed across it.
                if (objOldCtrlFactDatas.CaliberKey1 != objCtrlRulesMaster.CaliberKey1 && objOldCtrlFactDatas.CaliberKey1 != objCtrlRulesMaster.CaliberKey2 && objOldCtrlFactDatas.CaliberKey1 != objCtrlRulesMaster.CaliberKey3)
                {
                    objOldCtrlFactDatas.CaliberKey1 = "";
                }
                if (objOldCtrlFactDatas.CaliberKey2 != objCtrlRulesMaster.CaliberKey1 && objOldCtrlFactDatas.CaliberKey2 != objCtrlRulesMaster.CaliberKey2 && objOldCtrlFactDatas.CaliberKey2 != objCtrlRulesMaster.CaliberKey3)
                {
                    objOldCtrlFactDatas.CaliberKey2 = "";
                }
                if (objOldCtrlFactDatas.CaliberKey3 != objCtrlRulesMaster.CaliberKey1 && objOldCtrlFactDatas.CaliberKey3 != objCtrlRulesMaster.CaliberKey2 && objOldCtrlFactDatas.CaliberKey3 != objCtrlRulesMaster.CaliberKey3)
                {
                    objOldCtrlFactDatas.CaliberKey3 = "";
                }

                SqlCommand sqlCommand = base.Transaction.NewCommand();
                sqlCommand.CommandType = CommandType.Text;
                string cSql = "select ";
                cSql = cSql + "'' as cRowID,";
                cSql = cSql + "cItemCode,";


                cSql = cSql + "cTargetCode,";

                //由于原始结构查询出来的口径key可能为空，所以进行下面的特殊处理
                if (objOldCtrlFactDatas.CaliberKey1 == "")
                {
                    // temp[n] records which slots were blanked, so the GROUP BY list below leaves
                    // exactly those slots out.
                    cSql = cSql + "'' as cCaliberKey1,";
                    cSql = cSql + "'' as cCaliberCode1,";
                    temp[0] = true;
                }
                else
                {
                    cSql = cSql + "cCaliberKey1,";
                    cSql = cSql + "cCaliberCode1,";
                }

                if (objOldCtrlFactDatas.CaliberKey2 == "")
                {
                    cSql = cSql + "'' as cCaliberKey2,";
                    cSql = cSql + "'' as cCaliberCode2,";
                    temp[1] = true;
                }
                else
                {
                    cSql = cSql + "cCaliberKey2,";
                    cSql = cSql + "cCaliberCode2,";
                }

                if (objOldCtrlFactDatas.CaliberKey3 == "")
                {
                    cSql = cSql + "'' as cCaliberKey3,";
                    cSql = cSql + "'' as cCaliberCode3,";
                    temp[2] = true;
                }
                else
                {
                    cSql = cSql + "cCaliberKey3,";
                    cSql = cSql + "cCaliberCode3,";
                }

                cSql = cSql + "cPeriod,";

                // All twelve period columns are summed, so rows that differ only in a dropped
                // caliber are combined. Example: dept "01" with 5 and dept "02" with 7 in fPeriod1
                // give one row with 12 once dept is dropped.
                cSql = cSql + "SUM(fPeriod1) as fPeriod1,";
                cSql = cSql + "SUM(fPeriod2) as fPeriod2,";
                cSql = cSql + "SUM(fPeriod3) as fPeriod3,";
                cSql = cSql + "SUM(fPeriod4) as fPeriod4,";
                cSql = cSql + "SUM(fPeriod5) as fPeriod5,";
                cSql = cSql + "SUM(fPeriod6) as fPeriod6,";
                cSql = cSql + "SUM(fPeriod7) as fPeriod7,";
                cSql = cSql + "SUM(fPeriod8) as fPeriod8,";
                cSql = cSql + "SUM(fPeriod9) as fPeriod9,";
                cSql = cSql + "SUM(fPeriod10) as fPeriod10,";
                cSql = cSql + "SUM(fPeriod11) as fPeriod11,";
                cSql = cSql + "SUM(fPeriod12) as fPeriod12,";

                cSql = cSql + "'' AS tStamp,";
                
                String counSql = "";
                // Example: stored keys (A, B, C) and rule keys (A, C, "") blank slot 2, so counSql
                // becomes "cCaliberKey1,cCaliberCode1,cCaliberKey3,cCaliberCode3," before its
                // trailing comma is cut.
                for (int i = 1; i < 4; i++)
                {
                    if (!temp[i - 1])
                    {
                        counSql = counSql + "cCaliberKey" + i.ToString() + ",cCaliberCode" + i.ToString() + ",";
                    }
                }
                // Each select column was appended with a trailing comma, so the last character is
                // removed before FROM is added. The item and target group go in as SqlCommand
                // parameters.
                if (counSql == "")
                {
                    cSql = cSql.Remove(cSql.Length - 1, 1);
                    // LIKE '%' + @TargetGroup matches target codes that end with the target group.
                    // Item, target code and period are grouped in both branches.
                    cSql = cSql + " from BG_CtrlFactDatas  where cItemCode=@ItemCode and cTargetCode like '%' + @TargetGroup GROUP BY cItemCode,cTargetCode,cPeriod ";
                }
                else
                {
                    counSql = counSql.Remove(counSql.Length - 1, 1);
                    cSql = cSql.Remove(cSql.Length - 1, 1);
                    cSql = cSql + " from BG_CtrlFactDatas  where cItemCode=@ItemCode and cTargetCode like '%' + @TargetGroup GROUP BY cItemCode,cTargetCode,cPeriod,"+counSql;
                }
                sqlCommand.CommandText = cSql;
                sqlCommand.Parameters.AddWithValue("@ItemCode", objCtrlRulesMaster.ItemCode ?? "");
                sqlCommand.Parameters.AddWithValue("@TargetGroup", objCtrlRulesMaster.TargetGroup ?? "");

                SELSARO.U8.Budget.BO.CtrlFactDatasCollection coll = new SELSARO.U8.Budget.BO.CtrlFactDatasCollection();
                SqlDataReader reader = sqlCommand.ExecuteReader();
                // Rows are bound through the fact-data access object and get RowIDs "0", "1", … in
                // read order. These IDs are what CompareCtrlFactDatasCollection later removes rows
                // by.
                int iSeq = 0;
                while (reader.Read())
                {
                    SELSARO.U8.Budget.BO.CtrlFactDatas objRow = objac.BindCtrlFactDatas(reader);
                    objRow.RowID = iSeq.ToString();
                    coll.Add(objRow);
                    iSeq = iSeq + 1;
                }
                // The reader is closed before returning. An exception while reading leaves that to
                // finally, which only closes the transaction.
                reader.Close();
                return coll;
            }
            finally
            {
                base.Transaction.Close();
            }
            
        }

        /// <summary>
        /// 检查是增加还是减少
        /// </summary>
        /// <param name="objCtrlRulesMaster"></param>
        /// <param name="objOldCtrlFactDatas"></param>
        /// <returns></returns>
        private string CheckCaliberKeyChange(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster,SELSARO.U8.Budget.BO.CtrlFactDatas objOldCtrlFactDatas)
        {
            // The three keys are compared as sets; an empty new key never counts as added. For
            // example, old (A, "", "") and new (A, B, "") give B as added, so the result is "add".
            bool bInsert = false;
            // An old key counts as deleted when it equals none of the new keys. Unlike the insert
            // test, an empty old key is included. Example: old (A, B, C) and new (A, B, "") delete
            // C and add nothing, giving "sub". Old (A, B, "") and new (A, B, C) both add and
            // delete, giving "add".
            bool bDelete = false;
            if (objCtrlRulesMaster.CaliberKey1 != "" && objCtrlRulesMaster.CaliberKey1 != objOldCtrlFactDatas.CaliberKey1 && objCtrlRulesMaster.CaliberKey1 != objOldCtrlFactDatas.CaliberKey2 && objCtrlRulesMaster.CaliberKey1 != objOldCtrlFactDatas.CaliberKey3)
            {
                bInsert = true;
            }
            if (objCtrlRulesMaster.CaliberKey2 != "" && objCtrlRulesMaster.CaliberKey2 != objOldCtrlFactDatas.CaliberKey1 && objCtrlRulesMaster.CaliberKey2 != objOldCtrlFactDatas.CaliberKey2 && objCtrlRulesMaster.CaliberKey2 != objOldCtrlFactDatas.CaliberKey3)
            {
                bInsert = true;
            }
            if (objCtrlRulesMaster.CaliberKey3 != "" && objCtrlRulesMaster.CaliberKey3 != objOldCtrlFactDatas.CaliberKey1 && objCtrlRulesMaster.CaliberKey3 != objOldCtrlFactDatas.CaliberKey2 && objCtrlRulesMaster.CaliberKey3 != objOldCtrlFactDatas.CaliberKey3)
            {
                bInsert = true;
            }
            if (objOldCtrlFactDatas.CaliberKey1 != objCtrlRulesMaster.CaliberKey1 && objOldCtrlFactDatas.CaliberKey1 != objCtrlRulesMaster.CaliberKey2 && objOldCtrlFactDatas.CaliberKey1 != objCtrlRulesMaster.CaliberKey3)
            {
                bDelete = true;
            }
            if (objOldCtrlFactDatas.CaliberKey2 != objCtrlRulesMaster.CaliberKey1 && objOldCtrlFactDatas.CaliberKey2 != objCtrlRulesMaster.CaliberKey2 && objOldCtrlFactDatas.CaliberKey2 != objCtrlRulesMaster.CaliberKey3)
            {
                bDelete = true;
            }
            if (objOldCtrlFactDatas.CaliberKey3 != objCtrlRulesMaster.CaliberKey1 && objOldCtrlFactDatas.CaliberKey3 != objCtrlRulesMaster.CaliberKey2 && objOldCtrlFactDatas.CaliberKey3 != objCtrlRulesMaster.CaliberKey3)
            {
                bDelete = true;
            }

            //如果口径类型既有增对又有减少
            if (bInsert == true && bDelete == true)
            {
                return "add";
            }
            //如果增加了
            if (bInsert == true )
            {
                return "add";
            }
            //如果减少了
            if (bDelete == true)
            {
                return "sub";
            }
            // "same" when every key matches, whatever its position. SaveCtrlFactDatas then keeps
            // the stored rows and only folds periods or merges the structure.
            return "same";
        }
        
        /// <summary>
        /// 保存新的结构数据
        /// </summary>
        /// <param name="objCtrlRulesMaster"></param>
        /// <param name="objOldCtrlFactDatasCollection"></param>
        private void SaveCtrlFactDatasForUpdateAll(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster,SELSARO.U8.Budget.BO.CtrlFactDatasCollection objOldCtrlFactDatasCollection)
        {
            // This method runs its own Open and Begin before deleting and writing, with rollback
            // and rethrow on failure.
            base.Transaction.Open();
            base.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // All fact rows for the item and target group are deleted first, and the
                // collection is written back in full, so rows removed from the collection
                // disappear from storage.
                new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(base.GetLoginData() , base.Transaction).Delete(objCtrlRulesMaster.ItemCode,objCtrlRulesMaster.TargetGroup);
                // Stamps are cleared so the rows are written the way this class writes new rows,
                // with an empty stamp.
                foreach (SELSARO.U8.Budget.BO.CtrlFactDatas obj in objOldCtrlFactDatasCollection)
                {
                    obj.Stamp = "";
                }
                new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(base.GetLoginData(), base.Transaction).Update(ChangeCaliberKey(objOldCtrlFactDatasCollection, objCtrlRulesMaster.ItemCode));
                base.Transaction.Commit();
            }
            catch (Exception ex)
            {
                base.Transaction.RollBack();
                throw (ex);
            }
            finally
            {
                base.Transaction.Close();
            }
        }
        
        /// <summary>
        /// 保存新的结构数据
        /// </summary>
        /// <param name="objCtrlRulesMaster"></param>
        /// <param name="sSmallerPeriod"></param>
        /// <param name="objSource"></param>
        private void SaveCtrlFactDatasForNewAll(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster,string sSmallerPeriod, SELSARO.U8.Budget.BO.CtrlFactDatasCollection objSource)
        {
            // Same delete-then-write pattern as SaveCtrlFactDatasForUpdateAll, used for a full
            // regeneration of fact rows.
            base.Transaction.Open();
            base.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(base.GetLoginData(), base.Transaction).Delete(objCtrlRulesMaster.ItemCode, objCtrlRulesMaster.TargetGroup);
                SELSARO.U8.Budget.BO.CtrlFactDatasCollection collcontainer;
                // A null source makes the method build the structure itself. Every call in this
                // class passes a collection, which may be empty.
                if (objSource == null)
                {
                    collcontainer = GetCtrlFactDatasCollection(objCtrlRulesMaster, sSmallerPeriod);
                }
                else
                {
                    collcontainer = objSource;
                }
                int iCounter = 0;
                //当结构为指标组为控制支出实耗数时进行生成2件事数据的操作
                if (collcontainer.Count > 0)
                {
                    // The first row's third TargetCode character decides the layout for all rows.
                    // An empty collection writes nothing after the delete.
                    if (collcontainer[0].TargetCode.Substring(2, 1) == "5")
                    {
                        foreach (SELSARO.U8.Budget.BO.CtrlFactDatas obj in collcontainer)
                        {
                            iCounter++;
                            string sTargetCode = obj.TargetCode;
                            obj.RowID = iCounter.ToString();  
                            // Digit "5": one batch with the second character set to "2" and RowIDs
                            // 1…n.
                            obj.TargetCode = sTargetCode.Substring(0, 1) + "2" + sTargetCode.Substring(2, sTargetCode.Length - 2);
                        }
                        new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(base.GetLoginData(), base.Transaction).Update(ChangeCaliberKey(collcontainer, objCtrlRulesMaster.ItemCode));
                    }
                    else						
                    {
                        // Other digits: four batches, each setting the third character to 1, 2, 3
                        // or 4 and written separately. The counter carries on, so with 3 rows the
                        // batches get RowIDs 1–3, 4–6, 7–9 and 10–12.
                        for (int i = 1; i < 5; i++)
                        {
                            foreach (SELSARO.U8.Budget.BO.CtrlFactDatas obj in collcontainer)
                            {
                                iCounter++;

                                string sTargetCode = obj.TargetCode;
                                obj.RowID = iCounter.ToString();
                                // The code is rewritten in place from its current value. Only the
                                // third character changes between batches, and the rest is kept.
                                obj.TargetCode = sTargetCode.Substring(0, 1) + "2" + i.ToString() + sTargetCode.Substring(3, sTargetCode.Length - 3);                          
                            }
                            new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(base.GetLoginData(), base.Transaction).Update(ChangeCaliberKey(collcontainer, objCtrlRulesMaster.ItemCode));
                        }

                    }
							
                }
                base.Transaction.Commit();
            }
            catch(Exception ex)
            {
                base.Transaction.RollBack();
                throw (ex);
            }
            finally
            {
                base.Transaction.Close();
            }
            
        }
        
        /// <summary>
        /// 获取对应预算项目的实际数编码结构表的结构
        /// </summary>
        /// <param name="objCtrlFactDatasCollection"></param>
        /// <param name="sItemCode"></param>
        /// <returns></returns>
        private SELSARO.U8.Budget.BO.CtrlFactDatasCollection ChangeCaliberKey(SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCtrlFactDatasCollection, string sItemCode)
        {
            // GetFormBGDatasStructureByItemCode gives the item's data structure, and each row is
            // mapped through the access object's ChangeCaliberKey to match it.
            SELSARO.U8.Budget.Access.CtrlFactDatasAccess objac = new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(base.GetLoginData() , base.Transaction);
            SELSARO.U8.Budget.BO.CtrlFactDatasCollection collResult = new SELSARO.U8.Budget.BO.CtrlFactDatasCollection();
            SELSARO.U8.Budget.BO.CtrlFactDatasCollection collTemp = objac.GetFormBGDatasStructureByItemCode(sItemCode);
            if (collTemp.Count > 0)
            {
                foreach (SELSARO.U8.Budget.BO.CtrlFactDatas obj in objCtrlFactDatasCollection)
                {
                    collResult.Add(objac.ChangeCaliberKey(obj, collTemp));
                }
                return collResult;
            }
            else
            {
                // With no structure for the item, the rows are written with their keys unchanged.
                return objCtrlFactDatasCollection;
            }
        }
        #endregion

        #region 根据控制参数生成数据结构



        /// <summary>
        /// 根据输入表的设置，获取应有控制实际数的结构
        /// </summary>
        /// <param name="objCtrlRulesMaster"></param>
        /// <param name="sSmallerPeriod"></param>
        /// <returns></returns>
        private SELSARO.U8.Budget.BO.CtrlFactDatasCollection CheckCtrlFactDatasStructure(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster,string sSmallerPeriod)
        {
            // Builds the expected structure, has the access object sort it into consistent,
            // inconsistent and missing sets, and fails on any inconsistent entry.
            SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCollection = null;
            System.Collections.Hashtable NotCorrect = new System.Collections.Hashtable();
            System.Collections.Hashtable FormCorrect = new System.Collections.Hashtable();
            System.Collections.Hashtable Absent = new System.Collections.Hashtable();
            SELSARO.U8.Budget.Access.CtrlFactDatasAccess objCtrlFactDatasAccess = new SELSARO.U8.Budget.Access.CtrlFactDatasAccess(base.GetLoginData() , base.Transaction);

            //根据指标构成得到数据结构
            objCollection = GetCtrlFactDatasCollection(objCtrlRulesMaster, sSmallerPeriod);
            //检查结果
            objCtrlFactDatasAccess.CheckCtrlFactDatasStructure(objCollection, FormCorrect, NotCorrect, Absent, false);
            // Only the first entry in Hashtable enumeration order is reported. Its value loses its
            // last character and is then put into the error message.
            if (NotCorrect.Count > 0)
            {
                string sTemp = "";
                foreach (string str in NotCorrect.Keys)
                {
                    sTemp = Convert.ToString(NotCorrect[str]);
                    break;
                }
                throw new Exception(sTemp.Substring(0, sTemp.Length - 1) + "的控制实际数构成中的口径类型和口径明细与已经存在的该项目的其它指标组的构成不一致！");
            }
            else
            {
                //並彙同一個項目下的指標組
                SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCollectionKey = new SELSARO.U8.Budget.BO.CtrlFactDatasCollection();
                // Rows are deduplicated by item plus the three key/code pairs. Target code and
                // period are not part of the key.
                System.Collections.Hashtable htKey = new System.Collections.Hashtable();
                foreach (SELSARO.U8.Budget.BO.CtrlFactDatas TempObj in objCollection)
                {
                    string sItemCode1;
                    // Example: two rows for item "I1" with keys ("dept","01") differing only in
                    // TargetCode produce the same key, so only the first is kept.
                    sItemCode1 = TempObj.ItemCode + "#" + TempObj.CaliberKey1 + "#" + TempObj.CaliberCode1 + "#" + TempObj.CaliberKey2 + "#" + TempObj.CaliberCode2 + "#" + TempObj.CaliberKey3 + "#" + TempObj.CaliberCode3 + "#";
                    if (!htKey.Contains(sItemCode1))
                    {
                        htKey.Add(sItemCode1, sItemCode1);
                        objCollectionKey.Add(TempObj);
                    }
                }
                return objCollectionKey;
            }
        }

        /// <summary>
        /// 根据预算项目和选中的构成，得到应该有的数据结构
        /// </summary>
        /// <param name="objCtrlRulesMaster"></param>
        /// <param name="sSmallerPeriod"></param>
        /// <returns></returns>
        public SELSARO.U8.Budget.BO.CtrlFactDatasCollection GetCtrlFactDatasCollection(SELSARO.U8.Budget.BO.CtrlRulesMaster objCtrlRulesMaster, string sSmallerPeriod)
        {
            // Builds one fact row for each distinct combination of target code and rule caliber
            // values taken from the item's input-form constitution. The period is the given
            // smallest period.
            SELSARO.U8.Budget.BO.CtrlFactDatasCollection objCollection = new SELSARO.U8.Budget.BO.CtrlFactDatasCollection();

            //获取对应的输入表
            string sFormCode = new SELSARO.U8.Budget.Access.FormAccess(base.GetLoginData() , base.Transaction).GetInputFormCode(objCtrlRulesMaster.ItemCode , objCtrlRulesMaster.TargetGroup);
            //获取生效的年期间版本
            SELSARO.U8.Budget.BO.CtrlVersionCollection objCtrlVersionCollection = new SELSARO.U8.Budget.Access.CtrlVersionAccess(base.GetLoginData() , base.Transaction).GetCtrlVersions();
            // At least one active version is required, and the first entry of the version
            // collection supplies the version code.
            if (objCtrlVersionCollection.Count < 1)
            {
                throw (new System.Exception("请先在控制选项中选择生效版本，然后再进行控制规则设置！"));
            }
            string cVersionCode = ((SELSARO.U8.Budget.BO.CtrlVersion)objCtrlVersionCollection.Values[0]).VersionCode;
            //获取指标组
            SELSARO.U8.Budget.BO.TargetGroup objTargetGroup = new SELSARO.U8.Budget.Access.TargetAccess(base.GetLoginData() , base.Transaction).GetTargetGroup(objCtrlRulesMaster.TargetGroup);
            string sTargetCode = "";
            // The first target of the group whose code starts with "12" and whose third character
            // is not "1" is used to query the constitution. If none matches, the query gets "".
            foreach (SELSARO.U8.Budget.BO.BudgetTarget obj in objTargetGroup.Targets)
            {
                if (obj.Code.Substring(0, 2) == "12" && obj.Code.Substring(2, 1) != "1")
                {
                    sTargetCode = obj.Code;
                    break;
                }
            }
            //获取实际数构成
            SELSARO.U8.Budget.BO.FormConstituteCollection objFormConstituteCollection = new SELSARO.U8.Budget.Access.FormAccess(base.GetLoginData() , base.Transaction).GetFormConstituteByItem(objCtrlRulesMaster.ItemCode, sTargetCode, "" ,cVersionCode);
            // No constitution rows give an empty collection. SaveCtrlFactDatas then deletes the
            // stored rows and writes none.
            if (objFormConstituteCollection.Count < 1)
            {
                return objCollection;
            }
            System.Collections.Hashtable hasData = new System.Collections.Hashtable();
            int iSequence = 0;
            string sKey = null;
            foreach (SELSARO.U8.Budget.BO.FormConstitute obj in objFormConstituteCollection)
            {
                // Items are matched case-insensitively, and the target group is matched against
                // the last three characters of the target code, so target codes are expected to be
                // at least three characters long.
                if (obj.ItemCode.ToLower() == objCtrlRulesMaster.ItemCode.ToLower() && obj.TargetCode.Substring(obj.TargetCode.Length - 3, 3) == objCtrlRulesMaster.TargetGroup)
                {
                    sKey = obj.TargetCode;
                    break;
                }
            }
            // This first pass only proves that the target group occurs, and throws when it does
            // not.
            if (sKey == null)
            {
                throw (new System.Exception("实际数构成当中没有找到要控制的指标组！"));
            }
            foreach (SELSARO.U8.Budget.BO.FormConstitute obj in objFormConstituteCollection)
            {
                if (obj.ItemCode.ToLower() == objCtrlRulesMaster.ItemCode.ToLower() && obj.TargetCode.Substring(obj.TargetCode.Length - 3, 3) == objCtrlRulesMaster.TargetGroup)
                {
                    string sKeyCal="";
                    sKeyCal = obj.ItemCode + "#" + obj.TargetCode;
                    // iSequence grows for every matching constitution row, including duplicates
                    // dropped below, so RowIDs may skip numbers.
                    iSequence = iSequence + 1;                   
                    SELSARO.U8.Budget.BO.CtrlFactDatas obj1 = new SELSARO.U8.Budget.BO.CtrlFactDatas();
                    obj1.RowID = iSequence.ToString();
                    obj1.ItemCode = obj.ItemCode;
                    string sTargetCode1 = obj.TargetCode;
                    // The second TargetCode character becomes "2": for example "A9B0123" becomes
                    // "A2B0123".
                    obj1.TargetCode = sTargetCode1.Substring(0, 1) + "2" + sTargetCode1.Substring(2, sTargetCode1.Length - 2);
                    obj1.Period = sSmallerPeriod;
                    obj1.Stamp = "";
                    // For each non-empty rule key, the first form caliber with that key supplies
                    // the slot's key and code. A rule key that does not occur in the form caliber
                    // list leaves the slot empty.
                    if (objCtrlRulesMaster.CaliberKey1 != "")
                    {
                        foreach (SELSARO.U8.Budget.BO.FormCaliber obj2 in obj.Calibers)
                        {
                            if (objCtrlRulesMaster.CaliberKey1 == obj2.CaliberKey)
                            {
                                obj1.CaliberKey1 = obj2.CaliberKey;
                                obj1.CaliberCode1 = obj2.CaliberCode;
                                sKeyCal = sKeyCal + "#" + obj1.CaliberKey1;
                                sKeyCal = sKeyCal + "#" + obj1.CaliberCode1;
                                break;
                            }
                        }
                    }
                    if (objCtrlRulesMaster.CaliberKey2 != "")
                    {
                        foreach (SELSARO.U8.Budget.BO.FormCaliber obj2 in obj.Calibers)
                        {
                            if (objCtrlRulesMaster.CaliberKey2 == obj2.CaliberKey)
                            {
                                obj1.CaliberKey2 = obj2.CaliberKey;
                                obj1.CaliberCode2 = obj2.CaliberCode;
                                sKeyCal = sKeyCal + "#" + obj1.CaliberKey2;
                                sKeyCal = sKeyCal + "#" + obj1.CaliberCode2;
                                break;
                            }
                        }
                    }
                    if (objCtrlRulesMaster.CaliberKey3 != "")
                    {
                        foreach (SELSARO.U8.Budget.BO.FormCaliber obj2 in obj.Calibers)
                        {
                            if (objCtrlRulesMaster.CaliberKey3 == obj2.CaliberKey)
                            {
                                obj1.CaliberKey3 = obj2.CaliberKey;
                                obj1.CaliberCode3 = obj2.CaliberCode;
                                sKeyCal = sKeyCal + "#" + obj1.CaliberKey3;
                                sKeyCal = sKeyCal + "#" + obj1.CaliberCode3;
                                break;
                            }
                        }
                    }
                    // sKeyCal joins item, target code and the chosen key/code pairs with "#". The
                    // first row for each distinct value is kept.
                    if (!hasData.Contains(sKeyCal))
                    {
                        hasData.Add(sKeyCal, "");
                        objCollection.Add(obj1);
                    }
                }
            }
            return objCollection;
        }



        #endregion
    }
}
