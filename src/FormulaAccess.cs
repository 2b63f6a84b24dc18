using System;
using System.Collections;
using System.Text ;
using System.Data.SqlClient;
using System.Data ;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO.MakingData;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 基本公式设置访问单元
	/// </summary>
	public class FormulaAccess :AccessBase 
	{
		/// <summary>
		/// Parameter names written into the SQL text of the cached commands; each placeholder in a
		/// text must match a name passed to Parameters.Add for its value to bind.
		/// </summary>
		private const string cFormulaId_Parm="@@cFormulaId";
		private const string cItemCode_Parm="@@cItemCode";
		private const string cTargetCode_Parm="@@cTargetCode";
		private const string cCaliberKey1_Parm="@@cCaliberKey1";
		private const string cCaliberCode1_Parm="@@cCaliberCode1";
		private const string cCaliberKey2_Parm="@@cCaliberKey2";
		private const string cCaliberCode2_Parm="@@cCaliberCode2";
		private const string cCaliberKey3_Parm="@@cCaliberKey3";
		private const string cCaliberCode3_Parm="@@cCaliberCode3";
		private const string cExpression_Parm="@@cExpression";
		private const string cClassId_Parm="@@cClassId";		
		private const string bTypeFlag_Parm="@@bTypeFlag";

		
		/// <summary>
		/// Three-character target-code prefixes. Calc compares them with the first three characters
		/// of cTargetCode, and appends a one-digit suffix to look them up in TargetList; for
		/// example, c_QC plus "1" gives "1111".
		/// </summary>
		private const string c_QC="111";
		private const string c_QM="114";
		private const string c_FS="112";
		private const string c_LJFS="113";

		/// <summary>
		/// Parameter names for the per-row BG_ItemRelation insert in the UpdateFormulaData
		/// overloads that take relation data.
		/// </summary>
		private const string cRelationId_Parm="@@cRelationId";
		private const string cSourceItem_Parm="@@cSourceItem";
		private const string cRelationItem_Parm="@@cRelationItem";
		private const string iOrder_Parm="@@iOrder";
		private const string cSourceTarget_Parm="@@cSourceTarget";
		private const string cRelationTarget_Parm="@@cRelationTarget";

		/// <summary>
		/// One adapter shared by all reads and writes. Methods replace its SelectCommand and
		/// InsertCommand before use, so those properties hold whatever the last call left.
		/// </summary>
		private SqlDataAdapter adapter;
		/// <summary>
		/// The commands below are created lazily by their Get methods, cached for the object's life
		/// and bound to GetSqlConnection() at creation. Callers reassign Connection and Transaction
		/// before running them, and those assignments stay on the cached objects after the call.
		/// </summary>
		private SqlCommand loadCommand;
		private SqlCommand updateCommand;
		private SqlCommand insertCommand;
		private SqlCommand deleteCommand;
		private SqlCommand deleteCommandByTypeFlag;
		private SqlCommand clearWasteDataCommand ;

		/// <summary>
		/// Cached on first use by GetProjectAccess and reused for the item checks in the update
		/// methods.
		/// </summary>
		private ProjectAccess itemAccess ;

		/// <summary>
		/// Doubles each single quote so a value can sit inside a '...' SQL literal; for example,
		/// a'b becomes a''b. Null gives an empty string, which then yields the literal ''.
		/// </summary>
		private static string SqlQuote(string value)
		{
			if(value==null)
			{
				return "";
			}
			return value.Replace("'","''");
		}

		/// <summary>
		/// Turns a comma-separated list into a SQL IN list of quoted literals. Items may be bare or
		/// wrapped in single quotes, and '' inside a quoted item stands for one quote. Example: A,
		/// 'B''C' ,D gives 'A','B''C','D'. Null or an empty string gives an empty result.
		/// </summary>
		private static string QuotedList(string list)
		{
			if(list==null)
			{
				return "";
			}
			StringBuilder sb=new StringBuilder();
			int i=0;
			while(i<list.Length)
			{
				while(i<list.Length && char.IsWhiteSpace(list[i])) i++;
				// Leading whitespace before each item is skipped. A whitespace-only tail still
				// produces one empty item, so "  " gives ''.
				StringBuilder item=new StringBuilder();
				// Quoted item: characters are read up to the closing quote, with each doubled
				// quote folded into one. Running off the end without a closing quote throws
				// ArgumentException.
				if(i<list.Length && list[i]=='\'')
				{
					i++;
					while(true)
					{
						if(i>=list.Length) throw new ArgumentException("列表格式不正确","list");
						if(list[i]=='\'')
						{
							// Tracing 'B''C': at the first inner quote the next character is also
							// a quote, so one quote is appended and two characters are skipped.
							// The quote after C is not followed by another, so the item ends
							// there.
							if(i+1<list.Length && list[i+1]=='\''){ item.Append('\''); i+=2; continue; }
							i++;
							break;
						}
						item.Append(list[i]);
						i++;
					}
					while(i<list.Length && char.IsWhiteSpace(list[i])) i++;
					// After the closing quote, only whitespace may come before the next comma or
					// the end. Anything else throws, so 'A'B is rejected.
					if(i<list.Length && list[i]!=',') throw new ArgumentException("列表格式不正确","list");
				}
				else
				{
					// Bare item: everything up to the next comma (or the end), trimmed. An empty
					// slot, such as the first one in ",A", gives ''.
					int end=list.IndexOf(',',i);
					if(end<0) end=list.Length;
					item.Append(list.Substring(i,end-i).Trim());
					i=end;
				}
				// Re-escaping with SqlQuote restores the doubled quotes that the parser folded, so
				// every output item is a SQL literal however the input wrote it.
				if(sb.Length>0) sb.Append(',');
				sb.Append("'"+SqlQuote(item.ToString())+"'");
				// Steps past the comma. A trailing comma therefore ends the loop without adding an
				// empty item, so "A," gives 'A'.
				i++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Lazily creates the ProjectAccess on the account connection string and reuses it. Reuse
		/// keeps its ShareString readable after CheckItem fails, as the relation-data update
		/// overload relies on.
		/// </summary>
		private ProjectAccess GetProjectAccess()
		{
			if(itemAccess==null)
			{
				itemAccess=new ProjectAccess(AccountSqlConnectionString);
			}
			return itemAccess ;
		}

		/// <summary>
		/// Stored procedure BG_ClearWasteBudgetData, run as the last step of the update methods and
		/// of the two transactional delete methods. Each caller sets its connection and transaction
		/// before executing it.
		/// </summary>
		private SqlCommand GetClearWasteDataCommand()
		{
			if(clearWasteDataCommand==null)
			{
				clearWasteDataCommand=new SqlCommand("[BG_ClearWasteBudgetData]",GetSqlConnection());
				clearWasteDataCommand.CommandType=System.Data.CommandType.StoredProcedure ;
				
			}
			return clearWasteDataCommand ;
		}
		private SqlCommand GetLoadCommand()
		{
			if(loadCommand==null)
			{
				string  sCmd;
				// Inner join with BG_Target, so a formula whose target code has no BG_Target row
				// is left out. cTargetName concatenates the target's two name columns. Rows are
				// sorted by bTypeFlag and then by the three caliber codes.
				sCmd="SELECT dbo.BG_Formula.cItemCode, dbo.BG_Formula.cTargetCode, dbo.BG_Target.cLatitudeName3 + dbo.BG_Target.cLatitudeName4 AS cTargetName,"
					+"cCaliberKey1, dbo.BG_Formula.cCaliberCode1,  "
					+"cCaliberKey2,dbo.BG_Formula.cCaliberCode2,cCaliberKey3, dbo.BG_Formula.cCaliberCode3,  "
					+"dbo.BG_Formula.cExpression, dbo.BG_Formula.bTypeFlag "
					+"FROM dbo.BG_Formula INNER JOIN dbo.BG_Target ON dbo.BG_Formula.cTargetCode = dbo.BG_Target.cTargetCode where "
					+"dbo.BG_Formula.cItemCode="+cItemCode_Parm+ " order by bTypeFlag, cCaliberCode1, cCaliberCode2, cCaliberCode3";
				
				loadCommand=new SqlCommand(sCmd,GetSqlConnection());
				loadCommand.CommandType =System.Data.CommandType.Text ;
				// Only the item-code parameter is declared; GetFormulaDataByProjectID and
				// GetFormulaData set its value before each fill.
				loadCommand.Parameters.Add(new SqlParameter(cItemCode_Parm,System.Data.SqlDbType.VarChar,20));			
			}
			return loadCommand;
		}

		private SqlCommand GetUpdateCommand()
		{
			if(updateCommand==null)
			{
				// The statement is keyed on cFormulaId, cItemCode and bTypeFlag together, so a row
				// changes only when all three match.
				string sCmd="update bg_formula set "+
					"ctargetcode="+cTargetCode_Parm+","+
					"cCaliberKey1="+cCaliberKey1_Parm+","+
					"cCaliberCode1="+cCaliberCode1_Parm+","+
					"cCaliberKey2="+cCaliberKey2_Parm+","+
					"cCaliberCode2="+cCaliberCode2_Parm+","+
					"cCaliberKey3="+cCaliberKey3_Parm+","+
					"cCaliberCode3="+cCaliberCode3_Parm+","+
					"cClassID=@@cClasssID,"+					
					"cExpression="+cExpression_Parm+
					" where cFormulaId="+cFormulaId_Parm+" and cItemCode="+cItemCode_Parm+" and bTypeFlag="+bTypeFlag_Parm ;
				updateCommand=new SqlCommand(sCmd,GetSqlConnection());
				updateCommand.CommandType =System.Data.CommandType.Text ;
				updateCommand.Parameters.Add(cFormulaId_Parm ,System.Data.SqlDbType.UniqueIdentifier);
				updateCommand.Parameters.Add(cItemCode_Parm, System.Data.SqlDbType.VarChar ,20);
				updateCommand.Parameters.Add(cTargetCode_Parm, System.Data.SqlDbType.VarChar, 4);
				updateCommand.Parameters.Add(cCaliberKey1_Parm, System.Data.SqlDbType.VarChar, 20);
				updateCommand.Parameters.Add(cCaliberCode1_Parm, System.Data.SqlDbType.VarChar, 50);
				updateCommand.Parameters.Add(cCaliberKey2_Parm, System.Data.SqlDbType.VarChar, 20);
				updateCommand.Parameters.Add(cCaliberCode2_Parm, System.Data.SqlDbType.VarChar, 50);
				updateCommand.Parameters.Add(cCaliberKey3_Parm, System.Data.SqlDbType.VarChar, 20);
				updateCommand.Parameters.Add(cCaliberCode3_Parm, System.Data.SqlDbType.VarChar, 50);
				updateCommand.Parameters.Add(cExpression_Parm, System.Data.SqlDbType.VarChar, 4000);
				updateCommand.Parameters.Add(cClassId_Parm, System.Data.SqlDbType.VarChar, 60);
				updateCommand.Parameters.Add(bTypeFlag_Parm, System.Data.SqlDbType.Bit);

				updateCommand.Parameters[cFormulaId_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cItemCode_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cTargetCode_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cCaliberKey1_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cCaliberCode1_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cCaliberKey2_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cCaliberCode2_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cCaliberKey3_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cCaliberCode3_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cExpression_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[cClassId_Parm].SourceColumn ="cFormulaID";
				updateCommand.Parameters[bTypeFlag_Parm].SourceColumn ="cFormulaID";



			}
			return updateCommand;
		}
		/// <summary>
		/// Cached insert that adapter.Update runs once per Added row in the update methods.
		/// </summary>
		private SqlCommand GetInsertCommand()
		{
			if(insertCommand==null)
			{
				// cFormulaId is not among the inserted columns; every other formula column is
				// supplied from the row.
				string sCmd="insert into bg_formula(cItemCode,cTargetCode,"
					+ "cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,cCaliberKey3,cCaliberCode3,"
					+"cExpression,cClassId,bTypeFlag)"
					+" values("+cItemCode_Parm+","+cTargetCode_Parm+","
					+cCaliberKey1_Parm+","+cCaliberCode1_Parm+","+cCaliberKey2_Parm+","+cCaliberCode2_Parm+","+cCaliberKey3_Parm+","+cCaliberCode3_Parm+","
					+cExpression_Parm+","+cClassId_Parm+","+bTypeFlag_Parm +")";
				insertCommand=new SqlCommand(sCmd,GetSqlConnection());
				insertCommand.CommandType =System.Data.CommandType.Text ;
				
				insertCommand.Parameters.Add(cItemCode_Parm ,System.Data.SqlDbType.VarChar ,20);
				insertCommand.Parameters.Add(cTargetCode_Parm, System.Data.SqlDbType.VarChar ,4);
				insertCommand.Parameters.Add(cCaliberKey1_Parm, System.Data.SqlDbType.VarChar, 20);
				insertCommand.Parameters.Add(cCaliberCode1_Parm, System.Data.SqlDbType.VarChar, 50);
				insertCommand.Parameters.Add(cCaliberKey2_Parm, System.Data.SqlDbType.VarChar, 20);
				insertCommand.Parameters.Add(cCaliberCode2_Parm, System.Data.SqlDbType.VarChar, 50);
				insertCommand.Parameters.Add(cCaliberKey3_Parm, System.Data.SqlDbType.VarChar, 20);
				insertCommand.Parameters.Add(cCaliberCode3_Parm, System.Data.SqlDbType.VarChar, 50);
				insertCommand.Parameters.Add(cExpression_Parm, System.Data.SqlDbType.VarChar, 4000);
				insertCommand.Parameters.Add(cClassId_Parm, System.Data.SqlDbType.VarChar, 60);
				insertCommand.Parameters.Add(bTypeFlag_Parm, System.Data.SqlDbType.Bit);

				// SourceColumn ties each parameter to a column of the dataset's Bg_formula table,
				// so adapter.Update fills the parameters from each Added row in turn.
				insertCommand.Parameters[cItemCode_Parm].SourceColumn ="cItemCode";
				insertCommand.Parameters[cTargetCode_Parm].SourceColumn ="cTargetCode";
				insertCommand.Parameters[cCaliberKey1_Parm].SourceColumn ="cCaliberKey1";
				insertCommand.Parameters[cCaliberCode1_Parm].SourceColumn ="cCaliberCode1";
				insertCommand.Parameters[cCaliberKey2_Parm].SourceColumn ="cCaliberKey2";
				insertCommand.Parameters[cCaliberCode2_Parm].SourceColumn ="cCaliberCode2";
				insertCommand.Parameters[cCaliberKey3_Parm].SourceColumn ="cCaliberKey3";
				insertCommand.Parameters[cCaliberCode3_Parm].SourceColumn ="cCaliberCode3";
				insertCommand.Parameters[cExpression_Parm].SourceColumn ="cExpression";
				insertCommand.Parameters[cClassId_Parm].SourceColumn ="cCLASSID";
				insertCommand.Parameters[bTypeFlag_Parm].SourceColumn ="bTypeFlag";


			}
			return insertCommand;
		}
		private SqlCommand GetDeleteCommand()
		{
			if(deleteCommand==null)
			{
				string sCmd="delete from bg_formula where cItemCode="+cItemCode_Parm+" and bTypeFlag="+bTypeFlag_Parm;
				deleteCommand=new SqlCommand(sCmd,GetSqlConnection());

      
				deleteCommand.Parameters.Add(cItemCode_Parm,System.Data.SqlDbType.VarChar,20);
				deleteCommand.Parameters[cItemCode_Parm].SourceColumn="cItemCode";

			}
			return deleteCommand ;
		}

		private SqlCommand GetDeleteCommandByTypeFlag()
		{
			if(deleteCommandByTypeFlag==null)
			{
				// Deletes one item's formulas of a single type flag.
				// DeleteFormulaDataByProjectIDAndFlag fills both parameters before running it.
				string sCmd="delete from bg_formula where cItemCode="+cItemCode_Parm+" and bTypeFlag="+bTypeFlag_Parm;
				deleteCommandByTypeFlag=new SqlCommand(sCmd,GetSqlConnection());

      
				deleteCommandByTypeFlag.Parameters.Add(cItemCode_Parm,System.Data.SqlDbType.VarChar,20);
				deleteCommandByTypeFlag.Parameters.Add(bTypeFlag_Parm, System.Data.SqlDbType.Bit);

				deleteCommandByTypeFlag.Parameters[cItemCode_Parm].SourceColumn="cItemCode";
				deleteCommandByTypeFlag.Parameters[bTypeFlag_Parm].SourceColumn="bTypeFlag";

			}
			return deleteCommandByTypeFlag ;
		}
		/// <summary>
		/// Builds the shared adapter around the load command and maps the default source table
		/// "Table" to "Bg_formula". Fill and Update calls that name no table, such as Fill(data) in
		/// GetBgFormulaDataByItemList and Update(data) in the update methods, then work against
		/// Bg_formula.
		/// </summary>
		public FormulaAccess(string AccountSqlConnectionString):base(AccountSqlConnectionString)
		{
			this.adapter = new System.Data.SqlClient.SqlDataAdapter(this.GetLoadCommand());
			this.adapter.TableMappings.Add("Table", "Bg_formula");
		}
		/// <summary>
		/// 返回基本公式数据
		/// </summary>
		/// <param name="ProjectId">预算科目编码</param>
		/// <returns></returns>
		public FormulaData GetFormulaDataByProjectID(string ProjectId)
		{
			try
			{
				FormulaData data=new FormulaData();
				// Resets SelectCommand to the cached load command, because other reads leave ad
				// hoc commands on the shared adapter.
				adapter.SelectCommand=GetLoadCommand();
				adapter.SelectCommand.Parameters[cItemCode_Parm].Value= ProjectId;
				// Fill opens and closes the connection itself when it is closed, so no explicit
				// Open is needed here.
				adapter.Fill(data,"Bg_formula");
				return data ;
			}
			catch(Exception exp)
			{
				// The wrapper takes the original message but the original's own InnerException,
				// not the caught exception itself.
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}

		}

		/// <summary>
		/// 从后台获取不包含任何数据的数据集
		/// </summary>
		/// <returns></returns>
		public FormulaData GetFormulaData()
		{
			try
			{
				FormulaData data=new FormulaData();
				// SelectCommand is not reset first, so this parameter lookup needs the load
				// command to be current. The load query compares with =, so "%" matches only an
				// item code that is literally a percent sign. The fill returns the Bg_formula
				// columns plus any rows stored under that exact code.
				adapter.SelectCommand.Parameters[cItemCode_Parm].Value="%" ;
				
				adapter.Fill(data,"Bg_formula");
				return data ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}

		}

		/// <summary>
		/// 返回基本公式数据
		/// </summary>
		/// <param name="data">预算科目数据对象</param>
		/// <returns></returns>
		public FormulaData GetFormulaDataByProjectData(ProjectData data)
		{
			
			FormulaData rtdata;
			try
			{
				rtdata=new FormulaData();
				string sCaliberCodes="";
				foreach(DataRow row in data.Rows)
				{
					// Each row's key column, named by ProjectData.c_strDataID[0], becomes one
					// quoted literal with a trailing comma; for example, rows 01 and 02 give
					// '01','02', before the last comma is cut.
					sCaliberCodes+="'"+SqlQuote(row[ProjectData.c_strDataID[0].ToString()].ToString())+"',";
				}
				// With no rows the string is empty, so Substring receives a length of -1 and
				// throws; the catch turns that into an AppException.
				sCaliberCodes=sCaliberCodes.Substring(0,sCaliberCodes.Length-1);
				// Replaces the shared adapter's SelectCommand with this ad hoc query, which stays
				// there for later calls.
				adapter.SelectCommand=new SqlCommand("SELECT * FROM BG_Formula where citemcode in("+sCaliberCodes+")",GetSqlConnection());
				adapter.Fill(rtdata,"Bg_formula");
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
			return rtdata;
		}


		/// <summary>
		/// 返回含有一个列表中所有科目的基本公式数据(关联公式中相应顺序)
		/// </summary>
		/// <param name="strList">预算科目数据对象</param>
		/// <returns>基本公式数据</returns>
		public FormulaData GetBgFormulaDataByItemList(string strList)
		{
			FormulaData data;
			try
			{
				data=new FormulaData();

				// The right outer join keeps every type-1 formula of the listed items even when no
				// relation has it as its source; MAX(iOrder) is then NULL. Grouping by every
				// formula column gives one row per formula, carrying the highest iOrder among the
				// relations whose source item and source target match it.
				string sCmd="SELECT dbo.BG_Formula.*,  MAX(dbo.BG_ItemRelation.iOrder) AS iOrder FROM dbo.BG_ItemRelation right OUTER JOIN"
					+"	dbo.BG_Formula ON 	dbo.BG_ItemRelation.cSourceItem = dbo.BG_Formula.cItemCode AND 	dbo.BG_ItemRelation.cSourceTarget = dbo.BG_Formula.cTargetCode WHERE (dbo.BG_Formula.cItemCode IN ("+QuotedList(strList)+")) and  bTypeFlag=1 GROUP BY dbo.BG_Formula.cFormulaId, dbo.BG_Formula.cItemCode,  dbo.BG_Formula.cTargetCode, dbo.BG_Formula.cCaliberKey1,  dbo.BG_Formula.cCaliberCode1, dbo.BG_Formula.cCaliberKey2,  dbo.BG_Formula.cCaliberCode2, dbo.BG_Formula.cCaliberKey3,  dbo.BG_Formula.cCaliberCode3, dbo.BG_Formula.cExpression,  dbo.BG_Formula.cClassID, dbo.BG_Formula.bTypeFlag";
				adapter.SelectCommand=new SqlCommand(sCmd,GetSqlConnection());
				// No table name is given, so the constructor's "Table" to "Bg_formula" mapping
				// places the rows in Bg_formula.
				adapter.Fill(data);
				
				return data ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
		}
		/// <summary>
		/// 返回基本公式中科目和指标代码
		/// </summary>
		/// <param name="strList"></param>
		/// <returns></returns>
		public DataTable GetBgFormulaItemAndTargetByItemList(string strList)
		{
			try
			{
				DataTable dt=new DataTable();
				// Grouping by item and target yields each distinct pair once, taken from the
				// type-1 formulas of the listed items.
				string sCmd="SELECT dbo.BG_Formula.cItemCode,dbo.BG_Formula.cTargetCode FROM 	dbo.BG_Formula  WHERE (dbo.BG_Formula.cItemCode IN ("+QuotedList(strList)+")) and  bTypeFlag=1 GROUP BY dbo.BG_Formula.cItemCode,  dbo.BG_Formula.cTargetCode";
				adapter.SelectCommand=new SqlCommand(sCmd,GetSqlConnection());
				// Filling a bare DataTable bypasses the dataset table mapping; the only columns
				// are cItemCode and cTargetCode.
				adapter.Fill(dt);
				
				return dt ;
			}
			catch(Exception exp)
			{
				throw exp;
			}
		}

		public FormulaData GetBgFormulaData()
		{
			try
			{
				FormulaData data=new FormulaData();
				// All type-1 formulas across all items, read on the object's own connection.
				adapter.SelectCommand=new SqlCommand("SELECT * FROM BG_Formula where bTypeFlag=1",GetSqlConnection());
				adapter.Fill(data,"Bg_formula");
				return data ;
			}
			catch(Exception exp)
			{
				throw exp;
			}

		}
		public FormulaData GetBgFormulaData(SqlCommand cmd)
		{
			try
			{
				FormulaData data=new FormulaData();
				// Same query, run on the caller's connection and transaction, so rows written
				// earlier in that uncommitted transaction are visible.
				adapter.SelectCommand=new SqlCommand("SELECT * FROM BG_Formula where bTypeFlag=1",cmd.Connection,cmd.Transaction);
				adapter.Fill(data,"Bg_formula");
				return data ;
			}
			catch(Exception exp)
			{
				throw exp;
			}

		}
		/// <summary>
		/// 更新基本公式数据，加入回滚功能
		/// </summary>
		/// <param name="data">待更新的基本公式集</param>
		/// <returns>布尔值，表示是否更新成功</returns>
		public bool UpdateFormulaData(FormulaData data)
		{
			// The connection is opened here and the transaction is then begun on
			// GetSqlConnection() again. This relies on that method returning the same connection
			// object each time.
			GetSqlConnection().Open();
			SqlTransaction trans=GetSqlConnection().BeginTransaction();
			try
			{
				// Every row is taken to belong to the first row's item: only that item's existing
				// formulas are deleted, for both type flags. An empty table makes Rows[0] throw,
				// which rolls back and rethrows as AppException.
				string deleteCmd="delete from bg_formula where cItemCode='"+SqlQuote(data.Tables[0].Rows[0]["cItemCode"].ToString())+"'";
				SqlCommand cmd=new SqlCommand(deleteCmd,GetSqlConnection(),trans) ;

				// The delete command is handed to the checks first so that they run inside the
				// same transaction. A failed check rolls back and returns false before anything is
				// deleted.
				if(! GetProjectAccess().CheckItem(data.Tables[0].Rows[0]["cItemCode"].ToString(),cmd))
				{
					trans.Rollback();
					return false ;
				}

				// On failure, CheckCaliberIsExists leaves its message in ShareString.
				if(!CheckCaliberIsExists(data,cmd))
				{
					trans.Rollback();
					return false;
				}
				
				// The type and text are set again so the delete runs as written, whatever the
				// checks left on the shared command.
				cmd.CommandType=System.Data.CommandType.Text;
				cmd.CommandText=deleteCmd	;
				cmd.ExecuteNonQuery();
				// The cached commands can still point at a caller's connection from an earlier
				// overload that took a SqlCommand, so they are rebound here.
				GetInsertCommand().Connection=GetSqlConnection();
				GetClearWasteDataCommand().Connection=GetSqlConnection();

				this.adapter.InsertCommand=GetInsertCommand();
				this.adapter.InsertCommand.Transaction =trans;

				// Only Added rows can be written, because the adapter is given just an insert
				// command; a Modified or Deleted row makes Update throw, which rolls everything
				// back. Unchanged rows, such as freshly filled ones, are skipped, so after the
				// delete they are not written back.
				adapter.Update(data);

				GetClearWasteDataCommand().Transaction =trans ;
				// Runs after the insert and inside the same transaction, so its effect commits or
				// rolls back together with the formula changes.
				GetClearWasteDataCommand().ExecuteNonQuery();

				trans.Commit();

				return true ;
			}
			catch(Exception exp)
			{
				trans.Rollback();
				AppException appExp=new AppException(exp.Message,exp);
				throw appExp ;
			}
			finally
			{
				// Closes the connection on every exit, including the early false returns.
				if(GetSqlConnection().State==System.Data.ConnectionState.Open)
				{
					GetSqlConnection().Close();
				}
			}

		}

		/// <summary>
		/// 更新基本公式数据
		/// </summary>
		/// <param name="data"></param>
		/// <param name="cmd1"></param>
		/// <returns></returns>
		public bool UpdateFormulaData(FormulaData data,SqlCommand cmd1)
		{
			// The connection and transaction belong to the caller. Nothing is opened, committed or
			// closed here, and no item or caliber checks run.
			SqlTransaction trans=cmd1.Transaction;
			try
			{
				StringBuilder sb=new StringBuilder() ;
				// Builds a distinct quoted list of the rows' item codes. The duplicate test looks
				// for the quoted code with its trailing comma, so code 01 is not taken as present
				// when '101', is already in the list.
				foreach(DataRow dr in data.Tables[0].Rows)
				{
					if(sb.ToString().IndexOf("'"+SqlQuote(dr["cItemCode"].ToString())+"',")<=-1)
					{
						sb.Append("'"+SqlQuote(dr["cItemCode"].ToString())+"',");
					}
				}
				
				// An empty table skips the delete, and Update then has nothing to insert.
				if(sb.Length>0)
				{
					sb.Remove(sb.Length-1,1);

					string deleteCmd="delete from bg_formula where cItemCode in ("+sb.ToString()+")";
					SqlCommand cmd=new SqlCommand(deleteCmd,cmd1.Connection,trans) ;
				
					cmd.CommandType=System.Data.CommandType.Text;
					cmd.CommandText=deleteCmd	;
					cmd.ExecuteNonQuery();
				}

				this.adapter.InsertCommand=GetInsertCommand();
				this.adapter.InsertCommand.Transaction =trans;
				// The cached insert command is bound to the caller's connection and keeps that
				// binding after the call returns.
				this.adapter.InsertCommand.Connection=cmd1.Connection;

				adapter.Update(data);

				GetClearWasteDataCommand().Connection=cmd1.Connection;
				GetClearWasteDataCommand().Transaction =trans ;
				GetClearWasteDataCommand().ExecuteNonQuery();

				return true ;
			}
			catch(Exception exp)
			{
				// The message is also kept in ShareString. The thrown AppException carries only
				// the message, not the original exception.
				ShareString=exp.Message;
				AppException appExp=new AppException(exp.Message);
				throw appExp ;
			}
		}


		/// <summary>
		/// 更新基本公式数据，加入回滚功能
		/// </summary>
		/// <param name="data">待更新的基本公式集</param>
		/// <returns>布尔值，表示是否更新成功</returns>
		public bool UpdateFormulaData(FormulaData data,ProjectRelationData prdata)
		{
			GetSqlConnection().Open();
			SqlTransaction trans=GetSqlConnection().BeginTransaction();
			try
			{
				string deleteCmd="delete from bg_formula where cItemCode='"+SqlQuote(data.Tables[0].Rows[0]["cItemCode"].ToString())+"'";
				SqlCommand cmd=new SqlCommand(deleteCmd,GetSqlConnection(),trans) ;

				if(! GetProjectAccess().CheckItem(data.Tables[0].Rows[0]["cItemCode"].ToString(),cmd))
				{
					// ProjectAccess's message is copied to this object's ShareString so the caller
					// can see why the item check failed.
					ShareString=GetProjectAccess().ShareString ;
					trans.Rollback();
					// This overload has no finally block, so each exit path closes the connection
					// itself.
					GetSqlConnection().Close();
					return false ;
				}

				if(!CheckCaliberIsExists(data,cmd))
				{
					trans.Rollback();
					GetSqlConnection().Close();
					return false;
				}

				cmd.CommandType=System.Data.CommandType.Text;
				cmd.CommandText=deleteCmd	;
				cmd.ExecuteNonQuery();
				GetInsertCommand().Connection=GetSqlConnection();
				GetClearWasteDataCommand().Connection=GetSqlConnection();

				this.adapter.InsertCommand=GetInsertCommand();
				this.adapter.InsertCommand.Transaction =trans;

				adapter.Update(data);

				// Every relation row is deleted, not only this item's, and prdata is then written
				// back in full. prdata must therefore carry the complete relation set, or other
				// items' relations are lost.
				deleteCmd="delete from bg_itemRelation";
				SqlCommand dCmd=new SqlCommand(deleteCmd,GetSqlConnection(),trans);

				dCmd.CommandType=System.Data.CommandType.Text ;
				dCmd.ExecuteNonQuery() ;

				// One insert per relation row on the reused command; Parameters.Clear runs before
				// each round so that names are not added twice. iOrder is passed as its raw value,
				// so DBNull becomes SQL NULL, while the text columns go through ToString, which
				// turns DBNull into an empty string.
				foreach(System.Data.DataRow row in prdata.Tables[0].Rows)
				{
					deleteCmd="insert into BG_ItemRelation(cSourceItem,cRelationItem,iOrder,cSourceTarget,cRelationTarget) values("
						+cSourceItem_Parm+","
						+cRelationItem_Parm+","
						+iOrder_Parm+","
						+cSourceTarget_Parm+","
						+cRelationTarget_Parm+")";
					dCmd.CommandText=deleteCmd ;
					dCmd.Parameters.Clear();
					dCmd.Parameters.AddWithValue(cSourceItem_Parm,row["cSourceItem"].ToString());
					dCmd.Parameters.AddWithValue(cRelationItem_Parm,row["cRelationItem"].ToString());
					dCmd.Parameters.AddWithValue(iOrder_Parm,row["iOrder"]);
					dCmd.Parameters.AddWithValue(cSourceTarget_Parm,row["cSourceTarget"].ToString());
					dCmd.Parameters.AddWithValue(cRelationTarget_Parm,row["cRelationTarget"].ToString());
					dCmd.ExecuteNonQuery() ;
				}

				// Its Connection was already rebound before the formula insert.
				GetClearWasteDataCommand().Transaction =trans ;
				GetClearWasteDataCommand().ExecuteNonQuery();

				trans.Commit();

				// Closed here on success; the catch closes it after the rollback.
				GetSqlConnection().Close();
				
				return true ;
			}
			catch(Exception exp)
			{
				trans.Rollback();
				if(GetSqlConnection().State==System.Data.ConnectionState.Open)
				{
					GetSqlConnection().Close();
				}
				AppException appExp=new AppException(exp.Message,exp);
				throw appExp ;
			}

		}

		/// <summary>
		/// 更新基本公式数据
		/// </summary>
		/// <param name="data"></param>
		/// <param name="cmd1"></param>
		/// <returns></returns>
		public bool UpdateFormulaData(FormulaData data,ProjectRelationData prdata,SqlCommand cmd1)
		{
			// The caller owns the connection and transaction. This overload also replaces the
			// entire BG_ItemRelation content with prdata.
			SqlTransaction trans=cmd1.Transaction;
			
			try
			{
				StringBuilder sb=new StringBuilder() ;
				foreach(DataRow dr in data.Tables[0].Rows)
				{
					if(sb.ToString().IndexOf("'"+SqlQuote(dr["cItemCode"].ToString())+"',")<=-1)
					{
						sb.Append("'"+SqlQuote(dr["cItemCode"].ToString())+"',");
					}
				}

				// Drops the trailing comma. The second test on sb.Length decides whether any
				// formula delete runs.
				if(sb.Length>0)
				{
					sb.Remove(sb.Length-1,1);
				}
				
				string sCmd;
				if(sb.Length>0)
				{
					sCmd="delete from bg_formula where cItemCode in ("+sb.ToString()+")";
					SqlCommand cmd=new SqlCommand(sCmd,cmd1.Connection,trans) ;
				
					cmd.CommandType=System.Data.CommandType.Text;
					cmd.CommandText=sCmd	;
					cmd.ExecuteNonQuery();
				}

				this.adapter.InsertCommand=GetInsertCommand();
				this.adapter.InsertCommand.Transaction =trans;
				this.adapter.InsertCommand.Connection=cmd1.Connection;

				adapter.Update(data);


				// The whole relation table is cleared inside the caller's transaction, so a later
				// rollback by the caller restores it.
				sCmd="delete from bg_itemRelation";
				SqlCommand dCmd=new SqlCommand(sCmd,cmd1.Connection,trans);

				dCmd.CommandType=System.Data.CommandType.Text ;
				dCmd.ExecuteNonQuery() ;

				foreach(System.Data.DataRow row in prdata.Tables[0].Rows)
				{
					sCmd="insert into BG_ItemRelation(cSourceItem,cRelationItem,iOrder,cSourceTarget,cRelationTarget) values("
						+cSourceItem_Parm+","
						+cRelationItem_Parm+","
						+iOrder_Parm+","
						+cSourceTarget_Parm+","
						+cRelationTarget_Parm+")";
					dCmd.CommandText=sCmd ;
					dCmd.Parameters.Clear();
					dCmd.Parameters.AddWithValue(cSourceItem_Parm,row["cSourceItem"].ToString());
					dCmd.Parameters.AddWithValue(cRelationItem_Parm,row["cRelationItem"].ToString());
					dCmd.Parameters.AddWithValue(iOrder_Parm,row["iOrder"]);
					dCmd.Parameters.AddWithValue(cSourceTarget_Parm,row["cSourceTarget"].ToString());
					dCmd.Parameters.AddWithValue(cRelationTarget_Parm,row["cRelationTarget"].ToString());
					dCmd.ExecuteNonQuery() ;
				}

				// The waste-data procedure runs last, after both tables have been rewritten.
				GetClearWasteDataCommand().Connection=cmd1.Connection;
				GetClearWasteDataCommand().Transaction =trans ;
				GetClearWasteDataCommand().ExecuteNonQuery();

				return true ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp);
				throw appExp ;
			}

		}
		/// <summary>
		/// 基本公式的亏损项目处理
		/// </summary>
		/// <param name="cmd"></param>
		public void DeleteFormulaData(SqlCommand cmd)
		{
			// Overwrites the caller's command type and text, then deletes every type-1 formula of
			// all items inside the caller's transaction.
			cmd.CommandType=System.Data.CommandType.Text ;
			cmd.CommandText="delete from bg_formula where bTypeFlag=1";
			cmd.ExecuteNonQuery();
		}
		/// <summary>
		/// 按编码删除该科目所设定的基本公式，(及关联公式中的数据)
		/// </summary>
		/// <param name="cmd">SqlCommand</param>
		/// <param name="ItemCode">科目编码</param>
		public void DeleteFormulaData(SqlCommand cmd,string ItemCode)
		{
			cmd.CommandType=System.Data.CommandType.Text ;
			
			//删除公式设计中的数据,对关联公式做相应修改
			ProjectRelationData prData=GetProjectRelationData(cmd);
			DataTable dt=prData.Tables[0];
			// The filter picks relations in which the item is either the source or the related
			// item; ItemCode goes into the filter text unchanged.
			DataRow[] rows=dt.Select("cSourceItem='"+ItemCode+"' or cRelationItem='"+ItemCode+"'");

			string ItemCodeList="";
			// Collects the distinct codes on both sides of those relations. Example: relations A→B
			// and C→A with ItemCode A give 'A','B','C'.
			foreach(DataRow row in rows)
			{
				if(ItemCodeList.IndexOf("'"+SqlQuote(row["cSourceItem"].ToString())+"',")<=-1)
				{
					ItemCodeList+="'"+SqlQuote(row["cSourceItem"].ToString())+"',";
				}

				if(ItemCodeList.IndexOf("'"+SqlQuote(row["cRelationItem"].ToString())+"',")<=-1)
				{
					ItemCodeList+="'"+SqlQuote(row["cRelationItem"].ToString())+"',";
				}
			}
			// When ItemCode has no relations only its own formulas are deleted.
			if(ItemCodeList.Length>0)
			{
				// Removes only the relations that touch ItemCode; relations among the other
				// collected items remain.
				cmd.CommandText="delete from bg_ItemRelation where cSourceItem='"+SqlQuote(ItemCode)+"' or cRelationItem='"+SqlQuote(ItemCode)+"'";
				cmd.ExecuteNonQuery();

				ItemCodeList=ItemCodeList.Remove(ItemCodeList.Length-1,1);
				// Deletes the type-1 formulas of every item in the relation group, not just
				// ItemCode's; in the example, those of A, B and C.
				cmd.CommandText="delete from bg_formula where (cItemCode in("+ItemCodeList+") or cItemCode='"+SqlQuote(ItemCode)+"'  ) and bTypeFlag=1";
				cmd.ExecuteNonQuery();
			}
			else
			{
				cmd.CommandText="delete from bg_formula where cItemCode=@cItemCode and bTypeFlag=1";
				// Clears the caller's parameters before binding; the command is left holding
				// @cItemCode after return.
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@cItemCode",ItemCode);
				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// 按一定规则删除数据
		/// </summary>
		/// <param name="ProjectID">科目编码</param>
		/// <param name="bFlag">删除类型</param>
		/// <returns></returns>
		public bool DeleteFormulaDataByProjectIDAndFlag(string ProjectID,bool bFlag)
		{
			// Relies on the same connection identity as the update methods. The cached delete
			// command keeps the connection it was built with and only receives this transaction.
			GetSqlConnection().Open();
			SqlTransaction trans=GetSqlConnection().BeginTransaction();

			try
			{
				GetDeleteCommandByTypeFlag().Transaction=trans ;

				GetDeleteCommandByTypeFlag().Parameters[cItemCode_Parm].Value=ProjectID ;

				GetDeleteCommandByTypeFlag().Parameters[bTypeFlag_Parm].Value=bFlag ;
				
				GetDeleteCommandByTypeFlag().ExecuteNonQuery();

				// For flag true, the item's relations in which it is the source are also removed,
				// in the same transaction; relations in which it is the related item remain.
				if(bFlag)
				{
					
					DeleteProjectRelationDataBySourceProjectID(ProjectID,trans) ;
				}
				GetClearWasteDataCommand().Connection=GetSqlConnection();


				GetClearWasteDataCommand().Transaction =trans ;
				GetClearWasteDataCommand().ExecuteNonQuery();

				trans.Commit();
				GetSqlConnection().Close();
				return true;

			}
			catch(Exception exp)
			{
				// Failures do not throw: the transaction is rolled back, the connection is closed,
				// and the method returns false with the message in ShareString.
				trans.Rollback() ;
				if(GetSqlConnection().State==System.Data.ConnectionState.Open)
				{
					GetSqlConnection().Close();
				}
				ShareString=exp.Message;
				return false ;
			}
		}

		/// <summary>
		/// 按预算科目数据对象中所有对象删除
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool DeleteFormulaDataByProjectData(ProjectData data)
		{
			GetSqlConnection().Open();
			SqlTransaction trans=GetSqlConnection().BeginTransaction();

			try
			{
				string sCaliberCodes="";
				// An empty ProjectData returns false with a message before anything is deleted, so
				// the IN list below is never empty.
				if(data.Rows.Count<=0)
				{
					ShareString="预算项目数据中没有记录" ;
					trans.Rollback();
					GetSqlConnection().Close();
					return false;
				}
				
				foreach(DataRow row in data.Rows)
				{
					sCaliberCodes+="'"+SqlQuote(row[ProjectData.c_strDataID[0].ToString()].ToString())+"',";
				}
				if(sCaliberCodes.Length>0)
				{
					sCaliberCodes=sCaliberCodes.Substring(0,sCaliberCodes.Length-1);
				}

				// Deletes the formulas of both type flags for each listed item, plus the relations
				// in which a listed item is the source.
				string sCmd="delete from Bg_formula where cItemCode in("+sCaliberCodes+")" ;

				SqlCommand cmd=new SqlCommand(sCmd,GetSqlConnection(),trans);
				cmd.ExecuteNonQuery ();
				cmd.CommandText="delete from Bg_ItemRelation where cSourceItem in ("+sCaliberCodes+")";
				cmd.ExecuteNonQuery();
				GetClearWasteDataCommand().Connection=GetSqlConnection();

				GetClearWasteDataCommand().Transaction =trans ;
				GetClearWasteDataCommand().ExecuteNonQuery();

				trans.Commit();
				GetSqlConnection().Close();
				return true;
			}
			catch(Exception exp)
			{
				trans.Rollback() ;
				if(GetSqlConnection().State==System.Data.ConnectionState.Open)
				{
					GetSqlConnection().Close();
				}
				ShareString=exp.Message;
				return false ;
			} 
		}

		/// <summary>
		/// 得到科目列表科目关联的科目列表
		/// </summary>
		/// <param name="ItemList">以','分隔开的列表</param>
		/// <returns></returns>
		public string GetRelationItemList(string ItemList)
		{
			// Null gives an empty string. A blank string is returned unchanged, spaces included,
			// rather than as a quoted list.
			if(ItemList==null)
			{
				return "";
			}
			if(ItemList.Trim()=="")
			{
				return ItemList ;
			}
			try
			{
				string sItems=QuotedList(ItemList);
				// Finds every relation that touches any listed item, on either side.
				string cmd="select distinct cSourceItem,cRelationItem from bg_itemrelation where cSourceItem in ("+sItems+") or cRelationItem in ("+sItems+")";
				SqlDataAdapter ada=new SqlDataAdapter(cmd,GetSqlConnection());
				ProjectRelationData data=new ProjectRelationData();
				ada.Fill(data,"Bg_ItemRelation");
				StringBuilder sb=new StringBuilder();
				// The result is a distinct quoted list of all items on either side of those
				// relations. For example, input A with rows A→B and then C→A gives 'A','B','C'. A
				// listed item with no relations does not appear.
				foreach(DataRow row in data.Tables[0].Rows)
				{
					if(sb.ToString().IndexOf("'"+SqlQuote(row["cSourceItem"].ToString())+"'")<=-1)
					{
						sb.Append("'"+SqlQuote(row["cSourceItem"].ToString())+"',");
					}
					if(sb.ToString().IndexOf("'"+SqlQuote(row["cRelationItem"].ToString())+"'")<=-1)
					{
						sb.Append("'"+SqlQuote(row["cRelationItem"].ToString())+"',");
					}
				}
				if(sb.Length>0)
				{
					sb.Remove(sb.Length-1,1);
				}
				return sb.ToString() ;
			}
			catch(Exception exp)
			{
				throw exp;
			}
		}

		/// <summary>
		/// 取出所有关联公式
		/// </summary>
		/// <returns></returns>
		public ProjectRelationData GetProjectRelationData()
		{
			try
			{
				// All relations in iOrder order, read on the object's own connection, which Fill
				// opens and closes as needed.
				string sCmd="select * from bg_itemRelation order by iorder";
				SqlDataAdapter ada=new SqlDataAdapter(sCmd,GetSqlConnection());

				ProjectRelationData data=new ProjectRelationData();
				ada.Fill(data,"Bg_ItemRelation");
				return data ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
		}

		/// <summary>
		/// 加入一个SqlCommand参数，便于事务处理
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		public ProjectRelationData GetProjectRelationData(SqlCommand cmd)
		{
			try
			{
				string sCmd="select * from bg_itemRelation order by iorder";
				// Runs on the caller's connection and transaction, so relation changes made
				// earlier in that transaction are seen.
				SqlCommand cmd1=new SqlCommand(sCmd,cmd.Connection,cmd.Transaction) ;
				SqlDataAdapter ada=new SqlDataAdapter(cmd1);

				ProjectRelationData data=new ProjectRelationData();
				ada.Fill(data,"Bg_ItemRelation");
				return data ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
	
		}

		/// <summary>
		/// 取出所有关联公式中SourceProjectId的公式
		/// </summary>
		/// <param name="SourceProjectId"></param>
		/// <returns></returns>
		public ProjectRelationData GetProjectRelationDataBySourceProjectID(string SourceProjectId)
		{
			try
			{
				string sCmd;
				// An apostrophe in the input is taken to mean an already quoted list such as
				// 'A','B', which QuotedList turns into an IN list. Otherwise the input is one bare
				// code matched with =.
				if(SourceProjectId.IndexOf("'")>-1)
				{
					sCmd="select * from bg_itemRelation where cSourceItem in ("+QuotedList(SourceProjectId)+") order by iorder";
				}
				else
				{
					sCmd="select * from bg_itemRelation where cSourceItem ='"+SqlQuote(SourceProjectId)+"' order by iorder";
				}
				
				SqlDataAdapter ada=new SqlDataAdapter(sCmd,GetSqlConnection());

				ProjectRelationData data=new ProjectRelationData();
				ada.Fill(data,"Bg_ItemRelation");
				return data ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
	
		}

		/// <summary>
		/// 取出指定投资回关联科目ID
		/// </summary>
		/// <param name="RelationProjectID">销售目编码</param>
		/// <returns></returns>
		public ProjectRelationData GetProjectRelationDataByRelationProjectID(string RelationProjectID)
		{
			try
			{
			
				string sCmd="select * from bg_itemRelation where cRelationItem='"+SqlQuote(RelationProjectID)+"' order by iorder";
				
				SqlDataAdapter ada=new SqlDataAdapter(sCmd,GetSqlConnection());

				ProjectRelationData data=new ProjectRelationData();
				ada.Fill(data,"Bg_ItemRelation");
				return data ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
	
		}

		/// <summary>
		/// Runs on GetSqlConnection() inside the given transaction. The connection must already be
		/// open and the transaction begun on it, as DeleteFormulaDataByProjectIDAndFlag arranges.
		/// </summary>
		public bool DeleteProjectRelationDataBySourceProjectID(string SourceProjectId,SqlTransaction trans)
		{
			try
			{
				string sCmd="delete from bg_itemRelation where cSourceItem='"+SqlQuote(SourceProjectId)+"'";
				
				SqlCommand cmd=new SqlCommand(sCmd,GetSqlConnection(),trans);
				cmd.ExecuteNonQuery();
				
				
				return true ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
		}

		/// <summary>
		/// Does not open the connection, so the caller must already have opened GetSqlConnection();
		/// the delete runs without a transaction.
		/// </summary>
		public bool DeleteProjectRelationDataBySourceProjectID(string SourceProjectId)
		{
			try
			{
				string sCmd="delete from bg_itemRelation where cSourceItem='"+SqlQuote(SourceProjectId)+"'";
				
				SqlCommand cmd=new SqlCommand(sCmd,GetSqlConnection());
				cmd.ExecuteNonQuery();
				
				
				return true ;
			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
		}

		//私有函数接口
		private bool CheckCaliberIsExists(FormulaData data,SqlCommand cmd)
		{
			// Checks the caliber codes of all three slots through an ArchiveAccess built on the
			// caller's command, so the lookups share its connection and transaction.
			ArchiveAccess access=new ArchiveAccess(cmd);

			DataRow[] rows;
			
			// Only rows with a non-null, non-empty code in the slot take part; for example, codes
			// X, '' and null in slot 1 leave a single row.
			rows   =   data.Tables[0].Select("(not cCaliberCode1 is null) and cCaliberCode1<>''");
			DataRow[] rows2   =   data.Tables[0].Select("(not cCaliberCode2 is null) and cCaliberCode2<>''");
			DataRow[] rows3   =   data.Tables[0].Select("(not cCaliberCode3 is null) and cCaliberCode3<>''");

			string[] sCalibers1,sCalibers2,sCalibers3;
			

			// The caliber keys are read from the first row only, so all rows are taken to share
			// the same three keys.
			string caliberKey1=data.Tables[0].Rows[0]["cCaliberKey1"].ToString();
			string caliberKey2=data.Tables[0].Rows[0]["cCaliberKey2"].ToString();
			string caliberKey3=data.Tables[0].Rows[0]["cCaliberKey3"].ToString();
			
			// Slots are checked in the order 1, 2, 3, and the first slot that fails stops the
			// check with its message in ShareString. A slot whose key is empty is skipped,
			// whatever codes its rows hold.
			if(rows.Length>0)
			{
				sCalibers1=new string[rows.Length];
				for(int i=0;i<rows.Length;i++)
				{
					if(caliberKey1.ToString() != "")
					{
						sCalibers1[i]=rows[i]["cCaliberCode1"].ToString();
					}
				}
				if(caliberKey1.ToString() != "")
				{
					// A non-empty string from the archive check is treated as the failure message;
					// empty text counts as success here.
					string flag=access.IsArchiveItemsExist(caliberKey1,sCalibers1).ToString();
					if(flag!="")
					{
						ShareString=flag ;
						return false ;
					}
				}
			}

			if(rows2.Length>0)
			{
				sCalibers2=new string[rows2.Length];
				for(int i=0;i<rows2.Length;i++)
				{
					if(caliberKey2.ToString() != "")
					{
						sCalibers2[i]=rows2[i]["cCaliberCode2"].ToString();
					}
				}
				if(caliberKey2.ToString() != "")
				{
					string flag=access.IsArchiveItemsExist(caliberKey2,sCalibers2).ToString();
					if(flag!="")
					{
						ShareString=flag ;
						return false ;
					}
				}
			}

			if(rows3.Length>0)
			{
				sCalibers3=new string[rows3.Length];
				for(int i=0;i<rows3.Length;i++)
				{
					if(caliberKey3.ToString() != "")
					{
						sCalibers3[i]=rows3[i]["cCaliberCode3"].ToString();
					}
				}
				if(caliberKey3.ToString() != "")
				{
					string flag=access.IsArchiveItemsExist(caliberKey3,sCalibers3).ToString();
					if(flag!="")
					{
						ShareString=flag ;
						return false ;
					}
				}
			}
			
			// Reached when every slot passed, was skipped for an empty key, or had no coded rows.
			return true;

		}

		/// <summary>
		/// 根据项目编码集获取其上级项目编码列表
		/// </summary>
		/// <param name="strList"></param>
		/// <returns></returns>
		public string GetSourceItemListByItemList(string strList)
		{
			try
			{
				// Finds relations whose related item is in the list and returns their source items
				// as a quoted list in iOrder order, keeping duplicates. Example: A→X at order 1,
				// B→X at order 2 and A→Y at order 3, with input X,Y, give 'A','B','A'.
				string cmd="select * from bg_itemRelation where cRelationItem in ("+QuotedList(strList)+") order by iorder";
				SqlDataAdapter ada=new SqlDataAdapter(cmd,GetSqlConnection());

				ProjectRelationData data=new ProjectRelationData();
				ada.Fill(data,"Bg_ItemRelation");

				string sSourceItems="";
				foreach(DataRow row in data.Tables[0].Rows)
				{
					sSourceItems+="'"+SqlQuote(row["cSourceItem"].ToString())+"',";
				}
				// No matches give an empty string.
				if(sSourceItems.Length>0)
				{
					sSourceItems=sSourceItems.Remove(sSourceItems.Length-1,1);
				}

				return sSourceItems;

			}
			catch(Exception exp)
			{
				AppException appExp=new AppException(exp.Message,exp.InnerException);
				throw appExp ;
			}
		}


		/// <summary>
		/// 是否预算内部单位用于公式中
		/// </summary>
		/// <returns></returns>
		public bool IsOrganUsedByFormula()
		{
			try
			{
				// In SQL, AND binds tighter than OR, so a row counts when any of its three slots
				// has the key EntityUnit with a non-empty code.
				string cmd="SELECT COUNT(*) AS icount FROM BG_Formula WHERE (cCaliberKey1 = 'EntityUnit') AND " +
					"(ISNULL(cCaliberCode1, '') <> '') OR"+
					"	(cCaliberKey2 = 'EntityUnit') AND (ISNULL(cCaliberCode2, '') <> '') OR"+
					"	(cCaliberKey3 = 'EntityUnit') AND (ISNULL(cCaliberCode3, '') <> '')";
				// Opened here and closed in the finally block, so the connection must be closed on
				// entry.
				this.GetSqlConnection().Open();

				SqlCommand command =new SqlCommand(cmd,GetSqlConnection());

				// COUNT(*) comes back as an int, so the cast holds.
				int count=(int)command.ExecuteScalar();

				if(count>0)
				{
					return true ;
				}
				
				return false ;

			}
			catch(Exception exp)
			{
				throw exp;
			}
			finally
			{
				this.GetSqlConnection().Close();
			}                                
		}


		/// <summary>
		/// 是否预算内部单位用于公式中
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		public bool IsOrganUsedByFormula(SqlCommand cmd)
		{
			try
			{
				string cmdText="SELECT COUNT(*) AS icount FROM BG_Formula WHERE (cCaliberKey1 = 'EntityUnit') AND " +
					"(ISNULL(cCaliberCode1, '') <> '') OR"+
					"	(cCaliberKey2 = 'EntityUnit') AND (ISNULL(cCaliberCode2, '') <> '') OR"+
					"	(cCaliberKey3 = 'EntityUnit') AND (ISNULL(cCaliberCode3, '') <> '')";


              
				// Overwrites the caller's command text and type, and runs on the caller's
				// connection and transaction.
				cmd.CommandText=cmdText;
				cmd.CommandType=System.Data.CommandType.Text;
				int count=(int)cmd.ExecuteScalar();

				if(count>0)
				{
					return true ;
				}
				
				return false ;

			}
			catch(Exception exp)
			{
				throw exp;
			}
		}

		#region 进行公式取数计算

		/// <summary>
		/// Turns the given command into a call of BG_Expr_InsertTmpBudgetData with 21 typed
		/// parameters: the item and target codes, three caliber key/code pairs, the version code
		/// and twelve period values. Parameters are added rather than replaced, so the collection
		/// must be empty on entry; CalcDefaultFormula clears it after each pass.
		/// </summary>
		private void GetInsertTmpBudgetDataCommand(ref SqlCommand cmd)
		{
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.CommandText="[BG_Expr_InsertTmpBudgetData]";

			cmd.Parameters.Add("@itemCode",SqlDbType.VarChar,20);
			cmd.Parameters.Add("@targetCode",SqlDbType.Char,4);
			cmd.Parameters.Add("@caliberKey1",SqlDbType.VarChar,20);
			cmd.Parameters.Add("@caliberCode1",SqlDbType.VarChar,50);
			cmd.Parameters.Add("@caliberKey2",SqlDbType.VarChar,20);
			cmd.Parameters.Add("@caliberCode2",SqlDbType.VarChar,50);
			cmd.Parameters.Add("@caliberKey3",SqlDbType.VarChar,20);
			cmd.Parameters.Add("@caliberCode3",SqlDbType.VarChar,50);
			cmd.Parameters.Add("@versionCode",SqlDbType.VarChar,6);
			cmd.Parameters.Add("@period1",SqlDbType.Decimal);
			cmd.Parameters.Add("@period2",SqlDbType.Decimal);
			cmd.Parameters.Add("@period3",SqlDbType.Decimal);
			cmd.Parameters.Add("@period4",SqlDbType.Decimal);
			cmd.Parameters.Add("@period5",SqlDbType.Decimal);
			cmd.Parameters.Add("@period6",SqlDbType.Decimal);
			cmd.Parameters.Add("@period7",SqlDbType.Decimal);
			cmd.Parameters.Add("@period8",SqlDbType.Decimal);
			cmd.Parameters.Add("@period9",SqlDbType.Decimal);
			cmd.Parameters.Add("@period10",SqlDbType.Decimal);
			cmd.Parameters.Add("@period11",SqlDbType.Decimal);
			cmd.Parameters.Add("@period12",SqlDbType.Decimal);

		
			
		}

		/// <summary>
		/// Copies one budget row into those parameters. Codes go through ToString, so DBNull
		/// becomes an empty string; period values are passed as stored, so a DBNull period reaches
		/// the procedure as NULL.
		/// </summary>
		private void BindParmRow(ref SqlCommand cmd,DataRow row)
		{
			cmd.Parameters["@itemCode"].Value=row["cItemCode"].ToString();
			cmd.Parameters["@targetCode"].Value=row["cTargetCode"].ToString();
			cmd.Parameters["@caliberKey1"].Value=row["cCaliberKey1"].ToString();
			cmd.Parameters["@caliberCode1"].Value=row["cCaliberCode1"].ToString();
			cmd.Parameters["@caliberKey2"].Value=row["cCaliberKey2"].ToString();
			cmd.Parameters["@caliberCode2"].Value=row["cCaliberCode2"].ToString();
			cmd.Parameters["@caliberKey3"].Value=row["cCaliberKey3"].ToString();
			cmd.Parameters["@caliberCode3"].Value=row["cCaliberCode3"].ToString();
			cmd.Parameters["@versionCode"].Value=row["cVersionCode"].ToString();
			cmd.Parameters["@period1"].Value=row["fPeriod1"];
			cmd.Parameters["@period2"].Value=row["fPeriod2"];
			cmd.Parameters["@period3"].Value=row["fPeriod3"];
			cmd.Parameters["@period4"].Value=row["fPeriod4"];
			cmd.Parameters["@period5"].Value=row["fPeriod5"];
			cmd.Parameters["@period6"].Value=row["fPeriod6"];
			cmd.Parameters["@period7"].Value=row["fPeriod7"];
			cmd.Parameters["@period8"].Value=row["fPeriod8"];
			cmd.Parameters["@period9"].Value=row["fPeriod9"];
			cmd.Parameters["@period10"].Value=row["fPeriod10"];
			cmd.Parameters["@period11"].Value=row["fPeriod11"];
			cmd.Parameters["@period12"].Value=row["fPeriod12"];
		}


		/// <summary>
		/// Builds a new call of BG_Expr_CalcDefault on GetSqlConnection(), which during
		/// CalcDefaultFormula is the session that holds #BudgetData. The timeout is 1200 seconds.
		/// sTarget4 is the one-character suffix "1" to "3", and CaliberCode1 is empty when the rows
		/// did not share one.
		/// </summary>
		private SqlCommand GetCalcExprCommand(string ItemCode,string VersionCode,string CaliberCode1,string sTarget4)
		{
			SqlCommand cmd=new SqlCommand("[BG_Expr_CalcDefault]",GetSqlConnection());
			cmd.CommandTimeout=1200;
			cmd.CommandType=System.Data.CommandType.StoredProcedure;

			cmd.Parameters.Add("@sItemCode",SqlDbType.VarChar,20);
			cmd.Parameters.Add("@sVersionCode",SqlDbType.VarChar,6);
			cmd.Parameters.Add("@sCaliberCode1",SqlDbType.VarChar,50);
			cmd.Parameters.Add("@sTarget4",SqlDbType.Char,1);

			cmd.Parameters["@sItemCode"].Value=ItemCode;
			cmd.Parameters["@sVersionCode"].Value=VersionCode;
			cmd.Parameters["@sCaliberCode1"].Value=CaliberCode1;
			cmd.Parameters["@sTarget4"].Value=sTarget4;

			return cmd;
		}

		/// <summary>
		/// Merges the procedure's result rows back into the budget table; an empty result changes
		/// nothing.
		/// </summary>
		private void BindBudgetData(ref BudgetData data,DataTable table)
		{
			if(table.Rows.Count<=0)
			{
				return ;
			}
			// The first result column is dropped so that the remaining columns line up by position
			// with data.Tables[0], since ItemArray is loaded positionally.
			table.Columns.RemoveAt(0);
			foreach(DataRow row in table.Rows)
			{
				// With false, LoadDataRow updates the row with a matching primary key if the table
				// has one and otherwise adds a row; either way the change stays pending.
				data.Tables[0].LoadDataRow(row.ItemArray,false);
			}

			// Finds this item's rows in Deleted state, using the first result row's cItemCode.
			// AcceptChanges on a Deleted row detaches it, so those rows no longer show as pending
			// deletions.
			DataRow[] temp=data.Tables[0].Select("cItemCode='"+table.Rows[0]["cItemCode"].ToString()+"'","cItemCode",DataViewRowState.Deleted);
			foreach(DataRow row in temp)
			{
				row.AcceptChanges();
			}
		}

		/// <summary>
		/// Runs the default-formula calculation for one item and version, changing data in place.
		/// It returns true on completion and otherwise throws. TargetList entries are compared by
		/// ArrayList.IndexOf, that is by Equals, so they must be strings such as "1111".
		/// </summary>
		public bool CalcDefaultFormula(ArrayList TargetList, ref BudgetData data,string ItemCode,string VersionCode)
		{
			// SELECT INTO with a false condition creates #BudgetData with the columns of
			// BG_FormBgDatas and no rows. The temp table lives only in this connection's session,
			// so the connection stays open across all passes.
			string sCmd="select * into #BudgetData from BG_FormBgDatas where 1=2";
			SqlCommand cmd=new SqlCommand(sCmd,GetSqlConnection());
			GetSqlConnection().Open();

			try
			{
				// One pass per suffix 1, 2 and 3. Each pass creates a fresh #BudgetData, runs Calc
				// for target codes ending in that digit, and drops the table before the next pass,
				// since a second SELECT INTO into an existing table would fail.
				for(int cTarget4=1;cTarget4<=3;cTarget4++)
				{
					//将每个公式对应的指标先备份到临时指标数据表
					cmd.CommandText=sCmd ;
					cmd.CommandType=System.Data.CommandType.Text;
					cmd.ExecuteNonQuery();

					// The command switches to the insert procedure here, and Calc runs it once for
					// each row it moves.
					GetInsertTmpBudgetDataCommand(ref cmd);

					//开始为该科目设置基本公式
					Calc(TargetList,ref data,ItemCode,VersionCode,ref cmd,cTarget4.ToString().Trim());

					// Parameters are cleared so that the next pass can add them again and the drop
					// runs with none attached.
					cmd.Parameters.Clear();
					cmd.CommandText="drop table #BudgetData";
					cmd.CommandType=System.Data.CommandType.Text;
					cmd.ExecuteNonQuery();

				}

				return true;
			}
			catch(Exception exp)
			{
				// Best-effort drop on failure with its own errors ignored, so the original
				// exception is the one that propagates.
				try
				{
					cmd.CommandText="drop table #BudgetData";
					cmd.CommandType=System.Data.CommandType.Text;
					cmd.ExecuteNonQuery();
				}
				catch{}
				throw exp ;
			}
			finally
			{
				// Closes the connection on every exit.
				GetSqlConnection().Close();
			}
			

		}
		/// <summary>
		/// 为该预算科目设置基本公式
		/// </summary>
		/// <param name="TargetList">该科目对应的指标ID列表，列表中的ID紧密相连</param>
		/// <param name="data">预算数据对象</param>
		/// <param name="ItemCode">科目编码</param>
		/// <param name="VersionCode">版本号</param>
		private bool Calc(ArrayList TargetList,ref BudgetData data,string ItemCode,string VersionCode,ref SqlCommand cmd,string Target4)
		{
			// Handles one suffix of the item's rows; data is changed in place.
			DataTable tableData=data.Tables[0] ;

			// Rows of this item whose target code ends in the suffix, sorted by target code; for
			// example, suffix 2 picks 1112 and 1142 but not 1111. The array is a snapshot, so
			// removing rows from the table inside the loops does not disturb the iteration.
			DataRow[] rows=tableData.Select("cItemCode='"+ItemCode+"' and cTargetCode like '%"+Target4.Trim()+"'","cTargetCode");
			if(rows.Length<=0)
			{
				return true ;
			}

			//检查预算科目是否只对应到一个大流程和内部单位大流程，可以小流程不唯一，如果不以下面的取值为空,为空将在基本公式表库中将按科目大流程,内部单位大流程分别设置基本公式
			//如果大流程下，对应发布和执行两个子流程，则以一个做编号的一组，如果其它情况不唯一则另外一组，基本公式计算设计为各组取各自所消耗的数据
			string cCaliberCode1=rows[0]["cCaliberCode1"].ToString();
			// cCaliberCode1 keeps the first row's value only when every row has it. Any difference
			// sets it to empty, and it is passed to BG_Expr_CalcDefault in that form.
			if(cCaliberCode1!="")
			{
				foreach(DataRow rowCheck in rows)
				{
					if(cCaliberCode1!=rowCheck["cCaliberCode1"].ToString())
					{
						cCaliberCode1="";	
						break;
					}					
				}
			}

			// Receives the rows returned by BG_Expr_CalcDefault.
			DataTable budgetData=new DataTable();

			//之前大流程下有发布、执行和全年，那么以发布的数用随预算编制的,之全年数据用预算执行的数,因为之前是在同一个组中计算
			//这里只对同时有全年，发布，执行三个子流程的数据分成两组，即第一组为全年数据和发布，第二组为全年数据和执行，因为他们的数据具有不确定性

			//如果有全年数据和发布，那么根据下层级的科目按科目定义取对于一定的发布小流程的数，否则根据一个大流程取
			if( TargetList.IndexOf(c_QC+Target4)>=0 && TargetList.IndexOf(c_FS+Target4)>=0 && TargetList.IndexOf(c_QM+Target4) >=0 ||
			   TargetList.IndexOf(c_QC+Target4)>=0 && TargetList.IndexOf(c_FS+Target4)>0)
			{
				
				// Branch test: && binds tighter than ||, so this branch runs when QC, FS and QM
				// entries for the suffix are all present, or when QC is present and FS sits at a
				// position above 0. Example: TargetList 1111, 1121 with suffix 1 enters through
				// the second part.
				foreach(DataRow row in rows)
				{
					// The first three characters give the prefix compared with the constants, and
					// the fourth gives the digit after it, so target codes need at least four
					// characters.
					string subTargetCode=row["cTargetCode"].ToString().Substring(0,3);
					string subTarget4=row["cTargetCode"].ToString().Substring(3,1);
					// In this branch, rows with a QM or LJFS prefix are removed without being
					// sent. Other rows whose fourth character is not 5 are sent to #BudgetData
					// through the insert procedure and then removed.
					if(subTargetCode==c_QM||subTargetCode==c_LJFS)
					{
						if(subTarget4 !="5")
						{
							data.Tables[0].Rows.Remove(row);
							continue;
						}
					}

					if(subTarget4 !="5")
					{
						// Parameters are bound from the row before it is removed from the table,
						// while its values can still be read.
						BindParmRow(ref cmd,row);
						data.Tables[0].Rows.Remove(row);
						cmd.ExecuteNonQuery();
					}

				}
				// Once the moved rows are in #BudgetData, the calculation procedure runs on the
				// same session and its result rows are merged back into data.
				new SqlDataAdapter(GetCalcExprCommand(ItemCode,VersionCode,cCaliberCode1,Target4)).Fill(budgetData);
				BindBudgetData(ref data,budgetData);

				return true ;
			}
			else
			if( TargetList.IndexOf(c_QC+Target4)>=0 && TargetList.IndexOf(c_QM+Target4)>=0)
			{
				// Same pattern when QC and QM entries are present: FS and LJFS rows are dropped
				// and the rest are sent.
				foreach(DataRow row in rows)
				{
					string subTargetCode=row["cTargetCode"].ToString().Substring(0,3);
					string subTarget4=row["cTargetCode"].ToString().Substring(3,1);
					if(subTargetCode==c_FS||subTargetCode==c_LJFS)
					{
						if(subTarget4 !="5")
						{
							data.Tables[0].Rows.Remove(row);
							continue;
						}
					}

					if(subTarget4 !="5")
					{
						BindParmRow(ref cmd,row);
						data.Tables[0].Rows.Remove(row);
						cmd.ExecuteNonQuery();
					}

				}

				new SqlDataAdapter(GetCalcExprCommand(ItemCode,VersionCode,cCaliberCode1,Target4)).Fill(budgetData);
				BindBudgetData(ref data,budgetData);

				return true ;
			}
			else
			if( TargetList.IndexOf(c_FS+Target4)>=0 && TargetList.IndexOf(c_QM+Target4)>=0)
			{
				// When FS and QM entries are present, QC and LJFS rows are dropped instead.
				foreach(DataRow row in rows)
				{
					string subTargetCode=row["cTargetCode"].ToString().Substring(0,3);
					string subTarget4=row["cTargetCode"].ToString().Substring(3,1);
					if(subTargetCode==c_QC||subTargetCode==c_LJFS)
					{
						if(subTarget4 !="5")
						{
							data.Tables[0].Rows.Remove(row);
							continue;
						}
					}

					if(subTarget4 !="5")
					{
						BindParmRow(ref cmd,row);
						data.Tables[0].Rows.Remove(row);
						cmd.ExecuteNonQuery();
					}

				}

				new SqlDataAdapter(GetCalcExprCommand(ItemCode,VersionCode,cCaliberCode1,Target4)).Fill(budgetData);
				BindBudgetData(ref data,budgetData);


				return true ;

			}
			else if(TargetList.IndexOf(c_FS+Target4)>=0)
			{

				//原来较好逻辑，分清哪些是必填的目标代码(红色的，及带5)，取出再计算，其它删除,
				//不合理了,要求有红蓝选项的不一样了，没有明确规定拿红色还是拿蓝色的数
				foreach(DataRow row in rows)
				{
					// Only an FS entry for the suffix: rows with the other three prefixes are
					// dropped, so only FS rows and any prefix outside the four constants reach the
					// temp table.
					string subTargetCode=row["cTargetCode"].ToString().Substring(0,3);
					string subTarget4=row["cTargetCode"].ToString().Substring(3,1);
					if(subTargetCode==c_QM||subTargetCode==c_LJFS||subTargetCode==c_QC)
					{
						if(subTarget4 !="5")
						{
							data.Tables[0].Rows.Remove(row);
							continue;
						}
					}

					if(subTarget4 !="5")
					{
						BindParmRow(ref cmd,row);
						data.Tables[0].Rows.Remove(row);
						cmd.ExecuteNonQuery();
					}

				}

				new SqlDataAdapter(GetCalcExprCommand(ItemCode,VersionCode,cCaliberCode1,Target4)).Fill(budgetData);
				BindBudgetData(ref data,budgetData);

				return true ;
			}
			else if(TargetList.IndexOf(c_QC+Target4)>=0)
			{
				// Only a QC entry: QM, FS and LJFS rows are dropped.
				foreach(DataRow row in rows)
				{
					string subTargetCode=row["cTargetCode"].ToString().Substring(0,3);
					string subTarget4=row["cTargetCode"].ToString().Substring(3,1);
					if(subTargetCode==c_QM||subTargetCode==c_FS||subTargetCode==c_LJFS)
					{
						if(subTarget4 !="5")
						{
							data.Tables[0].Rows.Remove(row);
							continue;
						}
					}

					if(subTarget4 !="5")
					{
						BindParmRow(ref cmd,row);
						data.Tables[0].Rows.Remove(row);
						cmd.ExecuteNonQuery();
					}

				}

				new SqlDataAdapter(GetCalcExprCommand(ItemCode,VersionCode,cCaliberCode1,Target4)).Fill(budgetData);
				BindBudgetData(ref data,budgetData);

				return true ;
			}
			else if(TargetList.IndexOf(c_QM+Target4)>=0)
			{
				// Only a QM entry: FS, LJFS and QC rows are dropped.
				foreach(DataRow row in rows)
				{
					string subTargetCode=row["cTargetCode"].ToString().Substring(0,3);
					string subTarget4=row["cTargetCode"].ToString().Substring(3,1);
					if(subTargetCode==c_FS||subTargetCode==c_LJFS||subTargetCode==c_QC)
					{
						if(subTarget4 !="5")
						{
							data.Tables[0].Rows.Remove(row);
							continue;
						}
					}

					if(subTarget4 !="5")
					{
						BindParmRow(ref cmd,row);
						data.Tables[0].Rows.Remove(row);
						cmd.ExecuteNonQuery();
					}

				}

				new SqlDataAdapter(GetCalcExprCommand(ItemCode,VersionCode,cCaliberCode1,Target4)).Fill(budgetData);
				BindBudgetData(ref data,budgetData);

				return true ;
			}

			// No prefix for the suffix appears in TargetList, so data is left as it is, nothing is
			// calculated, and #BudgetData stays empty for this pass.
			return true;

		}

		#endregion


	}
}
