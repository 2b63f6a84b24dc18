/*
 * Reads and writes rows of BG_CtrlRulesDetail, each keyed by cID plus cSequenceNum, through the
 * connection and transaction wrapper held by AccessBase. Each statement is a SqlCommand built once
 * from the column and parameter constants and cached in a field. A getter rebuilds its command
 * when a SQL transaction exists but the cached command carries none. Reads open the wrapper, run
 * one command and close it again, while Update and Delete also begin a serializable transaction
 * and then commit or roll back. Update first runs ValidityData, which checks each row's Stamp
 * against the database copy and clears the Stamp of rows no longer in the table, so the later
 * choice between update and insert depends on that step.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 控制规则明细表
    /// </summary>
	public class CtrlRulesDetailAccess : AccessBase
	{
        #region 常量定义

        #region 参数定义

        /// <summary>
        /// Parameter names used both in the command text and in the Parameters lookups; each must
        /// match its placeholder exactly or the lookup by name fails.
        /// </summary>
        private const string cID_Parm = "@cID";
        private const string cSequenceNum_Parm = "@cSequenceNum";
        private const string iPeriod_Parm = "@iPeriod";
        private const string cTargetCode_Parm = "@cTargetCode";
        private const string iCtrlType_Parm = "@iCtrlType";
        private const string cCtrlSign_Parm = "@cCtrlSign";
        private const string fCtrlPoint_Parm = "@fCtrlPoint";
        private const string iCtrlMode_Parm = "@iCtrlMode";
        private const string cCaliberGroupCode_Parm = "@cCaliberGroupCode";
        
        #endregion

        #region 域定义

        /// <summary>
        /// Column names of BG_CtrlRulesDetail, also used as keys when reading values from the data
        /// reader.
        /// </summary>
        private const string cID_Field = "cID";
        private const string cSequenceNum_Field = "cSequenceNum";
        private const string iPeriod_Field = "iPeriod";
        private const string cTargetCode_Field = "cTargetCode";
        private const string iCtrlType_Field = "iCtrlType";
        private const string cCtrlSign_Field = "cCtrlSign";
        private const string fCtrlPoint_Field = "fCtrlPoint";
        private const string iCtrlMode_Field = "iCtrlMode";
        private const string cCaliberGroupCode_Field = "cCaliberGroupCode";
        /// <summary>
        /// Alias given to the converted timestamp in every select so BindCtrlRulesDetail can read
        /// it under this name; it has no parameter because it is only read, never written.
        /// </summary>
        private const string tStamp_Field = "tStamp";
        
        #endregion

        #endregion

        #region 成员变量定义

        /// <summary>
        /// Cached commands, one per statement; each getter rebuilds its own when it is null or when
        /// a SQL transaction exists and the cached command carries no transaction.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByIDCmd;
        private SqlCommand mLoadByIDSequenceNumCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mUpdateCmd;

        #endregion

        #region 取得Command对象部份

        /// <summary>
        /// 取全部选择的SqlCommand
        /// </summary>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetLoadCmd()
        {
            // The cached command is reused only if it exists and either already carries a
            // transaction or no SQL transaction is open; otherwise a fresh one is made from the
            // wrapper.
            if (!(mLoadCmd != null && (mLoadCmd.Transaction != null || !this.Transaction.IsSqlTransactionExist)))
            {
                mLoadCmd = this.Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                string strCmd = "select ";

                strCmd += cID_Field + ",";
                strCmd += cSequenceNum_Field + ",";
                strCmd += iPeriod_Field + ",";
                strCmd += cTargetCode_Field + ",";
                strCmd += iCtrlType_Field + ",";
                strCmd += cCtrlSign_Field + ",";
                strCmd += fCtrlPoint_Field + ",";
                strCmd += iCtrlMode_Field + ",";
                strCmd += cCaliberGroupCode_Field + ",";
                // The timestamp is turned into text through a money conversion, so Stamp holds a
                // string that ValidityData can compare directly with the one the caller sends
                // back.
                strCmd += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS " + tStamp_Field + ",";

                // Each column was appended with a trailing comma, so removing the last character
                // drops the final one before the from clause, e.g. "...,tStamp," becomes
                // "...,tStamp"; rows come back sorted by cID, then cSequenceNum.
                strCmd = strCmd.Remove(strCmd.Length - 1, 1)
                    + " from BG_CtrlRulesDetail order by cID,cSequenceNum";

                mLoadCmd.CommandText = strCmd;
            }

            return mLoadCmd;
        }

        /// <summary>
        /// 根据给定条件查出记录的SqlCommand
        /// </summary>
        /// <param name="id">记录的主键ID</param>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetLoadCmd(string id)
        {
            // Same reuse rule as the unfiltered load; the id parameter is created only when the
            // command is rebuilt.
            if (!(mLoadByIDCmd != null && (mLoadByIDCmd.Transaction != null || !this.Transaction.IsSqlTransactionExist)))
            {
                string strCmd = "select ";

                strCmd += cID_Field + ",";
                strCmd += cSequenceNum_Field + ",";
                strCmd += iPeriod_Field + ",";
                strCmd += cTargetCode_Field + ",";
                strCmd += iCtrlType_Field + ",";
                strCmd += cCtrlSign_Field + ",";
                strCmd += fCtrlPoint_Field + ",";
                strCmd += iCtrlMode_Field + ",";
                strCmd += cCaliberGroupCode_Field + ",";
                strCmd += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS " + tStamp_Field + ",";

                strCmd = strCmd.Remove(strCmd.Length - 1, 1)
                    + " from BG_CtrlRulesDetail where "
                    + cID_Field + "=" + cID_Parm
                    + " order by cID,cSequenceNum";

                mLoadByIDCmd = this.Transaction.NewCommand();
                mLoadByIDCmd.CommandType = CommandType.Text;
                mLoadByIDCmd.CommandText = strCmd;
                mLoadByIDCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar,36);
            }

            // The id is set on every call, including when the cached command is reused, so a
            // reused command never keeps the previous caller's value.
            mLoadByIDCmd.Parameters[cID_Parm].Value = id;
            return mLoadByIDCmd;
        }

        /// <summary>
        /// 根据给定条件查出记录的SqlCommand
        /// </summary>
        /// <param name="id">记录的主键ID</param>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetLoadCmd(string id, string SequenceNum)
        {
            // Filters on both key columns; GetCtrlRulesDetail, Contains and the single-row path of
            // ValidityData all go through this command.
            if (!(mLoadByIDSequenceNumCmd != null && (mLoadByIDSequenceNumCmd.Transaction != null || !this.Transaction.IsSqlTransactionExist)))
            {
                string strCmd = "select ";

                strCmd += cID_Field + ",";
                strCmd += cSequenceNum_Field + ",";
                strCmd += iPeriod_Field + ",";
                strCmd += cTargetCode_Field + ",";
                strCmd += iCtrlType_Field + ",";
                strCmd += cCtrlSign_Field + ",";
                strCmd += fCtrlPoint_Field + ",";
                strCmd += iCtrlMode_Field + ",";
                strCmd += cCaliberGroupCode_Field + ",";
                strCmd += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS " + tStamp_Field + ",";

                strCmd = strCmd.Remove(strCmd.Length - 1, 1)
                    + " from BG_CtrlRulesDetail where "
                    + cID_Field + "=" + cID_Parm
                    + " and " + cSequenceNum_Field + "=" + cSequenceNum_Parm
                    + " order by cID,cSequenceNum";

                mLoadByIDSequenceNumCmd = this.Transaction.NewCommand();
                mLoadByIDSequenceNumCmd.CommandType = CommandType.Text;
                mLoadByIDSequenceNumCmd.CommandText = strCmd;
                mLoadByIDSequenceNumCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar, 36);
                mLoadByIDSequenceNumCmd.Parameters.Add(cSequenceNum_Parm, SqlDbType.Int);
            }

            mLoadByIDSequenceNumCmd.Parameters[cID_Parm].Value = id;
            // The sequence number arrives as a string and is assigned to an Int parameter, so it
            // has to be text that converts to an integer when the command runs.
            mLoadByIDSequenceNumCmd.Parameters[cSequenceNum_Parm].Value = SequenceNum;
            return mLoadByIDSequenceNumCmd;
        }

        /// <summary>
        /// 新增纪录的SqlCommand
        /// </summary>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetInsertCmd()
        {
            if (!(mInsertCmd != null && (mInsertCmd.Transaction != null || !this.Transaction.IsSqlTransactionExist)))
            {
                mInsertCmd = this.Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                // tStamp is not in the column list, so the insert never supplies a value for it.
                string strCmd = "insert into BG_CtrlRulesDetail(";

                strCmd += cID_Field + ",";
                strCmd += cSequenceNum_Field + ",";
                strCmd += iPeriod_Field + ",";
                strCmd += cTargetCode_Field + ",";
                strCmd += iCtrlType_Field + ",";
                strCmd += cCtrlSign_Field + ",";
                strCmd += fCtrlPoint_Field + ",";
                strCmd += iCtrlMode_Field + ",";
                strCmd += cCaliberGroupCode_Field + ",";

                // The same trailing-comma trim is used twice, once to close the column list and
                // once to close the values list, and the two lists must name their entries in the
                // same order.
                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + ") values(";

                strCmd += cID_Parm + ",";
                strCmd += cSequenceNum_Parm + ",";
                strCmd += iPeriod_Parm + ",";
                strCmd += cTargetCode_Parm + ",";
                strCmd += iCtrlType_Parm + ",";
                strCmd += cCtrlSign_Parm + ",";
                strCmd += fCtrlPoint_Parm + ",";
                strCmd += iCtrlMode_Parm + ",";
                strCmd += cCaliberGroupCode_Parm + ",";

                strCmd = strCmd.Remove(strCmd.Length - 1, 1) + ")";

                mInsertCmd.CommandText = strCmd;
                
                // Types and sizes here are the same as in GetUpdateCmd; Update fills both commands
                // by parameter name, so a change to one column's type belongs in both places.
                mInsertCmd.Parameters.Add(cID_Parm,SqlDbType.NVarChar,36);
                mInsertCmd.Parameters.Add(cSequenceNum_Parm, SqlDbType.Int);
                mInsertCmd.Parameters.Add(iPeriod_Parm, SqlDbType.Int);
                mInsertCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NChar, 8);
                mInsertCmd.Parameters.Add(iCtrlType_Parm, SqlDbType.SmallInt);
                mInsertCmd.Parameters.Add(cCtrlSign_Parm, SqlDbType.NVarChar, 10);
                mInsertCmd.Parameters.Add(fCtrlPoint_Parm, SqlDbType.Float);
                mInsertCmd.Parameters.Add(iCtrlMode_Parm, SqlDbType.SmallInt);
                mInsertCmd.Parameters.Add(cCaliberGroupCode_Parm, SqlDbType.NVarChar, 20);
            }

            // No parameter values are set here; Update assigns all nine before each execution.
            return mInsertCmd;
        }

        /// <summary>
        /// 删除纪录的SqlCommand
        /// </summary>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetDeleteCmd()
        {
            if (!(mDeleteCmd != null && (mDeleteCmd.Transaction != null || !this.Transaction.IsSqlTransactionExist)))
            {
                mDeleteCmd = this.Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                // Matches on both key columns, so one call removes at most the single row with
                // that cID and cSequenceNum.
                mDeleteCmd.CommandText = "Delete from BG_CtrlRulesDetail where "
                    + cID_Field + "=" + cID_Parm
                    + " and " + cSequenceNum_Field + "=" + cSequenceNum_Parm;

                mDeleteCmd.Parameters.Add(cID_Parm, SqlDbType.NVarChar, 36);
                mDeleteCmd.Parameters.Add(cSequenceNum_Parm, SqlDbType.Int);
            }

            return mDeleteCmd;
        }

        /// <summary>
        /// 更新纪录的SqlCommand
        /// </summary>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetUpdateCmd()
        {
            if (!(mUpdateCmd != null && (mUpdateCmd.Transaction != null || !this.Transaction.IsSqlTransactionExist)))
            {
                mUpdateCmd = this.Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;
                string strCmd = "UPdate BG_CtrlRulesDetail set ";

                // cSequenceNum is set from the same parameter the where clause matches on, so an
                // update never changes a row's sequence number.
                strCmd += cSequenceNum_Field + "=" + cSequenceNum_Parm + ",";
                strCmd += iPeriod_Field + "=" + iPeriod_Parm + ",";
                strCmd += cTargetCode_Field + "=" + cTargetCode_Parm + ",";
                strCmd += iCtrlType_Field + "=" + iCtrlType_Parm + ",";
                strCmd += cCtrlSign_Field + "=" + cCtrlSign_Parm + ",";
                strCmd += fCtrlPoint_Field + "=" + fCtrlPoint_Parm + ",";
                strCmd += iCtrlMode_Field + "=" + iCtrlMode_Parm + ",";
                strCmd += cCaliberGroupCode_Field + "=" + cCaliberGroupCode_Parm + ",";

                // Drops the trailing comma before the where clause. The where clause matches on
                // the key, cID and cSequenceNum.
                strCmd = strCmd.Remove(strCmd.Length - 1, 1)
                    + " where "
                    + cID_Field + "=" + cID_Parm
                    + " and " + cSequenceNum_Field + "=" + cSequenceNum_Parm;

                mUpdateCmd.CommandText = strCmd;

                mUpdateCmd.Parameters.Add(cID_Parm,SqlDbType.NVarChar,36);
                mUpdateCmd.Parameters.Add(cSequenceNum_Parm, SqlDbType.Int);
                mUpdateCmd.Parameters.Add(iPeriod_Parm, SqlDbType.Int);
                mUpdateCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NChar, 8);
                mUpdateCmd.Parameters.Add(iCtrlType_Parm, SqlDbType.SmallInt);
                mUpdateCmd.Parameters.Add(cCtrlSign_Parm, SqlDbType.NVarChar, 10);
                mUpdateCmd.Parameters.Add(fCtrlPoint_Parm, SqlDbType.Float);
                mUpdateCmd.Parameters.Add(iCtrlMode_Parm, SqlDbType.SmallInt);
                mUpdateCmd.Parameters.Add(cCaliberGroupCode_Parm, SqlDbType.NVarChar, 20);
            }

            // As with the insert command, Update fills in the values for each row.
            return mUpdateCmd;
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// Hands the login data and transaction wrapper to AccessBase; every command in this class
        /// is created through this.Transaction.
        /// </summary>
        public CtrlRulesDetailAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin,objTrans)
        {}

        #endregion

        #region 绑定数据
        
        /// <summary>
        /// 把DataReader与表实体类绑定，返回绑定的数据
        /// </summary>
        /// <param name="dr">存放记录的DataReader</param>
        /// <returns>表实体类</returns>
        private CtrlRulesDetail BindCtrlRulesDetail(SqlDataReader dr)
        {
            CtrlRulesDetail objCtrlRulesDetail = new CtrlRulesDetail();
            objCtrlRulesDetail.ID = Convert.ToString(dr[cID_Field]);
            objCtrlRulesDetail.SequenceNum = Convert.ToInt32(dr[cSequenceNum_Field]);
            objCtrlRulesDetail.Period = Convert.ToInt32(dr[iPeriod_Field]);
            objCtrlRulesDetail.TargetCode = Convert.ToString(dr[cTargetCode_Field]);
            objCtrlRulesDetail.CtrlType = Convert.ToInt32(dr[iCtrlType_Field]);
            objCtrlRulesDetail.CtrlSign = Convert.ToString(dr[cCtrlSign_Field]);
            objCtrlRulesDetail.CtrlPoint = Convert.ToDouble(dr[fCtrlPoint_Field]);
            objCtrlRulesDetail.CtrlMode = Convert.ToInt32(dr[iCtrlMode_Field]);
            objCtrlRulesDetail.CtrlCaliberGroupCode = Convert.ToString(dr[cCaliberGroupCode_Field]);
            objCtrlRulesDetail.Stamp = Convert.ToString(dr[tStamp_Field]);

            return objCtrlRulesDetail;
        }
        #endregion

        #region 权限访问

        #region 单条数据读取

        /// <summary>
        /// 根据连接条件读取数据，返回一笔控制规则明细表数据
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>控制规则明细表实体类</returns>
        public CtrlRulesDetail GetCtrlRulesDetail(string id,string SequenceNum)
        {
            // Opens the wrapper for this read only; the finally block closes it whether a row is
            // found, none is found or the query fails.
            this.Transaction.Open();

            try
            {
                SqlDataReader dr = GetLoadCmd(id, SequenceNum).ExecuteReader();
                CtrlRulesDetail objCtrlRulesDetail;

                // Only the first row is read; if no row matches the key, null is returned rather
                // than an exception.
                if (dr.Read())
                {
                    objCtrlRulesDetail = BindCtrlRulesDetail(dr);
                    dr.Close();
                    return objCtrlRulesDetail;
                }
                dr.Close();
                return null;
            }
            catch (System.Exception exc)
            {
                throw exc;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
		#endregion
        
        #region 多条数据读取

        /// <summary>
        /// 根据连接条件读取数据，返回多笔控制规则明细表数据
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>控制规则明细表实体类集合</returns>
        public CtrlRulesDetailCollection GetCtrlRulesDetails(string id)
        {
            this.Transaction.Open();

            try
            {
                // Collects every row whose cID equals id, in sequence order; an unknown id gives
                // an empty collection, not null.
                CtrlRulesDetailCollection objs = new CtrlRulesDetailCollection();
                SqlDataReader dr = GetLoadCmd(id).ExecuteReader();

                while (dr.Read())
                {
                    CtrlRulesDetail obj = BindCtrlRulesDetail(dr);
                    objs.Add(obj);
                }
                dr.Close();
                return objs;
            }
            catch (System.Exception exc)
            {
                // Any failure is rethrown as a plain Exception whose message carries the "Err:"
                // prefix, so callers see neither the original exception type nor its stack.
                throw new Exception( "Err:"+ exc.Message);
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        #endregion

        /// <summary>
        /// 根据连接条件总检数据，是否存在一笔控制规则明细表数据
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>存在返回true,不存在返回false</returns>
        public bool Contains(string id,string SequenceNum)
        {
            this.Transaction.Open();

            try
            {
                // Runs the same key query as GetCtrlRulesDetail but only checks whether a row came
                // back, without binding it.
                SqlDataReader dr = GetLoadCmd(id, SequenceNum).ExecuteReader();

                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
            }
            catch (System.Exception exc)
            {
                throw exc;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        #endregion

        #region 数据库操作

        /// <summary>
        /// 读取多笔控制规则明细表数据
        /// </summary>
        /// <returns>控制规则明细表实体类集合</returns>
        public CtrlRulesDetailCollection GetCtrlRulesDetails()
        {
            this.Transaction.Open();

            try
            {
                CtrlRulesDetailCollection objs = new CtrlRulesDetailCollection();
                // Loads the whole table, sorted by cID, then cSequenceNum; ValidityData uses this
                // when the batch does not hold exactly one row.
                SqlDataReader dr = GetLoadCmd().ExecuteReader();

                while (dr.Read())
                {
                    objs.Add(BindCtrlRulesDetail(dr));
                }
                dr.Close();
                return objs;
            }
            catch (System.Exception exc)
            {
                throw exc;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        #region 数据合法性校验
            /// <summary>
            /// 数据合法性校验
            /// </summary>
            /// <param name="objs">要保存的数据集合</param>
            /// <returns>合法为真</returns>
            private bool ValidityData(CtrlRulesDetailCollection objs)
            {
                //从库里面读出来的数据集合
                CtrlRulesDetailCollection dbobjs = new CtrlRulesDetailCollection();
                //只有一条数据
                if (objs.Count == 1)
                {
                    // A single incoming row is checked against just its own database row, fetched
                    // by key; if that row is missing, dbobjs stays empty.
                    foreach (CtrlRulesDetail objItem in objs)
                    {
                        CtrlRulesDetail objdb = GetCtrlRulesDetail(objItem.ID,objItem.SequenceNum.ToString());
                        if (objdb != null)
                            dbobjs.Add(objdb);
                    }
                }
                else  //多条数据
                {
                    // With zero or several incoming rows the whole table is loaded instead, so the
                    // cost of validation grows with the table, not with the batch.
                    dbobjs = GetCtrlRulesDetails();
                }
                //比较入库更新时间戳
                foreach (CtrlRulesDetail objItem in objs)
                {
                    // An empty Stamp marks a row the caller treats as new; if a row with the same
                    // key already exists, the save is refused with the System.Err.Insert message
                    // key.
                    if (objItem.Stamp.ToString() == "")
                    {
                        // Rows are looked up by ID, "#" and sequence number, e.g. ID "R1" with
                        // sequence 3 gives "R1#3".
                        if (dbobjs.Contains(objItem.ID + "#" + objItem.SequenceNum))
                        {
                            throw new AppException("System.Err.Insert", new string[0]);
                        }
                    }
                    else
                    {
                        if (dbobjs.Contains(objItem.ID + "#" + objItem.SequenceNum))
                        {
                            // A differing Stamp means the row changed after the caller read it, so
                            // the save stops with System.Err.Update before any row of the batch is
                            // written.
                            if (objItem.Stamp != dbobjs[objItem.ID + "#" + objItem.SequenceNum].Stamp)
                            {
                                throw new AppException("System.Err.Update", new string[0]);
                            }
                        }
                        else
                        {
                            // A row that carries a Stamp but no longer exists in the table gets an
                            // empty Stamp, so Update inserts it instead of running an update that
                            // would match nothing.
                            objItem.Stamp = "";
                        }
                        
                    }
                }
                
                // Always returns true; every failure is reported by throwing.
                return true;
            } 
            #endregion
        
        /// <summary>
        /// 更新多笔控制规则明细表数据
        /// </summary>
        /// <param name="objs">控制规则明细表实体类集合</param>
        public void Update(CtrlRulesDetailCollection objs)
        {
            // Begin comes before ValidityData, so a rejected stamp check reaches the catch block,
            // rolls back and leaves the whole batch unwritten.
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);

            try
            {
                // Must run before the loop, because it throws on a stamp conflict and may clear
                // Stamp on vanished rows, which changes the branch taken below.
                ValidityData(objs);
                foreach (CtrlRulesDetail obj in objs)
                {
                    // A non-empty Stamp means the row exists and is updated by key; an empty one,
                    // whether from the caller or from ValidityData, means it is inserted.
                    if (obj.Stamp != "")
                    {
                        GetUpdateCmd().Parameters[cID_Parm].Value = obj.ID;
                        GetUpdateCmd().Parameters[cSequenceNum_Parm].Value = obj.SequenceNum;
                        GetUpdateCmd().Parameters[iPeriod_Parm].Value = obj.Period;
                        GetUpdateCmd().Parameters[cTargetCode_Parm].Value = obj.TargetCode;
                        GetUpdateCmd().Parameters[iCtrlType_Parm].Value = obj.CtrlType;
                        GetUpdateCmd().Parameters[cCtrlSign_Parm].Value = obj.CtrlSign;
                        GetUpdateCmd().Parameters[fCtrlPoint_Parm].Value = obj.CtrlPoint;
                        GetUpdateCmd().Parameters[iCtrlMode_Parm].Value = obj.CtrlMode;
                        GetUpdateCmd().Parameters[cCaliberGroupCode_Parm].Value = obj.CtrlCaliberGroupCode;
                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        GetInsertCmd().Parameters[cID_Parm].Value = obj.ID;
                        GetInsertCmd().Parameters[cSequenceNum_Parm].Value = obj.SequenceNum;
                        GetInsertCmd().Parameters[iPeriod_Parm].Value = obj.Period;
                        GetInsertCmd().Parameters[cTargetCode_Parm].Value = obj.TargetCode;
                        GetInsertCmd().Parameters[iCtrlType_Parm].Value = obj.CtrlType;
                        GetInsertCmd().Parameters[cCtrlSign_Parm].Value = obj.CtrlSign;
                        GetInsertCmd().Parameters[fCtrlPoint_Parm].Value = obj.CtrlPoint;
                        GetInsertCmd().Parameters[iCtrlMode_Parm].Value = obj.CtrlMode;
                        GetInsertCmd().Parameters[cCaliberGroupCode_Parm].Value = obj.CtrlCaliberGroupCode;
                        GetInsertCmd().ExecuteNonQuery();
                    }
                }

                // Commits only after every row is written; if any row fails, the rows already
                // written in this call are rolled back.
                this.Transaction.Commit();
            }
            catch (System.Exception exc)
            {
                this.Transaction.RollBack();
                throw exc;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// 删除控制规则明细表数据
        /// </summary>
        /// <param name="id">主键</param>
        public void Delete(string id,string SequenceNum)
        {
            this.Transaction.Open();
            // Runs in its own serializable transaction and, unlike Update, does no stamp check, so
            // it removes the row whatever its current tStamp.
            this.Transaction.Begin(IsolationLevel.Serializable);

            try
            {
                // SequenceNum is passed as text into an Int parameter, as in the keyed load.
                GetDeleteCmd().Parameters[cID_Parm].Value = id;GetDeleteCmd().Parameters[cSequenceNum_Parm].Value = SequenceNum;
                GetDeleteCmd().ExecuteNonQuery();
                this.Transaction.Commit();
            }
            catch (System.Exception exc)
            {
                this.Transaction.RollBack();
                throw exc;
            }
            finally
            {
                // Closes the wrapper after either commit or rollback.
                this.Transaction.Close();
            }
        }
        #endregion
    }
}
