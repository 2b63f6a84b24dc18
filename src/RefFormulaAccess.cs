/*
 * Reads and writes the reference formulas kept in BG_RefFormula, where each row ties an item code
 * and a target code to three caliber key/code pairs and an expression. The text commands for
 * loading, inserting and deleting are built once and cached in fields. They are rebuilt when the
 * shared Transaction wrapper has a SQL transaction that the cached command was created without.
 * Update replaces all formulas of an item that has no children inside a serializable transaction:
 * it deletes through DeleteByItemCode and then inserts each formula. The remaining methods are
 * usage checks. The archive checks of ICaliberArchiveUsed leave their explanation in ShareString,
 * which GetErrorMessage returns.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;


namespace SELSARO.U8.Budget.Access
{
    public class RefFormulaAccess : AccessBase, ICaliberArchiveUsed
    {
        #region Private 变量

        /// <summary>
        /// Parameter names used in the SQL text. cPKID_Parm serves only the delete command and
        /// Contains, since inserted keys come from newid().
        /// </summary>
        private const string cPKID_Parm			= "@cPKID";
		private const string cItemCode_Parm		= "@cItemCode";
		private const string cTargetCode_Parm	= "@cTargetCode";
		private const string cCaliberKey1_Parm	= "@cCaliberKey1";
		private const string cCaliberCode1_Parm = "@cCaliberCode1";
		private const string cCaliberKey2_Parm	= "@cCaliberKey2";
		private const string cCaliberCode2_Parm = "@cCaliberCode2";
		private const string cCaliberKey3_Parm	= "@cCaliberKey3";
		private const string cCaliberCode3_Parm = "@cCaliberCode3";
		private const string cExpr_Parm			= "@cExpr";

        /// <summary>
        /// Column names of BG_RefFormula, used both to build the SQL text and to read columns by
        /// name in BindRefFormula.
        /// </summary>
        private const string cPKID_Field        = "cPKID";
        private const string cItemCode_Field    = "cItemCode";
        private const string cTargetCode_Field  = "cTargetCode";
        private const string cCaliberKey1_Field = "cCaliberKey1";
        private const string cCaliberCode1_Field  = "cCaliberCode1";
        private const string cCaliberKey2_Field   = "cCaliberKey2";
        private const string cCaliberCode2_Field  = "cCaliberCode2";
        private const string cCaliberKey3_Field  = "cCaliberKey3";
        private const string cCaliberCode3_Field = "cCaliberCode3";
        private const string cExpr_Field         = "cExpr";
        private const string tStamp_Field        = "tStamp";

        #endregion

        #region Initialize SqlCommands

        /// <summary>
        /// Commands built on first use and then reused by the Get...Cmd methods. Each stays tied to
        /// the transaction state current when it was created, until the rebuild rule replaces it.
        /// </summary>
        private SqlCommand mLoadCmd = null;
        private SqlCommand mLoadByItemCodeCmd = null;
        private SqlCommand mInsertCmd = null;
        private SqlCommand mDeleteCmd = null;
        private SqlCommand mDeleteByItemCodeCmd = null;

        /// <summary>
        /// get load sqlcommand
        /// </summary>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetLoadCmd()
        {
            // Because && binds tighter than ||, the command is rebuilt only when it was never
            // built, or when it was built outside a transaction and a SQL transaction now exists.
            // A command first made by GetRefFormulas outside a transaction is therefore taken
            // afresh from the wrapper once a transaction has begun.
            if (mLoadCmd == null || mLoadCmd.Transaction == null && base.Transaction.IsSqlTransactionExist)
            {
                mLoadCmd = base.Transaction.NewCommand();

                mLoadCmd.CommandType = CommandType.Text;
                string strSqlLoad = "select ";

                strSqlLoad += cPKID_Field + ",";
                strSqlLoad += cItemCode_Field + ",";
                strSqlLoad += cTargetCode_Field + ",";
                strSqlLoad += cCaliberKey1_Field + "," ;
                strSqlLoad += cCaliberCode1_Field + "," ;
                strSqlLoad += cCaliberKey2_Field + "," ;
                strSqlLoad += cCaliberCode2_Field + "," ;
                strSqlLoad += cCaliberKey3_Field + ",";
                strSqlLoad += cCaliberCode3_Field + ",";
                strSqlLoad += cExpr_Field + ",";
                //加入时间戳
                strSqlLoad += "CONVERT(" + "nvarchar" + ", CONVERT(" + "money" + ", "
                          + tStamp_Field + ")," + "2" + ") AS " + tStamp_Field + ",";
                // The tStamp column is read through money and converted to nvarchar with style 2,
                // so BindRefFormula receives it as text for Stamp. Every column is appended with a
                // trailing comma, and this Remove drops the last one before the from clause.
                strSqlLoad = strSqlLoad.Remove(strSqlLoad.Length - 1, 1);
                // Rows come sorted by item code and then by target code, and callers receive them
                // in that order.
                strSqlLoad += " from " + "BG_RefFormula" + " order by cItemCode,cTargetCode";
                mLoadCmd.CommandText = strSqlLoad;
            }

            return mLoadCmd;
        }

        /// <summary>
        /// get load by code sqlcommand
        /// </summary>
        /// <param name="itemCode">itemCode</param>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetLoadCmd(string itemCode)
        {
            // Same rebuild rule as GetLoadCmd. The SQL is the unfiltered load plus a where clause
            // on cItemCode, bound as an NVarChar(36) parameter.
            if (mLoadByItemCodeCmd == null || mLoadByItemCodeCmd.Transaction == null && base.Transaction.IsSqlTransactionExist)
            {
                string strSqlLoad = "select ";

                strSqlLoad += cPKID_Field + ",";
                strSqlLoad += cItemCode_Field + ",";
                strSqlLoad += cTargetCode_Field + ",";
                strSqlLoad += cCaliberKey1_Field + "," ;
                strSqlLoad += cCaliberCode1_Field + "," ;
                strSqlLoad += cCaliberKey2_Field + "," ;
                strSqlLoad += cCaliberCode2_Field + "," ;
                strSqlLoad += cCaliberKey3_Field + ",";
                strSqlLoad += cCaliberCode3_Field + ",";
                strSqlLoad += cExpr_Field + ",";
                //加入时间戳
                strSqlLoad += "CONVERT(" + "nvarchar" + ", CONVERT(" + "money" + ", "
                          + tStamp_Field + ")," + "2" + ") AS " + tStamp_Field + ",";
                strSqlLoad = strSqlLoad.Remove(strSqlLoad.Length - 1, 1);
                strSqlLoad += " from " + "BG_RefFormula" + " where " + cItemCode_Field 
                          + "=" + cItemCode_Parm  + " " + " order by cItemCode,cTargetCode";
                mLoadByItemCodeCmd = base.Transaction.NewCommand();

                mLoadByItemCodeCmd.CommandType = CommandType.Text;

                mLoadByItemCodeCmd.CommandText = strSqlLoad;
                mLoadByItemCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 36);
            }

            // The value is set on every call, even when the cached command is reused, so each call
            // filters by its own itemCode.
            mLoadByItemCodeCmd.Parameters[cItemCode_Parm].Value = itemCode;


            return mLoadByItemCodeCmd;
        }

        /// <summary>
        /// get insert sqlcommand
        /// </summary>
        /// <returns>SqlCommand</returns>
        private SqlCommand GetInsertCmd()
        {
            // Same rebuild rule as GetLoadCmd. The parameters are declared once here, and callers
            // fill their values before each ExecuteNonQuery.
            if (mInsertCmd == null || mInsertCmd.Transaction == null && base.Transaction.IsSqlTransactionExist)
            {
                mInsertCmd = base.Transaction.NewCommand();

                mInsertCmd.CommandType = CommandType.Text;
                string strSqlInsert = "insert into " + "BG_RefFormula" + "(";

                strSqlInsert += cPKID_Field + ",";
                strSqlInsert += cItemCode_Field + ",";
                strSqlInsert += cTargetCode_Field + ",";
                strSqlInsert += cCaliberKey1_Field + ",";
                strSqlInsert += cCaliberCode1_Field + ",";
                strSqlInsert += cCaliberKey2_Field + ",";
                strSqlInsert += cCaliberCode2_Field + ",";
                strSqlInsert += cCaliberKey3_Field + ",";
                strSqlInsert += cCaliberCode3_Field + ",";
                strSqlInsert += cExpr_Field + ",";

                strSqlInsert = strSqlInsert.Remove(strSqlInsert.Length - 1, 1);
                strSqlInsert += ") values(";

                // cPKID is produced by newid() on the server, so any PKID on the entity being
                // inserted is not written.
                strSqlInsert += "newid()" + ",";
                strSqlInsert += cItemCode_Parm + ",";
                strSqlInsert += cTargetCode_Parm + ",";
                strSqlInsert += cCaliberKey1_Parm + ",";
                strSqlInsert += cCaliberCode1_Parm + ",";
                strSqlInsert += cCaliberKey2_Parm + ",";
                strSqlInsert += cCaliberCode2_Parm + ",";
                strSqlInsert += cCaliberKey3_Parm + ",";
                strSqlInsert += cCaliberCode3_Parm + ",";
                strSqlInsert += cExpr_Parm + ",";

                // As in the column list, the trailing comma left by the appends is removed before
                // the closing parenthesis.
                strSqlInsert = strSqlInsert.Remove(strSqlInsert.Length - 1, 1);
                strSqlInsert += ")";
                mInsertCmd.CommandText = strSqlInsert;

                // Declared types and sizes: item codes and caliber keys as NVarChar(20), the
                // target code as fixed-length NChar(8), caliber codes as NVarChar(120), and the
                // expression as NVarChar(4000).
                mInsertCmd.Parameters.Add(cItemCode_Parm,  SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NChar, 8);
                mInsertCmd.Parameters.Add(cCaliberKey1_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCaliberCode1_Parm,  SqlDbType.NVarChar, 120);
                mInsertCmd.Parameters.Add(cCaliberKey2_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCaliberCode2_Parm,  SqlDbType.NVarChar, 120);
                mInsertCmd.Parameters.Add(cCaliberKey3_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cCaliberCode3_Parm,  SqlDbType.NVarChar, 120);
                mInsertCmd.Parameters.Add(cExpr_Parm,  SqlDbType.NVarChar, 4000);
            }

            return mInsertCmd;
        }

        private SqlCommand GetDeleteCmd()
        {
            // Deletes one row by primary key. The command is built and reused under the same rule
            // as GetLoadCmd.
            if (mDeleteCmd == null || mDeleteCmd.Transaction == null && base.Transaction.IsSqlTransactionExist)
            {
                mDeleteCmd = base.Transaction.NewCommand();

                mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "Delete from " + "BG_RefFormula" + " where cPKID=" + cPKID_Parm;
                mDeleteCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
            }

            return mDeleteCmd;
        }

        private SqlCommand GetDeleteItemCmd()
        {
            // Deletes every formula row of one item code. The command is built and reused under
            // the same rule as GetLoadCmd.
            if (mDeleteByItemCodeCmd == null || mDeleteByItemCodeCmd.Transaction == null && base.Transaction.IsSqlTransactionExist)
            {
                mDeleteByItemCodeCmd = base.Transaction.NewCommand();

                mDeleteByItemCodeCmd.CommandType = CommandType.Text;
                mDeleteByItemCodeCmd.CommandText = "Delete from " + "BG_RefFormula" + " where cItemCode=" + cItemCode_Parm;
                mDeleteByItemCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 36);
            }

            return mDeleteByItemCodeCmd;
        }
        #endregion

        #region Public

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="objLogin">LoginData</param>
        /// <param name="objTrans">TransactionWrapper</param>
        public RefFormulaAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        { }

		/// <summary>
		/// bind refFormula
		/// </summary>
		/// <param name="dr">dr</param>
		/// <returns>refFormula</returns>
        private RefFormula BindRefFormula(SqlDataReader dr)
        {
            // Copies the current reader row into a new entity by column name, so the caller must
            // have advanced the reader with Read(). Convert.ToString turns a DBNull column into an
            // empty string, so NULL caliber columns come back as empty strings rather than null.
            RefFormula refFormula   = new RefFormula();
            refFormula.PKID         = Convert.ToString(dr[cPKID_Field]);
            refFormula.ItemCode     = Convert.ToString(dr[cItemCode_Field]);
            refFormula.TargetCode   = Convert.ToString(dr[cTargetCode_Field]);
            refFormula.CaliberKey1  = Convert.ToString(dr[cCaliberKey1_Field]);
            refFormula.CaliberCode1 = Convert.ToString(dr[cCaliberCode1_Field]);
            refFormula.CaliberKey2  = Convert.ToString(dr[cCaliberKey2_Field]);
            refFormula.CaliberCode2 = Convert.ToString(dr[cCaliberCode2_Field]);
            refFormula.CaliberKey3  = Convert.ToString(dr[cCaliberKey3_Field]); ;
            refFormula.CaliberCode3 = Convert.ToString(dr[cCaliberCode3_Field]);
            refFormula.Expr         = Convert.ToString(dr[cExpr_Field]);
            refFormula.Stamp        = Convert.ToString(dr[tStamp_Field]);

            return refFormula;
        }
        #endregion

        #region IDataPersist 成员
        /// <summary>
        /// contains
        /// </summary>
        /// <param name="pkid">pkid</param>
        /// <returns>bool</returns>
        public bool Contains(string pkid)
        {
            this.Transaction.Open();

            try
            {
                // Matches the argument against the primary key column. The result is true when
                // that formula exists.
                SqlCommand cmd = this.Transaction.NewCommand();
                cmd.CommandText = "select " + cPKID_Field + " from " + "BG_RefFormula" + " where " + cPKID_Field + "=" + cPKID_Parm;
                cmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36).Value = pkid;
                SqlDataReader dr = cmd.ExecuteReader();

                if (dr.Read())
                {
                    // The reader is closed on both branches before returning, so no open reader is
                    // left when the finally block closes the wrapper.
                    dr.Close();
                    return true;
                }

                dr.Close();

                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }


        /// <summary>
        /// IsHasFormulaForParentItem
        /// </summary>
        /// <param name="itemCode">itemCode</param>
        /// <returns>bool</returns>
        public bool IsHasFormulaForParentItem(string itemCode)
        {
            this.Transaction.Open();

            try
            {
                SqlCommand  cmd = this.Transaction.NewCommand();
                // Counts formulas whose item code is a proper prefix of the given code. For
                // itemCode 0102, a row with cItemCode 01 matches because 0102 LIKE 01% holds and
                // the codes differ. The row 0102 itself is excluded by the <> test.
                cmd.CommandText = "select count(*) iCount from " + "BG_RefFormula" + " where @itemCode like cItemCode+'%' and cItemCode<>@itemCode ";
                cmd.Parameters.AddWithValue("@itemCode", itemCode ?? string.Empty);
                
                if (System.Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

		/// <summary>
		/// Get all RefFormulas
		/// </summary>
		/// <returns>RefFormula实体集合</returns>
        public RefFormulaCollection GetRefFormulas()
        {
            // Open is called before try, so if Open itself throws, the finally block and its Close
            // do not run.
            this.Transaction.Open();

            try
            {
                RefFormulaCollection objs = new RefFormulaCollection();

                // Uses the cached unfiltered command. The collection keeps the order by item code
                // and target code, and it is empty when the table has no rows.
                SqlDataReader dr = GetLoadCmd().ExecuteReader();

                while (dr.Read())
                {
					objs.Add(BindRefFormula(dr));
                }

                dr.Close();

                return objs;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

		/// <summary>
		/// Get RefFormula By FormCode
		/// </summary>
		/// <param name="formCode">FormCode</param>
		/// <returns>RefFormula实体集合</returns>
		public RefFormulaCollection GetRefFormulasByFormCode(string formCode)
		{
			RefFormulaCollection objs = new RefFormulaCollection();

			return objs;
		}

        /// <summary>
        /// Get RefFormula By itemCode
        /// </summary>
        /// <param name="itemCode">itemCode</param>
        /// <returns>RefFormula实体集合</returns>
        public RefFormulaCollection GetRefFormulasByItemCode(string itemCode)
        {
            this.Transaction.Open();

            try
            {
                RefFormulaCollection objs = new RefFormulaCollection();
                // Reuses the cached filtered command, with itemCode bound again on this call.
                SqlDataReader dr = GetLoadCmd(itemCode).ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindRefFormula(dr));
                }

                dr.Close();

                return objs;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

		/// <summary>
		/// validity datas
		/// </summary>
		/// <param name="objs">objs</param>
        private bool ValidityData(RefFormulaCollection objs)
        {
			return true;
        }
        
        /// <summary>
        /// Update by itemCode
        /// </summary>
        /// <param name="itemCode">itemCode</param>
        /// <param name="objs">objs</param>
        public void Update(string itemCode,RefFormulaCollection objs)
        {
			this.Transaction.Open();
			// Open and Begin come before the child check, the delete and the inserts. Any
			// exception among them leads to RollBack and a rethrow, and Close always runs in
			// finally.
			this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
			    //验证数据是否是末级
				bool isNotChild = !(new ItemAccess(GetLoginData(), Transaction).IsHasChild(itemCode)); //如果没有子项，则在末级
				if(!isNotChild)
					throw new AppException("只能给末级项目添加公式", 9999);

				//验证有效性
				ValidityData(objs);
				//删除数据
				DeleteByItemCode(itemCode);
				//插入数据
				foreach (RefFormula aformula in objs)
				{
					// DeleteByItemCode has already removed the rows of itemCode, running its own
					// Open, Begin and Commit on the same wrapper. Each insert reuses the cached
					// command and fills all nine parameters from the formula. The row's item code
					// comes from aformula.ItemCode, not from the itemCode argument.
					GetInsertCmd().Parameters[cItemCode_Parm].Value = aformula.ItemCode;
					GetInsertCmd().Parameters[cTargetCode_Parm].Value = aformula.TargetCode;
					GetInsertCmd().Parameters[cCaliberKey1_Parm].Value = aformula.CaliberKey1;
					GetInsertCmd().Parameters[cCaliberCode1_Parm].Value = aformula.CaliberCode1;
					GetInsertCmd().Parameters[cCaliberKey2_Parm].Value = aformula.CaliberKey2;
					GetInsertCmd().Parameters[cCaliberCode2_Parm].Value = aformula.CaliberCode2;
					GetInsertCmd().Parameters[cCaliberKey3_Parm].Value = aformula.CaliberKey3;
					GetInsertCmd().Parameters[cCaliberCode3_Parm].Value = aformula.CaliberCode3;
					GetInsertCmd().Parameters[cExpr_Parm].Value = aformula.Expr;
					// Each formula becomes one insert. An empty collection leaves the item with no
					// formulas after the delete.
					GetInsertCmd().ExecuteNonQuery();
				}


                this.Transaction.Commit();
            }
            catch (Exception e)
            {
                this.Transaction.RollBack();
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
			
		}

        /// <summary>
        /// 删除数据，用于YearCatalogFrm删除引用
        /// </summary>
        /// <param name="pkid">以逗号分隔的pkid</param>
        public void Delete(string pkid)
		{
            this.Transaction.Open();
			this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
				// pkid is a comma-separated key list, and text without a comma becomes a
				// one-element array. For k1,k2 two deletes run. If k2 matches no row, an
				// AppException is thrown and RollBack is called for the whole call.
				string[] pkids = new string[1];
				if(pkid.IndexOf(",") >= 0)
				{
					pkids = pkid.Split(',');
				}
				else
					pkids[0] = pkid;
				
				foreach(string str in pkids)
				{
					//删除cPKID对应的数据
					GetDeleteCmd().Parameters[cPKID_Parm].Value = str;
					int count = GetDeleteCmd().ExecuteNonQuery();
					// Every key must remove at least one row. An empty segment, as in k1, with a
					// trailing comma, is sent as a key of its own and is held to the same rule.
					if (count <= 0)
					{
						throw new AppException("System.Err.Delete", new string[0]);
					}
				}
                this.Transaction.Commit();
            }
            catch (Exception e)
            {
                this.Transaction.RollBack();
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }			

		}

        /// <summary>
        /// Delete by itemCode
        /// </summary>
        /// <param name="itemCode">itemCode</param>
        public void DeleteByItemCode(string itemCode) 
        {
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                //删除itemCode对应的数据
                GetDeleteItemCmd().Parameters[cItemCode_Parm].Value = itemCode;
                int count = GetDeleteItemCmd().ExecuteNonQuery();
                // Unlike Delete, removing zero rows is not an error here: ShareString gets the
                // resource message and the transaction is still committed.
                if (count <= 0)
                {
                    ShareString = BudgetResMgr.GetResString("System.Err.Delete", new string[0]);
                }
                this.Transaction.Commit();
            }
            catch (Exception e)
            {
                this.Transaction.RollBack();
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }			

		}

        /// <summary>
        /// IsUseItem
        /// </summary>
        /// <param name="itemCode">itemCode</param>
        public bool IsUseItem(string itemCode)
        {
            this.Transaction.Open();
			
            try
            {
                SqlCommand  cmd = this.Transaction.NewCommand();
                // Counts rows whose item code matches exactly, unlike the prefix test in
                // IsHasFormulaForParentItem.
                cmd.CommandText = "select count(*) iCount from " + "BG_RefFormula" + " where  cItemCode=@itemCode ";
                cmd.Parameters.AddWithValue("@itemCode", itemCode ?? string.Empty);
                
                if (System.Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        #endregion

        #region ICaliberArchiveUsed 成员

        public bool IsArchiveUsed(string cKey, string cName)
        {
            this.Transaction.Open();

            try
            {
                SqlCommand cmd = this.Transaction.NewCommand();
                // The archive counts as used when any of the three caliber key columns equals
                // cKey, whatever the caliber codes are.
                cmd.CommandText = "select count(*) iCount from bg_refformula where cCaliberKey1=@cKey or cCaliberKey2=@cKey or cCaliberKey3=@cKey  ";
                cmd.Parameters.Add("@cKey", SqlDbType.NVarChar);
                cmd.Parameters.Add("@cName", SqlDbType.NVarChar);

                cmd.Parameters["@cKey"].Value = cKey;
                cmd.Parameters["@cName"].Value = cName;
                if (System.Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                {
                    // The explanation is written to ShareString only on a positive result. A false
                    // result leaves ShareString as it was.
                    this.ShareString = "关键字为" + cKey + "的档案已经被预算公式引用";
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }


        public string GetErrorMessage()
        {
            // Returns the message left in ShareString by the most recent check, which
            // IsArchiveUsed and IsArchiveItemsUsed fill when they find a reference.
            return this.ShareString;
        }

        #endregion

        /// <summary>
        /// 根据档案的key和code，判断档案是否被预算公式引用
        /// </summary>
        /// <param name="cKey"></param>
        /// <param name="itemCodes"></param>
        /// <returns></returns>
        public bool IsArchiveItemsUsed(string cKey, ArrayList itemCodes)
        {
            this.Transaction.Open();

            try
            {
                SqlCommand cmd = this.Transaction.NewCommand();
                cmd.Parameters.Add("@cKey", SqlDbType.NVarChar);
                cmd.Parameters.Add("@cCode", SqlDbType.NVarChar);

                // ShareString is cleared first, so a false result leaves it empty.
                ShareString = "";
                // One command is reused, and the key and code are bound again for each code. A row
                // counts when the key and code match within the same caliber slot (1, 2 or 3). The
                // loop stops at the first code in use, and an empty list returns false.
                foreach (string cCode in itemCodes)
                {
                    cmd.CommandText = "select count(*) iCount from bg_refformula where (cCaliberKey1=@cKey and cCaliberCode1=@cCode) or ( cCaliberKey2=@cKey and cCaliberCode2=@cCode) or (cCaliberKey3=@cKey  and cCaliberCode3=@cCode)";
                    
                    cmd.Parameters["@cKey"].Value = cKey;
                    cmd.Parameters["@cCode"].Value =  cCode;
                    if (System.Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                    {
                        this.ShareString = "关键字为"+cKey+"，档案编码为" +cCode+"的档案已经被预算公式引用";
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
    }
}
