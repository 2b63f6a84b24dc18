/*
 * Reads and writes budget formulas in BG_BudgetFormula, where each row ties an item code and a
 * target code to up to three caliber key/code pairs, a period and an expression. Every public
 * method opens the shared TransactionWrapper and closes it again in a finally block. Update,
 * Delete and DeleteByItemCode run inside a serializable transaction and roll back on any
 * exception. SQL commands are built lazily and cached in fields, and the getters rebuild them when
 * a transaction has started since they were built. The ICaliberArchiveUsed members report whether
 * a caliber archive key or code is referenced, and they leave a message in ShareString for
 * GetErrorMessage.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;
namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    ///  Description: This class encapsulates all db operation logic for BudgetFormula.
    /// </summary>	
    public class BudgetFormulaAccess:AccessBase,ICaliberArchiveUsed
    {
        #region Parameter define of Database Parms
        /// <summary>
        /// SQL parameter names, shared by the cached commands and by the code that fills their
        /// values.
        /// </summary>
        private const string cPKID_Parm="@cPKID";
        private const string cItemCode_Parm="@cItemCode";
        private const string cTargetCode_Parm="@cTargetCode";
        private const string cCaliberKey1_Parm="@cCaliberKey1";
        private const string cCaliberCode1_Parm="@cCaliberCode1";
        private const string cCaliberKey2_Parm="@cCaliberKey2";
        private const string cCaliberCode2_Parm="@cCaliberCode2";
        private const string cCaliberKey3_Parm="@cCaliberKey3";
        private const string cCaliberCode3_Parm="@cCaliberCode3";
        private const string iPeriod_Parm="@iPeriod";
        private const string cExpr_Parm="@cExpr";
        private const string cTmpTableName_Parm="@cTmpTableName";
        
        #endregion

        #region Parameter define of Database Fields
        /// <summary>
        /// Column names read back from the data reader in BindBudgetFormula; tStamp is the alias
        /// produced by the select statements.
        /// </summary>
        private const string cPKID_Field="cPKID";
        private const string cItemCode_Field="cItemCode";
        private const string cTargetCode_Field="cTargetCode";
        private const string cCaliberKey1_Field="cCaliberKey1";
        private const string cCaliberCode1_Field="cCaliberCode1";
        private const string cCaliberKey2_Field="cCaliberKey2";
        private const string cCaliberCode2_Field="cCaliberCode2";
        private const string cCaliberKey3_Field="cCaliberKey3";
        private const string cCaliberCode3_Field="cCaliberCode3";
        private const string iPeriod_Field="iPeriod";
        private const string cExpr_Field="cExpr";
        private const string cTmpTableName_Field="cTmpTableName";
        private const string tStamp_Field="tStamp";
        #endregion

        #region Sql command define
        /// <summary>
        /// Cached commands, one per query shape; each is reached only through its getter so it can
        /// be rebuilt when the transaction state changes.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByItemCodeCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mLoadByItemTargetCmd;
        private SqlCommand mDeleteByItemCodeCmd;
        #endregion
        #region Sql command getter
        /// <summary>
        /// Builds the unfiltered select on first use; it takes no parameters, so the cached command
        /// is returned as is.
        /// </summary>
        private SqlCommand GetLoadCmd()
        {
            // Rebuilds the command when none exists yet, or when it was created without a
            // transaction but a SQL transaction now exists, so the command runs inside that
            // transaction.
            if(mLoadCmd==null || (mLoadCmd.Transaction==null && Transaction.IsSqlTransactionExist)) 
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                // Each column is appended with a trailing comma, and the last comma is cut off
                // after the list is complete.
                string strSQL ="select ";	
                strSQL +="cPKID,";	
                strSQL +="cItemCode,";	
                strSQL +="cTargetCode,";	
                strSQL +="cCaliberKey1,";	
                strSQL +="cCaliberCode1,";	
                strSQL +="cCaliberKey2,";	
                strSQL +="cCaliberCode2,";	
                strSQL +="cCaliberKey3,";	
                strSQL +="cCaliberCode3,";	
                strSQL +="iPeriod,";	
                strSQL +="cExpr,";	
                strSQL +="cTmpTableName,";			
                // tStamp is converted to money and then to nvarchar, so the reader returns it as a
                // string for the Stamp property.
                strSQL +="CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";			
                // Removes the final character, which is the comma after the last column, so the
                // FROM clause follows a valid column list.
                strSQL=strSQL.Remove(strSQL.Length-1,1);
                strSQL+=" from BG_BudgetFormula order by cItemCode,cTargetCode, cCaliberCode1, cCaliberCode2, cCaliberCode3";
                mLoadCmd.CommandText=strSQL;
            }
            return mLoadCmd;
        }
        
        /// <summary>
        /// Same column list as the unfiltered load, restricted to one item code; the parameter is
        /// declared once when the command is built.
        /// </summary>
        private SqlCommand GetLoadCmd(string itemCode)
        {
            if(mLoadByItemCodeCmd==null || (mLoadByItemCodeCmd.Transaction==null && Transaction.IsSqlTransactionExist)) 
            {
                string strSQL ="select ";	
                strSQL +="cPKID,";	
                strSQL +="cItemCode,";	
                strSQL +="cTargetCode,";	
                strSQL +="cCaliberKey1,";	
                strSQL +="cCaliberCode1,";	
                strSQL +="cCaliberKey2,";	
                strSQL +="cCaliberCode2,";	
                strSQL +="cCaliberKey3,";	
                strSQL +="cCaliberCode3,";	
                strSQL +="iPeriod,";	
                strSQL +="cExpr,";	
                strSQL +="cTmpTableName,";	
                strSQL +="CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";			
                strSQL=strSQL.Remove(strSQL.Length-1,1);
                strSQL+=" from BG_BudgetFormula where cItemCode=@cItemCode ";
                strSQL+=" order by cItemCode,cTargetCode, cCaliberCode1, cCaliberCode2, cCaliberCode3";
                mLoadByItemCodeCmd = Transaction.NewCommand();
                mLoadByItemCodeCmd.CommandType = CommandType.Text;
                mLoadByItemCodeCmd.CommandText=strSQL;
                mLoadByItemCodeCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,36);
            }
            // The value is set on every call, outside the build block, so a reused cached command
            // always carries the current item code.
            mLoadByItemCodeCmd.Parameters[cItemCode_Parm].Value=itemCode;
            return mLoadByItemCodeCmd;
        }
        
        
        /// <summary>
        /// Loads the formulas for one item and target pair. Both parameter values are refreshed on
        /// every call, even when the cached command is reused.
        /// </summary>
        private SqlCommand GetLoadCmdByItemTarget(string itemCode,string targetCode)
        {
            if(mLoadByItemTargetCmd==null || (mLoadByItemTargetCmd.Transaction==null && Transaction.IsSqlTransactionExist)) 
            {
                string strSQL ="select ";	
                strSQL +="cPKID,";	
                strSQL +="cItemCode,";	
                strSQL +="cTargetCode,";	
                strSQL +="cCaliberKey1,";	
                strSQL +="cCaliberCode1,";	
                strSQL +="cCaliberKey2,";	
                strSQL +="cCaliberCode2,";	
                strSQL +="cCaliberKey3,";	
                strSQL +="cCaliberCode3,";	
                strSQL +="iPeriod,";	
                strSQL +="cExpr,";	
                strSQL +="cTmpTableName,";	
                strSQL +="CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";			
                strSQL=strSQL.Remove(strSQL.Length-1,1);
                strSQL+=" from BG_BudgetFormula where cItemCode=@cItemCode and cTargetCode=@cTargetCode ";
                strSQL+=" order by cItemCode,cTargetCode, cCaliberCode1, cCaliberCode2, cCaliberCode3";
                mLoadByItemTargetCmd = Transaction.NewCommand();
                mLoadByItemTargetCmd.CommandType = CommandType.Text;
                mLoadByItemTargetCmd.CommandText=strSQL;
                mLoadByItemTargetCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,36);
                mLoadByItemTargetCmd.Parameters.Add(cTargetCode_Parm,SqlDbType.NChar,8);
            }
            mLoadByItemTargetCmd.Parameters[cItemCode_Parm].Value=itemCode;
            mLoadByItemTargetCmd.Parameters[cTargetCode_Parm].Value=targetCode;
            return mLoadByItemTargetCmd;
        }
        /// <summary>
        /// Builds the insert used by Update. The values are filled by the caller before each
        /// execution, so this getter sets no parameter values.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if(mInsertCmd==null || (mInsertCmd.Transaction==null && Transaction.IsSqlTransactionExist)) 
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                string strSQL="insert into BG_BudgetFormula(";
                strSQL +="cPKID,";	
                strSQL +="cItemCode,";	
                strSQL +="cTargetCode,";	
                strSQL +="cCaliberKey1,";	
                strSQL +="cCaliberCode1,";	
                strSQL +="cCaliberKey2,";	
                strSQL +="cCaliberCode2,";	
                strSQL +="cCaliberKey3,";	
                strSQL +="cCaliberCode3,";	
                strSQL +="iPeriod,";	
                strSQL +="cExpr,";	
                strSQL +="cTmpTableName,";				
                // Strips the comma after cTmpTableName before the column list is closed; the same
                // trick at 211 closes the values list.
                strSQL=strSQL.Remove(strSQL.Length-1,1);
                strSQL+=") values(";
                // The key is generated by the server with newid(), so Update never supplies cPKID.
                strSQL +="newid(),";	
                strSQL +="@cItemCode,";	
                strSQL +="@cTargetCode,";	
                strSQL +="@cCaliberKey1,";	
                strSQL +="@cCaliberCode1,";	
                strSQL +="@cCaliberKey2,";	
                strSQL +="@cCaliberCode2,";	
                strSQL +="@cCaliberKey3,";	
                strSQL +="@cCaliberCode3,";	
                strSQL +="@iPeriod,";	
                strSQL +="@cExpr,";	
                // cTmpTableName is always written as the literal '' and has no parameter.
                strSQL +="'',";			
                strSQL=strSQL.Remove(strSQL.Length-1,1);
                strSQL+=")";
                mInsertCmd.CommandText = strSQL;
                // Parameter sizes here differ from those in the load commands; for example,
                // cItemCode is 20 here and 36 in the selects.
                mInsertCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,20);
                mInsertCmd.Parameters.Add(cTargetCode_Parm,SqlDbType.NChar,8);
                mInsertCmd.Parameters.Add(cCaliberKey1_Parm,SqlDbType.NVarChar,20);
                mInsertCmd.Parameters.Add(cCaliberCode1_Parm,SqlDbType.NVarChar,120);
                mInsertCmd.Parameters.Add(cCaliberKey2_Parm,SqlDbType.NVarChar,20);
                mInsertCmd.Parameters.Add(cCaliberCode2_Parm,SqlDbType.NVarChar,120);
                mInsertCmd.Parameters.Add(cCaliberKey3_Parm,SqlDbType.NVarChar,20);
                mInsertCmd.Parameters.Add(cCaliberCode3_Parm,SqlDbType.NVarChar,120);
                mInsertCmd.Parameters.Add(iPeriod_Parm,SqlDbType.Int,4);
                mInsertCmd.Parameters.Add(cExpr_Parm,SqlDbType.NVarChar,4000);
            }
            return mInsertCmd;
        }
        /// <summary>
        /// Deletes a single row by primary key; Delete runs it once for each id in its list.
        /// </summary>
        private SqlCommand GetDeleteCmd()
        {
            if(mDeleteCmd==null || (mDeleteCmd.Transaction==null && Transaction.IsSqlTransactionExist)) 
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                string strSQL="Delete from BG_BudgetFormula where cPKID=@cPKID";
                mDeleteCmd.CommandText = strSQL;
                mDeleteCmd.Parameters.Add(cPKID_Parm,SqlDbType.NVarChar,36);
            }
            return mDeleteCmd;
        }
        /// <summary>
        /// Deletes every formula of an item; it is used by DeleteByItemCode and, through that
        /// method, by Update before it reinserts rows.
        /// </summary>
        private SqlCommand GetDeleteItemCmd()
        {
            if(mDeleteByItemCodeCmd==null || (mDeleteByItemCodeCmd.Transaction==null && Transaction.IsSqlTransactionExist)) 
            {
                mDeleteByItemCodeCmd = Transaction.NewCommand();
                mDeleteByItemCodeCmd.CommandType = CommandType.Text;
                string strSQL="Delete from BG_BudgetFormula where cItemCode=@cItemCode";
                mDeleteByItemCodeCmd.CommandText = strSQL;
                mDeleteByItemCodeCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,36);
            }
            return mDeleteByItemCodeCmd;
        }
        #endregion

        /// <summary>
        /// Created on first use by GetBudgetFormulaParseAccess and shares this instance's
        /// transaction wrapper.
        /// </summary>
        private BudgetFormulaParseAccess mBudgetFormulaParseAccess;//公式分析数据库操作类

        /// <summary>
        /// Login data and the transaction wrapper go to AccessBase; the commands and the parse
        /// accessor are created later, on demand.
        /// </summary>
        public BudgetFormulaAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
        {
            
        }

        /// <summary>
        /// Maps the current reader row to a new BudgetFormula. Convert.ToString turns a DBNull
        /// column into an empty string.
        /// </summary>
        private BudgetFormula BindBudgetFormula(SqlDataReader dr)
        {
            BudgetFormula objBudgetFormula = new BudgetFormula();
            #region ==================绑定数据================================
            objBudgetFormula.PKID = Convert.ToString(dr[cPKID_Field]);
            objBudgetFormula.ItemCode = Convert.ToString(dr[cItemCode_Field]);
            objBudgetFormula.TargetCode = Convert.ToString(dr[cTargetCode_Field]);
            objBudgetFormula.CaliberKey1 = Convert.ToString(dr[cCaliberKey1_Field]);
            objBudgetFormula.CaliberCode1 = Convert.ToString(dr[cCaliberCode1_Field]);
            objBudgetFormula.CaliberKey2 = Convert.ToString(dr[cCaliberKey2_Field]);
            objBudgetFormula.CaliberCode2 = Convert.ToString(dr[cCaliberCode2_Field]);
            objBudgetFormula.CaliberKey3 = Convert.ToString(dr[cCaliberKey3_Field]);
            objBudgetFormula.CaliberCode3 = Convert.ToString(dr[cCaliberCode3_Field]);
            // Period is assigned only when the indexer result is not null; otherwise the object
            // keeps its default Period.
            if(dr[iPeriod_Field]!=null)
            {
                objBudgetFormula.Period = Convert.ToInt32(dr[iPeriod_Field]);
            }
            objBudgetFormula.Expr = Convert.ToString(dr[cExpr_Field]);
            objBudgetFormula.TmpTableName = Convert.ToString(dr[cTmpTableName_Field]);
            objBudgetFormula.Stamp = Convert.ToString(dr[tStamp_Field]);
            #endregion
            return objBudgetFormula;
        }


        /// <summary>
        /// 是否包含指定标识的记录
        /// </summary>
        public bool Contains(string pkid)
        {
            // The connection is opened before the try block, so Transaction.Close in the finally
            // block runs only after a successful Open.
            Transaction.Open();
            try
            {
                // The value passed in is matched against the primary key cPKID.
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select cPKID from BG_BudgetFormula where cPKID=" + cPKID_Parm;
                cmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36).Value = pkid;
                SqlDataReader dr = cmd.ExecuteReader();
                // Any returned row means the key exists. The reader is closed on both paths,
                // before the finally block closes the transaction.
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
        /// 是否项目已被引用
        /// </summary>
        /// <returns></returns>
        public bool IsUseItem(string itemCode)
        {
            this.Transaction.Open();
            try
            {
                SqlCommand cmd=this.Transaction.NewCommand();
                // Counts item relation rows in which the item appears on either the left or the
                // right side; any count above zero means the item is referenced.
                cmd.CommandText="select count(*) iCount from BG_ItemRelation where  cLeftItemCode=@cItemCode or  cRightItemCode=@cItemCode  ";
                // A null item code is sent as an empty string, so the query runs and returns false
                // instead of binding a null value.
                cmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar).Value=itemCode ?? "";
                if(Convert.ToInt16(cmd.ExecuteScalar())>0)
                {
                    return true;
                }
                return false;
            }
            catch(Exception exc)
            {
                throw exc;
            }
            finally
            {
                Transaction.Close();
            }

        }
         
        /// <summary>
        /// 是否该月结上级项目已录入过公式，方便在月结中提示【即不允许在科目下边再录入公式】
        /// </summary>
        /// <returns></returns>
        public bool IsHasFormulaForParentItem(string itemCode)
        {
            this.Transaction.Open();
            try
            {
                SqlCommand cmd=this.Transaction.NewCommand();
                // Matches formulas whose item code is a proper prefix of the given code. For
                // example, with itemCode 1001 and a formula on 10, the pattern 10% matches and 10
                // differs from 1001, so the count is 1 and the method returns true.
                cmd.CommandText="select count(*) iCount from BG_BudgetFormula where  @cItemCode like cItemCode+'%' and cItemCode<>@cItemCode ";
                cmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar).Value=itemCode ?? "";
                if(Convert.ToInt16(cmd.ExecuteScalar())>0)
                {
                    return true;
                }
                return false;
            }
            catch(Exception exc)
            {
                throw exc;
            }
            finally
            {
                Transaction.Close();
            }
        }
        
        /// <summary>
        /// 获取公式分析数据访问类的实例
        /// </summary>
        /// <returns></returns>
        private BudgetFormulaParseAccess GetBudgetFormulaParseAccess()
        {
            // Created lazily and reused, so all parse lookups share this instance's login data and
            // transaction.
            if(mBudgetFormulaParseAccess==null)
            {
                mBudgetFormulaParseAccess=new BudgetFormulaParseAccess(GetLoginData(),this.Transaction);
            }
            return mBudgetFormulaParseAccess;
        }

        /// <summary>
        /// 取得所有的预算公式
        /// </summary>
        /// <returns></returns>
        public BudgetFormulaCollection GetBudgetFormulas()
        {
            Transaction.Open();
            try
            {
                BudgetFormulaCollection objBudgetFormulaCol = new BudgetFormulaCollection();
                // Uses the unfiltered load, so the collection comes back ordered by item, target
                // and the three caliber codes.
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while(dr.Read())
                {
                    objBudgetFormulaCol.Add(BindBudgetFormula(dr));
                }
                dr.Close();
                //绑定公式分析
                foreach(BudgetFormula formula in objBudgetFormulaCol)
                {
                    // Issues one parse query per formula, so N formulas cost N further queries.
                    formula.BudgetFormulaParses=this.GetBudgetFormulaParseAccess().GetBudgetFormulaParses(formula.PKID);
                }
                return objBudgetFormulaCol;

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
        /// Returns the same rows as GetBudgetFormulas but does not query the parse table; each
        /// formula gets a BudgetFormulaParseCollection built from its PKID.
        /// </summary>
        public BudgetFormulaCollection GetOnlyBudgetFormulas()
        {
            Transaction.Open();
            try
            {
                BudgetFormulaCollection objBudgetFormulaCol = new BudgetFormulaCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while(dr.Read())
                {
                    objBudgetFormulaCol.Add(BindBudgetFormula(dr));
                }
                dr.Close();
                //绑定公式分析
                foreach(BudgetFormula formula in objBudgetFormulaCol)
                {
                    // No database call happens here; only the collection object is constructed.
                    formula.BudgetFormulaParses=new BudgetFormulaParseCollection(formula.PKID);
                }
                return objBudgetFormulaCol;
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
        
        //根据项目编码获取其所有的预算公式
        public BudgetFormulaCollection GetBudgetFormulasByItemCode(string itemCode)
        {
            Transaction.Open();
            try
            {
                BudgetFormulaCollection objBudgetFormulaCol = new BudgetFormulaCollection();
                // Filters by item code and leaves BudgetFormulaParses unset on the returned
                // formulas.
                SqlDataReader dr = GetLoadCmd(itemCode).ExecuteReader();
                while(dr.Read())
                {
                    objBudgetFormulaCol.Add(BindBudgetFormula(dr));
                }
                dr.Close();
                return objBudgetFormulaCol;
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
        //根据项目编码和目标类型代码获取预算公式
        public BudgetFormula GetBudgetFormulaByItemTargetCode(string itemCode,string targetCode)
        {
            Transaction.Open();
            try
            {
                BudgetFormula objBudgetFormula=null;
                SqlDataReader dr = GetLoadCmdByItemTarget(itemCode,targetCode).ExecuteReader();
                // Only the first row is bound, which is the one with the lowest caliber codes
                // under the command's ORDER BY. If no row matches, the method returns null.
                if(dr.Read())
                {
                    objBudgetFormula=BindBudgetFormula(dr);
                }
                dr.Close();
                return objBudgetFormula;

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
        /// 数据验证,主要是校验预算档案信息
        /// </summary>
        /// <param name="objs">预算公式集合</param>
        /// <returns>如果数据可用返回True，否则返回False</returns>
        private bool ValidityData(BudgetFormulaCollection objs)
        {
            // Returns true for any input, and Update ignores the result.
            return true;

        }

        /// <summary>
        /// 更新预算预算公式
        /// </summary>
        /// <param name="itemCode">项目编码</param>
        /// <param name="objs">预算公式集合</param>
        public void Update(string itemCode,BudgetFormulaCollection objs)
        {
            this.Transaction.Open();
            // The serializable transaction covers the checks, the delete and all inserts, so the
            // item's formulas are replaced as one unit.
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // Formulas may be attached only to items without children; a parent item raises
                // AppException with code 9999.
                if(new ItemAccess(GetLoginData(),this.Transaction).IsHasChild(itemCode))
                {
                    throw new AppException("只能给末级项目添加公式",9999);
                }
                if(!new ItemAccess(GetLoginData(),this.Transaction).Contains(itemCode))
                {
                    throw new AppException("编码为"+itemCode+"的预算项目不存在！",9999);
                }
               
                // The result is discarded, so this call never stops the update.
                ValidityData(objs);


                //先删除原来的预算公式
                DeleteByItemCode(itemCode);

                // Each formula is inserted with its own ItemCode, not the itemCode argument. An
                // empty collection leaves the item with no formulas after the delete above.
                foreach(BudgetFormula objBudgetFormula in objs)
                {
						
                    // All parameters are filled on the command returned by GetInsertCmd and then
                    // executed once for each formula.
                    GetInsertCmd().Parameters[cItemCode_Parm].Value=objBudgetFormula.ItemCode;	
                    GetInsertCmd().Parameters[cTargetCode_Parm].Value=objBudgetFormula.TargetCode;	
                    GetInsertCmd().Parameters[cCaliberKey1_Parm].Value=objBudgetFormula.CaliberKey1;	
                    GetInsertCmd().Parameters[cCaliberCode1_Parm].Value=objBudgetFormula.CaliberCode1;	
                    GetInsertCmd().Parameters[cCaliberKey2_Parm].Value=objBudgetFormula.CaliberKey2;	
                    GetInsertCmd().Parameters[cCaliberCode2_Parm].Value=objBudgetFormula.CaliberCode2;	
                    GetInsertCmd().Parameters[cCaliberKey3_Parm].Value=objBudgetFormula.CaliberKey3;	
                    GetInsertCmd().Parameters[cCaliberCode3_Parm].Value=objBudgetFormula.CaliberCode3;	
                    GetInsertCmd().Parameters[iPeriod_Parm].Value=objBudgetFormula.Period;	
                    GetInsertCmd().Parameters[cExpr_Parm].Value=objBudgetFormula.Expr;	
                    GetInsertCmd().ExecuteNonQuery();
						
                }

            #region 重算标记
            // Sets the recalculation flag inside the same transaction, so it is committed or
            // rolled back together with the formula changes.
            CalcFlagAccess objCalcFlagAccess=new CalcFlagAccess(this.GetLoginData(),this.Transaction);
            objCalcFlagAccess.SetNeedCalcFlag();
            #endregion

                Transaction.Commit();

            }
            catch (Exception ex)
            {
                // Any failure, including the AppExceptions thrown above, rolls back the delete and
                // any inserts made so far before the exception is rethrown.
                Transaction.RollBack();
                throw ex;
            }

            finally
            { 
                Transaction.Close();  
            }
        }


        /// <summary>
        /// 通过标识删除记录
        /// </summary>
        /// <param name="pkid">要删除的项目的标识，可由逗号分隔的多个编号</param>
        public void Delete(string pkid)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                string[] pkids=new string[1];
                // Splits a comma-separated id list. For example, "a,b" gives two deletes, and "a,"
                // gives "a" and an empty id.
                if(pkid.IndexOf(",")>=0)
                {
                    pkids=pkid.Split(',');
                }
                else
                    pkids[0]=pkid;
                
                foreach(string id in pkids)
                {
                    GetDeleteCmd().Parameters[cPKID_Parm].Value=id;
                    // Every id must delete at least one row. If the second id of "a,b" matches
                    // nothing, the AppException rolls back the delete of "a" as well.
                    if(GetDeleteCmd().ExecuteNonQuery()<=0)
                    {
                        throw new AppException("System.Err.Delete");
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
        /// 删除预算项目的公式
        /// </summary>
        /// <param name="itemCode">预算项目的编码</param>
        public void DeleteByItemCode(string itemCode)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                   // Removes every formula of the item at once, using the cached delete-by-item
                   // command.
                   GetDeleteItemCmd().Parameters[cItemCode_Parm].Value=itemCode;
                    if(GetDeleteItemCmd().ExecuteNonQuery()<=0)
                    {
                        // Deleting zero rows is not treated as an error: the resource message is
                        // stored in ShareString and the transaction still commits.
                        ShareString=BudgetResMgr.GetResString("System.Err.Delete");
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
        /// 检查指定表中录入的项目是否已设置预算数公式
        /// </summary>
        /// <param name="formCode">表编码</param>
        /// <returns>如果存在公式返回提示信息,否则返回空字符串</returns>
        public string IsHaveBudgetFormula(string formCode)
        {
            this.Transaction.Open();
            Hashtable alItemCodes=new Hashtable();
            try
            {
                SqlCommand mCmd=Transaction.NewCommand();
                string strSql="select a.cItemCode,a.cTargetCode from BG_BudgetFormula a,BG_FormItemTargetGroup b";
                // Joins formulas to form item target groups marked as input, matching the group
                // against the last three characters of the formula's target code.
                strSql+=" where a.cItemCode=b.cItemCode and b.cTargetGroup=RIGHT(a.cTargetCode,3) and b.bInput=1";
                strSql +=" and b.cFormCode=@cFormCode";
                mCmd.CommandText = strSql;
                mCmd.Parameters.Add("@cFormCode",SqlDbType.NVarChar).Value=formCode ?? "";
                SqlDataReader dr = mCmd.ExecuteReader();
                while(dr.Read())
                {
                    string itemcode=dr[cItemCode_Field].ToString();
                    // The Hashtable keeps each item code once, since one item can match through
                    // several target codes.
                    if(!alItemCodes.Contains(itemcode))
                        alItemCodes.Add (itemcode,"");                    
                }
                dr.Close();
                if(alItemCodes.Count==0)
                    return "";
                // Builds a message listing the distinct item codes. Hashtable key order is
                // unspecified, so the listed order can differ from the order of the rows.
                string strReturn = "表("+formCode+")存在项目编码为(";
                foreach(string strk in alItemCodes.Keys)
                {
                    strReturn = strReturn + strk + ",";    
                }
                // Drops the comma after the last item code. For example, keys a and b give "a,b"
                // inside the parentheses.
                strReturn = strReturn.Substring(0,strReturn.Length -1);
                strReturn +=")的预算数公式！";
                return strReturn;
            }
            catch(Exception exc)
            {
                throw exc;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 取得数据
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataTable GetDataBySql(string strSql)
        {
            Transaction.Open();
            try
            {
                SqlCommand cmd=Transaction.NewCommand();
                // Runs the caller's text as given and returns the whole result set in a DataTable.
                cmd.CommandText =strSql;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                sda.Fill(dt);
                return dt;
            }
            catch(System.Exception exp)
            {
                throw exp;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        #region ICaliberArchiveUsed 成员

        public bool IsArchiveUsed(string cKey, string cName)
        {
            Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                // Counts formulas that use the key in any of the three caliber key slots. The
                // command text refers only to @cKey.
                cmd.CommandText="select count(*) iCount from bg_budgetformula where cCaliberKey1=@cKey or cCaliberKey2=@cKey or cCaliberKey3=@cKey ";
                cmd.Parameters.Add("@cKey",SqlDbType.NVarChar);
                cmd.Parameters.Add("@cName",SqlDbType.NVarChar);
                cmd.Parameters["@cKey"].Value=cKey;
                cmd.Parameters["@cName"].Value=cName;
                if(Convert.ToInt16(cmd.ExecuteScalar())>0)
                {
                    // The message is kept in ShareString, so GetErrorMessage can report which key
                    // is referenced.
                    ShareString="关键字为"+cKey+"的档案已经被预算公式引用！";
                    return true;
                }
                return false;
            }
            catch(Exception exc)
            {
                throw exc;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Returns the message left by IsArchiveUsed, IsArchiveItemsUsed or DeleteByItemCode.
        /// </summary>
        public string GetErrorMessage()
        {
            return ShareString;
        }

        public bool IsArchiveItemsUsed(string cKey, ArrayList itemCodes)
        {
            Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                cmd.Parameters.Add("@cKey",SqlDbType.NVarChar);
                cmd.Parameters.Add("@cCode",SqlDbType.NVarChar);
                // The message is cleared first, so an empty list or a search with no matches
                // leaves it empty and the method returns false.
                ShareString="";
                foreach(string strCode in itemCodes)
                {
                    // A code counts as used only when it appears in the same slot as the key, for
                    // example cCaliberKey2 together with cCaliberCode2.
                    cmd.CommandText="select count(*) iCount from bg_budgetformula where (cCaliberKey1=@cKey and cCaliberCode1=@cCode) or ( cCaliberKey2=@cKey and cCaliberCode2=@cCode) or (cCaliberKey3=@cKey  and cCaliberCode3=@cCode)";
                    cmd.Parameters["@cKey"].Value=cKey;
                    cmd.Parameters["@cCode"].Value=strCode;
                    // Stops at the first referenced code, so the message names only that code.
                    if(Convert.ToInt16(cmd.ExecuteScalar())>0)
                    {
                        ShareString="关键字为"+cKey+"，档案编码为"+strCode+"的档案已经被预算公式引用！";
                        return true;
                    }
                }
                return false;
            }
            catch(Exception exc)
            {
                throw exc;
            }
            finally
            {
                Transaction.Close();
            }
        }

        #endregion
    

    }
}
