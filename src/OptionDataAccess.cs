/*
 * Reads and writes option rows in the BG_Information table, and runs several clean-up and reset
 * jobs on the budget database. Every public method opens the shared Transaction and closes it in a
 * finally block. Update and Delete also begin a serializable transaction and roll it back on any
 * exception. Update calls ValidityData first, which compares each incoming row's Stamp text with
 * what the server now holds, so that stale edits are refused before anything is written. The
 * clean-up methods reuse one SqlCommand for a fixed sequence of statements.
 */
namespace SELSARO.U8.Budget.Access
{

	using System;
	using System.Data;
	using System.Data.SqlClient;
	using SELSARO.U8.Budget.SystemFramework;
	using SELSARO.U8.Budget.BO;
	using OptionData = SELSARO.U8.Budget.BO.OptionData;
	using System.Collections;
    using System.Collections.Generic;

	/// <summary>
	/// Data access for OptionData. The SqlCommand fields are cached between calls and are built
	/// lazily by the Get…Cmd methods.
	/// </summary>
	public class OptionDataAccess : AccessBase
	{
		/// <summary>
		/// Parameter names shared by the insert, update, delete and single-row load commands. Each
		/// must match a placeholder in the SQL text built below.
		/// </summary>
		private const string cUID_Parm = "@cUID";
		private const string cName_Parm = "@cName";
		private const string cCaption_Parm = "@cCaption";
		private const string cType_Parm = "@cType";
		private const string cValue_Parm = "@cValue";
		private const string cDefault_Parm = "@cDefault";
		private const string bVisible_Parm = "@bVisible";
		private const string bEnable_Parm = "@bEnable";

		/// <summary>
		/// Column names read back by BindOptionData. tStamp is the alias given to the converted
		/// stamp column in both select statements.
		/// </summary>
		private const string cUID_Field = "cUID";
		private const string cName_Field = "cName";
		private const string cCaption_Field = "cCaption";
		private const string cType_Field = "cType";
		private const string cValue_Field = "cValue";
		private const string cDefault_Field = "cDefault";
		private const string bVisible_Field = "bVisible";
		private const string bEnable_Field = "bEnable";
		private const string tStamp_Field = "tStamp";

		private SqlCommand mLoadCmd;
		private SqlCommand mLoadByUIDCmd;
		private SqlCommand mInsertCmd;
		private SqlCommand mDeleteCmd;
		private SqlCommand mUpdateCmd;

		private SqlCommand GetLoadCmd()
		{
			// A cached command is rebuilt when it is missing, or when it has no transaction while
			// one now exists, so a command built before a transaction began is not reused inside
			// it.
			if (mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist){
				mLoadCmd = Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;
				string _sql = "select ";
				_sql +=  "cUID,";
				_sql +=  "cName,";
				_sql +=  "cCaption,";
				_sql +=  "cType,";
				_sql +=  "cValue,";
				_sql +=  "cDefault,";
				_sql +=  "bVisible,";
				_sql +=  "bEnable,";

				// The stamp is sent back as text: converted to money, then to nvarchar with style
				// 2, which gives four decimals and no thousands separators. Stamp therefore holds
				// a string that ValidityData compares with plain equality.
				_sql +=  "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

				// Remove drops the trailing comma left by the last column before the FROM clause
				// is appended; a new column added above must keep its trailing comma.
				_sql = _sql.Remove(_sql.Length - 1, 1) + " from BG_Information order by cUID" ;
				mLoadCmd.CommandText  = _sql;
			}
			return mLoadCmd;
		}

		private SqlCommand GetLoadCmd(string uid)
		{
			string _sql = "select ";
			_sql +=  "cUID,";
			_sql +=  "cName,";
			_sql +=  "cCaption,";
			_sql +=  "cType,";
			_sql +=  "cValue,";
			_sql +=  "cDefault,";
			_sql +=  "bVisible,";
			_sql +=  "bEnable,";

			_sql +=  "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

			_sql = _sql.Remove(_sql.Length - 1, 1) + " from BG_Information where cUID = @cUID order by cUID" ;
			// Unlike the other Get…Cmd methods, this one builds a fresh command on every call,
			// with the uid bound as an 18-character nvarchar, and overwrites mLoadByUIDCmd.
			mLoadByUIDCmd = Transaction.NewCommand();
			mLoadByUIDCmd.CommandType = CommandType.Text;
			mLoadByUIDCmd.CommandText  = _sql;
			mLoadByUIDCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 18);
			mLoadByUIDCmd.Parameters[cUID_Parm].Value = uid;
			return mLoadByUIDCmd;
		}

