/*
 * Reads and writes rows of the BG_WF_Keyword table, keyed by cKey, and maps them to WF_Keyword
 * objects. Each SQL command is built lazily by a Get...Cmd method and cached in a field. A cached
 * command is rebuilt when a SQL transaction exists but the command is not enlisted in one. Update
 * and Delete run in a Serializable transaction, call the read methods and ValidityData inside it,
 * and commit or roll back as a whole. Rows carry tStamp as text so that edits made since the
 * caller loaded a row can be detected. Delete refuses keys that other keys start with, and
 * ValidityData requires a stored parent code.
 */
namespace SELSARO.U8.Budget.Access {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using SELSARO.U8.Budget.BO;
    using SELSARO.U8.Budget.SystemFramework;

    public class WF_KeywordAccess : AccessBase {
        /// <summary>
        /// Parameter names and sizes must match the placeholders in the SQL text. The field names
        /// below must match the column aliases of the two SELECT statements.
        /// </summary>
        private const string cKey_Parm = "@cKey";
        private const string cName_Parm = "@cName";
        private const string cTable_Parm = "@cTable";
        private const string cCodeField_Parm = "@cCodeField";
        private const string cNameField_Parm = "@cNameField";
        private const string cKey_Field = "cKey";
        private const string cName_Field = "cName";
        private const string cTable_Field = "cTable";
        private const string cCodeField_Field = "cCodeField";
        private const string cNameField_Field = "cNameField";
        private const string tStamp_Field = "tStamp";

        /// <summary>
        /// Cached commands. Each keeps whatever transaction state it had when built; the reuse test
        /// in each getter decides when to rebuild it.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByKeyCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mUpdateCmd;

        private SqlCommand GetLoadCmd() {
            // The cached command is reused if it is already enlisted in a transaction, or if no
            // SQL transaction is open. A command built before a transaction began is rebuilt
            // through Transaction.NewCommand so that it matches the current transaction.
            if ((mLoadCmd != null) && (mLoadCmd.Transaction != null || !Transaction.IsSqlTransactionExist)) {
                return mLoadCmd;
            }

            mLoadCmd = Transaction.NewCommand();
            mLoadCmd.CommandType = CommandType.Text;

            string strSQL = "SELECT ";
            strSQL += "cKey,";
            strSQL += "cName,";
            strSQL += "cTable,";
            strSQL += "cCodeField,";
            strSQL += "cNameField,bIsDynamicCreate,";
            // tStamp is turned into text by way of money with style 2, giving a string that
            // ValidityData compares with the caller's Stamp.
            strSQL += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
            // Drops the trailing comma left after the last column; every builder in this class
            // uses the same step.
            strSQL = strSQL.Remove(strSQL.Length - 1, 1);

            strSQL += " FROM BG_WF_Keyword ORDER BY cKey";

            mLoadCmd.CommandText = strSQL;

            return mLoadCmd;
        }

        private SqlCommand GetLoadCmd(string key) {
            // Same reuse test as the other getters, written in negated form: rebuild when nothing
            // is cached, or when a SQL transaction exists but the command has none.
            if ((mLoadByKeyCmd == null) || (mLoadByKeyCmd.Transaction == null && Transaction.IsSqlTransactionExist)) {
                string strSQL = "SELECT ";
                strSQL += "cKey,";
                strSQL += "cName,";
                strSQL += "cTable,";
                strSQL += "cCodeField,";
                strSQL += "cNameField,bIsDynamicCreate,";
                strSQL += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                strSQL = strSQL.Remove(strSQL.Length - 1, 1);

                strSQL += " FROM BG_WF_Keyword WHERE cKey = @cKey ORDER BY cKey";

                mLoadByKeyCmd = Transaction.NewCommand();
                mLoadByKeyCmd.CommandType = CommandType.Text;
                mLoadByKeyCmd.CommandText = strSQL;

                mLoadByKeyCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
            }

            // The key is set on every call, so a reused command always searches for the latest
            // key.
            mLoadByKeyCmd.Parameters[cKey_Parm].Value = key;

            return mLoadByKeyCmd;
        }

