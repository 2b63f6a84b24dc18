/*
 * Renames stored codes of one budget dimension across the database. The caller passes a dimension
 * key and a Hashtable that maps old codes to new codes. UpdateBudgetDataCode opens the wrapper's
 * transaction and first lets UpdateOtherData handle tables whose rows are matched by several
 * columns or by the old code itself. It then walks the table list from GetEffectTableInfo and
 * queries each code column into ConfigTable. ConvertToNewData replaces the mapped codes in place,
 * which marks only those rows as modified, so the SaveNewData overloads send UPDATE statements
 * through SqlDataAdapter for just those rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Key_Item and Key_Organ from the base choose their own table sets and column layouts; any
	/// other key is treated as a caliber key kept in numbered columns 1 to 3.
	/// </summary>
	public class UpdateDataCodeAccess : UpdateCodeBase , IUpdateCode
	{
		/// <summary>
		/// Both arguments go to the base, and every query in this class runs through
		/// base.Transaction.
		/// </summary>
		public UpdateDataCodeAccess(SELSARO.U8.Budget.SystemFramework.LoginData objLogin,SELSARO.U8.Budget.SystemFramework.TransactionWrapper tran)
			: base(objLogin,tran)
		{
		}

		#region IUpdateCode 成员

		/// <summary>
		/// 更新数据编码
		/// </summary>
		/// <param name="key"></param>
		/// <param name="ht"></param>
		public override void Update(string key, Hashtable ht)
		{
			// The whole rename happens in UpdateBudgetDataCode; ht maps each old code to its new
			// code.
			UpdateBudgetDataCode(key,ht);
		}

		#endregion

		/// <summary>
		/// Returns one row per code column to rewrite: table name, key column, code column and a
		/// type flag, where 0 means one literal column and 1 means the loop appends 1, 2 and 3 to
		/// both column names.
		/// </summary>
		private DataTable GetEffectTableInfo(string key)
		{
			string caliberKey = "cCaliberKey";
			string caliberCode = "cCaliberCode";
			short type = 1;

			DataTable dt = new DataTable("EffectTableInfo");
			dt.Columns.Add("DB_Table",typeof(string));
			dt.Columns.Add("DB_KeyCol",typeof(string));
			dt.Columns.Add("DB_CodeCol",typeof(string));
			dt.Columns.Add("DB_Type",typeof(short));	//0：直接的code字段，1：code1,2,3

			DataRow dr = dt.NewRow();

			if (key == Key_Item)
			{
				// Item codes live in a single cItemCode column with no key column, so the query in
				// GetUpdateSql gets no key filter for these tables.
				caliberKey = "";
				caliberCode = "cItemCode";
				type = 0;
			}

			// With the default values, type 1 makes this row expand to cCaliberKey1/cCaliberCode1
			// through cCaliberKey3/cCaliberCode3.
			dt.Rows.Add("BG_BudgetFormula",caliberKey,caliberCode,type);
			dt.Rows.Add("BG_FactFormula",caliberKey,caliberCode,type);
			dt.Rows.Add("BG_RefFormula",caliberKey,caliberCode,type);
			dt.Rows.Add("BG_RegulateBills",caliberKey,caliberCode,type);
			dt.Rows.Add("BG_RegulateEffect",caliberKey,caliberCode,type);

			// BG_AuthData has four fixed key/code pairs, so each pair is its own type-0 row
			// instead of a numbered expansion.
			dt.Rows.Add("BG_AuthData","cAuthKey1","cAuthCode1",0);
			dt.Rows.Add("BG_AuthData","cAuthKey2","cAuthCode2",0);
			dt.Rows.Add("BG_AuthData","cAuthKey3","cAuthCode3",0);
			dt.Rows.Add("BG_AuthData","cAuthKey4","cAuthCode4",0);

            dt.Rows.Add("BG_CtrlFactDatas", caliberKey, caliberCode, type);
			// The form data tables are listed only for non-item keys; for item keys
			// BG_ItemRelation is listed instead, with cLeftItemCode as its single column.
			if (key != Key_Item)
			{
                dt.Rows.Add("BG_FormBGDatas", caliberKey, caliberCode, type);
                dt.Rows.Add("BG_FormBGTextDatas", caliberKey, caliberCode, type);
                dt.Rows.Add("BG_FormFactDatas", caliberKey, caliberCode, type);
				dt.Rows.Add("BG_FormFactTextDatas",caliberKey,caliberCode,type);
				dt.Rows.Add("BG_GroupFormBGDatas",caliberKey,caliberCode,type);
                dt.Rows.Add("BG_GroupFormBGTextDatas",caliberKey,caliberCode,type);
				dt.Rows.Add("BG_V_FormInputCaliber",caliberKey,caliberCode,type);
			}
            else
				dt.Rows.Add("BG_ItemRelation",caliberKey,"cLeftItemCode",type);

			// Organ codes are also kept in plain cOrganCode or cLeftOrganCode columns with no key
			// column. An organ key therefore yields 17 rows from the earlier branches plus these
			// 4, which is 21 rows.
			if (key == Key_Organ)
			{
				dt.Rows.Add("BG_FormData","","cOrganCode",0);
				dt.Rows.Add("BG_GroupFormData","","cOrganCode",0);
				dt.Rows.Add("BG_MutualLog","","cOrganCode",0);
				dt.Rows.Add("BG_ItemRelation","","cLeftOrganCode",0);
			}

			return dt;
		}

		private void UpdateBudgetDataCode(string key,Hashtable ht)
		{
            //更新表中的数据
            DataTable dt = ConfigTable;

			try
			{
				base.Transaction.Open();

				SqlCommand cmd = base.Transaction.NewCommand();
				cmd.Parameters.AddWithValue("@key",key);
				SqlDataAdapter da = new SqlDataAdapter();
				//更新表中的数据
				da.SelectCommand = cmd;

				// Runs before the generic loop; it does its own selects and saves through separate
				// commands.
				UpdateOtherData(key,ht);

				//更新预算表（BG_BudgetFormula）、发生表（BG_FactFormula）、对应表（BG_RefFormula）、凭证表（BG_RegulateBills）、调整表（BG_RegulateEffect）中的数据
				//更新授权表（BG_AuthData）中的数据
				//更新控制口径授权数据（BG_CtrlFactDatas）中相应的数据
				//更新项目模板的控制口径数据（BG_FormBGDatas）、项目模板的控制口径数据（BG_FormBGTextDatas）、项目模板发生数据（BG_FormFactDatas）、项目模板发生数据（BG_FormFactTextDatas）、控制角度的项目模版数据（BG_GroupFormBGDatas）、控制角度的文本项目模版数据（BG_GroupFormBGTextDatas）、模板输入口径（BG_V_FormInputCaliber）中相应的数据
				//更新项目对应表中指标项目编码
				DataTable tableInfo = GetEffectTableInfo(key);
				// Each type-1 row runs three passes, for example BG_BudgetFormula with suffix 2
				// reads cCaliberCode2 where cCaliberKey2 = @key; each type-0 row runs once.
				for(int i=0;i<tableInfo.Rows.Count;i++)
				{
					//需要修改3次，项目编码一列
					for(int j=1;j<=3;j++)
					{
						string tmp = j.ToString();	//转成字符
						string codeName = tableInfo.Rows[i][2].ToString();	//BG_BudgetFormula等表中对应字段

						if (Convert.ToInt16(tableInfo.Rows[i][3]) == 0)	//单一项目的字段
						{
							cmd.CommandText = GetUpdateSql(tableInfo.Rows[i][0].ToString(),key,tableInfo.Rows[i][1].ToString(),codeName,true);
							// Setting j past 3 ends the inner loop after this single pass, because
							// a type-0 row names one literal column.
							j = 4;	//不用循环
						}
						else
						{
							codeName += tmp;	//组合成cCode1，cItemCode1字段名称
							cmd.CommandText = GetUpdateSql(tableInfo.Rows[i][0].ToString(),key,tableInfo.Rows[i][1].ToString() + tmp,codeName,false);
						}
						
						// Fill appends the TableName, PKID, CaliberKey and CaliberValue columns of
						// the current select into ConfigTable; the rows arrive unchanged, so only
						// what ConvertToNewData edits is later written.
						da.Fill(dt);	//查询数据

						// No rows means nothing to rename in this column; the buffer is already
						// empty, so skipping the clear is harmless.
						if(dt.Rows.Count == 0)
							continue;

						//修改
						ConvertToNewData(dt,key,ht);
						SaveNewData(tableInfo.Rows[i][0].ToString(),dt,codeName);

						// Empties the buffer so the next table's rows are not mixed with this
						// table's rows in the next Update call.
						dt.Rows.Clear();
					}
				}
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// Handles tables whose update WHERE clause needs several identifying columns or the
		/// original code. For item keys it rewrites cItemCode; otherwise it rewrites cCaliberCode1
		/// to cCaliberCode3. strCode1 decides which branch SelectOtherData takes: empty means the
		/// three numbered pairs, a name means that single column.
		/// </summary>
		private void UpdateOtherData(string key,Hashtable ht)
		{
			string strSql = "";
			string strCode = "cCaliberCode1, cCaliberCode2, cCaliberCode3";
			string strCodeSave = "cCaliberCode1 = @cCaliberCode1,cCaliberCode2 = @cCaliberCode2,cCaliberCode3 = @cCaliberCode3";
			string strCode1 = "";
			if (key == Key_Item)
			{
				strCode = "cItemCode";
				strCode1 = strCode;
				strCodeSave = strCode + " = @" + strCode;
			}

			DataTable dt;

			// DISTINCT removes repeated rows that the join with BG_Form can produce. For item keys
			// there is no WHERE, so every coordinate row is read and filtered later by the key
			// column that SelectOtherData adds.
			strSql = "SELECT distinct BG_Form.cFormCode, iDirection, cItemGroup, iPosition, \n\t\t\t\tcCaliberKey1, cCaliberKey2, cCaliberKey3, " + strCode + "\n" +
				"FROM BG_FormCoordinateConstitute INNER JOIN BG_Form ON\n\tBG_FormCoordinateConstitute.cFormCode = BG_Form.cFormCode \n";
			if (key != Key_Item)
				strSql += "WHERE cCaliberKey1 = @key or cCaliberKey2 = @key or cCaliberKey3 = @key";

			dt = SelectOtherData(key,ht,strSql,strCode1);

			strSql = "update BG_FormCoordinateConstitute set " + strCodeSave + "\n" +
				"where cFormCode = @cFormCode and iDirection = @iDirection and cItemGroup = @cItemGroup and iPosition = @iPosition";

			// One parameter array serves both layouts; SaveNewData keeps only the parameters whose
			// source column exists in the selected table, so @cItemCode is dropped for caliber
			// keys and the @cCaliberCode parameters are dropped for item keys.
			SqlParameter[] colParam = new SqlParameter[8];
			colParam[0] = new SqlParameter("@cFormCode",SqlDbType.NVarChar,50,"cFormCode");
			colParam[1] = new SqlParameter("@iDirection",SqlDbType.SmallInt,2,"iDirection");
			colParam[2] = new SqlParameter("@cItemGroup",SqlDbType.NVarChar,50,"cItemGroup");
			colParam[3] = new SqlParameter("@iPosition",SqlDbType.Int,4,"iPosition");
			colParam[4] = new SqlParameter("@cItemCode",SqlDbType.NVarChar,50,"cItemCode");
			colParam[5] = new SqlParameter("@cCaliberCode1",SqlDbType.NVarChar,90,"cCaliberCode1");
			colParam[6] = new SqlParameter("@cCaliberCode2",SqlDbType.NVarChar,90,"cCaliberCode2");
			colParam[7] = new SqlParameter("@cCaliberCode3",SqlDbType.NVarChar,90,"cCaliberCode3");

			SaveNewData(dt,strSql,colParam);		

			// The cCaliberType columns are aliased to cCaliberKeyN so the three-column rename in
			// SelectOtherData finds the names it expects.
			strSql = "SELECT cID, cCaliberType1 cCaliberKey1, cCaliberType2 cCaliberKey2,  \n\t\t\t\tcCaliberType3 cCaliberKey3, " + strCode + "\n" +
				"FROM BG_SubjectContradistinguish_Master\n";
			if (key != Key_Item)
				strSql += "WHERE cCaliberType1 = @key or cCaliberType2 = @key or cCaliberType3 = @key";

			dt = SelectOtherData(key,ht,strSql,strCode1);

			strSql = "update BG_SubjectContradistinguish_Master set " + strCodeSave + "\n" +
				"where cID = @cID";

			SqlParameter[] colParam6 = new SqlParameter[5];
			colParam6[0] = new SqlParameter("@cID",SqlDbType.UniqueIdentifier,50,"cID");
			colParam6[1] = new SqlParameter("@cItemCode",SqlDbType.NVarChar,50,"cItemCode");
			colParam6[2] = new SqlParameter("@cCaliberCode1",SqlDbType.NVarChar,90,"cCaliberCode1");
			colParam6[3] = new SqlParameter("@cCaliberCode2",SqlDbType.NVarChar,90,"cCaliberCode2");
			colParam6[4] = new SqlParameter("@cCaliberCode3",SqlDbType.NVarChar,90,"cCaliberCode3");

			SaveNewData(dt,strSql,colParam6);		

			if (key != Key_Item)
			{
				// The code column is selected twice; only cBudgetArchiveCode is rewritten, so
				// cBudgetArchiveCodeOld still holds the stored value and lets the UPDATE find the
				// row whose code is part of its identity.
				strSql = "SELECT BG_CtrlContradistinguish_Detail.cID, cCtrlArchiveCode, cBudgetArchiveCode, cBudgetArchiveCode as cBudgetArchiveCodeOld\n" +
					"FROM BG_CtrlContradistinguish_Master INNER JOIN BG_CtrlContradistinguish_Detail ON  \n\t\t\t\t" +
					"BG_CtrlContradistinguish_Master.cID = BG_CtrlContradistinguish_Detail.cID \n" +
					"WHERE cBudgetArchiveKey = @key";

				// This select has no key column, so SelectOtherData adds a constant column equal
				// to key, and every row counts as belonging to this dimension.
				dt = SelectOtherData(key,ht,strSql,"cBudgetArchiveCode");

				strSql = "update BG_CtrlContradistinguish_Detail set cBudgetArchiveCode = @cBudgetArchiveCode\n" +
					"where cID = @cID and cCtrlArchiveCode = @cCtrlArchiveCode and " +
					"cBudgetArchiveCode = @cBudgetArchiveCodeOld";

				SqlParameter[] colParam5 = new SqlParameter[4];
				colParam5[0] = new SqlParameter("@cID",SqlDbType.UniqueIdentifier,50,"cID");
				colParam5[1] = new SqlParameter("@cCtrlArchiveCode",SqlDbType.NVarChar,90,"cCtrlArchiveCode");
				colParam5[2] = new SqlParameter("@cBudgetArchiveCode",SqlDbType.NVarChar,90,"cBudgetArchiveCode");
				colParam5[3] = new SqlParameter("@cBudgetArchiveCodeOld",SqlDbType.NVarChar,90,"cBudgetArchiveCodeOld");

				SaveNewData(dt,strSql,colParam5);

				strSql = "SELECT cPKID, iIndex, cCaliberKey1, cCaliberCode1, cCaliberKey2,  \n\t\t\t\tcCaliberCode2, cCaliberKey3, cCaliberCode3\n" +
					"FROM BG_BudgetFormulaParse\n" +
					"WHERE cCaliberKey1 = @key or cCaliberKey2 = @key or cCaliberKey3 = @key";

				dt = SelectOtherData(key,ht,strSql,strCode1);

				strSql = "update BG_BudgetFormulaParse set " + strCodeSave + "\n" +
					"where cPKID = @cPKID and iIndex = @iIndex";

				SqlParameter[] colParam1 = new SqlParameter[5];
				colParam1[0] = new SqlParameter("@cPKID",SqlDbType.NVarChar,50,"cPKID");
				colParam1[1] = new SqlParameter("@iIndex",SqlDbType.Int,4,"iIndex");
				colParam1[2] = new SqlParameter("@cCaliberCode1",SqlDbType.NVarChar,90,"cCaliberCode1");
				colParam1[3] = new SqlParameter("@cCaliberCode2",SqlDbType.NVarChar,90,"cCaliberCode2");
				colParam1[4] = new SqlParameter("@cCaliberCode3",SqlDbType.NVarChar,90,"cCaliberCode3");

				SaveNewData(dt,strSql,colParam1);		
			
				// Again each code is also selected as an Old copy because the detail rows are
				// matched by cCode plus the three original codes.
				strSql = "SELECT BG_CtrlRulesCaliberGroup_Detail.cCode, cCaliberKey1, cCaliberCode1, " + 
					"cCaliberCode1 AS cCaliberCode1Old, cCaliberKey2,  \n\t\t\t\t" + 
					"cCaliberCode2, cCaliberCode2 AS cCaliberCode2Old, cCaliberKey3, " + 
					"cCaliberCode3, cCaliberCode3 AS cCaliberCode3Old\n" +
					"FROM BG_CtrlRulesCaliberGroup_Detail INNER JOIN BG_CtrlRulesCaliberGroup_Master ON\n" +
					"\tBG_CtrlRulesCaliberGroup_Master.cCode = BG_CtrlRulesCaliberGroup_Detail.cCode\n" +
					"WHERE cCaliberKey1 = @key or cCaliberKey2 = @key or cCaliberKey3 = @key";

				dt = SelectOtherData(key,ht,strSql,strCode1);
			
				strSql = "update BG_CtrlRulesCaliberGroup_Detail set " + strCodeSave + "\n" +
					"where cCode = @cCode and cCaliberCode1 = @cCaliberCode1Old " + 
					"and cCaliberCode2 = @cCaliberCode2Old and cCaliberCode3 = @cCaliberCode3Old";
				
				SqlParameter[] colParam2 = new SqlParameter[7];
				colParam2[0] = new SqlParameter("@cCode",SqlDbType.NVarChar,20,"cCode");
				colParam2[1] = new SqlParameter("@cCaliberCode1",SqlDbType.NVarChar,90,"cCaliberCode1");
				colParam2[2] = new SqlParameter("@cCaliberCode2",SqlDbType.NVarChar,90,"cCaliberCode2");
				colParam2[3] = new SqlParameter("@cCaliberCode3",SqlDbType.NVarChar,90,"cCaliberCode3");
				colParam2[4] = new SqlParameter("@cCaliberCode1Old",SqlDbType.NVarChar,90,"cCaliberCode1Old");
				colParam2[5] = new SqlParameter("@cCaliberCode2Old",SqlDbType.NVarChar,90,"cCaliberCode2Old");
				colParam2[6] = new SqlParameter("@cCaliberCode3Old",SqlDbType.NVarChar,90,"cCaliberCode3Old");

				SaveNewData(dt,strSql,colParam2);		
					
				// cCaliberCode1 here is an alias holding the original cCaliberCode, used in the
				// WHERE clause after cCaliberCode itself has been replaced.
				strSql = "select cFormCode,cCaliberKey,cCaliberCode,cCaliberCode as cCaliberCode1 from dbo.BG_FormCaliber where " +
					"cCaliberKey = @key";

				dt = SelectOtherData(key,ht,strSql,"cCaliberCode");
			
				strSql = "update BG_FormCaliber set cCaliberCode = @cCaliberCode \n" +
					"where cFormCode = @cFormCode and cCaliberKey = @cCaliberKey " + 
					"and cCaliberCode = @cCaliberCode1";
				
				SqlParameter[] colParam3 = new SqlParameter[4];
				colParam3[0] = new SqlParameter("@cFormCode",SqlDbType.NVarChar,10,"cFormCode");
				colParam3[1] = new SqlParameter("@cCaliberKey",SqlDbType.NVarChar,20,"cCaliberKey");
				colParam3[2] = new SqlParameter("@cCaliberCode",SqlDbType.NVarChar,90,"cCaliberCode");
				colParam3[3] = new SqlParameter("@cCaliberCode1",SqlDbType.NVarChar,90,"cCaliberCode1");

				SaveNewData(dt,strSql,colParam3);		

				// The keys come from BG_Form while the codes come from
				// BG_DelFormCaliberCombination, and the Old aliases keep the pre-rename values for
				// the WHERE clause.
				strSql = "SELECT b.cFormCode, b.cCaliberKey1, a.cCaliberCode1, " + 
					"a.cCaliberCode1 AS cCaliberCode1Old, \n   b." + 
					"cCaliberKey2, a.cCaliberCode2, a.cCaliberCode2 AS cCaliberCode2Old, \n   b." + 
					"cCaliberKey3, a.cCaliberCode3, a.cCaliberCode3 AS cCaliberCode3Old\n" +
					"FROM BG_DelFormCaliberCombination AS a INNER JOIN\n    BG_Form AS b ON a.cFormCode = b.cFormCode\n" +
					"WHERE cCaliberKey1 = @key or cCaliberKey2 = @key or cCaliberKey3 = @key";

				dt = SelectOtherData(key,ht,strSql,strCode1);
			
				strSql = "update BG_DelFormCaliberCombination set " + strCodeSave + "\n" +
					"where cFormCode = @cFormCode and cCaliberCode1 = @cCaliberCode1Old " + 
					"and cCaliberCode2 = @cCaliberCode2Old and cCaliberCode3 = @cCaliberCode3Old";
				
				SqlParameter[] colParam4 = new SqlParameter[7];
				colParam4[0] = new SqlParameter("@cFormCode",SqlDbType.NVarChar,50,"cFormCode");
				colParam4[1] = new SqlParameter("@cCaliberCode1",SqlDbType.NVarChar,90,"cCaliberCode1");
				colParam4[2] = new SqlParameter("@cCaliberCode2",SqlDbType.NVarChar,90,"cCaliberCode2");
				colParam4[3] = new SqlParameter("@cCaliberCode3",SqlDbType.NVarChar,90,"cCaliberCode3");
				colParam4[4] = new SqlParameter("@cCaliberCode1Old",SqlDbType.NVarChar,90,"cCaliberCode1Old");
				colParam4[5] = new SqlParameter("@cCaliberCode2Old",SqlDbType.NVarChar,90,"cCaliberCode2Old");
				colParam4[6] = new SqlParameter("@cCaliberCode3Old",SqlDbType.NVarChar,90,"cCaliberCode3Old");

				SaveNewData(dt,strSql,colParam4);		
			}
		}

		private DataTable SelectOtherData(string key,Hashtable ht,string sql,string fields)
		{
			DataTable dt = new DataTable();
			try
			{
				base.Transaction.Open();
				SqlCommand cmd = base.Transaction.NewCommand();
				SqlDataAdapter da = new SqlDataAdapter(cmd);

				cmd.CommandText = sql;
				cmd.Parameters.AddWithValue("@key",key);

				da.Fill(dt);

				// An empty or null field name requires the query to return cCaliberKey1 to 3 and
				// cCaliberCode1 to 3; each pair is converted separately, so a row whose key
				// matches only in slot 2 changes only cCaliberCode2.
				if (fields == null || fields == "")
				{
					dt.Columns["cCaliberKey1"].ColumnName = CaliberKey_Field;
					dt.Columns["cCaliberCode1"].ColumnName = CaliberValue_Field;
					ConvertToNewData(dt,key,ht);
					dt.Columns[CaliberKey_Field].ColumnName = "cCaliberKey1";
					dt.Columns[CaliberValue_Field].ColumnName = "cCaliberCode1";

					dt.Columns["cCaliberKey2"].ColumnName = CaliberKey_Field;
					dt.Columns["cCaliberCode2"].ColumnName = CaliberValue_Field;
					ConvertToNewData(dt,key,ht);
					dt.Columns[CaliberKey_Field].ColumnName = "cCaliberKey2";
					dt.Columns[CaliberValue_Field].ColumnName = "cCaliberCode2";

					dt.Columns["cCaliberKey3"].ColumnName = CaliberKey_Field;
					dt.Columns["cCaliberCode3"].ColumnName = CaliberValue_Field;
					ConvertToNewData(dt,key,ht);
					dt.Columns[CaliberKey_Field].ColumnName = "cCaliberKey3";
					dt.Columns[CaliberValue_Field].ColumnName = "cCaliberCode3";
				}
				else
				{
					// The added column is a constant expression holding key, so ConvertToNewData
					// treats every row as matching. An existing column of that name is kept as is.
					if (!(dt.Columns.Contains(CaliberKey_Field)))
						dt.Columns.Add(CaliberKey_Field,typeof(string),"'" + key + "'");

					dt.Columns[fields].ColumnName = CaliberValue_Field;
					ConvertToNewData(dt,key,ht);
					dt.Columns[CaliberValue_Field].ColumnName = fields;
				}

				return dt;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 更新为最新的数据编码
		/// </summary>
		/// <param name="ht"></param>
		/// <param name="dt"></param>
		/// <returns></returns>
		private void ConvertToNewData(DataTable dt,string key,Hashtable ht)
		{
			// Replaces the code in place for each row whose key column equals key, and only when
			// ht contains the current code. For example, with ht mapping "101" to "1001", a
			// matching row with "101" becomes "1001" and is marked modified, while a row with
			// "102" stays unchanged and is not written. A DBNull key never equals key, so such
			// rows are skipped.
			for(int i=0;i<dt.Rows.Count;i++)
			{
				if (dt.Rows[i][CaliberKey_Field].Equals(key))
				{
					object value = dt.Rows[i][CaliberValue_Field];
					if (ht.Contains(value))
						dt.Rows[i][CaliberValue_Field] = ht[value];
				}
			}
		}

		/// <summary>
		/// 存储/更新数据
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="dt"></param>
		/// <param name="codeCol"></param>
		private void SaveNewData(string tableName,DataTable dt,string codeCol)
		{
			base.Transaction.Open();
			SqlCommand cmd = base.Transaction.NewCommand();
			SqlDataAdapter da = new SqlDataAdapter();

			// For a row of the table list, for example BG_AuthData with cAuthCode2, this produces
			// an update of cAuthCode2 = @code where the looked-up key column = @cFBDId.
			cmd.CommandText = "update " + tableName + " set " + codeCol +  " = @code \n" +
				"where " + GetPKeyByTableName(tableName) + " = @cFBDId";
			da.UpdateCommand = cmd;

			cmd.Parameters.Clear();
			// Values are taken from each modified row's PKID_Field and CaliberValue_Field columns,
			// so the buffer must carry columns with those names.
			cmd.Parameters.Add("@cFBDId",SqlDbType.NVarChar,50,PKID_Field);
			cmd.Parameters.Add("@code",SqlDbType.NVarChar,90,CaliberValue_Field);

			//更新表中的数据
			da.Update(dt);

			base.Transaction.Close();
		}

		private void SaveNewData(DataTable dt,string strSaveSql,IDataParameter[] parameters)
		{
			base.Transaction.Open();
			SqlCommand cmd = base.Transaction.NewCommand();
			SqlDataAdapter da = new SqlDataAdapter();

			cmd.CommandText = strSaveSql;
			da.UpdateCommand = cmd;
			foreach(SqlParameter param in parameters)
			{
				// Only parameters whose SourceColumn is present in dt are attached, which lets one
				// array cover several select shapes. Each attached parameter takes its value from
				// that column of every modified row.
				if (dt.Columns.Contains(param.SourceColumn))
					cmd.Parameters.Add(param);							
			}

			//保存数据
			da.Update(dt);

			base.Transaction.Close();
		}

		/// <summary>
		/// 产生更新SQL
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="key"></param>
		/// <param name="keyCol"></param>
		/// <param name="codeCol"></param>
		/// <param name="bAll">是否包含key，当key为组织级的话更改为是否code字段不为空</param>
		/// <returns></returns>
		private string GetUpdateSql(string tableName,string key,string keyCol,string codeCol,bool bAll)
		{
			string strSql = "";
			// The @key value is selected as the CaliberKey column, so every returned row carries
			// the caller's key. For example, BG_FactFormula with cCaliberKey3 and cCaliberCode3
			// gives a select of its key column as PKID and cCaliberCode3 as CaliberValue from
			// BG_FactFormula where cCaliberKey3 = @key.
			strSql = "select '"+tableName+"' as TableName," + GetPKeyByTableName(tableName) + " as PKID, @key as CaliberKey, " + 
				codeCol + " as CaliberValue";
			if (bAll)
			{
				//组织级的话，要加code不为空的条件(会比较符合速度，split的方法会有问题)
				if (key == Key_Organ)
				{
					// For organ keys only rows with a non-empty code are read; the key filter is
					// added only when the row in the table list names a key column.
					strSql += "\nfrom " + tableName + "\nwhere " + codeCol + " <> '' ";
					if (keyCol.Length > 0)
						strSql += " and " + keyCol + " = @key";
				}
				else
				{
					// An empty keyCol, as for item tables, leaves out the WHERE clause, so every
					// row of the table is read.
					strSql += "\nfrom " + tableName + "\n";
					if (keyCol.Length > 0)
						strSql += "where " + keyCol + " = @key";
				}
			}
			else
			{
				// Type-1 columns always have a suffixed key column, so the key filter is always
				// present here.
				strSql += "\nfrom " + tableName + "\nwhere " + keyCol + " = @key";
			}

			return strSql;
		}

		/// <summary>
		/// Returns one column name used to address single rows in SaveNewData and GetUpdateSql. The
		/// query lists the columns of the table's indexes whose status has the 0x800 bit set,
		/// checking up to 16 index columns, and ExecuteScalar keeps only the first name returned.
		/// </summary>
		private string GetPKeyByTableName(string tableName)
		{
			try
			{
				this.Transaction.Open();

				SqlCommand cmd = Transaction.NewCommand();
				cmd.CommandText = "DECLARE @table_id\t\tint\n" +
				"DECLARE @full_table_name\tnvarchar(255)\n" +
				"SELECT @full_table_name = quotename('" + tableName + "')\n" +
				"SELECT @table_id = object_id(@full_table_name)\n" +
				"select COLUMN_NAME = convert(sysname,c.name)\n" +
				"from sysindexes i, syscolumns c, sysobjects o\n" +
				"where o.id = @table_id and o.id = c.id and o.id = i.id and (i.status & 0x800) = 0x800\n" + 
				"\tand (c.name = index_col (@full_table_name, i.indid,  1) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid,  2) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid,  3) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid,  4) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid,  5) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid,  6) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid,  7) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid,  8) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid,  9) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid, 10) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid, 11) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid, 12) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid, 13) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid, 14) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid, 15) or\n" + 
				"\t\tc.name = index_col (@full_table_name, i.indid, 16)\n" + 
				"\t\t)";

				// When no column matches, ExecuteScalar yields null and ToString throws, so
				// execution falls through to the catch below.
				return cmd.ExecuteScalar().ToString();
			}
			catch(Exception)
			{
				this.Transaction.Open();

				SqlCommand cmd = Transaction.NewCommand();
				// The fallback reads the table only to learn its schema and takes the first
				// column's name as the key column.
				cmd.CommandText = "select * from " + tableName;

				DataTable dt = new DataTable();
				SqlDataAdapter da = new SqlDataAdapter(cmd);
				da.Fill(dt);

				return dt.Columns[0].ColumnName;
			}
			finally
			{
				Transaction.Close();
			}
		}
	}
}
