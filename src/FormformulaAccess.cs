/*
 * Reads and writes rows of the BG_FormFormula table for the Formformula business object, through
 * the TransactionWrapper supplied by the base class. Each SQL command is built on first use,
 * cached in a field, and rebuilt when a transaction has appeared that the cached command lacks.
 * The read methods turn data reader rows into Formformula objects with BindFormformula. Update
 * first checks each object's tStamp against the stored row as an optimistic concurrency check,
 * then updates or inserts inside one serializable transaction, while the delete methods also run
 * in their own serializable transactions.
 */
using System;
using SELSARO.U8.Budget.BO;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using System.Data;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Summary description for FormformulaAccess.
	/// </summary>
	/// 	
	public class FormformulaAccess : AccessBase
	{
		/// <summary>
		/// Cached commands, created by the matching Get...Cmd method and then reused with only
		/// their parameter values changed.
		/// </summary>
		private SqlCommand	mLoadCmd;
		private SqlCommand	mLoadByIDCmd;
		private SqlCommand	mInsertCmd;
		private SqlCommand	mDeleteCmd;
		private SqlCommand	mUpdateCmd;
		private SqlCommand	mDeleteByFormCodeCmd;
		private SqlCommand	mLoadByFormCmd;
		/// <summary>
		/// Parameter names shared by every command, so a value set through one name always reaches
		/// the placeholder of the same name in the SQL text.
		/// </summary>
		private const String UID_Parm = "@UID";
		private const String iType_Parm = "@iType";
		private const String cErrInfo_Parm = "@cErrInfo";
		private const String cFormula_Parm = "@cFormula";
		private const String cFormCode_Parm = "@cFormCode";

		/// <summary>
		/// Column names read back by BindFormformula; tStamp is the alias given by the select
		/// commands, not the raw column value.
		/// </summary>
		private const String UID_Field = "UID";
		private const String iType_Field = "iType";
		private const String cErrInfo_Field = "cErrInfo";
		private const String cFormula_Field = "cFormula";
		private const String tStamp_Field = "tStamp";
		private const String cFormCode_Field = "cFormCode";
		private SqlCommand GetDeleteByFormCodeCmd(string formCode)
		{
			// Because && binds tighter than ||, the command is rebuilt when it is null, or when it
			// has no transaction while the wrapper reports an open SQL transaction; the same test
			// guards every cached command in this class.
			if(mDeleteByFormCodeCmd == null || mDeleteByFormCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist == true)
			{
				mDeleteByFormCodeCmd = Transaction.NewCommand();
        
				mDeleteByFormCodeCmd.CommandType = CommandType.Text;
        
				mDeleteByFormCodeCmd.CommandText = "Delete from BG_FormFormula where cFormCode=@cFormCode";
				
				mDeleteByFormCodeCmd.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar,10);
			}

			// The value is set on every call, so a cached command always runs with the current
			// form code.
			mDeleteByFormCodeCmd.Parameters[cFormCode_Parm].Value = formCode;

			return mDeleteByFormCodeCmd;
		}

		private SqlCommand	GetLoadCmd()
		{

			if(mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist == true)
			{
				mLoadCmd = Transaction.NewCommand();
	        
				mLoadCmd.CommandType = CommandType.Text;
        
				String		lv_cmdString = "select ";
				lv_cmdString += "UID,";
				lv_cmdString += "cFormCode,";
				lv_cmdString += "iType,";
				lv_cmdString += "cErrInfo,";
				lv_cmdString += "cFormula,";
				// Converting tStamp to money and then to nvarchar with style 2 gives a plain
				// numeric string with four decimals and no commas, which ValidityData compares as
				// text.
				lv_cmdString += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				// The columns are each added with a trailing comma, so the last character is
				// removed before the FROM clause is appended.
				lv_cmdString = lv_cmdString.Remove(lv_cmdString.Length - 1, 1) + " from BG_FormFormula order by UID";
				mLoadCmd.CommandText = lv_cmdString;
			}
			return mLoadCmd;
		}

		private SqlCommand	GetLoadByFormCmd(string formCode)
		{

			if(mLoadByFormCmd == null || mLoadByFormCmd.Transaction == null && Transaction.IsSqlTransactionExist == true)
			{
				mLoadByFormCmd = Transaction.NewCommand();
	        
				mLoadByFormCmd.CommandType = CommandType.Text;
        
				String		lv_cmdString = "select ";
				lv_cmdString += "UID,";
				lv_cmdString += "cFormCode,";
				lv_cmdString += "iType,";
				lv_cmdString += "cErrInfo,";
				lv_cmdString += "cFormula,";
				lv_cmdString += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				lv_cmdString = lv_cmdString.Remove(lv_cmdString.Length - 1, 1) + " from BG_FormFormula ";
				lv_cmdString +=" where cFormCode = @cFormCode order by UID";
				mLoadByFormCmd.CommandText = lv_cmdString;

				mLoadByFormCmd.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar,10);

			}
			mLoadByFormCmd.Parameters[cFormCode_Parm].Value = formCode;

			return mLoadByFormCmd;
		}

		/// <summary>
		/// Overload keyed by UID; GetFormformula and Contains use it to fetch at most one row.
		/// </summary>
		private SqlCommand	GetLoadCmd(string id)
		{

			// Unlike the other builders, the SQL text is assembled before the command object is
			// created, but the rebuild rule is the same.
			if(mLoadByIDCmd == null || mLoadByIDCmd.Transaction == null && Transaction.IsSqlTransactionExist == true)
			{
				String		lv_cmdString = "select ";
				lv_cmdString += "UID,";
				lv_cmdString += "cFormCode,";
				lv_cmdString += "iType,";
				lv_cmdString += "cErrInfo,";
				lv_cmdString += "cFormula,";
				lv_cmdString += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				lv_cmdString = lv_cmdString.Remove(lv_cmdString.Length - 1, 1) + " from BG_FormFormula where UID=@UID order by UID";
        
				mLoadByIDCmd = Transaction.NewCommand();
        
				mLoadByIDCmd.CommandType = CommandType.Text;
        
				mLoadByIDCmd.CommandText = lv_cmdString;
				
				mLoadByIDCmd.Parameters.Add(UID_Parm,SqlDbType.NVarChar,36);
			}
			mLoadByIDCmd.Parameters[UID_Parm].Value = id;

			return mLoadByIDCmd;
		}
		private SqlCommand GetInsertCmd()
		{
			if(mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist == true)
			{
				mInsertCmd = Transaction.NewCommand();
        
				mInsertCmd.CommandType = CommandType.Text;
        
				// UID is filled by newid() on the server, so any ID carried by the object being
				// inserted is not stored.
				String		lv_cmdString = "insert into BG_FormFormula(";
				lv_cmdString += "UID,";
				lv_cmdString += "iType,";
				lv_cmdString += "cFormCode,";
				lv_cmdString += "cErrInfo,";
				lv_cmdString += "cFormula,";
				lv_cmdString = lv_cmdString.Remove(lv_cmdString.Length - 1, 1) + ") values(";
				lv_cmdString += "newid(),";
				lv_cmdString += "@iType,";
				lv_cmdString += "@cFormCode,";
				lv_cmdString += "@cErrInfo,";
				lv_cmdString += "@cFormula,";
				lv_cmdString = lv_cmdString.Remove(lv_cmdString.Length - 1, 1) + ")";
				mInsertCmd.CommandText = lv_cmdString;
				// Parameters are only declared here; Update fills in their values before each
				// execution.
				mInsertCmd.Parameters.Add(iType_Parm,SqlDbType.Int);
				mInsertCmd.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar,10);
				mInsertCmd.Parameters.Add(cErrInfo_Parm,SqlDbType.NVarChar,50);
				mInsertCmd.Parameters.Add(cFormula_Parm,SqlDbType.NVarChar,3000);
			}

			
			return mInsertCmd;
		}

		private SqlCommand GetDeleteCmd()
		{
			if(mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist == true)
			{
				mDeleteCmd = Transaction.NewCommand();
        
				mDeleteCmd.CommandType = CommandType.Text;
        
				mDeleteCmd.CommandText = "Delete from BG_FormFormula where UID=@UID";
				
				mDeleteCmd.Parameters.Add(UID_Parm,SqlDbType.NVarChar,36);
			}

			return mDeleteCmd;
		}

		private SqlCommand GetUpdateCmd()
		{
			if(mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist == true)
			{
				mUpdateCmd = Transaction.NewCommand();
        
				mUpdateCmd.CommandType = CommandType.Text;
        
				String		lv_cmdString = "UPdate BG_FormFormula set ";
				lv_cmdString += "iType=@iType,";
				lv_cmdString += "cFormCode=@cFormCode,";
				lv_cmdString += "cErrInfo=@cErrInfo,";
				lv_cmdString += "cFormula=@cFormula,";
				// The trailing comma after the last SET clause is cut off before the WHERE clause
				// is added.
				lv_cmdString = lv_cmdString.Remove(lv_cmdString.Length - 1, 1) + " where UID=@UID";
				mUpdateCmd.CommandText = lv_cmdString;
				mUpdateCmd.Parameters.Add(UID_Parm,SqlDbType.NVarChar,36);
				mUpdateCmd.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar,10);
				mUpdateCmd.Parameters.Add(iType_Parm,SqlDbType.Int);
				mUpdateCmd.Parameters.Add(cErrInfo_Parm,SqlDbType.NVarChar,50);
				mUpdateCmd.Parameters.Add(cFormula_Parm,SqlDbType.NVarChar,3000);
			}

			return mUpdateCmd;
		}


		/// <summary>
		/// constructor
		/// </summary>
		public FormformulaAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans){}
		/// <summary>
		/// Bind Formformula
		/// </summary>
		/// <param name="dr">sqlDataReader of detail data</param>
		/// <returns></returns>
		private Formformula BindFormformula(SqlDataReader dr){
			// Convert.ToString turns a DBNull column into an empty string, while Convert.ToInt32
			// throws on a DBNull iType.
			Formformula lv_Formformula = new Formformula();
			
			lv_Formformula.ID = Convert.ToString(dr[UID_Field]);
			lv_Formformula.Type = Convert.ToInt32(dr[iType_Field]);
			lv_Formformula.FormCode = Convert.ToString(dr[cFormCode_Field]);
			lv_Formformula.ErrInfo = Convert.ToString(dr[cErrInfo_Field]);
			lv_Formformula.Formula = Convert.ToString(dr[cFormula_Field]);
			lv_Formformula.Stamp = Convert.ToString(dr[tStamp_Field]);
		
			return lv_Formformula;
		}

		/// <summary>
		/// Get Formformula
		/// </summary>
		/// <param name="id">Formformula Id</param>
		/// <returns></returns>
		public Formformula GetFormformula(String id){

			Transaction.Open();
			try{
        
				SqlDataReader	lv_dr = GetLoadCmd(id).ExecuteReader();
        
				// Only the first row is read; the reader is closed on both the found and the
				// not-found path before returning.
				if (lv_dr.Read()){
					Formformula lv_Formformula = BindFormformula(lv_dr);
					lv_dr.Close();
					return lv_Formformula;
				}
				lv_dr.Close();
				return null;

			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}

		/// <summary>
		/// IsExist the Formformula or not
		/// </summary>
		/// <param name="id">Formformula id</param>
		/// <returns></returns>
		public bool Contains(String id){
			Transaction.Open();
			try{
        
				// Runs the same query as GetFormformula but only reports whether a row came back.
				SqlDataReader	lv_dr = GetLoadCmd(id).ExecuteReader();
        
				if (lv_dr.Read()){
					lv_dr.Close();
					return true;
				}
				lv_dr.Close();
				return false;

			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Has the Formformula child records or not
		/// </summary>
		/// <param name="id">Formformula id</param>
		/// <returns></returns>
		public bool IsHasChild(String id){
			Transaction.Open();
			try{
        
				SqlCommand lv_Cmd = Transaction.NewCommand();

				// Counts rows whose UID begins with the given id but is not equal to it; for id
				// "A1", a row with UID "A1-2" is counted and "A1" itself is not.
				lv_Cmd.CommandText = "select count(*) iCount from BG_FormFormula where UID like @UID+'%' and UID <> @UID";

				lv_Cmd.Parameters.Add(UID_Parm,SqlDbType.NVarChar,36);
				lv_Cmd.Parameters[UID_Parm].Value = id;

				// Any count above zero means the row has children, and Delete uses this to refuse
				// the deletion.
				if(Convert.ToInt16(lv_Cmd.ExecuteScalar())>0)
				{
					return true;
				}

				return false;

			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Get Formformula
		/// </summary>
		/// <param name="cFormCode">form code</param>
		/// <returns></returns>
		public FormformulaCollection GetFormformulas(String cFormCode){
			FormformulaCollection lv_Formformulas = null;

			return lv_Formformulas;
		}

		/// <summary>
		/// Get FormformulaCollection by transaction
		/// </summary>		
		/// <returns></returns>
		public FormformulaCollection GetFormformulas(){
			Transaction.Open();
			try{
				
				FormformulaCollection	lv_Formformulas = new FormformulaCollection();
        
				SqlDataReader	lv_dr = GetLoadCmd().ExecuteReader();
        
				// Rows arrive ordered by UID, so the collection keeps that order.
				while (lv_dr.Read()){
					lv_Formformulas.Add(BindFormformula(lv_dr));
				}
				lv_dr.Close();
				return lv_Formformulas;

			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Get FormformulaCollection by transaction
		/// </summary>		
		/// <returns></returns>
		public FormformulaCollection GetFormformulasByForm(string formCode){
			Transaction.Open();
			try{
				
				FormformulaCollection	lv_Formformulas = new FormformulaCollection();
        
				// Same mapping as GetFormformulas, limited to rows whose cFormCode matches.
				SqlDataReader	lv_dr = GetLoadByFormCmd(formCode).ExecuteReader();
        
				while (lv_dr.Read()){
					lv_Formformulas.Add(BindFormformula(lv_dr));
				}
				lv_dr.Close();
				return lv_Formformulas;

			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Validity data
		/// </summary>
		/// <param name="objs"></param>
		private bool ValidityData(FormformulaCollection objs)
		{	

			//判断单据状态是否已经被改变
			FormformulaCollection objHs = new FormformulaCollection();

			// A single object is checked against its own stored row only; for two or more objects
			// the whole table is loaded once, so a batch of 2 still reads every row.
			if (objs.Count == 1) 
			{
				foreach(Formformula objAp in objs)
				{
					Formformula objApH = GetFormformula(objAp.ID);
					
					if(objApH != null)
						objHs.Add(objApH);
				}
			}
			else
			{
				objHs = GetFormformulas();
			}
		
			foreach(Formformula objLine in objs)
			{
				//新增
				if(objLine.Stamp.ToString() == "")
				{
					if(objHs.Contains(objLine.ID))
					{
						throw new AppException("System.Err.Insert");
					}
				}
				else
				{
					if(objHs.Contains(objLine.ID))
					{
						// A stamp that differs from the stored row's means the row changed after
						// it was read, so the whole batch is refused.
						if(objLine.Stamp != objHs[objLine.ID].Stamp)
						{
							throw new AppException("System.Err.Update");
						}
					}
					else
					{
						// A stamped object whose row no longer exists has its stamp cleared, so
						// Update inserts it as a new row with a fresh UID.
						objLine.Stamp = "";
					}
				}
			}

			return true;
		}



		/// <summary>
		/// Update the Formformula
		/// </summary>
		/// <param name="objs">Formformula objects to update</param>
		/// <returns></returns>
		public void Update(FormformulaCollection objs){

			Transaction.Open();
			// Validation and all writes share this serializable transaction, so rows read during
			// the stamp check cannot change before the writes finish.
			Transaction.Begin(IsolationLevel.Serializable);
			try{
				
				ValidityData(objs);

				foreach (Formformula lv_Formformula in objs){
					// An object is updated only when both its stamp and its ID are non-empty;
					// otherwise, including objects whose stamp ValidityData cleared, it is
					// inserted.
					if (lv_Formformula.Stamp != "" && lv_Formformula.ID != "" ) {
						// Each value is set through a separate GetUpdateCmd call, which returns
						// the cached command unless the rebuild test in GetUpdateCmd holds, so all
						// five values normally land on one command object.
						GetUpdateCmd().Parameters[UID_Parm].Value = lv_Formformula.ID;
						GetUpdateCmd().Parameters[iType_Parm].Value = lv_Formformula.Type;
						GetUpdateCmd().Parameters[cFormCode_Parm].Value = lv_Formformula.FormCode;
						GetUpdateCmd().Parameters[cErrInfo_Parm].Value = lv_Formformula.ErrInfo;
						GetUpdateCmd().Parameters[cFormula_Parm].Value = lv_Formformula.Formula;
						GetUpdateCmd().ExecuteNonQuery();
					}else{						
						GetInsertCmd().Parameters[iType_Parm].Value = lv_Formformula.Type;
						GetInsertCmd().Parameters[cFormCode_Parm].Value = lv_Formformula.FormCode;
						GetInsertCmd().Parameters[cErrInfo_Parm].Value = lv_Formformula.ErrInfo;
						GetInsertCmd().Parameters[cFormula_Parm].Value = lv_Formformula.Formula;
						GetInsertCmd().ExecuteNonQuery();
					}
				}
				Transaction.Commit();
			}catch(Exception ex){
				Transaction.RollBack();
				// When the database error message contains BG_Form at any position except the very
				// start, it is replaced with a fixed message asking the user to check that the
				// budget form exists; other errors are rethrown after rollback.
				if (ex.Message.IndexOf("BG_Form")>0)
					throw new Exception("请确定预算表是否存在。");
				else
					throw ex;
			}finally{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Delete the Formformula
		/// </summary>
		/// <param name="id">Formformula id to delete</param>
		/// <returns></returns>
		public void Delete(String id){

			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try{
				// The child check runs inside the same transaction, before anything is deleted.
				if (IsHasChild(id))
				{
					throw new AppException("System.Err.HasChild");
				}
				
				GetDeleteCmd().Parameters[UID_Parm].Value = id;
        
				// Zero affected rows means no row had this UID, and the resulting exception rolls
				// the transaction back.
				if (GetDeleteCmd().ExecuteNonQuery() <= 0){
					
					throw new AppException("System.Err.Delete");
				}

				Transaction.Commit();

			}catch(Exception ex){
				Transaction.RollBack();
				throw ex;
			}finally{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Delete the Formformulas of a form
		/// </summary>
		/// <param name="formCode">表编码</param>
		/// <returns></returns>
		public void DeleteByFormCode(string formCode){

			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try{
				
				// The form code is assigned here and again inside GetDeleteByFormCodeCmd, so the
				// command runs with the same value either way.
				GetDeleteByFormCodeCmd(formCode).Parameters[cFormCode_Parm].Value = formCode;
				
				// No row count is checked, so a form code with no formulas completes and commits
				// without error.
				GetDeleteByFormCodeCmd(formCode).ExecuteNonQuery();
				
				Transaction.Commit();
                
			}catch(Exception ex){
				Transaction.RollBack();
				throw ex;
			}finally{
				Transaction.Close();
			}
		}
	}
}
