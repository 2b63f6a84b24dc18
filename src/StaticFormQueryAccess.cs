/*
 * Reads the cell layout of a budget form and the budget, fact and text values that fill it. Each
 * method runs one T-SQL batch through the shared TransactionWrapper, which is opened before the
 * query and closed after it. Most batches branch on the form's bMakingDutyOrganSame flag. When it
 * is 1, rows are narrowed to organisation codes starting with @organCode, or for layouts every
 * cell's first caliber code is set to it; otherwise that filter is dropped. Results fill the typed
 * BudgetDataCell, BudgetData and BudgetDataText datasets.
 */
using System;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	public class StaticFormQueryAccess:AccessBase
	{

		public StaticFormQueryAccess(LoginData objLogin, TransactionWrapper objTrans):base(objLogin, objTrans)
		{
		}

		/// <summary>
		/// Returns the form's cell layout from BG_MKV_BudgetQuery with fPeriod and bDynamic fixed
		/// at 0. When the form code matches no BG_Form row, the flag subquery yields NULL, the
		/// comparison is not true, and the else branch runs.
		/// </summary>
		public BudgetDataCell GetStructure(string formCode,string organCode)
		{
			string strSql="";
			//需要选择组织时
			strSql+="if (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode) = 1\n";
			// Every cell gets @organCode as its first caliber code, so the layout points at the
			// chosen organisation.
			strSql+="SELECT iRowPos, iColPos, cFormCode, 0 fPeriod, cItemCode, iPeriod, iPeriodtype, cTargetCode, @organCode cCaliberCode1,\n";
			strSql+="   cCaliberCode2, cCaliberCode3, cCaliberKey1, cCaliberKey2, cCaliberKey3, bInput, 0 bDynamic\n";
			strSql+="FROM BG_MKV_BudgetQuery\n";
			strSql+="WHERE cFormCode = @formCode\n";

			//不需要选择组织时
			strSql+="else\n";
			strSql+="SELECT iRowPos,iColPos,cFormCode, 0 fPeriod,cItemCode,iPeriod,iPeriodtype,cTargetCode,cCaliberCode1,\n";
			strSql+="   cCaliberCode2,cCaliberCode3,cCaliberKey1,cCaliberKey2,cCaliberKey3,bInput,0 bDynamic\n";
			strSql+="FROM BG_MKV_BudgetQuery\n";
			strSql+="WHERE cFormCode = @formCode";

			// The connection is opened only after the SQL text is built and is closed in finally,
			// so it is released even when Fill throws.
			Transaction.Open();
			try
			{
				SqlCommand objCmd = Transaction.NewCommand();
				objCmd.CommandText = strSql;
				//表单地址
				objCmd.Parameters.Add("@formCode", System.Data.SqlDbType.NVarChar, 10);
				//组织选择下选择的需要维护的组织
				objCmd.Parameters.Add("@organCode", System.Data.SqlDbType.NVarChar, 90);

				// Values longer than the declared sizes of 10 and 90 characters are cut to that
				// length when sent.
				objCmd.Parameters["@formCode"].Value = formCode;
				objCmd.Parameters["@organCode"].Value = organCode;

				SqlDataAdapter dataAdapter = new SqlDataAdapter(objCmd);
				BudgetDataCell table=new BudgetDataCell();
				// Fills only the first table of the typed dataset, matching columns by the aliases
				// in the SELECT.
				dataAdapter.Fill(table.Tables[0]);
				return table;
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
		/// Same column shape as GetStructure but read from BG_MKV_AnalyQuery, with no organisation
		/// branch, so caliber codes come back as stored.
		/// </summary>
		public BudgetDataCell GetAnalyStructure(string formCode)
		{
			string strSql="";
			strSql+="SELECT iRowPos,iColPos,cFormCode, 0 fPeriod,cItemCode,iPeriod,iPeriodtype,cTargetCode,cCaliberCode1,\n";
			strSql+="   cCaliberCode2,cCaliberCode3,cCaliberKey1,cCaliberKey2,cCaliberKey3,bInput,0 bDynamic\n";
			strSql+="FROM BG_MKV_AnalyQuery\n";
			strSql+="WHERE cFormCode = @formCode";
			Transaction.Open();
			try
			{
				SqlCommand objCmd = Transaction.NewCommand();
				objCmd.CommandText = strSql;
				objCmd.Parameters.Add("@formCode", System.Data.SqlDbType.NVarChar, 10);
				objCmd.Parameters["@formCode"].Value = formCode;

				SqlDataAdapter dataAdapter = new SqlDataAdapter(objCmd);
				BudgetDataCell table=new BudgetDataCell();
				dataAdapter.Fill(table.Tables[0]);
				return table;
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
		/// Returns budget rows for one version together with fact rows recast to the same columns,
		/// all filled into the "BG_FormBGDatas" table. UNION ALL pairs columns by position, so the
		/// fact projection must keep the column count and order that a.* returns from
		/// bg_formbgdatas. The with(nolock) hints read without shared locks, so uncommitted rows
		/// can appear.
		/// </summary>
		public BudgetData GetBudgetData(string formCode,string organCode,string versionCode) 
		{
			string strSql="";
			strSql+="if (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode) = 1\n";
			strSql+="begin\n";
			strSql+=" select distinct a.*\n";
			strSql+=" from bg_formbgdatas a with(nolock) inner join BG_FormItemTargetGroup t\n";
			// Matches data items under each form item by code prefix, and the last three
			// characters of the target code against the target group. The caliber filter takes any
			// organisation code starting with @organCode.
			strSql+="   on t.cFormCode = @formCode and a.cItemCode like t.cItemCode + '%' and right(a.cTargetCode,3) = t.cTargetGroup\n";
			strSql+="   and a.cCaliberCode1 like @organCode + '%' and a.cVersionCode = @versionCode\n";
			strSql+=" union all\n";
			// Fact rows get a fresh GUID as id, period type 0, no row id and @versionCode as their
			// version, so they read as rows of the requested version; the fact table itself is not
			// filtered by version.
			strSql+=" select distinct newid() cFBDId,a.cFormCode,a.cItemCode,  cTargetCode,0 iPeriodType,cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,";
			strSql+="  cCaliberKey3,cCaliberCode3,@versionCode cVersionCode,null iRowID,0 bDynamic,";
			strSql+="  fPeriod1,fPeriod2,fPeriod3,";
            strSql += "  fPeriod4,fPeriod5,fPeriod6,";
            strSql += "  fPeriod7,fPeriod8,fPeriod9,";
            strSql += "  fPeriod10,fPeriod11,fPeriod12\n";
			strSql+=" from bg_formfactdatas a with(nolock) inner join BG_FormItemTargetGroup t\n";
			strSql+="   on t.cFormCode = @formCode    and a.cItemCode like t.cItemCode + '%' and right(a.cTargetCode,3) = t.cTargetGroup and a.cCaliberCode1 like @organCode + '%'\n";
			strSql+="end\n";
			strSql+="else\n";
			strSql+="begin\n";
			// Without the organisation flag neither half filters by @organCode, and form targets
			// come from BG_FormItemTarget instead of target groups.
			strSql+=" select distinct a.*\n";
			strSql+=" from bg_formbgdatas a with(nolock) inner join BG_FormItemTarget t\n";
			strSql+="   on t.cFormCode = @formCode and a.cItemCode like t.cItemCode + '%' and\n";
			// A data row matches its form target exactly, or by its last six characters alone when
			// the form target's second character is '0'. For example, form target "X0123456" takes
			// both "A1123456" and "X2123456".
			strSql+="   (a.cTargetCode = t.cTargetCode or (substring(t.cTargetCode,2,1) = '0' and right(a.cTargetCode,6) = right(t.cTargetCode,6)))\n";
			strSql+="   and a.cVersionCode = @versionCode\n";
			strSql+=" union all\n";
			strSql+=" select distinct newid() cFBDId,a.cFormCode,a.cItemCode,  a.cTargetCode,0 iPeriodType,cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,";
			strSql+="  cCaliberKey3,cCaliberCode3,@versionCode cVersionCode,null iRowID,0 bDynamic,";
			strSql+="  fPeriod1,fPeriod2,fPeriod3,";
            strSql += "  fPeriod4,fPeriod5,fPeriod6,";
            strSql += "  fPeriod7,fPeriod8,fPeriod9,";
            strSql += "  fPeriod10,fPeriod11,fPeriod12\n";
			strSql+=" from bg_formfactdatas a with(nolock) inner join BG_FormItemTarget t\n";
			strSql+="   on t.cFormCode = @formCode and a.cItemCode like t.cItemCode + '%'\n";
			strSql+="   and (a.cTargetCode = t.cTargetCode or (substring(t.cTargetCode,2,1) = '0' and right(a.cTargetCode,6) = right(t.cTargetCode,6) ))\n";
			strSql+="end";

			Transaction.Open();
			try
			{
				SqlCommand objCmd = Transaction.NewCommand();
				objCmd.CommandText = strSql;
				//表单编码
				objCmd.Parameters.Add("@formCode", System.Data.SqlDbType.NVarChar, 10);
				//组织编码
				objCmd.Parameters.Add("@organCode", System.Data.SqlDbType.NVarChar, 90);
				//版本代码
				objCmd.Parameters.Add("@versionCode", System.Data.SqlDbType.NVarChar, 6);

				objCmd.Parameters["@formCode"].Value = formCode;
				objCmd.Parameters["@organCode"].Value = organCode;
				objCmd.Parameters["@versionCode"].Value = versionCode;

				SqlDataAdapter dataAdapter = new SqlDataAdapter(objCmd);
				BudgetData data = new BudgetData();
				dataAdapter.Fill(data,"BG_FormBGDatas");
				return data;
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

		public BudgetDataText GetBudgetTextData(string formCode,string organCode,string versionCode) 
		{
			string strSql="";
			strSql+="if (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode) = 1\n";
			strSql+="select distinct a.*\n";
			strSql+="from bg_formbgtextdatas a inner join BG_FormItemTargetGroup t\n";
			strSql+="   on t.cFormCode = @formCode and a.cCaliberCode1 like @organCode + '%' and a.cVersionCode = @versionCode\n";
			strSql+="   and a.cItemCode like t.cItemCode + '%' and right(a.cTargetCode,3) = t.cTargetGroup\n";

			strSql+="else\n";
			strSql+="select distinct a.*\n";
			strSql+="from bg_formbgtextdatas a inner join BG_FormItemTargetGroup t\n";
			strSql+="   on t.cFormCode = @formCode and a.cVersionCode = @versionCode\n";
			strSql+="   and a.cItemCode like t.cItemCode + '%' and right(a.cTargetCode,3) = t.cTargetGroup";

			Transaction.Open();
			try
			{
				SqlCommand objCmd = Transaction.NewCommand();
				objCmd.CommandText = strSql;
				//表单编码
				objCmd.Parameters.Add("@formCode", System.Data.SqlDbType.NVarChar, 10);
				//组织编码
				objCmd.Parameters.Add("@organCode", System.Data.SqlDbType.NVarChar, 90);
				//版本代码
				objCmd.Parameters.Add("@versionCode", System.Data.SqlDbType.NVarChar, 6);

				objCmd.Parameters["@formCode"].Value = formCode;
				objCmd.Parameters["@organCode"].Value = organCode;
				objCmd.Parameters["@versionCode"].Value = versionCode;

				SqlDataAdapter dataAdapter = new SqlDataAdapter(objCmd);
				BudgetDataText data = new BudgetDataText();
				dataAdapter.Fill(data,"BG_FormBGTextDatas");
				return data;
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
		/// Same as GetStructure, except the target code is rebuilt with '2' in its second position
		/// while keeping the first character and the last six. For example, "B0123456" becomes
		/// "B2123456", so the layout's cells key on the rewritten codes.
		/// </summary>
		public BudgetDataCell GetExecStructure(string formCode,string organCode)
		{
			string strSql="";
			//需要选择组织时
			strSql+="if (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode) = 1\n";
            strSql += "SELECT iRowPos,iColPos,cFormCode, 0 fPeriod,cItemCode,iPeriod,iPeriodtype,left(cTargetCode,1) + '2' + right(cTargetCode,6) as cTargetCode,@organCode cCaliberCode1,\n";
			strSql+="   cCaliberCode2,cCaliberCode3,cCaliberKey1,cCaliberKey2,cCaliberKey3,bInput,0 bDynamic\n";
			strSql+="FROM BG_MKV_BudgetQuery\n";
			strSql+="WHERE cFormCode = @formCode\n";

			//不需要选择组织时
			strSql+="else\n";
            strSql += "SELECT iRowPos,iColPos,cFormCode, 0 fPeriod,cItemCode,iPeriod,iPeriodtype,left(cTargetCode,1) + '2' + right(cTargetCode,6) as cTargetCode,cCaliberCode1,\n";
			strSql+="   cCaliberCode2,cCaliberCode3,cCaliberKey1,cCaliberKey2,cCaliberKey3,bInput,0 bDynamic\n";
			strSql+="FROM BG_MKV_BudgetQuery\n";
			strSql+="WHERE cFormCode = @formCode";

			Transaction.Open();
			try
			{
				SqlCommand objCmd = Transaction.NewCommand();
				objCmd.CommandText = strSql;
				//表单地址
				objCmd.Parameters.Add("@formCode", System.Data.SqlDbType.NVarChar, 10);
				//组织选择下选择的需要维护的组织
				objCmd.Parameters.Add("@organCode", System.Data.SqlDbType.NVarChar, 90);

				objCmd.Parameters["@formCode"].Value = formCode;
				objCmd.Parameters["@organCode"].Value = organCode;

				SqlDataAdapter dataAdapter = new SqlDataAdapter(objCmd);
				BudgetDataCell table=new BudgetDataCell();
				dataAdapter.Fill(table.Tables[0]);
				return table;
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
		public BudgetData GetExecBudgetData(string formCode,string organCode,string versionCode) 
		{
			string strSql="";
            strSql += "if (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode)=1\n";
            strSql += "select distinct a.cFFDId cFBDId,a.cFormCode,a.cItemCode,  cTargetCode,0 iPeriodType,cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,";
            strSql += "  cCaliberKey3,cCaliberCode3,@versionCode cVersionCode,null iRowID,0 bDynamic, \n";
           
            strSql += " fPeriod1,fPeriod2,fPeriod3,";
			strSql+="  fPeriod4,fPeriod5,fPeriod6,";
			strSql+="  fPeriod7,fPeriod8,fPeriod9,";
            strSql += "  fPeriod10,fPeriod11,fPeriod12\n";
			strSql+="from bg_formfactdatas a inner join BG_FormItemTargetGroup t ";
			strSql+=" on t.cFormCode = @formCode and a.cItemCode like t.cItemCode + '%' and right(a.cTargetCode,3) = t.cTargetGroup and a.cCaliberCode1 like @organCode + '%'\n";
            strSql += " else\n";
            strSql += "select distinct a.cFFDId cFBDId,a.cFormCode,a.cItemCode,  cTargetCode,0 iPeriodType,cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,";
            strSql += "  cCaliberKey3,cCaliberCode3,@versionCode cVersionCode,null iRowID,0 bDynamic,\n";

            strSql += " fPeriod1,fPeriod2,fPeriod3,";
            strSql += "  fPeriod4,fPeriod5,fPeriod6,";
            strSql += "  fPeriod7,fPeriod8,fPeriod9,";
            strSql += "  fPeriod10,fPeriod11,fPeriod12\n";
            strSql += "from bg_formfactdatas a inner join BG_FormItemTargetGroup t ";
            strSql += " on t.cFormCode = @formCode  and a.cItemCode like t.cItemCode + '%' and right(a.cTargetCode,3) = t.cTargetGroup";
			Transaction.Open();
			try
			{
				SqlCommand objCmd = Transaction.NewCommand();
				objCmd.CommandText = strSql;
				objCmd.Parameters.Add("@formCode", System.Data.SqlDbType.NVarChar, 10);
				objCmd.Parameters.Add("@organCode", System.Data.SqlDbType.NVarChar, 90);
				objCmd.Parameters.Add("@versionCode", System.Data.SqlDbType.NVarChar, 6);

				// All three parameters are sent even when the else branch leaves @organCode
				// unused, which SQL Server accepts.
				objCmd.Parameters["@formCode"].Value = formCode;
				objCmd.Parameters["@organCode"].Value = organCode;
				objCmd.Parameters["@versionCode"].Value = versionCode;

				SqlDataAdapter dataAdapter = new SqlDataAdapter(objCmd);
				BudgetData data = new BudgetData();
				dataAdapter.Fill(data,"BG_FormBGDatas");
				return data;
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
	}
}
