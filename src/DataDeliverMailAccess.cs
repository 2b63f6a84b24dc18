/*
 * Reads and writes rows of the BG_DataDeliverMail table, which holds mail server, port, user name
 * and password settings. Reads turn each row into a DataDeliverMail through BindDataDeliverMail.
 * Update first checks a collection against the stored rows by comparing stamp strings, then
 * inserts or updates every item inside one serializable transaction. Commands are cached in fields
 * and built from the shared Transaction wrapper, and each public method opens and closes that
 * wrapper itself.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.DataExchange;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Data access for mail delivery settings, built on AccessBase, which supplies the Transaction
	/// wrapper used by every method.
	/// </summary>
	public class DataDeliverMailAccess : AccessBase
	{
		private const string cID_Parm = "@cID";
		private const string cMailServer_Parm = "@cMailServer";
		private const string cPort_Parm = "@cPort";
		private const string cUserName_Parm = "@cUserName";
		private const string cPassWord_Parm = "@cPassWord";

		/// <summary>
		/// Column names read by BindDataDeliverMail; they must match the aliases in the select
		/// statements.
		/// </summary>
		private const string cID_Field = "cID";
		private const string cMailServer_Field = "cMailServer";
		private const string cPort_Field = "cPort";
		private const string cUserName_Field = "cUserName";
		private const string cPassWord_Field = "cPassWord";

		/// <summary>
		/// Alias given to the converted timestamp column in both select statements.
		/// </summary>
		private const string tStamp_Field = "tStamp";

		/// <summary>
		/// One cached command per statement, reused across calls so parameters are declared only
		/// once.
		/// </summary>
		private SqlCommand mLoadCmd;
		private SqlCommand mLoadByIDCmd;
		private SqlCommand mInsertCmd;
		private SqlCommand mDeleteCmd;
		private SqlCommand mUpdateCmd;


		private SqlCommand GetLoadCmd()
		{
			// Since && binds tighter than ||, the command is rebuilt when none exists yet, or when
			// a SQL transaction is now open but the cached command was created without one, so
			// that it takes part in that transaction.
			if ( mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist )
			{
				mLoadCmd = Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;

				string strSQL = "select ";
				strSQL += "cID,";
				strSQL += "cMailServer,";
				strSQL += "cPort,";
				strSQL += "cUserName,";
				strSQL += "cPassWord,";
				// The row timestamp is turned into text so ValidityData can compare it with the
				// Stamp string a caller sends back.
				strSQL += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
				// Remove drops the comma after the last column before the FROM clause is appended.
				strSQL = strSQL.Remove(strSQL.Length-1,1) + " from BG_DataDeliverMail order by cID";
				
				mLoadCmd.CommandText = strSQL;
			}
			return mLoadCmd;
		}

		private SqlCommand GetLoadCmd(string id)
		{
			if ( mLoadByIDCmd == null || mLoadByIDCmd.Transaction == null && Transaction.IsSqlTransactionExist )
			{
				string strSQL = "select ";
				strSQL += "cID,";
				strSQL += "cMailServer,";
				strSQL += "cPort,";
				strSQL += "cUserName,";
				strSQL += "cPassWord,";
				strSQL += "CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
				strSQL = strSQL.Remove(strSQL.Length-1,1) + " from BG_DataDeliverMail where cID=@cID order by cID";
				
				mLoadByIDCmd = Transaction.NewCommand();
				mLoadByIDCmd.CommandType = CommandType.Text;
				mLoadByIDCmd.CommandText = strSQL;

				// The parameter is declared only when the command is built; its value is set again
				// on every call below.
				mLoadByIDCmd.Parameters.Add(cID_Parm,SqlDbType.NVarChar,36);
			}
			
			mLoadByIDCmd.Parameters[cID_Parm].Value = id;
			return mLoadByIDCmd;
		}

		private SqlCommand GetInsertCmd()
		{
			if ( mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist )
			{
				mInsertCmd = Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;

				// The insert supplies no cID or tStamp, so those values are not taken from the
				// DataDeliverMail object.
				string strSQL = "insert into BG_DataDeliverMail(";
				strSQL += "cMailServer,";
				strSQL += "cPort,";
				strSQL += "cUserName,";
				strSQL += "cPassWord,";
				strSQL = strSQL.Remove(strSQL.Length-1,1) + ") values(";
				strSQL += "@cMailServer,";
				strSQL += "@cPort,";
				strSQL += "@cUserName,";
				strSQL += "@cPassWord,";
				strSQL = strSQL.Remove(strSQL.Length-1,1) + ")";

				mInsertCmd.CommandText = strSQL;

				mInsertCmd.Parameters.Add(cMailServer_Parm,SqlDbType.NVarChar,100);
				mInsertCmd.Parameters.Add(cPort_Parm,SqlDbType.Int);
				mInsertCmd.Parameters.Add(cUserName_Parm,SqlDbType.NVarChar,100);
				mInsertCmd.Parameters.Add(cPassWord_Parm,SqlDbType.NVarChar,100);
			}
			return mInsertCmd;
		}

		private SqlCommand GetDeleteCmd()
		{
			if ( mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist )
			{
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				mDeleteCmd.CommandText = "Delete from BG_DataDeliverMail where cID=@cID";

				mDeleteCmd.Parameters.Add(cID_Parm,SqlDbType.NVarChar,36);
			}
			return mDeleteCmd;
		}

		private SqlCommand GetUpdateCmd()
		{
			if ( mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist )
			{
				mUpdateCmd = Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;

				string strSQL = "UPdate BG_DataDeliverMail set ";
				strSQL += "cMailServer=@cMailServer,";
				strSQL += "cPort=@cPort,";
				strSQL += "cUserName=@cUserName,";
				strSQL += "cPassWord=@cPassWord,";
				// The update matches on cID only; the stamp check that guards against overwriting
				// newer data happens earlier, in ValidityData.
				strSQL = strSQL.Remove(strSQL.Length-1,1) + " where cID=@cID";

				mUpdateCmd.CommandText = strSQL;

				mUpdateCmd.Parameters.Add(cID_Parm,SqlDbType.NVarChar,36);
				mUpdateCmd.Parameters.Add(cMailServer_Parm,SqlDbType.NVarChar,100);
				mUpdateCmd.Parameters.Add(cPort_Parm,SqlDbType.Int);
				mUpdateCmd.Parameters.Add(cUserName_Parm,SqlDbType.NVarChar,100);
				mUpdateCmd.Parameters.Add(cPassWord_Parm,SqlDbType.NVarChar,100);
			}
			return mUpdateCmd;
		}

		/// <summary>
		/// 构造
		/// </summary>
		public DataDeliverMailAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
		{
		}

		/// <summary>
		/// The reader must already be on a row that holds all six columns; Port goes through
		/// Convert.ToInt32, while the other columns are read as strings.
		/// </summary>
		private DataDeliverMail BindDataDeliverMail(SqlDataReader dr)
		{
			DataDeliverMail obj = new DataDeliverMail();
			obj.ID = Convert.ToString(dr[cID_Field]);
			obj.MailServer = Convert.ToString(dr[cMailServer_Field]);
			obj.Port = Convert.ToInt32(dr[cPort_Field]);
			obj.UserName = Convert.ToString(dr[cUserName_Field]);
			obj.PassWord = Convert.ToString(dr[cPassWord_Field]);
			obj.Stamp = Convert.ToString(dr[tStamp_Field]);
			return obj;
		}
		public DataDeliverMail GetDataDeliverMail(string id)
		{
			Transaction.Open();

			try
			{
				// An empty id returns null without querying; the finally block still closes the
				// transaction opened above.
				if(id == "")
					return null;

				SqlDataReader dr = GetLoadCmd(id).ExecuteReader();
				if (dr.Read())
				{
					DataDeliverMail obj = BindDataDeliverMail(dr);
					dr.Close();
					return obj;
				}
				dr.Close();
				return null;
			}
			catch( Exception e)
			{
				throw e;
			}
			finally
			{  
				Transaction.Close();
			}		
		}

		/// <summary>
		/// Reuses the by-id select and reports whether it returns at least one row.
		/// </summary>
		public bool Contains(string id)
		{
			Transaction.Open();

			try
			{
				SqlDataReader dr = GetLoadCmd(id).ExecuteReader();
				if (dr.Read())
				{
					dr.Close();
					return true;
				}
				dr.Close();
				return false;
			}
			catch(AppException e)
			{
				throw e;
			}
			finally
			{  
				Transaction.Close();
			}
		}

		public DataDeliverMailCollection GetDataDeliverMails()
		{
			Transaction.Open();
			try
			{
				DataDeliverMailCollection objs = new DataDeliverMailCollection();
				SqlDataReader dr = GetLoadCmd().ExecuteReader();
				while (dr.Read())
				{  
					objs.Add(BindDataDeliverMail(dr));
				}
				dr.Close();
				return objs;
			}
			catch(AppException e)
			{
				throw e;
			}
			finally
			{  
				Transaction.Close();
			}
		}

		/// <summary>
		/// Throws AppException when an item conflicts with the stored data, otherwise returns true.
		/// For a single item it loads only that row by ID; for any other count it loads every row.
		/// </summary>
		private bool ValidityData(DataDeliverMailCollection objs)
		{
			DataDeliverMailCollection objsAll = new DataDeliverMailCollection();
			if(objs.Count == 1)
			{
				foreach(DataDeliverMail obj in objs)
				{
					DataDeliverMail objTemp = GetDataDeliverMail(obj.ID);
					if(objTemp!= null)
						objsAll.Add(objTemp);						
				}
			}
			else
				objsAll = GetDataDeliverMails();				

			foreach(DataDeliverMail obj in objs)
			{
				// An empty Stamp marks a new row, so an existing row with the same ID is an insert
				// conflict.
				if(obj.Stamp.ToString() == "")
				{   
					if(objsAll.Contains(obj.ID))
						throw new AppException("System.Err.Insert");
				}
				else
				{
					if(objsAll.Contains(obj.ID))
					{
						// A stamp that differs from the stored one means the row changed since it
						// was read. For example, a sent Stamp of "A" against a stored "B" throws
						// System.Err.Update.
						if(obj.Stamp != objsAll[obj.ID].Stamp)
							throw new AppException("System.Err.Update");
					}
					else
						obj.Stamp = "";
				}
			}
			return true;
		}

		public void Update(DataDeliverMailCollection objs)
		{	
			Transaction.Open();
			// All validation reads and writes run in one serializable transaction, so the stamps
			// checked cannot change before the writes.
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				try
				{
					ValidityData(objs);

					foreach(DataDeliverMail obj in objs)
					{
						// This relies on ValidityData having cleared the Stamp of rows that
						// vanished, so those rows go to the insert branch.
						if(obj.Stamp != "")
						{
							// Each GetUpdateCmd call returns the same cached command once it has
							// been built, so these assignments all fill one command.
							GetUpdateCmd().Parameters[cID_Parm].Value = obj.ID;	
							GetUpdateCmd().Parameters[cMailServer_Parm].Value = obj.MailServer;			
							GetUpdateCmd().Parameters[cPort_Parm].Value = obj.Port;			
							GetUpdateCmd().Parameters[cUserName_Parm].Value = obj.UserName;			
							GetUpdateCmd().Parameters[cPassWord_Parm].Value = obj.PassWord;			
										
							GetUpdateCmd().ExecuteNonQuery();
						}
						else
						{
							
							GetInsertCmd().Parameters[cMailServer_Parm].Value = obj.MailServer;			
							GetInsertCmd().Parameters[cPort_Parm].Value = obj.Port;			
							GetInsertCmd().Parameters[cUserName_Parm].Value = obj.UserName;			
							GetInsertCmd().Parameters[cPassWord_Parm].Value = obj.PassWord;			
										
							GetInsertCmd().ExecuteNonQuery();
						}
					}
					// The commit happens only after every item is written; any exception rolls
					// back the whole batch and is rethrown.
					Transaction.Commit();
				}
				catch(Exception e)
				{
					Transaction.RollBack();
					throw e;
				}
			}
			finally
			{
				Transaction.Close();
			}
		}

		public void Delete(string id)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				try
				{					
					GetDeleteCmd().Parameters[cID_Parm].Value = id;
					// If no row has this cID, zero rows are affected and System.Err.Delete is
					// thrown, which triggers the rollback.
					if ( GetDeleteCmd().ExecuteNonQuery() <= 0 ) 
						throw new AppException("System.Err.Delete");
					Transaction.Commit();
				}
				catch(AppException e)
				{
					Transaction.RollBack();
					throw e;
				}
			}
			finally
			{
				Transaction.Close();
			}
		}
	}
}
