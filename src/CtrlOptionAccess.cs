/*
 * Reads and saves budget control objects: the BG_CtrlObject rows, their names for the current
 * locale from BG_CtrlObject_Res, and the per-account start flags in BG_CtrlAccount_Detail. Private
 * getters build SqlCommands once through Transaction.NewCommand and cache them. Public methods
 * open the shared transaction wrapper, run a cached command, map rows with BindCtrlObject and
 * close the wrapper in finally. The three-argument Update rewrites each account's detail rows from
 * an XML document and brings the effective budget version and its dependent data up to date. It
 * then saves the account list and, for each control account, resets that account's budget-account
 * row and alters its BG_V_CtrlItem view, committing the outer transaction last.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using U8BGControl;

using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    //控制选项访问层
    public class CtrlOptionAccess : AccessBase
    {
        #region const
        //参数名
        private const string cSysId_Parm = "@cSysId";
        private const string iStyle_Parm = "@iStyle";
        private const string bIsStart_Parm = "@bIsStart";
        private const string cName_Parm = "@cName";
        private const string cAccountID_Parm = "@cAccountID";

        //字段定义
        private const string cAccountID_Field = "cAccountID";
        /// <summary>
        /// These names are the column aliases BindCtrlObject reads, so every select whose reader is
        /// passed to it must return cAccountID, cSysId, iStyle, bIsStart, tStamp and cName.
        /// </summary>
        private const string cSysId_Field = "cSysId";
        private const string iStyle_Field = "iStyle";
        private const string bIsStart_Field = "bIsStart";
        private const string tStamp_Field = "tStamp";
        private const string cName_Field = "cName";
        #endregion

        #region 构造

        /// <summary>
        /// The login and transaction wrapper go to the base class; every command here is created
        /// from that wrapper, and the Update methods hand it on to the other access classes they
        /// create.
        /// </summary>
        public CtrlOptionAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        { }

        #endregion

        #region 成员变量

        /// <summary>
        /// Each cached command is built on first use, and its parameters are added only then; later
        /// calls set only parameter values on the same instance.
        /// </summary>
        private SqlCommand mLoadCmd = null;
        private SqlCommand mLoadForStartCtrlRuleCmd = null;
        private SqlCommand mLoadBySysIdCmd = null;
        private SqlCommand mLoadByAccountIDCmd = null;
        private SqlCommand mInsertCmd = null;
        private SqlCommand mDeleteCmd = null;
        private SqlCommand mUpdateCmd = null;

        #endregion

        #region 查询

        private SqlCommand GetLoadCmd()
        {
            // && binds tighter than ||, so the command is rebuilt when it is null, or when it has
            // no transaction while the wrapper reports an open SQL transaction, so a command built
            // earlier outside a transaction is replaced once one exists.
            if (mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                string strTmp = "select ";
                strTmp += "BG_CtrlObject.cSysId,";
                strTmp += "BG_CtrlObject.iStyle,";
                strTmp += "BG_CtrlObject_Res.cName,";
                // The empty account id and the constant 0 exist only so BindCtrlObject finds every
                // field; the 0 maps to IsStart false for every row of this query.
                strTmp += "'' as cAccountID,";
                strTmp += "0 as bIsStart,";
                // The row timestamp is turned into a string through money with style 2 and stored
                // as Stamp; Update treats an empty Stamp as a new object.
                strTmp += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
                // Removes the trailing comma left by the last appended column, before the from
                // clause is added; the other builders in this class use the same step.
                strTmp = strTmp.Remove(strTmp.Length - 1, 1);
                // The join keeps only objects that have a name row for the locale returned by
                // dbo.UDF_GetLocaleID, so an object without one is not returned.
                strTmp += " from BG_CtrlObject,BG_CtrlObject_Res where BG_CtrlObject.cSysId = BG_CtrlObject_Res.cSysId and BG_CtrlObject_Res.cLocalID = dbo.UDF_GetLocaleID() order by BG_CtrlObject.cSysId ";
                mLoadCmd.CommandText = strTmp;
            }

            return mLoadCmd;
        }

        private SqlCommand GetLoadForStartCtrlRuleCmd()
        {
            if (mLoadForStartCtrlRuleCmd == null || mLoadForStartCtrlRuleCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                // A single row with bIsStart = 1 for any account is enough for
                // CheckForCtrlRuleStart to report true.
                string strSql = "select distinct cAccountID from BG_CtrlAccount_Detail where bIsStart = 1";
                mLoadForStartCtrlRuleCmd = Transaction.NewCommand();
                mLoadForStartCtrlRuleCmd.CommandType = CommandType.Text;
                mLoadForStartCtrlRuleCmd.CommandText = strSql;
            }

            return mLoadForStartCtrlRuleCmd;
        }

        /// <summary>
        /// This overload serves Contains, which only checks whether a row exists; it returns no
        /// cAccountID or bIsStart column.
        /// </summary>
        private SqlCommand GetLoadCmd(string sysid)
        {
            if (mLoadBySysIdCmd == null || mLoadBySysIdCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                string strTmp = "select ";
                strTmp += "BG_CtrlObject.cSysId,";
                strTmp += "iStyle,";
                strTmp += "cName,";
                strTmp += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
                strTmp = strTmp.Remove(strTmp.Length - 1, 1);
                strTmp += " from BG_CtrlObject,BG_CtrlObject_Res where BG_CtrlObject.cSysId=@cSysId and BG_CtrlObject.cSysId = BG_CtrlObject_Res.cSysId and BG_CtrlObject_Res.cLocalID = dbo.UDF_GetLocaleID() order by BG_CtrlObject.cSysId";

                mLoadBySysIdCmd = Transaction.NewCommand();
                mLoadBySysIdCmd.CommandType = CommandType.Text;
                mLoadBySysIdCmd.CommandText = strTmp;

                //参数
                mLoadBySysIdCmd.Parameters.Add(cSysId_Parm, SqlDbType.NVarChar, 2);
            }

            // The value is set on every call because the command and its parameter object are
            // cached between calls.
            mLoadBySysIdCmd.Parameters[cSysId_Parm].Value = sysid;

            return mLoadBySysIdCmd;
        }

        //按账套的CtrlAccountID条件查询符合的表BG_CtrlAccount_Detail 

        private SqlCommand GetLoadCmdByAccountID(string cAccountID)
        {
            // The left outer join keeps every localized object even when the account has no detail
            // row; bIsStart and tStamp are then null, and BindCtrlObject turns that into IsStart
            // false and an empty Stamp.
            if (mLoadByAccountIDCmd == null || mLoadByAccountIDCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                // The requested account id is echoed back as a column, so every row carries it
                // even when no detail row matched.
                string strTmp = "select @cAccountID as cAccountID, ";
                strTmp += "BG_CtrlObject.cSysId,";
                strTmp += "iStyle,";
                strTmp += "cName,";
                strTmp += "BG_CtrlAccount_Detail.bIsStart,";
                strTmp += "CONVERT(nvarchar, CONVERT(money, BG_CtrlAccount_Detail.tStamp), 2) AS tStamp,";
                strTmp = strTmp.Remove(strTmp.Length - 1, 1);
                strTmp += " from BG_CtrlObject INNER JOIN BG_CtrlObject_Res ON BG_CtrlObject.cSysId = BG_CtrlObject_Res.cSysId LEFT OUTER JOIN " +
                          " BG_CtrlAccount_Detail ON BG_CtrlObject.cSysId = BG_CtrlAccount_Detail.cSysId " +
                          " and (BG_CtrlAccount_Detail.cAccountID = @cAccountID) ";
                // The locale filter is on the inner-joined name table, so it does not drop objects
                // that lack a detail row for the account.
                strTmp += " WHERE (BG_CtrlObject_Res.cLocalID = dbo.UDF_GetLocaleID()) order by BG_CtrlObject.cSysId";

                mLoadByAccountIDCmd = Transaction.NewCommand();
                mLoadByAccountIDCmd.CommandType = CommandType.Text;
                mLoadByAccountIDCmd.CommandText = strTmp;

                //参数
                mLoadByAccountIDCmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar, 36);
            }

            //赋值
            mLoadByAccountIDCmd.Parameters[cAccountID_Parm].Value = cAccountID;

            return mLoadByAccountIDCmd;
        }

        private SqlCommand GetInsertCmd()
        {
            // The insert writes cSysId, iStyle and bIsStart into BG_CtrlObject; tStamp is not
            // among the listed columns.
            if (mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                string strTmp = "insert into BG_CtrlObject(";
                strTmp += "cSysId,";
                strTmp += "iStyle,";
                strTmp += "bIsStart,";
                strTmp = strTmp.Remove(strTmp.Length - 1, 1);
                strTmp += ") values(";
                strTmp += "@cSysId,";
                strTmp += "@iStyle,";
                strTmp += "@bIsStart,";
                strTmp = strTmp.Remove(strTmp.Length - 1, 1);
                strTmp += ")";
                mInsertCmd.CommandText = strTmp;
                //参数
                mInsertCmd.Parameters.Add(cSysId_Parm, SqlDbType.NVarChar, 2);
                // SmallInt matches the Int16 that BindCtrlObject reads into Style.
                mInsertCmd.Parameters.Add(iStyle_Parm, SqlDbType.SmallInt);
                mInsertCmd.Parameters.Add(bIsStart_Parm, SqlDbType.Bit);
            }

            return mInsertCmd;
        }

        private SqlCommand GetDeleteCmd()
        {
            if (mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                // Rows are matched by cSysId alone; Delete treats zero affected rows as an error.
                mDeleteCmd.CommandText = "Delete from BG_CtrlObject where cSysId=@cSysId";
                mDeleteCmd.Parameters.Add(cSysId_Parm, SqlDbType.NVarChar, 2);
            }

            return mDeleteCmd;
        }

        private SqlCommand GetUpdateCmd()
        {
            if (mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;
                // Only bIsStart is changed, and the row is found by cSysId alone; Update uses
                // Stamp only to choose between this command and the insert.
                string strTmp = "UPdate BG_CtrlObject set ";
                strTmp += "bIsStart=@bIsStart,";

                strTmp = strTmp.Remove(strTmp.Length - 1, 1);
                strTmp += " where cSysId=@cSysId";
                mUpdateCmd.CommandText = strTmp;

                //参数
                mUpdateCmd.Parameters.Add(cSysId_Parm, SqlDbType.NVarChar, 2);
                mUpdateCmd.Parameters.Add(bIsStart_Parm, SqlDbType.Bit);
            }

            return mUpdateCmd;
        }
        #endregion

        #region 把数据库中的值转换到业务对象的值
        /// <summary>
        /// Maps the reader's current row to a new CtrlObject; the caller advances the reader and
        /// closes it.
        /// </summary>
        private CtrlObject BindCtrlObject(SqlDataReader dr)
        {
            CtrlObject ctrlObject = new CtrlObject();
            ctrlObject.SysId = Convert.ToString(dr[cSysId_Field]);
            ctrlObject.Style = Convert.ToInt16(dr[iStyle_Field]);
            // A null bIsStart from the left join becomes "" through Convert.ToString, and the
            // constant 0 becomes "0"; both give false. Any other value goes through
            // Convert.ToBoolean, so a bit of 1 gives true.
            if (Convert.ToString(dr[bIsStart_Field]) == "" || Convert.ToString(dr[bIsStart_Field]) == null || Convert.ToString(dr[bIsStart_Field]) == "0")
            {
                ctrlObject.IsStart = false;
            }
            else
            {
                ctrlObject.IsStart = Convert.ToBoolean(dr[bIsStart_Field]);
            }

            ctrlObject.Stamp = Convert.ToString(dr[tStamp_Field]);
            ctrlObject.Name = Convert.ToString(dr[cName_Field]);
            // This is "" for rows from the all-objects query and the requested id for rows from
            // the per-account query.
            ctrlObject.CtrlAccountId = Convert.ToString(dr[cAccountID_Field]);
            return ctrlObject;
        }

        #endregion
     
        #region 公共方法

        //获取指定账套下的CtrlObjects
        public CtrlObjectCollection GetCtrlObjects(string cAccountID)
        {
            // The reader is closed before returning, so the connection is free for the next
            // command; with SqlClient a connection allows only one open reader unless multiple
            // active result sets are enabled.
            Transaction.Open();
            try
            {
                CtrlObjectCollection coll = new CtrlObjectCollection();
                // Returns every localized object with this account's start flag and detail
                // timestamp; for example, an account with no detail rows yields all objects with
                // IsStart false and an empty Stamp.
                SqlDataReader dr = GetLoadCmdByAccountID(cAccountID).ExecuteReader();
                while (dr.Read())
                {
                    coll.Add(BindCtrlObject(dr));
                }

                dr.Close();

                return coll;

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                Transaction.Close();

            }

        }

        /// <summary>
        /// Returns true when at least one row exists for the id under the current locale's name
        /// join; an object with no name row for that locale counts as absent.
        /// </summary>
        public bool Contains(string sysid)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(sysid).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Returns all localized objects without account state, ordered by cSysId; Stamp comes from
        /// BG_CtrlObject's own timestamp.
        /// </summary>
        public CtrlObjectCollection GetCtrlObjects()
        {
            Transaction.Open();
            try
            {
                CtrlObjectCollection coll = new CtrlObjectCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    coll.Add(BindCtrlObject(dr));
                }
                dr.Close();
                return coll;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 检测是否启用控制规则
        /// </summary>
        public bool CheckForCtrlRuleStart()
        {
            Transaction.Open();
            try
            {
                bool result = false;
                // Only the first row is read; the query's content beyond existence is not used.
                SqlDataReader dr = GetLoadForStartCtrlRuleCmd().ExecuteReader();
                if (dr.Read())
                {
                    result = true;
                }
                dr.Close();

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        private bool ValidityData(CtrlObjectCollection objs)
        {
            return true;
        }

        /// <summary>
        /// Saves the whole collection in one serializable transaction; a failure on any object
        /// rolls back every earlier write in the batch.
        /// </summary>
        public void Update(CtrlObjectCollection objs)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                ValidityData(objs);
                foreach (CtrlObject obj in objs)
                {
                    // An empty Stamp selects the insert, and any other value selects the update.
                    if (obj.Stamp != "")
                    {
                        // Each GetUpdateCmd call returns the same cached instance while the
                        // transaction state is unchanged, so the values set here are the ones
                        // executed on the next line.
                        GetUpdateCmd().Parameters[cSysId_Parm].Value = obj.SysId;
                        GetUpdateCmd().Parameters[bIsStart_Parm].Value = obj.IsStart;

                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        GetInsertCmd().Parameters[cSysId_Parm].Value = obj.SysId;
                        GetInsertCmd().Parameters[iStyle_Parm].Value = obj.Style;
                        GetInsertCmd().Parameters[bIsStart_Parm].Value = obj.IsStart;
                        GetInsertCmd().ExecuteNonQuery();
                    }
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }

        }

        /// <summary>
        /// Expects a root element whose children each hold an AccountID and CtrlObject nodes
        /// carrying SysID and bChecked; lstVersion is the version code to make effective. Returns
        /// "True" on success and throws otherwise.
        /// </summary>
        public string Update(string sCtrlObjectsXML, string lstVersion, CtrlAccountCollection objCtrlAccountCollection)
        {
            bool result = true;
            string iVersion1 = "";
            string iVersion2 = "";

            Transaction.Open();
            // Everything up to the outer commit, including work done by the other access classes
            // given this.Transaction, belongs to this one transaction.
            Transaction.Begin();

            try
            {

                CtrlAccountAccess objCtrlAccountAccess = new CtrlAccountAccess(GetLoginData(), this.Transaction);
                //重新生成BG_CtrlAccount_Detail表中的数据
                XmlDocument objXmlDoc = new XmlDocument();
                objXmlDoc.LoadXml(sCtrlObjectsXML);

                XmlElement objElement = objXmlDoc.DocumentElement;

                SqlCommand cmd = new SqlCommand();

                //从xml数据取出当前操作账套的cAccoundID

                foreach (XmlNode objXmlNode in objElement.ChildNodes)
                {
                    // Each child of the root describes one account and the control objects chosen
                    // for it.
                    string AccountID = objXmlNode.SelectSingleNode("AccountID").InnerText;

                    // One command is built per account: @cAccountID stays fixed for it, while
                    // @cSysId is set before each statement runs.
                    cmd = Transaction.NewCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(cAccountID_Parm, SqlDbType.NVarChar).Value = AccountID;
                    cmd.Parameters.Add(cSysId_Parm, SqlDbType.NVarChar);

                    // The account's current state is read before anything changes, so the previous
                    // start flag of each object is still known below.
                    CtrlObjectCollection colCtrlObject = GetCtrlObjects(AccountID);

                    ArrayList lstSql = new ArrayList();
                    ArrayList lstSysId = new ArrayList();

                    foreach (XmlNode objNode in objXmlNode.SelectNodes("CtrlObject"))
                    {
                        string sInsert = "insert into BG_CtrlAccount_Detail(";
                        sInsert += "cAccountID,";
                        sInsert += "cSysId,";
                        sInsert += "bIsStart,";
                        sInsert = sInsert.Remove(sInsert.Length - 1, 1);
                        sInsert += ") values(";
                        sInsert += "@cAccountID,";
                        sInsert += "@cSysId,";
                        // Only the exact text "true" starts the object. Otherwise, an object that
                        // is currently started for this account must first be cancelled through
                        // clsControlClass, and a refusal aborts the whole operation.
                        if (objNode.SelectSingleNode("bChecked").InnerText == "true")
                        {
                            sInsert += "1,";
                        }
                        else
                        {
                            if (colCtrlObject.Contains(objNode.SelectSingleNode("SysID").InnerText))
                            {
                                if (colCtrlObject[objNode.SelectSingleNode("SysID").InnerText].IsStart)
                                {
                                    clsControlClass objControl = new clsControlClass();
                                    // The control component is set up against the current login's
                                    // UfDbName before the cancel call.
                                    objControl.InitBudget(GetLoginData().UfDbName);

                                    //停用条件为已经启用时清除数据
                                    if (!objControl.CancelStartCtrlObject("{" + AccountID.ToUpper() + "}", objNode.SelectSingleNode("SysID").InnerText))
                                    {
                                        CtrlAccount objCtrlAccount = objCtrlAccountAccess.GetCtrlAccount(AccountID);
                                        // The error names the account's server and data source,
                                        // followed by the message text left in the control
                                        // component's ShareString.
                                        string sErr = "(服务器：" + objCtrlAccount.ServerCode + "，账套" + objCtrlAccount.DataSource + ")" + objControl.ShareString;

                                        throw new Exception(sErr);
                                    }
                                    sInsert += "0,";

                                }
                                else
                                {
                                    sInsert += "0,";
                                }
                            }
                            else
                            {
                                sInsert += "0,";
                            }
                        }

                        // Each object queues a delete and then an insert with its SysID in
                        // matching positions; for objects A and B the lists become delete, insert,
                        // delete, insert and A, A, B, B.
                        cmd.CommandText = "Delete from BG_CtrlAccount_Detail where cAccountID=@cAccountID and cSysId = @cSysId";
                        lstSql.Add(cmd.CommandText);
                        lstSysId.Add(objNode.SelectSingleNode("SysID").InnerText);

                        sInsert = sInsert.Remove(sInsert.Length - 1, 1);
                        sInsert += ")";
                        // The start flag is written into the SQL text as a literal 1 or 0, not
                        // passed as a parameter.
                        cmd.CommandText = sInsert;
                        lstSql.Add(cmd.CommandText);
                        lstSysId.Add(objNode.SelectSingleNode("SysID").InnerText);

                    }

                    // The statements run only after the whole node loop, so every cancel check for
                    // an account finishes before any of its detail rows change.
                    for (int i = 0; i < lstSql.Count; i++)
                    {
                        cmd.CommandText = Convert.ToString(lstSql[i]);
                        cmd.Parameters[cSysId_Parm].Value = lstSysId[i];
                        cmd.ExecuteNonQuery();
                    }
                }

                CtrlVersionAccess versionAccess = new CtrlVersionAccess(GetLoginData(), this.Transaction);
                CtrlVersionCollection ver = new CtrlVersionCollection();
                ver = versionAccess.GetCtrlVersions();

                // The first stored version is treated as the current one; if it already equals
                // lstVersion, no version work is done.
                if (ver.Count > 0)
                {
                    iVersion1 = ((CtrlVersion)ver.Values[0]).VersionCode;
                    if (((CtrlVersion)ver.Values[0]).VersionCode != lstVersion)
                    {
                        VersionAccess vsAccess = new VersionAccess(GetLoginData(), this.Transaction);
                        // lstVersion must still exist as a budget version; otherwise the whole
                        // operation is rolled back with a message asking the user to choose again.
                        if (!vsAccess.IsVesionExist(lstVersion))
                        {
                            throw new Exception("编码为" + lstVersion + "的预算版本已经被修改或者被删除，请重新选择生效版本！");
                        }

                        ver.Clear();
                        // The stored version is deleted and replaced with a single new entry whose
                        // empty Stamp marks it as new for versionAccess.Update.
                        versionAccess.Delete();

                        SELSARO.U8.Budget.BO.CtrlVersion verItem = new CtrlVersion();
                        verItem.Stamp = "";
                        verItem.VersionCode = lstVersion;
                        ver.Add(verItem);
                        versionAccess.Update(ver);

                        //因为预算版本控制的变化，其相应的控制对象也有所变化，故作相应的更改
                        CtrlRulesMasterCollection colCtrlRulesMaster = new CtrlRulesMasterAccess(GetLoginData(), Transaction).GetCtrlRulesMasters();
                        if (colCtrlRulesMaster.Count > 0)
                        {
                            // For each rules master, the smallest period among its detail rules is
                            // found and passed to SaveCtrlFactDatas, which rebuilds that master's
                            // constraint data.
                            foreach (CtrlRulesMaster item in colCtrlRulesMaster)
                            {
                                //某个观察项的明细控制规则信息获取
                                CtrlRulesDetailCollection colCtrlRulesDetail = new CtrlRulesDetailAccess(GetLoginData(), Transaction).GetCtrlRulesDetails(item.ID);

                                ControlRuleAddAccess ctrlRuleAddAccess = new ControlRuleAddAccess(GetLoginData(), Transaction);
                                //返回某个观察项最细控制规则中涉及的最小会计期间
                                string MinPeriodInCtrlDetail = ctrlRuleAddAccess.GetSmallerPeriod(colCtrlRulesDetail);

                                //通过该观察项和最小会计期间构造其约束条件，并手动启用之
                                ctrlRuleAddAccess.SaveCtrlFactDatas(item, MinPeriodInCtrlDetail);
                            }
                        }


                        iVersion2 = lstVersion;
                        MakingServiceAccess MakingAccess = new MakingServiceAccess(GetLoginData(), this.Transaction);
                        try
                        {
                            // Execution data is adjusted from the old version code to the new one.
                            // Dispose is placed in finally so the helper is released even when the
                            // adjustment throws.
                            MakingAccess.AdjustExecDataForDynamic(iVersion1, iVersion2);
                        }
                        finally
                        {
                            if (MakingAccess != null)
                                MakingAccess.Dispose();
                        }
                        //清除循环次数在版本控制条件关闭之后已经被更改的表格
                        MakingListAccess objMakingListAccess = new MakingListAccess(GetLoginData(), this.Transaction);
                        try
                        {
                            objMakingListAccess.AdjustExecDatasForLists(iVersion2);
                        }
                        finally
                        {
                            if (objMakingListAccess != null)
                                objMakingListAccess.Dispose();
                        }

                    }
                }
                else
                {
                    // No version is stored yet, so lstVersion is saved as the first one and the
                    // adjustments run with an empty old version.
                    ver.Clear();

                    SELSARO.U8.Budget.BO.CtrlVersion verItem = new CtrlVersion();
                    verItem.Stamp = "";
                    verItem.VersionCode = lstVersion;
                    ver.Add(verItem);
                    versionAccess.Update(ver);


                    iVersion1 = "";
                    iVersion2 = lstVersion;

                    MakingServiceAccess MakingAccess = new MakingServiceAccess(GetLoginData(), this.Transaction);
                    try
                    {
                        MakingAccess.AdjustExecDataForDynamic(iVersion1, iVersion2);
                    }
                    finally
                    {
                        if (MakingAccess != null)
                            MakingAccess.Dispose();
                    }
                    //清除循环次数在版本控制条件关闭之后已经被更改的表格
                    MakingListAccess objMakingListAccess = new MakingListAccess(GetLoginData(), this.Transaction);
                    try
                    {
                        objMakingListAccess.AdjustExecDatasForLists(iVersion2);
                    }
                    finally
                    {
                        if (objMakingListAccess != null)
                            objMakingListAccess.Dispose();
                    }

                }

                //保存账套控制数据
                objCtrlAccountAccess.Update(objCtrlAccountCollection);

                // The control accounts are read back after saving, so the loop below covers the
                // stored list rather than the input collection.
                CtrlAccountCollection CtrlAccounts = new CtrlAccountCollection();
                CtrlAccounts = objCtrlAccountAccess.GetCtrlAccounts();

                foreach (CtrlAccount objCtrlAccount in CtrlAccounts)
                {

                    //生成数据源对象
                    LoginData objLoginData = new LoginData();
                    // This login object carries only the target account's connection string and is
                    // used to build the per-account access object.
                    objLoginData.AccountDatabaseConnectionString = objCtrlAccount.ConnString;

                    // Each account gets its own transaction wrapper; the view statement runs on
                    // the separate connection conn instead.
                    TransactionWrapper transaction = new TransactionWrapper(objCtrlAccount.ConnString, null);

                    SqlConnection conn = new SqlConnection(objCtrlAccount.ConnString);
                    conn.Open();

                    try
                    {

                        transaction.Open();
                        transaction.Begin(IsolationLevel.Serializable);

                        //清除账套对象
                        BudgetAccountAccess objBudgetAccountAccess;
                        objBudgetAccountAccess = new BudgetAccountAccess(objLoginData, transaction);
                        // The account's budget-account rows are deleted, and one row with
                        // AccountID "1" is written back that points at the current login's
                        // database and carries the control account's id.
                        objBudgetAccountAccess.Delete();

                        //插入账套对象
                        BudgetAccountCollection objBudgetAccountCollection = new BudgetAccountCollection();
                        BudgetAccount objBudgetAccount = new BudgetAccount();
                        objBudgetAccount.AccountID = "1";
                        objBudgetAccount.Stamp = "";
                        objBudgetAccount.DataSource = GetLoginData().DataSource;
                        objBudgetAccount.ServerCode = GetLoginData().Server;
                        objBudgetAccount.UserName = "";
                        objBudgetAccount.UserPassword = "";
                        objBudgetAccount.ConnString = GetLoginData().AccountDatabaseConnectionString;
                        objBudgetAccount.CtrlAccountID = objCtrlAccount.AccountID;
                        objBudgetAccountCollection.Add(objBudgetAccount);
                        objBudgetAccountAccess.Update(objBudgetAccountCollection);


                        SqlCommand cmdView = new SqlCommand();

                        cmdView.Connection = conn;

                        //不支持跨服务器控制
                        string sServer = LoginData.GetServerName(GetLoginData().AccountDatabaseConnectionString);
                        string sServer1 = LoginData.GetServerName(objLoginData.AccountDatabaseConnectionString);
                        // Server names are compared without regard to case. On a mismatch the
                        // AppException (code 9999) rolls back this account's transaction and,
                        // through the rethrow, the outer one.
                        if (sServer.ToUpper() != sServer1.ToUpper())
                        {
                            throw new AppException(LoginData.GetServerName(objLoginData.AccountDatabaseConnectionString) + "服务器的"
                                + LoginData.GetAccName(objLoginData.AccountDatabaseConnectionString) + "账套不支持跨服务器控制！", 9999);
                        }
                        // The view in the account database selects distinct items used by rules
                        // masters in the current login's database through three-part names, which
                        // is why both databases must sit on one server.
                        cmdView.CommandText = "ALTER  view BG_V_CtrlItem as select distinct b.cItemCode,b.cItemName from "
                            + LoginData.GetAccName(GetLoginData().AccountDatabaseConnectionString) + ".dbo.BG_CtrlRulesMaster a inner join "
                            + LoginData.GetAccName(GetLoginData().AccountDatabaseConnectionString) + ".dbo.BG_Item b on b.cItemCode=a.cItemCode ";

                        cmdView.ExecuteNonQuery();

                        // Each account's own transaction commits here, before the outer commit at
                        // the end.
                        transaction.Commit();

                    }
                    catch (Exception ex)
                    {

                        transaction.RollBack();

                        throw ex;
                    }
                    finally
                    {
                        // Both the view connection and the account's wrapper are closed whether
                        // the account succeeded or failed.
                        conn.Close();
                        transaction.Close();
                    }
                }


                // The outer transaction commits only after every control account has been
                // processed without an exception.
                Transaction.Commit();

                return result.ToString();
            }
            catch (Exception ex)
            {
                result = false;
                // Any failure, including one rethrown from an account's own block, rolls back the
                // outer transaction before propagating.
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Deletes one object in a serializable transaction; when no row matches the id, it throws
        /// AppException "System.Err.Delete" and rolls back.
        /// </summary>
        public void Delete(string sysid)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                GetDeleteCmd().Parameters[cSysId_Parm].Value = sysid;
                if (GetDeleteCmd().ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete");
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }

        }
        #endregion

    }

}
