/*
 * Reads and maintains budget item rows in BG_Item through one shared SqlDataAdapter. Its four
 * stored-procedure commands are built in InitializeComponent on the connection that the base class
 * provides. Query methods replace the adapter's SelectCommand, fill a ProjectData table and
 * usually make its first column the primary key. Writers either open sqlConn with a local
 * transaction (ProjectUpdate(DataTable), ProjectDel) or work on a caller's command, joining that
 * caller's connection and transaction. Several methods ask BgFormAccess and FormulaAccess whether
 * budget forms reference an item, and stop or adjust the change. Failures go to the inherited
 * ShareString, often together with a replacement exception that carries a fixed message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Summary description for ProjectAccess.
	/// </summary>
	public class ProjectAccess:AccessBase
	{
		/// <summary>
		/// Shared by all queries and updates here; methods replace its SelectCommand or
		/// InsertCommand before use, so it keeps whatever command the last call set.
		/// </summary>
		private System.Data.SqlClient.SqlDataAdapter sqlDataAdapt;
		private System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		private System.Data.SqlClient.SqlCommand sqlInsertCommand1;
		private System.Data.SqlClient.SqlCommand sqlUpdateCommand1;
		private System.Data.SqlClient.SqlCommand sqlDeleteCommand1;
		/// <summary>
		/// Taken once from GetSqlConnection() in InitializeComponent; the four stored-procedure
		/// commands and the transaction-based writers all run on it.
		/// </summary>
		private System.Data.SqlClient.SqlConnection sqlConn;

		/// <summary>
		/// 检查预算项目是否存在
		/// </summary>
		/// <param name="ItemCode">预算项目编号</param>
		/// <returns></returns>
		public bool CheckItem(string ItemCode,SqlCommand cmd)
		{			
			// Runs on the caller's command as given, so its connection must already be open and
			// any transaction it carries applies; its text and type are overwritten. Quotes in the
			// code are doubled before it is spliced into the SQL. A nonzero count of leaf rows
			// (bEnd=1) gives true; zero or any error gives false with ShareString set.
			try
			{
				string strSql="select count(*) as tt from bg_Item where cItemCode='" + ItemCode.Trim().Replace("'", "''") + "' and bEnd=1";
				cmd.CommandText=strSql;
				cmd.CommandType = System.Data.CommandType.Text;
				// The count is narrowed to Int16; a count beyond that range throws and is reported
				// through the catch as a read error.
				int iReturn=System.Convert.ToInt16(cmd.ExecuteScalar());
				if(iReturn!=0)
				{
					return true;
				}
				this.ShareString="项目："+ ItemCode + "为非末级项目或已经被删除，请刷新重试！";
				return false;
			}
			catch(Exception e)
			{
				this.ShareString="读取项目：" + ItemCode + "时出现错误：" + e.Message;
				return false;
			}
		}

		/// <summary>
		/// 检查预算项目是否存在
		/// </summary>
		/// <param name="ItemCode">预算项目编号</param>
		/// <returns></returns>
		public bool CheckItem(string ItemCode)
		{			
			// Same check as the overload above, but on its own parameterized command; the
			// connection is opened here and closed in finally whatever the outcome.
			try
			{
				string strSql="select count(*) as tt from bg_Item where cItemCode=@cItemCode and bEnd=1";
				// The command is built on GetSqlConnection() and the connection is opened by a
				// second call, so the query runs only if both calls yield the same connection
				// object.
				System.Data.SqlClient.SqlCommand sqlComm= new System.Data.SqlClient.SqlCommand(strSql,this.GetSqlConnection());
				sqlComm.CommandType = System.Data.CommandType.Text;
				sqlComm.Parameters.AddWithValue("@cItemCode", ItemCode.Trim());
				this.GetSqlConnection().Open();
				int iReturn=System.Convert.ToInt16(sqlComm.ExecuteScalar());
				if(iReturn!=0)
				{
					return true;
				}
				this.ShareString="项目："+ ItemCode + "为非末级项目或已经被删除，请刷新重试！";
				return false;
			}
			catch(Exception e)
			{
				this.ShareString="读取项目：" + ItemCode + "时出现错误：" + e.Message;
				return false;
			}
			finally
			{
				this.GetSqlConnection().Close();
			}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="AccountSqlConnectionString"></param>
		public ProjectAccess(string AccountSqlConnectionString):base(AccountSqlConnectionString)
		{
			// Creates the adapter, the commands and sqlConn; every other member uses these fields,
			// so this must run before any method.
			InitializeComponent();
		}

		/// <summary>
		/// 获取项目列表
		/// </summary>
		/// <param name="iType"></param>
		/// <returns></returns>
		public ProjectData ProjectList(int iType)
		{
			ProjectData dt = new ProjectData();

			// The select procedure's parameters persist on the shared command, so every caller
			// sets all three of them before filling. What the procedure does with an empty code
			// and bEnd 0 is decided in the database.
			sqlSelectCommand1.Parameters["@cItemCode"].Value = "";								
			sqlSelectCommand1.Parameters["@iItemType"].Value = iType;
			sqlSelectCommand1.Parameters["@bEnd"].Value = 0;
			this.sqlDataAdapt.SelectCommand = sqlSelectCommand1;
			try
			{				
				this.sqlDataAdapt.Fill(dt);
				// Keys the table on its first filled column so callers can use Rows.Find;
				// duplicate values in that column make this assignment throw.
				dt.PrimaryKey=new DataColumn[]{dt.Columns[0]};
				return dt;
			}
			catch(Exception e)
			{
				throw e;
			}
			
		}

		/// <summary>
		/// 获得分配初始化使用的预算项目列表
		/// </summary>
		/// <returns></returns>
		public ProjectData ProjectForDistribute()
		{
			// The command starts without a connection and gets GetSqlConnection() just before the
			// adapter fills it.
			System.Data.SqlClient.SqlCommand xSQLComm = new System.Data.SqlClient.SqlCommand();
			
			string k = this.ProjectIDsForDistribute();
			
			ProjectData dt=new ProjectData();

			// k holds the quoted code list from one call. If it is empty, the call is made again;
			// otherwise a second call's list is appended after a comma, so a code can appear twice
			// in the IN list.
			if (k == "")
			{
				k = this.ProjectIDsForDistribute();
			}
			else
			{
				k = k + "," + this.ProjectIDsForDistribute();
			}
			
			// With no codes there is no query, and the caller gets null rather than an empty
			// table.
			if (k== "")
			{
				return null;
			}

			string sql ="";
			sql += "SELECT * FROM BG_Item";
			// k is already quoted and comma-separated, e.g. 'A','B', so it drops straight into the
			// IN clause.
			sql += " where cItemCode in (" + k + ")";

			xSQLComm.CommandText = sql;
			xSQLComm.Connection = this.GetSqlConnection();
			this.sqlDataAdapt.SelectCommand = xSQLComm;
			this.sqlDataAdapt.Fill(dt);
			return dt;
		}

		/// <summary>
		/// Department-scoped variant: the codes come from the department overload of
		/// ProjectIDsForDistribute, and an empty list again returns null.
		/// </summary>
		public ProjectData ProjectForDistribute(string strDeptID, string strDeptKey)
		{
			System.Data.SqlClient.SqlCommand xSQLComm = new System.Data.SqlClient.SqlCommand();
			
			string k = this.ProjectIDsForDistribute(strDeptID,strDeptKey);
			
			ProjectData dt=new ProjectData();

			if (k== "")
			{
				return null;
			}

			string sql ="";
			sql += "SELECT * FROM BG_Item";
			sql += " where cItemCode in (" + k + ")";

			xSQLComm.CommandText = sql;
			xSQLComm.Connection = this.GetSqlConnection();
			this.sqlDataAdapt.SelectCommand = xSQLComm;
			this.sqlDataAdapt.Fill(dt);
			return dt;
		}

		/// <summary>
		/// 获得分配初始化使用的预算项目编码字符串
		/// </summary>
		/// <returns></returns>
		public string ProjectIDsForDistribute()
		{
			System.Data.SqlClient.SqlCommand xSQLComm = new System.Data.SqlClient.SqlCommand();
			// BgFormAccess supplies the form codes as a ready list that is spliced unchanged into
			// the IN clause below, so it must already be valid SQL literal text.
			string sFormCodes = new SELSARO.U8.Budget.Access.BgFormAccess(this.AccountSqlConnectionString).GetDistributeBgFormCodes();

			ProjectData dt=new ProjectData();

			string sql ="";
			sql += "SELECT distinct BG_Item.cItemCode, BG_Item.cItemName, BG_Item.iItemType, BG_Item.bDepartment, ";
			sql += "BG_Item.iGrade, BG_Item.bEnd, BG_Item.bQuantity, BG_Item.bForeignCurrency, BG_Item.cForeignCurrency, ";
			sql += "BG_Item.cCaliberKey1, BG_Item.cCaliberKey2, BG_Item.cCaliberKey3, iSource FROM BG_Item, BG_MKV_BudgetQuery";
			// charindex(...)=1 keeps items whose code is a prefix of a queried item's code, so
			// item codes 01 and 0102 both match a query row for 0102.
			sql += " where charindex(BG_Item.cItemCode,BG_MKV_BudgetQuery.cItemCode)=1";
			sql += " and BG_MKV_BudgetQuery.cFormCode in (" + sFormCodes + ")";
			
			xSQLComm.CommandText = sql;
			xSQLComm.Connection = this.GetSqlConnection();
			this.sqlDataAdapt.SelectCommand = xSQLComm;

			this.sqlDataAdapt.Fill(dt);

			// Builds the quoted list. Rows A and B give 'A','B', and removing the trailing comma
			// leaves 'A','B'. No rows leave an empty string.
			string s="";
			foreach(DataRow dr in dt.Rows)
			{
				s = s + "'" + dr["cItemCode"].ToString().Replace("'", "''") + "',";
			}
			if (s.IndexOf(",")>-1)
				s = s.Remove(s.Length -1, 1);
			return s;
		}

		/// <summary>
		/// 获得分配初始化使用的预算项目编码字符串
		/// </summary>
		/// <returns></returns>
		public string ProjectIDsForDistribute(string strDeptID, string strDeptKey)
		{
			// Same query as the overload above, with the form codes restricted by the department
			// ID and key passed to BgFormAccess.
			System.Data.SqlClient.SqlCommand xSQLComm = new System.Data.SqlClient.SqlCommand();
			string sFormCodes = new SELSARO.U8.Budget.Access.BgFormAccess(this.AccountSqlConnectionString).GetDistributeBgFormCodes(strDeptID,strDeptKey); 
			
			ProjectData dt=new ProjectData();

			string sql ="";
			sql += "SELECT distinct BG_Item.cItemCode, BG_Item.cItemName, BG_Item.iItemType, BG_Item.bDepartment, ";
			sql += "BG_Item.iGrade, BG_Item.bEnd, BG_Item.bQuantity, BG_Item.bForeignCurrency, BG_Item.cForeignCurrency, ";
			sql += "BG_Item.cCaliberKey1, BG_Item.cCaliberKey2, BG_Item.cCaliberKey3, iSource FROM BG_Item, BG_MKV_BudgetQuery";
			sql += " where charindex(BG_Item.cItemCode,BG_MKV_BudgetQuery.cItemCode)=1";
			sql += " and BG_MKV_BudgetQuery.cFormCode in (" + sFormCodes + ")";
			
			xSQLComm.CommandText = sql;
			xSQLComm.Connection = this.GetSqlConnection();
			this.sqlDataAdapt.SelectCommand = xSQLComm;

			this.sqlDataAdapt.Fill(dt);

			string s="";
			foreach(DataRow dr in dt.Rows)
			{
				s = s + "'" + dr["cItemCode"].ToString().Replace("'", "''") + "',";
			}
			if (s.IndexOf(",")>-1)
				s = s.Remove(s.Length -1, 1);
			return s;
		}

		/// <summary>
		/// 按照查询微段获取预算项目列表
		/// </summary>
		/// <param name="iType"></param>
		/// <param name="strKey"></param>
		/// <returns></returns>
		public ProjectData ProjectList(int iType,string strKey)
		{
			ProjectData dt = new ProjectData();

			string strComm;
			// Substring search on code or name; strKey 01 is sent as %01% and matches both 0102
			// and a name containing 01.
			strComm = "select * from BG_Item where cItemCode like @strKey or cItemName like @strKey";
			SqlCommand myCommand=new SqlCommand(strComm,this.sqlConn);
			myCommand.Parameters.AddWithValue("@strKey", "%" + strKey + "%");
			this.sqlDataAdapt.SelectCommand = myCommand;
			try
			{				
				this.sqlDataAdapt.Fill(dt);
				dt.PrimaryKey=new DataColumn[]{dt.Columns[0]};
				return dt;
			}
			catch(Exception e)
			{
				throw e;
			}
			
		}

		/// <summary>
		/// 获取项目列表（用于初始化）
		/// </summary>
		/// <param name="sqlComm"></param>
		/// <returns></returns>
		public ProjectData ProjectList(System.Data.SqlClient.SqlCommand sqlComm)
		{			
			// Reuses the caller's command, so the read joins its connection and any transaction;
			// the command's text and type are replaced, and the adapter keeps it as SelectCommand
			// afterwards. ProjectUpdate(DataTable, SqlCommand) uses this to snapshot all items.
			ProjectData dt = new ProjectData();

			string sql = "select * from BG_Item";
			sqlComm. CommandType = System.Data.CommandType.Text;
			sqlComm. CommandText = sql;
			sqlDataAdapt.SelectCommand = sqlComm;

			try
			{				
				this.sqlDataAdapt.Fill(dt);
				dt. PrimaryKey = new DataColumn[]{dt.Columns[0]};
				return dt;
			}
			catch (Exception e)
			{
				throw e;
			}
			
		}

		/// <summary>
		/// 根据编码获取项目
		/// </summary>
		/// <param name="strID"></param>
		/// <returns></returns>
		public ProjectData GetProjectByID(string strID)
		{
			ProjectData dt = new ProjectData();

			// One item by code through the stored procedure with type 0 and bEnd 0; an unknown
			// code yields an empty table that still has its key set.
			sqlSelectCommand1.Parameters["@cItemCode"].Value = strID;								
			sqlSelectCommand1.Parameters["@iItemType"].Value = 0;
			sqlSelectCommand1.Parameters["@bEnd"].Value = 0;
			this.sqlDataAdapt.SelectCommand = sqlSelectCommand1;
			this.sqlDataAdapt.Fill(dt);
			dt.PrimaryKey=new DataColumn[]{dt.Columns[0]};
			return dt;
		}

		/// <summary>
		/// 获取项目类型列表
		/// </summary>
		/// <returns></returns>
		public ProjectTypeData ProjectTypeList()
		{
			// Returns a new, empty ProjectTypeData without querying the database.
			ProjectTypeData dt = new ProjectTypeData();
			return dt;
		}


		/// <summary>
		/// 获取末级项目列表
		/// </summary>
		/// <returns></returns>
		public ProjectData ProjectTailList()
		{
			ProjectData dt = new ProjectData();
			

			// Same procedure as ProjectList but with an empty code, type 0 and bEnd 1.
			sqlSelectCommand1.Parameters["@cItemCode"].Value = "";								
			sqlSelectCommand1.Parameters["@iItemType"].Value = 0;
			sqlSelectCommand1.Parameters["@bEnd"].Value = 1;
			this.sqlDataAdapt.SelectCommand = sqlSelectCommand1;
			this.sqlDataAdapt.Fill(dt);	
			dt.PrimaryKey=new DataColumn[]{dt.Columns[0]};
			return dt;
		}

		/// <summary>
		/// 根据登录方式获取相应的末级项目列表
		/// </summary>
		/// <param name="mLogin"></param>
		/// <returns></returns>
		public ProjectData Project1TailList(LoginData mLogin)
		{
			try
			{
				// Loads items as ProjectList(0) does. For department items it shifts the caliber
				// keys one place to the right and puts a login-dependent key first, dropping the
				// old cCaliberKey3. Example: keys A, B, C become Department, A, B, or EntityUnit,
				// A, B for a group version. Only the returned table changes, and its edited rows
				// become Modified.
				ProjectData tmpdt = new ProjectData();
				tmpdt = this.ProjectList(0);

				foreach (DataRow mdr in tmpdt.Rows)
				{					
					try
					{
						// A DBNull bDepartment passes the null test but makes Convert.ToBoolean
						// throw; the empty catch then leaves that row as loaded.
						if (mdr["bDepartment"] != null && Convert.ToBoolean(mdr["bDepartment"]))
						{
							mdr["cCaliberKey3"] = mdr["cCaliberKey2"];
							mdr["cCaliberKey2"] = mdr["cCaliberKey1"];
							if (mLogin.IsGroupVer)
							{
								mdr["cCaliberKey1"] = "EntityUnit";
							}
							else
							{
								mdr["cCaliberKey1"] = "Department";
							}
						}
					}
					catch
					{
					}
				}
				return tmpdt;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// 根据登录方式获得相应的项目
		/// </summary>
		/// <param name="ProjectId"></param>
		/// <param name="mLogin"></param>
		/// <returns></returns>
		public ProjectData GetProject1ByID(string ProjectId,LoginData mLogin)
		{
			try
			{
				ProjectData tmpdt = new ProjectData();
				// Applies the same caliber-key shift as Project1TailList to the rows returned by
				// GetProjectByID.
				tmpdt = this.GetProjectByID(ProjectId);

				foreach (DataRow mdr in tmpdt.Rows)
				{					
					try
					{
						if (mdr["bDepartment"] != null && Convert.ToBoolean(mdr["bDepartment"]))
						{
							mdr["cCaliberKey3"] = mdr["cCaliberKey2"];
							mdr["cCaliberKey2"] = mdr["cCaliberKey1"];
							if (mLogin.IsGroupVer)
							{
								mdr["cCaliberKey1"] = "EntityUnit";
							}
							else
							{
								mdr["cCaliberKey1"] = "Department";
							}
						}
					}
					catch
					{
					}
				}
				return tmpdt;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// 更新预算项目
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public bool ProjectUpdate(DataTable dt)
		{
			// Restores the adapter's own insert command, because ProjectUpdate(DataTable,
			// SqlCommand) replaces it with a caller's command.
			sqlDataAdapt.InsertCommand = sqlInsertCommand1;
			sqlConn.Open();
			// One local transaction covers the adapter's insert, update and delete commands and
			// the name-only updates below, so a failure in any of them rolls them all back.
			SqlTransaction st = sqlConn.BeginTransaction();
			sqlDataAdapt.DeleteCommand.Transaction = st;
			sqlDataAdapt.UpdateCommand.Transaction = st;
			sqlDataAdapt.InsertCommand.Transaction = st;

			SqlCommand sqlComm = new SqlCommand();
			sqlComm.Connection = sqlConn;
			sqlComm.Transaction = st;
			sqlComm.CommandType = CommandType.Text;

			try
			{
				BgFormAccess bfa = new BgFormAccess(this.AccountSqlConnectionString);
				foreach (DataRow dr in dt.Rows)
				{
					// Modified rows for items that forms already reference get only their name
					// written. AcceptChanges then makes the adapter's Update skip them. All other
					// modified, added or deleted rows go through the stored procedures.
					if (dr.RowState == DataRowState.Modified)
					{
						// Codes that are empty or the literal text NULL skip the reference check
						// and are left to the adapter.
						if (dr["cItemCode"].ToString() != "NULL" && dr["cItemCode"].ToString() != "")
						{
							//预算项目已经被引用，只更新名称
							if (bfa.IsItemInForm(dr["cItemCode"].ToString(),"",""))
							{
								sqlComm.CommandText = "update BG_Item set cItemName = @cItemName where cItemCode = @cItemCode";
								sqlComm.Parameters.Clear();
								sqlComm.Parameters.AddWithValue("@cItemName", dr["cItemName"].ToString());
								sqlComm.Parameters.AddWithValue("@cItemCode", dr["cItemCode"].ToString());
								sqlComm.ExecuteNonQuery();
								dr.AcceptChanges();
							}
						}

					}
				}
				this.sqlDataAdapt.Update(dt);
				st.Commit();
				return true;
			}
			catch (Exception e)
			{
				st.Rollback();
				// Errors are mapped before rethrowing. A message equal to the server's
				// duplicate-key text for BG_Item_PK becomes a duplicate-code message. Messages
				// that already mention 预算项目 are rethrown as they are. Every other message becomes
				// a generic update failure.
				if (e.Message == "违反了 PRIMARY KEY 约束 'BG_Item_PK'。不能在对象 'BG_Item' 中插入重复键。")
				{
					throw new Exception("预算项目编号不能重复！");
				}
				else
				{
					if (e.Message.IndexOf("预算项目")<0)
					{
						throw new Exception("预算项目更新失败，请刷新重试！");
					}
					else
					{
						throw e;
					}
				}
			}
			finally
			{
				sqlConn.Close();
			}
		}

		/// <summary>
		/// 更新预算项目(基本徐新需要自定义的表字段信息)
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="sqlComm"></param>
		public void ProjectUpdate(DataTable dt, System.Data.SqlClient.SqlCommand sqlComm)
		{
			// Runs entirely on the caller's command, so the caller owns the open connection and
			// any transaction. Every existing item is first set to iSource = 0. Steps before the
			// try below are not wrapped, so their errors reach the caller unchanged.
			sqlComm.CommandText = "update BG_Item set iSource = 0";
			sqlComm.CommandType = System.Data.CommandType.Text;
			sqlComm.ExecuteNonQuery();

			// 先复制取账套中的所有自定义表的定义信息
			FormulaAccess fa = new FormulaAccess(this.AccountSqlConnectionString);
			// Formula definitions are copied row by row into a fresh FormulaData before
			// DeleteFormulaData removes them. UpdateFormulaData writes them back after the new
			// items are in.
			FormulaData FormulaDT = fa.GetBgFormulaData(sqlComm);
			FormulaData FormulaDT1 = new FormulaData();
			FormulaDT1.Clear();
			foreach (DataRow mdr in FormulaDT.Tables[0].Rows)
			{
				FormulaDT1.Tables[0].LoadDataRow(mdr.ItemArray, false);
			}

			// 删除账套中的所有对应自定义表的定义信息
			fa.DeleteFormulaData(sqlComm);

			// 先复制取账套中的所有自定义表的预算项目级次关联信息
			ProjectRelationData ProjectRelationData = fa.GetProjectRelationData(sqlComm);
			// Item relation rows are copied the same way and handed to UpdateFormulaData together
			// with the definitions.
			ProjectRelationData dt1 = new ProjectRelationData();
			foreach (DataRow mdr in ProjectRelationData.Tables[0].Rows)
			{
				dt1.Tables[0].LoadDataRow(mdr.ItemArray, false);
			}

			// 备份预算项目数据
			ProjectData dtbak = this.ProjectList(sqlComm);
			
			// The caller's command becomes the adapter's insert command. Each parameter is bound
			// to a source column, so Update inserts the added rows of dt through
			// BG_ProjectInsertCommand.
			sqlComm.CommandText = "[BG_ProjectInsertCommand]";
			sqlComm.CommandType = CommandType.StoredProcedure;
			sqlComm.Parameters.Clear();
			sqlComm.Parameters.Add(new SqlParameter("@cItemCode", SqlDbType.NVarChar, 20, "cItemCode"));
			sqlComm.Parameters.Add(new SqlParameter("@cItemName", SqlDbType.NVarChar, 120, "cItemName"));
			sqlComm.Parameters.Add(new SqlParameter("@iItemType", SqlDbType.Int, 2, "iItemType"));
			sqlComm.Parameters.Add(new SqlParameter("@bDepartment", SqlDbType.Bit, 1, "bDepartment"));
			sqlComm.Parameters.Add(new SqlParameter("@bEnd", SqlDbType.Bit, 1, "bEnd"));
			sqlComm.Parameters.Add(new SqlParameter("@bQuantity", SqlDbType.Bit, 1, "bQuantity"));
			sqlComm.Parameters.Add(new SqlParameter("@bForeignCurrency", SqlDbType.Bit, 1, "bForeignCurrency"));
			sqlComm.Parameters.Add(new SqlParameter("@cForeignCurrency", SqlDbType.NVarChar, 10, "cForeignCurrency"));
			sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey1", SqlDbType.NVarChar, 20, "cCaliberKey1"));
			sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey2", SqlDbType.NVarChar, 20, "cCaliberKey2"));
			sqlComm.Parameters.Add(new SqlParameter("@cCaliberKey3", SqlDbType.NVarChar, 20, "cCaliberKey3"));
			sqlComm.Parameters.Add(new SqlParameter("@iSource", SqlDbType.Int, 2, "iSource"));
			this.sqlDataAdapt.InsertCommand = sqlComm;
			try
			{
				this.sqlDataAdapt.Update(dt);
				// 更新自定义表的定义信息
				fa.UpdateFormulaData(FormulaDT1, dt1, sqlComm);

				// For each item in the snapshot, a count query checks whether an item with the
				// same code, bEnd, bDepartment, bQuantity, bForeignCurrency and caliber keys still
				// exists; if none does, that code's formula definitions are deleted.
				foreach (DataRow mdr in dtbak.Rows)
				{
					// 查看预算项目是否仍以相同属性存在，不存在则删除对应的自定义表定义信息
					string sql = "select count(*) from BG_Item";
					sql += " where cItemCode = '" + mdr["cItemCode"].ToString().Replace("'", "''") + "'";
					// Flags are converted from their text form, such as True or False. A DBNull
					// gives an empty string, which Convert.ToBoolean rejects, ending in the catch
					// below.
					if (Convert.ToBoolean(mdr["bEnd"].ToString()))
					{
						sql += " and bEnd = " + 1;
					}
					else
					{
						sql += " and bEnd = " + 0;
					}

					if (Convert.ToBoolean(mdr["bDepartment"].ToString()))
					{
						sql += " and bDepartment = " + 1;
					}
					else
					{
						sql += " and bDepartment = " + 0;
					}

					if (Convert.ToBoolean(mdr["bQuantity"].ToString()))
					{
						sql += " and bQuantity = " + 1;
					}
					else
					{
						sql += " and bQuantity = " + 0;
					}

					if (Convert.ToBoolean(mdr["bForeignCurrency"].ToString()))
					{
						sql += " and bForeignCurrency = " + 1;
					}
					else
					{
						sql += " and bForeignCurrency = " + 0;
					}

					for (int i = 1; i < 4;i ++)
					{
						// An empty key matches NULL or empty text in the table. For code 01, a
						// leaf item, key1 D and keys 2 and 3 empty, the query ends: cItemCode =
						// '01' and bEnd = 1 ... and cCaliberKey1 = 'D' and (cCaliberKey2 is null
						// or cCaliberKey2 = '') and (cCaliberKey3 is null or cCaliberKey3 = '').
						if (mdr["cCaliberKey" + i].ToString() != "")
						{
							sql += " and cCaliberKey" + i + " = '" + mdr["cCaliberKey" + i].ToString().Replace("'", "''") + "'";
						}
						else
						{
							sql += " and (cCaliberKey" + i + " is null or cCaliberKey" + i + " = '')";
						}
					}
					// This overload runs the count on the caller's command, so it uses the same
					// connection and transaction as the inserts.
					if (isProjectExists(sql,sqlComm) == false)
					{
						fa.DeleteFormulaData(sqlComm, mdr["cItemCode"].ToString());
					}
				}
			}
			catch (Exception e)
			{
				// The original message stays in ShareString, while the caller gets a fixed message
				// about items referenced by custom forms.
				this.ShareString = e.Message;
				throw new Exception("预算项目接收失败，请确定重新下发的预算项目没有被自定义的预算表引用！");
			}
		}

		/// <summary>
		/// 删除预算项目
		/// </summary>
		/// <param name="strID"></param>
		/// <returns></returns>
		public bool ProjectDel(string strID)
		{
			// Only the delete command is enlisted in the transaction. A reference from any budget
			// form aborts the delete. That message, like any other failure, goes to ShareString
			// after rollback, and the caller gets a generic delete-failed exception.
			sqlConn.Open();
			SqlTransaction st = sqlConn.BeginTransaction();
			sqlDeleteCommand1.Transaction = st;
			try
			{
				//预算项目已经被引用，则提示删除出错
				BgFormAccess bfa = new BgFormAccess(this.AccountSqlConnectionString);
				if (bfa.IsItemInForm(strID,"",""))
				{
					throw new Exception("预算项目已经被预算表引用，建议重新进入重试！");
				}

				// The delete procedure is keyed only by @Original_cItemCode.
				this.sqlDeleteCommand1.Parameters["@Original_cItemCode"].Value = strID;
				sqlDeleteCommand1.ExecuteNonQuery();
				st.Commit();
				return true;
			}
			catch (Exception e)
			{
				st.Rollback();
				this.ShareString = e.Message;
				throw new Exception("预算项目删除失败，请刷新重试！");
			}
			finally
			{
				sqlConn.Close();
			}
		}


		/// <summary>
		/// 根据编码获取项目名称
		/// </summary>
		/// <param name="strID"></param>
		/// <returns></returns>
		public string getProjectNameByID(string strID)
		{
			ProjectData dt = new ProjectData();

			string strSql = "select * from BG_Item where cItemCode=@cItemCode ";
			System.Data.SqlClient.SqlCommand myComand=new SqlCommand(strSql, this.sqlConn);
			// A null code is sent as an empty string. No match, or an error, returns an empty
			// string, and the error text goes to ShareString.
			myComand.Parameters.AddWithValue("@cItemCode", strID ?? "");
			this.sqlDataAdapt.SelectCommand = myComand;
			try
			{
				this.sqlDataAdapt.Fill(dt);
				if (dt.Rows.Count > 0)
				{
					return dt.Rows[0]["cItemName"].ToString();
				}
				else
				{
					return "";
				}

			}
			catch(Exception e)
			{
				this.ShareString = e.Message;
				return "";
			}
		}

		/// <summary>
		/// 检查预算项目是否存在
		/// </summary>
		/// <param name="strSql">检查预算项目存在的sql语句</param>
		/// <returns></returns>
		public bool isProjectExists(string strSql)
		{			
			// Runs any SQL whose first column of the first row is an integer count, on sqlConn
			// opened here and closed in finally; a count of zero means false. A query with no rows
			// makes ExecuteScalar return null, and the resulting exception ends in the same
			// generic read failure.
			System.Data.SqlClient.SqlCommand mComand=new SqlCommand(strSql,this.sqlConn);
			try
			{
				this.sqlConn.Open();
				if(System.Convert.ToInt32(mComand.ExecuteScalar().ToString(),10)==0)
				{
					return false;
				}
				else
					return true;
			}
			catch(Exception e)
			{
				this.ShareString = e.Message;
				throw new Exception("预算项目读取失败！");
			}
			finally
			{
				this.sqlConn.Close();
			}
		}


		/// <summary>
		/// 检查预算项目是否存在
		/// </summary>
		/// <param name="strSql">检查预算项目存在的sql语句</param>
		/// <returns></returns>
		public bool isProjectExists(string strSql, System.Data.SqlClient.SqlCommand sqlComm)
		{			
			// The caller owns the connection state and transaction, and this replaces the
			// command's previous text and type.
			sqlComm.CommandType = System.Data.CommandType.Text;
			sqlComm.CommandText=strSql;
			try
			{
				if(System.Convert.ToInt32(sqlComm.ExecuteScalar().ToString(),10)==0)
				{
					return false;
				}
				else
					return true;
			}
			catch(Exception e)
			{
				this.ShareString = e.Message;
				throw new Exception("预算项目读取失败！");
			}
		}

		/// <summary>
		/// 根据名称获取末级项目编码
		/// </summary>
		/// <param name="strName"></param>
		/// <returns></returns>
		public string getProjectIDByName(string strName)
		{
			ProjectData dt = new ProjectData();

			// Exact name match among leaf items; if several items share the name, the first row
			// filled supplies the code.
			string strSql = "select * from BG_Item where cItemName=@cItemName and bEnd = 1";
			System.Data.SqlClient.SqlCommand myComand=new SqlCommand(strSql, this.sqlConn);
			myComand.Parameters.AddWithValue("@cItemName", strName ?? "");
			this.sqlDataAdapt.SelectCommand = myComand;
			try
			{
				this.sqlDataAdapt.Fill(dt);
				if (dt.Rows.Count > 0)
				{
					return dt.Rows[0]["cItemCode"].ToString();
				}
				else
				{
					return "";
				}

			}
			catch(Exception e)
			{
				this.ShareString = e.Message;
				return "";
			}
		}

		/// <summary>
		/// 检查修改的预算项目是否被自定义表或初始查属和查询方案引用，同时还需要检查是否预锁定，已分配，已初始化和
		/// 进入流程
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="sqlComm"></param>
		public void DoCheckProject(DataTable dt, System.Data.SqlClient.SqlCommand sqlComm)
		{
			// Quotes every row's code into a list like 'A','B'; an empty table returns at once
			// without querying.
			string sKeyset = "";
			foreach(DataRow dr in dt.Rows)
			{
				sKeyset = sKeyset + "'" + dr["cItemCode"].ToString().Replace("'", "''") + "',"; 
			}
			if (sKeyset.Length > 0)
			{
				sKeyset = sKeyset.Substring(0,sKeyset.Length -1);
			}
			else
			{
				return;
			}
			// 案表级查询方案
			string strSQl = "SELECT cItemCode, cItemName FROM BG_Item where cItemCode in";
			strSQl += "(SELECT cItemCode FROM BG_Form, dbo.BG_Forms";
			strSQl += " WHERE dbo.BG_Form.cFormCode = dbo.BG_Forms.cFormCode";
			strSQl += " AND dbo.BG_Form.iSource = 1";
			strSQl += " AND dbo.BG_Forms.cItemCode in (" + sKeyset + ")";
			strSQl += " Union";
			strSQl += " SELECT cItemCode FROM BG_Form, dbo.BG_QueryForms";
			strSQl += " WHERE dbo.BG_Form.cFormCode = dbo.BG_QueryForms.cFormCode";
			strSQl += " AND dbo.BG_Form.iSource = 1";
			strSQl += " AND dbo.BG_QueryForms.cItemCode in (" + sKeyset + "))";
			
			sqlComm.CommandText = strSQl;
			sqlComm.CommandType = System.Data.CommandType.Text;
			// A separate adapter on the caller's command leaves the shared sqlDataAdapt untouched.
			SqlDataAdapter da = new SqlDataAdapter(sqlComm);
			DataTable xdt = new DataTable();
			da.Fill(xdt);
			string sResult = "";
			foreach(DataRow mdr in xdt.Rows)
			{
				sResult = sResult + mdr["cItemName"].ToString() + "(" + mdr["cItemCode"].ToString() + ") ";
			}
			// Any hit throws with a fixed heading followed by entries such as Name(01) Name2(02);
			// with no hits the method returns normally.
			if (sResult != "")
			{
				sResult = "以下预算项目被自定义表引用，接收失败：\n" + sResult;
				throw new Exception(sResult);
			}

		}

		/// <summary>
		/// Builds the shared adapter and its stored-procedure commands on sqlConn. The table
		/// mapping sends the default source table Table to BG_Item with 13 same-name columns.
		/// Insert and update parameters name their source columns, so the adapter fills them from
		/// each row. The delete parameter reads cItemCode's current value, and each command also
		/// gets a return-value parameter.
		/// </summary>
		private void InitializeComponent()
		{
			sqlDataAdapt=new System.Data.SqlClient.SqlDataAdapter();
			sqlSelectCommand1=new System.Data.SqlClient.SqlCommand();
			sqlInsertCommand1=new System.Data.SqlClient.SqlCommand();
			sqlUpdateCommand1=new System.Data.SqlClient.SqlCommand();
			sqlDeleteCommand1=new System.Data.SqlClient.SqlCommand();
			
			this.sqlConn=this.GetSqlConnection();

			// 
			// sqlDataAdapt
			// 
			this.sqlDataAdapt.DeleteCommand = this.sqlDeleteCommand1;
			this.sqlDataAdapt.InsertCommand = this.sqlInsertCommand1;
			this.sqlDataAdapt.SelectCommand = this.sqlSelectCommand1;
			this.sqlDataAdapt.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								   new System.Data.Common.DataTableMapping("Table", "BG_Item", new System.Data.Common.DataColumnMapping[] {
																																																						   new System.Data.Common.DataColumnMapping("cItemCode", "cItemCode"),
																																																						   new System.Data.Common.DataColumnMapping("cItemName", "cItemName"),
																																																						   new System.Data.Common.DataColumnMapping("iItemType", "iItemType"),
																																																						   new System.Data.Common.DataColumnMapping("bDepartment", "bDepartment"),
																																																						   new System.Data.Common.DataColumnMapping("bEnd", "bEnd"),
																																																						   new System.Data.Common.DataColumnMapping("iGrade", "iGrade"),
																																																						   new System.Data.Common.DataColumnMapping("bQuantity", "bQuantity"),
																																																						   new System.Data.Common.DataColumnMapping("bForeignCurrency", "bForeignCurrency"),
																																																						   new System.Data.Common.DataColumnMapping("cForeignCurrency", "cForeignCurrency"),
																																																						   new System.Data.Common.DataColumnMapping("cCaliberKey1", "cCaliberKey1"),
																																																						   new System.Data.Common.DataColumnMapping("cCaliberKey2", "cCaliberKey2"),
																																																						   new System.Data.Common.DataColumnMapping("cCaliberKey3", "cCaliberKey3"),
																																																						   new System.Data.Common.DataColumnMapping("iSource", "iSource")})});
			this.sqlDataAdapt.UpdateCommand = this.sqlUpdateCommand1;
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[BG_ProjectSelectCommand]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConn;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemCode", System.Data.SqlDbType.NVarChar, 20, "cItemCode"));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iItemType", System.Data.SqlDbType.Int, 2, "iItemType"));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bEnd", System.Data.SqlDbType.Bit, 1, "bEnd"));

			// 
			// sqlInsertCommand1
			// 
			this.sqlInsertCommand1.CommandText = "[BG_ProjectInsertCommand]";
			this.sqlInsertCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlInsertCommand1.Connection = this.sqlConn;
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemCode", System.Data.SqlDbType.NVarChar, 20, "cItemCode"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemName", System.Data.SqlDbType.NVarChar, 120, "cItemName"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iItemType", System.Data.SqlDbType.Int, 2, "iItemType"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bDepartment", System.Data.SqlDbType.Bit, 1, "bDepartment"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bEnd", System.Data.SqlDbType.Bit, 1, "bEnd"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bQuantity", System.Data.SqlDbType.Bit, 1, "bQuantity"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bForeignCurrency", System.Data.SqlDbType.Bit, 1, "bForeignCurrency"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cForeignCurrency", System.Data.SqlDbType.NVarChar, 10, "cForeignCurrency"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey1", System.Data.SqlDbType.NVarChar, 20, "cCaliberKey1"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey2", System.Data.SqlDbType.NVarChar, 20, "cCaliberKey2"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey3", System.Data.SqlDbType.NVarChar, 20, "cCaliberKey3"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iSource", System.Data.SqlDbType.Int, 2, "iSource"));

			// 
			// sqlUpdateCommand1
			// 
			this.sqlUpdateCommand1.CommandText = "[BG_ProjectUpdateCommand]";
			this.sqlUpdateCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlUpdateCommand1.Connection = this.sqlConn;
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemCode", System.Data.SqlDbType.NVarChar, 20, "cItemCode"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cItemName", System.Data.SqlDbType.NVarChar, 120, "cItemName"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iItemType", System.Data.SqlDbType.Int, 2, "iItemType"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bDepartment", System.Data.SqlDbType.Bit, 1, "bDepartment"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bEnd", System.Data.SqlDbType.Bit, 1, "bEnd"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bQuantity", System.Data.SqlDbType.Bit, 1, "bQuantity"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@bForeignCurrency", System.Data.SqlDbType.Bit, 1, "bForeignCurrency"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cForeignCurrency", System.Data.SqlDbType.NVarChar, 10, "cForeignCurrency"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey1", System.Data.SqlDbType.NVarChar, 20, "cCaliberKey1"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey2", System.Data.SqlDbType.NVarChar, 20, "cCaliberKey2"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@cCaliberKey3", System.Data.SqlDbType.NVarChar, 20, "cCaliberKey3"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@iSource", System.Data.SqlDbType.Int, 2, "iSource"));

			// 
			// sqlDeleteCommand1
			// 
			this.sqlDeleteCommand1.CommandText = "[BG_ProjectDeleteCommand]";
			this.sqlDeleteCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlDeleteCommand1.Connection = this.sqlConn;
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_cItemCode", System.Data.SqlDbType.NVarChar, 20, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "cItemCode", System.Data.DataRowVersion.Current, null));

		}
	}
}
