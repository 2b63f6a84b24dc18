/*
 * Reads and writes BG_WF_Condition rows as WF_Condition objects through the TransactionWrapper
 * that AccessBase holds. Each SQL command is built once and cached in a field. Read methods open
 * the wrapper, run one query and close it again. Update and Delete first start a serializable
 * transaction, then run checks that call those read methods, and then commit or roll back.
 * ValidityData uses the stamp string to tell inserts from updates, and it requires that the parent
 * of any code below grade 1 already exists.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    public class WF_ConditionAccess: AccessBase
    {
        #region "Private Member"
        /// <summary>
        /// Parameter names appear both in the SQL text and in the Parameters lookups, so a rename
        /// must match in both places.
        /// </summary>
        private const string cConditionID_Parm = "@cConditionID";
        private const string cConditionName_Parm = "@cConditionName";
        private const string cAssemblyName_Parm = "@cAssemblyName";
        private const string cClassName_Parm = "@cClassName";
        private const string cMethod_Parm = "@cMethod";
        /// <summary>
        /// Column names are used to build the SQL and to read reader columns in BindWF_Condition.
        /// </summary>
        private const string cConditionID_Field = "cConditionID";
        private const string cConditionName_Field = "cConditionName";
        private const string cAssemblyName_Field = "cAssemblyName";
        private const string cClassName_Field = "cClassName";
        private const string cMethod_Field = "cMethod";
        private const string cParams_Field = "cParams";
        private const string cShow_Field = "bShow";
        private const string tStamp_Field = "tStamp";

        /// <summary>
        /// Each getter below builds its command on first use. It builds it again when the wrapper
        /// has a SQL transaction but the cached command has none, so statements run inside Update
        /// and Delete join that transaction.
        /// </summary>
        private SqlCommand mLoadCmd;        //装载所有记录
        private SqlCommand mLoadByConditionIDCmd;   //按条件编码查询记录
        private SqlCommand mInsertCmd;      //插入记录
        private SqlCommand mDeleteCmd;      //删除记录
        private SqlCommand mUpdateCmd;      //更新记录

        private SqlCommand GetLoadCmd()
        {
            // && binds tighter than ||, so the command is rebuilt when it is missing, or when it
            // has no transaction while the wrapper has one.
            if (mLoadCmd == null || mLoadCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;

                String strBuider = "SELECT ";

                strBuider += cConditionID_Field + ",";
                strBuider += cConditionName_Field + ",";
                strBuider += cAssemblyName_Field + ",";
                strBuider += cClassName_Field + ",";
                strBuider += cMethod_Field + ",";
                strBuider += cParams_Field + ",";
                strBuider += cShow_Field + ",";
                // tStamp is converted to money and then to nvarchar with style 2. That string
                // becomes Stamp, which ValidityData compares as text.
                strBuider += "convert(nvarchar, convert(money," + tStamp_Field + "),2)" + " AS " + tStamp_Field + ",";

                // Every column was added with a trailing comma, and removing the last character
                // drops the final one. For example, "... AS tStamp," becomes "... AS tStamp FROM
                // BG_WF_Condition".
                strBuider = strBuider.Remove(strBuider.Length - 1, 1) + " FROM BG_WF_Condition";

                // Sorting by name sets the order in which GetWF_Conditions fills its collection.
                strBuider += " ORDER BY cConditionName";

                mLoadCmd.CommandText = strBuider;
            }
            return mLoadCmd;
        }

        /// <summary>
        /// Uses the same column list filtered to one ID. The parameter value is set on every call,
        /// including when the cached command is reused, so the command comes back ready to execute.
        /// </summary>
        private SqlCommand GetLoadCmd(string conditionid)
        {
            if (mLoadByConditionIDCmd == null || mLoadByConditionIDCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
            {
                String strBuider = "SELECT ";

                strBuider += cConditionID_Field + ",";
                strBuider += cConditionName_Field + ",";
                strBuider += cAssemblyName_Field + ",";
                strBuider += cClassName_Field + ",";
                strBuider += cMethod_Field + ",";
                strBuider += cParams_Field + ",";
                strBuider += cShow_Field + ",";
                strBuider += "convert(nvarchar, convert(money," + tStamp_Field + "),2)" + " AS " + tStamp_Field + ",";

                strBuider = strBuider.Remove(strBuider.Length - 1, 1) + " FROM BG_WF_Condition WHERE ";
                // The ID is matched with =, so callers use only the first row read.
                strBuider += cConditionID_Field + " = " + cConditionID_Parm;
                strBuider += " ORDER BY " + cConditionID_Field ;

                mLoadByConditionIDCmd = Transaction.NewCommand();
                mLoadByConditionIDCmd.CommandType = CommandType.Text;
                mLoadByConditionIDCmd.CommandText = strBuider;
                mLoadByConditionIDCmd.Parameters.Add(cConditionID_Parm, SqlDbType.NVarChar, 10);
            }

            mLoadByConditionIDCmd.Parameters[cConditionID_Parm].Value = conditionid;

            return mLoadByConditionIDCmd;
        }

        #region "insert delete update"
        /// <summary>
        /// The insert sets only ID, name, assembly, class and method; cParams, bShow and tStamp are
        /// not set by this statement.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if (mInsertCmd == null || mInsertCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;

                String strBuider = "INSERT INTO BG_WF_Condition(";
                strBuider += cConditionID_Field + ",";
                strBuider += cConditionName_Field + ",";
                strBuider += cAssemblyName_Field + ",";
                strBuider += cClassName_Field + ",";
                strBuider += cMethod_Field + ",";
                // The same trailing-comma trim closes the column list before VALUES, and the one
                // below closes the value list.
                strBuider = strBuider.Remove(strBuider.Length - 1, 1) + ") VALUES(";
                strBuider += cConditionID_Parm + ",";
                strBuider += cConditionName_Parm + ",";
                strBuider += cAssemblyName_Parm + ",";
                strBuider += cClassName_Parm + ",";
                strBuider += cMethod_Parm + ",";
                strBuider = strBuider.Remove(strBuider.Length - 1, 1) + ")";

                mInsertCmd.CommandText = strBuider;
                // Parameter sizes are the same as in the update command, so both paths treat the
                // same values alike.
                mInsertCmd.Parameters.Add(cConditionID_Parm, SqlDbType.NVarChar, 10);
                mInsertCmd.Parameters.Add(cConditionName_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cAssemblyName_Parm, SqlDbType.NVarChar, 100);
                mInsertCmd.Parameters.Add(cClassName_Parm, SqlDbType.NVarChar, 100);
                mInsertCmd.Parameters.Add(cMethod_Parm, SqlDbType.NVarChar, 50);
            }
            return mInsertCmd;
        }

        private SqlCommand GetDeleteCmd()
        {
            if (mDeleteCmd == null || mDeleteCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;

                // Deletes by exact ID; Delete treats zero affected rows as a failure.
                mDeleteCmd.CommandText = @"DELETE FROM BG_WF_Condition WHERE " + cConditionID_Field + "=" + cConditionID_Parm;

                mDeleteCmd.Parameters.Add(cConditionID_Parm, SqlDbType.NVarChar, 10);
            }
            return mDeleteCmd;
        }

        private SqlCommand GetUpdateCmd()
        {
            if (mUpdateCmd == null || mUpdateCmd.Transaction == null && this.Transaction.IsSqlTransactionExist)
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;

                // The update sets the same four non-ID columns as the insert and is keyed on ID.
                // The stamp is not compared here, because ValidityData checks it first inside the
                // same serializable transaction.
                String strBuider = "UPDATE BG_WF_Condition SET ";
                strBuider += cConditionName_Field + "=" + cConditionName_Parm + ",";
                strBuider += cAssemblyName_Field + "=" + cAssemblyName_Parm + ",";
                strBuider += cClassName_Field + "=" + cClassName_Parm + " ,";
                strBuider += cMethod_Field + "=" + cMethod_Parm + " ,";
                // The last piece ends in " ,", so removing one character leaves "cMethod=@cMethod
                // " before " WHERE ".
                strBuider = strBuider.Remove(strBuider.Length - 1, 1) + " WHERE ";
                strBuider += cConditionID_Field + "=" + cConditionID_Parm;

                mUpdateCmd.CommandText = strBuider;

                mUpdateCmd.Parameters.Add(cConditionID_Parm, SqlDbType.NVarChar, 10);
                mUpdateCmd.Parameters.Add(cConditionName_Parm, SqlDbType.NVarChar, 20);
                mUpdateCmd.Parameters.Add(cAssemblyName_Parm, SqlDbType.NVarChar, 100);
                mUpdateCmd.Parameters.Add(cClassName_Parm, SqlDbType.NVarChar, 100);
                mUpdateCmd.Parameters.Add(cMethod_Parm, SqlDbType.NVarChar, 50);
            }

            return mUpdateCmd;
        }
        #endregion
        #endregion

        #region "public member"
        /// <summary>
        /// 使用 指定的登陆和事务信息 初始化类实例
        /// </summary>
        /// <param name="objLogin">登陆信息</param>
        /// <param name="objTrans">事务对象</param>
        public WF_ConditionAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        { }

        /// <summary>
        /// Copies the current reader row into a new WF_Condition. The reader must be positioned on
        /// a row from a GetLoadCmd query, because every column that query returns is read,
        /// including the formatted tStamp. A NULL text column becomes "", but a NULL bShow makes
        /// Convert.ToBoolean throw.
        /// </summary>
        private WF_Condition BindWF_Condition(SqlDataReader dr)
        {
            WF_Condition obj = new WF_Condition();

            obj.ConditionID = Convert.ToString(dr[cConditionID_Field]);
            obj.ConditionName = Convert.ToString(dr[cConditionName_Field]);
            obj.AssemblyName = Convert.ToString(dr[cAssemblyName_Field]);
            obj.ClassName = Convert.ToString(dr[cClassName_Field]);
            obj.Method = Convert.ToString(dr[cMethod_Field]);
            obj.Parameter = dr[cParams_Field].ToString();
            obj.Show = Convert.ToBoolean(dr[cShow_Field]);
            obj.Stamp = System.Convert.ToString(dr[tStamp_Field]);
            return obj;
        }

        /// <summary>
        ///  读出指定编码的条件
        /// </summary>
        /// <returns>指定编码的条件，不存在时为 null</returns>
        public WF_Condition GetWF_Condition(string conditionid)
        {
            try
            {
                // The finally block closes the wrapper whether a row is found, no row is found, or
                // the read throws.
                Transaction.Open();

                SqlDataReader dr = GetLoadCmd(conditionid).ExecuteReader();

                // Only the first row is used, and the reader is closed before either return.
                if (dr.Read())
                {
                    WF_Condition obj = BindWF_Condition(dr);

                    dr.Close();

                    return obj;
                }

                dr.Close();

                return null;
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
        ///  读出指定编码的条件编码是否存在
        /// </summary>
        /// <returns>条件编码是否存在</returns>
        public bool Contains(string conditionid)
        {
            try
            {
                Transaction.Open();

                // Runs the same ID query as GetWF_Condition but only tests whether any row exists.
                SqlDataReader dr = GetLoadCmd(conditionid).ExecuteReader();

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
        ///  检查该条件是否有下级
        /// </summary>
        /// <returns>是否有下级条件</returns>
        public bool IsHasChild(string conditionid)
        {
            try
            {
                Transaction.Open();

                // This command is built fresh on each call rather than cached.
                SqlCommand cmdSql = Transaction.NewCommand();

                // Children are rows whose ID starts with this ID but is not equal to it. For "01",
                // rows "0101" and "010201" count, while "01" and "02" do not.
                cmdSql.CommandText = @"select count(*) iCount from BG_WF_Condition
                                        where cConditionID like @cConditionID + '%'
                                        and cConditionID <> @cConditionID";

                cmdSql.Parameters.Add(cConditionID_Parm, SqlDbType.NVarChar, 10);
                cmdSql.Parameters[cConditionID_Parm].Value = conditionid;

                if (Convert.ToInt16(cmdSql.ExecuteScalar()) > 0)
                {
                    return true;
                }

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
        /// 读出全部的条件
        /// </summary>
        public WF_ConditionCollection GetWF_Conditions()
        {
            try
            {
                Transaction.Open();

                // An empty table gives an empty collection, not null.
                WF_ConditionCollection objVouchs = new WF_ConditionCollection();

                SqlDataReader dr = GetLoadCmd().ExecuteReader();

                while (dr.Read())
                {
                    objVouchs.Add(BindWF_Condition(dr));
                }

                dr.Close();

                return objVouchs;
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
        /// 保存之前检查用户数据的有效性
        /// </summary>
        private bool ValidityData(WF_ConditionCollection objs)
        {
            // With exactly one object, only that ID is fetched. With any other count, including
            // zero, the whole table is loaded once and every object is checked against it in
            // memory.
            WF_ConditionCollection OldObjs = new WF_ConditionCollection();

            if (objs.Count == 1)
            {
                foreach (WF_Condition obj in objs)
                {
                    WF_Condition objTemp = GetWF_Condition(obj.ConditionID);
                    if (objTemp != null)
                        OldObjs.Add(objTemp);
                }
            }
            else
            {
                OldObjs = GetWF_Conditions();
            }

            // The code rule loaded under "WF_Condition" supplies the format check, the grade and
            // the parent code used below.
            CodeRule objCode = new CodeRuleAccess(GetLoginData(), this.Transaction).GetCodeRule("WF_Condition"); 

            foreach (WF_Condition obj in objs)
            {
                // An empty Stamp marks a new object, and an existing row with the same ID makes it
                // fail with the insert error.
                if (obj.Stamp.ToString() == "")
                {
                    if (OldObjs.Contains(obj.ConditionID))
                    {
                        throw new AppException("System.Err.Insert");
                    }
                }
                else
                {
                    // A non-empty Stamp marks an edit, and the stored row's stamp must equal it as
                    // a string. For example, a stamp read as "12.0000" against a stored "15.0000"
                    // throws the update error.
                    if (OldObjs.Contains(obj.ConditionID))
                    {
                        if (obj.Stamp != OldObjs[obj.ConditionID].Stamp)
                        {
                            throw new AppException("System.Err.Update");
                        }
                    }
                    else
                    {
                        // The stored row is gone, so the caller's object is changed to have an
                        // empty Stamp. Update relies on that change to insert the object instead.
                        obj.Stamp = "";
                    }
                }

                // Any ID whose grade is not 1 needs its parent already in the table. Validation
                // finishes before Update writes anything, so a new child cannot be saved in the
                // same call as its new parent.
                objCode.CheckCodeRule(obj.ConditionID);
                if (objCode.GetCodeGrade(obj.ConditionID) != 1)
                {
                    if (!Contains(objCode.GetParentCode(obj.ConditionID)))
                    {
                        throw new AppException("System.Err.NotParentCode");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update(WF_ConditionCollection objs)
        {
            // Opening the wrapper and beginning the transaction first makes the cached command
            // getters rebuild their commands bound to it. Validation reads and all writes then run
            // in one serializable transaction.
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);

            try
            {
                // Any validation exception reaches the catch block, which rolls back, so nothing
                // in the batch is written.
                ValidityData(objs);

                foreach (WF_Condition obj in objs)
                {
                    // Stamp decides the statement: a non-empty Stamp updates, and an empty one
                    // inserts, including the Stamps that ValidityData blanked.
                    if (obj.Stamp != "")
                    {
                        // Every GetUpdateCmd call here returns the same cached command, so the
                        // values set across these calls are all present when it executes.
                        GetUpdateCmd().Parameters[cConditionID_Parm].Value = obj.ConditionID;
                        GetUpdateCmd().Parameters[cConditionName_Parm].Value = obj.ConditionName;
                        GetUpdateCmd().Parameters[cAssemblyName_Parm].Value = obj.AssemblyName;
                        GetUpdateCmd().Parameters[cClassName_Parm].Value = obj.ClassName;
                        GetUpdateCmd().Parameters[cMethod_Parm].Value = obj.Method;

                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        GetInsertCmd().Parameters[cConditionID_Parm].Value = obj.ConditionID;
                        GetInsertCmd().Parameters[cConditionName_Parm].Value = obj.ConditionName;
                        GetInsertCmd().Parameters[cAssemblyName_Parm].Value = obj.AssemblyName;
                        GetInsertCmd().Parameters[cClassName_Parm].Value = obj.ClassName;
                        GetInsertCmd().Parameters[cMethod_Parm].Value = obj.Method;

                        GetInsertCmd().ExecuteNonQuery();
                    }
                }

                // The commit is reached only after every object has been written without error.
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
        /// 删除记录
        /// </summary>
        /// <param name="conditionid">所要删除的条件编码</param>
        public void Delete(string conditionid)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);

            try
            {
                // The child check runs inside the transaction, and any row whose ID extends this
                // one blocks the delete.
                if (IsHasChild(conditionid))
                {
                    throw new AppException("System.Err.HasChild");
                }

                GetDeleteCmd().Parameters[cConditionID_Parm].Value = conditionid;

                // Zero affected rows means the ID was not found. That throws, and the catch block
                // rolls back the transaction.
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