        private SqlCommand GetInsertCmd() {
            if ((mInsertCmd != null) && (mInsertCmd.Transaction != null || !Transaction.IsSqlTransactionExist)) {
                return mInsertCmd;
            }

            mInsertCmd = Transaction.NewCommand();
            mInsertCmd.CommandType = CommandType.Text;

            string strSQL = "INSERT INTO BG_WF_Keyword(";
            strSQL += "cKey,";
            strSQL += "cName,";
            strSQL += "cTable,";
            strSQL += "cCodeField,";
            strSQL += "cNameField,";
            strSQL = strSQL.Remove(strSQL.Length - 1, 1);

            strSQL += ") VALUES(";
            strSQL += "@cKey,";
            strSQL += "@cName,";
            strSQL += "@cTable,";
            strSQL += "@cCodeField,";
            strSQL += "@cNameField,";
            strSQL = strSQL.Remove(strSQL.Length - 1, 1);

            strSQL += ")";

            mInsertCmd.CommandText = strSQL;

            // cTable takes up to 50 characters and the other fields up to 20. SqlParameter trims
            // longer strings to these sizes.
            mInsertCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
            mInsertCmd.Parameters.Add(cName_Parm, SqlDbType.NVarChar, 20);
            mInsertCmd.Parameters.Add(cTable_Parm, SqlDbType.NVarChar, 50);
            mInsertCmd.Parameters.Add(cCodeField_Parm, SqlDbType.NVarChar, 20);
            mInsertCmd.Parameters.Add(cNameField_Parm, SqlDbType.NVarChar, 20);

            return mInsertCmd;
        }

        private SqlCommand GetDeleteCmd() {
            if ((mDeleteCmd != null) && (mDeleteCmd.Transaction != null || !Transaction.IsSqlTransactionExist)) {
                return mDeleteCmd;
            }

            mDeleteCmd = Transaction.NewCommand();
            mDeleteCmd.CommandType = CommandType.Text;
            // Deletes by key only, with no stamp check. Delete reads the affected row count to
            // notice a key that is not stored.
            mDeleteCmd.CommandText = "DELETE FROM BG_WF_Keyword WHERE cKey = @cKey";

            mDeleteCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);

            return mDeleteCmd;
        }

        private SqlCommand GetUpdateCmd() {
            if ((mUpdateCmd != null)&& (mUpdateCmd.Transaction != null || !Transaction.IsSqlTransactionExist)) {
                return mUpdateCmd;
            }

            mUpdateCmd = Transaction.NewCommand();
            mUpdateCmd.CommandType = CommandType.Text;

            string strSQL = "UPDATE BG_WF_Keyword SET ";
            strSQL += "cName = @cName,";
            strSQL += "cTable = @cTable,";
            strSQL += "cCodeField = @cCodeField,";
            strSQL += "cNameField = @cNameField,";
            strSQL = strSQL.Remove(strSQL.Length - 1, 1);

            // cKey is only matched, never changed, and the stamp is not in the WHERE clause.
            // Conflicts are caught beforehand by ValidityData inside the same Serializable
            // transaction.
            strSQL += " WHERE cKey = @cKey";

            mUpdateCmd.CommandText = strSQL;

            mUpdateCmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
            mUpdateCmd.Parameters.Add(cName_Parm, SqlDbType.NVarChar, 20);
            mUpdateCmd.Parameters.Add(cTable_Parm, SqlDbType.NVarChar, 50);
            mUpdateCmd.Parameters.Add(cCodeField_Parm, SqlDbType.NVarChar, 20);
            mUpdateCmd.Parameters.Add(cNameField_Parm, SqlDbType.NVarChar, 20);

            return mUpdateCmd;
        }

