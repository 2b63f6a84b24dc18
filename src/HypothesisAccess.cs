/*
 * Reads and writes hypothesis rows in the BG_Hypothesis table, keyed by cHypCode, and answers code
 * or name lookups through GetMatchedItems and GetCodeName. Each read reuses or rebuilds a cached
 * SqlCommand, opens the transaction wrapper, binds rows through BindHypothesis and closes the
 * wrapper in finally. Update and Delete run inside a Serializable transaction, validate first
 * (code rules, duplicates, parents or children), then commit or roll back as a whole. The tStamp
 * column is read as text into Stamp, and an empty Stamp marks a record to insert rather than
 * update.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using  SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	public class HypothesisAccess:AccessBase,IReference
	{
        /// <summary>
        /// Parameter names shared by the insert, update, delete and single-code select commands;
        /// each command declares its own type and size.
        /// </summary>
        private const string cHypCode_Parm = "@cHypCode";
        private const string cHypName_Parm = "@cHypName";
        private const string bEnd_Parm = "@bEnd";
        private const string fHypValue_Parm = "@fHypValue";
        private const string iSource_Parm = "@iSource";
        private const string iHypType_Parm = "@iHypType";
        private const string cHypRemark_Parm = "@cHypRemark";

        /// <summary>
        /// Column names read by BindHypothesis; tStamp is the alias that the select statements give
        /// the converted stamp.
        /// </summary>
        private const string cHypCode_Field = "cHypCode";
        private const string cHypName_Field = "cHypName";
        private const string bEnd_Field = "bEnd";
        private const string fHypValue_Field = "fHypValue";
        private const string iSource_Field = "iSource";
        private const string iHypType_Field = "iHypType";
        private const string cHypRemark_Field = "cHypRemark";
        private const string tStamp_Field = "tStamp";


        /// <summary>
        /// Cached select-all command, also reused by GetMatchedItems when no match text is given.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand GetLoadCmd()
        {
			// Rebuilt when absent, or when it has no transaction while the wrapper now holds one,
			// so the replacement comes from NewCommand under the current transaction state.
			if (this.mLoadCmd == null || (this.mLoadCmd.Transaction == null && base.Transaction.IsSqlTransactionExist))
			{  
				this.mLoadCmd = base.Transaction.NewCommand();
                this.mLoadCmd.CommandType = System.Data.CommandType.Text;

                String cmdText = "select ";
                
                cmdText += "cHypCode,";
                cmdText += "cHypName,";
                cmdText += "bEnd,";
                cmdText += "fHypValue,";
                cmdText += "iSource,";
                cmdText += "iHypType,";
                cmdText += "cHypRemark,";
                // tStamp is converted to money and then to nvarchar with style 2, which yields its
                // text form; Update treats a non-empty Stamp as an existing row.
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                // Remove drops the comma left after the last column before the FROM clause is
                // appended.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_Hypothesis order by cHypCode";
                    
                this.mLoadCmd.CommandText =cmdText;

			}
			
			return this.mLoadCmd;

        }

        private SqlCommand mLoadByHypCodeCmd;
        private SqlCommand GetLoadCmd(String hypcode)
        {
            // The same rebuild rule in negated form: the command is reused only if it exists and
            // either already has a transaction or the wrapper has none.
            if (!(this.mLoadByHypCodeCmd != null && (this.mLoadByHypCodeCmd.Transaction != null || !base.Transaction.IsSqlTransactionExist)))
			{  

                String cmdText = "select ";

                cmdText += "cHypCode,";
                cmdText += "cHypName,";
                cmdText += "bEnd,";
                cmdText += "fHypValue,";
                cmdText += "iSource,";
                cmdText += "iHypType,";
                cmdText += "cHypRemark,";
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_Hypothesis where cHypCode=@cHypCode order by cHypCode";
                this.mLoadByHypCodeCmd = base.Transaction.NewCommand();
                this.mLoadByHypCodeCmd.CommandType = System.Data.CommandType.Text;

                this.mLoadByHypCodeCmd.CommandText =cmdText;
                this.mLoadByHypCodeCmd.Parameters.Add(cHypCode_Parm,SqlDbType.NVarChar,15);
			}

            // Only the value changes between calls; the code parameter is NVarChar(15), as in the
            // insert, update and delete commands.
            this.mLoadByHypCodeCmd.Parameters[cHypCode_Parm].Value = hypcode;

			return this.mLoadByHypCodeCmd;

        }

        private SqlCommand mInsertCmd;
        private SqlCommand GetInsertCmd()
        {
            // Same rebuild rule; parameters are only declared here, and Update assigns their
            // values before each execution.
            if (!(this.mInsertCmd != null && (this.mInsertCmd.Transaction != null || !base.Transaction.IsSqlTransactionExist)))
			{  
				this.mInsertCmd = base.Transaction.NewCommand();
				this.mInsertCmd.CommandType = System.Data.CommandType.Text;
                String cmdText = "insert into BG_Hypothesis(";
                
                cmdText += "cHypCode,";
                cmdText += "cHypName,";
                cmdText += "bEnd,";
                cmdText += "fHypValue,";
                cmdText += "iSource,";
                cmdText += "iHypType,";
                cmdText += "cHypRemark,";
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ") values(";

                cmdText += "@cHypCode,";
                cmdText += "@cHypName,";
                cmdText += "@bEnd,";
                cmdText += "@fHypValue,";
                cmdText += "@iSource,";
                cmdText += "@iHypType,";
                cmdText += "@cHypRemark,";
                // Column list and values list are built in the same order, and each loses its
                // trailing comma the same way.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ")";
    
				this.mInsertCmd.CommandText =cmdText;

                this.mInsertCmd.Parameters.Add(cHypCode_Parm,SqlDbType.NVarChar,15);
                this.mInsertCmd.Parameters.Add(cHypName_Parm,SqlDbType.NVarChar,60);
                this.mInsertCmd.Parameters.Add(bEnd_Parm,SqlDbType.Bit);
                this.mInsertCmd.Parameters.Add(fHypValue_Parm,SqlDbType.Float);
                this.mInsertCmd.Parameters.Add(iSource_Parm,SqlDbType.SmallInt);
                this.mInsertCmd.Parameters.Add(iHypType_Parm,SqlDbType.SmallInt);
                this.mInsertCmd.Parameters.Add(cHypRemark_Parm,SqlDbType.NVarChar,200);
			}
			return this.mInsertCmd;

        }

        private SqlCommand mDeleteCmd;
        private SqlCommand GetDeleteCmd()
        {
            if (!(this.mDeleteCmd != null && (this.mDeleteCmd.Transaction != null || !base.Transaction.IsSqlTransactionExist)))
			{  
				this.mDeleteCmd = base.Transaction.NewCommand();
				this.mDeleteCmd.CommandType = CommandType.Text;
				// Deletes by exact code only; Delete checks for child codes before running it.
				this.mDeleteCmd.CommandText ="Delete from BG_Hypothesis where cHypCode=@cHypCode";

                this.mDeleteCmd.Parameters.Add(cHypCode_Parm,SqlDbType.NVarChar,15);

            }

			return this.mDeleteCmd;

        }

        private SqlCommand mUpdateCmd;
        private SqlCommand GetUpdateCmd()
        {
            // Same rebuild rule as the other cached commands.
            if (!(this.mUpdateCmd != null && (this.mUpdateCmd.Transaction != null || !base.Transaction.IsSqlTransactionExist)))
			{  
				this.mUpdateCmd = base.Transaction.NewCommand();
				this.mUpdateCmd.CommandType = System.Data.CommandType.Text;

                String cmdText = "UPdate BG_Hypothesis set ";
              
                cmdText += "cHypName=@cHypName,";
                cmdText += "bEnd=@bEnd,";
                cmdText += "fHypValue=@fHypValue,";
                cmdText += "iSource=@iSource,";
                cmdText += "iHypType=@iHypType,";
                cmdText += "cHypRemark=@cHypRemark,";
                // cHypCode appears only in the WHERE clause, so an update changes every other
                // column of the row with that code.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " where cHypCode=@cHypCode";

				this.mUpdateCmd.CommandText =cmdText;

                this.mUpdateCmd.Parameters.Add(cHypCode_Parm,SqlDbType.NVarChar,15);
                this.mUpdateCmd.Parameters.Add(cHypName_Parm,SqlDbType.NVarChar,60);
                this.mUpdateCmd.Parameters.Add(bEnd_Parm,SqlDbType.Bit);
                this.mUpdateCmd.Parameters.Add(fHypValue_Parm,SqlDbType.Float);
                this.mUpdateCmd.Parameters.Add(iSource_Parm,SqlDbType.SmallInt);
                this.mUpdateCmd.Parameters.Add(iHypType_Parm,SqlDbType.SmallInt);
                this.mUpdateCmd.Parameters.Add(cHypRemark_Parm,SqlDbType.NVarChar,200);
			}
			
			return this.mUpdateCmd;

		}		
		
		//构造函数;
		public HypothesisAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
		{}	
		
		/**
		 * 功能说明：	根据SqlDataReader绑定Hypothesis
		 **/
		private Hypothesis BindHypothesis(SqlDataReader dr)
		{
            Hypothesis objHypothesis=new Hypothesis();            
            objHypothesis.HypCode = Convert.ToString(dr[cHypCode_Field]);
            objHypothesis.HypName = Convert.ToString(dr[cHypName_Field]);
            objHypothesis.End = Convert.ToBoolean(dr[bEnd_Field]);
            objHypothesis.HypValue = Convert.ToDouble(dr[fHypValue_Field]);
            objHypothesis.Source = Convert.ToInt16(dr[iSource_Field]);
            objHypothesis.HypType = Convert.ToInt16(dr[iHypType_Field]);
            objHypothesis.HypRemark = Convert.ToString(dr[cHypRemark_Field]);
            objHypothesis.Stamp = Convert.ToString(dr[tStamp_Field]);

			return objHypothesis;
		}
		
		/**
		 * 功能说明：	根据hypcode取得Hypothesis
		 **/
		//refer:GetLoadCmd,BindHypothesis;
		public Hypothesis GetHypothesis(string hypcode)
		{
            base.Transaction.Open();
            try
            {
                // The select filters on the exact code, so at most the first row read is bound; no
                // row gives null.
                SqlDataReader dr = GetLoadCmd(hypcode).ExecuteReader();
                if (dr.Read())
                {
                    Hypothesis objHypothesis = BindHypothesis(dr);
                    dr.Close();

                    return objHypothesis;
                }
                dr.Close();
                return null;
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

        /// <summary>
        /// Runs the same single-code select as GetHypothesis but only reports whether any row came
        /// back.
        /// </summary>
        public bool Contains(string hypcode)
        {
            base.Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(hypcode).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();

                    return true;
                }
                dr.Close();
                return false;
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

        public bool IsHasChild(String hypcode)
        {
            base.Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                // Counts codes that start with hypcode but differ from it: for '01', rows '0101'
                // and '0102' count 2 and give true, while '01' itself is excluded.
                cmd.CommandText = "select count(*) iCount from BG_Hypothesis where cHypCode like @cHypCode+'%' and cHypCode <> @cHypCode";
                cmd.Parameters.Add(cHypCode_Parm, SqlDbType.NVarChar, 15);
                cmd.Parameters[cHypCode_Parm].Value = hypcode;
                // ExecuteScalar returns the single count value, which is compared with zero.
                if (Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                {
                    return true;
                }

                return false;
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

		/**
		 * 功能说明：	获取全部Hypothesis
		 **/
		//refer:GetLoadCmd,BindHypothesis;
		public HypothesisCollection GetHypothesiss()
		{

            base.Transaction.Open();
            try
            {
                HypothesisCollection objs = new HypothesisCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindHypothesis(dr));
                }
                dr.Close();
                return objs;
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

        public void ConvertGroupHypothesisesToCustom()
        {
            // Works only inside a SQL transaction that already exists; it neither opens nor closes
            // the wrapper, so the caller commits or rolls back the change.
            if (!base.Transaction.IsSqlTransactionExist)
            {
                throw new AppException("ConvertGroupHypothesisesToCustom needs SqlTransaction!",0);
            }

            SqlCommand cmd = base.Transaction.NewCommand();
            // One statement changes every row with iSource 0 to iSource 1.
            cmd.CommandText = "update BG_Hypothesis set iSource=1 where iSource=0";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Checks a batch before Update writes it; it throws AppException on the first failing
        /// record and may clear a record's Stamp so that it is inserted.
        /// </summary>
        private bool ValidityData(HypothesisCollection objs)
        {

            HypothesisCollection dataAtDB = new HypothesisCollection();
            // One record is checked with a single keyed lookup; any other count, including an
            // empty batch, loads the whole table for comparison.
            if (objs.Count == 1)
            {
                foreach (Hypothesis obj in objs)
                {
                    Hypothesis objDataAtDB = this.GetHypothesis(obj.HypCode);
                    if (objDataAtDB != null)
                        dataAtDB.Add(objDataAtDB);
                }
            }
            else
            {
                dataAtDB = this.GetHypothesiss();
            }
            //新建时，检验是否重复，修改或浏览时去掉重复的
            CodeRule codeRule = new CodeRuleAccess(this.GetLoginData(), base.Transaction).GetCodeRule("Hypothesis");
            foreach (Hypothesis obj in objs)
            {
                // An empty Stamp marks a new record, so an existing row with the same code is a
                // duplicate and aborts the whole batch.
                if (obj.Stamp.ToString() == "")
                {
                    if (dataAtDB.Contains(obj.HypCode))
                    {
                        throw new AppException("System.Err.Insert");
                    }
                }
                else
                {
                    if (dataAtDB.Contains(obj.HypCode))
                    {
                    }
                    else
                    {
                        // A record with a Stamp whose code is not in the table gets its Stamp
                        // cleared, so Update inserts it instead of issuing an update that matches
                        // no row.
                        obj.Stamp = "";
                    }
                }

                // Every code, new or existing, goes through the rule check.
                codeRule.CheckCodeRule(obj.HypCode);

                // Codes below the first grade need a parent, which may appear anywhere in the same
                // batch or already exist in the table; otherwise the batch fails.
                if (codeRule.GetCodeGrade(obj.HypCode) != 1)
                {
                    string pCode = codeRule.GetParentCode(obj.HypCode);
                    if (!objs.Contains(pCode))
                    {
                        if (!Contains(pCode))
                        {
                            throw new AppException("System.Err.NotParentCode");
                        }
                    }
                }
            }

            return true;
        }

		/**
		 * 功能说明：	批量更新Hypothesis
		 **/
		//refer:GetInsertCmd,GetUpdateCmd,ExecuteNonQuery;
		public void Update(HypothesisCollection objs)
		{	
            base.Transaction.Open();
            // Validation and every write share one Serializable transaction, so the duplicate and
            // parent checks see the same data the writes change, and any failure rolls all of them
            // back.
            base.Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                ValidityData(objs);

			    foreach(Hypothesis obj in objs)
			    {

			        // Stamp picks the statement: non-empty updates the row by code; empty,
			        // including Stamps cleared by ValidityData, inserts it.
			        if(obj.Stamp != "")
			        {
			            // Each GetUpdateCmd call returns the cached command once it holds this
			            // transaction, so all assignments fill the same parameters before
			            // ExecuteNonQuery.
			            GetUpdateCmd().Parameters[cHypCode_Parm].Value=obj.HypCode;
			            GetUpdateCmd().Parameters[cHypName_Parm].Value=obj.HypName;
			            GetUpdateCmd().Parameters[bEnd_Parm].Value=obj.End;
			            GetUpdateCmd().Parameters[fHypValue_Parm].Value=obj.HypValue;
			            GetUpdateCmd().Parameters[iSource_Parm].Value=obj.Source;
			            GetUpdateCmd().Parameters[iHypType_Parm].Value=obj.HypType;
			            GetUpdateCmd().Parameters[cHypRemark_Parm].Value=obj.HypRemark;
			            GetUpdateCmd().ExecuteNonQuery();
			        }
			        else
			        {
			            GetInsertCmd().Parameters[cHypCode_Parm].Value=obj.HypCode;
			            GetInsertCmd().Parameters[cHypName_Parm].Value=obj.HypName;
			            GetInsertCmd().Parameters[bEnd_Parm].Value=obj.End;
			            GetInsertCmd().Parameters[fHypValue_Parm].Value=obj.HypValue;
			            GetInsertCmd().Parameters[iSource_Parm].Value=obj.Source;
			            GetInsertCmd().Parameters[iHypType_Parm].Value=obj.HypType;
			            GetInsertCmd().Parameters[cHypRemark_Parm].Value=obj.HypRemark;
			            GetInsertCmd().ExecuteNonQuery();
			        }
			    }
			    // Commit is reached only after every record is written; the catch rolls back and
			    // rethrows for any exception, including validation errors.
			    base.Transaction.Commit();
			}
			catch(Exception e)
			{
                base.Transaction.RollBack();
                throw (e);
			}
            finally
            {
         
                base.Transaction.Close();
            }
			
		}
		
		/**
		 * 功能说明：	删除Hypothesis
		 **/
		//refer:GetDeleteCmd,ExecuteNonQuery;
		public void Delete(string hypcode)
		{
            base.Transaction.Open();
            base.Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                // A code that still has descendant codes cannot be deleted; the check runs inside
                // the same transaction as the delete.
                if(IsHasChild(hypcode))
                {
                    throw new AppException("System.Err.HasChild");
                }
                GetDeleteCmd().Parameters[cHypCode_Parm].Value=hypcode;
                // Zero affected rows means no row had this code, which is reported as a delete
                // error and rolls the transaction back.
                if(GetDeleteCmd().ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Delete");
                }
                base.Transaction.Commit();
            }
            catch(Exception e)
            {
                base.Transaction.RollBack();
                throw (e);
            }
            finally
            {
                base.Transaction.Close();
            }
		}

        public ArrayList GetMatchedItems(string cKey, QueryCondition condition)
        {
            try
            {
                base.Transaction.Open();
                SqlCommand cmd = null;
                // With match text, returns rows whose code or name contains it, plus every row
                // whose code is a prefix of a matching code: a match on '010203' returns '01',
                // '0102' and '010203' where present. DISTINCT removes repeats when several matches
                // share an ancestor.
                if (condition.MatchCodeOrName != null)
                {
                    cmd = base.Transaction.NewCommand();
                    cmd.CommandText =
                        " select distinct A.cHypCode,cHypName,bEnd,fHypValue,iSource,iHypType,cHypRemark,CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp from BG_Hypothesis A,  (select cHypCode from BG_Hypothesis where (cHypCode like '%'+@Match+'%' or cHypName like '%'+@Match+'%')) B where charindex(A.cHypCode,B.cHypCode)=1 order by  A.cHypCode";

    
                    // No size is given, so the parameter's size is taken from the assigned value.
                    SqlParameter param = cmd.Parameters.Add("@Match", SqlDbType.NVarChar);
                    param.Value = condition.MatchCodeOrName;
                }
                else
                {
                    // Without match text the cached select-all command runs, returning the whole
                    // table ordered by code.
                    cmd = this.GetLoadCmd();
                }

                ArrayList al = new ArrayList();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    al.Add(BindHypothesis(reader));
                }

                reader.Close();
                return al;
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

        public CodeName GetCodeName(string cKey, string text)
        {
            base.Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                // Accepts an exact code or an exact name; if the two match different rows, only
                // the first row the reader returns is used.
                cmd.CommandText = "select cHypCode,cHypName from dbo.BG_Hypothesis where cHypCode=@Text or cHypName=@Text";
                cmd.Parameters.Add("@Text", SqlDbType.NVarChar, 60);
                cmd.Parameters["@Text"].Value = text;
                SqlDataReader reader = cmd.ExecuteReader();
                CodeName codeName = new CodeName();
                if (reader.Read())
                {
                    codeName.Code = reader[0].ToString();
                    codeName.Name = reader[1].ToString();
                }
                else
                {
                    // No match gives null instead of an empty CodeName.
                    codeName = null;
                }
                reader.Close();
                return codeName;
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
		
	}
	
}
