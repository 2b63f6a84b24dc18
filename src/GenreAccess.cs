/*
 * Reads and maintains the BG_Genre table of budget genres. The genres form a tree, and each code's
 * parent is derived through a CodeRule loaded under the key "Genre". Read methods open the shared
 * TransactionWrapper, run a cached or ad hoc SqlCommand, map rows with BindGenre and close the
 * wrapper in finally. Update and Delete run under a Serializable transaction. Update first
 * validates the batch with ValidityData, then sends rows with a stamp to the update procedure and
 * rows without one to the insert procedure. The cached commands and the code rule are per-instance
 * state shared by all methods.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access {
public class GenreAccess : AccessBase, IReference{
		//参数
		private const string cGenreCode_Parm	= "@cGenreCode";
		private const string cParentCode_Parm	= "@cParentCode";
		private const string cGenreName_Parm	= "@cGenreName";
		private const string iSource_Parm		= "@iSource";
		private const string ErrInfo_Parm		="@errinfo";
		
		//数据库字段
		private const string cGenreCode_Field	= "cGenreCode";
		private const string cGenreName_Field	= "cGenreName";
		private const string bEnd_Field			= "bEnd";
		private const string iSource_Field		= "iSource";
		private const string tStamp_Field		= "tStamp";

		//属性
		private SqlCommand mLoadCmd;
		/// <summary>
		/// Cached commands, each built on first use by its Get...Cmd method. Each is rebuilt when
		/// it was created without a transaction while a SqlTransaction now exists, so it joins that
		/// transaction.
		/// </summary>
		private SqlCommand mLoadByGenreCodeCmd;
		private SqlCommand mInsertCmd;
		private SqlCommand mDeleteCmd;
		private SqlCommand mUpdateCmd;

		/// <summary>
		/// Loaded on the first GetCodeRule call and reused afterwards for code checks, grade and
		/// parent-code lookups.
		/// </summary>
		private CodeRule mCodeRule;

		private SqlCommand GetLoadCmd(){
			if ((mLoadCmd == null) || ((mLoadCmd.Transaction == null) && (Transaction.IsSqlTransactionExist))){
				mLoadCmd = Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;

				string sql = "select ";
				sql += cGenreCode_Field + ",";
				sql += cGenreName_Field + ",";
				sql += bEnd_Field + ",";
				sql += iSource_Field + ",";
				// The stamp column is converted through money to a string with style 2, so
				// ValidityData can compare stamps as text. The trailing comma is then stripped.
				sql += "CONVERT(nvarchar, CONVERT(money, "+tStamp_Field+"), 2) AS "+tStamp_Field+",";;
				sql = sql.Remove(sql.Length - 1, 1);
				sql += " from BG_Genre order by cGenreCode";

				mLoadCmd.CommandText = sql;
			}
			return mLoadCmd;
		}
		/// <summary>
		/// Uses the same column list as the full load, filtered by one code. The parameter value is
		/// reset on every call, so the reused command always queries the latest requested code.
		/// </summary>
		private SqlCommand GetLoadCmd(string genrecode){
			if ((mLoadByGenreCodeCmd == null) || ((mLoadByGenreCodeCmd.Transaction == null) && (Transaction.IsSqlTransactionExist))) {
				string sql = "select ";
				sql += cGenreCode_Field + ",";
				sql += cGenreName_Field + ",";
				sql += bEnd_Field + ",";
				sql += iSource_Field + ",";
				sql += "CONVERT(nvarchar, CONVERT(money, "+tStamp_Field+"), 2) AS "+tStamp_Field+",";;
				sql = sql.Remove(sql.Length - 1, 1);
				sql += " from BG_Genre where "+cGenreCode_Field+"=@"+cGenreCode_Field+" order by cGenreCode";

				mLoadByGenreCodeCmd = Transaction.NewCommand();
				mLoadByGenreCodeCmd.CommandType = CommandType.Text;
				mLoadByGenreCodeCmd.CommandText = sql;
				mLoadByGenreCodeCmd.Parameters.Add(cGenreCode_Parm, SqlDbType.NVarChar, 12);
			}
			mLoadByGenreCodeCmd.Parameters[cGenreCode_Parm].Value = genrecode;
			return mLoadByGenreCodeCmd;
		}
		private SqlCommand GetInsertCmd(){
			if ((mInsertCmd == null) || ((mInsertCmd.Transaction == null) && (Transaction.IsSqlTransactionExist))) {
				mInsertCmd = Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.StoredProcedure;
				
				string sql = "[BG_Genre_Insert]";
					
				mInsertCmd.CommandText = sql;
				mInsertCmd.Parameters.Add(cGenreCode_Parm, SqlDbType.NVarChar, 12);
				mInsertCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 12);
				mInsertCmd.Parameters.Add(cGenreName_Parm, SqlDbType.NVarChar, 60);
				mInsertCmd.Parameters.Add(iSource_Parm, SqlDbType.SmallInt);
				mInsertCmd.Parameters.Add(ErrInfo_Parm, SqlDbType.NVarChar, 50);
				mInsertCmd.Parameters[ErrInfo_Parm].Direction=ParameterDirection.Output;
			}
			return mInsertCmd;
		}
		private SqlCommand GetDeleteCmd(){
			if ((mDeleteCmd == null) || ((mDeleteCmd.Transaction == null) && (Transaction.IsSqlTransactionExist))) {
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.StoredProcedure;
				mDeleteCmd.CommandText = "[BG_Genre_Delete]";
				mDeleteCmd.Parameters.Add(cGenreCode_Parm, SqlDbType.NVarChar, 12);
				mDeleteCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 12);
				mDeleteCmd.Parameters.Add(ErrInfo_Parm, SqlDbType.NVarChar, 50);
				mDeleteCmd.Parameters[ErrInfo_Parm].Direction=ParameterDirection.Output;
			}

			return mDeleteCmd;
		}
		private SqlCommand GetUpdateCmd(){
			if ((mUpdateCmd == null) || ((mUpdateCmd.Transaction == null) && (Transaction.IsSqlTransactionExist))) {
				mUpdateCmd = Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.StoredProcedure;
				
				string sql = "[BG_Genre_Update]";
				mUpdateCmd.CommandText = sql;
				mUpdateCmd.Parameters.Add(cGenreCode_Parm, SqlDbType.NVarChar, 12);
				mUpdateCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 12);
				mUpdateCmd.Parameters.Add(cGenreName_Parm, SqlDbType.NVarChar, 60);
				mUpdateCmd.Parameters.Add(iSource_Parm, SqlDbType.SmallInt);
			}
			return mUpdateCmd;
		}
		private CodeRule GetCodeRule(){
			if (mCodeRule == null) mCodeRule = new CodeRuleAccess(GetLoginData(), Transaction).GetCodeRule("Genre");
			return mCodeRule;
		}

		public GenreAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans){
		}

		//实体对象的绑定
		private Genre BindGenre(SqlDataReader dr){
			// Columns are read by name, so any query passed here must return cGenreCode,
			// cGenreName, bEnd, iSource and the text form of tStamp.
			Genre obj			= new Genre();
			obj.GenreCode		= Convert.ToString(dr[cGenreCode_Field]);
			obj.GenreName		= Convert.ToString(dr[cGenreName_Field]);
			obj.End				= Convert.ToBoolean(dr[bEnd_Field]);
			obj.Source			= Convert.ToInt16(dr[iSource_Field]);
			obj.Stamp			= Convert.ToString(dr[tStamp_Field]);

			return obj;
		}
		/// <summary>
		/// Returns each stored genre whose code is a prefix of one of the given codes, the code
		/// itself included; for input "0102", the rows "01" and "0102" match. An empty input is
		/// returned as it is, without querying.
		/// </summary>
		public GenreCollection GetDownGenres(GenreCollection genres){
			if(genres.Count == 0) return genres;
			try{
				Transaction.Open();
				SqlCommand mCmd = Transaction.NewCommand();
					// distinct keeps a row matched by several input codes from appearing more than
					// once.
					string sql="select distinct ";
				sql += cGenreCode_Field + ",";
				sql += cGenreName_Field + ",";
				sql += bEnd_Field + ",";
				sql += iSource_Field + ",";
				sql += "CONVERT(nvarchar, CONVERT(money, "+tStamp_Field+"), 2) AS "+tStamp_Field+" ";;
				sql += " from BG_Genre where ";
				int i = 0;
				foreach(Genre genre in genres){
					// Each code gets its own numbered parameter (@cGenreCode0, @cGenreCode1 and so
					// on) and its own OR clause, and the last "or" is cut after the loop. A null
					// code is sent as an empty string.
					string parm = cGenreCode_Parm + i;
					sql +="("+parm+" like cGenreCode+'%') or";
					mCmd.Parameters.Add(parm, SqlDbType.NVarChar).Value = genre.GenreCode ?? "";
					i++;
				}
				sql=sql.Remove(sql.Length - 2, 2);
				sql+=" order by cGenreCode";
				
				mCmd.CommandText = sql;

				GenreCollection result = new GenreCollection();
				SqlDataReader dr = mCmd.ExecuteReader();
				while (dr.Read()){
					result.Add(BindGenre(dr));
				}
				dr.Close();
				return result;
			}finally{
				Transaction.Close();
			}
		}
		/// <summary>
		/// Returns the first matching row, or null when the code is not stored.
		/// </summary>
		public Genre GetGenre(string genrecode){
			Transaction.Open();
			try{
				SqlDataReader dr = GetLoadCmd(genrecode).ExecuteReader();
				if (dr.Read()){
					Genre obj = BindGenre(dr);
					dr.Close();
					return obj;
				}
				dr.Close();
				return null;
			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}
		/// <summary>
		/// Runs the same query as GetGenre but only reports whether a row exists.
		/// </summary>
		public bool Contains(string genrecode){
			Transaction.Open();
			try{
				SqlDataReader dr = GetLoadCmd(genrecode).ExecuteReader();
				if (dr.Read()){
					dr.Close();
					return true;
				}
				dr.Close();
				return false;
			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}
		public bool IsHasChild(string genrecode){
			Transaction.Open();
			try{
				SqlCommand mCmd = Transaction.NewCommand();
				// Counts descendants: rows whose code starts with the given code but is not equal
				// to it. For example, "01" counts "0101" but not "01" itself.
				mCmd.CommandText = "select count(*) iCount from BG_Genre where cGenreCode like @cGenreCode+'%' and cGenreCode <> @cGenreCode";
				mCmd.Parameters.Add(cGenreCode_Parm, SqlDbType.NVarChar, 12);
				mCmd.Parameters[cGenreCode_Parm].Value = genrecode;
				if( Convert.ToInt16(mCmd.ExecuteScalar()) > 0){
					return true;
				}
				return false;
			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}

		public GenreCollection GetGenres(){
			Transaction.Open();
			try{
				GenreCollection result = new GenreCollection();
				SqlDataReader dr = GetLoadCmd().ExecuteReader();
				while (dr.Read()){
					result.Add(BindGenre(dr));
				}
				dr.Close();
				return result;
			}catch(Exception ex){
				throw ex;
			}finally{
				Transaction.Close();
			}
		}
		/// <summary>
		/// Keeps only the genres whose bEnd flag is set, taken from the full code-ordered list.
		/// </summary>
		public GenreCollection GetLastGenres(){
			GenreCollection genres = GetGenres();
			GenreCollection result = new GenreCollection();
			foreach(Genre genre in genres){
				if(genre.End)
					result.Add(genre);
			}
			return result;
		}
		
		/// <summary>
		/// 将线上旧数据的集团预算类型改为自定义类型
		/// </summary>
		public void ConvertGroupGenresToCustom()
		{
			// Runs inside the caller's transaction and neither opens, commits nor closes it, so it
			// refuses to run when no SqlTransaction exists.
			if (!Transaction.IsSqlTransactionExist)
			{
				throw new AppException("ConvertGroupGenresToCustom needs SqlTransaction!", 0);
			}
			SqlCommand cmd = Transaction.NewCommand();
			cmd.CommandText = @"update BG_Genre set iSource=1 where iSource=0";
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Validates a batch before Update writes it; it either throws an AppException or returns
		/// true.
		/// </summary>
		private bool ValidityData(GenreCollection objs){
			GenreCollection genres = new GenreCollection();
			// A single-item batch loads only that genre; larger batches load all genres once and
			// look each code up in memory.
			if (objs.Count == 1){
				foreach(Genre obj in objs){
					Genre gObj = GetGenre(obj.GenreCode);
					if (gObj != null) genres.Add(gObj);
				}
			}else{
				genres = GetGenres();
			}

			foreach(Genre obj in objs){
				// An empty stamp marks a new genre, which must not exist yet.
				if (obj.Stamp.ToString() == ""){
					if (genres.Contains(obj.GenreCode)){
						throw new AppException("System.Err.Insert");
					}
				}else{
					if (genres.Contains(obj.GenreCode)){
						// A stamp that differs from the stored one means the row changed after it
						// was read, so the write is refused.
						if (obj.Stamp != genres[obj.GenreCode].Stamp){
							throw new AppException("System.Err.Update");
						}
					}else{
						// A stamped genre that is no longer stored is treated as new by clearing
						// its stamp, so Update inserts it.
						obj.Stamp = "";
					}
				}

				GetCodeRule().CheckCodeRule(obj.GenreCode);

				// Genres below the first grade need a parent, found either in the same batch or
				// already stored. A child sent together with its new parent in one batch therefore
				// passes.
				if (GetCodeRule().GetCodeGrade(obj.GenreCode)!=1){
					string tempStr = GetCodeRule().GetParentCode(obj.GenreCode);
					if (!objs.Contains(tempStr)){
						if (!Contains(tempStr)){
							throw new AppException("System.Err.NotParentCode");
						}
					}
				}
			}
			return true;
		}

		public void Update(GenreCollection objs){
			Transaction.Open();
			// Serializable isolation holds the reads made by ValidityData and the following writes
			// in one transaction.
			Transaction.Begin(IsolationLevel.Serializable);
			try{
				ValidityData(objs);
				foreach(Genre obj in objs){
					// The stamp, possibly cleared by ValidityData, decides between update and
					// insert.
					if (obj.Stamp != ""){
						GetUpdateCmd().Parameters[cGenreCode_Parm].Value = obj.GenreCode;
						GetUpdateCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(obj.GenreCode);
						GetUpdateCmd().Parameters[cGenreName_Parm].Value = obj.GenreName;
						GetUpdateCmd().Parameters[iSource_Parm].Value = obj.Source;

						int iAffects = GetUpdateCmd().ExecuteNonQuery();
						// Zero rows affected means the row is gone, which is reported with the
						// System.Err.Delete key.
						if (iAffects <= 0){
							throw new AppException("System.Err.Delete");
						}
					}else{

						GenreCollection used=new GenreCollection();
						// A genre cannot be added under a parent that FormAccess lists as already
						// used by a budget form.
						used=new FormAccess(GetLoginData(),Transaction).GetUsedGenres();
						
						if(used.Contains(GetCodeRule().GetParentCode(obj.GenreCode))){
							throw new Exception("已经被预算表引用的预算类型，不能扩展下级预算类型！");
						}
						
						GetInsertCmd().Parameters[cGenreCode_Parm].Value = obj.GenreCode;
						GetInsertCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(obj.GenreCode);
						GetInsertCmd().Parameters[cGenreName_Parm].Value = obj.GenreName;
						GetInsertCmd().Parameters[iSource_Parm].Value = obj.Source;
						GetInsertCmd().ExecuteNonQuery();
						// A non-null @errinfo from the insert procedure becomes the exception
						// message.
						if(GetInsertCmd().Parameters[ErrInfo_Parm].Value != DBNull.Value){
							throw new AppException(GetInsertCmd().Parameters[ErrInfo_Parm].Value.ToString());
						}
					}
				}

				Transaction.Commit();
			}catch(Exception ex){
				Transaction.RollBack();
				// After rollback, a message containing "lock" at a position above zero is replaced
				// by the Making.5555 key; any other exception is rethrown.
				if(ex.Message.IndexOf("lock") >0)throw new AppException("Making.5555");
				throw ex;
			}
			finally{
				Transaction.Close();
			}
		}

		public void Delete(string genrecode){
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try{
				// A genre with descendants cannot be deleted.
				if (IsHasChild(genrecode)){
					throw new AppException("System.Err.HasChild");
				}
				GetDeleteCmd().Parameters[cGenreCode_Parm].Value = genrecode;
				GetDeleteCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(genrecode);
				int iAffects = GetDeleteCmd().ExecuteNonQuery();
				// The procedure's error text is checked before the row count, so its message takes
				// precedence.
				if(GetDeleteCmd().Parameters[ErrInfo_Parm].Value != DBNull.Value){
					throw new AppException(GetDeleteCmd().Parameters[ErrInfo_Parm].Value.ToString());
				}
				if (iAffects <= 0){
					throw new AppException("System.Err.Delete");
				}
				Transaction.Commit();
			}catch(Exception ex){
				Transaction.RollBack();
				if(ex.Message.IndexOf("lock") >0)throw new AppException("Making.5555");
				throw ex;
			}finally{
				Transaction.Close();
			}
		}
	///<summary>
	///参照获得方法
	///</summary>
	/// <param name="cKey">查询关键字</param>
	/// <param name="condition">查询条件</param>
	/// <returns>符合条件的项目名称集合</returns>
	public ArrayList GetMatchedItems(string cKey,QueryCondition condition)
	{
		// cKey and condition do not filter anything; every genre is returned in code order.
		GenreCollection objs=GetGenres();
		ArrayList notes=new ArrayList();
		foreach(Genre item in objs)
		{
			notes.Add(item);
		}
		return notes;
	}


	/// <summary>
	/// 获得项目名称对象
	/// </summary>
	/// <param name="cKey">查询关键字</param>
	/// <param name="text">编码</param>
	/// <returns>编码-名称对象</returns>
	public CodeName GetCodeName(string cKey,string text)
	{
		// GetGenre returns null for an unknown code, which gives an empty CodeName.
		Genre obj=GetGenre(text);
		CodeName cn=new CodeName();
		if(obj!=null)
		{
			cn.Code=obj.GenreCode;
			cn.Name=obj.GenreName;
		}
		return cn;
	}
	}
}
