/*
 * Reads and writes external adjustment bills. Each bill is a header row in BG_RegulateBill with
 * detail rows in BG_RegulateBills, plus effect rows in BG_RegulateEffect that share its bill code,
 * and reader rows are bound into Regulatebill and Regulatebills objects. Private builders create
 * each SqlCommand from the inherited Transaction and keep it in a field, and the public methods
 * open the transaction, run those commands, bind the results and close it in finally. Writes run
 * in a serializable transaction and use the tStamp column, carried as text, for optimistic
 * concurrency: stamp-guarded statements only touch a row whose current stamp equals the caller's,
 * and the new stamp goes back to the caller.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework.Utility;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Every command comes from Transaction.NewCommand on the wrapper passed to the base
	/// constructor, so the Open, Begin, Commit, RollBack and Close calls made on that same wrapper
	/// govern all of them.
	/// </summary>
	public class RegulatebillAccess : AccessBase
	{
		#region 外部调整状态(iState)
		private const string billType = "1";     //优化和预算方案外部调整
		#endregion

		#region SqlParameter名
		/// <summary>
		/// Parameter names shared by the text SQL and the stored-procedure commands; for
		/// BG_Regulate_InsertBill and BG_Regulate_UpdateBill they must match the procedure's
		/// parameter names, because SqlClient passes stored-procedure parameters by name.
		/// </summary>
		private const string cBillCode_Parm = "@cBillCode";
		private const string dRegulateDate_Parm = "@dRegulateDate";
		private const string cFormCode_Parm = "@cFormCode";
		private const string cVersionCode_Parm = "@cVersionCode";
		private const string cOrganCode_Parm = "@cOrganCode";
		private const string cOrganizer_Parm = "@cOrganizer";
		private const string cSubmit_Parm = "@cSubmit";
		private const string cAuditor_Parm = "@cAuditor";
		private const string cAuditOpinion_Parm = "@cAuditOpinion";
		private const string iType_Parm = "@iType";
		private const string iState_Parm = "@iState";
		private const string cGroupBillCode_Parm = "@cGroupBillCode";
		private const string cUpOrganCode_Parm = "@cUpOrganCode";
		private const string tStamp_Parm = "@tStamp";
		
		private const string cRBId_Parm = "@cRBId";
		private const string cItemCode_Parm = "@cItemCode";
		private const string cTargetCode_Parm = "@cTargetCode";
		private const string cCaliberKey1_Parm = "@cCaliberKey1";
		private const string cCaliberCode1_Parm = "@cCaliberCode1";
		private const string cCaliberKey2_Parm = "@cCaliberKey2";
		private const string cCaliberCode2_Parm = "@cCaliberCode2";
		private const string cCaliberKey3_Parm = "@cCaliberKey3";
		private const string cCaliberCode3_Parm = "@cCaliberCode3";
		private const string iPeriodType_Parm = "@iPeriodType";
		/// <summary>
		/// In the detail insert this parameter is bound to the iPeriod column, and it is added as
		/// SmallInt.
		/// </summary>
		private const string cPeriod_Parm = "@cPeriod";
		private const string fOldValue_Parm = "@fOldValue";
		private const string fNewValue_Parm = "@fNewValue";
		private const string cOldValue_Parm = "@cOldValue";
		private const string cNewValue_Parm = "@cNewValue";
		private const string cReason_Parm = "@cReason";
		private const string iCol_Parm = "@iCol";
		private const string iRow_Parm = "@iRow";
		#endregion

		#region 数据域名
		/// <summary>
		/// Column names the Bind methods read from SqlDataReader rows; each must appear in the
		/// select list of the query being bound, including the tStamp alias that the select lists
		/// build from a CONVERT expression.
		/// </summary>
		private const string cBillCode_Field = "cBillCode";
		private const string dRegulateDate_Field = "dRegulateDate";
		private const string cFormCode_Field = "cFormCode";
		/// <summary>
		/// cFormName, cVersionName and iMoneyUnit only come from the header queries that join
		/// BG_Form and BG_Version, which is why BindRegulatebill reads them only when bindType is
		/// "all".
		/// </summary>
		private const string cFormName_Field = "cFormName";
		private const string cVersionCode_Field = "cVersionCode";
		private const string cVersionName_Field = "cVersionName";
		private const string cOrganCode_Field = "cOrganCode";
		private const string cOrganizer_Field = "cOrganizer";
		private const string cSubmit_Field = "cSubmit";
		private const string cAuditor_Field = "cAuditor";
		private const string cAuditOpinion_Field = "cAuditOpinion";
		private const string iType_Field = "iType";
		private const string iState_Field = "iState";
		private const string cGroupBillCode_Field = "cGroupBillCode";
		private const string iMoneyUnit_Field = "iMoneyUnit";
		private const string cUpOrganCode_Field = "cUpOrganCode";
		private const string tStamp_Field = "tStamp";

		private const string cRBId_Field = "cRBId";
		private const string cItemCode_Field = "cItemCode";
		/// <summary>
		/// cItemName and cTargetAlias only come from the detail queries that join BG_Item and
		/// BG_Target_Res, so BindRegulatebills reads them only when bindType is "all".
		/// </summary>
		private const string cItemName_Field = "cItemName";
		private const string cTargetCode_Field = "cTargetCode";
		private const string cTargetAlias_Field = "cTargetAlias";
		private const string cCaliberKey1_Field = "cCaliberKey1";
		private const string cCaliberCode1_Field = "cCaliberCode1";
		private const string cCaliberKey2_Field = "cCaliberKey2";
		private const string cCaliberCode2_Field = "cCaliberCode2";
		private const string cCaliberKey3_Field = "cCaliberKey3";
		private const string cCaliberCode3_Field = "cCaliberCode3";
		private const string iPeriodType_Field = "iPeriodType";
		private const string iPeriod_Field = "iPeriod";
		private const string fOldValue_Field = "fOldValue";
		private const string fNewValue_Field = "fNewValue";
		private const string cOldValue_Field = "cOldValue";
		private const string cNewValue_Field = "cNewValue";
		private const string cReason_Field = "cReason";
		private const string iCol_Field = "iCol";
		private const string iRow_Field = "iRow";
		#endregion

		#region 变量声明
		//外部调整信息
		private System.Data.SqlClient.SqlCommand mLoadBillCmd;
		/// <summary>
		/// These fields hold the command most recently built by the matching Get method.
		/// InsertBill, UpdateBill and AuditBill read output parameters back from mInsertBillCmd or
		/// mUpdateBillCmd after execution, so the builder must run before that read on the same
		/// instance.
		/// </summary>
		private System.Data.SqlClient.SqlCommand mLoadBillByCodeCmd;
		private System.Data.SqlClient.SqlCommand mLoadBillsByCodeCmd;
		private System.Data.SqlClient.SqlCommand mInsertBillCmd;
		private System.Data.SqlClient.SqlCommand mInsertBillsOrEffectCmd;
		private System.Data.SqlClient.SqlCommand mDeleteBillCmd;
		private System.Data.SqlClient.SqlCommand mDeleteBillsCmd;
		private System.Data.SqlClient.SqlCommand mUpdateBillCmd;
		private System.Data.SqlClient.SqlCommand mUpdateBillStateCmd;
		#endregion

		#region 参数辅助
		/// <summary>
		/// Maps null to an empty string so that AddWithValue always receives a value; a
		/// SqlParameter whose Value is null is treated by SqlClient as not supplied.
		/// </summary>
		private static object ToParmValue(string value)
		{
			if(value == null) return "";
			return value;
		}

		private static string GetBillCodeInList(string[] billcodes)
		{
			string inList = "";
			for(int i = 0; i < billcodes.Length; i++)
			{
				if(i > 0) inList += ",";
				inList += "@billCode" + i.ToString();
			}
			return inList;
		}

		private static void AddBillCodeParms(SqlCommand cmd, string[] billcodes)
		{
			for(int i = 0; i < billcodes.Length; i++)
			{
				cmd.Parameters.AddWithValue("@billCode" + i.ToString(), billcodes[i]);
			}
		}

		private static void AddQueryConditionParms(SqlCommand cmd, ArrayList conditionValues, string startTime, string endTime, string version)
		{
			for(int i = 0; i < conditionValues.Count; i++)
			{
				string[] values = (string[])conditionValues[i];
				cmd.Parameters.AddWithValue("@itemCode" + i.ToString(), values[0]);
				cmd.Parameters.AddWithValue("@targetCode" + i.ToString(), values[1]);
				cmd.Parameters.AddWithValue("@periodType" + i.ToString(), values[2]);
			}
			cmd.Parameters.AddWithValue("@startTime", ToParmValue(startTime));
			cmd.Parameters.AddWithValue("@endTime", ToParmValue(endTime));
			cmd.Parameters.AddWithValue("@version", ToParmValue(version));
		}
		#endregion

		#region 语句获得
		/// <summary>
		/// Loads the headers of all bills with iType 1, ordered by bill code, with form and version
		/// names from left joins, so a header whose form or version is missing still appears with
		/// null names.
		/// </summary>
		private System.Data.SqlClient.SqlCommand GetLoadBillCmd()
		{
			//SQL(加载所有的外部调整单信息)
			mLoadBillCmd = Transaction.NewCommand();
			mLoadBillCmd.CommandType = CommandType.Text;
			// DISTINCT applies to the whole select list, not only to cBillCode; the parentheses do
			// not restrict it.
			string strsql = "select distinct(R.cBillCode),R.dRegulateDate,";
			strsql += "R.cFormCode,Form.cFormName,Form.iMoneyUnit,R.cVersionCode,Version.cVersionName,";
			strsql += "R.cOrganCode,R.cOrganizer,R.cSubmit,R.cAuditor,R.cAuditOpinion,R.iType,R.iState,R.cGroupBillCode,R.cUpOrganCode,";
			// The stamp is converted to money and then to nvarchar with style 2, so it travels as
			// a string; later stamp checks compare the same expression, trimmed, against the
			// caller's text.
			strsql += "CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp";
			strsql += " from BG_RegulateBill as R left outer join BG_Form as Form on Form.cFormCode = R.cFormCode ";
			strsql += " left outer join BG_Version as Version on Version.cVersionCode = R.cVersionCode ";
			// Only type 1 bills are listed here; ValidityData depends on this when it checks
			// several bills at once.
			strsql += " where R.iType = 1";
			strsql += " order by R.cBillCode";
			this.mLoadBillCmd.CommandText = strsql;

			return this.mLoadBillCmd;
		}

		/// <summary>
		/// Loads headers for one or more comma-separated bill codes. Unlike the overload without
		/// arguments, this does not filter on iType.
		/// </summary>
		private System.Data.SqlClient.SqlCommand GetLoadBillCmd(string billcode)
		{
			//SQL(加载所有的外部调整单头信息-根据单据号)
			string[] billcodes = billcode.Split(',');

			string strsql = "select distinct(R.cBillCode),R.dRegulateDate,";
			strsql += "R.cFormCode,Form.cFormName,Form.iMoneyUnit,R.cVersionCode,Version.cVersionName,";
			strsql += "R.cOrganCode,R.cOrganizer,R.cSubmit,R.cAuditor,R.cAuditOpinion,R.iType,R.iState,R.cGroupBillCode,R.cUpOrganCode,";
			strsql += "CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp";
			strsql += " from BG_RegulateBill as R left outer join BG_Form as Form on Form.cFormCode = R.cFormCode ";
			strsql += " left outer join BG_Version as Version on Version.cVersionCode = R.cVersionCode ";
			// Each code becomes its own parameter: "A,B" produces "in (@billCode0,@billCode1)"
			// with A and B bound by AddBillCodeParms below.
			strsql += " where R.cBillCode in (" + GetBillCodeInList(billcodes) + ")";
			strsql += " order by R.cBillCode";
			mLoadBillByCodeCmd = Transaction.NewCommand();
			mLoadBillByCodeCmd.CommandType = CommandType.Text;
			this.mLoadBillByCodeCmd.CommandText = strsql;
			AddBillCodeParms(mLoadBillByCodeCmd, billcodes);

			return this.mLoadBillByCodeCmd;
		}

		/// <summary>
		/// Loads the detail rows of one or more comma-separated bill codes from BG_RegulateBills,
		/// with item names and target aliases from left joins.
		/// </summary>
		private SqlCommand GetLoadBillsCmd(string billcode)
		{
			//SQL(加载所有的外部调整单身信息-根据单据号)
			string[] billcodes = billcode.Split(',');

			string strsql = "select ";
			strsql += "distinct(R.cRBId),R.cBillCode,R.cItemCode,Item.cItemName,R.cTargetCode,Tar.cTargetAlias,";
			strsql += "R.cCaliberKey1,R.cCaliberCode1,R.cCaliberKey2,R.cCaliberCode2,R.cCaliberKey3,R.cCaliberCode3,";
			strsql += "R.iPeriodType,R.iPeriod,R.fOldValue,R.fNewValue,R.cOldValue,R.cNewValue,R.cReason,R.iCol,R.iRow,R.cFormCode,";
			strsql += "CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp";
			strsql += " from BG_RegulateBills as R ";
			strsql += " left outer join BG_Item as Item on R.cItemCode = Item.cItemCode ";
			strsql += " left outer join BG_Target_Res as Tar on R.cTargetCode = Tar.cTargetCode ";
			// The locale test sits in the ON clause of a left join, so a detail whose target has
			// no row for the current locale is still returned, with a null alias.
			strsql += " and Tar.cLangID = dbo.UDF_GetLocaleID()";
			strsql += " left outer join BG_RegulateBill as RB on R.cBillCode = RB.cBillCode ";
			strsql += " where R.cBillCode in (" + GetBillCodeInList(billcodes) + ")";
			// Rows come back in iCol then iRow order, and callers add them to their collections in
			// that order.
			strsql += " order by iCol,iRow";
			mLoadBillsByCodeCmd = Transaction.NewCommand();
			mLoadBillsByCodeCmd.CommandType = CommandType.Text;
			mLoadBillsByCodeCmd.CommandText = strsql;
			AddBillCodeParms(mLoadBillsByCodeCmd, billcodes);

			return this.mLoadBillsByCodeCmd;
		}

		private SqlCommand GetInsertBillCmd(Regulatebill bill)
		{
			//SQL(插入一条调整单头信息)
			mInsertBillCmd = Transaction.NewCommand();
			mInsertBillCmd.CommandType = CommandType.StoredProcedure;
			mInsertBillCmd.CommandText = "BG_Regulate_InsertBill";

			mInsertBillCmd.Parameters.Add(cBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mInsertBillCmd.Parameters.Add(dRegulateDate_Parm,System.Data.SqlDbType.DateTime,16);
			mInsertBillCmd.Parameters.Add(cFormCode_Parm,System.Data.SqlDbType.NVarChar,10);
			mInsertBillCmd.Parameters.Add(cVersionCode_Parm,System.Data.SqlDbType.NVarChar,6);
			mInsertBillCmd.Parameters.Add(cOrganCode_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillCmd.Parameters.Add(cOrganizer_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillCmd.Parameters.Add(cSubmit_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillCmd.Parameters.Add(cAuditor_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillCmd.Parameters.Add(cAuditOpinion_Parm,System.Data.SqlDbType.NVarChar,1000);
			mInsertBillCmd.Parameters.Add(iType_Parm,System.Data.SqlDbType.SmallInt);
			mInsertBillCmd.Parameters.Add(iState_Parm,System.Data.SqlDbType.SmallInt);
			mInsertBillCmd.Parameters.Add(cGroupBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mInsertBillCmd.Parameters.Add(cUpOrganCode_Parm,System.Data.SqlDbType.NVarChar,18);
			mInsertBillCmd.Parameters.Add(tStamp_Parm,System.Data.SqlDbType.VarChar,40);

			// Only these two parameters are outputs; the rest are inputs taken from the bill.
			mInsertBillCmd.Parameters[cBillCode_Parm].Direction = ParameterDirection.Output;
			mInsertBillCmd.Parameters[tStamp_Parm].Direction = ParameterDirection.Output;

			mInsertBillCmd.Parameters[dRegulateDate_Parm].Value = bill.RegulateDate;
			mInsertBillCmd.Parameters[cFormCode_Parm].Value = bill.FormCode;
			mInsertBillCmd.Parameters[cVersionCode_Parm].Value = bill.VersionCode;
			mInsertBillCmd.Parameters[cOrganCode_Parm].Value = bill.OrganCode;
			mInsertBillCmd.Parameters[cOrganizer_Parm].Value = bill.Organizer;
			mInsertBillCmd.Parameters[cSubmit_Parm].Value = bill.Submit;
			mInsertBillCmd.Parameters[cAuditor_Parm].Value = bill.Auditor;
			mInsertBillCmd.Parameters[cAuditOpinion_Parm].Value = bill.AuditOpinion;
			mInsertBillCmd.Parameters[iType_Parm].Value = bill.Type;
			mInsertBillCmd.Parameters[iState_Parm].Value = bill.State;
			mInsertBillCmd.Parameters[cGroupBillCode_Parm].Value = bill.GroupBillCode;
			mInsertBillCmd.Parameters[cUpOrganCode_Parm].Value = bill.UpOrganCode;

			return this.mInsertBillCmd;
		}

		/// <summary>
		/// Builds a plain INSERT of a header that uses the bill's own BillCode instead of a
		/// generated one. No stamp is sent or returned. The command is stored in mInsertBillCmd,
		/// replacing any command from GetInsertBillCmd.
		/// </summary>
		private SqlCommand GetInsertUpBillCmd(Regulatebill bill)
		{
			//SQL(插入一条调整单头信息)
			mInsertBillCmd = Transaction.NewCommand();
			mInsertBillCmd.CommandType = CommandType.Text;

			string strsql = "insert into BG_RegulateBill(cBillCode,dRegulateDate,cFormCode,cVersionCode,cOrganCode,";
			strsql += "cOrganizer,cSubmit,cAuditor,cAuditOpinion,iType,iState,cGroupBillCode,cUpOrganCode)";
			strsql += " values (";
			strsql += "@cBillCode,@dRegulateDate,@cFormCode,";
			strsql += "@cVersionCode,@cOrganCode,@cOrganizer,@cSubmit,@cAuditor,@cAuditOpinion,";
			strsql += "@iType,@iState,@cGroupBillCode,@cUpOrganCode)";
			this.mInsertBillCmd.CommandText = strsql;

			mInsertBillCmd.Parameters.Add(cBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mInsertBillCmd.Parameters.Add(dRegulateDate_Parm,System.Data.SqlDbType.DateTime,16);
			mInsertBillCmd.Parameters.Add(cFormCode_Parm,System.Data.SqlDbType.NVarChar,10);
			mInsertBillCmd.Parameters.Add(cVersionCode_Parm,System.Data.SqlDbType.NVarChar,6);
			mInsertBillCmd.Parameters.Add(cOrganCode_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillCmd.Parameters.Add(cOrganizer_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillCmd.Parameters.Add(cSubmit_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillCmd.Parameters.Add(cAuditor_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillCmd.Parameters.Add(cAuditOpinion_Parm,System.Data.SqlDbType.NVarChar,1000);
			mInsertBillCmd.Parameters.Add(iType_Parm,System.Data.SqlDbType.SmallInt);
			mInsertBillCmd.Parameters.Add(iState_Parm,System.Data.SqlDbType.SmallInt);
			mInsertBillCmd.Parameters.Add(cGroupBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mInsertBillCmd.Parameters.Add(cUpOrganCode_Parm,System.Data.SqlDbType.NVarChar,18);

			mInsertBillCmd.Parameters[cBillCode_Parm].Value = bill.BillCode;
			mInsertBillCmd.Parameters[dRegulateDate_Parm].Value = bill.RegulateDate;
			mInsertBillCmd.Parameters[cFormCode_Parm].Value = bill.FormCode;
			mInsertBillCmd.Parameters[cVersionCode_Parm].Value = bill.VersionCode;
			mInsertBillCmd.Parameters[cOrganCode_Parm].Value = bill.OrganCode;
			mInsertBillCmd.Parameters[cOrganizer_Parm].Value = bill.Organizer;
			mInsertBillCmd.Parameters[cSubmit_Parm].Value = bill.Submit;
			mInsertBillCmd.Parameters[cAuditor_Parm].Value = bill.Auditor;
			mInsertBillCmd.Parameters[cAuditOpinion_Parm].Value = bill.AuditOpinion;
			mInsertBillCmd.Parameters[iType_Parm].Value = bill.Type;
			mInsertBillCmd.Parameters[iState_Parm].Value = bill.State;
			mInsertBillCmd.Parameters[cGroupBillCode_Parm].Value = bill.GroupBillCode;
			mInsertBillCmd.Parameters[cUpOrganCode_Parm].Value = bill.UpOrganCode;

			return this.mInsertBillCmd;
		}
		/// <summary>
		/// Builds an INSERT of one detail row, either into the bills table or into the effect table
		/// depending on type. Both tables receive the same column list, so a new command is built
		/// for each row inserted.
		/// </summary>
		private SqlCommand GetInsertBillsOrEffectCmd(Regulatebills bills, string type)
		{
			//SQL(插入一条调整单身或效果记录信息)
			mInsertBillsOrEffectCmd = Transaction.NewCommand();
			mInsertBillsOrEffectCmd.CommandType = CommandType.Text;

			string strsql = "insert into ";
			// Only the string "1" selects BG_RegulateBills; any other value, such as the "0" used
			// by InsertRegulateEffect, selects BG_RegulateEffect.
			if(type == "1") strsql += "BG_RegulateBills("; else strsql += "BG_RegulateEffect(";
			strsql += "cBillCode,cItemCode,cTargetCode,";
			strsql += "cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,cCaliberKey3,cCaliberCode3,";
			strsql += "iPeriodType,iPeriod,fOldValue,fNewValue,cOldValue,cNewValue,cReason,iCol,iRow,cFormCode)";
			strsql += " values (";
			strsql += "@cBillCode,@cItemCode,@cTargetCode,";
			strsql += "@cCaliberKey1,@cCaliberCode1,@cCaliberKey2,@cCaliberCode2,@cCaliberKey3,@cCaliberCode3,";
			strsql += "@iPeriodType,@cPeriod,@fOldValue,@fNewValue,";
			strsql += "@cOldValue,@cNewValue,@cReason,";
			strsql += "@iCol,@iRow,@cFormCode)";
			mInsertBillsOrEffectCmd.CommandText = strsql;

			mInsertBillsOrEffectCmd.Parameters.Add(cBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mInsertBillsOrEffectCmd.Parameters.Add(cItemCode_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillsOrEffectCmd.Parameters.Add(cTargetCode_Parm,System.Data.SqlDbType.NChar,8);
			mInsertBillsOrEffectCmd.Parameters.Add(cCaliberKey1_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillsOrEffectCmd.Parameters.Add(cCaliberCode1_Parm,System.Data.SqlDbType.NVarChar,90);
			mInsertBillsOrEffectCmd.Parameters.Add(cCaliberKey2_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillsOrEffectCmd.Parameters.Add(cCaliberCode2_Parm,System.Data.SqlDbType.NVarChar,90);
			mInsertBillsOrEffectCmd.Parameters.Add(cCaliberKey3_Parm,System.Data.SqlDbType.NVarChar,20);
			mInsertBillsOrEffectCmd.Parameters.Add(cCaliberCode3_Parm,System.Data.SqlDbType.NVarChar,90);
			mInsertBillsOrEffectCmd.Parameters.Add(iPeriodType_Parm,System.Data.SqlDbType.SmallInt);
			mInsertBillsOrEffectCmd.Parameters.Add(cPeriod_Parm,System.Data.SqlDbType.SmallInt);
			mInsertBillsOrEffectCmd.Parameters.Add(fOldValue_Parm,System.Data.SqlDbType.Decimal,13);
			mInsertBillsOrEffectCmd.Parameters.Add(fNewValue_Parm,System.Data.SqlDbType.Decimal,13);
			mInsertBillsOrEffectCmd.Parameters.Add(cOldValue_Parm,System.Data.SqlDbType.NVarChar,256);
			mInsertBillsOrEffectCmd.Parameters.Add(cNewValue_Parm,System.Data.SqlDbType.NVarChar,256);
			mInsertBillsOrEffectCmd.Parameters.Add(cReason_Parm,System.Data.SqlDbType.NVarChar,1000);
			mInsertBillsOrEffectCmd.Parameters.Add(iCol_Parm,System.Data.SqlDbType.Int);
			mInsertBillsOrEffectCmd.Parameters.Add(iRow_Parm,System.Data.SqlDbType.Int);
			mInsertBillsOrEffectCmd.Parameters.Add(cFormCode_Parm,System.Data.SqlDbType.NVarChar,10);

			mInsertBillsOrEffectCmd.Parameters[cBillCode_Parm].Value = bills.BillCode;
			mInsertBillsOrEffectCmd.Parameters[cItemCode_Parm].Value = bills.ItemCode;
			mInsertBillsOrEffectCmd.Parameters[cTargetCode_Parm].Value = bills.TargetCode;
			mInsertBillsOrEffectCmd.Parameters[cCaliberKey1_Parm].Value = bills.CaliberKey1;
			mInsertBillsOrEffectCmd.Parameters[cCaliberCode1_Parm].Value = bills.CaliberCode1;
			mInsertBillsOrEffectCmd.Parameters[cCaliberKey2_Parm].Value = bills.CaliberKey2;
			mInsertBillsOrEffectCmd.Parameters[cCaliberCode2_Parm].Value = bills.CaliberCode2;
			mInsertBillsOrEffectCmd.Parameters[cCaliberKey3_Parm].Value = bills.CaliberKey3;
			mInsertBillsOrEffectCmd.Parameters[cCaliberCode3_Parm].Value = bills.CaliberCode3;
			mInsertBillsOrEffectCmd.Parameters[iPeriodType_Parm].Value = bills.PeriodType;
			mInsertBillsOrEffectCmd.Parameters[cPeriod_Parm].Value = bills.Period;
			mInsertBillsOrEffectCmd.Parameters[fOldValue_Parm].Value = DataTypeConvert.ConvertToDecimal(bills.DOldValue);
			mInsertBillsOrEffectCmd.Parameters[fNewValue_Parm].Value = DataTypeConvert.ConvertToDecimal(bills.DNewValue);
			mInsertBillsOrEffectCmd.Parameters[cOldValue_Parm].Value = DataTypeConvert.ConvertToString(bills.SOldValue);
			mInsertBillsOrEffectCmd.Parameters[cNewValue_Parm].Value = DataTypeConvert.ConvertToString(bills.SNewValue);
			mInsertBillsOrEffectCmd.Parameters[cReason_Parm].Value = bills.Reason;
			mInsertBillsOrEffectCmd.Parameters[iCol_Parm].Value = bills.Col;
			mInsertBillsOrEffectCmd.Parameters[iRow_Parm].Value = bills.Row;
			mInsertBillsOrEffectCmd.Parameters[cFormCode_Parm].Value = bills.FormCode;

			return this.mInsertBillsOrEffectCmd;
		}

		private SqlCommand GetDeleteBillCmd()
		{
			//SQL(删除综合预算编报单头EffectByBillCodeAndStamp)
			mDeleteBillCmd = Transaction.NewCommand();
			mDeleteBillCmd.CommandType = CommandType.Text;

			mDeleteBillCmd.CommandText = " Delete from BG_RegulateEffect where cBillCode in (";
			mDeleteBillCmd.CommandText += " select cBillCode from BG_RegulateBill where cBillCode = @cBillCode ";
			// RTRIM is applied so that the converted stamp compares equal to the text produced by
			// the load queries.
			mDeleteBillCmd.CommandText += " And RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp ";
			mDeleteBillCmd.CommandText += " )\n";

			mDeleteBillCmd.CommandText += " Delete from BG_RegulateBills where cBillCode in (";
			mDeleteBillCmd.CommandText += " select cBillCode from BG_RegulateBill where cBillCode = @cBillCode ";
			mDeleteBillCmd.CommandText += " And RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp";
			mDeleteBillCmd.CommandText += ")\n";

			mDeleteBillCmd.CommandText += " Delete from BG_RegulateBill where cBillCode = @cBillCode ";
			mDeleteBillCmd.CommandText += " And RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp";

			mDeleteBillCmd.Parameters.Add(cBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mDeleteBillCmd.Parameters.Add(tStamp_Parm,System.Data.SqlDbType.VarChar,40);

			return this.mDeleteBillCmd;
		}

		/// <summary>
		/// Deletes only the detail rows of a bill, guarded by the header stamp; the header itself
		/// is left in place. UpdateBill runs this before the header update, while the caller's
		/// stamp still matches.
		/// </summary>
		private SqlCommand GetDeleteBillsCmd()
		{
			//SQL(删除编报单身EffectByBillCodeAndStamp)
			mDeleteBillsCmd = Transaction.NewCommand();
			mDeleteBillsCmd.CommandType = CommandType.Text;

			mDeleteBillsCmd.CommandText = " Delete from BG_RegulateBills where cBillCode in (";
			mDeleteBillsCmd.CommandText += " select cBillCode from BG_RegulateBill where cBillCode=@cBillCode ";
			mDeleteBillsCmd.CommandText += " And RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp ";
			mDeleteBillsCmd.CommandText += ")";

			mDeleteBillsCmd.Parameters.Add(cBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mDeleteBillsCmd.Parameters.Add(tStamp_Parm,System.Data.SqlDbType.VarChar,40);

			return this.mDeleteBillsCmd;
		}

		private SqlCommand GetUpdateBillCmd(Regulatebill bill)
		{
			//SQL(修改一条调整单头信息)
			mUpdateBillCmd = Transaction.NewCommand();
			mUpdateBillCmd.CommandType = CommandType.StoredProcedure;
			mUpdateBillCmd.CommandText = "BG_Regulate_UpdateBill";

			mUpdateBillCmd.Parameters.Add(cBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mUpdateBillCmd.Parameters.Add(dRegulateDate_Parm,System.Data.SqlDbType.DateTime);
			mUpdateBillCmd.Parameters.Add(cFormCode_Parm,System.Data.SqlDbType.NVarChar,10);
			mUpdateBillCmd.Parameters.Add(cVersionCode_Parm,System.Data.SqlDbType.NVarChar,6);
			mUpdateBillCmd.Parameters.Add(cOrganCode_Parm,System.Data.SqlDbType.NVarChar,20);
			mUpdateBillCmd.Parameters.Add(cOrganizer_Parm,System.Data.SqlDbType.NVarChar,20);
			mUpdateBillCmd.Parameters.Add(cSubmit_Parm,System.Data.SqlDbType.NVarChar,20);
			mUpdateBillCmd.Parameters.Add(cAuditor_Parm,System.Data.SqlDbType.NVarChar,20);
			mUpdateBillCmd.Parameters.Add(cAuditOpinion_Parm,System.Data.SqlDbType.NVarChar,1000);
			mUpdateBillCmd.Parameters.Add(iType_Parm,System.Data.SqlDbType.SmallInt);
			mUpdateBillCmd.Parameters.Add(iState_Parm,System.Data.SqlDbType.SmallInt);
			mUpdateBillCmd.Parameters.Add(cGroupBillCode_Parm,System.Data.SqlDbType.NVarChar,22);
			mUpdateBillCmd.Parameters.Add(cUpOrganCode_Parm,System.Data.SqlDbType.NVarChar,18);
			mUpdateBillCmd.Parameters.Add(tStamp_Parm,System.Data.SqlDbType.VarChar,40);
			// If this direction were Input only, the returned value would just be the caller's
			// stamp, and the stamp check in UpdateBill and AuditBill would always fail.
			mUpdateBillCmd.Parameters[tStamp_Parm].Direction = ParameterDirection.InputOutput;

			mUpdateBillCmd.Parameters[cBillCode_Parm].Value = bill.BillCode;
			mUpdateBillCmd.Parameters[dRegulateDate_Parm].Value = bill.RegulateDate;
			mUpdateBillCmd.Parameters[cFormCode_Parm].Value = bill.FormCode;
			mUpdateBillCmd.Parameters[cVersionCode_Parm].Value = bill.VersionCode;
			mUpdateBillCmd.Parameters[cOrganCode_Parm].Value = bill.OrganCode;
			mUpdateBillCmd.Parameters[cOrganizer_Parm].Value = bill.Organizer;
			mUpdateBillCmd.Parameters[cSubmit_Parm].Value = bill.Submit;
			mUpdateBillCmd.Parameters[cAuditor_Parm].Value = bill.Auditor;
			mUpdateBillCmd.Parameters[cAuditOpinion_Parm].Value = bill.AuditOpinion;
			mUpdateBillCmd.Parameters[iType_Parm].Value = bill.Type;
			mUpdateBillCmd.Parameters[iState_Parm].Value = bill.State;
			mUpdateBillCmd.Parameters[cGroupBillCode_Parm].Value = bill.GroupBillCode;
			mUpdateBillCmd.Parameters[cUpOrganCode_Parm].Value = bill.UpOrganCode;
			mUpdateBillCmd.Parameters[tStamp_Parm].Value = bill.Stamp;

			return this.mUpdateBillCmd;
		}
		#endregion

		/// <summary>
		/// Passes the login data and the transaction wrapper to AccessBase; the instance keeps no
		/// other state between calls besides the last-built command fields.
		/// </summary>
		public RegulatebillAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
		{
		}

		#region 绑定数据对象

		/// <summary>
		/// Creates a Regulatebill from the current reader row. With bindType "all" it also reads
		/// the form name, version name and money unit, which only the joined header queries return;
		/// any other value skips them, so it can bind queries that do not select those columns.
		/// </summary>
		private Regulatebill BindRegulatebill(System.Data.SqlClient.SqlDataReader dr, string bindType)
		{
			Regulatebill uf = new Regulatebill();

			// Convert.ToString returns "" for DBNull, so null text columns come back as empty
			// strings rather than null.
			uf.BillCode = Convert.ToString(dr[cBillCode_Field]);
			uf.RegulateDate = Convert.ToDateTime(dr[dRegulateDate_Field]);
			uf.FormCode = Convert.ToString(dr[cFormCode_Field]);
			uf.VersionCode = Convert.ToString(dr[cVersionCode_Field]);
			if(bindType == "all")
			{
				uf.FormName = DataTypeConvert.ConvertToString(dr[cFormName_Field]);
				uf.VersionName = DataTypeConvert.ConvertToString(dr[cVersionName_Field]);
				uf.MoneyUnit = DataTypeConvert.ConvertToInt16(dr[iMoneyUnit_Field]);
			}
			uf.OrganCode = Convert.ToString(dr[cOrganCode_Field]);
			uf.Organizer = Convert.ToString(dr[cOrganizer_Field]);
			uf.Submit = Convert.ToString(dr[cSubmit_Field]);
			uf.Auditor = Convert.ToString(dr[cAuditor_Field]);
			uf.AuditOpinion = Convert.ToString(dr[cAuditOpinion_Field]);
			uf.Type = DataTypeConvert.ConvertToInt16(dr[iType_Field]);
			uf.State = DataTypeConvert.ConvertToInt16(dr[iState_Field]);
			uf.GroupBillCode = Convert.ToString(dr[cGroupBillCode_Field]);
			uf.UpOrganCode = Convert.ToString(dr[cUpOrganCode_Field]);
			// The stamp is kept as the converted string from the query. ValidityData, UpdateBill
			// and the stamp-guarded SQL compare it as text.
			uf.Stamp = Convert.ToString(dr[tStamp_Field]);

			return uf;
		}

		/// <summary>
		/// Creates a Regulatebills from the current reader row. With bindType "all" it also reads
		/// the item name and target alias, which only the joined detail queries select.
		/// </summary>
		private Regulatebills BindRegulatebills(System.Data.SqlClient.SqlDataReader dr, string bindType)
		{
			Regulatebills uf = new Regulatebills();

			uf.RBId = Convert.ToString(dr[cRBId_Field]);
			uf.BillCode = Convert.ToString(dr[cBillCode_Field]);
			uf.ItemCode = Convert.ToString(dr[cItemCode_Field]);
			uf.TargetCode = Convert.ToString(dr[cTargetCode_Field]);
			if(bindType == "all")
			{
				uf.ItemName = DataTypeConvert.ConvertToString(dr[cItemName_Field]);
				uf.TargetAlias = DataTypeConvert.ConvertToString(dr[cTargetAlias_Field]);
			}
			uf.CaliberKey1 = Convert.ToString(dr[cCaliberKey1_Field]);
			uf.CaliberCode1 = Convert.ToString(dr[cCaliberCode1_Field]);
			uf.CaliberKey2 = Convert.ToString(dr[cCaliberKey2_Field]);
			uf.CaliberCode2 = Convert.ToString(dr[cCaliberCode2_Field]);
			uf.CaliberKey3 = Convert.ToString(dr[cCaliberKey3_Field]);
			uf.CaliberCode3 = Convert.ToString(dr[cCaliberCode3_Field]);
			uf.Period = DataTypeConvert.ConvertToInt16(dr[iPeriod_Field]);
			uf.PeriodType = DataTypeConvert.ConvertToInt16(dr[iPeriodType_Field]);
			uf.DOldValue = DataTypeConvert.ConvertToDecimal(dr[fOldValue_Field]);
			uf.DNewValue = DataTypeConvert.ConvertToDecimal(dr[fNewValue_Field]);
			uf.SOldValue = Convert.ToString(dr[cOldValue_Field]);
			uf.SNewValue = Convert.ToString(dr[cNewValue_Field]);
			uf.Reason = Convert.ToString(dr[cReason_Field]);
			uf.Col = DataTypeConvert.ConvertToInt16(dr[iCol_Field]);
			uf.Row = DataTypeConvert.ConvertToInt16(dr[iRow_Field]);
			uf.FormCode = DataTypeConvert.ConvertToString(dr[cFormCode_Field]);
			uf.Stamp = Convert.ToString(dr[tStamp_Field]);

			return uf;
		}
		#endregion

		#region 对象获取方法

		/// <summary>
		/// 是否存在某个外部调整单单号
		/// </summary>
		/// <param name="billcode"></param>
		/// <returns></returns>
		public bool Contains(string billcode)
		{
			Transaction.Open();
			try
			{
				// The argument goes through the comma-splitting header query, so "A,B" returns
				// true when either A or B exists as a header, whatever its iType.
				SqlDataReader dr = this.GetLoadBillCmd(billcode).ExecuteReader();
				if (dr.Read())
				{
					dr.Close();
					return true;
				}
				dr.Close();
				return false;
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
		/// 获得外部调整单头对象信息-根据单据号
		/// </summary>
		/// <param name="billcode"></param>
		/// <returns></returns>
		public Regulatebill GetRegulatebill(string billcode)
		{
			Transaction.Open();
			try
			{
				// Only the first row is bound. For several comma-separated codes this is the
				// header with the lowest bill code, and when no header exists the method returns
				// null.
				SqlDataReader dr = this.GetLoadBillCmd(billcode).ExecuteReader();
				if(dr.Read())
				{
					Regulatebill uf = BindRegulatebill(dr,"all");
					dr.Close();
					return uf;
				}
				//如果没有数据返回空
				dr.Close();
				return null;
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
		/// 获得所有的外部调整单对象信息
		/// </summary>
		/// <returns></returns>
		public RegulatebillCollection GetRegulatebillCollection()
		{
			Transaction.Open();
			try
			{
				RegulatebillCollection ufs = new RegulatebillCollection();
				// Returns the headers of all bills with iType 1, in bill-code order, each bound
				// with its form and version names; the result is empty when none exist.
				SqlDataReader dr = this.GetLoadBillCmd().ExecuteReader();
				while (dr.Read())
				{
					ufs.Add(BindRegulatebill(dr,"all"));
				}
				dr.Close();				
				return ufs;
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
		/// 获得外部调整单身对象信息-根据单据号
		/// </summary>
		/// <param name="billcode">单据号</param>
		/// <returns></returns>
		public RegulatebillsCollection GetRegulatebillsCollection(string billcode)
		{
			Transaction.Open();
			try
			{
				RegulatebillsCollection ufs = new RegulatebillsCollection();
				// The detail rows of every given code are returned in one flat collection, in iCol
				// and iRow order, without grouping by bill.
				SqlDataReader dr = this.GetLoadBillsCmd(billcode).ExecuteReader();
				while (dr.Read())
				{
					ufs.Add(BindRegulatebills(dr,"all"));
				}

				dr.Close();				
				return ufs;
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
		/// 获得外部调整单(表头及表身)对象信息-根据单据号
		/// </summary>
		/// <param name="billcodes">单据号</param>
		/// <returns></returns>
		public RegulatebillCollection GetRegulateBillAndBillsCollection(string[] billcodes)
		{
			Transaction.Open();
			try
			{
				RegulatebillCollection BillCol = new RegulatebillCollection();
				// The array is joined with commas and split again by the command builders.
				// billcodes[0] is read before the loop, so the array needs at least one element;
				// {"A","B"} becomes "A,B".
				string billcode = billcodes[0];
				for(int i = 1; i < billcodes.Length; i++)
				{
					billcode += "," + billcodes[i];
				}
				
				SqlDataReader dr = this.GetLoadBillCmd(billcode).ExecuteReader();
				while (dr.Read())
				{
					BillCol.Add(BindRegulatebill(dr,"all"));
				}
				dr.Close();	
			
				// The details are read only after the first reader is closed, and each is attached
				// to its header through the collection's bill-code indexer.
				SqlDataReader dr2 = this.GetLoadBillsCmd(billcode).ExecuteReader();
				while (dr2.Read())
				{
					Regulatebills sub = BindRegulatebills(dr2,"all");
					BillCol[sub.BillCode].Bills.Add(sub);
				}
				dr2.Close();				
				return BillCol;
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
		/// 获得外部调整单头对象信息-根据过滤条件,以后作为界面条件改变时调用
		/// </summary>
		/// <param name="conditionDic">过滤条件</param>
		/// <returns>调整单头集合</returns>
		public RegulatebillCollection GetRegulateBillCollectionByItemTargetPeriod(StringDictionary conditionDic, string startTime, string endTime, string version)
		{
			// Picks the date filter: with both bounds it uses BETWEEN, with only one bound it uses
			// >= or <=, and with neither bound it adds no date test.
			string regulateDateCondition = "";
			if((startTime != "")&&(endTime != ""))
			{
				regulateDateCondition = "dRegulateDate between @startTime and @endTime";
			}
			else if(startTime != "")
				regulateDateCondition = "dRegulateDate >= @startTime";
			else if(endTime != "")
				regulateDateCondition = "dRegulateDate <= @endTime";

			//拼串条件
			ArrayList conditionValues = new ArrayList();
			// Rewrites each dictionary entry in place, so the caller's StringDictionary is
			// changed. The keys must be "0" up to Count-1, and each value must hold at least three
			// comma-separated parts. For example, "I01,T1,3" under key "0" becomes
			// "cItemCode=@itemCode0 and cTargetCode=@targetCode0 and iPeriodType=@periodType0",
			// and {"I01","T1","3"} is kept as that entry's values.
			for(int i = 0; i < conditionDic.Count; i ++)
			{
				string[] aa = conditionDic[i.ToString()].Split(",".ToCharArray());
				conditionDic[i.ToString()] = "cItemCode=@itemCode" + i.ToString() + " and cTargetCode=@targetCode" + i.ToString() + " and iPeriodType=@periodType" + i.ToString();
				conditionValues.Add(new string[] { aa[0], aa[1], aa[2] });
			}

			this.Transaction.Open();
			try
			{
				RegulatebillCollection ufs = new RegulatebillCollection();
				// The header and detail commands are built from the same rewritten predicates.
				// AddQueryConditionParms runs once per command because each command has its own
				// parameter collection.
				SqlCommand billCmd = this.GetLoadBillByQueryConditionCmd(conditionDic, regulateDateCondition);
				AddQueryConditionParms(billCmd, conditionValues, startTime, endTime, version);
				SqlDataReader dr = billCmd.ExecuteReader();
				while (dr.Read())
				{
					// bindType is "" because this query selects no form or version names.
					ufs.Add(BindRegulatebill(dr,""));
				}
				dr.Close();

				SqlCommand billsCmd = this.GetLoadBillsByQueryConditionCmd(conditionDic, regulateDateCondition);
				AddQueryConditionParms(billsCmd, conditionValues, startTime, endTime, version);
				SqlDataReader dr2 = billsCmd.ExecuteReader();
				while (dr2.Read())
				{
					Regulatebills cons = BindRegulatebills(dr2,"");
					// A detail is kept only if its header is already in the result; otherwise it
					// is dropped silently.
					if(ufs.Contains(cons.BillCode)) ufs[cons.BillCode].Bills.Add(cons);
				}
				dr2.Close();				
				return ufs;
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
		/// Selects the type 1 headers in the given version that have at least one detail matching
		/// any condition. With two conditions, the subquery's WHERE clause is "(c0) or (c1)",
		/// followed by the optional date test.
		/// </summary>
		private SqlCommand GetLoadBillByQueryConditionCmd(StringDictionary conDic, string regulateDateCondition)
		{
			string strsql = "select cBillCode,dRegulateDate,cFormCode,cVersionCode,cOrganCode,cOrganizer,cSubmit,cAuditor,cAuditOpinion,iType,iState,cGroupBillCode,cUpOrganCode,CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp from BG_Regulatebill where cBillCode in (select cBillCode from BG_Regulatebills where";
			for(int i = 0; i < conDic.Count; i ++)
			{
				strsql += "(" + conDic[i.ToString()] + ") or ";
			}
			// Removes the four characters of the " or " appended after the last condition.
			strsql = strsql.Substring(0,strsql.Length-4);
			strsql += ")";
			if(regulateDateCondition != "") strsql += " and " + regulateDateCondition;
			strsql += " and cVersionCode=@version and iType=1";
			strsql += " order by cBillCode";
			SqlCommand selCmd = Transaction.NewCommand();
			selCmd.CommandType = CommandType.Text;
			selCmd.CommandText = strsql;
			return selCmd;
		}

		/// <summary>
		/// Builds one SELECT per condition, each limited to details whose header is type 1, in the
		/// version and within the date filter, and joins them with UNION. The UNION also drops
		/// identical rows matched by more than one condition.
		/// </summary>
		private SqlCommand GetLoadBillsByQueryConditionCmd(StringDictionary conDic, string regulateDateCondition)
		{
			string strsql = "";
			for(int i = 0; i < conDic.Count; i ++)
			{
				strsql += "select cRBId,cBillCode,cItemCode,cTargetCode,cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,cCaliberKey3,cCaliberCode3,iPeriodType,iPeriod,fOldValue,fNewValue,cOldValue,cNewValue,cReason,iCol,iRow,cFormCode,CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp from BG_Regulatebills where " + conDic[i.ToString()];
				strsql += " and cBillCode in (select cBillCode from BG_RegulateBill where ";
				if(regulateDateCondition != "") strsql += regulateDateCondition + " and ";
				strsql += "cVersionCode = @version and iType=1) ";
				strsql += " union  ";
			}
			// Removes the trailing " union  ", which is seven characters including its two spaces.
			strsql = strsql.Substring(0,strsql.Length-7);
			// A single ORDER BY after the last SELECT sorts the whole combined result.
			strsql += " order by cItemCode,cTargetCode,cCaliberCode1,cCaliberCode2,cCaliberCode3,iPeriod";
			SqlCommand selCmd = Transaction.NewCommand();
			selCmd.CommandType = CommandType.Text;
			selCmd.CommandText = strsql;
			return selCmd;
		}
		/// <summary>
		/// 获得外部调整对下效果对象信息-根据外部调整单单号
		/// </summary>
		/// <param name="billCode">单据号</param>
		/// <returns></returns>
		public RegulatebillsCollection GetRegulateEffectDataByBillCode(string billCode)
		{
			// Same column shape as the detail load, so BindRegulatebills can bind it with "all",
			// but it reads the effect rows of exactly one bill, sorted by item, target, calibers
			// and period.
			string strsql = "select ";
			strsql += "distinct(R.cRBId),R.cBillCode,R.cItemCode,Item.cItemName,R.cTargetCode,Tar.cTargetAlias,";
			strsql += "R.cCaliberKey1,R.cCaliberCode1,R.cCaliberKey2,R.cCaliberCode2,R.cCaliberKey3,R.cCaliberCode3,";
			strsql += "R.iPeriodType,R.iPeriod,R.fOldValue,R.fNewValue,R.cOldValue,R.cNewValue,R.cReason,R.iCol,R.iRow,R.cFormCode,";
			strsql += "CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp";
			strsql += " from BG_RegulateEffect as R ";
			strsql += " left outer join BG_Item as Item on R.cItemCode = Item.cItemCode ";
			strsql += " left outer join BG_Target_Res as Tar on R.cTargetCode = Tar.cTargetCode ";
			strsql += " and Tar.cLangID = dbo.UDF_GetLocaleID()";
			strsql += " where R.cBillCode = @cBillCode";
			strsql += " order by R.cItemCode,R.cTargetCode,R.cCaliberCode1,R.cCaliberCode2,R.cCaliberCode3,R.iPeriod";

			Transaction.Open();

			try
			{
				SqlCommand selCmd = Transaction.NewCommand();
				selCmd.CommandType = CommandType.Text;
				selCmd.CommandText = strsql;
				selCmd.Parameters.AddWithValue(cBillCode_Parm, ToParmValue(billCode));

				RegulatebillsCollection buds = new RegulatebillsCollection();
				SqlDataReader dr = selCmd.ExecuteReader();
				while (dr.Read())
				{
					buds.Add(BindRegulatebills(dr,"all"));
				}

				dr.Close();				
				return buds;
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
		/// Checks the given bills against the stored headers and throws instead of returning false.
		/// For a single bill only that bill's header is fetched, by code. For any other count, all
		/// type 1 headers are fetched.
		/// </summary>
		private bool ValidityData(RegulatebillCollection objs)
		{
			RegulatebillCollection ufs = new RegulatebillCollection();
			if(objs.Count != 1)
			{
				ufs = this.GetRegulatebillCollection();
			}
			else
			{
				foreach (Regulatebill bill in objs)
				{
					Regulatebill bud = this.GetRegulatebill(bill.BillCode);
					if(bud != null) ufs.Add(bud);
				}
			}
			foreach (Regulatebill bill in objs)
			{
				// An empty stamp marks a new bill, so a header that already exists with that code
				// is a conflict.
				if(bill.Stamp.ToString() == "")
				{
					if(ufs.Contains(bill.BillCode))
					{						
						throw new AppException("System.Err.Insert");
					}
				}
				else
				{
					if(ufs.Contains(bill.BillCode))
					{
						// An existing bill must still carry the stamp it was loaded with; a
						// different stored stamp means the header changed since then.
						if(bill.Stamp != ufs[bill.BillCode].Stamp)
						{
							throw new AppException("System.Err.Update");
						}
					}
					else
					{
						// A stamped bill whose header no longer exists is treated as new, and its
						// stamp is cleared on the caller's object.
						bill.Stamp = "";
					}
				}
			}
			return true;
		}
		#endregion

		#region 数据操作
		/// <summary>
		/// 修改外部调整单
		/// </summary>
		/// <returns></returns>
		public string UpdateBill(Regulatebill bill)
		{
			Transaction.Open();
			// The whole replace runs in one serializable transaction, so the detail delete, the
			// header update and the re-inserts commit or roll back together.
			Transaction.Begin(System.Data.IsolationLevel.Serializable);

			try
			{
				RegulatebillCollection ubcs = new RegulatebillCollection();
				ubcs.Add(bill);

				ValidityData(ubcs);
				//删除调整单身记录
				mDeleteBillsCmd = GetDeleteBillsCmd();
				// The old stamp is used here, before the header update changes it; after the
				// update the stamp guard would match nothing and the old details would remain.
				mDeleteBillsCmd.Parameters[cBillCode_Parm].Value = bill.BillCode;
				mDeleteBillsCmd.Parameters[tStamp_Parm].Value = bill.Stamp;
				mDeleteBillsCmd.ExecuteNonQuery();
				//修改调整单头信息
				this.GetUpdateBillCmd(bill).ExecuteNonQuery();
				// This is the new stamp, read from the InputOutput parameter of the command that
				// GetUpdateBillCmd just stored in mUpdateBillCmd.
				string tStamp = mUpdateBillCmd.Parameters[tStamp_Parm].Value.ToString();
				// An unchanged stamp is taken to mean the procedure did not update the header, and
				// the error rolls everything back.
				if(tStamp == bill.Stamp)
				{
					throw new AppException("System.Err.Update");
				}
				//插入调整单身记录
				foreach (Regulatebills bills in bill.Bills)
				{
					// Each detail in bill.Bills is inserted again; if any insert reports no
					// affected row, the transaction is rolled back.
					if(this.GetInsertBillsOrEffectCmd(bills,"1").ExecuteNonQuery() <= 0)
					{
						throw new AppException("System.Err.Insert");
					}
				}
				Transaction.Commit();
				return tStamp;
			}
			catch (Exception ex)
			{
				Transaction.RollBack();
				// Any failure rolls back. A message that contains "lock" after its first character
				// is replaced by AppException("Making.5555"); other exceptions are rethrown.
				if (ex.Message.IndexOf("lock") > 0)
					throw new AppException("Making.5555");
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 插入一条外部调整单
		/// </summary>
		/// <returns></returns>
		public string InsertBill(Regulatebill bill)
		{
			// Inserts a new header through the stored procedure, then its details, in one
			// serializable transaction. The bill code and stamp come from the procedure, not from
			// the caller.
			Transaction.Open();
			Transaction.Begin(System.Data.IsolationLevel.Serializable);

			try
			{
				//插入一条调整单头
				this.GetInsertBillCmd(bill).ExecuteNonQuery();

				// The output parameters are only filled after ExecuteNonQuery, so they are read
				// from mInsertBillCmd at this point.
				string billCode = mInsertBillCmd.Parameters[cBillCode_Parm].Value.ToString();
				string tStamp = mInsertBillCmd.Parameters[tStamp_Parm].Value.ToString();
				foreach (Regulatebills bills in bill.Bills)
				{
					// Each detail object is given the generated code before it is inserted, which
					// also changes the caller's objects.
					bills.BillCode = billCode;
					if(this.GetInsertBillsOrEffectCmd(bills,"1").ExecuteNonQuery() <= 0)
					{
						throw new AppException("System.Err.Insert");
					}
				}
				Transaction.Commit();
				// Code and stamp are returned joined by an apostrophe; code "RB01" with stamp
				// "12.3400" gives "RB01'12.3400".
				return billCode + "'" + tStamp;
			}
			catch (Exception ex)
			{
				Transaction.RollBack();
				if (ex.Message.IndexOf("lock") > 0)
					throw new AppException("Making.5555");
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 插入一条外部调整单
		/// </summary>
		/// <returns></returns>
		public void InsertUpBillAsRegulatebill(Regulatebill bill)
		{
			// Inserts a header under the caller's own bill code, followed by its details, each
			// with the BillCode it already carries. No stamp is produced, and failures are
			// rethrown without the lock mapping.
			Transaction.Open();
			Transaction.Begin(System.Data.IsolationLevel.Serializable);

			try
			{
				//插入一条调整单头
				this.GetInsertUpBillCmd(bill).ExecuteNonQuery();

				foreach (Regulatebills bills in bill.Bills)
				{
					if(this.GetInsertBillsOrEffectCmd(bills,"1").ExecuteNonQuery() <= 0)
					{
						throw new AppException("System.Err.Insert");
					}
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

		/// <summary>
		/// 插入效果
		/// </summary>
		/// <returns></returns>
		public void InsertRegulateEffect(string billCode, RegulatebillsCollection billsCollection)
		{
			// Replaces the effect rows of a bill in one transaction: all existing rows are
			// deleted, then each given row is inserted. An empty collection leaves the bill with
			// no effect rows.
			Transaction.Open();
			Transaction.Begin(System.Data.IsolationLevel.Serializable);
			try
			{
				//失效原来预算表头下的所有预算表身效果值
				SqlCommand delCmd = Transaction.NewCommand();
				delCmd.CommandType = CommandType.Text;		
				// This delete has no stamp guard. It uses the billCode argument, while the inserts
				// below use each row's own BillCode.
				delCmd.CommandText = "Delete from BG_RegulateEffect where cBillCode=@cBillCode";
				delCmd.Parameters.AddWithValue(cBillCode_Parm, ToParmValue(billCode));
				delCmd.ExecuteNonQuery();

				foreach (Regulatebills bills in billsCollection)
				{
					// "0" routes the insert to BG_RegulateEffect.
					if(this.GetInsertBillsOrEffectCmd(bills,"0").ExecuteNonQuery() <= 0)
					{
						throw new AppException("System.Err.Insert");
					}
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
		#endregion

		#region 工作流审批相关
		/// <summary>
		/// 更新编报单状态，修改人等信息，只在工作流提交更改状态时使用
		/// </summary>
		/// <returns></returns>
		public string UpdateBillState(string billCode, string billState, string submit, string auditor, string billStamp)
		{
			// Sets the state, submitter and auditor of one header if its stamp still matches, and
			// returns the new stamp. All arguments are text, and null is mapped to "".
			Transaction.Open();
			Transaction.Begin(System.Data.IsolationLevel.Serializable);
			
			try
			{
				mUpdateBillStateCmd = Transaction.NewCommand();
				mUpdateBillStateCmd.CommandType = CommandType.Text;				
				string strsql = "UPdate BG_RegulateBill set iState=@iState";
				strsql += ",cSubmit=@cSubmit";
				strsql += ",cAuditor=@cAuditor";
				strsql += " where cBillCode = @cBillCode";
				strsql += " and RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp";
				mUpdateBillStateCmd.CommandText = strsql;
				mUpdateBillStateCmd.Parameters.AddWithValue(iState_Parm, ToParmValue(billState));
				mUpdateBillStateCmd.Parameters.AddWithValue(cSubmit_Parm, ToParmValue(submit));
				mUpdateBillStateCmd.Parameters.AddWithValue(cAuditor_Parm, ToParmValue(auditor));
				mUpdateBillStateCmd.Parameters.AddWithValue(cBillCode_Parm, ToParmValue(billCode));
				mUpdateBillStateCmd.Parameters.AddWithValue(tStamp_Parm, ToParmValue(billStamp));
				// Zero affected rows means the stamp no longer matches or the bill does not exist;
				// both raise the update error and roll back.
				if (mUpdateBillStateCmd.ExecuteNonQuery() <= 0)
				{
					throw new AppException("System.Err.Update");
				}

				// The header is read again inside the same transaction, before commit, to obtain
				// the stamp left by the update.
				SqlDataReader dr = this.GetLoadBillCmd(billCode).ExecuteReader();
				if(dr.Read())
				{
					Regulatebill uf = BindRegulatebill(dr,"all");
					dr.Close();
					Transaction.Commit();
					return uf.Stamp;
				}
				dr.Close();
				// Reached only when the header cannot be read back after a successful update.
				throw new AppException("System.Err.Delete");
			}
			catch (Exception ex)
			{
				Transaction.RollBack();
				if (ex.Message.IndexOf("lock") > 0)
					throw new AppException("Making.5555");
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Reverses an audit on one header, guarded by its stamp, and returns the new stamp in the
		/// same way as UpdateBillState.
		/// </summary>
		public string UnAuditBill(string billCode, string billStamp)
		{
			Transaction.Open();
			Transaction.Begin(System.Data.IsolationLevel.Serializable);
			
			try
			{
				mUpdateBillStateCmd = Transaction.NewCommand();
				mUpdateBillStateCmd.CommandType = CommandType.Text;				
				// The state and auditor are fixed in the SQL text, so only the bill code and stamp
				// are parameters.
				string strsql = "UPdate BG_RegulateBill set iState=2,cAuditor=''";
				strsql += " where cBillCode = @cBillCode";
				strsql += " and RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp";
				mUpdateBillStateCmd.CommandText = strsql;
				mUpdateBillStateCmd.Parameters.AddWithValue(cBillCode_Parm, ToParmValue(billCode));
				mUpdateBillStateCmd.Parameters.AddWithValue(tStamp_Parm, ToParmValue(billStamp));
				if (mUpdateBillStateCmd.ExecuteNonQuery() <= 0)
				{
					throw new AppException("System.Err.Update");
				}

				SqlDataReader dr = this.GetLoadBillCmd(billCode).ExecuteReader();
				if(dr.Read())
				{
					Regulatebill uf = BindRegulatebill(dr,"all");
					dr.Close();
					Transaction.Commit();
					return uf.Stamp;
				}
				dr.Close();
				throw new AppException("System.Err.Delete");
			}
			catch (Exception ex)
			{
				Transaction.RollBack();
				if (ex.Message.IndexOf("lock") > 0)
					throw new AppException("Making.5555");
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
			
		}

		/// <summary>
		/// 审核调整单,修改调整单头信息
		/// </summary>
		/// <param name="bill">要审核的调整单</param>
		/// <returns>新的时间戳</returns>
		public string AuditBill(Regulatebill bill)
		{
			// Updates only the header through the stored procedure after the same stamp validation
			// as UpdateBill; detail rows are not touched.
			Transaction.Open();
			Transaction.Begin(System.Data.IsolationLevel.Serializable);
			
			try
			{
				RegulatebillCollection ubcs = new RegulatebillCollection();
				ubcs.Add(bill);
				ValidityData(ubcs);
				//修改调整单头信息
				this.GetUpdateBillCmd(bill).ExecuteNonQuery();
				// The new stamp comes from mUpdateBillCmd, which the preceding GetUpdateBillCmd
				// call replaced.
				string tStamp = mUpdateBillCmd.Parameters[tStamp_Parm].Value.ToString();
				if(tStamp == bill.Stamp)
				{
					throw new AppException("System.Err.Update");
				}
				Transaction.Commit();
				return tStamp;
			}
			catch (Exception ex)
			{
				Transaction.RollBack();
				if (ex.Message.IndexOf("lock") > 0)
					throw new AppException("Making.5555");
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 删除一个调整单身和调整单头
		/// </summary>
		/// <param name="billCode">单据号</param>
		/// <param name="billStamp">时间戳</param>
		public void DeleteBillByBillCodeAndStamp(string billCode, string billStamp)
		{
			// Removes a bill's effect rows, detail rows and header in one batch, guarded by the
			// stamp.
			Transaction.Open();
			Transaction.Begin(System.Data.IsolationLevel.Serializable);
			try
			{
				mDeleteBillCmd = GetDeleteBillCmd();
				mDeleteBillCmd.Parameters[cBillCode_Parm].Value = billCode;
				mDeleteBillCmd.Parameters[tStamp_Parm].Value = billStamp;

				// When the stamp does not match, every statement in the batch affects zero rows,
				// so the count is zero and the update error rolls back.
				if(mDeleteBillCmd.ExecuteNonQuery() <= 0)
				{
					throw new AppException("System.Err.Update");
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

		/// <summary>
		/// 判断某版本下是否存在预算单据
		/// </summary>
		/// <param name="versionCode"></param>
		/// <returns></returns>
		public bool IsVersionHasRegulateBill(string versionCode)
		{
			// Counts headers of any iType and state in the version; only whether a row exists is
			// returned.
			string strsql = "select * from BG_RegulateBill where cVersionCode = @cVersionCode";

			Transaction.Open();
			try
			{
				SqlCommand sqlcmd = Transaction.NewCommand();
				sqlcmd.CommandType = CommandType.Text;
				sqlcmd.CommandText = strsql;
				sqlcmd.Parameters.AddWithValue(cVersionCode_Parm, ToParmValue(versionCode));
				SqlDataReader dr = sqlcmd.ExecuteReader();
				bool hasrow = dr.HasRows;
				dr.Close();
				return hasrow;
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

		public bool IsVersionHasNotAuditedRegulateBill(string versionCode)
		{
			string strsql = "select * from BG_RegulateBill as BGR where BGR.cVersionCode = @cVersionCode";
			// Only headers whose iState is 1 or 2 count.
			strsql += " and (BGR.iState = '1' or BGR.iState = '2')";
			Transaction.Open();
			try
			{
				SqlCommand sqlcmd = Transaction.NewCommand();
				sqlcmd.CommandType = CommandType.Text;
				sqlcmd.CommandText = strsql;
				sqlcmd.Parameters.AddWithValue(cVersionCode_Parm, ToParmValue(versionCode));
				SqlDataReader dr = sqlcmd.ExecuteReader();
				bool hasrow = dr.HasRows;
				dr.Close();
				return hasrow;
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
		/// 按权限检查当前的子成本中心数据项目(动态分析功能)
		/// </summary>
		/// <param name="xml">格式为
		///<Data>
		///<FormCode></FormCode>
		///<VersionCode></VersionCode>
		///<OrganCode></OrganCode>
		///<ItemGroups>
		///<ItemGroup>
		///<Archive Code="" Key="">会计期间</Archive>
		///<Archive Code="" Key="">场景</Archive>
		///<Archive Code="" Key="">流程</Archive>
		///<Item Code="">指标代号</Item>
		///<Target Code="">目标代号</Target>
		///</ItemGroup>
		///</ItemGroups>
		///</Data>
		///</param>
		/// <returns></returns>
		public string CheckOrganDatasForDynamic(string xml)
		{
			try
			{
				// Filters the ItemGroup elements of the input XML against the coordinate data of
				// the form and version. Groups with no matching data row are removed, and the
				// resulting XML is returned.
				Transaction.Open();
				ArrayList lstDel = new ArrayList();
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				XmlElement docElement = doc.DocumentElement;
				string formCode = docElement.SelectSingleNode("FormCode").InnerText;
				string versionCode = docElement.SelectSingleNode("VersionCode").InnerText;
				string organCode = docElement.SelectSingleNode("OrganCode").InnerText;
				XmlNode gps = docElement.SelectSingleNode("ItemGroups");
				// Each group's values start empty, so a missing Archive element leaves its key and
				// code as "".
				foreach(XmlNode node in gps.ChildNodes )
				{
					string timeKey = "";
					string timeCode = "";
					string sceKey="";
					string sceCode = "";
					string procKey="";
					string procCode="";
					string itemCode="";
					string targetCode="";
					XmlNodeList ars = node.SelectNodes("Archive");
					int idx = 1;
					foreach(XmlNode ar in ars)
					{
						// Archives are taken by position: the first gives the time key and code,
						// the second the scene pair, the third the process pair; any further
						// Archive elements are ignored.
						if (idx == 1)
						{
							timeKey = ar.Attributes["Key"].Value;
							timeCode = ar.Attributes["Code"].Value;
						}
						else if(idx == 2)
						{
							sceKey = ar.Attributes["Key"].Value;
							sceCode = ar.Attributes["Code"].Value;
						}
						else if(idx == 3)
						{
							procKey = ar.Attributes["Key"].Value;
							procCode = ar.Attributes["Code"].Value;
						}
						idx++;
						XmlNode item = node.SelectSingleNode("Item");
						itemCode = item.Attributes["Code"].Value;
						XmlNode target = node.SelectSingleNode("Target");
						targetCode = target.Attributes["Code"].Value;
					}
					
					// Coordinate data is loaded again for each group, because the request depends
					// on that group's time code.
					BudgetDataCell itemDatas = 
						new MakingServiceAccess(this.GetLoginData(), this.Transaction).GetCoordinateConstitute(versionCode, formCode, timeCode, false);

					// Rows are indexed by the key DataTypeConvert.GetBudgetDataKey builds; when
					// two rows give the same key, only the first is kept.
					Hashtable itemDic = new Hashtable();
					foreach(DataRow row in ((DataSet)itemDatas).Tables[0].Rows)
					{
						String key = DataTypeConvert.GetBudgetDataKey(row);
						if(!itemDic.Contains(key))
							itemDic.Add(key,row);
					}
					// The lookup key joins the codes with apostrophes and ends with one. Item I1,
					// target T1, archives (K1,C1), (K2,C2), (K3,C3) and version V1 give
					// "I1'T1'K1'C1'K2'C2'K3'C3'V1'", which must equal the row key exactly.
					string key1 = itemCode + "'" + targetCode + "'" 
						+ timeKey + "'" + timeCode + "'" 
						+ sceKey + "'" + sceCode + "'" 
						+ procKey + "'" + procCode + "'"
						+ versionCode + "'";
					if(!itemDic.Contains(key1))
						lstDel.Add(node);
				}
				// Groups are removed only after the loop, because removing children while
				// enumerating gps.ChildNodes would change the list being walked.
				foreach(XmlNode node in lstDel)
					gps.RemoveChild(node);
				return doc.InnerXml;
			}
			catch (Exception Error)
			{
				if (Error.Message.IndexOf("lock") > 0)
					throw new AppException("Making.5555");
				throw Error;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// 获得当前指标构成相关的调整单
		/// </summary>
		/// <param name="bo"></param>
		/// <returns></returns>
		public Regulatebill GetRegulatebillByConstitutes(Regulatebills bo, string versionCode)
		{
			//取得相同构成数据并且当前不是本单的调整单
			string strSql = @"select * from BG_Regulatebill where cBillCode in (select distinct cBillCode from BG_Regulatebills where
   cItemCode = @itemCode AND cTargetCode = @targetCode AND cCaliberKey1 = @caliberKey1 AND cCaliberCode1 = @caliberCode1 AND cCaliberKey2 = @caliberKey2 AND 
	cCaliberCode2 = @caliberCode2 AND cCaliberKey3 = @caliberKey3 AND cCaliberCode3 = @caliberCode3 AND iPeriod = @period
   and cBillCode <> @billCode)
AND cVersionCode = @versionCode
order by iState";
			// Finds the header of another bill in the version with a detail row that has the same
			// item, target, caliber keys and codes and period as bo. The result is sorted by
			// iState; no exceptions are caught here, and the transaction is closed in finally.
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = strSql;
				// Each value is bound as it is, so a null property on bo would leave its parameter
				// without a value.
				cmd.Parameters.AddWithValue("@itemCode", bo.ItemCode);
				cmd.Parameters.AddWithValue("@targetCode", bo.TargetCode);
				cmd.Parameters.AddWithValue("@caliberKey1", bo.CaliberKey1);
				cmd.Parameters.AddWithValue("@caliberKey2", bo.CaliberKey2);
				cmd.Parameters.AddWithValue("@caliberKey3", bo.CaliberKey3);
				cmd.Parameters.AddWithValue("@caliberCode1", bo.CaliberCode1);
				cmd.Parameters.AddWithValue("@caliberCode2", bo.CaliberCode2);
				cmd.Parameters.AddWithValue("@caliberCode3", bo.CaliberCode3);
				cmd.Parameters.AddWithValue("@period", bo.Period);
				cmd.Parameters.AddWithValue("@versionCode", versionCode);
				cmd.Parameters.AddWithValue("@billCode", bo.BillCode);
				SqlDataReader dr = cmd.ExecuteReader();
				Regulatebill item = new Regulatebill();
				// Only the first header, the one with the lowest iState, is bound, with bindType
				// "" because select * returns no joined names; null is returned when no other bill
				// matches.
				if (dr.Read())
				{
					item = this.BindRegulatebill(dr, "");
					dr.Close();
					return item;
				}
				dr.Close();
				return null;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		#endregion
	}
}
