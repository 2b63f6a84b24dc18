/*
 * Reads and writes rows of the BG_SynExpr table and maps them to SynExpr objects; each row holds a
 * cExpr text for a cSynCode at a column and row. Each command is built once and cached in a field.
 * It is rebuilt only when it was made without a transaction and the wrapper now holds one. Readers
 * open and close the shared Transaction around one query. Update and Delete also begin a
 * serializable transaction, commit when all steps succeed and roll back on any exception. Update
 * first runs ValidityData, which compares each item's Stamp with the stored one and so decides
 * whether that item is inserted or updated.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Data access object for SynExpr
	/// </summary>
	public class SynExprAccess: AccessBase
	{
		//SynExpr表字段名称
		private const string cID_Parm = "@cID";
		private const string cSynCode_Parm = "@cSynCode";
		private const string iCol_Parm = "@iCol";
		private const string iRow_Parm = "@iRow";
		private const string cExpr_Parm = "@cExpr";
		//SynExpr表字段属性对应列名称
		private const string cID_Field = "cID";
		private const string cSynCode_Field = "cSynCode";
		private const string iCol_Field = "iCol";
		private const string iRow_Field = "iRow";
		private const string cExpr_Field = "cExpr";

		/// <summary>
		/// tStamp is read only, through the alias the select queries give it; no write command sets
		/// it.
		/// </summary>
		private const string tStamp_Field = "tStamp";

		/// <summary>
		/// Cached commands, one per query shape; the Get...Cmd methods create them on demand and
		/// hand them out again on later calls.
		/// </summary>
		private SqlCommand mLoadCmd;
		private SqlCommand mLoadBySynCodeCmd;
		private SqlCommand mLoadByIDCmd;
		private SqlCommand mInsertCmd;
		private SqlCommand mDeleteCmd;
		private SqlCommand mUpdateCmd;

		private SqlCommand GetLoadCmd()
		{
			// Because && binds tighter than ||, the command is rebuilt when none exists yet, or
			// when it has no transaction while the wrapper now holds one; otherwise the cached one
			// is reused as it is.
			if(this.mLoadCmd==null || this.mLoadCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				mLoadCmd=Transaction.NewCommand();
				mLoadCmd.CommandType=CommandType.Text;
				string queryString = "select ";
				queryString += "cID,";
				queryString += "cSynCode,";
				queryString += "iCol,";
				queryString += "iRow,";
				queryString += "cExpr,";
				// tStamp is converted to money and then to text with style 2, so BindSynExpr gets
				// it as a plain string and ValidityData compares it by string equality.
				queryString += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				// Drops the comma left after the last column, so '...AS tStamp,' becomes '...AS
				// tStamp' before ' from BG_SynExpr' is appended.
				queryString = queryString.Remove(queryString.Length-1,1)+ " from BG_SynExpr order by cSynCode";
				this.mLoadCmd.CommandText=queryString;
			}
			return mLoadCmd;
		}
		private SqlCommand GetLoadCmd(string syncode)
		{
			if( this.mLoadBySynCodeCmd == null || this.mLoadBySynCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				string queryString = "select ";
				queryString += "cID,";
				queryString += "cSynCode,";
				queryString += "iCol,";
				queryString += "iRow,";
				queryString += "cExpr,";
				queryString += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				queryString = queryString.Remove(queryString.Length-1,1)+ " from BG_SynExpr " +
					"where cSynCode=@cSynCode order by cSynCode";
				mLoadBySynCodeCmd = Transaction.NewCommand();

				mLoadBySynCodeCmd.CommandType = CommandType.Text;
				mLoadBySynCodeCmd.CommandText = queryString;
				mLoadBySynCodeCmd.Parameters.Add(cSynCode_Parm,SqlDbType.NVarChar,20);
			}
			// The value is set on every call, including reuse of a cached command, so each query
			// filters by the syncode passed this time.
			mLoadBySynCodeCmd.Parameters[cSynCode_Parm].Value = syncode;
			return this.mLoadBySynCodeCmd;
		}

		private SqlCommand GetLoadCmdID(string ID)
		{
			if( this.mLoadByIDCmd == null || this.mLoadByIDCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				string queryString = "select ";
				queryString += "cID,";
				queryString += "cSynCode,";
				queryString += "iCol,";
				queryString += "iRow,";
				queryString += "cExpr,";
				queryString += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
				queryString = queryString.Remove(queryString.Length-1,1)+ " from BG_SynExpr " +
					"where cast(cID as nvarchar(36))=@cID order by cID";
				this.mLoadByIDCmd = Transaction.NewCommand();
				this.mLoadByIDCmd.CommandType = CommandType.Text;
				this.mLoadByIDCmd.CommandText = queryString;
				this.mLoadByIDCmd.Parameters.Add(cID_Parm,SqlDbType.NVarChar,36);
			}
			this.mLoadByIDCmd.Parameters[cID_Parm].Value = ID;
			return this.mLoadByIDCmd;
		}

		private SqlCommand GetInsertCmd()
		{
			if( this.mInsertCmd == null || this.mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mInsertCmd = Transaction.NewCommand();				

				mInsertCmd.CommandType = CommandType.Text;
				// cID is left out of the column list, so an insert never writes the caller's
				// obj.ID.
				string queryString = "insert into BG_SynExpr(";
				queryString += "cSynCode,";
				queryString += "iCol,";
				queryString += "iRow,";
				queryString += "cExpr,";
				queryString = queryString.Remove(queryString.Length-1,1)+ ") values(";
				queryString += "@cSynCode,";
				queryString += "@iCol,";
				queryString += "@iRow,";
				queryString += "@cExpr,";
				queryString = queryString.Remove(queryString.Length-1,1)+ ")";
				this.mInsertCmd.CommandText = queryString;
				this.mInsertCmd.Parameters.Add(cSynCode_Parm,SqlDbType.NVarChar,20);
				this.mInsertCmd.Parameters.Add(iCol_Parm,SqlDbType.Int);
				this.mInsertCmd.Parameters.Add(iRow_Parm,SqlDbType.Int);
				this.mInsertCmd.Parameters.Add(cExpr_Parm,SqlDbType.NVarChar,3000);
			}
			return this.mInsertCmd;
		}

		private SqlCommand GetDeleteCmd()
		{
			if( this.mDeleteCmd == null || this.mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
			{
				mDeleteCmd = Transaction.NewCommand();				

				mDeleteCmd.CommandType = CommandType.Text;
				// Removes every row with the given cSynCode in one statement, not a single
				// expression.
				string queryString = "Delete from BG_SynExpr where cSynCode=@cSynCode";
				this.mDeleteCmd.CommandText = queryString;				
				this.mDeleteCmd.Parameters.Add(cSynCode_Parm,SqlDbType.NVarChar,20);
			}
			return this.mDeleteCmd;
		}

		
		private SqlCommand GetUpdateCmd()
		{
			if( this.mUpdateCmd==null || this.mUpdateCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				mUpdateCmd = Transaction.NewCommand();				

				mUpdateCmd.CommandType = CommandType.Text;
				string queryString = "UPdate BG_SynExpr set ";
				queryString += "cSynCode=@cSynCode,";
				queryString += "iCol=@iCol,";
				queryString += "iRow=@iRow,";
				queryString += "cExpr=@cExpr,";
				// Rows are matched by cID alone; the stamp comparison takes place in ValidityData
				// before this command runs, not in the where clause.
				queryString = queryString.Remove(queryString.Length-1,1)+ " where cID=@cID";
				this.mUpdateCmd.CommandText = queryString;
				// UniqueIdentifier, so Update sets obj.ID as a Guid. An ID that is no GUID's
				// text throws there and the whole batch rolls back.
				this.mUpdateCmd.Parameters.Add(cID_Parm,SqlDbType.UniqueIdentifier,16);
				this.mUpdateCmd.Parameters.Add(cSynCode_Parm,SqlDbType.NVarChar,20);
				this.mUpdateCmd.Parameters.Add(iCol_Parm,SqlDbType.Int);
				this.mUpdateCmd.Parameters.Add(iRow_Parm,SqlDbType.Int);
				this.mUpdateCmd.Parameters.Add(cExpr_Parm,SqlDbType.NVarChar,3000);
			}
			return this.mUpdateCmd;
		}
		/// <summary>Construct with login information and transaction</summary>
		/// <param name="objLogin"> login information</param>
		/// <param name="objTrans">transaction wrapper</param>
		public SynExprAccess(LoginData objLogin, TransactionWrapper objTrans): base(objLogin,objTrans)
		{
		}
		/// <summary>Bind synexpr</summary>
		/// <param name="dr">reader for synexpr</param>
		/// <returns>synexpr with attributes filled</returns>
		private SynExpr BindSynExpr(SqlDataReader dr)
		{
			SynExpr obj = new SynExpr();
			// Text fields pass through Convert.ToString, so a database null becomes an empty
			// string rather than null.
			obj.ID = Convert.ToString(dr[cID_Field]);
			obj.SynCode = Convert.ToString(dr[cSynCode_Field]);
			obj.Col = Convert.ToInt32(dr[iCol_Field]);
			obj.Row = Convert.ToInt32(dr[iRow_Field]);
			obj.Expr = Convert.ToString(dr[cExpr_Field]);
			obj.Stamp = Convert.ToString(dr[tStamp_Field]);
			return obj;
		}

		/// <summary>Get synexpr by id </summary>
		/// <returns>synexpr</returns>
		public SynExpr GetSynExpr(string ID)
		{
			Transaction.Open();
			try
			{
				// Only the first row is read; an ID with no row gives null rather than an
				// exception.
				SqlDataReader dr = GetLoadCmdID(ID).ExecuteReader();
				if(dr.Read())
				{
					SynExpr synExpr = BindSynExpr(dr);
					dr.Close();
					return synExpr;
				}
				dr.Close();
				return null;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				// Runs on every path, including the early return after a row is found.
				Transaction.Close();
			}
		}

		/// <summary>
		/// Runs the same by-ID query as GetSynExpr but only tests whether a row comes back, without
		/// binding it.
		/// </summary>
		public bool Contains(string ID)
		{
			Transaction.Open();
			try
			{
				SqlDataReader dr = GetLoadCmdID(ID).ExecuteReader();
				if(dr.Read())
				{
					dr.Close();
					return true;
				}
				dr.Close();
				return false;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>Get synexpr collection</summary>
		/// <returns>synexpr collection</returns>
		public SynExprCollection GetSynExprs()
		{
			Transaction.Open();
			try
			{
				// An empty table gives an empty collection, not null.
				SynExprCollection col = new SynExprCollection();
				SqlDataReader dr=GetLoadCmd().ExecuteReader();
				while(dr.Read())
				{
					col.Add(BindSynExpr(dr));
				}
				dr.Close();
				return col;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
		/// <summary>Get synexpr collection</summary>
		/// <returns>synexpr collection</returns>
		public SynExprCollection GetSynExprs(string syncode)
		{
			Transaction.Open();
			try
			{
				SynExprCollection col = new SynExprCollection();
				// Rows come back ordered by cSynCode only, so the order among rows of one syncode
				// is not set by the query.
				SqlDataReader dr=GetLoadCmd(syncode).ExecuteReader();
				while(dr.Read())
				{
					col.Add(BindSynExpr(dr));
				}
				dr.Close();
				return col;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
        /// <summary>验证公式集合是否合法：时间戳为空时为增加，否则为编辑，时间戳与库中不一致时报错</summary>
        /// <param name="objs">synexpr 集合</param>
        /// <returns>合法时返回 true</returns>
		private bool ValidityData(SynExprCollection objs)
		{
			// col gathers the stored rows to compare against: with exactly one item only that row
			// is fetched by ID, otherwise the whole table is loaded.
			SynExprCollection col = new SynExprCollection();
			if(objs.Count==1)
			{
				foreach(SynExpr obj in objs)
				{
					// GetSynExpr makes its own Open and Close calls here, inside the Open that
					// Update has already made.
					SynExpr old = GetSynExpr(obj.ID);
					if(old!=null)
					col.Add(old);
				}
			}
			else
			{
				col = GetSynExprs();
			}
			foreach(SynExpr obj in objs)
			{
				// An empty stamp marks a new item; if col already holds an entry for its ID,
				// System.Err.Insert is thrown and Update rolls back the whole batch.
				if (obj.Stamp.ToString() == "")
				{
					if (col.Contains(obj.ID))
					{
						throw new AppException("System.Err.Insert");
					}
					
				}
				else
				{
					if (col.Contains(obj.ID))
					{
						// A stamp that differs from the stored one means the row was saved again
						// after this copy was read, so System.Err.Update is thrown.
						if (obj.Stamp != col[obj.ID].Stamp)
						{
							throw new AppException("System.Err.Update");
						}
					}
					else
					{
						// A stamped item with no stored row is turned into an insert by clearing
						// its Stamp, which Update reads next.
						obj.Stamp="";
					}

				}
			}

			// Failures surface only as exceptions; a normal return is always true.
			return true;
		}
		/// <summary>Update synexpr collection</summary>
		/// <param name="objs">synexpr collection</param>
		public void Update(SynExprCollection objs)
		{
			Transaction.Open();         
			// Begin must follow Open; validation and every write run after it, so an exception
			// from any of them rolls back all items of the batch.
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				ValidityData(objs);
				foreach(SynExpr obj in objs)
				{
					// A non-empty Stamp, which ValidityData may have cleared, chooses update; an
					// empty one chooses insert.
					if (obj.Stamp != "")
					{
						// Each GetUpdateCmd call here yields the cached command, so all five
						// values are set on one command before it executes.
						GetUpdateCmd().Parameters[cID_Parm].Value=new Guid(obj.ID);						
						GetUpdateCmd().Parameters[cSynCode_Parm].Value=obj.SynCode;
						GetUpdateCmd().Parameters[iCol_Parm].Value=obj.Col;
						GetUpdateCmd().Parameters[iRow_Parm].Value=obj.Row;
						GetUpdateCmd().Parameters[cExpr_Parm].Value=obj.Expr;
						GetUpdateCmd().ExecuteNonQuery();
					}
						//当戳为空时
					else
					{
						// As with the update, every value goes onto the one cached insert command;
						// cID is not bound.
						GetInsertCmd().Parameters[cSynCode_Parm].Value=obj.SynCode;
						GetInsertCmd().Parameters[iCol_Parm].Value=obj.Col;
						GetInsertCmd().Parameters[iRow_Parm].Value=obj.Row;
						GetInsertCmd().Parameters[cExpr_Parm].Value=obj.Expr;
						GetInsertCmd().ExecuteNonQuery();
					}

				}
				Transaction.Commit();
			}
			catch(Exception e)
			{
				Transaction.RollBack();
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}

		public void Delete(string syncode)
		{
			Transaction.Open();         
			// Deleting all expressions of a syncode runs in its own serializable transaction; no
			// matching rows still commits.
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				GetDeleteCmd().Parameters[cSynCode_Parm].Value=syncode;
				GetDeleteCmd().ExecuteNonQuery();
				Transaction.Commit();
			}
			catch(Exception e)
			{
				Transaction.RollBack();
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
	}
}