        public WF_KeywordAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans) {
        }

        /// <summary>
        /// Maps the reader's current row and needs every column that both SELECT statements return.
        /// bIsDynamicCreate is read by its literal name because it has no constant.
        /// </summary>
        private WF_Keyword BindWF_Keyword(SqlDataReader dr) {
            WF_Keyword objWF_Keyword = new WF_Keyword();

            objWF_Keyword.Key = Convert.ToString(dr[cKey_Field]);
            objWF_Keyword.Name = Convert.ToString(dr[cName_Field]);
            objWF_Keyword.Table = Convert.ToString(dr[cTable_Field]);
            objWF_Keyword.CodeField = Convert.ToString(dr[cCodeField_Field]);
            objWF_Keyword.NameField = Convert.ToString(dr[cNameField_Field]);
            objWF_Keyword.Stamp = Convert.ToString(dr[tStamp_Field]);
            objWF_Keyword.IsDynamicCreate = Convert.ToBoolean(dr["bIsDynamicCreate"]);

            return objWF_Keyword;
        }

        /// <summary>
        /// 根据cKey键值获取数据
        /// </summary>
        /// <param name="key">表编码</param>
        /// <returns>WF_Keyword 对象</returns>
        public WF_Keyword GetWF_Keyword(string key) {
            try {				
                //准备数据
                Transaction.Open();
                // Only the first matching row is read. A null return means the key is not stored.
                SqlDataReader dr = GetLoadCmd(key).ExecuteReader();

                if (dr.Read()) {
                    WF_Keyword objWF_Keyword = BindWF_Keyword(dr);												
                    dr.Close();
                    return objWF_Keyword;
                }

                dr.Close();
                return null;
            } catch(Exception ex) {
                throw ex;
            } finally {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 根据关键字段的键值，检查是否存在该数据记录
        /// </summary>
        /// <param name="key">表编码</param>
        /// <returns>是否存在</returns>
        public bool Contains(string key) {
            try {				
                //准备数据
                Transaction.Open();
                // Runs the same query as GetWF_Keyword but only checks whether a row came back.
                SqlDataReader dr = GetLoadCmd(key).ExecuteReader();

                if (dr.Read()) {
                    dr.Close();
                    return true;
                }

                dr.Close();
                return false;
            } catch(Exception ex) {
                throw ex;
            } finally {
                Transaction.Close();
            }
        }
        public bool IsHasChild(string key)
        {
            try
            {
                Transaction.Open();

                SqlCommand cmd = Transaction.NewCommand();

                // Children are other keys that begin with this key: for '01', keys such as '0101'
                // count, while '01' itself does not.
                cmd.CommandText = @"select count(*) iCount from BG_WF_Keyword where cKey like @cKey + '%' and cKey <> @cKey";
                cmd.Parameters.Add(cKey_Parm, SqlDbType.NVarChar, 20);
                cmd.Parameters[cKey_Parm].Value = key;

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
                Transaction.Close();
            }
        }
        /// <summary>
        /// 获取多个WF_Keyword。
        /// </summary>
        /// <returns>多个WF_Keyword 数据集(WF_KeywordCollection)</returns>
        public WF_KeywordCollection GetWF_Keywords() {
            try {				
                //准备数据
                Transaction.Open();

                WF_KeywordCollection objCol = new WF_KeywordCollection();

                // Rows come back ordered by cKey.
                SqlDataReader dr = GetLoadCmd().ExecuteReader();

                while (dr.Read()) {
                    objCol.Add(BindWF_Keyword(dr));
                }

                dr.Close();

                return objCol;
            } catch(Exception ex) {
                throw ex;
            } finally {
                Transaction.Close();
            }
        }

		/// <summary>
		/// Returns true or throws AppException; it never returns false. As a side effect it clears
		/// Stamp on items whose key is not stored, which turns them into inserts in Update.
		/// </summary>
		private bool ValidityData(WF_KeywordCollection objs) {   
            WF_KeywordCollection objOld = new WF_KeywordCollection();
			
			// 更新时，原数据获取
			if (objs.Count == 1) {
				foreach(WF_Keyword obj in objs) {
                    WF_Keyword objData;

                    objData = GetWF_Keyword(obj.Key);

                    if (objData != null) {
                        objOld.Add(objData);
                    }
				}
			} else {
				objOld = GetWF_Keywords();
			}


			//获取编码规则
			CodeRule objRule = new CodeRuleAccess(GetLoginData(), Transaction).GetCodeRule("WF_Keyword");
			// The rule for the WF_Keyword code is fetched above through the same Transaction. Each
			// item is then checked in turn for its stamp, its code format and its parent.
			foreach(WF_Keyword obj in objs) {
				// An empty Stamp marks a new row, so a key that is already stored means the caller
				// is inserting over an existing row.
				if ("" == obj.Stamp.ToString()) {
					if (objOld.Contains(obj.Key)) {
						//加载模式为新增．但是数据包中某记录的 tStamp = 空 且 Access 系统中已有此记录
						throw new AppException("System.Err.Insert");
					}
				} else {
					if (objOld.Contains(obj.Key)) {
						// A different stamp means the row changed after the caller read it, so the
						// update is refused.
						if (obj.Stamp != objOld[obj.Key].Stamp) {
							throw new AppException("System.Err.Update");
						}
					} else {
						// A stamp was given for a key that is not stored, so the item is re-marked
						// as new and Update inserts it.
						obj.Stamp = "";
					}
				}

                //编码规则检查
                objRule.CheckCodeRule(obj.Key);

                //计算下级编码
                if (objRule.GetCodeGrade(obj.Key) != 1) {
                    // Any key whose grade is not 1 needs the code returned by GetParentCode to be
                    // already stored. Contains checks the database, and inserts run only after all
                    // items are validated, so a parent and its child sent in the same call fail
                    // here.
                    if (!Contains(objRule.GetParentCode(obj.Key))) {
                        throw new AppException("System.Err.NotParentCode");
                    }
                }
			}

			// 如果良性，返回True
			// 如果不良性， 抛出异常
			return true;                
		}

        public void Update(WF_KeywordCollection objs) {
            Transaction.Open();
            // Serializable keeps the rows read by ValidityData from changing before the writes
            // run.
            Transaction.Begin(IsolationLevel.Serializable);
            try {
                //数据检查
                ValidityData(objs);

                //自动新增或更新数据
                foreach (WF_Keyword obj in objs) {
                    // After ValidityData, a non-empty Stamp means the key exists and is updated;
                    // an empty Stamp means it is inserted.
                    if (obj.Stamp != "") {
                        //数据
                        GetUpdateCmd().Parameters[cKey_Parm].Value = obj.Key;
                        // Each GetUpdateCmd call returns the same cached command while it stays
                        // enlisted, so all five values land on one command.
                        GetUpdateCmd().Parameters[cName_Parm].Value = obj.Name;
                        GetUpdateCmd().Parameters[cTable_Parm].Value = obj.Table;
                        GetUpdateCmd().Parameters[cCodeField_Parm].Value = obj.CodeField;
                        GetUpdateCmd().Parameters[cNameField_Parm].Value = obj.NameField;
                        //结果
                        GetUpdateCmd().ExecuteNonQuery();
                    } else {
                        //数据
                        GetInsertCmd().Parameters[cKey_Parm].Value = obj.Key;
                        GetInsertCmd().Parameters[cName_Parm].Value = obj.Name;
                        GetInsertCmd().Parameters[cTable_Parm].Value = obj.Table;
                        GetInsertCmd().Parameters[cCodeField_Parm].Value = obj.CodeField;
                        GetInsertCmd().Parameters[cNameField_Parm].Value = obj.NameField;
                        //结果
                        GetInsertCmd().ExecuteNonQuery();
                    }
                }

                // Commits only after every item is written. Any exception rolls back the whole
                // batch and is rethrown.
                Transaction.Commit();
            } catch (Exception ex) {
                Transaction.RollBack();
                throw ex;
            } finally {
                Transaction.Close();
            }
        }

        public void Delete(string key) {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try {
                // A key that still has children cannot be deleted. The check runs inside the
                // Serializable transaction.
                if (IsHasChild(key))
                {
                    throw new AppException("System.Err.HasChild");
                }
                //数据
                GetDeleteCmd().Parameters[cKey_Parm].Value = key;

                //结果
                if (GetDeleteCmd().ExecuteNonQuery() <= 0)
                {
                    // If no row was deleted, the key was not stored; this is raised as an error
                    // and rolled back.
                    throw new AppException("System.Err.Delete");
                }

                Transaction.Commit();
            } catch (Exception ex) {
                Transaction.RollBack();
                throw ex;
            } finally {
                Transaction.Close();
            }
        }
    }
}