		private SqlCommand GetInsertCmd()
		{
			// Only the parameter slots are created here; Update fills their values for each row
			// before executing.
			if (mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist){
				mInsertCmd = Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;
				string _sql = "insert into BG_Information(";
				_sql +=  "cUID,";
				_sql +=  "cName,";
				_sql +=  "cCaption,";
				_sql +=  "cType,";
				_sql +=  "cValue,";
				_sql +=  "cDefault,";
				_sql +=  "bVisible,";
				_sql +=  "bEnable,";
				// The first Remove drops the comma after the column list and the second drops the
				// one after the value list, so both lists must keep the same order and count.
				_sql = _sql.Remove(_sql.Length - 1, 1) + ") values(";
				_sql +=  "@cUID,";
				_sql +=  "@cName,";
				_sql +=  "@cCaption,";
				_sql +=  "@cType,";
				_sql +=  "@cValue,";
				_sql +=  "@cDefault,";
				_sql +=  "@bVisible,";
				_sql +=  "@bEnable,";
				_sql = _sql.Remove(_sql.Length - 1, 1) + ")" ;
				mInsertCmd.CommandText  = _sql;

				mInsertCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 18);
				mInsertCmd.Parameters.Add(cName_Parm, SqlDbType.NVarChar, 50);
				mInsertCmd.Parameters.Add(cCaption_Parm, SqlDbType.NVarChar, 50);
				mInsertCmd.Parameters.Add(cType_Parm, SqlDbType.NVarChar, 50);
				mInsertCmd.Parameters.Add(cValue_Parm, SqlDbType.NVarChar, 100);
				mInsertCmd.Parameters.Add(cDefault_Parm, SqlDbType.NVarChar, 100);
				mInsertCmd.Parameters.Add(bVisible_Parm, SqlDbType.Bit);
				mInsertCmd.Parameters.Add(bEnable_Parm, SqlDbType.Bit);
			}
			return mInsertCmd;
		}

		private SqlCommand GetDeleteCmd()
		{
			if (mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist){
				mDeleteCmd = Transaction.NewCommand();
				mDeleteCmd.CommandType = CommandType.Text;
				mDeleteCmd.CommandText = "Delete from BG_Information where cUID = @cUID";
				// The value of @cUID is set by Delete immediately before execution.
				mDeleteCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 18);
			}
			return mDeleteCmd;
		}

		private SqlCommand GetUpdateCmd()
		{
			if (mUpdateCmd == null  || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist){
				mUpdateCmd = Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;
				string _sql = "UPDATE BG_Information set ";
				_sql +=  "cName = @cName,";
				_sql +=  "cCaption = @cCaption,";
				_sql +=  "cType = @cType,";
				_sql +=  "cValue = @cValue,";
				_sql +=  "cDefault = @cDefault,";
				_sql +=  "bVisible = @bVisible,";
				_sql +=  "bEnable = @bEnable,";

				// The update matches on cUID only, so cUID itself is never changed; the stamp is
				// checked beforehand in ValidityData rather than in this WHERE clause.
				_sql = _sql.Remove(_sql.Length - 1, 1) + " where cUID = @cUID" ;
				mUpdateCmd.CommandText  = _sql;
				mUpdateCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 18);
				mUpdateCmd.Parameters.Add(cName_Parm, SqlDbType.NVarChar, 50);
				mUpdateCmd.Parameters.Add(cCaption_Parm, SqlDbType.NVarChar, 50);
				mUpdateCmd.Parameters.Add(cType_Parm, SqlDbType.NVarChar, 50);
				mUpdateCmd.Parameters.Add(cValue_Parm, SqlDbType.NVarChar, 100);
				mUpdateCmd.Parameters.Add(cDefault_Parm, SqlDbType.NVarChar, 100);
				mUpdateCmd.Parameters.Add(bVisible_Parm,SqlDbType.Bit);
				mUpdateCmd.Parameters.Add(bEnable_Parm,SqlDbType.Bit);

			}
			return mUpdateCmd;
		}

		public OptionDataAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
		{
		}

		/// <summary>
		/// Maps the current reader row. Text columns go through Convert.ToString, so a NULL comes
		/// back as an empty string. The two bit columns must not be NULL, because Convert.ToBoolean
		/// cannot convert DBNull.
		/// </summary>
		private OptionData BindOptionData(SqlDataReader dr)
		{
			OptionData objOptionData = new OptionData();
			objOptionData.UID = Convert.ToString(dr[cUID_Field]);
			objOptionData.Name = Convert.ToString(dr[cName_Field]);
			objOptionData.Caption = Convert.ToString(dr[cCaption_Field]);
			objOptionData.Type = Convert.ToString(dr[cType_Field]);
			objOptionData.Value = Convert.ToString(dr[cValue_Field]);
			objOptionData.Default = Convert.ToString(dr[cDefault_Field]);
			objOptionData.Visible = Convert.ToBoolean(dr[bVisible_Field]);
			objOptionData.Enable = Convert.ToBoolean(dr[bEnable_Field]);
			objOptionData.Stamp = Convert.ToString(dr[tStamp_Field]);
			return objOptionData;
		}

		/// <summary>
		/// Returns the first row whose cUID equals uid, or null when there is none.
		/// </summary>
		public OptionData GetOptionData(string uid)
		{
			try
			{
				Transaction.Open();
				SqlDataReader objReader = GetLoadCmd(uid).ExecuteReader();
				if (objReader.Read()){
					OptionData objOptionData = BindOptionData(objReader);
					objReader.Close();
					return objOptionData;
				}
				else{
					objReader.Close();
					return null;
				}
			}
			catch (System.Exception objEx)
			{
				throw (objEx);
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Runs the same single-row query as GetOptionData but only reports whether a row was read.
		/// </summary>
		public bool Contains(string uid)
		{
			Transaction.Open();
			try
			{
				SqlDataReader objReader = GetLoadCmd(uid).ExecuteReader();
				if (objReader.Read())
				{
					objReader.Close();
					return true;
				}
				else
				{
					objReader.Close();
					return false;
				}
			}
			catch (System.Exception objEx)
			{
				throw (objEx);
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Loads the whole table, ordered by cUID, into a new collection; an empty table yields an
		/// empty collection.
		/// </summary>
		public OptionDataCollection GetOptionDatas()
		{
			Transaction.Open();
			try
			{
				OptionDataCollection objOptionDatas = new OptionDataCollection();
				SqlDataReader objReader = GetLoadCmd().ExecuteReader();
				while (objReader.Read())
				{
					objOptionDatas.Add(BindOptionData(objReader));
				}
				objReader.Close();
				return objOptionDatas;
			}
			catch (System.Exception objEx)
			{
				throw (objEx);
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Throws AppException when a row marked new already exists on the server, or when an
		/// existing row's Stamp no longer matches the server's. Otherwise it returns true, possibly
		/// after turning rows deleted on the server into inserts.
		/// </summary>
		private bool ValidityData(OptionDataCollection objs)
		{
			OptionDataCollection objs2 = new OptionDataCollection();
			// With exactly one row only that uid is fetched; with two or more, or with none, the
			// whole table is loaded. For example, three edited rows cause one full GetOptionDatas
			// read.
			if (objs.Count == 1)
			{
				foreach (OptionData obj1 in objs)
				{
					OptionData objNew = GetOptionData(obj1.UID);
					if (objNew != null) objs2.Add(objNew); 
				}
			}
			else
			{
				objs2 = GetOptionDatas();
			}
			foreach (OptionData obj in objs)
			{
				// An empty Stamp marks a row never loaded from the server, so it is treated as an
				// insert.
				if (obj.Stamp.ToString() == "") 
				{
					if (objs2.Contains(obj.UID))
					{
						//服务器端已经添加该参数
						throw new AppException("System.Err.Insert");
					}
				}
				else
				{
					if (objs2.Contains(obj.UID))
					{
						// Any change made on the server since the client loaded the row shows up
						// as a different stamp string.
						if (obj.Stamp != objs2[obj.UID].Stamp)
						{
							//改变了
							throw new AppException("System.Err.Update");
						}
					}
					else 
					{
						// The row has been deleted on the server since it was loaded, so it is
						// marked as new. Update below then inserts this row again.
						obj.Stamp = "";
					}
				}
			}
			return true;
		}

		public void Update(OptionDataCollection objs)
		{
			Transaction.Open();
			// Serializable isolation keeps the rows read by ValidityData from changing before the
			// writes below finish.
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				ValidityData(objs);
				foreach (OptionData obj in objs)
				{
					// The choice is made after ValidityData runs, so a row whose Stamp it cleared
					// is inserted rather than updated.
					SqlCommand cmd = obj.Stamp.ToString() == "" ? GetInsertCmd() : GetUpdateCmd();
					// The insert and update commands declare the same eight parameters, so one
					// block of assignments serves both.
					cmd.Parameters[cUID_Parm].Value = obj.UID;
					cmd.Parameters[cName_Parm].Value = obj.Name;
					cmd.Parameters[cCaption_Parm].Value = obj.Caption;
					cmd.Parameters[cType_Parm].Value = obj.Type;
					cmd.Parameters[cValue_Parm].Value = obj.Value;
					cmd.Parameters[cDefault_Parm].Value = obj.Default;
					cmd.Parameters[bVisible_Parm].Value = obj.Visible;
					cmd.Parameters[bEnable_Parm].Value = obj.Enable;

					cmd.ExecuteNonQuery();
				}
				Transaction.Commit();
			}
			catch (System.Exception objEx)
			{
				Transaction.RollBack();
				throw (objEx);
			}
			finally
			{
				Transaction.Close();
			}
		}

		public void Delete(string uid)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				// GetDeleteCmd returns the same cached command on the second call, so the value
				// set here is still in place when it executes.
				GetDeleteCmd().Parameters[cUID_Parm].Value = uid;
				// When no row matches uid, AppException is thrown; the catch block then rolls the
				// transaction back and rethrows.
				if (GetDeleteCmd().ExecuteNonQuery() <= 0)
				{
					throw new AppException("System.Err.Delete");
				}
				Transaction.Commit();
			}
			catch (System.Exception objEx)
			{
				Transaction.RollBack();
				throw (objEx);
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Runs a fixed sequence of clean-up statements on one command object without calling
		/// Transaction.Begin. Each step runs only if the one before it did not throw.
		/// </summary>
		public void ClearWasteBudgetData()
		{
			Transaction.Open();
			try{ 
				SqlCommand sqlCommand=Transaction.NewCommand();
				sqlCommand.CommandText="[BG_AppClearWasteBudgetData]";
				sqlCommand.CommandType=CommandType.StoredProcedure;
				// The one-hour timeout stays on the command, so the text statement at the next
				// step runs under it too.
				sqlCommand.CommandTimeout=(int)SqlCommandTimeOut.NeedOneHour;
				sqlCommand.ExecuteNonQuery();

				//清理多余的表样数据
				MakingSql sql=new MakingSql();
				// The SQL text comes from MakingSql.GetClearFormDataSql and is run as plain text.
				sqlCommand.CommandText=sql.GetClearFormDataSql();
				sqlCommand.CommandType=CommandType.Text;
				sqlCommand.ExecuteNonQuery();

				//清理多余的列表数据
				sqlCommand.CommandText="[BG_ClearWasteListBudgetData]";
				sqlCommand.CommandType=CommandType.StoredProcedure;
				sqlCommand.CommandTimeout=(int)SqlCommandTimeOut.NeedOneHour;
				sqlCommand.ExecuteNonQuery();

				#region 清理表样中多余的机构

				// FormAccess is given this object's Transaction, so GetForms reads through the
				// same wrapper.
				FormAccess accss=new FormAccess(base.GetLoginData(),this.Transaction );

				FormCollection forms=accss.GetForms();
				sqlCommand.CommandType=CommandType.Text;
				// @formCode is added only after the three earlier statements have run, and then
				// reused by every per-form delete below.
				sqlCommand.Parameters.Add("@formCode",SqlDbType.NVarChar ,10 ); 

                foreach (BO.Form form in forms)
                {
                    // Dynamic forms are skipped; each other form gets two deletes, one on
                    // bg_formfactdatas and one on bg_formbgdatas.
                    if (!form.IsDynamic)
                    {
                        // In this branch the allowed key set joins bg_formorgan and takes
                        // cCaliberCode1 from its organ code. A fact or budget row is deleted when
                        // its item and last three target characters fall in an input target group
                        // of the form, but its full item, target and caliber key does not appear
                        // in that set.
                        if (form.IsMakingDutyOrganSame)//域内机构多统一情况
                        {
                            //清理fct
                            sqlCommand.CommandText = @"delete from bg_formfactdatas 
			 where cffdid in(
			 select cffdid from bg_formfactdatas where  cItemCode+'#'+right(cTargetCode,3)+'#'+ 
			 cCaliberKey1+'#'+cCaliberCode1+
			 cCaliberKey2+'#'+cCaliberCode2+
			 cCaliberKey3+'#'+cCaliberCode3 not in(
				select cItemCode+'#'+cTargetCode+'#'+
				cCaliberKey1+'#'+cCaliberCode1+
				cCaliberKey2+'#'+cCaliberCode2+
				cCaliberKey3+'#'+cCaliberCode3
				from ( 
				select distinct a.cItemCode,right(a.cTargetCode,3) cTargetCode,
				a.cCaliberKey1,b.corganCode cCaliberCode1,
				a.cCaliberKey2,cCaliberCode2,
				a.cCaliberKey3,cCaliberCode3 
				from bg_mkv_budgetquery a inner join
				bg_formorgan b on 
				a.cformcode=b.cformcode
				and bInput=1
				and a.cformCode=@formCode
				)dd ) and cItemCode+'#'+right(cTargetCode,3) 
				in (
				select cItemCode+'#'+ctargetgroup from 
				bg_formitemtargetgroup where cformcode=@formCode and bInput=1
				))";
				sqlCommand.Parameters["@formCode"].Value=form.Code ;
				// The same @formCode value set just above is also used by the bg_formbgdatas
				// delete that follows.
				sqlCommand.ExecuteNonQuery();


							//清理fbt
				sqlCommand.CommandText=@"delete from bg_formbgdatas 
			 where cfbdid in(
			 select cfbdid from bg_formbgdatas where  cItemCode+'#'+right(cTargetCode,3)+'#'+ 
			 cCaliberKey1+'#'+cCaliberCode1+
			 cCaliberKey2+'#'+cCaliberCode2+
			 cCaliberKey3+'#'+cCaliberCode3 not in(
				select cItemCode+'#'+cTargetCode+'#'+
				cCaliberKey1+'#'+cCaliberCode1+
				cCaliberKey2+'#'+cCaliberCode2+
				cCaliberKey3+'#'+cCaliberCode3
				from ( 
				select distinct a.cItemCode,right(a.cTargetCode,3) cTargetCode,
				a.cCaliberKey1,b.corganCode cCaliberCode1,
				a.cCaliberKey2,cCaliberCode2,
				a.cCaliberKey3,cCaliberCode3 
				from bg_mkv_budgetquery a inner join
				bg_formorgan b on 
				a.cformcode=b.cformcode
				and bInput=1
				and a.cformCode=@formCode
				)dd ) and cItemCode+'#'+right(cTargetCode,3) 
				in (
				select cItemCode+'#'+ctargetgroup from 
				bg_formitemtargetgroup where cformcode=@formCode and bInput=1
				))" ;
						sqlCommand.ExecuteNonQuery();


						}
						else//域内机构不统一情况
						{
										//清理fct
							sqlCommand.CommandText=@"delete from bg_formfactdatas 
			 where cffdid in(
			 select cffdid from bg_formfactdatas where  cItemCode+'#'+right(cTargetCode,3)+'#'+ 
			 cCaliberKey1+'#'+cCaliberCode1+
			 cCaliberKey2+'#'+cCaliberCode2+
			 cCaliberKey3+'#'+cCaliberCode3 not in(
				select cItemCode+'#'+cTargetCode+'#'+
				cCaliberKey1+'#'+cCaliberCode1+
				cCaliberKey2+'#'+cCaliberCode2+
				cCaliberKey3+'#'+cCaliberCode3
				from ( 
				select distinct cItemCode,right(cTargetCode,3) cTargetCode,
				cCaliberKey1,cCaliberCode1,
				cCaliberKey2,cCaliberCode2,
				cCaliberKey3,cCaliberCode3 
				from bg_mkv_budgetquery where 
				bInput=1
				and cformCode=@formCode
				)dd )
				and cItemCode+'#'+right(cTargetCode,3) 
				in (
				select cItemCode+'#'+ctargetgroup from 
				bg_formitemtargetgroup where cformcode=@formCode and bInput=1
				))" ;
						sqlCommand.Parameters["@formCode"].Value=form.Code ;
						sqlCommand.ExecuteNonQuery();


							//清理fbt
						sqlCommand.CommandText=@"delete from bg_formbgdatas 
			 where cfbdid in(
			 select cfbdid from bg_formbgdatas where  cItemCode+'#'+right(cTargetCode,3)+'#'+ 
			 cCaliberKey1+'#'+cCaliberCode1+
			 cCaliberKey2+'#'+cCaliberCode2+
			 cCaliberKey3+'#'+cCaliberCode3 not in(
				select cItemCode+'#'+cTargetCode+'#'+
				cCaliberKey1+'#'+cCaliberCode1+
				cCaliberKey2+'#'+cCaliberCode2+
				cCaliberKey3+'#'+cCaliberCode3
				from ( 
				select distinct cItemCode,right(cTargetCode,3) cTargetCode,
				cCaliberKey1,cCaliberCode1,
				cCaliberKey2,cCaliberCode2,
				cCaliberKey3,cCaliberCode3 
				from bg_mkv_budgetquery where 
				bInput=1
				and cformCode=@formCode
				)dd )
				and cItemCode+'#'+right(cTargetCode,3) 
				in (
				select cItemCode+'#'+ctargetgroup from 
				bg_formitemtargetgroup where cformcode=@formCode and bInput=1
				))" ;
						sqlCommand.ExecuteNonQuery();
						}

					}

                }

				#endregion

			}
			catch(System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close ();
			}
		}

		/// <summary>
		/// Runs BG_ClearData for iType and reports the outcome as a return value instead of
		/// throwing. The error text is kept in ShareString.
		/// </summary>
		public bool ClearDataAccess(int iType)
		{
			try
			{
				Transaction.Open();
				Transaction.Begin();

				SqlCommand sqlCommand = Transaction.NewCommand();
				sqlCommand.CommandText = "[BG_ClearData]";
				sqlCommand.CommandType = CommandType.StoredProcedure;
				sqlCommand.Parameters.Add("@iType", SqlDbType.Int);
				sqlCommand.Parameters.Add("@errMsg", SqlDbType.NVarChar, 200);
				sqlCommand.Parameters["@errMsg"].Direction = ParameterDirection.Output;
				sqlCommand.Parameters["@iType"].Value = iType;
				sqlCommand.ExecuteNonQuery();

				// The output text is appended to ShareString rather than assigned. A NULL output
				// becomes an empty string through DBNull's ToString, and text already present in
				// ShareString also makes the check below fail.
				ShareString += sqlCommand.Parameters["@errMsg"].Value.ToString();

				if (ShareString.Length > 0)//如果不等于0，已经出错误
				{
					Transaction.RollBack();
					return false;
				}

				Transaction.Commit();
				return true;
			}
			catch(System.Exception ex)
			{
				// Exceptions are turned into a false return, with the message replacing
				// ShareString.
				ShareString = ex.Message;//存出错信息
				Transaction.RollBack();
				return false;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Empties the three BG_Group tables, then rewrites the stored connection strings of
		/// BG_CtrlAccount and BG_BudgetAccount. All of this happens in one transaction that is
		/// committed only if every step succeeds.
		/// </summary>
		public bool ClearImport()
		{
			try
			{
				Transaction.Open();
				Transaction.Begin();

				SqlCommand sqlCommand = Transaction.NewCommand();
				sqlCommand.CommandText = "delete from BG_GroupFormBGDatas";
				sqlCommand.CommandType = CommandType.Text;
				sqlCommand.ExecuteNonQuery();

				sqlCommand.CommandText = "delete from BG_GroupFormBGTextDatas";
				sqlCommand.CommandType = CommandType.Text;
				sqlCommand.ExecuteNonQuery();

				sqlCommand.CommandText = "delete from BG_GroupFormData";
				sqlCommand.CommandType = CommandType.Text;
				sqlCommand.ExecuteNonQuery();

				ArrayList ctrlAccount = new ArrayList();
				ArrayList ctrlConnStr = new ArrayList();
				sqlCommand.CommandText = "select cAccountID,cConnString from BG_CtrlAccount";

				// All account rows are buffered into the two lists first, because the reader must
				// be closed before the same command can run the updates.
				SqlDataReader objReader = sqlCommand.ExecuteReader();
				while (objReader.Read())
				{
					ctrlAccount.Add(objReader["cAccountID"].ToString());
					ctrlConnStr.Add(objReader["cConnString"].ToString());
				}
				objReader.Close();
				for (int index = 0; index < ctrlConnStr.Count; index++)
				{
					string strChg = (string)ctrlConnStr[index];
					int localP;
					// The match is case-sensitive. A string with no "database=", or with no ";"
					// after it, is left unchanged.
					localP = strChg.IndexOf("database=");
					if (localP != -1)
					{
						int localP2 = strChg.IndexOf(";", localP);
						if (localP2 != -1)
						{
							// localP2 is the index of the ";" that ends the database value, so the
							// four characters just before it are replaced by YearID. For example,
							// "database=abc2019;x" becomes "database=abc" + YearID + ";x".
							localP = localP2 - 5;
							if (localP != -1)
							{
								strChg = strChg.Substring(0, localP + 1)
									+ GetLoginData().YearID
									+ strChg.Substring(localP + 5);
								ctrlConnStr[index] = strChg;

								sqlCommand.CommandText = "update BG_CtrlAccount set cConnString = @cConnString where cAccountID = @cAccountID";
								sqlCommand.CommandType = CommandType.Text;
								// Clearing the parameters lets the same command take the two new
								// values for each account.
								sqlCommand.Parameters.Clear();
								sqlCommand.Parameters.AddWithValue("@cConnString", strChg);
								sqlCommand.Parameters.AddWithValue("@cAccountID", ctrlAccount[index]);
								sqlCommand.ExecuteNonQuery();
							}
						}
					}
				}

				ctrlAccount.Clear();
				ctrlConnStr.Clear();
				// Same rewrite as above, applied to the BG_BudgetAccount rows.
				sqlCommand.CommandText = "select cAccountID,cConnString from BG_BudgetAccount";

				objReader = sqlCommand.ExecuteReader();
				while (objReader.Read())
				{
					ctrlAccount.Add(objReader["cAccountID"].ToString());
					ctrlConnStr.Add(objReader["cConnString"].ToString());
				}
				objReader.Close();
				for (int index = 0; index < ctrlConnStr.Count; index++)
				{
					string strChg = (string)ctrlConnStr[index];
					int localP;
					localP = strChg.IndexOf("database=");
					if (localP != -1)
					{
						int localP2 = strChg.IndexOf(";", localP);
						if (localP2 != -1)
						{
							localP = localP2 - 5;
							if (localP != -1)
							{
								strChg = strChg.Substring(0, localP + 1)
									+ GetLoginData().YearID
									+ strChg.Substring(localP + 5);
								ctrlConnStr[index] = strChg;

								sqlCommand.CommandText = "update BG_BudgetAccount set cConnString = @cConnString where cAccountID = @cAccountID";
								sqlCommand.CommandType = CommandType.Text;
								sqlCommand.Parameters.Clear();
								sqlCommand.Parameters.AddWithValue("@cConnString", strChg);
								sqlCommand.Parameters.AddWithValue("@cAccountID", ctrlAccount[index]);
								sqlCommand.ExecuteNonQuery();
							}
						}
					}
				}
				Transaction.Commit();
				return true;
			}
			catch (System.Exception e)
			{
				// Any failure rolls back all the deletes and rewrites together and returns false,
				// with the message kept in ShareString.
				ShareString = e.Message;
				Transaction.RollBack();
				return false;
			}
			finally
			{
				Transaction.Close();
			}
		}
	}
}
