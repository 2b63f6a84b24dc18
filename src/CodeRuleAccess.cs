/*
 * Reads and writes the BG_CodeRule table of code rules, and carries out the data and schema
 * changes that follow when a code structure is changed. Reads open and close the inherited
 * Transaction wrapper around their query. Update and Delete also begin a serializable transaction
 * and commit or roll back; Update first calls ValidityData to compare string timestamps, then
 * chooses between update and insert for each rule. UpdateCodeRuleDatas and UpdateDataBaseRelations
 * work on a transaction passed in: the first inserts the AddHt codes and renames the UpdHt codes
 * in the master and archive tables, and the second drops and re-adds the foreign keys to those
 * tables, with or without cascading actions. GetNoSortCodesforSort and GetNoSortCodesforOrgan
 * build composite-code maps from BG_ArchiveData, and GetCodeLengthByKey reports the length of a
 * code column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    public class CodeRuleAccess : AccessBase
    {

        /// <summary>
        /// Parameter names shared by the command builders. Each query spells them out in its SQL
        /// text, so renaming one here means editing that text too.
        /// </summary>
        const string cRule_Parm = "@cRule";
        const string cObjectKey_Parm = "@cObjectKey";
        const string cObjectName_Parm = "@cObjectName";
        const string iSource_Parm = "@iSource";

        /// <summary>
        /// Reader column names used by BindCodeRule. Here tStamp names the string alias produced by
        /// the select, not the raw column.
        /// </summary>
        const string cRule_Field = "cRule";
        const string iSource_Field = "iSource";
        const string cObjectKey_Field = "cObjectKey";
        const string cObjectName_Field = "cObjectName";
        const string tStamp_Field = "tStamp";

        /// <summary>
        /// GetLoadCmd, GetInsertCmd and GetDeleteCmd replace their field with a new command on
        /// every call, so only mUpdateCmd is reused from one call to the next.
        /// </summary>
        SqlCommand mLoadCmd;
        SqlCommand mLoadByObjectKeyCmd;
        SqlCommand mInsertCmd;
        SqlCommand mDeleteCmd;
        SqlCommand mUpdateCmd;
        /// <summary>
        /// Set on each call to the keyed GetLoadCmd to the key passed in.
        /// </summary>
        string mObjectKey;

        /// <summary>
        /// Builds the unfiltered select behind GetCodeRules; rows come back ordered by cObjectKey.
        /// </summary>
        private SqlCommand GetLoadCmd()
        {
            mLoadCmd = this.Transaction.NewCommand();
            mLoadCmd.CommandType = CommandType.Text;
            string sql = "select ";
            sql = sql + "cRule,iSource,";
            sql = sql + "cObjectKey,";
            sql = sql + "cObjectName,";
            // The stamp is cast to money and then to nvarchar with style 2 (no thousands
            // separators, four decimal places). It therefore travels as a string, which
            // ValidityData compares with == against the value a client sent back.
            sql = sql + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
            // Each column fragment ends in a comma. Remove drops the last one before the from
            // clause, so "…AS tStamp," becomes "…AS tStamp from BG_CodeRule order by cObjectKey".
            sql = sql.Remove(sql.Length - 1, 1) + " from BG_CodeRule order by cObjectKey";
            mLoadCmd.CommandText = sql;
            return mLoadCmd;
        }

        /// <summary>
        /// Uses the same column list as the unfiltered load, narrowed to one cObjectKey.
        /// GetCodeRule and Contains both execute it and read only its first row.
        /// </summary>
        private SqlCommand GetLoadCmd(string objectkey)
        {
            string sql = "select ";
            sql = sql + "cRule,iSource,";
            sql = sql + "cObjectKey,";
            sql = sql + "cObjectName,";
            sql = sql + "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
            sql = sql.Remove(sql.Length - 1, 1) + " from BG_CodeRule where cObjectKey=@cObjectKey order by cObjectKey";

            mLoadByObjectKeyCmd = this.Transaction.NewCommand();
            mLoadByObjectKeyCmd.CommandType = CommandType.Text;
            mLoadByObjectKeyCmd.CommandText = sql;
            // The 40-character size matches the key parameter in the insert, delete and update
            // commands.
            mLoadByObjectKeyCmd.Parameters.Add(cObjectKey_Parm, SqlDbType.NVarChar, 40);
           
            mObjectKey = objectkey;
            mLoadByObjectKeyCmd.Parameters[cObjectKey_Parm].Value = objectkey;

            return mLoadByObjectKeyCmd;
        }

        private SqlCommand GetInsertCmd()
        {
            mInsertCmd = this.Transaction.NewCommand();
            mInsertCmd.CommandType = CommandType.Text;
            string sql = "insert into BG_CodeRule(";
            sql = sql + "cRule,iSource,";
            sql = sql + "cObjectKey,";
            sql = sql + "cObjectName,";
            sql = sql.Remove(sql.Length - 1, 1) + ") values(";
            sql = sql + "@cRule,@iSource,";
            sql = sql + "@cObjectKey,";
            sql = sql + "@cObjectName,";
            sql = sql.Remove(sql.Length - 1, 1) + ")";

            mInsertCmd.CommandText = sql;
            mInsertCmd.Parameters.Add(cRule_Parm, SqlDbType.NVarChar, 80);
            mInsertCmd.Parameters.Add(iSource_Parm, SqlDbType.SmallInt);
            mInsertCmd.Parameters.Add(cObjectKey_Parm, SqlDbType.NVarChar, 40);
            // Parameter sizes are 80 characters for the rule, 40 for the key and 120 for the name;
            // iSource is sent as smallint.
            mInsertCmd.Parameters.Add(cObjectName_Parm,SqlDbType.NVarChar,120);

            return mInsertCmd;
        }

        /// <summary>
        /// Removes only the row whose key matches exactly; rows whose keys merely start with it are
        /// left alone.
        /// </summary>
        private SqlCommand GetDeleteCmd()
        {
            mDeleteCmd = this.Transaction.NewCommand();
            mDeleteCmd.CommandType = CommandType.Text;
            mDeleteCmd.CommandText = "Delete from BG_CodeRule where cObjectKey=@cObjectKey";
            mDeleteCmd.Parameters.Add(cObjectKey_Parm, SqlDbType.NVarChar, 40);
            return mDeleteCmd;
        }

        private SqlCommand GetUpdateCmd()
        {
            // Returns a cached command. Update calls this four times per rule and sets one
            // parameter on each return, so the cache is what lets all three values land on the
            // command that finally executes; a fresh command per call would run without parameter
            // values. The command is rebuilt when none exists yet, or when the cached one has no
            // SqlTransaction while the wrapper now holds one, so a command made outside a
            // transaction is not run inside it.
            if (mUpdateCmd == null ||
                    (mUpdateCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
            {
                mUpdateCmd = this.Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;
                // Only the name and the rule are changed; iSource and the key itself stay as
                // stored.
                string sql = "UPdate BG_CodeRule set ";
                sql = sql + "cObjectName=@cObjectName,";
                sql = sql + "cRule=@cRule,";
                sql = sql.Remove(sql.Length - 1, 1) + " where cObjectKey=@cObjectKey";
                mUpdateCmd.CommandText = sql;
                mUpdateCmd.Parameters.Add(cObjectKey_Parm, SqlDbType.NVarChar, 40);
                mUpdateCmd.Parameters.Add(cObjectName_Parm, SqlDbType.NVarChar, 120);
                mUpdateCmd.Parameters.Add(cRule_Parm, SqlDbType.NVarChar, 80);
            }
            return mUpdateCmd;
        }

        /// <summary>
        /// Hands the login data and the transaction wrapper to AccessBase, which exposes the
        /// wrapper as Transaction.
        /// </summary>
        public CodeRuleAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }

        private CodeRule BindCodeRule(SqlDataReader dr)
        {
            // Maps the current reader row to a CodeRule. Convert.ToString turns a DBNull column
            // into "", and iSource is read as a 16-bit integer and then cast to BGEnum.SourceEnum.
            CodeRule objType = new CodeRule();
            objType.Rule = Convert.ToString(dr[cRule_Field]);
            objType.ObjectKey = Convert.ToString(dr[cObjectKey_Field]);
            objType.ObjectName = Convert.ToString(dr[cObjectName_Field]);
            objType.Source = (BGEnum.SourceEnum)Convert.ToInt16(dr[iSource_Field]);
            objType.Stamp = Convert.ToString(dr[tStamp_Field]);
            return objType;
        }

        public CodeRule GetCodeRule(string objectkey)
        {
            // Returns the rule stored under objectkey, or null when no row matches. The reader is
            // closed on both paths before the finally block closes the wrapper.
            this.Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(objectkey).ExecuteReader();
                if (dr.Read())
                {
                    CodeRule obj = BindCodeRule(dr);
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
                this.Transaction.Close();
            }
        }

        public bool Contains(string objectkey)
        {
            // True when at least one row has exactly this key. It runs the same keyed select as
            // GetCodeRule but binds nothing.
            this.Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(objectkey).ExecuteReader();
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
                this.Transaction.Close();
            }
        }

        public bool IsHasChild(string objectkey)
        {
            this.Transaction.Open();
            try
            {
                SqlCommand cmd = this.Transaction.NewCommand();
                // Reports whether any other rule's key begins with objectkey. For example, for
                // "01" the rows "0101" and "01A" count, while "01" itself is excluded by the <>
                // test. Because the key is joined to '%' inside LIKE, a '_' or '%' within
                // objectkey also acts as a wildcard.
                cmd.CommandText = "select count(*) iCount from BG_CodeRule where cObjectKey like @cObjectKey+'%' and cObjectKey <> @cObjectKey";
                cmd.Parameters.Add(cObjectKey_Parm, SqlDbType.NVarChar, 40);
                cmd.Parameters[cObjectKey_Parm].Value = objectkey;
                // A count above 32767 makes Convert.ToInt16 throw OverflowException instead of
                // returning a result.
                if (Convert.ToInt16(cmd.ExecuteScalar()) > 0)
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
                this.Transaction.Close();
            }
        }

        public CodeRuleCollection GetCodeRules()
        {
            // Loads every stored rule, ordered by key, into a new collection; an empty table gives
            // an empty collection. ValidityData uses this collection as a snapshot to check
            // incoming rules against.
            this.Transaction.Open();
            try
            {
                CodeRuleCollection objs = new CodeRuleCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindCodeRule(dr));
                }
                dr.Close();
                return objs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        /// <summary>
        /// Copies the stored stamp onto every incoming rule without a stamp whose key already exists,
        /// so such a rule is treated as an update and never raises the insert error; a rule sent with
        /// a stamp that no longer matches the stored one raises the update error.
        /// </summary>
        private bool ValidityData(CodeRuleCollection objs)
        {
            // One snapshot serves both passes, so each incoming rule is compared with the stored
            // state as it was before any of this batch's writes.
            CodeRuleCollection codeRules = GetCodeRules();

            foreach (CodeRule objCodeRule in objs)
            {
                //从数据库中取出时间戳
                if (codeRules.Contains(objCodeRule.ObjectKey) && objCodeRule.Stamp == "")
                {
                    objCodeRule.Stamp = codeRules[objCodeRule.ObjectKey].Stamp;
                }
            }

            // After the first pass, an empty stamp can still reach the insert error only if the
            // stored stamp for that key is itself empty.
            foreach (CodeRule objCodeRule in objs)
            {
                if (objCodeRule.Stamp.ToString() == "")
                {
                    //进行插入操作，先判断数据库是否有数据，有则进行插入报错
                    if (codeRules.Contains(objCodeRule.ObjectKey))
                    {
                        throw new AppException("System.Err.Insert", new string [0]);
                    }
                }
                else
                {
                    //进行修改操作，先判断数据库是否有数据，无则进行修改报错，有则判断时间戳是否一致，如不一致，则返回报错信息
                    if (codeRules.Contains(objCodeRule.ObjectKey))
                    {
                        // For example, a rule sent back with stamp "12.3456" while the row now
                        // reads "12.3457" throws System.Err.Update, and Update then rolls the
                        // whole batch back.
                        if (objCodeRule.Stamp != codeRules[objCodeRule.ObjectKey].Stamp)
                        {
                            throw new AppException("System.Err.Update", new string[0]);
                        }
                    }
                    else
                    {
                        // The key is no longer in the table, so the stamp is cleared and Update
                        // inserts the rule instead of updating a missing row.
                        objCodeRule.Stamp = "";
                    }
                }
            }
            // Returns true whenever nothing was thrown; every failure surfaces only as an
            // AppException.
            return true;
        }

        public bool Update(CodeRuleCollection objs)
        {
            // Saves a batch of rules in one serializable transaction. ValidityData first fills in
            // or checks the stamps; then each rule with a stamp is updated and each rule without
            // one is inserted. Any failure, a validation error included, rolls back every write in
            // the batch and is rethrown; on success the method returns true.
            TransactionWrapper objTrans = this.Transaction;
            objTrans.Open();
            // Serializable isolation keeps rows read inside the transaction from being changed by
            // others before the commit.
            objTrans.Begin(IsolationLevel.Serializable);

            try
            {
                ValidityData(objs);
                foreach (CodeRule obj in objs)
                {
                    // This empty-stamp test relies on ValidityData having already set or cleared
                    // Stamp for each rule.
                    if (obj.Stamp != "")
                    {
                        // Each GetUpdateCmd call here returns the same cached command, so these
                        // three assignments and the execute all act on one object.
                        GetUpdateCmd().Parameters[cRule_Parm].Value = obj.Rule;
                        GetUpdateCmd().Parameters[cObjectKey_Parm].Value = obj.ObjectKey;
                        GetUpdateCmd().Parameters[cObjectName_Parm].Value = obj.ObjectName;
                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        // A new insert command is built for each rule, carrying the current
                        // transaction.
                        SqlCommand cmd = GetInsertCmd();
                        cmd.Parameters[cRule_Parm].Value = obj.Rule;
                        cmd.Parameters[cObjectKey_Parm].Value = obj.ObjectKey;
                        cmd.Parameters[cObjectName_Parm].Value = obj.ObjectName;
                        // The enum is cast to int and sent through the smallint parameter.
                        cmd.Parameters[iSource_Parm].Value = (int)obj.Source;
                        cmd.ExecuteNonQuery();
                    }
                }
                objTrans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // RollBack undoes every insert and update the loop had already run.
                objTrans.RollBack();
                throw ex;
            }
            finally
            {
                objTrans.Close();
            }
        }

        public bool Delete(string objectkey)
        {
            // Deletes one rule by exact key inside a serializable transaction. When no row is
            // affected it throws System.Err.Delete, which the catch turns into a rollback and a
            // rethrow, so deleting a missing key never reports success.
            TransactionWrapper objTrans = this.Transaction;
            objTrans.Open();
            objTrans.Begin(IsolationLevel.Serializable);
            try
            {
                SqlCommand cmd = GetDeleteCmd();
                cmd.Parameters[cObjectKey_Parm].Value = objectkey;
                if (cmd.ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete", new string[0]);
                }
                objTrans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                objTrans.RollBack();
                throw ex;
            }
            finally
            {
                objTrans.Close();
            }
        }
        /// <summary>
        /// 修改编码规则表的规则字段
        /// </summary>
        /// <param name="objectKey">对象</param>
        /// <param name="rule">规则</param>
        public void UpdateCodeRule(string objectKey, string rule) 
        {

            // Runs without a stamp check and without beginning a transaction. Null arguments
            // become "", and a key with no row simply updates nothing, without an error.
            this.Transaction.Open();

            try
            {
                SqlCommand cmd = this.Transaction.NewCommand();
                cmd.CommandText = "Update BG_CodeRule set cRule = @cRule where cObjectKey=@cObjectKey";
                cmd.Parameters.AddWithValue(cRule_Parm, rule ?? "");
                cmd.Parameters.AddWithValue(cObjectKey_Parm, objectKey ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        
        }
        /// <summary>
        /// 根据对象获取对应的数据库的编码长度
        /// </summary>
        public string GetCodeLengthByKey(string codeKey)
        {
            // Stays "" when the chosen table's code column is not found among the sp_columns rows.
            string length = "";
            try
            {
                //判断是哪种编码
                this.Transaction.Open();
                // Each branch runs sp_columns for one table and reads the PRECISION of its code
                // column, which for a character column is its declared length. "Organ" reads
                // BG_Organ.cOrganCode, "Genre" reads BG_Genre.cGenreCode, "Hypothesis" reads
                // BG_Hypothesis.cHypCode, "Item" reads BG_Item.cItemCode, "ItemType" reads
                // BG_ItemType.cItemTypeCode, and any other key reads BG_ArchiveData.cItemCode.
                SqlCommand cmd = this.Transaction.NewCommand();
                SqlDataReader dr;
                string column;
                switch (codeKey)
                {
                    case "Organ":
                        cmd.CommandText = "sp_columns BG_Organ";                        
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            column = dr["COLUMN_NAME"].ToString();
                            if (column == "cOrganCode")
                            {
                                length = dr["PRECISION"].ToString();
                                // This break leaves only the while loop; the reader is still
                                // closed, and the case still ends with its own break.
                                break;
                            }
                        }
                        dr.Close();
                        break;
                    case "Genre":
                        cmd.CommandText = "sp_columns BG_Genre";
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            column = dr["COLUMN_NAME"].ToString();
                            if (column == "cGenreCode")
                            {
                                length = dr["PRECISION"].ToString();
                                break;
                            }
                        }
                        dr.Close();
                        break;
                    case "Hypothesis":
                        cmd.CommandText = "sp_columns BG_Hypothesis";
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            column = dr["COLUMN_NAME"].ToString();
                            if (column == "cHypCode")
                            {
                                length = dr["PRECISION"].ToString();
                                break;
                            }
                        }
                        dr.Close();
                        break;
                    case "Item":
                        cmd.CommandText = "sp_columns BG_Item";
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            column = dr["COLUMN_NAME"].ToString();
                            if (column == "cItemCode")
                            {
                                length = dr["PRECISION"].ToString();
                                break;
                            }
                        }
                        dr.Close();
                        break;
                    case "ItemType":
                        cmd.CommandText = "sp_columns BG_ItemType";
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            column = dr["COLUMN_NAME"].ToString();
                            if (column == "cItemTypeCode")
                            {
                                length = dr["PRECISION"].ToString();
                                break;
                            }
                        }
                        dr.Close();
                        break;
                    default:
                        // Any unlisted key, null included, lands here. All such keys read the same
                        // archive column, so they all get the same length.
                        cmd.CommandText = "sp_columns BG_ArchiveData";
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            column = dr["COLUMN_NAME"].ToString();
                            if (column == "cItemCode")
                            {
                                length = dr["PRECISION"].ToString();
                                break;
                            }
                        }
                        dr.Close();
                        break;
                 }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Open sits inside the try, so Close runs even when Open throws.
                this.Transaction.Close();
            }
            return length;
        
        }

        public void UpdateCodeRuleDatas(string codeKey, Hashtable UpdHt, Hashtable AddHt, TransactionWrapper transaction)
        {
            try
            {
                // Applies a code restructuring to the tables chosen by codeKey, using the caller's
                // transaction, which this method neither begins, commits nor rolls back. AddHt
                // keys are inserted as placeholder rows, with the code doubling as the name and
                // iSource set to 1. UpdHt maps each old code to its new code. Within every case
                // the inserts run before the renames. One command serves every statement, and each
                // step clears or resets its parameters before running.
                SqlCommand cmd = transaction.NewCommand();
                string addSql;
                string updSql;
                string itemtype = "";
                string noSortKey;
                switch (codeKey)
                {
                    case "Organ":
                        // Only AddHt's keys are read; its values play no part.
                        foreach (string oldCode in AddHt.Keys)
                        {
                            addSql = "insert into BG_Organ(cOrganCode,cOrganName,bOwner,bParent,bUpOrgan,bAuditAuth,iSource,cOrganClass)"
                                      + "values(@cCode,@cCode,0,0,0,0,1,'')";
                            cmd.CommandText = addSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }
                        // Hashtable enumeration order is undefined, so when one entry's new code
                        // equals another entry's old code, the result depends on which rename runs
                        // first.
                        foreach (string oldCode in UpdHt.Keys)
                        {
                            cmd.Parameters.Clear();
                            // Both parameters are set once and serve all three renames below,
                            // which change the organ code in BG_Organ, BG_ArchiveData and
                            // BG_ArchiveColumnData.
                            cmd.Parameters.AddWithValue("@cNewCode", UpdHt[oldCode].ToString());
                            cmd.Parameters.AddWithValue("@cOldCode", oldCode);

                            updSql = "update BG_Organ set cOrganCode=@cNewCode where cOrganCode=@cOldCode";

                            cmd.CommandText = updSql;
                            cmd.ExecuteNonQuery();

                            updSql = "update BG_ArchiveData set cOrganCode=@cNewCode where cOrganCode=@cOldCode";

                            cmd.CommandText = updSql;
                            cmd.ExecuteNonQuery();

                            updSql = "update BG_ArchiveColumnData set cOrganCode=@cNewCode where cOrganCode=@cOldCode";
                            cmd.CommandText = updSql;
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case "Genre":
                        foreach (string oldCode in AddHt.Keys)
                        {
                            addSql = "insert into BG_Genre(cGenreCode,cGenreName,bEnd,iSource)"
                                      + "values(@cCode,@cCode,0,1)";
                            cmd.CommandText = addSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }
                        foreach (string oldCode in UpdHt.Keys)
                        {
                            updSql = "update BG_Genre set cGenreCode=@cNewCode where cGenreCode=@cOldCode";
                            cmd.CommandText = updSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cNewCode", UpdHt[oldCode].ToString());
                            cmd.Parameters.AddWithValue("@cOldCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case "Hypothesis":
                        foreach (string oldCode in AddHt.Keys)
                        {
                            addSql = "insert into BG_Hypothesis(cHypCode,cHypName,bEnd,fHypValue,iSource,iHypType,cHypRemark)"
                                      + "values(@cCode,@cCode,0,0,1,0,'')";
                            cmd.CommandText = addSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }
                        foreach (string oldCode in UpdHt.Keys)
                        {
                            updSql = "update BG_Hypothesis set cHypCode=@cNewCode where cHypCode=@cOldCode";
                            cmd.CommandText = updSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cNewCode", UpdHt[oldCode].ToString());
                            cmd.Parameters.AddWithValue("@cOldCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case "Item":
                        foreach (string oldCode in AddHt.Keys)
                        {
                            itemtype = "";
                            // Picks an item type for the added code from the first UpdHt entry
                            // whose new code contains it as a substring, reading the type from
                            // BG_Item under that entry's old code. For example, adding "01" with
                            // UpdHt {"1001" → "0101"}: "0101".IndexOf("01") is 0, so the new item
                            // takes the type of item "1001". This lookup must run before the
                            // renames below, while the old code still exists; no match leaves the
                            // type "".
                            foreach (DictionaryEntry updItem in UpdHt)
                            {
                                if (updItem.Value.ToString().IndexOf(oldCode) != -1)
                                {
                                    cmd.CommandText = "select cItemTypeCode from BG_Item where cItemCode=@cItemCode";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@cItemCode", updItem.Key.ToString());
                                    // If no BG_Item row has that old code, ExecuteScalar returns
                                    // null and the ToString call throws; the exception reaches the
                                    // caller, whose transaction decides what is undone.
                                    itemtype = cmd.ExecuteScalar().ToString();
                                    break;
                                }
                            }
                            // Items and item types are inserted with bEnd 1, while the Genre and
                            // Hypothesis placeholders use bEnd 0.
                            addSql = "insert into BG_Item(cItemCode,cItemName,bEnd,cItemTypeCode,iSource)"
                                      + "values(@cCode,@cCode,1,@cItemTypeCode,1)";
                            cmd.CommandText = addSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cCode", oldCode);
                            cmd.Parameters.AddWithValue("@cItemTypeCode", itemtype);
                            cmd.ExecuteNonQuery();
                        }
                        foreach (string oldCode in UpdHt.Keys)
                        {
                            updSql = "update BG_Item set cItemCode=@cNewCode where cItemCode=@cOldCode";
                            cmd.CommandText = updSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cNewCode", UpdHt[oldCode].ToString());
                            cmd.Parameters.AddWithValue("@cOldCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }

                        break;
                    case "ItemType":
                        foreach (string oldCode in AddHt.Keys)
                        {
                            addSql = "insert into BG_ItemType(cItemTypeCode,cItemTypeName,bEnd,iSource)"
                                      + "values(@cCode,@cCode,1,1)";
                            cmd.CommandText = addSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }
                        foreach (string oldCode in UpdHt.Keys)
                        {
                            updSql = "update BG_ItemType set cItemTypeCode=@cNewCode where cItemTypeCode=@cOldCode";
                            cmd.CommandText = updSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cNewCode", UpdHt[oldCode].ToString());
                            cmd.Parameters.AddWithValue("@cOldCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    default:
                        //修改，把编码表中原有的编码对应的档案配置全部加上

                        foreach (string oldCode in AddHt.Keys)
                        {
                            // For an archive key, each added code becomes a BG_ArchiveData row
                            // under that key, with an empty organ code and the code repeated as
                            // the item name.
                            addSql = "insert into BG_ArchiveData(cKey,cItemCode,cOrganCode,cItemName)"
                                      + "values(@cKey,@cCode,'',@cCode)";
                            cmd.CommandText = addSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cKey", codeKey ?? "");
                            cmd.Parameters.AddWithValue("@cCode", oldCode);
                            cmd.ExecuteNonQuery();
                        }
                        // Looks up the archive whose cSortKey is codeKey, once for all renames.
                        // This call goes through this.Transaction rather than the transaction
                        // argument.
                        noSortKey = GetNoSortKeyBySortKey(codeKey);
                        // When another archive is sorted by this one, its cSortCode values are
                        // renamed too. For example, with codeKey "A" and an archive "B" whose
                        // cSortKey is "A", renaming "01" to "0101" changes cItemCode in A's rows,
                        // cSortCode in B's rows, and cItemCode in A's BG_ArchiveColumnData rows.
                        if (noSortKey != "")
                        {
                            foreach (string oldCode in UpdHt.Keys)
                            {
                                cmd.Parameters.Clear();
                                // All four parameters are added once per code and shared by the
                                // three statements, each of which uses only some of them.
                                cmd.Parameters.AddWithValue("@cNewCode", UpdHt[oldCode].ToString());
                                cmd.Parameters.AddWithValue("@cOldCode", oldCode);
                                cmd.Parameters.AddWithValue("@cKey", codeKey ?? "");
                                cmd.Parameters.AddWithValue("@cNoSortKey", noSortKey);

                                updSql = "update BG_ArchiveData set cItemCode=@cNewCode where cItemCode=@cOldCode and cKey=@cKey";
                                cmd.CommandText = updSql;
                                cmd.ExecuteNonQuery();

                                updSql = "update BG_ArchiveData set cSortCode=@cNewCode where cKey=@cNoSortKey and cSortCode=@cOldCode";
                                cmd.CommandText = updSql;
                                cmd.ExecuteNonQuery();

                                updSql = "update BG_ArchiveColumnData set cItemCode=@cNewCode where cItemCode=@cOldCode and cKey=@cKey";
                                cmd.CommandText = updSql;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // No archive sorts by this key, so only the key's own rows and its
                            // column data are renamed.
                            foreach (string oldCode in UpdHt.Keys)
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@cNewCode", UpdHt[oldCode].ToString());
                                cmd.Parameters.AddWithValue("@cOldCode", oldCode);
                                cmd.Parameters.AddWithValue("@cKey", codeKey ?? "");

                                updSql = "update BG_ArchiveData set cItemCode=@cNewCode where cItemCode=@cOldCode and cKey=@cKey";
                                cmd.CommandText = updSql;
                                cmd.ExecuteNonQuery();

                                updSql = "update BG_ArchiveColumnData set cItemCode=@cNewCode where cItemCode=@cOldCode and cKey=@cKey";
                                cmd.CommandText = updSql;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        break;

                }


             }
                
            catch (Exception ex)
            {
                throw ex;
            }

        
        }

        public string GetNoSortKeyBySortKey(string sortKey)
        {
            // Returns the cKey of a bg_archive row whose cSortKey equals sortKey, or "" when none
            // does; a null sortKey is sent as "". With several matches, only the first row read is
            // used, and the query sets no order.
            this.Transaction.Open();
            string noSortKey = "";
            try
            {
                SqlCommand cmd = this.Transaction.NewCommand();
                cmd.CommandText = "select cKey from bg_archive where cSortKey = @cSortKey";
                cmd.Parameters.AddWithValue("@cSortKey", sortKey ?? "");
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    noSortKey = dr["cKey"].ToString();
                }
                dr.Close();
                return noSortKey;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        public Hashtable GetNoSortCodesforSort(string noSortKey,Hashtable ht)
        {
            // Inverts ht into tempHT (value → key; a repeated value keeps its first key). Then,
            // for each BG_ArchiveData row under noSortKey, it adds to ht the entry "K'item'organ"
            // → "sortCode'item'organ", where K is the key of ht whose value equals the row's
            // cSortCode. The apostrophe is the separator. ht is filled in place and returned, and
            // an existing key is never overwritten.
            Hashtable tempHT = new Hashtable();
            foreach (string key in ht.Keys)
            {
                if(!tempHT.Contains(ht[key].ToString()))
                    tempHT.Add(ht[key].ToString(),key);
            }
            
            string mycode;
            this.Transaction.Open();
            try
            {
                OrganAccess oacc = new OrganAccess(base.GetLoginData(), this.Transaction);
                string ownOrganCode = oacc.GetOwnerOrgan().OrganCode;

                SqlCommand cmd = this.Transaction.NewCommand();
                string sql = "select cSortCode,cItemCode,cOrganCode from BG_ArchiveData where cKey=@cKey";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@cKey", noSortKey ?? "");
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {

                    string sortCode = dr["cSortCode"].ToString();

                    string itemCode = dr["cItemCode"].ToString();

                    string organCode = dr["cOrganCode"].ToString();
                    // An empty organ code is replaced by the owner organ's code from
                    // OrganAccess.GetOwnerOrgan, so both built strings carry that code.
                    if (organCode == "")
                        organCode = ownOrganCode;
                 

                    // For example, with ht {"A1" → "B1"} and a row with cSortCode "B1", item "I",
                    // an empty organ and owner "O", this adds "A1'I'O" → "B1'I'O". A cSortCode
                    // that matches no value of ht makes tempHT return null, and ToString throws.
                    mycode = tempHT[sortCode].ToString() + "'" + itemCode + "'" + organCode;
                    string no = sortCode + "'" + itemCode + "'" + organCode;
                    if (!ht.Contains(mycode))
                        ht.Add(mycode, no);
                }
                dr.Close();
                return ht;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        public Hashtable GetNoSortCodesforOrgan(string noSortKey, Hashtable organHt) 
        {
            // Uses the same inversion and row scan as GetNoSortCodesforSort, but translates the
            // organ code instead of the sort code. The results go into a new Hashtable, and
            // organHt is left unchanged.
            Hashtable tempHT = new Hashtable();
            foreach (string key in organHt.Keys)
            {
                if (!tempHT.Contains(organHt[key].ToString()))
                    tempHT.Add(organHt[key].ToString(), key);
            }
            string mycode;
            this.Transaction.Open();
            Hashtable ht = new Hashtable();
            try
            {
                OrganAccess oacc = new OrganAccess(base.GetLoginData(), this.Transaction);
                string ownOrganCode = oacc.GetOwnerOrgan().OrganCode;

                SqlCommand cmd = this.Transaction.NewCommand();
                string sql = "select cSortCode,cItemCode,cOrganCode from BG_ArchiveData where cKey=@cKey";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@cKey", noSortKey ?? "");
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string sortCode = dr["cSortCode"].ToString();

                    string itemCode = dr["cItemCode"].ToString();

                    string organCode = dr["cOrganCode"].ToString();
                    if (organCode == "")
                        organCode = ownOrganCode;

                    // For example, with organHt {"X" → "Y"} and a row with sort "S", item "I" and
                    // organ "Y", tempHT["Y"] is "X", giving "S'I'X" → "S'I'Y". An organ code that
                    // is no value of organHt, the substituted owner code included, makes tempHT
                    // return null, and ToString throws.
                    string newOrganCode = tempHT[organCode].ToString();
                    mycode = sortCode + "'" + itemCode + "'" + newOrganCode;
                    string no = sortCode + "'" + itemCode + "'" + organCode;

                    if (!ht.Contains(mycode))
                        ht.Add(mycode, no);
                }
                dr.Close();
                return ht;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        public void UpdateDataBaseRelations(string codeKey,string style, TransactionWrapper transaction)
        {
            try
            {
                // Rebuilds the foreign keys that point at the table chosen by codeKey, sending the
                // whole batch as one command on the caller's transaction. A style of "add"
                // recreates them with ON UPDATE CASCADE ON DELETE CASCADE; any other style, null
                // included, recreates them without actions. The key choice mirrors
                // GetCodeLengthByKey, with unlisted keys going to the archive relation.
                SqlCommand cmd = transaction.NewCommand();
                string sql = "";
                switch (codeKey)
                {
                    case "Organ":
                        sql = GetUpdateOrganRelationsSql(style);
                        break;
                    case "Genre":
                        sql = GetUpdateGenreRelationsSql(style);
                        break;
                    case "Hypothesis":
                        sql = GetUpdateHypothesisRelatonsSql(style);
                        break;
                    case "Item":
                        sql = GetUpdateItemRelationsSql(style);
                        break;
                    case "ItemType":
                        sql = GetUpdateItemTypeRelationsSql(style);
                        break;
                    default:
                        sql = GetUpdateArchiveRelationsSql(style);
                        break;
                }
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        
        }

        public string GetUpdateOrganRelationsSql(string style)
        {
            // Builds one T-SQL batch for the keys referencing BG_Organ.cOrganCode. Each key is
            // dropped if sysobjects lists it as a foreign key (xtype 'F'), then re-added WITH
            // NOCHECK, so existing rows are not validated against BG_Organ. With style "add", each
            // ADD ends "REFERENCES dbo.BG_Organ(cOrganCode) ON UPDATE CASCADE ON DELETE CASCADE";
            // otherwise it ends after the referenced column.
            string strSqls = "";
            string strStyle = "";
            if (style == "add")
            {
                strStyle = " ON UPDATE CASCADE ON DELETE CASCADE ";
            }
            

            // The SET options open the batch. SET TRANSACTION ISOLATION LEVEL, run in an ad hoc
            // batch like this, stays in effect on the connection after the batch ends.
            strSqls = "SET QUOTED_IDENTIFIER ON  ";
            strSqls = strSqls + "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE  ";
            strSqls = strSqls + "SET ARITHABORT ON  ";
            strSqls = strSqls + "SET NUMERIC_ROUNDABORT OFF  ";
            strSqls = strSqls + "SET CONCAT_NULL_YIELDS_NULL ON  ";
            strSqls = strSqls + "SET ANSI_NULLS ON  ";
            strSqls = strSqls + "SET ANSI_PADDING ON  ";
            strSqls = strSqls + "SET ANSI_WARNINGS ON  ";
            // All the drops come before any add, so a re-added key never clashes with its old
            // constraint of the same name.
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_FormHypothesisValue_BG_Organ]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormHypothesisValue DROP CONSTRAINT FK_BG_FormHypothesisValue_BG_Organ";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_FormOrgan_BG_Organ]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormOrgan DROP CONSTRAINT FK_BG_FormOrgan_BG_Organ";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_GroupFormHypothesisValue_BG_Organ]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupFormHypothesisValue DROP CONSTRAINT FK_BG_GroupFormHypothesisValue_BG_Organ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupFormHypothesisValue WITH NOCHECK ADD CONSTRAINT FK_BG_GroupFormHypothesisValue_BG_Organ FOREIGN KEY ";
            strSqls = strSqls + " (cOrganCode) REFERENCES dbo.BG_Organ(cOrganCode)  ";
            // strStyle is "" unless style is "add", so the same text yields either a cascading key
            // or a plain one.
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormOrgan WITH NOCHECK ADD CONSTRAINT FK_BG_FormOrgan_BG_Organ FOREIGN KEY ";
            strSqls = strSqls + " (cOrganCode) REFERENCES dbo.BG_Organ(cOrganCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormHypothesisValue WITH NOCHECK ADD CONSTRAINT FK_BG_FormHypothesisValue_BG_Organ FOREIGN KEY";
            strSqls = strSqls + " (cOrganCode) REFERENCES dbo.BG_Organ(cOrganCode) ";
            strSqls = strSqls + strStyle;



            return strSqls;
        }

        public string GetUpdateGenreRelationsSql(string style)
        {
            // Follows the same drop-then-re-add pattern for the two keys referencing
            // BG_Genre.cGenreCode, on BG_Form and BG_GroupForm.
            string strSqls = "";
            string strStyle = "";
            if (style == "add")
            {
                strStyle = " ON UPDATE CASCADE ON DELETE CASCADE ";
            }
            

            
            strSqls = "SET QUOTED_IDENTIFIER ON  ";
            strSqls = strSqls + "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE  ";
            strSqls = strSqls + "SET ARITHABORT ON  ";
            strSqls = strSqls + "SET NUMERIC_ROUNDABORT OFF  ";
            strSqls = strSqls + "SET CONCAT_NULL_YIELDS_NULL ON  ";
            strSqls = strSqls + "SET ANSI_NULLS ON  ";
            strSqls = strSqls + "SET ANSI_PADDING ON  ";
            strSqls = strSqls + "SET ANSI_WARNINGS ON  ";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_Form_BG_Genre]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_Form DROP CONSTRAINT FK_BG_Form_BG_Genre";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_GroupForm_BG_Genre]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupForm DROP CONSTRAINT FK_BG_GroupForm_BG_Genre";
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupForm WITH NOCHECK ADD CONSTRAINT FK_BG_GroupForm_BG_Genre FOREIGN KEY";
            strSqls = strSqls + " (cGenreCode) REFERENCES dbo.BG_Genre(cGenreCode)";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_Form WITH NOCHECK ADD CONSTRAINT FK_BG_Form_BG_Genre FOREIGN KEY";
            strSqls = strSqls + " (cGenreCode) REFERENCES dbo.BG_Genre(cGenreCode)";
            strSqls = strSqls + strStyle;
            

            return strSqls;
        }

        public string GetUpdateHypothesisRelatonsSql(string style) 
        {
            // Follows the same pattern for the three keys referencing BG_Hypothesis.cHypCode, on
            // BG_FormHypothesis, BG_FormHypothesisValue and BG_GroupFormHypothesisValue.
            string strSqls = "";
            string strStyle = "";
            if (style == "add")
            {
                strStyle = " ON UPDATE CASCADE ON DELETE CASCADE ";
            }
            

            strSqls = "SET QUOTED_IDENTIFIER ON  ";
            strSqls = strSqls + "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE  ";
            strSqls = strSqls + "SET ARITHABORT ON  ";
            strSqls = strSqls + "SET NUMERIC_ROUNDABORT OFF  ";
            strSqls = strSqls + "SET CONCAT_NULL_YIELDS_NULL ON  ";
            strSqls = strSqls + "SET ANSI_NULLS ON  ";
            strSqls = strSqls + "SET ANSI_PADDING ON  ";
            strSqls = strSqls + "SET ANSI_WARNINGS ON  ";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_FormHypothesis_BG_Hypothesis]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormHypothesis DROP CONSTRAINT FK_BG_FormHypothesis_BG_Hypothesis";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_FormHypothesisValue_BG_Hypothesis]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormHypothesisValue DROP CONSTRAINT FK_BG_FormHypothesisValue_BG_Hypothesis";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_GroupFormHypothesisValue_BG_Hypothesis]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupFormHypothesisValue DROP CONSTRAINT FK_BG_GroupFormHypothesisValue_BG_Hypothesis";
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupFormHypothesisValue WITH NOCHECK ADD CONSTRAINT FK_BG_GroupFormHypothesisValue_BG_Hypothesis FOREIGN KEY";
            strSqls = strSqls + " (cHypCode) REFERENCES dbo.BG_Hypothesis(cHypCode)";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormHypothesisValue WITH NOCHECK ADD CONSTRAINT FK_BG_FormHypothesisValue_BG_Hypothesis FOREIGN KEY";
            strSqls = strSqls + " (cHypCode) REFERENCES dbo.BG_Hypothesis(cHypCode)";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormHypothesis WITH NOCHECK ADD CONSTRAINT FK_BG_FormHypothesis_BG_Hypothesis FOREIGN KEY";
            strSqls = strSqls + " (cHypCode) REFERENCES dbo.BG_Hypothesis(cHypCode)";
            strSqls = strSqls + strStyle;
            


            return strSqls;
        }

        public string GetUpdateItemRelationsSql(string style)
        {
            // Follows the same pattern for the keys referencing BG_Item.cItemCode across the
            // formula, regulate, query, authority and form data tables. BG_ItemRelation has two
            // such keys, one for each item column, and they are handled differently below.
            string strSqls = "";
            string strStyle = "";
            if (style == "add")
            {
                strStyle = " ON UPDATE CASCADE ON DELETE CASCADE ";
            }
            

            strSqls = "SET QUOTED_IDENTIFIER ON  ";
            strSqls = strSqls + "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE  ";
            strSqls = strSqls + "SET ARITHABORT ON  ";
            strSqls = strSqls + "SET NUMERIC_ROUNDABORT OFF  ";
            strSqls = strSqls + "SET CONCAT_NULL_YIELDS_NULL ON  ";
            strSqls = strSqls + "SET ANSI_NULLS ON  ";
            strSqls = strSqls + "SET ANSI_PADDING ON  ";
            strSqls = strSqls + "SET ANSI_WARNINGS ON  ";
            // Every key listed here, the left-item relation key included, is dropped whatever the
            // style.
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[BG_Item_BG_RegulateEffect_FK]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_RegulateEffect DROP CONSTRAINT BG_Item_BG_RegulateEffect_FK";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_QueryFormItem_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_QueryFormItem DROP CONSTRAINT FK_BG_QueryFormItem_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_RefFormula_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_RefFormula DROP CONSTRAINT FK_BG_RefFormula_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[BG_Item_BG_RegulateBills_FK]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_RegulateBills DROP CONSTRAINT BG_Item_BG_RegulateBills_FK";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_ItemRelation_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_ItemRelation DROP CONSTRAINT FK_BG_ItemRelation_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_ItemRelation_BG_Item1]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_ItemRelation DROP CONSTRAINT FK_BG_ItemRelation_BG_Item1";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_MoneyAuth_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_MoneyAuth DROP CONSTRAINT FK_BG_MoneyAuth_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_GroupFormBGDatas_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupFormBGDatas DROP CONSTRAINT FK_BG_GroupFormBGDatas_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_GroupFormBGTextDatas_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupFormBGTextDatas DROP CONSTRAINT FK_BG_GroupFormBGTextDatas_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_ItemFormulaTarget_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_ItemFormulaTarget DROP CONSTRAINT FK_BG_ItemFormulaTarget_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[BG_Item_BG_FormFactTextDatas_FK]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormFactTextDatas DROP CONSTRAINT BG_Item_BG_FormFactTextDatas_FK";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_FormItemTarget_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormItemTarget DROP CONSTRAINT FK_BG_FormItemTarget_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_FormItemTargetGroup_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormItemTargetGroup DROP CONSTRAINT FK_BG_FormItemTargetGroup_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[BG_Item_BG_FormBgDatas_FK]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormBGDatas DROP CONSTRAINT BG_Item_BG_FormBgDatas_FK";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[BG_Item_BG_FormBgTextDatas_FK]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormBGTextDatas DROP CONSTRAINT BG_Item_BG_FormBgTextDatas_FK";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[BG_Item_BG_FormFactDatas_FK]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormFactDatas DROP CONSTRAINT BG_Item_BG_FormFactDatas_FK";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_BudgetFormula_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_BudgetFormula DROP CONSTRAINT FK_BG_BudgetFormula_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_CtrlRulesMaster_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_CtrlRulesMaster DROP CONSTRAINT FK_BG_CtrlRulesMaster_BG_Item";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_FactFormula_BG_Item]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FactFormula DROP CONSTRAINT FK_BG_FactFormula_BG_Item";
            strSqls = strSqls + " ALTER TABLE dbo.BG_FactFormula WITH NOCHECK ADD CONSTRAINT FK_BG_FactFormula_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode)";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_CtrlRulesMaster WITH NOCHECK ADD CONSTRAINT FK_BG_CtrlRulesMaster_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_BudgetFormula WITH NOCHECK ADD CONSTRAINT FK_BG_BudgetFormula_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormFactDatas WITH NOCHECK ADD CONSTRAINT BG_Item_BG_FormFactDatas_FK FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormBGTextDatas WITH NOCHECK ADD CONSTRAINT BG_Item_BG_FormBgTextDatas_FK FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormBGDatas WITH NOCHECK ADD CONSTRAINT BG_Item_BG_FormBgDatas_FK FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormItemTargetGroup WITH NOCHECK ADD CONSTRAINT FK_BG_FormItemTargetGroup_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormItemTarget WITH NOCHECK ADD CONSTRAINT FK_BG_FormItemTarget_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_FormFactTextDatas WITH NOCHECK ADD CONSTRAINT BG_Item_BG_FormFactTextDatas_FK FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_ItemFormulaTarget WITH NOCHECK ADD CONSTRAINT FK_BG_ItemFormulaTarget_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupFormBGTextDatas WITH NOCHECK ADD CONSTRAINT FK_BG_GroupFormBGTextDatas_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_GroupFormBGDatas WITH NOCHECK ADD CONSTRAINT FK_BG_GroupFormBGDatas_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_MoneyAuth WITH NOCHECK ADD CONSTRAINT FK_BG_MoneyAuth_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_RegulateBills WITH NOCHECK ADD CONSTRAINT BG_Item_BG_RegulateBills_FK FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_RefFormula WITH NOCHECK ADD CONSTRAINT FK_BG_RefFormula_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_QueryFormItem WITH NOCHECK ADD CONSTRAINT FK_BG_QueryFormItem_BG_Item FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            strSqls = strSqls + " ALTER TABLE dbo.BG_RegulateEffect WITH NOCHECK ADD CONSTRAINT BG_Item_BG_RegulateEffect_FK FOREIGN KEY";
            strSqls = strSqls + " (cItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            // The right-item key of BG_ItemRelation, the constraint whose name ends in "1", takes
            // strStyle like the other keys.
            strSqls = strSqls + " ALTER TABLE dbo.BG_ItemRelation WITH NOCHECK ADD CONSTRAINT FK_BG_ItemRelation_BG_Item1 FOREIGN KEY";
            strSqls = strSqls + " (cRightItemCode) REFERENCES dbo.BG_Item(cItemCode) ";
            strSqls = strSqls + strStyle;
            // The left item's key cannot cascade beside the right one's (the left codes are renamed
            // by hand), so it comes back only when the keys are rebuilt without cascade.
            if (style != "add")
                strSqls = strSqls + " ALTER TABLE dbo.BG_ItemRelation WITH NOCHECK ADD CONSTRAINT FK_BG_ItemRelation_BG_Item FOREIGN KEY (cLeftItemCode) REFERENCES dbo.BG_Item(cItemCode) ";


            return strSqls;
        }

        public string GetUpdateItemTypeRelationsSql(string style)
        {
            // Covers one key, BG_Item.cItemTypeCode referencing BG_ItemType. With "add", a change
            // to an item type code in BG_ItemType cascades to the items that use it.
            string strSqls = "";
            string strStyle = "";
            if (style == "add")
            {
                strStyle = " ON UPDATE CASCADE ON DELETE CASCADE ";
            }

            strSqls = "SET QUOTED_IDENTIFIER ON  ";
            strSqls = strSqls + "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE  ";
            strSqls = strSqls + "SET ARITHABORT ON  ";
            strSqls = strSqls + "SET NUMERIC_ROUNDABORT OFF  ";
            strSqls = strSqls + "SET CONCAT_NULL_YIELDS_NULL ON  ";
            strSqls = strSqls + "SET ANSI_NULLS ON  ";
            strSqls = strSqls + "SET ANSI_PADDING ON  ";
            strSqls = strSqls + "SET ANSI_WARNINGS ON  ";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_Item_BG_ItemType]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_Item DROP CONSTRAINT FK_BG_Item_BG_ItemType ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_Item WITH NOCHECK ADD CONSTRAINT FK_BG_Item_BG_ItemType FOREIGN KEY ";
            strSqls = strSqls + " (cItemTypeCode) REFERENCES dbo.BG_ItemType(cItemTypeCode) ";
            strSqls = strSqls + strStyle;
            

            return strSqls;
        }

        public string GetUpdateArchiveRelationsSql(string style)
        {
            // Covers one key, BG_ArchiveData.cKey referencing BG_Archive.cKey. This is the batch
            // used for any codeKey that UpdateDataBaseRelations does not match.
            string strSqls = "";
            string strStyle = "";
            if (style == "add")
            {
                strStyle = " ON UPDATE CASCADE ON DELETE CASCADE "; 
            }

            strSqls = "SET QUOTED_IDENTIFIER ON  ";
            strSqls = strSqls + "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE  ";
            strSqls = strSqls + "SET ARITHABORT ON  ";
            strSqls = strSqls + "SET NUMERIC_ROUNDABORT OFF  ";
            strSqls = strSqls + "SET CONCAT_NULL_YIELDS_NULL ON  ";
            strSqls = strSqls + "SET ANSI_NULLS ON  ";
            strSqls = strSqls + "SET ANSI_PADDING ON  ";
            strSqls = strSqls + "SET ANSI_WARNINGS ON  ";
            strSqls = strSqls + " if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[FK_BG_ARCHI_REFERENCE_BG_ARCHI_1]') and xtype=N'F') ";
            strSqls = strSqls + " ALTER TABLE dbo.BG_ArchiveData DROP CONSTRAINT FK_BG_ARCHI_REFERENCE_BG_ARCHI_1 ";
            // NOCHECK applies only to rows already present; once the key exists, new and changed
            // rows are still checked against it.
            strSqls = strSqls + " ALTER TABLE dbo.BG_ArchiveData WITH NOCHECK ADD CONSTRAINT FK_BG_ARCHI_REFERENCE_BG_ARCHI_1 FOREIGN KEY ";
            strSqls = strSqls + " (cKey) REFERENCES dbo.BG_Archive(cKey) ";
            strSqls = strSqls + strStyle;


            return strSqls;
        }

    }
}
