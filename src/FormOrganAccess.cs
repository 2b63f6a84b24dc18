/*
 * Reads and writes the rows of BG_FormOrgan, each linking one form code to one organ code, and
 * joins them to BG_Form and BG_Organ to return forms, organs or name pairs. Most SQL commands are
 * built lazily from Transaction.NewCommand and cached in fields, and their parameter values are
 * set again on each use. Public read methods open Transaction, run one command through a reader,
 * bind each row into a FormOrgan, Organ or Form object, and close Transaction in finally. The two
 * Update overloads and Delete begin a serializable transaction and commit on success or roll back
 * on an exception. The keyed Update replaces every link of one form or organ and calls several
 * other access classes inside the same transaction.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;
using SELSARO.U8.Budget.Access;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 此类是预算表与编制单位关系表数据存取访问类
	/// </summary>
	public class FormOrganAccess:AccessBase
	{	
		#region SQLParameter
		/// <summary>
		/// Parameter names shared by the commands below; they are always declared as NVarChar of
		/// size 36 for the PKID, 10 for the form code and 18 for the organ code.
		/// </summary>
		private const string cPKID_Parm = "@cPKID";
		private const string cFormCode_Parm = "@cFormCode";
		private const string cOrganCode_Parm = "@cOrganCode";
		#endregion
		#region Field
		/// <summary>
		/// Column names read by BindFormOrgan; cFormCode_Field is also the column read by BindForm,
		/// BindFormForBatchPrint and the two code-list methods.
		/// </summary>
		private const string cPKID_Field = "cPKID";
		private const string cFormCode_Field = "cFormCode";
		private const string cOrganCode_Field = "cOrganCode";
		#endregion
		/// <summary>
		/// Cached commands. mLoadFormCmd is shared by GetLoadFormCmd, GetLoadAllFormCmd and
		/// GetLoadCanUseFormCmd, and mDeleteCmd by the three delete builders, so the SQL a cached
		/// command holds depends on which builder ran last.
		/// </summary>
		private SqlCommand mLoadCmd, mLoadByPKIDCmd, mLoadFormCmd, mLoadOrganCmd, mInsertCmd
			, mDeleteCmd, mUpdateCmd, mLoadFormCmdbyFormCode, mLoadFormCmdbyOrganCode, mLoadFormOrganNameCmd;
		#region Command
		private SqlCommand GetLoadCmd()
		{
			// A command is rebuilt when none is cached, or when a transaction now exists but the
			// cached command was created with no transaction, so it is recreated through
			// Transaction.NewCommand while the transaction exists.
			if (mLoadCmd == null || (Transaction.IsSqlTransactionExist && mLoadCmd.Transaction == null))
			{
				mLoadCmd = Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;
				// The column list is built with a trailing comma that Remove(Length-1,1) strips:
				// "select cPKID,cFormCode,cOrganCode," becomes "select cPKID,cFormCode,cOrganCode
				// from BG_FormOrgan order by cPKID".
				string comText = "select ";
				comText += "cPKID,";
				comText += "cFormCode,";
				comText += "cOrganCode,";
				comText = comText.Remove(comText.Length-1,1) + " from BG_FormOrgan order by cPKID";
				mLoadCmd.CommandText = comText;				
			}
			return mLoadCmd;
		}

		private SqlCommand GetLoadFormCmd(string organCode) 
		{
			// The cache check only guards creating the command and its single parameter;
			// CommandText is assigned on every call because two other builders write different SQL
			// into this same command.
			if (mLoadFormCmd == null || (Transaction.IsSqlTransactionExist && mLoadFormCmd.Transaction == null))
			{
				mLoadFormCmd = Transaction.NewCommand();
				mLoadFormCmd.CommandType = CommandType.Text;
				mLoadFormCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);
			}
			string comText = "select ";
			comText += " f.* ";

			// An inner join, so a link whose form code has no BG_Form row is dropped; all BG_Form
			// columns are returned for BindForm.
			comText += " from BG_FormOrgan fo inner join BG_Form f ";
			comText += " on fo.cFormCode = f.cFormCode ";
			comText += " where fo.cOrganCode = @cOrganCode";

			mLoadFormCmd.CommandText = comText;
			// A null organ code becomes an empty string, so it matches only links whose organ code
			// equals the empty string.
			mLoadFormCmd.Parameters[cOrganCode_Parm].Value = organCode ?? "";
			return mLoadFormCmd;
		}
		//界面上需要显示的是所有的预算方案
		private SqlCommand GetLoadAllFormCmd(string organCode) 
		{
			if (mLoadFormCmd == null || (Transaction.IsSqlTransactionExist && mLoadFormCmd.Transaction == null))
			{
				mLoadFormCmd = Transaction.NewCommand();
				mLoadFormCmd.CommandType = CommandType.Text;
				mLoadFormCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);
			}
			// Prefix match on the organ code with distinct, so a form linked to several organs
			// under the prefix is returned once. Example: "01" matches links of "01", "0101" and
			// "0102". An empty or null code matches every organ.
			string comText = "select distinct  f.cFormCode,f.cFormName,f.iFormType,f.bListForm "
				+ " from BG_FormOrgan fo inner join BG_Form f  "
				+ " on fo.cFormCode = f.cFormCode "
				+ " where fo.cOrganCode like @cOrganCode + '%'";
			mLoadFormCmd.CommandText = comText;
			mLoadFormCmd.Parameters[cOrganCode_Parm].Value = organCode ?? "";
			return mLoadFormCmd;
		}
		private SqlCommand GetLoadFormCmdbyFormCode(string formCode) 
		{
			// Alias f is BG_FormOrgan itself here, so the rows are raw links bound by
			// BindFormOrgan rather than forms.
			if (mLoadFormCmdbyFormCode == null || (Transaction.IsSqlTransactionExist && mLoadFormCmdbyFormCode.Transaction == null))
			{
				mLoadFormCmdbyFormCode = Transaction.NewCommand();
				mLoadFormCmdbyFormCode.CommandType = CommandType.Text;
				string comText = "select ";
				comText += " f.* ";
				comText += " from BG_FormOrgan f ";
				comText += " where f.cFormCode = @cFormCode";
				mLoadFormCmdbyFormCode.CommandText = comText;
				mLoadFormCmdbyFormCode.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);
			}
			mLoadFormCmdbyFormCode.Parameters[cFormCode_Parm].Value = formCode ?? "";
			return mLoadFormCmdbyFormCode;
		}
		private SqlCommand GetLoadFormCmdbyOrganCode(string organCode) 
		{
			if (mLoadFormCmdbyOrganCode == null || (Transaction.IsSqlTransactionExist && mLoadFormCmdbyOrganCode.Transaction == null))
			{
				mLoadFormCmdbyOrganCode = Transaction.NewCommand();
				mLoadFormCmdbyOrganCode.CommandType = CommandType.Text;
				string comText = "select ";
				comText += " f.* ";
				comText += " from BG_FormOrgan f ";
				// Exact match on the organ code; the rows are raw links, unlike GetLoadFormCmd
				// which joins to BG_Form.
				comText += " where f.cOrganCode = @cOrganCode";
				mLoadFormCmdbyOrganCode.CommandText = comText;
				mLoadFormCmdbyOrganCode.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);
			}
			mLoadFormCmdbyOrganCode.Parameters[cOrganCode_Parm].Value = organCode ?? "";
			return mLoadFormCmdbyOrganCode;
		}

		//可选用的预算表
		private SqlCommand GetLoadCanUseFormCmd(string organCode) 
		{
			if (mLoadFormCmd == null || (Transaction.IsSqlTransactionExist && mLoadFormCmd.Transaction == null))
			{
				mLoadFormCmd = Transaction.NewCommand();
				mLoadFormCmd.CommandType = CommandType.Text;
				mLoadFormCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);
			}
			// organ2 is every organ whose code starts with the given code; organ1 is every organ
			// whose code is a prefix of some organ2 code, minus the given organ. Example: for
			// "0102", organ1 can hold "01" and "010201" if those rows exist in bg_organ. Forms
			// with iFormType 0 or 4 linked to any such organ are excluded, so forms that are
			// unlinked or linked only to the given organ itself remain.
			string comText = "select * from dbo.BG_Form where iFormType in (0, 4) and cFormCode not in ("
				+ " select distinct cFormCode from dbo.BG_FormOrgan where cOrganCode in( "
				+ " select distinct organ1.cOrganCode from bg_organ organ1,( "
				+ " select * from bg_organ "
				+ " where cOrganCode like  @cOrganCode+'%' ) organ2 "
				+ " where charindex(organ1.cOrganCode,organ2.cOrganCode)=1 and organ1.cOrganCode <> @cOrganCode)) ";

			mLoadFormCmd.CommandText = comText;
			mLoadFormCmd.Parameters[cOrganCode_Parm].Value = organCode ?? "";
			return mLoadFormCmd;
		}

		private SqlCommand GetLoadOrganCmd(string formCode) 
		{
			// Joins links to BG_Organ and returns every organ column, which BindOrgan needs by
			// name.
			if (mLoadOrganCmd == null || (Transaction.IsSqlTransactionExist && mLoadOrganCmd.Transaction == null))
			{
				mLoadOrganCmd = Transaction.NewCommand();
				mLoadOrganCmd.CommandType = CommandType.Text;
				string comText = "select ";
				comText += " o.* ";
				comText += " from BG_FormOrgan fo inner join BG_Organ o ";
				comText += " on fo.cOrganCode = o.cOrganCode ";
				comText += " where fo.cFormCode = @cFormCode";
				mLoadOrganCmd.CommandText = comText;
				mLoadOrganCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);
			}
			mLoadOrganCmd.Parameters[cFormCode_Parm].Value = formCode ?? "";
			return mLoadOrganCmd;
		}
		private SqlCommand GetLoadCmd(string pkid) 
		{
			// Loads at most the row with this PKID; its callers read only the first row. The pkid
			// value is set as given, with no null replacement.
			if (mLoadByPKIDCmd == null || (Transaction.IsSqlTransactionExist && mLoadByPKIDCmd.Transaction == null))
			{
				string comText = "select ";
				comText += "cPKID,";
				comText += "cFormCode,";
				comText += "cOrganCode,";
				comText = comText.Remove(comText.Length-1,1) + " from BG_FormOrgan where cPKID=@cPKID" + " order by cPKID";
				mLoadByPKIDCmd = Transaction.NewCommand();
				mLoadByPKIDCmd.CommandType = CommandType.Text;
				mLoadByPKIDCmd.CommandText = comText;
				mLoadByPKIDCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
			}
			mLoadByPKIDCmd.Parameters[cPKID_Parm].Value = pkid;				
			return mLoadByPKIDCmd;
		}
		private SqlCommand GetInsertCmd()
		{
			// The insert has no values of its own; callers set the three parameters before each
			// ExecuteNonQuery. Repeated GetInsertCmd calls return this same cached command unless
			// the rebuild condition holds.
			if (mInsertCmd == null || (Transaction.IsSqlTransactionExist && mInsertCmd.Transaction == null))
			{
				mInsertCmd = Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;
				string comText = "insert into BG_FormOrgan(";
				comText += "cPKID,";
				comText += "cFormCode,";
				comText += "cOrganCode,";
				comText = comText.Remove(comText.Length-1,1) + ") values(";
				comText += "@cPKID,";
				comText += "@cFormCode,";
				comText += "@cOrganCode,";
				comText = comText.Remove(comText.Length-1,1) + ")";
				mInsertCmd.CommandText = comText;
				mInsertCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar,36);
				mInsertCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar,10);
				mInsertCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar,18);
			}
			return mInsertCmd;
		}
		private SqlCommand GetDeleteCmd()
		{
			// The extra Contains check is needed because mDeleteCmd may currently hold the
			// form-code or organ-code delete; only a command carrying @cPKID is reused here.
			if (mDeleteCmd == null || !mDeleteCmd.Parameters.Contains(cPKID_Parm) || (Transaction.IsSqlTransactionExist && mDeleteCmd.Transaction == null))
			{
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				mDeleteCmd.CommandText = "Delete from BG_FormOrgan where cPKID=@cPKID";
				mDeleteCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);				
			}
			return mDeleteCmd;
		}
		/// <summary>
		/// Shares mDeleteCmd with GetDeleteCmd and GetDeleteByOrganCodeCmd; each of the three builds
		/// it again when the cached command is another one's (its own parameter is missing).
		/// </summary>
		private SqlCommand GetDeleteByFormCodeCmd()
		{
			if (mDeleteCmd == null || !mDeleteCmd.Parameters.Contains(cFormCode_Parm) || (Transaction.IsSqlTransactionExist && mDeleteCmd.Transaction == null))
			{
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				mDeleteCmd.CommandText = "Delete from BG_FormOrgan where cFormCode=@cFormCode";
				mDeleteCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);				
			}
			return mDeleteCmd;
		}
		private SqlCommand GetDeleteByOrganCodeCmd()
		{
			if (mDeleteCmd == null || !mDeleteCmd.Parameters.Contains(cOrganCode_Parm) || (Transaction.IsSqlTransactionExist && mDeleteCmd.Transaction == null))
			{
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				mDeleteCmd.CommandText = "Delete from BG_FormOrgan where cOrganCode=@cOrganCode";
				mDeleteCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 18);				
			}
			return mDeleteCmd;
		}		
		private SqlCommand GetUpdateCmd()
		{
			// Sets the form and organ codes of the row whose cPKID matches, built with the same
			// trailing-comma trim.
			if (mUpdateCmd == null || (Transaction.IsSqlTransactionExist && mUpdateCmd.Transaction == null))
			{
				mUpdateCmd = Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;
				string comText = "UPdate BG_FormOrgan set ";				
				comText += "cFormCode=@cFormCode,";
				comText += "cOrganCode=@cOrganCode,";
				comText = comText.Remove(comText.Length-1,1) + " where cPKID=@cPKID";
				mUpdateCmd.CommandText = comText;
				mUpdateCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar, 36);
				mUpdateCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar,10);
				mUpdateCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar,18);
			}
			return mUpdateCmd;
		}
		
		private SqlCommand GetLoadFormOrganNameCmd()
		{
			if (mLoadFormOrganNameCmd == null || (Transaction.IsSqlTransactionExist && mLoadFormOrganNameCmd.Transaction == null))
			{
				mLoadFormOrganNameCmd = Transaction.NewCommand();
				mLoadFormOrganNameCmd.CommandType = CommandType.Text;
				// Two derived tables pair each link with its organ name and with its form name,
				// joined on cpkid, so a link missing either its organ or its form is dropped. Rows
				// are ordered by organ code then form code, and columns 0 and 1 are the two names.
				string comText = "select d.cOrganName,e.cFormName,d.cOrganCode,e.cFormCode from ";
				comText += "(select a.cpkid,a.cOrganCode,b.cOrganName ";
				comText += "from bg_formorgan a,bg_organ b  ";
				comText += "where a.cOrganCode = b.cOrganCode )d ";
				comText += "inner join  ";
				comText += "(select s.cpkid,s.cFormCode,c.cFormName  ";
				comText += "from bg_formorgan s,bg_form c  ";
				comText += "where s.cFormCode = c.cFormCode)e  ";
				comText += "on d.cpkid = e.cpkid order by d.cOrganCode,e.cFormCode";
				mLoadFormOrganNameCmd.CommandText = comText;
			}
			return mLoadFormOrganNameCmd;
		}

		#endregion

		/// <summary>
		/// Login data and the transaction wrapper go to AccessBase; this class reaches them through
		/// Transaction and GetLoginData.
		/// </summary>
		public FormOrganAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
		{}
		
		#region Util Method
		private FormOrgan BindFormOrgan(SqlDataReader dr)
		{
			// Convert.ToString turns DBNull into an empty string, so null columns bind as ""
			// rather than null.
			FormOrgan obj = new FormOrgan();
			obj.PKID = Convert.ToString(dr[cPKID_Field]);
			obj.FormCode = Convert.ToString(dr[cFormCode_Field]);
			obj.OrganCode = Convert.ToString(dr[cOrganCode_Field]);
			return obj;
		}
		#endregion
		
		#region Method
		
		/// <summary>
		/// 按键值获取单个机构预算表关系类（如果不存在则返回null）
		/// </summary>
		/// <param name="pkid">PKID</param>
		public FormOrgan GetFormOrgan(string pkid)
		{
			// Open is called before the try, so if it throws, the finally Close does not run for
			// this call.
			Transaction.Open();
			try
			{
				// The reader is closed on both branches before returning.
				SqlDataReader dr = GetLoadCmd(pkid).ExecuteReader();
				if (dr.Read())
				{
					FormOrgan obj = BindFormOrgan(dr);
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
		/// 判断某PKID的关系记录是否存在（存在返回TRUE,不存在返回FALSE）
		/// </summary>
		/// <param name="pkid">PKID</param>
		public bool Contains(string pkid)
		{
			Transaction.Open();
			try
			{
				// Same query as GetFormOrgan; true as soon as one row exists.
				SqlDataReader dr = GetLoadCmd(pkid).ExecuteReader();
				if (dr.Read())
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

		/// <summary>
		/// 根据上级机构代码获取预算表代码
		/// </summary>
		/// <param name="upOrganCode">上级机构代码</param>
		/// <returns></returns>
		public System.Collections.ArrayList GetDownFormCodes(string upOrganCode)
		{
			try
			{
				Transaction.Open();
				
				// A fresh uncached command on each call. Example: "01" returns the distinct codes
				// of forms with bListForm = 0 linked to "01", "0101" and so on; a null code
				// becomes "" and matches every organ.
				SqlCommand comm = Transaction.NewCommand();
				comm.CommandText = "select distinct BG_FormOrgan.cFormCode from BG_FormOrgan,BG_Form where BG_FormOrgan.cOrganCode like @cOrganCode + '%' and BG_FormOrgan.cFormCode = BG_Form.cFormCode and BG_Form.bListForm = 0";
				comm.Parameters.AddWithValue(cOrganCode_Parm, upOrganCode ?? "");

				SqlDataReader drResult = comm.ExecuteReader();
				
				ArrayList alResult = new ArrayList();
				while(drResult.Read())
				{
					alResult.Add(drResult[cFormCode_Field].ToString());
				}
				drResult.Close();

				return alResult;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 根据机构代码获取预算表代码
		/// </summary>
		/// <param name="organCode">机构代码</param>
		/// <returns></returns>
		public System.Collections.ArrayList GetFormCodes(string organCode)
		{
			try
			{
				Transaction.Open();
				
				SqlCommand comm = Transaction.NewCommand();
				// Exact organ match, unlike the prefix match in GetDownFormCodes; the result may
				// be empty but is never null.
				comm.CommandText = "select distinct cFormCode from BG_FormOrgan where cOrganCode = @cOrganCode";
				comm.Parameters.AddWithValue(cOrganCode_Parm, organCode ?? "");

				SqlDataReader drResult = comm.ExecuteReader();
				
				ArrayList alResult = new ArrayList();
				while(drResult.Read())
				{
					alResult.Add(drResult[cFormCode_Field].ToString());
				}
				drResult.Close();

				return alResult;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 获取所有预算机构预算表关系类
		/// </summary>
		public FormOrganCollection GetFormOrgans()
		{
			Transaction.Open();
			try
			{
				FormOrganCollection objs = new FormOrganCollection();
				// Every link in the table, ordered by cPKID.
				SqlDataReader dr = GetLoadCmd().ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindFormOrgan(dr));			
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
		/// 获取不为单元计算设置的预算表
		/// </summary>
		/// <param name="items">ItemCollection 可能为Null</param>
		public FormOrganCollection GetFormOrgansForFactFetch(ItemCollection items)
		{
			//必须是数据项 且 数据项用于单元计算设置
			if (items == null) items = new ItemCollection();
			// Returns links whose form has a BG_FormItemTargetGroup row where item code + '#' +
			// target group equals item code + '#' + the last three characters of a bg_factformula
			// target code. Example: item "A1", group "007" gives "A1#007", which matches a formula
			// with item "A1" and target "T007". The closing ") and bInput = 1" ends the
			// bg_factformula subquery, so bInput filters the BG_FormItemTargetGroup rows.
			Transaction.Open();
			try
			{
                SqlCommand comm = Transaction.NewCommand();
                comm.CommandText = "select * from bg_formorgan where cformCode in\n"
                    + "(\n"
                    + "select distinct cFormCode\n"
                    + "from dbo.BG_FormItemTargetGroup\n"
                    + "where citemcode + '#' + cTargetGroup in\n"
                    + "   (select citemcode + '#' + right(ctargetcode,3) from bg_factformula\n";
                // With no items the bg_factformula rows are not filtered. One item is a prefix
                // match with LIKE, while several are an exact IN list, so prefixes only work with
                // a single item.
                if (items.Count > 0)
                {
                    if (items.Count == 1)
                    {
                        comm.CommandText += "    where citemcode like @cItemCode + '%'";
                        comm.Parameters.AddWithValue("@cItemCode", ((Item)items[0]).ItemCode ?? "");
                    }
                    else
                    {
                        string itemCodes = "";
                        int index = 0;
                        foreach (Item item in items)
                        {
                            // Each item gets its own numbered parameter: @cItemCode0, @cItemCode1,
                            // and so on.
                            string parmName = "@cItemCode" + index.ToString();
                            itemCodes += parmName + ",";
                            comm.Parameters.AddWithValue(parmName, item.ItemCode ?? "");
                            index++;
                        }
                        // Drops the trailing comma: "@cItemCode0,@cItemCode1," becomes
                        // "@cItemCode0,@cItemCode1"; Count > 1 ensures the list is never empty.
                        itemCodes = itemCodes.TrimEnd(',');
                        comm.CommandText += "    where citemcode in (" + itemCodes + ")\n";
                    }
                }
                // This appended text closes both open subqueries whatever branch ran above.
                comm.CommandText += ") and bInput = 1\n)";

				FormOrganCollection objs = new FormOrganCollection();
				SqlDataReader dr = comm.ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindFormOrgan(dr));
				}
				dr.Close();

				return objs;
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
		/// 获取机构列表已选择预算表表单及预算表的名称
		/// </summary>
		public ArrayList GetFormOrganNames()
		{
			Transaction.Open();
			try
			{
				ArrayList arrayObjs = new ArrayList();
				int i = 0;
				// Reads the organ name and form name columns of GetLoadFormOrganNameCmd.
				SqlDataReader dr = GetLoadFormOrganNameCmd().ExecuteReader();
				while (dr.Read())
				{
					// Each entry is organ name and form name joined by one single-quote character.
					arrayObjs.Add(dr.GetString(0) + "'" + dr.GetString(1));
					i++;
				}
				dr.Close();
				
				return arrayObjs;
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
		
		
		
		private Organ BindOrgan(SqlDataReader dr)
		{
			// Reads BG_Organ columns by name, so it fits only readers that select all of them, as
			// GetLoadOrganCmd does.
			Organ objs = new Organ();
			objs.EMail = Convert.ToString(dr["cEMail"]);
			objs.Server = Convert.ToString(dr["cServer"]);
			objs.OrganName = Convert.ToString(dr["cOrganName"]);
			objs.Stamp = Convert.ToString(dr["tStamp"]);
			objs.Mark = Convert.ToString(dr["cMark"]);
			objs.Tel = Convert.ToString(dr["cTel"]);
			objs.Owner = Convert.ToBoolean(dr["bOwner"]);
			objs.UpOrgan = Convert.ToBoolean(dr["bUpOrgan"]);
			objs.AuditAuth = Convert.ToBoolean(dr["bAuditAuth"]);
			objs.Year = Convert.ToString(dr["cYear"]);
			objs.Source = Convert.ToInt16(dr["iSource"]);
			objs.OrganClass = Convert.ToString(dr["cOrganClass"]);
			objs.DataSource = Convert.ToString(dr["cDataSource"]);
			objs.OrganCode = Convert.ToString(dr[cOrganCode_Field]);
			return objs;
		}
		
		/// <summary>
		/// 获取预算表适用的预算机构
		/// </summary>
		/// <param name="formCode">预算表单代码</param>
		public OrganCollection GetOrgansByFormCode(string formCode)
		{
			Transaction.Open();
			try
			{
				OrganCollection objs = new OrganCollection();
				// Organs of every link of this form; a form code with no links gives an empty
				// collection.
				SqlDataReader dr = GetLoadOrganCmd(formCode).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindOrgan(dr));			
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

		private Form BindForm(SqlDataReader dr)
		{
			Form objs = new Form();
			objs.Auditor = dr["cAuditor"].ToString();
			// Reads cCaliberKey1 to cCaliberKey3 in order and skips empty values, including
			// DBNull, which ToString turns into "", so CaliberKeys ends with zero to three
			// entries.
			for(int i=1;i<=3;i++)
			{
				string sCaliberKey = dr["cCaliberKey"+i.ToString()].ToString();
				if(sCaliberKey != "")
				{
					objs.CaliberKeys.Add(sCaliberKey);
				}
			}
			objs.Code = dr[cFormCode_Field].ToString();
			objs.Designer = dr["cDesigner"].ToString();
			objs.GenreCode = dr["cGenreCode"].ToString();
			// Direct casts need exact column types (bit to bool, smallint to short); a DBNull in
			// any of these columns makes the cast throw. iRelativeYear is unboxed as short first
			// and then widened to int.
			objs.IsDynamic = (bool)dr["bDynamic"];
			objs.IsMakingDutyOrganSame = (bool)dr["bMakingDutyOrganSame"];
			objs.MoneyUnit = BGEnum.ToMoneyUnit((short)dr["iMoneyUnit"]);
			objs.Name = dr["cFormName"].ToString();
			objs.RelativeYear = (int)(short)dr["iRelativeYear"];
			objs.Source = BGEnum.ToSourceEnum((short)dr["iSource"]);
			objs.Type = BGEnum.ToFormType((short)dr["iFormType"]);
			return objs;
		}

		/// <summary>
		/// 批量打印中，获取机构适用的预算表
		/// </summary>
		private Form BindFormForBatchPrint(SqlDataReader dr)
		{
			Form objs = new Form();
			// Binds only the four columns selected by GetLoadAllFormCmd, which lacks the other
			// columns BindForm reads.
			objs.Code = dr[cFormCode_Field].ToString();
			objs.Name = dr["cFormName"].ToString();
			objs.Type = BGEnum.ToFormType((short)dr["iFormType"]);
			objs.IsListForm = Convert.ToBoolean(dr["bListForm"]);
			return objs;
		}

		
		/// <summary>
		/// 获取预算机构适用的预算表
		/// </summary>
		/// <param name="organCode">预算机构代码</param>
		public FormCollection GetFormsByOrganCode(string organCode)
		{
			Transaction.Open();
			try
			{
				FormCollection objs = new FormCollection();
				// Exact organ match with every form column, so BindForm can be used.
				SqlDataReader dr = GetLoadFormCmd(organCode).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindForm(dr));			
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
		/// 批量打印中：获取预算机构适用的预算表
		/// </summary>
		/// <param name="organCode">预算机构代码</param>
		public FormCollection GetAllFormsByOrganCode(string organCode)
		{
			Transaction.Open();
			try
			{
				FormCollection objs = new FormCollection();
				// Prefix organ match, so forms of child organs by code are included.
				SqlDataReader dr = GetLoadAllFormCmd(organCode).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindFormForBatchPrint(dr));
				}
				dr.Close();

				return objs;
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
		/// 根据预算表代码查找预算表与预算机构关系记录
		/// </summary>
		/// <param name="formCode">预算表代码</param>
		public FormOrganCollection GetFormOrgansByFormCode(string formCode)
		{
			Transaction.Open();
			try
			{
				FormOrganCollection objs = new FormOrganCollection();
				// Raw links of one form, used by the keyed Update to find removed links.
				SqlDataReader dr = GetLoadFormCmdbyFormCode(formCode).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindFormOrgan(dr));			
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
		/// 根据机构代码查找预算表与预算机构关系记录
		/// </summary>
		/// <param name="organCode">机构代码</param>
		public FormOrganCollection GetFormOrgansByOrganCode(string organCode)
		{
			Transaction.Open();
			try
			{
				FormOrganCollection objs = new FormOrganCollection();
				// Raw links of one organ, used by the keyed Update to find removed links.
				SqlDataReader dr = GetLoadFormCmdbyOrganCode(organCode).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindFormOrgan(dr));			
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
		/// 获取预算机构可选用的预算表
		/// </summary>
		/// <param name="organCode">预算机构代码</param>
		public FormCollection GetCanUseFormsByOrganCode(string organCode)
		{
			Transaction.Open();
			try
			{
				FormCollection objs = new FormCollection();
				// Runs the candidate-form query built in GetLoadCanUseFormCmd and binds each row
				// with BindForm.
				SqlDataReader dr = GetLoadCanUseFormCmd(organCode).ExecuteReader();
				while (dr.Read())
				{
					objs.Add(BindForm(dr));			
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
		/// 判断数据是否合法 存在ture 不存在false 存在交集 throw excptions
		/// </summary>
		/// <param name="objs"></param>
		/// <returns></returns>
		private bool ValidityData(FormOrganCollection objs) 
		{
			//错误表
			FormOrganCollection errors = new FormOrganCollection();
			// A single object is checked with one PKID lookup; any other count, including zero,
			// loads every link. Objects whose PKID is not in the database go nowhere, so errors
			// holds only existing rows.
			if (objs.Count == 1)
			{
				foreach (FormOrgan obj in objs)
				{
					//数据库中的副本
					FormOrgan data = GetFormOrgan(obj.PKID);
					if (data != null) 
						errors.Add(data);
				}
			}
			else
			{
				errors = GetFormOrgans();
			}
			foreach (FormOrgan obj in objs)
			{
				// An empty Stamp marks a new record; if its PKID already exists the method throws
				// "System.Err.Insert".
				if (obj.Stamp.ToString() == "")
				{
					//插入的记录
					if (errors.Contains(obj.PKID))
					{
						throw new Exception("System.Err.Insert");
					}
				}
				else
				{
					//更新的记录 只检测是否存在 不再检测是否与当前时间戳一致
					if (errors.Contains(obj.PKID))
					{
						// A record with a Stamp throws "System.Err.Update" when its PKID exists
						// with a different Stamp; when its PKID is absent, its Stamp is cleared.
						// The method returns true or throws, never false.
						if (obj.Stamp != errors[obj.PKID].Stamp)
						{
							throw new Exception("System.Err.Update");
						}
					}
					else obj.Stamp = "";
				}
			}
            return true;
		}

		/// <summary>
		/// 按预算表代码删除该预算表与所有预算机构的关系 再此基础上增加集合中的记录
		/// </summary>
		/// <param name="objs">预算机构与预算表关系集合</param>
		/// <param name="isFormCodeKey"></param>
		/// <param name="keyCode">指定FormCode</param>
		public void Update(FormOrganCollection objs, bool isFormCodeKey, string keyCode)
		{
			Transaction.Open();
			// Serializable isolation for the read, delete and insert sequence on the key's links.
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				try
				{
					FormOrganCollection oldObjs = null;
					if (isFormCodeKey)
					{
						// Old links must be read before the delete below, which removes them from
						// the table.
						oldObjs = GetFormOrgansByFormCode(keyCode);
					}
					else 
					{
						oldObjs = GetFormOrgansByOrganCode(keyCode);
					}

					if (isFormCodeKey)
					{
						// The second GetDeleteByFormCodeCmd call returns the same cached command,
						// since it now holds @cFormCode, so the value set here is still present
						// when it executes.
						GetDeleteByFormCodeCmd().Parameters[cFormCode_Parm].Value = keyCode;
						GetDeleteByFormCodeCmd().ExecuteNonQuery();
					}
					else 
					{
						// Same pattern for the organ key: the second call reuses the command whose
						// value was just set.
						GetDeleteByOrganCodeCmd().Parameters[cOrganCode_Parm].Value = keyCode;
						GetDeleteByOrganCodeCmd().ExecuteNonQuery();
					}
					
					if (oldObjs.Count > 0) 
					{
						foreach (FormOrgan obj in oldObjs)
						{
							//该预算表与该预算机构是否出现在新集合objs中
							bool isFind = false;
							// A link counts as kept when both codes match a new entry; the PKID is
							// ignored, so a re-sent pair with a new PKID is not treated as
							// removed.
							foreach (FormOrgan tmpObj in objs)
							{
								if (obj.OrganCode == tmpObj.OrganCode && obj.FormCode == tmpObj.FormCode)
								{
									isFind = true;
									break;
								}
							}
							
							//如果老记录中存在新集合中没有的记录则删除相关对象（此时删除的记录一定是两个新旧表中编制机构相同而预算表不同的记录）
							//指标是否同步设置上级机构 如果不相同则认为该对象不存在从而剔除
							FormAccess formAccess = new FormAccess(this.GetLoginData(), this.Transaction);
							// The && short-circuits, so GetForm runs only for removed links; the
							// organ's data for that form is deleted only when the form has
							// IsMakingDutyOrganSame set.
							if (!isFind && formAccess.GetForm(obj.FormCode).IsMakingDutyOrganSame)
							{
								//判断是否可以删除 (注意删除数据时的关联还是需要进行的 主要是AppAccess和各种Rule类中的处理逻辑)
								MakingServiceAccess objAccess = new MakingServiceAccess(GetLoginData(), Transaction);
								bool ret = objAccess.DelOrganData(obj.FormCode, obj.OrganCode);
								if (!ret)
								{
									// A ShareString equal to the "Making.5029" resource text gets
									// a message naming the organ and form codes; any other failure
									// text is wrapped as is. Either exception reaches the catch
									// below and rolls back.
									if (objAccess.ShareString == BudgetResMgr.GetResString("Making.5029"))
									{
										throw new Exception("删除本级编制机构数据时出错(编制机构" + obj.OrganCode + "的" + obj.FormCode + "预算表已经提交)！");
									}
									else
										throw new Exception("删除本级编制机构数据时出错(" + objAccess.ShareString + ")！");
								}
								// List forms also need their list data removed, with the same
								// failure handling.
								if (formAccess.GetForm(obj.FormCode).IsListForm)
								{
                                    //删除相关的表体信息
                                    MakingListAccess MListAccess = new MakingListAccess(GetLoginData(), Transaction);
                                    ret = MListAccess.DelOrganDataForFact(obj.FormCode,obj.OrganCode);
									if (!ret)
									{
										if (MListAccess.ShareString == BudgetResMgr.GetResString("Making.5029"))
										{
											throw new Exception("删除本级编制机构数据时出错(编制机构" + obj.OrganCode + "的" + obj.FormCode + "预算表已经提交)！");
										}
										else
											throw new Exception("删除本级编制机构数据时出错(" + MListAccess.ShareString + ")！");
									}
								}
							}
						}
					}
					//插入更新后的预算机构预算表关系
					foreach (FormOrgan obj in objs)
					{
						// Every link in objs is inserted through the same cached command, with
						// parameter values overwritten for each link.
						GetInsertCmd().Parameters[cPKID_Parm].Value = obj.PKID;
						GetInsertCmd().Parameters[cFormCode_Parm].Value = obj.FormCode;
						GetInsertCmd().Parameters[cOrganCode_Parm].Value = obj.OrganCode;						
						GetInsertCmd().ExecuteNonQuery();
					}

					#region CHC项目 update用
					//同步Chc的预算机构预算表表关系
					FormOrganItemAccess chcAccess = new FormOrganItemAccess(GetLoginData(), Transaction);
					// Sync is given the same collection and key as this call.
					chcAccess.SnyChcFormOrgan(objs, isFormCodeKey, keyCode);
					#endregion

					//指标调整后需要设置计算状态
					CalcFlagAccess calcFlagAccess=new CalcFlagAccess(GetLoginData(), Transaction);
					// Marks that recalculation is needed after the links change.
					calcFlagAccess.SetNeedCalcFlag();

                    CtrlFactDatasAccess ctrlFactDatasAccess = new CtrlFactDatasAccess(this.GetLoginData(), this.Transaction);
				   // By organ key, the control figures are re-saved for the form of the first link
				   // in objs only, and for none when objs is empty.
				   if (isFormCodeKey) 
					  ctrlFactDatasAccess.ReSaveAllCtrlFactDataByFormCode(keyCode);
				   else if (objs.Count > 0)
					  ctrlFactDatasAccess.ReSaveAllCtrlFactDataByFormCode(((FormOrgan)objs.Values[0]).FormCode);

					// Commit comes only after the delete, inserts and every call to the other
					// access classes have succeeded inside this transaction.
					Transaction.Commit();//提交事务
				}
				catch (Exception ex)
				{
					Transaction.RollBack();//回滚事务
					// After rollback, error text is matched by substring in this order. A message
					// naming only BG_FormOrgan contains "BG_Form" and takes the second branch;
					// both mapped errors use code 9999.
					if (ex.Message.IndexOf("BG_Organ") > -1)
					{
						throw new AppException("保存的预算机构不存在，请重新刷新后保存！", 9999);
					}
					else if (ex.Message.IndexOf("BG_Form") > -1)
					{
						throw new AppException("保存的预算表不存在，请重新刷新后保存！", 9999);
					}
					else
						throw ex;
				}
			}
			finally
			{
				Transaction.Close();
			}
		}



		/// <summary>
		/// 仅对集合中的记录进行增接操作 追加的方式向数据库中添加数据（不更新不删除）
		/// </summary>
		/// <param name="objs">预算机构与预算表关系集合</param>
		public void Update(FormOrganCollection objs)
		{
			Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
			try
			{	
				// ValidityData runs outside the inner try, so an exception from it skips RollBack
				// and reaches only the finally Close.
				ValidityData(objs);
				try
				{
					//插入必要的记录
					foreach (FormOrgan obj in objs)
					{
						// Append only: no delete runs, so inserting a PKID that already exists is
						// handled by the check above rather than here.
						GetInsertCmd().Parameters[cPKID_Parm].Value = obj.PKID;
						GetInsertCmd().Parameters[cFormCode_Parm].Value = obj.FormCode;
						GetInsertCmd().Parameters[cOrganCode_Parm].Value = obj.OrganCode;						
						GetInsertCmd().ExecuteNonQuery();
					}
					Transaction.Commit();//提交事务
				}
				catch(Exception ex)
				{
					Transaction.RollBack();//回滚事务
					throw ex;
				}
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 从数据库中删除PKID匹配的记录
		/// </summary>
		/// <param name="pkid">预算表与预算机构关系PKID</param>
		public void Delete(string pkid)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);

			try
			{
				try
				{   //执行删除操作
					// The parameter is set and the command executed through two GetDeleteCmd calls
					// that return the same cached command.
					GetDeleteCmd().Parameters[cPKID_Parm].Value = pkid;
					// Zero affected rows, as for an unknown PKID, is treated as an error, so the
					// transaction is rolled back and the exception rethrown.
					if (GetDeleteCmd().ExecuteNonQuery() <= 0)
					{
						throw new Exception("System.Err.Delete");
					}						
					Transaction.Commit();//提交事务
				}
				catch(Exception ex)
				{
					Transaction.RollBack();//回滚事务
					throw ex;
				}
			}
			finally
			{
				Transaction.Close();
			}
		}
		
		/// <summary>
		/// 判断某预算表的使用机构是否合法
		/// </summary>
		/// <param name="formCode">预算表代码</param>
		/// <param name="organCode">预算机构代码</param>
		public bool IsLegalityMakingOrgan(string formCode, string organCode)
		{ 
			Transaction.Open();
			try
			{
				SqlCommand comm = Transaction.NewCommand();
				// The check passes when the form is linked to the organ itself or to any organ
				// whose code extends the organ's code. Example: a form linked to "0102" is valid for
				// organ "01". charindex(...)=1 means "is a prefix of".
				comm.CommandText = "select distinct bg_organ.cOrganCode from bg_organ "
					+ " inner join (select cOrganCode from bg_formorgan where cFormCode=@cFormCode ) bbb on charindex(bg_organ.cOrganCode,bbb.cOrganCode)=1 "
					+ " and bg_organ.cOrganCode=@cOrganCode order by bg_organ.cOrganCode ";
				// Null codes become empty strings, which match no link unless a row has an empty
				// code.
				comm.Parameters.AddWithValue(cFormCode_Parm, formCode ?? "");
				comm.Parameters.AddWithValue(cOrganCode_Parm, organCode ?? "");
				SqlDataReader drResult = comm.ExecuteReader();

				// Only whether a row exists matters; the order by does not affect the result.
				if (drResult.Read())
				{
					drResult.Close();
					return true;
				}
				else
				{
					drResult.Close();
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
		#endregion
	}
}
