/*
 * Moves budget-form data in a SQL Server database between budget versions, between detail and
 * group (summary) tables, and between form submission and audit states, and runs the analysis and
 * custom queries built on that data. Most public methods wrap their work in the base class
 * Transaction's Open and Close, and the methods that write several statements add Begin, Commit
 * and RollBack so that a failure undoes the whole batch. SQL comes from literals here, from
 * MakingSql builders and from stored procedures, while ordinary form rows are saved through
 * MakingAccess sharing the same Transaction. The fields da and cmd are reassigned by each method
 * and also read by the private helpers, so SaveGroupBudgetData runs on the command its caller has
 * just created. Failures are rethrown, turned into AppException codes by matching constraint names
 * in the message, or stored in ShareString and reported as null or false, which GetErrorMessage
 * returns.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using SELSARO.U8.Budget.BO;
using static SELSARO.U8.Budget.BO.BGEnum;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;
using SELSARO.U8.Budget.SystemFramework.Utility;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// MakingServiceAccess 的摘要说明。
	/// </summary>
	public class MakingServiceAccess : AccessBase, ICaliberArchiveUsed
	{
		#region Attribute


		/// <summary>
		/// Adapter shared by the methods; each method that fills or updates through it creates a
		/// new one first, so no method may rely on a value left by an earlier call.
		/// </summary>
		SqlDataAdapter da;
		/// <summary>
		/// Current command, replaced through Transaction.NewCommand in each method;
		/// SaveGroupBudgetData does not create its own and reuses whatever command its caller
		/// assigned here, including that caller's transaction.
		/// </summary>
		SqlCommand cmd;


		#endregion Attribute

		#region Constructors

		/// <summary>
		/// Passes the login and the shared transaction wrapper to AccessBase; every query in this
		/// class runs through that Transaction, so a caller can chain several methods inside one
		/// unit of work.
		/// </summary>
		public MakingServiceAccess(LoginData objLogin, TransactionWrapper objTrans)
			: base(objLogin, objTrans)
		{
			;
		}
		#endregion

		#region Super Implement
		/// <summary>
		/// 版本数据复制
		/// </summary>
		/// <param name="sVer">原方案</param>
		/// <param name="dVer">目标方案</param>
		/// <returns>执行结果</returns>
		public bool VersionDataCopy(string sVer,
			string dVer)
		{
			string sql = "";			
			// Template for copying both numeric and text cell rows to version dVer: newid() gives
			// each copied row a fresh cFBDId and @dVer replaces the version code, while every
			// other column is copied as is; "<>" is a placeholder swapped for the real table name
			// below.
			sql = "INSERT INTO <>\r\n" + 
				"SELECT newid() cFBDId,cFormCode,cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, \r\n" +
				"	cCaliberCode2, cCaliberKey3, cCaliberCode3, @dVer cVersionCode, iRowID, bDynamic, fPeriod1, fPeriod2, \r\n" +
				"	fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, \r\n" +
				"	fPeriod11, fPeriod12\r\n" +
				"FROM <>\r\n" +
				"WHERE cVersionCode = @sVer\r\n";
			// The same template is applied to BG_FormBGDatas and BG_FormBGTextDatas and joined
			// into one batch, so both cell tables are copied by a single ExecuteNonQuery.
			string tmpSql = sql.Replace("<>", "BG_FormBGDatas");
			tmpSql += sql.Replace("<>", "BG_FormBGTextDatas");
			// Copies the form header rows to the new version, taking iSource from the current
			// BG_Form definition and turning state 4 into 3, so a form in state 4 under sVer
			// starts at state 3 under dVer; every other state is kept.
			sql = tmpSql + "INSERT INTO BG_FormData\r\n" +
				"	(cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, \r\n" +
				"	cAuditOpinion, iSource, iState, iFormType)\r\n" +
				"SELECT cFormCode, @dVer, cOrganCode, cOrganizer, cSubmit, cAuditor, \r\n" +
				"	cAuditOpinion,\r\n" +
				"		(SELECT iSource FROM BG_Form WHERE (BG_Form.cFormCode = BG_FormData.cFormCode)), CASE WHEN iState = 4 THEN 3 ELSE iState END, iFormType\r\n" +
				"FROM BG_FormData\r\n" +
				"WHERE cVersionCode = @sVer\r\n";
			// Re-links list rows to the new numeric cells: each BG_FormListBGDatas row of the old
			// version (bIsText = 0) is matched to its old cell, then to the new cell in dVer with
			// the same item, target and three caliber key/code pairs, and inserted under the new
			// cell's cFBDId (a.cFBDId). This must come after the cell copy in the batch, because
			// the join needs the dVer rows to exist already.
			sql += "INSERT INTO BG_FormListBGDatas\r\n" +
				"SELECT a.cFBDId, BG_FormListBGDatas.iPeriodType, iPeriod, cOrganizer, cSubmitter, iState, cAuditor, bIsText, iOrder\r\n" +
				"FROM BG_FormListBGDatas INNER JOIN\r\n" +
				"	BG_FormBGDatas ON \r\n" +
				"	BG_FormListBGDatas.cFBDId = BG_FormBGDatas.cFBDId AND \r\n" +
				"	BG_FormListBGDatas.bIsText = 0 INNER JOIN \r\n" +
				"	BG_FormBGDatas a ON\r\n" +
				"	a.cItemCode = BG_FormBGDatas.cItemCode AND a.cTargetCode = BG_FormBGDatas.cTargetCode AND\r\n" +
				"	a.cCaliberKey1 = BG_FormBGDatas.cCaliberKey1 AND a.cCaliberCode1 = BG_FormBGDatas.cCaliberCode1 AND\r\n" +
				"	a.cCaliberKey2 = BG_FormBGDatas.cCaliberKey2 AND a.cCaliberCode2 = BG_FormBGDatas.cCaliberCode2 AND\r\n" +
				"	a.cCaliberKey3 = BG_FormBGDatas.cCaliberKey3 AND a.cCaliberCode3 = BG_FormBGDatas.cCaliberCode3\r\n" +
				"WHERE (BG_FormBGDatas.cVersionCode = @sVer) AND a.cVersionCode = @dVer\r\n";
			// Same re-linking for text cells (bIsText = 1), aliasing BG_FormBGTextDatas as
			// BG_FormBGDatas so the join text matches the numeric statement above.
			sql += "INSERT INTO BG_FormListBGDatas\r\n" +
				"SELECT a.cFBDId, BG_FormListBGDatas.iPeriodType, iPeriod, cOrganizer, cSubmitter, iState, cAuditor, bIsText, iOrder\r\n" +
				"FROM BG_FormListBGDatas INNER JOIN\r\n" +
				"	BG_FormBGTextDatas BG_FormBGDatas ON \r\n" +
				"	BG_FormListBGDatas.cFBDId = BG_FormBGDatas.cFBDId AND \r\n" +
				"	BG_FormListBGDatas.bIsText = 1 INNER JOIN \r\n" +
				"	BG_FormBGTextDatas a ON\r\n" +
				"	a.cItemCode = BG_FormBGDatas.cItemCode AND a.cTargetCode = BG_FormBGDatas.cTargetCode AND\r\n" +
				"	a.cCaliberKey1 = BG_FormBGDatas.cCaliberKey1 AND a.cCaliberCode1 = BG_FormBGDatas.cCaliberCode1 AND\r\n" +
				"	a.cCaliberKey2 = BG_FormBGDatas.cCaliberKey2 AND a.cCaliberCode2 = BG_FormBGDatas.cCaliberCode2 AND\r\n" +
				"	a.cCaliberKey3 = BG_FormBGDatas.cCaliberKey3 AND a.cCaliberCode3 = BG_FormBGDatas.cCaliberCode3\r\n" +
				"WHERE (BG_FormBGDatas.cVersionCode = @sVer) AND a.cVersionCode = @dVer";

			// All five statements run as one batch on one command, so the two parameters are bound
			// once and shared by every statement.
			try
			{
				Transaction.Open();
				SqlCommand objCommand = Transaction.NewCommand();
				objCommand.CommandText = sql;
				objCommand.CommandType = CommandType.Text;
				// The long timeout enum is used because the batch copies every cell row of a whole
				// version in one call.
				objCommand.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
				objCommand.Parameters.Clear();
				objCommand.Parameters.AddWithValue("@sVer", sVer);
				objCommand.Parameters.AddWithValue("@dVer",dVer);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				// Reaching this line means ExecuteNonQuery did not throw; any SQL error propagates
				// to the caller, and the finally block still closes the transaction.
				return true;
			}				
			finally
			{							
				Transaction.Close();
			}
		}

		/// <summary>
		/// 预算审核提请
		/// </summary>
		/// <param name="versionCode">方案代码</param>
        /// <param name="organCode">预算责任单位代码</param>
        /// <param name="formType">表类型</param>
		/// <returns>状态数据集</returns>
		public FormData BudgetAuditingUp(string versionCode,
			string organCode, FormType formType)
        {
            #region 判断旧状态
            // The current upload state is read through a MakingAccess that shares this
            // Transaction, so the check and the procedure below work against the same connection.
            FormStatusEnum formState;
            using (MakingAccess objMakingAccess = new MakingAccess(this.GetLoginData(), this.Transaction))
            {
                formState = objMakingAccess.GetFormUpState(versionCode, formType);           
            }
			// Submission for audit is allowed only when that state is strAudit or strExecute; any
			// other state stops here with Making.5601 before the database is touched.
			if(!(formState == FormStatusEnum.strAudit || 
				formState == FormStatusEnum.strExecute))
			{
				throw new AppException("Making.5601");
			}
            #endregion

			// Typed FormData dataset whose BG_State table receives the state rows that the
			// procedure returns.
			FormData dsState = new FormData();
			da = new SqlDataAdapter();
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				// The timeout is in seconds; 1200 allows the count query and the procedure up to
				// twenty minutes each.
				cmd.CommandTimeout = 1200;
                // Counts local forms (iSource = 0) of the requested form type that have no header
                // row in BG_FormData at all; formType is written into the text as its Int16 value.
                cmd.CommandText = "SELECT count(*) FROM BG_Form \r\n" +
                    "WHERE iSource = 0 AND iFormType = " + Convert.ToInt16(formType).ToString() + " AND cFormCode NOT IN (SELECT DISTINCT cFormCode FROM BG_FormData)";
                // ExecuteScalar returns the count; any non-zero value, for example 2 forms never
                // started, aborts with Making.5608 so submission needs every local form of that
                // type to have data.
                if (cmd.ExecuteScalar().ToString() != "0")
                {
                    throw new AppException("Making.5608");
                }

				// The same command is switched to the stored procedure; its parameter collection
				// is still empty because the count query used none.
				cmd.CommandType = CommandType.StoredProcedure;
				da.SelectCommand = cmd;			
				da.SelectCommand.CommandText = "[BG_MK_BudgetAuditingUp]";
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
                cmd.Parameters.AddWithValue("@type", Convert.ToInt16(formType));

				// The result set of BG_MK_BudgetAuditingUp, called with the version and the
				// numeric form type, fills BG_State and is returned to the caller unchanged.
				da.Fill(dsState.BG_State);
				return dsState;
			}
			catch(Exception objException)
			{
				throw objException;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 责任单位级次汇总数据
		/// </summary>
		/// <param name="versionCode">预算方案代码</param>
		/// <param name="dsNew">新表数据集</param>
		/// <returns>责任单位级次汇总数据</returns>
		public DataSet GetGroupData(string versionCode, DataSet dsNew)
		{
			// Table 1 of dsNew holds the cell rows to summarise; each row gets versionCode so the
			// rows saved to BG_GroupFormDatas carry the requested version.
			DataTable dt = dsNew.Tables[1];

			for(int i = 0;i < dt.Rows.Count;i++)
			{
				dt.Rows[i]["cVersionCode"] = versionCode;
			}

			try
			{
				// Begin makes the delete, the row-by-row saves and the refill one transaction, so
				// a failure in any step leaves BG_GroupFormDatas as it was.
				Transaction.Open();
				Transaction.Begin();
				cmd = Transaction.NewCommand();
				// Empties the whole of BG_GroupFormDatas, not just one version, so the procedure
				// below summarises only the rows saved by this call.
				cmd.CommandText = "delete from BG_GroupFormDatas";
				cmd.CommandType = CommandType.Text;
				cmd.ExecuteNonQuery();
				// SaveGroupBudgetData runs on the cmd just created and records its own error in
				// ShareString; a false result rolls back and returns null without any exception.
				if(!SaveGroupBudgetData(dt))
				{
					Transaction.RollBack();
					return null;
				}
				// The input rows are cleared so the same table object can receive the summarised
				// rows with the same schema.
				dsNew.Tables[1].Clear();

				da = new SqlDataAdapter();
				// The command object is reused for BG_MK_GroupBudgetUp, with the parameters that
				// SaveGroupBudgetData bound cleared first because the procedure is called without
				// arguments.
				cmd.CommandText = "[BG_MK_GroupBudgetUp]";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Clear();
				da.SelectCommand = cmd;
				da.Fill(dsNew.Tables[1]);

				// The refilled table is renamed to BG_FormBgDatas so the returned dataset presents
				// the summarised rows under the cell-table name.
				dsNew.Tables[1].TableName = "BG_FormBgDatas";
				Transaction.Commit();
				return dsNew;
			}
			catch(Exception objException)
			{
				// Any error undoes the whole batch; the message goes to ShareString and the caller
				// receives null, so the caller has to check for null and read GetErrorMessage.
				Transaction.RollBack();
				this.ShareString = objException.Message;
				return null;
			}
			finally
			{
				Transaction.Close();
			}
		}		

		/// <summary>
		/// 获取汇总数据（直接进入预算审核页签上传）
		/// </summary>
		/// <param name="versionCode">方案代码</param>
		/// <param name="formCode">表单代码</param>
		/// <param name="organCode">预算责任单位代码</param>
		/// <param name="dataType">数据类型</param>
		/// <param name="formView">数据表</param>
		/// <param name="functionType">功能类型</param>
		/// <returns>构件级数据集</returns>
		public DataSet GroupBudgetDataUp(string versionCode, string formCode,
			string organCode, BudgetDataType dataType, string formView, short functionType)
		{
			// Only one of these three containers is returned, depending on functionType and
			// dataType; the other two are left unused.
			BudgetDataCell dsQuery = new BudgetDataCell();
			BudgetData dsTmp = new BudgetData();
			BudgetDataText dsTmpText = new BudgetDataText();

			da = new SqlDataAdapter();
			MakingSql objMakingSql = new MakingSql();
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

				// MakingSql builds the query text from the view name, the function type as text
				// and the data type, and the three parameters bound below must match the names it
				// uses.
				cmd.CommandText = objMakingSql.GetGroupQuerySql(formView, functionType.ToString(), dataType);
				cmd.Parameters.AddWithValue("@versionCode", versionCode);
				cmd.Parameters.AddWithValue("@formCode", formCode);
				cmd.Parameters.AddWithValue("@organCode", organCode);

				da.SelectCommand = cmd;

                // Function types 0 and 3 return per-cell rows in a BudgetDataCell regardless of
                // dataType; any other value returns whole cell rows, numeric or text.
                if (functionType == 0 || functionType == 3)
				{
					da.Fill(dsQuery.Tables[0]);
					return dsQuery;
				}

				if(dataType == BudgetDataType.Number)
				{
					da.Fill(dsTmp.BG_FormBGDatas);
					return dsTmp;
				}
				else
				{
					da.Fill(dsTmpText.BG_FormBGDatas);
					return dsTmpText;
				}
			}
			catch(Exception objException)
			{
				// The message is kept in ShareString before the exception is rethrown, so
				// GetErrorMessage still reports it after the caller catches it.
				this.ShareString = objException.Message;
				throw objException;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 执行上传数据（汇总）
		/// </summary>
		/// <param name="organCode">预算责任单位代码</param>
		/// <returns>构件级数据集</returns>
		public DataSet ExecBudgetDataUp(string organCode)
		{			
			// The procedure's rows are loaded into this typed dataset under the table name
			// BG_FormBGDatas and later renamed; ds gathers the form list and a copy of those rows.
			BudgetData dsTmp = new BudgetData();
			DataSet ds = new DataSet();
			da = new SqlDataAdapter();
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

                cmd.CommandText = "[BG_MK_GroupExecData]";
                cmd.CommandType = CommandType.StoredProcedure;
                // BG_MK_GroupExecData is called without parameters, so it works over whatever the
                // group tables hold at the time of the call.
                cmd.CommandTimeout = 1200;
				
				da.SelectCommand = cmd;
				da.Fill(dsTmp, "BG_FormBGDatas");

				// No table or no rows from the procedure means nothing to upload, and null is
				// returned; callers cannot tell this apart from the null returned on error except
				// through ShareString.
				if(dsTmp.Tables.Count == 0 || dsTmp.Tables[0].Rows.Count == 0)
					return null;
				// The table is renamed to BG_FormFactDatas, which is the name under which the rows
				// are added to the returned dataset below.
				dsTmp.Tables[0].TableName = "BG_FormFactDatas";

				// Each returned row is reassigned to caliber key "EntityUnit" with organCode as
				// its code, so the uploaded rows belong to the calling unit whatever codes the
				// procedure returned.
				for(int i = 0 ; i < dsTmp.Tables[0].Rows.Count ; i++)
				{
					dsTmp.Tables[0].Rows[i]["cCaliberKey1"] = "EntityUnit";
					dsTmp.Tables[0].Rows[i]["cCaliberCode1"] = organCode;
				}

				// Lists the distinct local (iSource = 0) forms of type 1 that share cells with
				// BG_FormFactDatas as stored in the database, not with the in-memory rows just
				// changed. Target codes are compared by their last two characters, since '12' is
				// prefixed on both sides: for example 10000034 and 15000034 match. isnull makes a
				// NULL caliber column match an empty one, and the view's target code must start
				// with '1'.
				string sql = @"SELECT DISTINCT BG_MKV_BudgetQuery.cFormCode,'' as cOrganCode
FROM BG_FormFactDatas INNER JOIN
      BG_MKV_BudgetQuery ON 
      BG_FormFactDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND 
	'12' + right(BG_FormFactDatas.cTargetCode,2) = '12' + right(BG_MKV_BudgetQuery.cTargetCode,2) AND 
	isnull(BG_FormFactDatas.cCaliberKey1,'') = isnull(BG_MKV_BudgetQuery.cCaliberKey1,'') AND
	isnull(BG_FormFactDatas.cCaliberCode1,'') = isnull(BG_MKV_BudgetQuery.cCaliberCode1,'') AND
	isnull(BG_FormFactDatas.cCaliberKey2,'') = isnull(BG_MKV_BudgetQuery.cCaliberKey2,'') AND
	isnull(BG_FormFactDatas.cCaliberCode2,'') = isnull(BG_MKV_BudgetQuery.cCaliberCode2,'') AND
	isnull(BG_FormFactDatas.cCaliberKey3,'') = isnull(BG_MKV_BudgetQuery.cCaliberKey3,'') AND
	isnull(BG_FormFactDatas.cCaliberCode3,'') = isnull(BG_MKV_BudgetQuery.cCaliberCode3,'') 
	INNER JOIN BG_Form on BG_Form.cFormCode = BG_MKV_BudgetQuery.cFormCode
WHERE BG_Form.iFormType = 1 AND BG_Form.iSource = 0 and left(BG_MKV_BudgetQuery.cTargetCode,1)='1'";
                //增加 BG_MKV_BudgetQuery.cTargetCode限制；因为一个单元格会有多个公式；

				cmd.CommandText = sql;
				// cmd is the adapter's SelectCommand, so changing its text and type here makes the
				// next Fill run this query instead of the procedure.
				cmd.CommandType = CommandType.Text;

				// Each form row receives organCode, replacing the empty cOrganCode placeholder
				// selected by the query.
				da.Fill(ds, "BG_FormData");
				for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					ds.Tables[0].Rows[i]["cOrganCode"] = organCode;
				}

				// A copy of the fact rows is added because a DataTable can belong to only one
				// DataSet, and dsTmp still owns the original.
				ds.Tables.Add(dsTmp.Tables[0].Copy());
				return ds;
			}
			catch(Exception objException)
			{
				// Errors are not rethrown: the message goes to ShareString and null is returned,
				// the same result as when there is no data.
				this.ShareString = objException.Message;
				return null;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 获取数据（预算审核下载，按钮审批下载）
		/// </summary>
		/// <param name="versionCode">方案代码</param>
		/// <param name="organCode">预算责任单位代码</param>
		/// <returns>状态数据集</returns>
		public XmlDocument BudgetAuditingDown(string versionCode,
			string organCode)
		{
			da = new SqlDataAdapter();

			string linkSql = "";
            // Forms whose first caliber key is N'Organ', of type 0, with an auditor set and
            // bMakingDutyOrganSame = 1; this subquery is pasted into both the guard and the main
            // select.
            string formCodes = "select cFormCode from bg_form where cCaliberKey1 = N'Organ' AND iFormType = 0 AND cAuditor <> '' AND bMakingDutyOrganSame = 1";
            // Same set limited to local forms (iSource = 0), used only for counting submitted
            // group form rows.
            string localFormCodes = "select cFormCode from bg_form where cCaliberKey1 = N'Organ' AND iFormType = 0 AND cAuditor <> '' AND bMakingDutyOrganSame = 1 AND iSource = 0";
			// Counts the pairs of group form and group form organ for the same kind of forms; the
			// state query subtracts it from the submitted count.
			string groupFormCodes = "(select count(*) from BG_GroupForm inner join BG_GroupFormOrgan on BG_GroupForm.cFormCode = BG_GroupFormOrgan.cFormCode WHERE cCaliberKey1 = N'Organ' AND iFormType = 0 AND cAuditor <> '' AND bMakingDutyOrganSame = 1 AND iSource = 0)";

			// Yields 0 when the version's iSource is 1; otherwise it yields the number of group
			// form rows in state 3 or higher for local forms minus the number of group form/organ
			// pairs. For example 5 submitted rows against 5 pairs gives 0 and passes, while 4
			// against 5 gives -1 and fails the check below.
			string executeState = "if (SELECT iSource FROM BG_Version where cVersionCode = @versionCode) = 1\r\n" +
				"SELECT 0\r\n" +
				"else\r\n" +
				"SELECT (SELECT COUNT(*)\r\n" +
				"FROM BG_GroupFormData\r\n" +
				"WHERE (iState >= 3) AND (cVersionCode = @versionCode) AND (cFormCode IN (" + localFormCodes + "))) - " + groupFormCodes;

			FormData dsState = new FormData();
			// With an organ code, the select is put under an IF NOT EXISTS guard: if any matching
			// form row under that organ prefix is still below state 2, or in state 2 without an
			// audit opinion, the select does not run and no rows come back.
			if(organCode != null)
			{
				linkSql = "IF NOT EXISTS (SELECT *\r\n" +
					"FROM BG_FormData\r\n" +
					"WHERE (BG_FormData.iState < 2 OR\r\n" +
					"	(BG_FormData.iState = 2 AND cAuditOpinion IS NULL)) AND \r\n" +
                    "	BG_FormData.cFormCode IN (" + formCodes + ") AND \r\n" +
					"	BG_FormData.cVersionCode = @versionCode AND \r\n" +
                    "	BG_FormData.cOrganCode like @organCode + '%')\r\n";			
			}
			linkSql += "SELECT BG_FormData.cFormCode AS cFormCode, BG_Form.cFormName,\r\n" +
				"BG_FormData.cVersionCode AS cVersionCode, \r\n" +
				"BG_FormData.cOrganCode AS cOrganCode, \r\n" +
				"BG_FormData.cOrganizer AS cOrganizer, BG_FormData.cSubmit AS cSubmit, \r\n" +
				"BG_FormData.cAuditor AS cAuditor, \r\n" +
				"BG_FormData.cAuditOpinion AS cAuditOpinion, BG_Form.iSource AS iSource, \r\n" +
				"BG_FormData.iState AS iState, BG_FormData.iFormType\r\n" +
				"FROM BG_FormData INNER JOIN\r\n" +
				"	BG_Form ON BG_FormData.cFormCode = BG_Form.cFormCode\r\n";
			// Without an organ code, every form row with a non-empty organ code qualifies; with
			// one, LIKE @organCode + '%' matches the organ and its sub-organs by prefix, so 01
			// matches 01, 0101 and 0102.
			if(organCode == null)
				linkSql += "WHERE (BG_FormData.cOrganCode <> '') AND \r\n";
			else
				linkSql += "WHERE (BG_FormData.cOrganCode like @organCode + '%') AND \r\n";
			// Only rows of the listed forms and version with state above 1 are returned, so forms
			// that are only organised (state 1) or not started (state 0) are left out.
			linkSql += "(BG_FormData.cFormCode in (" + formCodes + ")) AND \r\n" +
				"	(BG_FormData.cVersionCode = @versionCode) AND\r\n" +
				"	(BG_FormData.iState > 1)";

			try
			{
				#region 自身责任单位状态下，是否所有的单表均已提交
				Transaction.Open();
				cmd = Transaction.NewCommand();
				cmd.CommandText = executeState;
				cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = 1200;
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				
				using (OrganAccess objAccess = new OrganAccess(this.GetLoginData(), this.Transaction))
				{
					// The completeness check applies only when the caller's own organ lacks
					// AuditAuth; organs with that right skip it.
					if (!objAccess.GetOwnerOrgan().AuditAuth)
					{
						// Any non-zero result from the state query, positive or negative, raises
						// Making.5607.
						if (Convert.ToInt32(cmd.ExecuteScalar()) != 0)
						{
							throw new AppException("Making.5607");
						}
					}
				}
				#endregion

				cmd.CommandText = linkSql;
                // Bound on the same command as @versionCode, so both parameters are present when
                // linkSql runs.
                cmd.Parameters.AddWithValue("@organCode", organCode);
				da.SelectCommand = cmd;
				da.Fill(dsState.BG_State);
				// An empty result, including one where the IF NOT EXISTS guard stopped the select,
				// ends in an AppException: Making.5604 when no table was produced and
				// Making.NoData when the table has no rows.
				if (dsState.Tables.Count == 0) throw new AppException("Making.5604");
				if (dsState.Tables[0].Rows.Count == 0) throw new AppException("Making.NoData");
				// The state rows are returned as XML: the dataset's GetXml text is appended under
				// a new Root element as BG_FormData via XmlFunction.XmlAppendChild.
				XmlDocument xmlAppDataSet = new XmlDocument();
				xmlAppDataSet.LoadXml("<Root/>");
				XmlFunction.XmlAppendChild(xmlAppDataSet, 
					xmlAppDataSet.DocumentElement, "BG_FormData", dsState.GetXml());
				return xmlAppDataSet;
			}
			catch(Exception objException)
			{
				throw objException;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 提交数据（预算审核上传）
		/// </summary>
		/// <param name="ds">预算状态数据集</param>
		/// <returns>是否成功</returns>
		public bool BudgetAuditingImport(FormData ds)
		{            
			// With no state rows versionCode stays empty, so the delete below runs with an empty
			// version code.
			string delSql, versionCode = "";
			DataSet dsTemp = new DataSet();
			da = new SqlDataAdapter();

			if(ds.BG_State.Rows.Count > 0)
				versionCode = ds.Tables[0].Rows[0]["cVersionCode"].ToString();
  
			// Removes every group state row of the version before the import, so the table ends up
			// holding exactly the rows sent in ds.
			delSql = "delete from BG_GroupFormData where cVersionCode = @versionCode";

			try
			{
				Transaction.Open();
                cmd = Transaction.NewCommand();
				cmd.CommandText = delSql;
				cmd.Parameters.AddWithValue("@versionCode", versionCode);
				cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();

				cmd.CommandText = "[BG_MK_BudgetAuditingImport]";

				cmd.CommandType = CommandType.StoredProcedure;
				// Each parameter is bound to a source column with a fixed size, so the adapter
				// passes each row's values to BG_MK_BudgetAuditingImport; values longer than the
				// size, such as a form code over 10 characters, are truncated by SqlParameter.
				cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 10, "cFormCode");
				cmd.Parameters.Add("@versionCode", SqlDbType.NVarChar, 6, "cVersionCode");
				cmd.Parameters.Add("@organCode", SqlDbType.NVarChar, 18, "cOrganCode");
				cmd.Parameters.Add("@organizer", SqlDbType.NVarChar, 20, "cOrganizer");
				cmd.Parameters.Add("@submit", SqlDbType.NVarChar, 20, "cSubmit");
				cmd.Parameters.Add("@auditor", SqlDbType.NVarChar, 20, "cAuditor");
				cmd.Parameters.Add("@auditOpinion", SqlDbType.NVarChar, 1000, "cAuditOpinion");
				cmd.Parameters.Add("@state", SqlDbType.SmallInt, 2, "iState");

                ds.Tables[0].TableName = "BG_GroupFormData";
				da.InsertCommand = cmd;
				// DataAdapter.Update sends only rows whose RowState is Added to InsertCommand;
				// rows loaded and accepted without changes are not imported.
				da.Update(ds.Tables[0]);
				return true;
			}
			catch(Exception objException)
			{
                // A message naming the BG_GroupFormData_BG_Version constraint (found past position
                // 0) means the version does not exist, and becomes Making.5009; other errors are
                // rethrown.
                if (objException.Message.IndexOf("BG_GroupFormData_BG_Version") > 0)
                {
                    throw new AppException("Making.5009");
                }
                else
                {
                    throw objException;
                }
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 执行获取上传数据字符串
		/// </summary>
		/// <param name="organCode">预算责任单位代码</param>
		/// <returns>构件级数据集</returns>
		public DataTable ExecBudgetAuditingUp(string organCode)
		{
			DataSet ds = new DataSet();
			DataTable tab = new DataTable();
			da = new SqlDataAdapter();

			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

				// Lists every local (iSource = 0) form of type 1, with an empty cOrganCode column
				// that is filled in below.
				string sql = @"SELECT DISTINCT BG_Form.cFormCode,'' as cOrganCode
FROM BG_Form WHERE BG_Form.iFormType = 1 AND BG_Form.iSource = 0";

				cmd.CommandText = sql;
				cmd.CommandType = CommandType.Text;
				da.SelectCommand = cmd;

				da.Fill(ds, "BG_FormData");
				if(ds == null) return tab;
                // Each listed form is stamped with the caller's organCode before the table is
                // copied out of the dataset and returned.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					ds.Tables[0].Rows[i]["cOrganCode"] = organCode;
				}

				tab = ds.Tables[0].Copy();
				return tab;
			}
			catch(Exception objException)
			{
				this.ShareString = objException.Message;
                throw objException;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		///汇总数据计算
		/// </summary>
		/// <param name="dsNew">新表数据集</param>
        /// <param name="isExec">是否汇总执行进度表</param>
		/// <returns>执行结果（返回表结构数据）</returns>
		public DataSet GetGroupData(DataSet dsNew, bool isExec)
		{
			// Same summarising sequence as the version overload, but every row gets an empty
			// version code; the isExec argument takes no part in the result.
			DataTable dt = dsNew.Tables[1];

			for(int i = 0;i < dt.Rows.Count;i++)
			{
				dt.Rows[i]["cVersionCode"] = "";
			}

			try
			{
				Transaction.Open();
				Transaction.Begin();
				cmd = Transaction.NewCommand();
                // Clears all of BG_GroupFormDatas inside the transaction so only the rows saved
                // next are summarised.
                cmd.CommandText = "delete from BG_GroupFormDatas";
				cmd.CommandType = CommandType.Text;
				cmd.ExecuteNonQuery();
                // On a save failure ShareString already holds the reason; the rollback also undoes
                // the delete above.
                if (!SaveGroupBudgetData(dt))
				{
					Transaction.RollBack();
					return null;
				}
				dsNew.Tables[1].Clear();

				da = new SqlDataAdapter();
				cmd.CommandText = "[BG_MK_GroupBudgetUp]";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Clear();
				da.SelectCommand = cmd;
				// The summarised rows from BG_MK_GroupBudgetUp replace the input rows in
				// dsNew.Tables[1], which is then renamed BG_FormBGDatas.
				da.Fill(dsNew.Tables[1]);

				dsNew.Tables[1].TableName = "BG_FormBGDatas";
				Transaction.Commit();
				return dsNew;
			}
			catch(Exception objException)
			{
				// Errors roll back, are kept in ShareString and yield null, as in the other
				// overload.
				Transaction.RollBack();
				this.ShareString = objException.Message;
				return null;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 获取数据（预算下载）
		/// </summary>
		/// <param name="versionCode">预算方案代码</param>
		/// <param name="organCode">预算责任单位代码</param>
		/// <returns>预算构件级数据集</returns>
		public XmlDocument BudgetDataDown(string versionCode,
			string organCode)
		{
			string linkSql = "";
			MakingSql objMakingSql = new MakingSql();
			BudgetData dsTmp = new BudgetData();
			BudgetDataText dsTmpText = new BudgetDataText();
			XmlDocument xmlAppDataSet = new XmlDocument();

			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

				// MakingSql supplies the text-cell query for normal forms; the two parameters
				// bound next are used by both queries run on this command.
				linkSql = objMakingSql.GetBaseBudgetData(BudgetDataType.Text, FormType.Normal);
				cmd.CommandText = linkSql;
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);

				// The adapter wraps cmd as its SelectCommand, so changing CommandText below makes
				// the second Fill run the numeric query with the same parameters.
				da = new SqlDataAdapter(cmd);
				da.Fill(dsTmpText.BG_FormBGDatas);

				linkSql = objMakingSql.GetBaseBudgetData(BudgetDataType.Number, FormType.Normal);
				cmd.CommandText = linkSql;
				da.Fill(dsTmp.BG_FormBGDatas);

				// The numeric rows go under a BG_FormBGDatas element and the text rows under
				// BG_FormBGTextDatas, both under the Root element.
				xmlAppDataSet.LoadXml("<Root/>");
				XmlFunction.XmlAppendChild(xmlAppDataSet, 
					xmlAppDataSet.DocumentElement, "BG_FormBGDatas", dsTmp.GetXml());
				XmlFunction.XmlAppendChild(xmlAppDataSet, 
					xmlAppDataSet.DocumentElement, "BG_FormBGTextDatas", dsTmpText.GetXml());

				// The XML is built first, but when both tables are empty null is returned instead.
				if(dsTmp.Tables[0].Rows.Count == 0 &&
					dsTmpText.Tables[0].Rows.Count == 0) return null;
				return xmlAppDataSet;					
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 获取数据（目标数据下载）
		/// </summary>
		/// <param name="versionCode">预算方案代码</param>
		/// <param name="organCode">预算责任单位代码</param>
		/// <returns>预算构件级数据集</returns>
		public XmlDocument GoalDataDown(string versionCode,
			string organCode)
		{
			string linkSql = "";
			MakingSql objMakingSql = new MakingSql();
			BudgetData dsTmp = new BudgetData();
			BudgetDataText dsTmpText = new BudgetDataText();
			XmlDocument xmlAppDataSet = new XmlDocument();

			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

				// Same flow as BudgetDataDown, but the queries are built for FormType.Aim, so goal
				// rather than normal form data is returned.
				linkSql = objMakingSql.GetBaseBudgetData(BudgetDataType.Text, FormType.Aim);
				cmd.CommandText = linkSql;
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);

				da = new SqlDataAdapter(cmd);
				da.Fill(dsTmpText.BG_FormBGDatas);

				linkSql = objMakingSql.GetBaseBudgetData(BudgetDataType.Number, FormType.Aim);
				cmd.CommandText = linkSql;
				da.Fill(dsTmp.BG_FormBGDatas);

				xmlAppDataSet.LoadXml("<Root/>");
				XmlFunction.XmlAppendChild(xmlAppDataSet, 
					xmlAppDataSet.DocumentElement, "BG_FormBGDatas", dsTmp.GetXml());
				XmlFunction.XmlAppendChild(xmlAppDataSet, 
					xmlAppDataSet.DocumentElement, "BG_FormBGTextDatas", dsTmpText.GetXml());

				// Null when neither the numeric nor the text query returned rows.
				if(dsTmp.Tables[0].Rows.Count == 0 && 
					dsTmpText.Tables[0].Rows.Count == 0) return null;
				return xmlAppDataSet;					
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 预算数据导入
		/// </summary>
		/// <param name="formType">预算表类型</param>
		/// <param name="headData">数据头表集</param>
		/// <param name="bgData">预算数据集</param>
		/// <param name="bgDataText">文本表</param>
		/// <param name="strFormList">预算表代码</param>
		/// <param name="organCode">责任单位代码</param>
		/// <returns>预算数据集</returns>
		public bool BudgetDataImport(FormType formType, FormData headData, 
			BudgetData bgData, BudgetDataText bgDataText,string strFormList,
			string organCode)
		{
			//需要删除数据的单表
			string calText = @"DELETE FROM <>
WHERE cFBDId IN
(select DISTINCT BG_FormBgDatas.cFBDId
FROM <> BG_FormBgDatas INNER JOIN
	BG_MKV_BudgetQueryEx BG_MKV_BudgetQuery ON 
	BG_FormBgDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND 
	BG_FormBgDatas.cTargetCode = BG_MKV_BudgetQuery.cTargetCode AND 
	BG_FormBgDatas.cCaliberKey1 = BG_MKV_BudgetQuery.cCaliberKey1 AND
	BG_FormBgDatas.cCaliberKey2 = BG_MKV_BudgetQuery.cCaliberKey2 AND
	BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode2 AND
	BG_FormBgDatas.cCaliberKey3 = BG_MKV_BudgetQuery.cCaliberKey3 AND
	BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode3
WHERE BG_MKV_BudgetQuery.cFormCode in (" + strFormList + ") and BG_FormBgDatas.cCaliberCode1 LIKE @organCode + '%' and BG_FormBgDatas.cVersionCode = @versionCode)";

			// The delete, head save, calculation flag and cell save run in one transaction; any
			// false result or exception rolls all of them back.
			try
			{
				Transaction.Open();
				Transaction.Begin();
				cmd = Transaction.NewCommand();

				#region 删除需要保存的表数据
				// Old cells are deleted only when a form list is given and the form type is Normal
				// or Aim; other types go on to SaveExecBudgetData without deleting anything first.
				if(strFormList.Length > 0 && 
					(formType == FormType.Normal ||
					formType == FormType.Aim))
				{					
					// The deletion removes every cell of the listed forms (found through
					// BG_MKV_BudgetQueryEx by item, target and caliber pairs 2 and 3) whose first
					// caliber code starts with organCode in the version of the first header row,
					// so headData must hold at least one state row here.
					cmd.Parameters.Clear();
					//删除BG_FormBgDatas数据
					cmd.CommandText = calText.Replace("<>", "BG_FormBGDatas");
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.AddWithValue("@versionCode",headData.BG_State.Rows[0]["cVersionCode"].ToString());
					cmd.Parameters.AddWithValue("@organCode",organCode);
					cmd.ExecuteNonQuery();			

					//删除BG_FormBgTextDatas数据
					cmd.CommandText = calText.Replace("<>", "BG_FormBGTextDatas");
					cmd.ExecuteNonQuery();				
				}
				#endregion

				// Parameters are cleared so the command carries no stray values into the calls
				// that follow.
				cmd.Parameters.Clear();
				// MakingAccess runs on this same Transaction, so its saves join the transaction
				// begun above and are committed or rolled back with it.
				using (MakingAccess objSave = new MakingAccess(this.GetLoginData(), Transaction))
				{
					if(headData != null)
					{
						// A failed head save rolls back, including the deletions, and reports
						// false without an exception.
						if(!objSave.SaveFormHeadData(headData))
						{
							Transaction.RollBack();
							return false;
						}
						// The need-calculation flag is set for the version and first caliber code
						// of the first numeric row only, and only when headData is supplied and
						// there are numeric rows.
						if (bgData.Tables[0].Rows.Count > 0)
							new CalcFlagAccess(this.GetLoginData(), Transaction).SetNeedCalcFlag(bgData.Tables[0].Rows[0]["cVersionCode"].ToString(), bgData.Tables[0].Rows[0]["cCaliberCode1"].ToString());
					}
				
					if(formType == FormType.Normal||
						formType == FormType.Aim)
					{
						#region 保存预算数据
						// Tables are renamed to their database names before SaveBudgetData runs.
						bgData.BG_FormBGDatas.TableName = "BG_FormBGDatas";
						bgDataText.BG_FormBGDatas.TableName = "BG_FormBGTextDatas";
						if(!objSave.SaveBudgetData(bgData, bgDataText))
						{
							Transaction.RollBack();
							return false;
						}
						#endregion
					}
					else
					{
						// Form types other than Normal and Aim are saved through
						// SaveExecBudgetData instead.
						if(!objSave.SaveExecBudgetData(bgData, bgDataText))
						{
							Transaction.RollBack();
							return false;
						}
					}
				}

				Transaction.Commit();
				return true;					
			}
			catch(Exception objException)
			{
				Transaction.RollBack();
				// A message naming the BG_Version_BG_FormData constraint becomes Making.5009; any
				// other error is rethrown after the rollback.
				if (objException.Message.IndexOf("BG_Version_BG_FormData") > 0)
				{
					throw new AppException("Making.5009");
				}
				else
				{
					throw objException;
				}
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 多组数据导入
		/// </summary>
		/// <param name="bgData">预算数据集</param>
		/// <param name="bgDataText">预算文本表数据集</param>
		/// <returns>预算数据集</returns>
		public bool GroupGoalDataImport(BudgetData bgData, 
			BudgetDataText bgDataText)
		{            
			da = new SqlDataAdapter();
            MakingSql objMaking = new MakingSql();
            string versionCode = "";

            // The version is taken from the first numeric row, or from the first text row when
            // there are no numeric rows; with neither, the method returns true without touching
            // the database.
            if (bgData.BG_FormBGDatas.Rows.Count > 0)
                versionCode = bgData.BG_FormBGDatas.Rows[0]["cVersionCode"].ToString();
            else
            {
                if (bgDataText.BG_FormBGDatas.Rows.Count > 0)
                {
                    versionCode = bgDataText.BG_FormBGDatas.Rows[0]["cVersionCode"].ToString();
                }
                else
                    return true;
            }
			try
			{
				Transaction.Open();
				Transaction.Begin();
                cmd = Transaction.NewCommand();

                #region 删除需要保存的表数据
                // DelGroupDataSql clears the existing goal group data of the version, with @type
                // set to FormType.Aim, before the new rows are inserted.
                cmd.CommandText = objMaking.DelGroupDataSql();
                cmd.Parameters.AddWithValue("@type", (int)FormType.Aim);
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.ExecuteNonQuery();
                #endregion

                cmd.Parameters.Clear();
				// isnull turns missing period values into 0, so every inserted numeric row has 12
				// non-null periods; DEFAULT fills the first column.
				cmd.CommandText = "INSERT BG_GroupFormBGDatas\r\n" +
					"VALUES (DEFAULT, @formCode, @itemCode, @targetCode, @periodType, @caliberKey1, @caliberCode1, @caliberKey2, \r\n" +
                    "	@caliberCode2, @caliberKey3, @caliberCode3, @versionCode, @rowID, @dynamic, isnull(@period1,0), isnull(@period2,0), \r\n" +
                    "	isnull(@period3,0), isnull(@period4,0), isnull(@period5,0), isnull(@period6,0), isnull(@period7,0), isnull(@period8,0), isnull(@period9,0), \r\n" +
                    "	isnull(@period10,0), isnull(@period11,0), isnull(@period12,0))";
                // MakingAccess.AddCmdParam binds the named parameters to the row columns for
                // numeric Aim rows.
                MakingAccess.AddCmdParam(cmd, BudgetDataType.Number, FormType.Aim);

				// The rename, the adapter's InsertCommand and the Update insert every Added
				// numeric row.
				bgData.BG_FormBGDatas.TableName = "BG_GroupFormBGDatas";
				da.InsertCommand = cmd;
				da.Update(bgData.Tables[0]);

                cmd.Parameters.Clear();
				// Text rows use '' instead of 0 for missing periods; the adapter still holds cmd
				// as its InsertCommand, so the new text and parameters take effect in the next
				// Update.
				cmd.CommandText = "INSERT BG_GroupFormBGTextDatas\r\n" +
					"VALUES (DEFAULT, @formCode, @itemCode, @targetCode, @periodType, @caliberKey1, @caliberCode1, @caliberKey2, \r\n" +
                    "	@caliberCode2, @caliberKey3, @caliberCode3, @versionCode, @rowID, @dynamic, isnull(@period1,''), isnull(@period2,''), \r\n" +
                    "	isnull(@period3,''), isnull(@period4,''), isnull(@period5,''), isnull(@period6,''), isnull(@period7,''), isnull(@period8,''), isnull(@period9,''), \r\n" +
                    "	isnull(@period10,''), isnull(@period11,''), isnull(@period12,''))";
                
                MakingAccess.AddCmdParam(cmd, BudgetDataType.Text, FormType.Aim);

				bgDataText.BG_FormBGDatas.TableName = "BG_GroupFormBGTextDatas";
				da.Update(bgDataText.Tables[0]);

				Transaction.Commit();
				return true;					
			}
			catch(Exception objException)
			{
				Transaction.RollBack();
                // Constraint names in the error text are mapped: version foreign keys give
                // Making.5009, item foreign keys give Group.002 and the unique indexes give
                // Group.003; anything else is rethrown after the rollback.
                if (objException.Message.IndexOf("BG_GroupFormBGDatas_BG_Version") > 0 
                    || objException.Message.IndexOf("BG_GroupFormBGTextDatas_BG_Version") > 0)
                {
                    throw new AppException("Making.5009");
                }
                else if (objException.Message.IndexOf("BG_GroupFormBGDatas_BG_Item") > 0 ||
                    (objException.Message.IndexOf("BG_GroupFormBGTextDatas_BG_Item") > 0))
                {
                    throw new AppException("Group.002");
                }
                else if (objException.Message.IndexOf("IX_BG_GroupFormBGDatas") > 0 ||
                    (objException.Message.IndexOf("IX_BG_GroupFormBGTextDatas") > 0))
                {
                    throw new AppException("Group.003");
                }
                else
                {
                    throw objException;
                }
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 多组数据导入
		/// </summary>
		/// <param name="bgData">预算数据集</param>
		/// <param name="bgDataText">预算文本表数据集</param>
		/// <returns>预算数据集</returns>
		public bool GroupBudgetDataImport(BudgetData bgData, 
			BudgetDataText bgDataText)
		{
			// Same flow as GroupGoalDataImport, for normal forms: the version comes from the first
			// numeric or text row, and empty input returns true at once.
			da = new SqlDataAdapter();
            MakingSql objMaking = new MakingSql();
            string versionCode = "";

            if (bgData.BG_FormBGDatas.Rows.Count > 0) versionCode = bgData.BG_FormBGDatas.Rows[0]["cVersionCode"].ToString();
            else
            {
                if (bgDataText.BG_FormBGDatas.Rows.Count > 0)
                {
                    versionCode = bgDataText.BG_FormBGDatas.Rows[0]["cVersionCode"].ToString();
                }
                else
                    return true;
            }
			try
			{
				Transaction.Open();
				Transaction.Begin();
                cmd = Transaction.NewCommand();

                #region 删除需要保存的表数据
                cmd.CommandText = objMaking.DelGroupDataSql();
                // @type is FormType.Normal here, so only normal group data of the version is
                // deleted before the inserts.
                cmd.Parameters.AddWithValue("@type", Convert.ToInt16(FormType.Normal));
                cmd.Parameters.AddWithValue("@versionCode", versionCode);
                cmd.ExecuteNonQuery();
                #endregion

                cmd.Parameters.Clear();
                cmd.CommandText = "INSERT BG_GroupFormBGDatas\r\n" +
                    "VALUES (DEFAULT, @formCode, @itemCode, @targetCode, @periodType, @caliberKey1, @caliberCode1, @caliberKey2, \r\n" +
                    "	@caliberCode2, @caliberKey3, @caliberCode3, @versionCode, @rowID, @dynamic, isnull(@period1,0), isnull(@period2,0), \r\n" +
                    "	isnull(@period3,0), isnull(@period4,0), isnull(@period5,0), isnull(@period6,0), isnull(@period7,0), isnull(@period8,0), isnull(@period9,0), \r\n" +
                    "	isnull(@period10,0), isnull(@period11,0), isnull(@period12,0))";

                // Parameters are bound for numeric Normal rows; the insert text matches the goal
                // import.
                MakingAccess.AddCmdParam(cmd, BudgetDataType.Number, FormType.Normal);

                bgData.BG_FormBGDatas.TableName = "BG_GroupFormBGDatas";
                da.InsertCommand = cmd;
                da.Update(bgData.Tables[0]);

                cmd.Parameters.Clear();
                cmd.CommandText = "INSERT BG_GroupFormBGTextDatas\r\n" +
                    "VALUES (DEFAULT, @formCode, @itemCode, @targetCode, @periodType, @caliberKey1, @caliberCode1, @caliberKey2, \r\n" +
                    "	@caliberCode2, @caliberKey3, @caliberCode3, @versionCode, @rowID, @dynamic, isnull(@period1,''), isnull(@period2,''), \r\n" +
                    "	isnull(@period3,''), isnull(@period4,''), isnull(@period5,''), isnull(@period6,''), isnull(@period7,''), isnull(@period8,''), isnull(@period9,''), \r\n" +
                    "	isnull(@period10,''), isnull(@period11,''), isnull(@period12,''))";

				// Text rows reuse the same adapter and command with the text insert and its
				// parameters.
				MakingAccess.AddCmdParam(cmd, BudgetDataType.Text, FormType.Normal);

				bgDataText.BG_FormBGDatas.TableName = "BG_GroupFormBGTextDatas";
				da.Update(bgDataText.Tables[0]);

				Transaction.Commit();
				return true;					
			}
            catch (Exception objException)
			{
				Transaction.RollBack();
                // The same constraint-to-code mapping as the goal import, applied after the
                // rollback.
                if (objException.Message.IndexOf("BG_GroupFormBGDatas_BG_Version") > 0
                    || objException.Message.IndexOf("BG_GroupFormBGTextDatas_BG_Version") > 0)
                {
                    throw new AppException("Making.5009");
                }
                else if (objException.Message.IndexOf("BG_GroupFormBGDatas_BG_Item") > 0 ||
                    (objException.Message.IndexOf("BG_GroupFormBGTextDatas_BG_Item") > 0))
                {
                    throw new AppException("Group.002");
                }
                else if (objException.Message.IndexOf("IX_BG_GroupFormBGDatas") > 0 ||
                    (objException.Message.IndexOf("IX_BG_GroupFormBGTextDatas") > 0))
                {
                    throw new AppException("Group.003");
                }
                else
                {
                    throw objException;
                }
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 预算分析查询
		/// </summary>
		/// <param name="versionCode">方案代码</param>
		/// <param name="startMonth">起始月份</param>
		/// <param name="endMonth">终止月份</param>
		/// <param name="form">表单信息</param>
		/// <returns>预算分析</returns>
		public BudgetDataCell AnalyQuery(string versionCode,
			int startMonth, int endMonth,
			Budget.BO.Form form)
		{
			BudgetDataCell objRet = new BudgetDataCell();
			MakingSql objMakingSql = new MakingSql();
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				da = new SqlDataAdapter();
				
				// The numeric analysis query for the form's type and month range comes from
				// MakingSql; an empty organ code and no extra join table are passed.
				cmd.CommandText = objMakingSql.AnalyQuerySql(
					"BG_FormBGDatas",
					"",
					startMonth,
					endMonth,
					form.Type,
					BudgetDataType.Number);

				cmd.CommandTimeout = 1200;

				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				// An empty @organCode is bound; how it filters is decided by the SQL that
				// MakingSql builds.
				cmd.Parameters.AddWithValue("@organCode","");
				cmd.Parameters.AddWithValue("@formCode",form.Code);

				da.SelectCommand = cmd;
				da.Fill(objRet.Tables[0]);

				cmd.CommandText = objMakingSql.AnalyQuerySql(
					"BG_FormBGTextDatas",
					"",
					startMonth,
					endMonth,
					form.Type,
					BudgetDataType.Text);

				// The text query is filled into the same table, so the result holds numeric rows
				// followed by text rows.
				da.Fill(objRet.Tables[0]);
				return objRet;
			}
			catch(Exception objException)
			{
				this.ShareString = objException.Message;
				throw objException;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 获取预算分析汇总的表格数据
		/// </summary>
		/// <returns>查询结果</returns>
		public DataSet GetAnalySumData()
		{
			DataSet dsAnaly = new DataSet();
			try
			{
				Transaction.Open();

				da = new SqlDataAdapter();
				cmd = Transaction.NewCommand();
				da.SelectCommand = cmd;
                // Returns only summary rows of BG_MKV_AnalyQuery: those with iPeriod 0 or below,
                // or with '『SUM』' as item or any caliber code; DISTINCT removes duplicate rows.
                cmd.CommandText = "SELECT DISTINCT * FROM\r\n" +
                    "BG_MKV_AnalyQuery\r\n" +
                    "WHERE iPeriod<=0 OR cItemCode = '『SUM』' OR cCaliberCode1 = '『SUM』' OR cCaliberCode2 = '『SUM』' OR cCaliberCode3 = '『SUM』'";
				da.Fill(dsAnaly);

				return dsAnaly;			
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 填充预算数据
		/// </summary>
		/// <param name="bo">检查对象</param>
		/// <param name="versionCode">预算方案</param>
		/// <returns>无</returns>
		public void FillRegulateData(Regulatebills bo, string versionCode)
		{
			MakingSql objMaking = new MakingSql();
			da = new SqlDataAdapter();
			DataSet ds = new DataSet();

			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

				// Finds the stored cell matching the regulate bill's item, target and three
				// caliber key/code pairs in the version; no match leaves the bill unchanged.
				cmd.CommandText = objMaking.GetBudgetDataSqlByConstitute();
				cmd.Parameters.AddWithValue("@itemCode",bo.ItemCode);
				cmd.Parameters.AddWithValue("@targetCode",bo.TargetCode);
				cmd.Parameters.AddWithValue("@caliberKey1",bo.CaliberKey1);
				cmd.Parameters.AddWithValue("@caliberKey2",bo.CaliberKey2);
				cmd.Parameters.AddWithValue("@caliberKey3",bo.CaliberKey3);
				cmd.Parameters.AddWithValue("@caliberCode1",bo.CaliberCode1);
				cmd.Parameters.AddWithValue("@caliberCode2",bo.CaliberCode2);
				cmd.Parameters.AddWithValue("@caliberCode3",bo.CaliberCode3);
				cmd.Parameters.AddWithValue("@versionCode",versionCode);

				da.SelectCommand = cmd;
				da.Fill(ds);
				if(ds.Tables[0].Rows.Count == 0) return;
				// A target code whose fourth character is '7' is read as a string into SOldValue;
				// any other code is converted to decimal into DOldValue. The target code needs at
				// least four characters, or Substring throws.
				if(bo.TargetCode.Substring(3,1) == "7")
				{
					// For PeriodType 1 the period is mapped to the first of three monthly columns:
					// period 2 reads fPeriod4 (2×3−2) and period 4 reads fPeriod10; otherwise
					// fPeriodN is read directly.
					if(bo.PeriodType == 1)
						bo.SOldValue = ds.Tables[0].Rows[0]["fPeriod" + Convert.ToString((bo.Period * 3) - 2)].ToString();
					else
						bo.SOldValue = ds.Tables[0].Rows[0]["fPeriod" + bo.Period.ToString()].ToString();
				}
				else
				{
					// Same period-to-column mapping for numeric cells, converted with
					// DataTypeConvert.ConvertToDecimal.
					if(bo.PeriodType == 1)
						bo.DOldValue = DataTypeConvert.ConvertToDecimal(ds.Tables[0].Rows[0]["fPeriod" + 
							Convert.ToString((bo.Period * 3) - 2)]);
					else
						bo.DOldValue = DataTypeConvert.ConvertToDecimal(ds.Tables[0].Rows[0]["fPeriod" + bo.Period.ToString()]);
				}
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 查询辅助数据
		/// </summary>
		/// <param name="condition">条件</param>
		/// <param name="bgData">行输入条件集</param>
		/// <returns>预算数据集</returns>
		public BudgetDataCell FillBudgetData(CustomQueryFormContent condition,
			BudgetDataCell bgData)
		{
			MakingSql objMakingSql = new MakingSql();
			da = new SqlDataAdapter();
			BudgetDataCell objRet = new BudgetDataCell();

			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

				#region 带入行数据
				// A '#' name makes a SQL Server local temporary table that only this connection
				// can see, and the GUID keeps concurrent calls from colliding; the inserts and
				// both queries below use it before Transaction.Close.
				string strUID = System.Guid.NewGuid().ToString();
				strUID = "#" + strUID;
				string createSql = "create table [" + strUID + "] (\n" +
					"[cFormCode] nvarchar(10) null,\n" +
					"[iRowPos] int null,\n" +
					"[iColPos] int null,\n" +
					"[cItemCode] nvarchar(20) null,\n" +
					"[cTargetCode] nchar(8) null,\n" +
					"[iPeriod] smallint null,\n" +
					"[cCaliberKey1] nvarchar(20) null,\n" +
					"[cCaliberCode1] nvarchar(90) null,\n" +
					"[cCaliberKey2] nvarchar(20) null,\n" +
					"[cCaliberCode2] nvarchar(90) null,\n" +
					"[cCaliberKey3] nvarchar(20) null,\n" +
					"[cCaliberCode3] nvarchar(90) null,\n" +
					"[iPeriodType] smallint null,\n" +
					"[bInput] bit null)\n";
				cmd.CommandText = createSql;
				cmd.ExecuteNonQuery();

				// One temp row per input cell, with row and column positions left null and bInput
				// set to 0.
				string insertSql = "INSERT [" + strUID + "]\n" +
					"VALUES (@formCode, null,null,@itemCode, @targetCode, @period, @caliberKey1, @caliberCode1, @caliberKey2, \n" +
					"	@caliberCode2, @caliberKey3, @caliberCode3, @periodType, 0)";
				cmd.CommandText = insertSql;

				da.InsertCommand = cmd;

				// The input table is renamed "Table" before the adapter inserts each Added row
				// through the parameters bound by AddCmdParam.
				bgData.Tables[0].TableName = "Table";
				cmd.Parameters.Clear();
				AddCmdParam(cmd);
				da.Update(bgData.Tables[0]);
				#endregion

				// The text analysis query is built with the temp table as its join source over
				// periods 1 to 12 for a custom query.
				cmd.CommandText = objMakingSql.AnalyQuerySql(
					"BG_FormBGTextDatas",
					"[" + strUID + "]",
					1,
					12,FormType.CustomQuery,
					BudgetDataType.Text);

				// The bDynamic column is stripped from the generated SQL, so the result does not
				// include it.
				cmd.CommandText = cmd.CommandText.Replace(", BG_MKV_BudgetQuery.bDynamic", " ");
				cmd.Parameters.Clear();
				cmd.CommandTimeout = 1200;
				cmd.Parameters.AddWithValue("@versionCode",condition.VersionCode);
				// The form code comes from the first input row, so bgData must contain at least
				// one row.
				cmd.Parameters.AddWithValue("@formCode",bgData.Tables[0].Rows[0]["cFormCode"].ToString());
				cmd.Parameters.AddWithValue("@organCode","");

				da.SelectCommand = cmd;
				da.Fill(objRet.Tables[0]);

				cmd.CommandText = objMakingSql.AnalyQuerySql(
					"BG_FormBGDatas",
					"[" + strUID + "]",
					1,
					12, FormType.CustomQuery,
					BudgetDataType.Number);

				cmd.CommandText = cmd.CommandText.Replace(", BG_MKV_BudgetQuery.bDynamic", " ");

				// The numeric query runs after the text one into the same result table.
				da.Fill(objRet.Tables[0]);

				// With a condition expression, rows are filtered in memory with DataTable.Select
				// and copied into a fresh BudgetDataCell; without one, every row is returned.
				if(condition.ConditionExpressionSql.Length > 0)
				{
					// Adds the decimal fPeriodNumber column first, so the expression can compare
					// period values as numbers.
					this.DealConditionExpression(objRet.Tables[0]);

					DataRow[] dr = objRet.Tables[0].Select(condition.ConditionExpressionSql);
					BudgetDataCell objTmp = new BudgetDataCell();
					for(int i = 0 ; i < dr.Length ; i++)
					{
						objTmp.Tables[0].ImportRow(dr[i]);
					}
					return objTmp;
				}
				return objRet;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 获得预算组合数据
		/// </summary>
		/// <param name="versionCode">预算方案</param>
		/// <param name="formCode">预算表代码</param>
		/// <param name="organCode">责任单位</param>
		/// <param name="bInput">是否取数据输入表坐标</param>
		/// <returns>分析表的表组合</returns>
		public BudgetDataCell GetCoordinateConstitute(string versionCode, string formCode,
			string organCode, bool bInput)
		{
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				// The procedure returns the cell combinations of the form for the organ and
				// version; @input chooses whether input-table coordinates are taken.
				cmd.CommandText = "[BG_GetCoordinateConstitute]";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				cmd.Parameters.AddWithValue("@formCode",formCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);
				cmd.Parameters.AddWithValue("@input",bInput);

				BudgetDataCell objData = new BudgetDataCell();
				da = new SqlDataAdapter();
				da.SelectCommand = cmd;
				da.Fill(objData.Tables[0]);
				return objData;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 清除动态浪费数据
		/// </summary>
		/// <param name="versionCode">预算方案</param>
		/// <param name="formCode">预算表</param>
		/// <param name="organCode">责任单位</param>
		/// <param name="dataType">数据类型</param>
		/// <returns>无</returns>
		public void ClearDynamicWasteData(string versionCode, string formCode,
			string organCode, BudgetDataType dataType)
		{
			MakingSql objMaking = new MakingSql();
			try
			{
				Transaction.Open();
				// This overload requests the long timeout enum when creating the command, because
				// the cleanup SQL may touch many rows.
				cmd = Transaction.NewCommand(SqlCommandTimeOut.NeedOneHour);
				cmd.CommandText = objMaking.ClearDynamicWasteDataSql(dataType);
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				cmd.Parameters.AddWithValue("@formCode",formCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);
				cmd.ExecuteNonQuery();
			}
			finally
			{				
				Transaction.Close();
			}
		}
		
		/// <summary>
		/// 清除动态浪费数据
		/// </summary>
		/// <param name="versionCode">预算方案</param>
		/// <param name="formCode">预算表</param>
		/// <param name="organCode">责任单位</param>
		/// <param name="dataType">数据类型</param>
		/// <param name="tableName">表名</param>
		/// <param name="ListTableName">列表表头</param>
		/// <returns>无</returns>
		public void ClearDynamicWasteData(string versionCode, string formCode,
			string organCode, BudgetDataType dataType,
			string tableName, string ListTableName)
		{
			MakingSql objMaking = new MakingSql();
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				// MakingSql builds the cleanup for the named data and list tables instead of the
				// defaults used by the other overload.
				cmd.CommandText = objMaking.ClearDynamicWasteDataSql(dataType, tableName, ListTableName);
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				cmd.Parameters.AddWithValue("@formCode",formCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);
				cmd.ExecuteNonQuery();
			}
			finally
			{				
				Transaction.Close();
			}
		}		

		/// <summary>
		/// 获取预算数据
		/// </summary>		
		/// <returns>预算构件级数据集</returns>
		public BudgetData GetBudgetData(string strCmd)
		{
			Transaction.Open();
			try
			{
				SqlCommand objCmd = Transaction.NewCommand();
				// The given text runs as is on a command from the shared transaction; the local
				// adapter fills a new BudgetData under the table name BG_FormBGDatas.
				objCmd.CommandText = strCmd ; 
                SqlDataAdapter da = new SqlDataAdapter(objCmd);
				BudgetData dsBG_DATA = new BudgetData();
				da.Fill(dsBG_DATA,"BG_FormBGDatas");
				return dsBG_DATA;
			}
			catch(Exception objException)
			{
				throw objException;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 删除责任单位明细
		/// </summary>
		/// <param name="formCode">预算表代码</param>
		/// <param name="organCode">责任单位代码</param>
		/// <returns>成功标志</returns>
		public bool DelOrganData(string formCode, string organCode)
		{
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
                // The delete built by FormOrganDelDataSql runs inside Begin/Commit and is rolled
                // back on any error.
                Transaction.Begin();

				MakingSql objMakingSql = new MakingSql();

				cmd.CommandText = objMakingSql.FormOrganDelDataSql();
				cmd.Parameters.AddWithValue("@formCode",formCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);
				cmd.ExecuteNonQuery();
                Transaction.Commit();
			    return true;
            }
			catch (Exception objEx)
			{
                Transaction.RollBack();
				// An error message that begins with "alreadysubmit" is replaced by the localized
				// Making.5029 text; any other message is kept as is, and false is returned.
				if(objEx.Message.IndexOf("alreadysubmit") == 0)
					this.ShareString = BudgetResMgr.GetResString("Making.5029");
				else
					this.ShareString = objEx.Message;
				return false;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 预算微调数据下载
		/// </summary>
		/// <param name="dataType">预算数据类型</param>
		/// <param name="strItemTargetGroupSql">选中行的预算科目和指标科目之间以[<]分隔的字符串组，用逗号隔开</param>
		/// <returns>预算构件级数据集</returns>
		public DataSet GetFormAdjustData(BudgetDataType dataType, 
			string strItemTargetGroupSql)
		{
			BudgetData bgData = new BudgetData();
			BudgetDataText bgDataText = new BudgetDataText();
			da = new SqlDataAdapter();
			// Rows are matched on the item code, '<' and the last three characters of the target
			// code; for item A01 and target 12345678 the key is A01<678, so the list must hold
			// quoted literals such as 'A01<678'.
			string selectSql = "SELECT * FROM BG_FormBgDatas WHERE cItemCode + '<' + RIGHT(cTargetCode,3) in (" + strItemTargetGroupSql + ")";
			if (dataType == BudgetDataType.Text)
				selectSql = "SELECT * FROM BG_FormBgTextDatas WHERE cItemCode + '<' + RIGHT(cTargetCode,3) in (" + strItemTargetGroupSql + ")";

			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

				cmd.CommandText = selectSql;
				cmd.Parameters.Clear();
				cmd.CommandType = CommandType.Text;
				da.SelectCommand = cmd;

				// Text selects fill and return a BudgetDataText; every other data type returns
				// numeric rows in a BudgetData.
				if(dataType == BudgetDataType.Text)
				{
					da.Fill(bgDataText.BG_FormBGDatas);
					return bgDataText;
				}
				
				da.Fill(bgData.BG_FormBGDatas);
				return bgData;
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 保存执行状态
		/// </summary>
		/// <param name="versionCode">预算方案</param>
		/// <param name="formCode">表单代码</param>
		/// <param name="organCode">责任单位代码</param>
		/// <param name="type">状态代码</param>
		/// <param name="name">状态人员</param>
		/// <returns>无</returns>
		public void SetFormListPerson(string versionCode, string formCode, 
			string organCode, int type, string name)
		{
			string sql = "",state = "";
			// Type 1 sets the organizer and state 1, 2 the submitter and state 2, 3 the auditor
			// and state 3; any other value sets state 4 and records no name.
			if(type == 1)
				state = "cOrganizer = @name,iState = 1";
			else if(type == 2)
				state = "cSubmit = @name,iState = 2";
			else if(type == 3)
				state = "cAuditor = @name,iState = 3";
			else
				state = "iState=4";
			// When the form's bMakingDutyOrganSame is 0 the update targets the row with an empty
			// organ code instead of organCode; if the form is missing, @same is NULL and organCode
			// is kept. The audit opinion is always cleared.
			sql = "declare @same SMALLINT\r\n" +
				"set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode) \r\n" +
				"if @same = 0 \r\n" +
				"	set @organCode = ''\r\n" +
				"update BG_FormData set cAuditOpinion = null," +
				state + " WHERE (cVersionCode = @versionCode) AND (cFormCode = @formCode) AND (cOrganCode = @organCode)";
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				cmd.CommandText = sql;
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				cmd.Parameters.AddWithValue("@formCode",formCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);
				cmd.Parameters.AddWithValue("@name",name);
				cmd.ExecuteNonQuery();
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 保存状态
		/// </summary>
		/// <param name="versionCode">预算方案</param>
		/// <param name="formCode">表单代码</param>
		/// <param name="organCode">责任单位代码</param>
		/// <param name="cAuditOpinion">审批意见</param>
		/// <param name="type">状态代码</param>
		/// <param name="name">状态人员</param>
		/// <returns>无</returns>
		public void SetMakingPerson(string versionCode, string formCode, 
			string organCode, string cAuditOpinion, FormStatusEnum type, string name)
		{
			string sql = "",state = "";
			// Organizer, submit and audit states record the name and set states 1 to 3; strExecute
			// sets state 4 only.
			if(type == FormStatusEnum.strOrganizer)
				state = "cOrganizer = @name,iState = 1";
			else if(type == FormStatusEnum.strSubmit)
				state = "cSubmit = @name,iState = 2";
			else if(type == FormStatusEnum.strAudit)
				state = "cAuditor = @name,iState = 3";
			else 
			{
				// Any other status leaves state empty and clears the opinion, so only
				// cAuditOpinion is set, to NULL.
				if(type == FormStatusEnum.strExecute)
					state = "iState = 4";
				else
					cAuditOpinion = "";
			}
			// A comma is added only when there is a state clause, so the SET list stays valid when
			// only the opinion changes.
			sql = "declare @same SMALLINT\r\n" +
				"set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode) \r\n" +
				"if @same = 0 \r\n" +
				"	set @organCode = ''\r\n" +
				"update BG_FormData set cAuditOpinion = @cAuditOpinion" + (state == "" ? "" : ",") +
				state + " WHERE (cVersionCode = @versionCode) AND (cFormCode = @formCode) AND (cOrganCode = @organCode)";
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				cmd.CommandText = sql;
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				cmd.Parameters.AddWithValue("@formCode",formCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);
				cmd.Parameters.AddWithValue("@name",name);
				// An empty or null opinion is stored as NULL rather than an empty string.
				if(cAuditOpinion == null || cAuditOpinion == "")
					cmd.Parameters.AddWithValue("@cAuditOpinion",System.DBNull.Value);
				else
					cmd.Parameters.AddWithValue("@cAuditOpinion",cAuditOpinion);
				cmd.ExecuteNonQuery();
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 判断表单是否是全动态行表
		/// </summary>
		/// <param name="formCode">表单代码</param>
		/// <returns>是否是全动态行表</returns>
		public bool IsAllDynamicRowForm(string formCode)
		{
			// A form that does not exist or is not dynamic gives false without a query.
			FormAccess objAccess = new FormAccess(GetLoginData(), Transaction);
			Budget.BO.Form objForm = objAccess.GetForm(formCode);
			if(objForm != null)
			{
				if(objForm.IsDynamic)
				{
					try
					{
						Transaction.Open();
						cmd = Transaction.NewCommand();
						// A dynamic form counts as all-dynamic only when the budget query view has
						// no rows for it.
						cmd.CommandText = "select count(*) from BG_MKV_BudgetQuery where cformcode = @formCode";
						cmd.Parameters.AddWithValue("@formCode",formCode);
						if(Convert.ToInt32(cmd.ExecuteScalar()) == 0)
							return true;
						else
							return false;
					}
					finally
					{				
						Transaction.Close();
					}
				}
				else
					return false;
			}
			else
				return false;
		}

		/// <summary>
		/// 预算责任单位取消状态
		/// </summary>
		/// <param name="versionCode">预算方案代码</param>
		/// <param name="formCode">预算表代码</param>
		/// <param name="organCode">预算责任单位代码</param>
		/// <param name="type">取消状态代码</param>
		/// <returns></returns>
		public void SetCancelFormListPerson(string versionCode, string formCode,
			string organCode, int type)
		{
			string sql = "",state = "";
			// Each cancel steps back one state and clears the matching name: 1 clears the
			// organizer (state 0), 2 the submitter (state 1), any other value the auditor (state
			// 2).
			if(type == 1)
				state = "cOrganizer = null,iState = 0";
			else if(type == 2)
				state = "cSubmit = null,iState = 1";
			else
				state = "cAuditor = null,iState = 2";
			// Same organ-code rule as SetFormListPerson: forms with bMakingDutyOrganSame = 0 are
			// addressed through an empty organ code.
			sql = "declare @same SMALLINT\r\n" +
				"set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode) \r\n" +
				"if @same = 0 \r\n" +
				"	set @organCode = ''\r\n" +
				"update BG_FormData set cAuditOpinion = null," +
				state + " WHERE (cVersionCode = @versionCode) AND (cFormCode = @formCode) AND (cOrganCode = @organCode)";
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				cmd.CommandText = sql;
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				cmd.Parameters.AddWithValue("@formCode",formCode);
				cmd.Parameters.AddWithValue("@organCode",organCode);
				cmd.ExecuteNonQuery();
			}
			finally
			{				
				Transaction.Close();
			}
		}

		/// <summary>
		/// 微调表数据上传
		/// </summary>
		/// <param name="bDelAll">是否删除所有的预算数据</param>
		/// <param name="bOnlyDelBgAll">是否只删除预算数据</param>
		/// <param name="bDelExecAll">是否删除执行进度表</param>
		/// <param name="strItemTargetGroupSql">选中行的预算科目和指标科目之间以[<]分隔的字符串组，用逗号隔开</param>
		public void SetFormAdjustData(bool bDelAll, 
			bool bOnlyDelBgAll, bool bDelExecAll, string strItemTargetGroupSql)
		{
			string sql = "";
			MakingSql objMaking = new MakingSql();
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();

				//各个表
				sql = "DELETE FROM BG_FormBgDatas WHERE cItemCode + '<' + RIGHT(cTargetCode,3) in (" + strItemTargetGroupSql + ")\r\n" +
					"DELETE FROM BG_FormBgTextDatas WHERE cItemCode + '<' + RIGHT(cTargetCode,3) in (" + strItemTargetGroupSql + ")\r\n";
				// Unless bOnlyDelBgAll is set, the matching fact (execution) rows of both kinds
				// are deleted too.
				if(!bOnlyDelBgAll)
				{
					sql += "DELETE FROM BG_FormFactDatas WHERE cItemCode + '<' + RIGHT(cTargetCode,3) in (" + strItemTargetGroupSql + ")\r\n" +
						"DELETE FROM BG_FormFactTextDatas WHERE cItemCode + '<' + RIGHT(cTargetCode,3) in (" + strItemTargetGroupSql + ")";
				}

				cmd.CommandText = sql;
				cmd.Parameters.Clear();
				cmd.ExecuteNonQuery();

				// A second statement from GetClearFormDataSql runs after the deletes, on the same
				// command.
				cmd.CommandText = objMaking.GetClearFormDataSql();
				cmd.CommandType = CommandType.Text;
				cmd.ExecuteNonQuery();				
			}
			catch(Exception objException)
			{
				throw objException;
			}
			finally
			{
				Transaction.Close();						
			}
		}

		/// <summary>
		/// 微调表数据上传
		/// </summary>
		/// <param name="oldVersion">旧版本号</param>
		/// <param name="newVersion">新版本号</param>
		/// <returns></returns>
		public void AdjustExecDataForDynamic(string oldVersion, string newVersion)
		{
            // A null or empty old version means there is nothing to adjust, and the method returns
            // without opening the transaction.
            if (oldVersion == null || oldVersion == "")
            {
                return;
            }
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				// The SQL from AdjustExecDataForDynamicSql runs with the old and new version
				// codes.
				cmd.CommandText = new MakingSql().AdjustExecDataForDynamicSql();
                cmd.Parameters.AddWithValue("@oldVersion", oldVersion);
				cmd.Parameters.AddWithValue("@newVersion", newVersion);
				cmd.ExecuteNonQuery();
			}
			finally
			{				
				Transaction.Close();
			}
		}
		#endregion Super Implement

		#region Unexposed methids

		/// <summary>
		/// 汇总预算数据
		/// </summary>
		/// <param name="dt">预算数据表（Antetype结构）</param>
		/// <returns>处理结果</returns>
		private bool SaveGroupBudgetData(DataTable dt)
		{
			// Works on the caller's cmd and transaction, so it must be called after the caller has
			// assigned cmd from Transaction.NewCommand.
			da = new SqlDataAdapter();

			try
			{				
				// The command is switched to the BG_MK_SaveGroupBudgetData procedure with
				// parameters bound by MakingAccess.AddCmdParam for numeric Basic rows.
				cmd.CommandText = "[BG_MK_SaveGroupBudgetData]";
				cmd.CommandType = CommandType.StoredProcedure;
				MakingAccess.AddCmdParam(cmd, BudgetDataType.Number, FormType.Basic);
				dt.TableName = "BG_GroupFormDatas";
				// Using the same procedure as InsertCommand and UpdateCommand sends both Added and
				// Modified rows through it.
				da.InsertCommand =cmd;
				da.UpdateCommand = cmd;
				
				da.Update(dt);							
				return true;
			}
			catch(Exception objException)
			{
				// On failure the message goes to ShareString and false is returned, leaving the
				// rollback to the caller.
				this.ShareString = objException.Message;
				return false;
			}
			finally
			{
				// Parameters are cleared in every case so the caller can reuse cmd for the
				// parameterless procedure that follows.
				cmd.Parameters.Clear();
			}
		}

        /// <summary>
        /// 添加Cmd参数
        /// </summary>
        /// <param name="cmd">Cmd对象</param>
        private void AddCmdParam(SqlCommand cmd)
        {
            // Binds each temp-table insert parameter to its source column by name and size;
            // @period reads iPeriod, and the row and column positions are not bound.
            cmd.Parameters.Add("@itemCode", SqlDbType.NVarChar, 20, "cItemCode");
            cmd.Parameters.Add("@targetCode", SqlDbType.NChar, 8, "cTargetCode");
            cmd.Parameters.Add("@caliberKey1", SqlDbType.NVarChar, 20, "cCaliberKey1");
            cmd.Parameters.Add("@caliberCode1", SqlDbType.NVarChar, 90, "cCaliberCode1");
            cmd.Parameters.Add("@caliberKey2", SqlDbType.NVarChar, 20, "cCaliberKey2");
            cmd.Parameters.Add("@caliberCode2", SqlDbType.NVarChar, 90, "cCaliberCode2");
            cmd.Parameters.Add("@caliberKey3", SqlDbType.NVarChar, 20, "cCaliberKey3");
            cmd.Parameters.Add("@caliberCode3", SqlDbType.NVarChar, 90, "cCaliberCode3");
            cmd.Parameters.Add("@periodType", SqlDbType.SmallInt, 2, "iPeriodType");
            cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 10, "cFormCode");
            cmd.Parameters.Add("@period", SqlDbType.SmallInt, 2, "iPeriod");
        }

		/// <summary>
		/// 处理查询条件表达值为数值的项
		/// </summary>
		/// <param name="dt">需处理的表</param>
		private void DealConditionExpression(DataTable dt)
		{
			// Adds the decimal fPeriodNumber column and fills it from fPeriod for every row whose
			// target code's fourth character is not '7'; other rows keep DBNull. The column can be
			// added only once per table, since a second Add with the same name throws.
			string columnName = "fPeriodNumber";
			dt.Columns.Add(columnName,typeof(decimal));
			for(int i = 0 ; i < dt.Rows.Count ; i++)
			{
				if(dt.Rows[i]["cTargetCode"].ToString().Substring(3,1) != "7")
				{
					dt.Rows[i][columnName] = DataTypeConvert.ConvertToDecimal(dt.Rows[i]["fPeriod"]);
				}
			}
		}
		#endregion Unexposed methids

		#region  IArchiveUsed 成员
		/// <summary>
		/// 判断档案是否被预算表使用
		/// </summary>
		/// <param name="cKey">档案类型key</param>
		/// <param name="cName">档案代码</param>
		/// <returns>如已使用返回True，未使用返回False</returns><remarks>由档案名称取得该档案所在档案类，并查找该档案被预算表的哪些列使用，预算表名用分号隔开，并详细列出使用该档案的预算表及那些列，返回到objErrorMessage，调用者取此值作为错误信息</remarks>
		public bool IsArchiveUsed(string cKey, string cName)
		{		
			// Always returns false, so this class never reports an archive as used through this
			// member.
			return false;
		}

		/// <summary>
		/// 获取错误信息
		/// </summary>
		/// <returns>返回错误信息</returns>
		public string GetErrorMessage()
		{
			// Returns whatever message the last failing method stored in ShareString.
			return this.ShareString;
		}


		#endregion

		#region ICaliberItemUsed 成员

		/// <summary>
		/// 从预算项目库中，用code集合检测是否与档案使用关联
		/// </summary>
		/// <param name="cKey">类型号</param>
		/// <param name="itemCodes">code集合字串</param>
		/// <returns>是否关联上</returns>
		public bool IsArchiveItemsUsed(string cKey, ArrayList itemCodes)
		{
            // Builds a quoted list with single quotes doubled, so A and B'C become 'A','B''C'.
            // itemCodes must not be empty, since Substring(1) on an empty string throws.
            string cInStr = "";
			for(int i = 0; i < itemCodes.Count; i++)
			{
				cInStr += ",'" + itemCodes[ i ].ToString().Replace("'","''") + "'";
			}
			cInStr = cInStr.Substring( 1 );
			// For numeric and for text cells, finds a dynamic row whose key matches one of the
			// three caliber slots with a code in the list, and joins it to input targets (bInput =
			// 1) on item + "'" + target. '''' inside the SQL is a literal single quote, and the
			// union gives at most one row per cell table.
			string sql = 
				"SELECT TOP 1 BG_Form.cFormCode, cFormName, @key, code\r\n" + 
				"FROM BG_MKV_Target INNER JOIN BG_Form ON BG_MKV_Target.cFormCode = BG_Form.cFormCode\r\n" +
				"INNER JOIN (\r\n" +
				"	SELECT TOP 1 cItemCode + '''' + cTargetCode AS ItemTarget, CASE WHEN @key = cCaliberKey1 THEN cCaliberCode1 ELSE CASE WHEN @key = cCaliberKey2 THEN cCaliberCode2 ELSE cCaliberCode3 END END AS code\r\n" +
				"	FROM BG_FormBGDatas \r\n" +
				"	WHERE bDynamic = 1 AND (\r\n" +
				"	cCaliberKey1 = @key AND cCaliberCode1 IN (" + cInStr + ")\r\n"+
				"	OR cCaliberKey2 = @key AND cCaliberCode2 IN (" + cInStr + ")\r\n"+
				"	OR cCaliberKey3 = @key AND cCaliberCode3 IN (" + cInStr + ")\r\n"+
				"	)) A ON (cItemCode + '''' + cTargetCode) = ItemTarget\r\n" +
				"WHERE bInput = 1\r\n"+
				"UNION\r\n"+
				"SELECT TOP 1 BG_Form.cFormCode, cFormName, @key, code\r\n" + 
				"FROM BG_MKV_Target INNER JOIN BG_Form ON BG_MKV_Target.cFormCode = BG_Form.cFormCode\r\n" +
				"INNER JOIN (\r\n" +
				"	SELECT TOP 1 cItemCode + '''' + cTargetCode AS ItemTarget, CASE WHEN @key = cCaliberKey1 THEN cCaliberCode1 ELSE CASE WHEN @key = cCaliberKey2 THEN cCaliberCode2 ELSE cCaliberCode3 END END AS code\r\n" +
				"	FROM BG_FormBGTextDatas \r\n" +
				"	WHERE bDynamic = 1 AND (\r\n" +
				"	cCaliberKey1 = @key AND cCaliberCode1 IN (" + cInStr + ")\r\n"+
				"	OR cCaliberKey2 = @key AND cCaliberCode2 IN (" + cInStr + ")\r\n"+
				"	OR cCaliberKey3 = @key AND cCaliberCode3 IN (" + cInStr + ")\r\n"+
				"	)) A ON (cItemCode + '''' + cTargetCode) = ItemTarget\r\n" +
				"WHERE bInput = 1";			
			da = new SqlDataAdapter();
			try
			{
				Transaction.Open();
				cmd = Transaction.NewCommand();
				cmd.CommandText = sql;
				cmd.Parameters.AddWithValue("@key", cKey);
				da.SelectCommand = cmd;
				DataSet ds = new DataSet();
				da.Fill(ds);
                
				// No row means no listed code is in use.
				if(ds.Tables[0].Rows.Count == 0)return false;
				// The archive name is looked up through a CustomArchiveAccess created with a null
				// transaction instead of this one.
				using (CustomArchiveAccess objAccess = new CustomArchiveAccess(GetLoginData(), null))
				{
					string archiveName = objAccess.GetArchive(cKey).Name;
					for(int i = 0;i < ds.Tables[0].Rows.Count;i ++)
					{
						// A code containing a single quote is reduced with
						// ArchiveItemParse.GetCode before it goes into the message.
						string objCode = ds.Tables[0].Rows[0][3].ToString();
						if(objCode.IndexOf("'") != -1)
							objCode = ArchiveItemParse.GetCode(objCode);
						// The loop returns on its first pass: it stores a message such as
						// Dept<0101>被预算表<Cost>使用！ in ShareString and returns true.
						this.ShareString = archiveName + "<" + 
							objCode + ">被预算表<" + 
							ds.Tables[0].Rows[i][1].ToString() + ">使用！";
						return true;
					}
				}
                
				return false;
			}
			catch(Exception objException)
			{
				// The error message is kept in ShareString before being rethrown.
				this.ShareString = objException.Message;
				throw objException;
			}
			finally
			{
				Transaction.Close();
			}		
		}

		#endregion
    }
}
