/*
 * Stores and reads the query condition of a custom query form in BG_QueryFormCondition. Each row
 * is keyed by cFormCode and holds a version code, period type, period start and end, and a
 * condition expression. GetQueryform first loads the form through FormAccess and requires it to be
 * a CustomQueryFormContent, then fills that object's condition fields from the row through
 * BindQueryform. Update replaces the row by deleting and then inserting inside a serializable
 * transaction. Delete removes the row unless BG_QueryFormHead holds longer codes that start with
 * the same code. The load, insert and delete SqlCommands are kept in fields and reused across
 * calls on one instance, and the public methods shown wrap their work in Transaction.Open and
 * Transaction.Close.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Queryform数据访问类
    /// </summary>
    public class QueryformAccess : AccessBase, ICaliberArchiveUsed
    {

        #region SqlParameter名称定义
        private const string cFormCode_Parm = "@cFormCode";
        private const string cVersionCode_Parm = "@cVersionCode";
        private const string cPeriodType_Parm = "@iPeriodType";
        private const string cPeriodStart_Parm = "@iPeriodStart";
        private const string cPeriodEnd_Parm = "@iPeriodEnd";
        private const string cConditionExpression_Parm = "@cConditionExpression";
        #endregion

        #region 字段名定义
        /// <summary>
        /// Reader column names used by BindQueryform; each must also appear in the column list of
        /// the load query.
        /// </summary>
        private const string cFormCode_Field = "cFormCode";
        private const string cVersionCode_Field = "cVersionCode";
        private const string cPeriodType_Field = "iPeriodType";
        private const string cPeriodStart_Field = "iPeriodStart";
        private const string cPeriodEnd_Field = "iPeriodEnd";
        private const string cConditionExpression_Field = "cConditionExpression";
        #endregion

        #region 缓存 SqlCommand
        /// <summary>
        /// Commands built lazily by the Get...Cmd methods and reused on later calls; parameter
        /// values assigned to them stay in place until overwritten.
        /// </summary>
        private SqlCommand mLoadByFormCodeCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        #endregion

        #region SqlCommand生成方法
        /// <summary>
        /// 获得LoadByFormCode记录SqlCommand
        /// </summary>
        /// <returns>LoadByFormCode SqlCommand</returns>
        private SqlCommand GetLoadCmd(string formcode)
        {
            // Rebuilds when nothing is cached yet, or when the cached command was made with no
            // transaction while Transaction now reports one, so that a fresh command comes from
            // Transaction.NewCommand while that transaction exists. Otherwise the cached command
            // and its parameter collection are reused as they are.
            if (mLoadByFormCodeCmd == null || (mLoadByFormCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                string cmdText = "select ";
                cmdText += "cFormCode,";
                cmdText += "cVersionCode,";
                cmdText += "iPeriodType,";
                cmdText += "iPeriodStart,";
                cmdText += "iPeriodEnd,";
                cmdText += "cConditionExpression,";
                // Every column is appended with a trailing comma, so the last character is removed
                // before the FROM clause; a new column needs only one more append line above.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_QueryFormCondition where cFormCode=@cFormCode order by cFormCode";
                mLoadByFormCodeCmd = Transaction.NewCommand();
                mLoadByFormCodeCmd.CommandType = CommandType.Text;
                mLoadByFormCodeCmd.CommandText = cmdText;
                // Size 10 is the same as for the cFormCode parameter in the insert, delete and
                // child-count commands.
                mLoadByFormCodeCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);
            }
            // Assigned on every call, including when the cached command is reused, so a previous
            // call's form code is never carried over.
            mLoadByFormCodeCmd.Parameters[cFormCode_Parm].Value = formcode;
            return mLoadByFormCodeCmd;
        }

        /// <summary>
        /// 获得Insert的记录方法
        /// </summary>
        /// <returns>Insert记录SqlCommand</returns>
        private SqlCommand GetInsertCmd()
        {
            // Same rebuild rule as GetLoadCmd; unlike the load and delete builders, no values are
            // assigned here, and Update sets all six parameters before executing.
            if (mInsertCmd == null || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                string cmdText = "insert into BG_QueryFormCondition(";
                cmdText += "cFormCode,";
                cmdText += "cVersionCode, ";
                cmdText += "iPeriodType,";
                cmdText += "iPeriodStart,";
                cmdText += "iPeriodEnd,";
                cmdText += "cConditionExpression,";
                // This trim drops the comma after the last column name before the VALUES list
                // opens; the trim further down does the same for the last placeholder, so columns
                // and placeholders must stay in the same order and count.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ") values(";
                cmdText += "@cFormCode,";
                cmdText += "@cVersionCode,";
                cmdText += "@iPeriodType,";
                cmdText += "@iPeriodStart,";
                cmdText += "@iPeriodEnd,";
                cmdText += "@cConditionExpression,";
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ")";
                mInsertCmd.CommandText = cmdText;
                mInsertCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);
                mInsertCmd.Parameters.Add(cVersionCode_Parm, SqlDbType.NVarChar, 6);
                // Period fields travel as SmallInt; BindQueryform reads them back through
                // Convert.ToInt32.
                mInsertCmd.Parameters.Add(cPeriodType_Parm, SqlDbType.SmallInt, 2);
                mInsertCmd.Parameters.Add(cPeriodStart_Parm, SqlDbType.SmallInt, 2);
                mInsertCmd.Parameters.Add(cPeriodEnd_Parm, SqlDbType.SmallInt, 2);
                mInsertCmd.Parameters.Add(cConditionExpression_Parm, SqlDbType.NVarChar, 1000);
            }
            return mInsertCmd;
        }

        /// <summary>
        /// 获得Delete指定记录方法
        /// </summary>
        /// <returns>Delete指定记录SqlCommand</returns>
        private SqlCommand GetDeleteCmd(string formcode)
        {
            // Deletes every row with the given cFormCode; like the load command, the code is bound
            // on each call.
            if (mDeleteCmd == null || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "Delete from BG_QueryFormCondition where cFormCode=@cFormCode";
                mDeleteCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);
            }
            mDeleteCmd.Parameters[cFormCode_Parm].Value = formcode;
            return mDeleteCmd;
        }

        #endregion

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="objLogin">当前登录用户的相关信息，可访问其不同属性</param>
        /// <param name="objTrans">当前事务</param>
        public QueryformAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans) { }

        #endregion

        #region 绑定BO对象
        /// <summary>
        /// 绑定BO对象
        /// </summary>
        /// <param name="dr">数据读取器</param>
        /// <returns>Queryform Form业务对象</returns>
        private CustomQueryFormContent BindQueryform(SqlDataReader dr, CustomQueryFormContent obj)
        {
            // Writes the condition fields into the form object passed in and returns that same
            // object instead of creating a new one. Convert.ToInt32 throws on a DBNull period
            // column, while Convert.ToString turns a DBNull expression into an empty string.
            obj.VersionCode = dr[cVersionCode_Field].ToString();
            // The stored integer is cast straight to BGEnum.PeriodType with no range check, so a
            // value with no matching member still becomes an enum value.
            obj.PeriodType =(BGEnum.PeriodType)Convert.ToInt32(dr[cPeriodType_Field]);
            obj.PeriodStart = Convert.ToInt32(dr[cPeriodStart_Field]);
            obj.PeriodEnd = Convert.ToInt32(dr[cPeriodEnd_Field]);
            obj.ConditionExpression = Convert.ToString(dr[cConditionExpression_Field]);
            return obj;
        }
        #endregion

        #region 获得一个Queryform业务对象
        /// <summary>
        /// 获得一个Queryform业务对象
        /// </summary>
        /// <param name="formcode">Queryform内码</param>
        /// <returns>Queryform业务对象</returns>
        public CustomQueryFormContent GetQueryform(string formcode)
        {
            Transaction.Open();
            try
            {
                // The form header is loaded first through FormAccess on the same Transaction,
                // because the condition row alone does not carry the form's type.
                FormAccess formAccess = new FormAccess(GetLoginData(), Transaction);
                FormContent form = formAccess.GetFormContent(formcode);
                // The is test is false for null as well as for other FormContent types, so a form
                // that is missing or is not a custom query form raises the AppException below.
                if (form is CustomQueryFormContent)
                {
                    CustomQueryFormContent form1 = (CustomQueryFormContent)form;
                    // Only the first matching row is bound; when the form exists but has no
                    // condition row, null is returned instead of the form object.
                    SqlDataReader dr = GetLoadCmd(formcode).ExecuteReader();
                    if (dr.Read())
                    {
                        form1 = BindQueryform(dr, form1);
                        dr.Close();
                        return form1;
                    }
                    dr.Close();
                    return null;
                }
                else
                {
                    throw new AppException("分析表(" + formcode + ")已经删除！", 0);
                }

            }
            catch (Exception objEx)
            {
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region 判断单据是否存在
        /// <summary>
        /// 判断指定的Queryform对象是否存在
        /// </summary>
        /// <param name="formcode">表单编码</param>
        /// <returns>布尔值</returns>
        public bool Contains(string formcode)
        {
            Transaction.Open();
            try
            {
                // Uses the cached load command and returns true as soon as one condition row
                // exists for formcode, whatever that row contains.
                SqlDataReader dr = GetLoadCmd(formcode).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
            }
            catch (Exception objEx)
            {
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion
        #region 是否含有下级
        /// <summary>
        /// 查看是否有子节点
        /// </summary>
        /// <param name="formcode">编码</param>
        /// <returns>true-存在 false-不存在</returns>
        public bool IsHasChild(string formcode)
        {
            Transaction.Open();
            try
            {
                SqlCommand objCommand = Transaction.NewCommand();
                // Counts BG_QueryFormHead codes that begin with formcode but are longer; for
                // example, formcode "01" counts "0101" and "0102" but not "01" itself or "02".
                objCommand.CommandText = "select count(*) iCount from BG_QueryFormHead where cFormCode like @cFormCode+'%' and cFormCode <> @cFormCode";
                objCommand.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);
                objCommand.Parameters[cFormCode_Parm].Value = formcode;
                //根据操作结果判断是否获取成功
                if (Convert.ToInt16(objCommand.ExecuteScalar()) > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception objEx)
            {
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region 获取一个Queryform业务对象集合
        /// <summary>
        /// 获取一个Queryform业务对象集合
        /// </summary>
        /// <returns>Queryform业务对象集合</returns>
        public QueryformCollection GetQueryforms()
        {
            Transaction.Open();
            try
            {
                QueryformCollection objCollection = new QueryformCollection();
                FormAccess objFormAccess = new FormAccess(GetLoginData(), Transaction);
                FormCollection objForms = objFormAccess.GetForms(BGEnum.FormType.FreeQuery);
                return objCollection;
            }
            catch (Exception objEx)
            {
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region 验证数据

        /// <summary>
        /// 验证数据
        /// </summary>
        /// <param name="objs"></param>
        /// <returns>true-有效 false-无效</returns>
        private bool ValidityData(QueryformCollection objs)
        {
            return true;
        }

        #endregion

        #region 更新业务对象
        /// <summary>
        /// 更新一个Queryform业务对象
        /// </summary>
        /// <param name="queryform">Queryform业务对象</param>
        public void Update(CustomQueryFormContent queryform)
        {
            Transaction.Open();
            // Serializable isolation holds the delete and the following insert as one unit: if the
            // insert throws, the catch rolls back the delete as well.
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                // Update works as a replace. The existing row for the code is removed first, so
                // the same path serves both a new condition and a changed one.
                this.GetDeleteCmd(queryform.BgForm.Code).ExecuteNonQuery();
                // The key comes from queryform.BgForm.Code, not from a field of the condition. The
                // six values are assigned on the command that GetInsertCmd returns, and the insert
                // then executes once.
                this.GetInsertCmd().Parameters[cFormCode_Parm].Value = queryform.BgForm.Code;
                this.GetInsertCmd().Parameters[cVersionCode_Parm].Value = queryform.VersionCode;
                this.GetInsertCmd().Parameters[cPeriodType_Parm].Value = queryform.PeriodType;
                this.GetInsertCmd().Parameters[cPeriodStart_Parm].Value = queryform.PeriodStart;
                this.GetInsertCmd().Parameters[cPeriodEnd_Parm].Value = queryform.PeriodEnd;
                this.GetInsertCmd().Parameters[cConditionExpression_Parm].Value = queryform.ConditionExpression;
                this.GetInsertCmd().ExecuteNonQuery();
                Transaction.Commit();
            }
            catch (Exception objEx)
            {
                Transaction.RollBack();
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region 删除指定记录方法
        /// <summary>
        /// 删除指定记录方法
        /// </summary>
        /// <param name="formcode">Queryform内码</param>
        public void Delete(string formcode)
        {
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                //判断是否含有下级节点，如果含有，则不允许删除
                if (IsHasChild(formcode))
                {
                    // Refuses while BG_QueryFormHead still holds longer codes with this prefix;
                    // the throw lands in the catch below, which rolls back.
                    throw new AppException("System.Err.HasChild");
                }
                // Zero affected rows means no condition row existed for formcode, which is treated
                // as a failure and also rolled back.
                if (GetDeleteCmd(formcode).ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete");
                }
                Transaction.Commit();
            }
            catch (Exception objEx)
            {
                Transaction.RollBack();
                throw objEx;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        #region ICaliberArchiveUsed Members
        /// <summary>
        /// 是指定的内码是否被使用
        /// </summary>
        /// <param name="cKey">档案内码</param>
        /// <param name="cName">档案名称</param>
        /// <returns>true-使用 false-未被使用</returns>
        public bool IsArchiveUsed(string cKey, string cName)
        {
            return false;
        }

        /// <summary>
        /// 获取错误消息
        /// </summary>
        /// <returns></returns>
        public string GetErrorMessage()
        {
            return null;
        }

        /// <summary>
        /// 是指定的档案行是否被使用
        /// </summary>
        /// <param name="cKey">档案内码</param>
        /// <param name="itemCodes">档案项编码集合</param>
        /// <returns></returns>
        public bool IsArchiveItemsUsed(string cKey, ArrayList itemCodes)
        {
            return false;
        }

        #endregion

    }
}
