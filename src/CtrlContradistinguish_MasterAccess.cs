/*
 * Reads and writes rows of BG_CtrlContradistinguish_Master, which pair a control archive key with
 * a budget archive key for each account. SQL commands are built lazily, cached in fields and
 * reused. A cached command is rebuilt when the wrapper has an open SQL transaction but the command
 * was created without one. Update first validates concurrency stamps and budget key uniqueness,
 * then inserts or updates rows inside one serializable transaction. Delete first refuses rows
 * whose budget archive a control rule still references. IsArchiveItemsUsed stores its message in
 * ShareString, and GetErrorMessage returns that message, so the two are called in that order.
 */
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.Access
{
public class CtrlContradistinguish_MasterAccess: AccessBase, ICaliberArchiveUsed
{
		private const string cID_Parm="@cID";
		private const string cAccountID_Parm="@cAccountID";
		private const string cCtrlArchiveKey_Parm="@cCtrlArchiveKey";
		private const string cBudgetArchiveKey_Parm="@cBudgetArchiveKey";

		private const string cID_Field="cID";
		private const string cAccountID_Field="cAccountID";
		private const string cCtrlArchiveKey_Field="cCtrlArchiveKey";
		private const string cBudgetArchiveKey_Field="cBudgetArchiveKey";

		private const string tStamp_Field="tStamp";

		/// <summary>
		/// This field caches the select-by-account command. The rebuild test re-creates it whenever
		/// a SQL transaction now exists but the cached command has none.
		/// </summary>
		private System.Data.SqlClient.SqlCommand mLoadCmd;
		private System.Data.SqlClient.SqlCommand GetLoadCmd(string cAccountID)		{
			if(mLoadCmd == null || (mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
				mLoadCmd = Transaction.NewCommand();
				mLoadCmd.CommandType=System.Data.CommandType.Text;
				string sql="select "; 
				sql+="cID,"; 
				sql+="cAccountID,"; 
				sql+="cCtrlArchiveKey,"; 
				sql+="cBudgetArchiveKey,"; 
				// tStamp is read as text through a money conversion with style 2. The resulting
				// string is what ValidityData compares for concurrency checks.
				sql+="CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,"; 
				// Each column is appended with a trailing comma, and this Remove drops the last
				// one so "...AS tStamp," ends before " from".
				sql=sql.Remove(sql.Length-1,1)+" from BG_CtrlContradistinguish_Master where cAccountID=@cAccountID order by cCtrlArchiveKey";
				mLoadCmd.CommandText=sql;
				mLoadCmd.Parameters.Add(cAccountID_Parm,SqlDbType.NVarChar,36); 
			}
			mLoadCmd.Parameters[cAccountID_Parm].Value=cAccountID;
			return mLoadCmd;
		}

		private System.Data.SqlClient.SqlCommand mLoadByCtrlArchiveKeyCmd;
		private System.Data.SqlClient.SqlCommand GetLoadCmd(string cAccountID,string ctrlarchivekey)
		{
			if(mLoadByCtrlArchiveKeyCmd == null||(mLoadByCtrlArchiveKeyCmd.Transaction == null && Transaction.IsSqlTransactionExist)) 
			{
				string sql="select ";
				sql+="cID,"; 
				sql+="cAccountID,"; 
				sql+="cCtrlArchiveKey,"; 
				sql+="cBudgetArchiveKey,"; 
				sql+="CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,"; 
				sql=sql.Remove(sql.Length-1,1)+" from BG_CtrlContradistinguish_Master where cAccountID=@cAccountID and cCtrlArchiveKey=@cCtrlArchiveKey order by cCtrlArchiveKey";
				mLoadByCtrlArchiveKeyCmd=Transaction.NewCommand();
				mLoadByCtrlArchiveKeyCmd.CommandType=System.Data.CommandType.Text;
				mLoadByCtrlArchiveKeyCmd.CommandText=sql;
				mLoadByCtrlArchiveKeyCmd.Parameters.Add(cAccountID_Parm,SqlDbType.NVarChar,36); 
				mLoadByCtrlArchiveKeyCmd.Parameters.Add(cCtrlArchiveKey_Parm,SqlDbType.NVarChar,20); 
			}
			mLoadByCtrlArchiveKeyCmd.Parameters[cAccountID_Parm].Value=cAccountID;
			mLoadByCtrlArchiveKeyCmd.Parameters[cCtrlArchiveKey_Parm].Value=ctrlarchivekey;
			return mLoadByCtrlArchiveKeyCmd;
		}

		/// <summary>
		/// This variant finds rows that use the same budget archive key under a different control
		/// archive key. ValidityDataBudget uses it to keep each budget archive paired with only one
		/// control archive.
		/// </summary>
		private System.Data.SqlClient.SqlCommand mLoadByCtrlArchiveKeyCmdBudget;
		private System.Data.SqlClient.SqlCommand GetLoadCmdBudget(string cAccountID,string ctrlarchivekey,string budgetArchiveKey)
		{
			if(mLoadByCtrlArchiveKeyCmdBudget == null||(mLoadByCtrlArchiveKeyCmdBudget.Transaction == null && Transaction.IsSqlTransactionExist)) 
			{
				string sql="select ";
				sql+="cID,"; 
				sql+="cAccountID,"; 
				sql+="cCtrlArchiveKey,"; 
				sql+="cBudgetArchiveKey,"; 
				sql+="CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,"; 
				sql=sql.Remove(sql.Length-1,1)+" from BG_CtrlContradistinguish_Master where cAccountID=@cAccountID and cBudgetArchiveKey=@cBudgetArchiveKey and cCtrlArchiveKey <>@cCtrlArchiveKey  order by cBudgetArchiveKey";
				mLoadByCtrlArchiveKeyCmdBudget=Transaction.NewCommand();
				mLoadByCtrlArchiveKeyCmdBudget.CommandType=System.Data.CommandType.Text;
				mLoadByCtrlArchiveKeyCmdBudget.CommandText=sql;
				mLoadByCtrlArchiveKeyCmdBudget.Parameters.Add(cAccountID_Parm,SqlDbType.NVarChar,36); 
				mLoadByCtrlArchiveKeyCmdBudget.Parameters.Add(cCtrlArchiveKey_Parm,SqlDbType.NVarChar,20); 
				mLoadByCtrlArchiveKeyCmdBudget.Parameters.Add(cBudgetArchiveKey_Parm,SqlDbType.NVarChar,20); 
			}
			mLoadByCtrlArchiveKeyCmdBudget.Parameters[cAccountID_Parm].Value=cAccountID;
			mLoadByCtrlArchiveKeyCmdBudget.Parameters[cCtrlArchiveKey_Parm].Value=ctrlarchivekey;
			mLoadByCtrlArchiveKeyCmdBudget.Parameters[cBudgetArchiveKey_Parm].Value=budgetArchiveKey;
			return mLoadByCtrlArchiveKeyCmdBudget;
		}

		private System.Data.SqlClient.SqlCommand mInsertCmd;
		private System.Data.SqlClient.SqlCommand GetInsertCmd()
		{
			// Parameters are declared here but given no values. Update assigns them before each
			// execution.
			if(mInsertCmd == null || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
				mInsertCmd=Transaction.NewCommand();
				mInsertCmd.CommandType=System.Data.CommandType.Text;
				string sql="insert into BG_CtrlContradistinguish_Master("; 
				sql+="cAccountID,"; 
				sql+="cCtrlArchiveKey,"; 
				sql+="cBudgetArchiveKey,"; 
				sql=sql.Remove(sql.Length-1,1)+") values("; 
				sql+="@cAccountID,"; 
				sql+="@cCtrlArchiveKey,"; 
				sql+="@cBudgetArchiveKey,"; 
				sql=sql.Remove(sql.Length-1,1)+")";
				mInsertCmd.CommandText=sql;
				mInsertCmd.Parameters.Add(cAccountID_Parm,SqlDbType.NVarChar,36); 
				mInsertCmd.Parameters.Add(cCtrlArchiveKey_Parm,SqlDbType.NVarChar,20); 
				mInsertCmd.Parameters.Add(cBudgetArchiveKey_Parm,SqlDbType.NVarChar,20); 
			};	return mInsertCmd;
		}

		private System.Data.SqlClient.SqlCommand mDeleteCmd;
		private System.Data.SqlClient.SqlCommand GetDeleteCmd()
		{
			if(mDeleteCmd == null || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType=System.Data.CommandType.Text;
				// Only the parameter shapes are set here. Delete fills in the account and control
				// key values on each call.
				mDeleteCmd.CommandText="Delete from BG_CtrlContradistinguish_Master where cAccountID=@cAccountID and cCtrlArchiveKey=@cCtrlArchiveKey";
				mDeleteCmd.Parameters.Add(cCtrlArchiveKey_Parm,SqlDbType.NVarChar,20); 
				mDeleteCmd.Parameters.Add(cAccountID_Parm,SqlDbType.NVarChar,36); 

			}
			return mDeleteCmd;
		}

		private System.Data.SqlClient.SqlCommand mUpdateCmd;
		private System.Data.SqlClient.SqlCommand GetUpdateCmd()
		{
			if(mUpdateCmd== null || (mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{ mUpdateCmd=Transaction.NewCommand();
				mUpdateCmd.CommandType=System.Data.CommandType.Text;
				string sql="UPdate BG_CtrlContradistinguish_Master set "; 
				sql+="cBudgetArchiveKey=@cBudgetArchiveKey,"; 
				sql=sql.Remove(sql.Length-1,1)+" where cAccountID=@cAccountID and cCtrlArchiveKey=@cCtrlArchiveKey";
				mUpdateCmd.CommandText=sql;
				mUpdateCmd.Parameters.Add(cAccountID_Parm,SqlDbType.NVarChar,36); 
				mUpdateCmd.Parameters.Add(cCtrlArchiveKey_Parm,SqlDbType.NVarChar,20); 
				mUpdateCmd.Parameters.Add(cBudgetArchiveKey_Parm,SqlDbType.NVarChar,20); 
			};	return mUpdateCmd;
		}

		public CtrlContradistinguish_MasterAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans){}
		/// <summary>
		/// Each column is converted with Convert.ToString, so the ID, keys and stamp are all held
		/// as strings.
		/// </summary>
		private CtrlContradistinguish_Master BindCtrlContradistinguish_Master(SqlDataReader dr)
		{
			CtrlContradistinguish_Master obj=new CtrlContradistinguish_Master();
			obj.ID=Convert.ToString(dr[cID_Field]);
			obj.AccountID=Convert.ToString(dr[cAccountID_Field]);
			obj.CtrlArchiveKey=Convert.ToString(dr[cCtrlArchiveKey_Field]);
			obj.BudgetArchiveKey=Convert.ToString(dr[cBudgetArchiveKey_Field]);
			obj.Stamp=Convert.ToString(dr[tStamp_Field]);
			return obj;
		}

		public CtrlContradistinguish_Master GetCtrlContradistinguish_Master(string cAccountID,string ctrlarchivekey)
		{
			// Each read opens the transaction wrapper and closes it in finally, and closes the
			// reader on both branches before returning.
			Transaction.Open();
			try{
				SqlDataReader dr=GetLoadCmd(cAccountID,ctrlarchivekey).ExecuteReader();
				if(dr.Read())
				{
					CtrlContradistinguish_Master obj=BindCtrlContradistinguish_Master(dr);
					dr.Close();
					return obj;		
				}
				else		
				{
					dr.Close();
					return null;
				}		
			}		
			catch(Exception ex)		
			{		
				throw ex;		
			}		
			finally		
			{		
				Transaction.Close();		
			}		
		}
		public CtrlContradistinguish_Master GetCtrlContradistinguish_MasterBudget(string cAccountID,string ctrlarchivekey,string budgetArchiveKey)
		{
			Transaction.Open();
			try{
				SqlDataReader dr=GetLoadCmdBudget(cAccountID,ctrlarchivekey,budgetArchiveKey).ExecuteReader();
				if(dr.Read())
				{
					CtrlContradistinguish_Master obj=BindCtrlContradistinguish_Master(dr);
					dr.Close();
					return obj;		
				}
				else		
				{
					dr.Close();
					return null;
				}		
			}		
			catch(Exception ex)		
			{		
				throw ex;		
			}		
			finally		
			{		
				Transaction.Close();		
			}		
		}
		/// <summary>
		/// This reuses the single-row lookup and only reports whether a row came back.
		/// </summary>
		public bool Contains(string cAccountID,string ctrlarchivekey)
		{
			Transaction.Open();
			try{
				SqlDataReader dr=GetLoadCmd(cAccountID,ctrlarchivekey).ExecuteReader();
				if(dr.Read())
				{
					dr.Close();
					return true;		
				}
				else		
				{
					dr.Close();
					return false;		
				}		
			}		
			catch(Exception ex)		
			{		
				throw ex;		
			}		
			finally		
			{		
				Transaction.Close();		
			}		
		}

		public CtrlContradistinguish_MasterCollection GetCtrlContradistinguish_Masters(string cAccountID)
		{
			Transaction.Open();		
			try{		
				CtrlContradistinguish_MasterCollection objs= new CtrlContradistinguish_MasterCollection();
				SqlDataReader dr=GetLoadCmd(cAccountID).ExecuteReader();		
				while(dr.Read())		
				{		
					objs.Add(BindCtrlContradistinguish_Master(dr));		
				}		
				dr.Close();		
				return objs;
			}		
			catch(Exception ex)		
			{		
				throw ex;		
			}		
			finally		
			{		
				Transaction.Close();		
			}		
		}		

		/// <summary>
		/// This check runs before any write. It raises an error when a new row already exists or
		/// when an existing row's stamp has changed since it was read.
		/// </summary>
		private bool ValidityData(CtrlContradistinguish_MasterCollection objs)
		{
			CtrlContradistinguish_MasterCollection ColCtrl= new CtrlContradistinguish_MasterCollection();
			// With one object only that row is fetched. Otherwise every row for the first object's
			// account is fetched, so all objects are looked up under that one account.
			if(objs.Count==1)
			{
				foreach(CtrlContradistinguish_Master CtrCont in objs)
				{
					CtrlContradistinguish_Master tempCont=GetCtrlContradistinguish_Master(CtrCont.AccountID,CtrCont.CtrlArchiveKey);
					if(tempCont!=null) ColCtrl.Add(tempCont);				
				}
			}
			else
			{
				ColCtrl=GetCtrlContradistinguish_Masters(((CtrlContradistinguish_Master)objs.Values[0]).AccountID);
			}
			foreach(CtrlContradistinguish_Master obj in objs)
			{
				// An empty stamp marks a new row, so finding the key AccountID#CtrlArchiveKey
				// already stored means a duplicate insert.
				if(obj.Stamp.ToString()=="")
				{
					if(ColCtrl.Contains(obj.AccountID+"#"+obj.CtrlArchiveKey))
					{
						throw new AppException("System.Err.Insert");
					}}
				else
				{
					if(ColCtrl.Contains(obj.AccountID+"#"+obj.CtrlArchiveKey))
					{
						// A stamp that differs from the stored one means the row changed after it
						// was read, and this throws System.Err.Update.
						if(obj.Stamp!=ColCtrl[obj.AccountID+"#"+obj.CtrlArchiveKey].Stamp)
						{
							throw new AppException("System.Err.Update");
						}
					}
					else
					{
						// A stamped row that no longer exists has its stamp cleared here, which
						// makes Update insert it instead of updating it.
						obj.Stamp="";
					}

				}
			}
			return true;
		}
			/// <summary>
			/// This rejects a budget archive key that is paired with more than one control archive
			/// key, whether inside the batch or against stored rows.
			/// </summary>
			private bool ValidityDataBudget(CtrlContradistinguish_MasterCollection objs)
			{
				CtrlContradistinguish_MasterCollection ColCtrl= new CtrlContradistinguish_MasterCollection();
				Hashtable batchBudget=new Hashtable();
				if(objs.Count>0)
				{
					foreach(CtrlContradistinguish_Master CtrCont in objs)
					{
						string batchKey=CtrCont.AccountID+"#"+CtrCont.BudgetArchiveKey;
						// For example, batch rows (A, C1→B1) and (A, C2→B1) share the key "A#B1"
						// with different control keys, so the second row throws.
						if(batchBudget.ContainsKey(batchKey) && (string)batchBudget[batchKey]!=CtrCont.CtrlArchiveKey)
						{
							throw new Exception("已经有控制档案与此预算档案形成对照");
						}
						batchBudget[batchKey]=CtrCont.CtrlArchiveKey;
						// A stored row with this budget key and a different control key also
						// throws. A stored row with the same control key is left for the update
						// path.
						CtrlContradistinguish_Master tempCont=GetCtrlContradistinguish_MasterBudget(CtrCont.AccountID,CtrCont.CtrlArchiveKey,CtrCont.BudgetArchiveKey);
						if(tempCont!=null) 
						{
							throw new Exception("已经有控制档案与此预算档案形成对照");
						}
					}
				}
				return true;
			}
		/// <summary>
		/// This throws if any budget archive key is referenced by a control rule. Otherwise it
		/// returns false, and Delete ignores that value.
		/// </summary>
		private bool ValidityDataCtrlRule(CtrlContradistinguish_MasterCollection objs)
		{
			foreach(CtrlContradistinguish_Master CtrCont in objs)
			{
				bool temp=new CtrlRulesMasterAccess(GetLoginData(),Transaction).CheckCtrlRuleCaliber(CtrCont.BudgetArchiveKey);
				if(temp==true)
				{
					throw new Exception("档案对照中的预算档案在控制规则中已被引用");
				}
			}
			return false;
		}

		public void Update(CtrlContradistinguish_MasterCollection objs)
		{
			Transaction.Open();
			// The validation reads and the writes share one serializable transaction, so the rows
			// checked cannot change before they are written.
			Transaction.Begin(IsolationLevel.Serializable);
			try{
				// ValidityData may clear stamps, and the loop below chooses insert or update from
				// those stamps, so the validation must run first.
				ValidityData(objs);
				ValidityDataBudget(objs);
				foreach(CtrlContradistinguish_Master obj in objs)
				{
					// A non-empty stamp updates the budget key of the existing row. An empty stamp
					// inserts a new pairing.
					if(obj.Stamp!="")
					{
						// Each repeated GetUpdateCmd call has to return the same cached command. A
						// rebuild between calls would discard the values already assigned.
						GetUpdateCmd().Parameters[cAccountID_Parm].Value=obj.AccountID;
						GetUpdateCmd().Parameters[cCtrlArchiveKey_Parm].Value=obj.CtrlArchiveKey;
						GetUpdateCmd().Parameters[cBudgetArchiveKey_Parm].Value=obj.BudgetArchiveKey;
						GetUpdateCmd().ExecuteNonQuery();
					}
					else
					{
						GetInsertCmd().Parameters[cAccountID_Parm].Value=obj.AccountID;
						GetInsertCmd().Parameters[cCtrlArchiveKey_Parm].Value=obj.CtrlArchiveKey;
						GetInsertCmd().Parameters[cBudgetArchiveKey_Parm].Value=obj.BudgetArchiveKey;
						GetInsertCmd().ExecuteNonQuery();
					}}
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

		public void Delete(string cAccountID,string ctrlarchivekey)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				CtrlContradistinguish_MasterCollection ColCtrl= new CtrlContradistinguish_MasterCollection();
				// The current row is loaded only to check its budget archive against control
				// rules. If no row exists, the collection stays empty and the check passes.
				CtrlContradistinguish_Master CtrCont=GetCtrlContradistinguish_Master(cAccountID,ctrlarchivekey);
				if(CtrCont!=null)
				{
					ColCtrl.Add(CtrCont);
				}
				ValidityDataCtrlRule(ColCtrl);
				GetDeleteCmd().Parameters[cAccountID_Parm].Value=cAccountID;
				GetDeleteCmd().Parameters[cCtrlArchiveKey_Parm].Value=ctrlarchivekey;
				
				// If no row was deleted, including when none existed, this throws
				// System.Err.Delete and the transaction is rolled back.
				if(GetDeleteCmd().ExecuteNonQuery()<=0)
				{
					throw (new AppException("System.Err.Delete"));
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
			
		#region ICaliberArchiveUsed 成员

		/// <summary>
		/// 检查档案的Key是否被其他应用引用
		/// </summary>
		public bool IsArchiveUsed(string cKey, string cName)
		{
			// This always reports that the archive key is unused.
			return false;
		}
		public string GetErrorMessage()
		{
			// This returns the message that the last IsArchiveItemsUsed call stored, whether a
			// usage notice or an exception text.
			return ShareString;
		}
		#endregion

		#region ICaliberArchiveUsed 成员


		/// <summary>
		/// This finds which of the given archive item codes appear in detail rows whose master row
		/// uses cKey as its budget archive key.
		/// </summary>
		public bool IsArchiveItemsUsed(string cKey, ArrayList itemCodes)
		{
			string strCodes = "";
			for (int i = 0; i < itemCodes.Count; i++)
			{
				strCodes += ",@code" + i;
			}
			// For two codes the loop gives ",@code0,@code1", and Substring(1) drops the leading
			// comma. If itemCodes is empty, Substring(1) on an empty string throws.
			strCodes = strCodes.Substring(1);
			// Codes are bound as the @code parameters listed above, not placed in the SQL text.
			// DISTINCT removes repeats, and only the first returned code is reported.
			string strSQL = "SELECT distinct b.cBudgetArchiveCode \nfrom BG_CtrlContradistinguish_Master a inner join BG_CtrlContradistinguish_Detail b on\n   a.cID = b.cID and b.cBudgetArchiveCode in (" + strCodes + ")\nwhere a.cBudgetArchiveKey = @key";
			try
			{
				Transaction.Open();
				SqlCommand cmd = Transaction.NewCommand();
				cmd.CommandText = strSQL;
				cmd.Parameters.AddWithValue("@key", cKey);
				for (int i = 0; i < itemCodes.Count; i++)
				{
					cmd.Parameters.AddWithValue("@code" + i, itemCodes[i].ToString());
				}
				DataTable dt = new DataTable();
				SqlDataAdapter da = new SqlDataAdapter(cmd);
				da.Fill(dt);
				if (dt.Rows.Count > 0)
				{
					string itemCode = dt.Rows[0][0].ToString();
					// A code containing an apostrophe is passed through ArchiveItemParse.GetCode
					// before it is put into the message.
					if (itemCode.IndexOf("'") != -1) itemCode = ArchiveItemParse.GetCode(itemCode);
					ShareString = "编码为<" + itemCode + ">档案被档案对照使用！";
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				// The exception text is stored before rethrowing, so GetErrorMessage still returns
				// something after a failure.
				ShareString = ex.Message;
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
