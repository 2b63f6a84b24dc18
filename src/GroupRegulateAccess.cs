/*
 * Reads and writes budget adjustment bills: BG_RegulateBill headers and their BG_RegulateBills
 * detail rows, including group bills that other bills are gathered under. Private Get…Cmd builders
 * create a command on the shared Transaction wrapper, store it in the matching m…Cmd field and
 * return it. The Bind… methods turn reader rows into Regulatebill and Regulatebills objects.
 * Public readers run one or two queries, attach detail rows to headers by bill code, and close the
 * wrapper in finally. Writers run under a Serializable transaction, treat any statement that
 * touches no rows as failure, and often match the caller's tStamp text, so a row changed since
 * loading aborts everything.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Utility;
using SELSARO.U8.Budget.SystemFramework.DataExchange;
using SELSARO.U8.Budget.BO;
using Microsoft.Win32;
using System.Xml;
using System.Resources;


namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// All SQL goes through commands from Transaction.NewCommand, the wrapper handed to AccessBase.
    /// Each public method brackets its work with Transaction.Open and Transaction.Close, and the
    /// writers also call Begin and then Commit or RollBack. The m…Cmd fields hold only the command
    /// built most recently, so a later builder call replaces the earlier command.
    /// </summary>
    public class GroupRegulateAccess : AccessBase
    {
        /// <summary>
        /// These parameter names are written into SQL text and also used as keys into
        /// SqlCommand.Parameters, so each one must match its placeholder character for character.
        /// cPeriod_Parm binds the iPeriod column in the detail insert.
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
        private const string cPeriod_Parm = "@cPeriod";
        private const string fOldValue_Parm = "@fOldValue";
        private const string fNewValue_Parm = "@fNewValue";
        private const string cOldValue_Parm = "@cOldValue";
        private const string cNewValue_Parm = "@cNewValue";
        private const string cReason_Parm = "@cReason";
        private const string iCol_Parm = "@iCol";
        private const string iRow_Parm = "@iRow";

        /// <summary>
        /// Column names read from SqlDataReader by name. The reader's indexer throws
        /// IndexOutOfRangeException when a name is not in the result, so every column a Bind method
        /// reads must appear in each SELECT whose rows reach it.
        /// </summary>
        private const string cBillCode_Field = "cBillCode";
        private const string dRegulateDate_Field = "dRegulateDate";
        private const string cFormCode_Field = "cFormCode";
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
        /// <summary>
        /// Only the BG_Form join in the GetLoadBillCmd overloads returns this column, so
        /// BindRegulatebill reads it only when bindType is "all".
        /// </summary>
        private const string iMoneyUnit_Field = "iMoneyUnit";
        private const string cUpOrganCode_Field = "cUpOrganCode";
        private const string tStamp_Field = "tStamp";
        private const string cRBId_Field = "cRBId";
        private const string cItemCode_Field = "cItemCode";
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

        /// <summary>
		/// 用于从数据库中取调剂单的SqlCommand对象
		/// </summary>  
		/// <returns>SqlCommand对象</returns>
		private SqlCommand mLoadBillCmd;
        /// <summary>
        /// Builds the header query for every bill whose iType equals strBillType, in bill-code
        /// order. The left joins add the form name, money unit and version name, and they keep a
        /// bill whose form or version row is missing; those columns then come back null. The
        /// command is stored in mLoadBillCmd, which GetBillCollectionByGroupBillCode also
        /// overwrites.
        /// </summary>
        private SqlCommand GetLoadBillCmd()
        {
            mLoadBillCmd = Transaction.NewCommand();
            mLoadBillCmd.CommandType = CommandType.Text;
            string strSQL = "select distinct(R.cBillCode),R.dRegulateDate,";
            strSQL += "R.cFormCode,Form.cFormName,Form.iMoneyUnit,R.cVersionCode,Version.cVersionName,";
            strSQL += "R.cOrganCode,R.cOrganizer,R.cSubmit,R.cAuditor,R.cAuditOpinion,R.iType,R.iState,R.cGroupBillCode,R.cUpOrganCode,";
            // The tStamp column is cast to money and then to nvarchar with style 2, which gives
            // text with four decimal places and no separators. Callers hold this text in Stamp and
            // pass it back, and the updates below compare it against the same conversion.
            strSQL += "CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp";
            strSQL += " from BG_RegulateBill as R left outer join BG_Form as Form on Form.cFormCode = R.cFormCode ";
            strSQL += " left outer join BG_Version as Version on Version.cVersionCode = R.cVersionCode ";
            // strBillType is a fixed field value, so the filter is joined into the SQL text rather
            // than bound as a parameter. With the value "2", only rows with iType 2 are returned.
            strSQL += " where R.iType = " + strBillType;
            strSQL += " order by R.cBillCode";

            mLoadBillCmd.CommandText = strSQL;
            return mLoadBillCmd;
        }

        /// <summary>
        /// 根据编码取调剂单
        /// </summary>
        /// <param name="billcode">调剂单编号</param>
        /// <returns>SqlCommand对象</returns>
        private SqlCommand mLoadBillByCodeCmd;
        /// <summary>
        /// Same columns as the parameterless overload, but filtered by bill code instead of type,
        /// so it finds a bill of any iType. Contains and GetGroupRegulateBillAndBills depend on
        /// this.
        /// </summary>
        private SqlCommand GetLoadBillCmd(string billcode)
        {
            string strSQL = "select distinct(R.cBillCode),R.dRegulateDate,";
            strSQL += "R.cFormCode,Form.cFormName,Form.iMoneyUnit,R.cVersionCode,Version.cVersionName,";
            strSQL += "R.cOrganCode,R.cOrganizer,R.cSubmit,R.cAuditor,R.cAuditOpinion,R.iType,R.iState,R.cGroupBillCode,R.cUpOrganCode,";
            strSQL += "CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp";
            strSQL += " from BG_RegulateBill as R left outer join BG_Form as Form on Form.cFormCode = R.cFormCode ";
            strSQL += " left outer join BG_Version as Version on Version.cVersionCode = R.cVersionCode ";
            strSQL += " where R.cBillCode = @cBillCode";
            strSQL += " order by R.cBillCode";

            mLoadBillByCodeCmd = Transaction.NewCommand();
            mLoadBillByCodeCmd.CommandType = CommandType.Text;
            mLoadBillByCodeCmd.CommandText = strSQL;
            // AddStringParm sends a null code as an empty string, so a null billcode looks for a
            // bill whose code is ''.
            AddStringParm(mLoadBillByCodeCmd, cBillCode_Parm, billcode);

            return mLoadBillByCodeCmd;
        }

        /// <summary>
        /// 取得所有调剂单的数据（明细）
        /// <param>Name="????">返回类型：SqlCommand</param>
        /// </summary>
        /// <returns>SqlCommand对象</returns>
        private SqlCommand mLoadBillsCmd;
        /// <summary>
        /// Loads the detail rows of every bill whose header iType equals strBillType, together with
        /// item names and target aliases, as one flat list in item, target, caliber and period
        /// order. Rows are not grouped by bill.
        /// </summary>
        private SqlCommand GetLoadBillsCmd()
        {
            string strSQL = "select ";
            // DISTINCT covers the whole select list; the parentheses around R.cRBId do not narrow
            // it. It removes only rows that the joins duplicated exactly.
            strSQL += "distinct(R.cRBId),R.cBillCode,R.cItemCode,Item.cItemName,R.cTargetCode,Tar.cTargetAlias,";
            strSQL += "R.cCaliberKey1,R.cCaliberCode1,R.cCaliberKey2,R.cCaliberCode2,R.cCaliberKey3,R.cCaliberCode3,";
            strSQL += "R.iPeriodType,R.iPeriod,R.fOldValue,R.fNewValue,R.cOldValue,R.cNewValue,R.cReason,R.iCol,R.iRow,R.cFormCode,";
            strSQL += "CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp";
            strSQL += " from BG_RegulateBills as R ";
            strSQL += " left outer join BG_Item as Item on R.cItemCode = Item.cItemCode ";
            strSQL += " left outer join BG_Target_Res as Tar on R.cTargetCode = Tar.cTargetCode ";
            strSQL += " left outer join BG_RegulateBill as RB on R.cBillCode = RB.cBillCode ";
            strSQL += " and Tar.cLangID = dbo.UDF_GetLocaleID()";
            // Because the WHERE clause tests a column of the left-joined RB, a detail row that has
            // no matching header row drops out of the result.
            strSQL += " where RB.iType = " + strBillType;
            strSQL += " order by R.cItemCode,R.cTargetCode,R.cCaliberCode1,R.cCaliberCode2,R.cCaliberCode3,R.iPeriod";

            mLoadBillsCmd = Transaction.NewCommand();
            mLoadBillsCmd.CommandType = CommandType.Text;
            mLoadBillsCmd.CommandText = strSQL;

            return mLoadBillsCmd;
        }

        /// <summary>
        /// 根据编码取调剂单
        /// </summary>
        /// <param name="billcode">调剂单编号</param>
        /// <returns>SqlCommand对象</returns>
        private SqlCommand mLoadBillsByCodeCmd;
        /// <summary>
        /// Loads the detail rows of one bill code. The target join also requires Tar.cLangID to
        /// equal dbo.UDF_GetLocaleID(), so only the alias for that locale is joined. A target with
        /// no alias row for the locale still yields its detail row, with a null alias.
        /// </summary>
        private SqlCommand GetLoadBillsCmd(string billcode)
        {
            string strSQL = "select ";
            strSQL += "distinct(R.cRBId),R.cBillCode,R.cItemCode,Item.cItemName,R.cTargetCode,Tar.cTargetAlias,";
            strSQL += "R.cCaliberKey1,R.cCaliberCode1,R.cCaliberKey2,R.cCaliberCode2,R.cCaliberKey3,R.cCaliberCode3,";
            strSQL += "R.iPeriodType,R.iPeriod,R.fOldValue,R.fNewValue,R.cOldValue,R.cNewValue,R.cReason,R.iCol,R.iRow,R.cFormCode,";
            strSQL += "CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp";
            strSQL += " from BG_RegulateBills as R ";
            strSQL += " left outer join BG_Item as Item on R.cItemCode = Item.cItemCode ";
            strSQL += " left outer join BG_Target_Res as Tar on R.cTargetCode = Tar.cTargetCode ";
            strSQL += " and Tar.cLangID = dbo.UDF_GetLocaleID()";
            strSQL += " left outer join BG_RegulateBill as RB on R.cBillCode = RB.cBillCode ";
            strSQL += " where R.cBillCode = @cBillCode";
            strSQL += " order by R.cItemCode,R.cTargetCode,R.cCaliberCode1,R.cCaliberCode2,R.cCaliberCode3,R.iPeriod";
            mLoadBillsByCodeCmd = Transaction.NewCommand();
            mLoadBillsByCodeCmd.CommandType = CommandType.Text;
            mLoadBillsByCodeCmd.CommandText = strSQL;
            AddStringParm(mLoadBillsByCodeCmd, cBillCode_Parm, billcode);

            return mLoadBillsByCodeCmd;
        }

        /// <summary>
        /// 将一条调剂单数据插入数据库的command对象创建方法
        /// <param>Name="bill">调剂单对象</param>
        /// <param Name="????">返回类型：SqlCommand</param>
        /// </summary>
        private SqlCommand mInsertBillCmd;
        /// <summary>
        /// Prepares a call to the stored procedure BG_Regulate_InsertGroupBill. bill.BillCode is
        /// never sent, because cBillCode is an output parameter filled by the procedure.
        /// InsertGroupRegulateBill reads the new code from mInsertBillCmd after running the
        /// command, which works only because this method stores the command in that field before
        /// returning it.
        /// </summary>
        private SqlCommand GetInsertBillCmd(Regulatebill bill)
        {
            mInsertBillCmd = Transaction.NewCommand();
            mInsertBillCmd.CommandType = CommandType.StoredProcedure;
            mInsertBillCmd.CommandText = "BG_Regulate_InsertGroupBill";
            mInsertBillCmd.Parameters.Add(cBillCode_Parm, SqlDbType.NVarChar, 22);
            mInsertBillCmd.Parameters.Add(dRegulateDate_Parm, SqlDbType.DateTime, 16);
            mInsertBillCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);
            mInsertBillCmd.Parameters.Add(cVersionCode_Parm, SqlDbType.NVarChar, 6);
            mInsertBillCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar, 20);
            mInsertBillCmd.Parameters.Add(cOrganizer_Parm, SqlDbType.NVarChar, 20);
            mInsertBillCmd.Parameters.Add(cSubmit_Parm, SqlDbType.NVarChar, 20);
            mInsertBillCmd.Parameters.Add(cAuditor_Parm, SqlDbType.NVarChar, 20);
            mInsertBillCmd.Parameters.Add(cAuditOpinion_Parm, SqlDbType.NVarChar, 1000);
            mInsertBillCmd.Parameters.Add(iType_Parm, SqlDbType.SmallInt);
            mInsertBillCmd.Parameters.Add(iState_Parm, SqlDbType.SmallInt);
            mInsertBillCmd.Parameters.Add(cGroupBillCode_Parm, SqlDbType.NVarChar, 22);
            mInsertBillCmd.Parameters.Add(cUpOrganCode_Parm, SqlDbType.NVarChar, 18);
            mInsertBillCmd.Parameters.Add(tStamp_Parm, SqlDbType.VarChar, 40);

            // Output directions must be set before execution. After ExecuteNonQuery, the values
            // the procedure assigns to @cBillCode and @tStamp can then be read from Parameters.
            mInsertBillCmd.Parameters[cBillCode_Parm].Direction = ParameterDirection.Output;
            mInsertBillCmd.Parameters[tStamp_Parm].Direction = ParameterDirection.Output;

            // Only input parameters receive values; @cBillCode and @tStamp are left for the
            // procedure to fill.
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

            return mInsertBillCmd;
        }

        /// <summary>
        /// 将对象数据插入数据库的command对象创建方法
        /// <param>Name="bills">调剂单明细对象</param>
        /// <param Name="????">返回类型：SqlCommand</param>
        /// </summary>
        private SqlCommand mInsertBillsCmd;
        /// <summary>
        /// Builds a plain INSERT for one detail row. bills.BillCode must already hold the header's
        /// code; InsertGroupRegulateBill sets it to the newly created code before calling this.
        /// cRBId and tStamp are not in the column list, so the insert never supplies them.
        /// </summary>
        private SqlCommand GetInsertBillsCmd(Regulatebills bills)
        {
            mInsertBillsCmd = Transaction.NewCommand();
            mInsertBillsCmd.CommandType = CommandType.Text;
            string strSQL = "insert into BG_RegulateBills(cBillCode,cItemCode,cTargetCode,";
            strSQL += "cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,cCaliberKey3,cCaliberCode3,";
            strSQL += "iPeriodType,iPeriod,fOldValue,fNewValue,cOldValue,cNewValue,cReason,iCol,iRow,cFormCode)";
            strSQL += " values (@cBillCode,@cItemCode,@cTargetCode,";
            strSQL += "@cCaliberKey1,@cCaliberCode1,@cCaliberKey2,@cCaliberCode2,@cCaliberKey3,@cCaliberCode3,";
            strSQL += "@iPeriodType,@cPeriod,@fOldValue,@fNewValue,";
            strSQL += "@cOldValue,@cNewValue,@cReason,";
            strSQL += "@iCol,@iRow,@cFormCode)";
            mInsertBillsCmd.CommandText = strSQL;

            // Each parameter is given an explicit SQL type and size here, and a value further
            // down. The value list in strSQL must name every parameter added here.
            mInsertBillsCmd.Parameters.Add(cBillCode_Parm, SqlDbType.NVarChar, 22);
            mInsertBillsCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
            mInsertBillsCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NChar, 8);
            mInsertBillsCmd.Parameters.Add(cCaliberKey1_Parm, SqlDbType.NVarChar, 20);
            mInsertBillsCmd.Parameters.Add(cCaliberCode1_Parm, SqlDbType.NVarChar, 90);
            mInsertBillsCmd.Parameters.Add(cCaliberKey2_Parm, SqlDbType.NVarChar, 20);
            mInsertBillsCmd.Parameters.Add(cCaliberCode2_Parm, SqlDbType.NVarChar, 90);
            mInsertBillsCmd.Parameters.Add(cCaliberKey3_Parm, SqlDbType.NVarChar, 20);
            mInsertBillsCmd.Parameters.Add(cCaliberCode3_Parm, SqlDbType.NVarChar, 90);
            mInsertBillsCmd.Parameters.Add(iPeriodType_Parm, SqlDbType.SmallInt);
            mInsertBillsCmd.Parameters.Add(cPeriod_Parm, SqlDbType.SmallInt);
            mInsertBillsCmd.Parameters.Add(fOldValue_Parm, SqlDbType.Decimal, 13);
            mInsertBillsCmd.Parameters.Add(fNewValue_Parm, SqlDbType.Decimal, 13);
            mInsertBillsCmd.Parameters.Add(cOldValue_Parm, SqlDbType.NVarChar, 256);
            mInsertBillsCmd.Parameters.Add(cNewValue_Parm, SqlDbType.NVarChar, 256);
            mInsertBillsCmd.Parameters.Add(cReason_Parm, SqlDbType.NVarChar, 1000);
            mInsertBillsCmd.Parameters.Add(iCol_Parm, SqlDbType.Int);
            mInsertBillsCmd.Parameters.Add(iRow_Parm, SqlDbType.Int);
            mInsertBillsCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar, 10);

            mInsertBillsCmd.Parameters[cBillCode_Parm].Value = bills.BillCode;
            mInsertBillsCmd.Parameters[cItemCode_Parm].Value = bills.ItemCode;
            mInsertBillsCmd.Parameters[cTargetCode_Parm].Value = bills.TargetCode;
            mInsertBillsCmd.Parameters[cCaliberKey1_Parm].Value = bills.CaliberKey1;
            mInsertBillsCmd.Parameters[cCaliberCode1_Parm].Value = bills.CaliberCode1;
            mInsertBillsCmd.Parameters[cCaliberKey2_Parm].Value = bills.CaliberKey2;
            mInsertBillsCmd.Parameters[cCaliberCode2_Parm].Value = bills.CaliberCode2;
            mInsertBillsCmd.Parameters[cCaliberKey3_Parm].Value = bills.CaliberKey3;
            mInsertBillsCmd.Parameters[cCaliberCode3_Parm].Value = bills.CaliberCode3;
            mInsertBillsCmd.Parameters[iPeriodType_Parm].Value = bills.PeriodType;
            mInsertBillsCmd.Parameters[cPeriod_Parm].Value = bills.Period;
            // Both the decimal pair and the text pair of old and new values are written for every
            // row, each passed through DataTypeConvert before binding.
            mInsertBillsCmd.Parameters[fOldValue_Parm].Value = DataTypeConvert.ConvertToDecimal(bills.DOldValue);
            mInsertBillsCmd.Parameters[fNewValue_Parm].Value = DataTypeConvert.ConvertToDecimal(bills.DNewValue);
            mInsertBillsCmd.Parameters[cOldValue_Parm].Value = DataTypeConvert.ConvertToString(bills.SOldValue);
            mInsertBillsCmd.Parameters[cNewValue_Parm].Value = DataTypeConvert.ConvertToString(bills.SNewValue);
            mInsertBillsCmd.Parameters[cReason_Parm].Value = bills.Reason;
            mInsertBillsCmd.Parameters[iCol_Parm].Value = bills.Col;
            mInsertBillsCmd.Parameters[iRow_Parm].Value = bills.Row;
            mInsertBillsCmd.Parameters[cFormCode_Parm].Value = bills.FormCode;

            return mInsertBillsCmd;
        }

        /// <summary>
        /// Rebuilt by DeleteGroupRegulateByBillCodeAndStamp on each call; they hold the delete
        /// commands for the detail rows and for the header.
        /// </summary>
        private SqlCommand mDeleteBillCmd;
        private SqlCommand mDeleteBillsCmd;

        /// <summary>
        /// Replaced with a new command by each update path (InsertGroupRegulateBill, the delete's
        /// member loop, and both state updates), sometimes once per loop pass.
        /// </summary>
        private SqlCommand mUpdateBillCmd;

        /// <summary>
        /// A header SELECT with no form or version joins and no WHERE clause; callers append a join
        /// or a WHERE that refer to alias R. It lacks cFormName, cVersionName and iMoneyUnit, so
        /// rows from queries built on it must be bound with a bindType other than "all".
        /// </summary>
        private string strLoadBillCmd = "select R.cBillCode,R.dRegulateDate,R.cFormCode,R.cVersionCode,R.cOrganCode,R.cOrganizer,R.cSubmit,R.cAuditor,R.cAuditOpinion,R.iType,R.iState,R.cGroupBillCode,R.cUpOrganCode,CONVERT(nvarchar, CONVERT(money, R.tStamp), 2) AS tStamp from BG_Regulatebill as R ";
        /// <summary>
        /// The iType value joined into GetLoadBillCmd(), GetLoadBillsCmd() and
        /// GetNotUpGroupRegulateBillByVersionCode. The queries for the bills that get grouped use
        /// the literal iType = 1 instead.
        /// </summary>
        private string strBillType = "2";
        /// <summary>
        /// Both arguments go to AccessBase, and the Transaction used by every method here comes
        /// from that base.
        /// </summary>
        public GroupRegulateAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {

        }

        /// <summary>
        /// 给命令对象添加字符串参数
        /// </summary>
        /// <param name="cmd">SqlCommand对象</param>
        /// <param name="parmName">参数名</param>
        /// <param name="value">参数值</param>
        private void AddStringParm(SqlCommand cmd, string parmName, string value)
        {
            // No size is given, so SqlClient sizes the NVarChar parameter from its value. A null
            // value becomes '' rather than DBNull, so it compares equal to empty-string columns
            // instead of matching nothing.
            cmd.Parameters.Add(parmName, SqlDbType.NVarChar);
            cmd.Parameters[parmName].Value = (value == null) ? string.Empty : value;
        }

        /// <summary>
        /// 绑定调剂对象值
        /// </summary>
        /// <param name="dr">SQLDataReader</param>
        /// <param name="bindType">绑定类型</param>
        /// <returns>返回调剂对象</returns>
        private Regulatebill BindRegulatebill(SqlDataReader dr, string bindType)
        {
            // Maps one reader row to a header object by column name. Convert.ToString turns a
            // DBNull into an empty string. Convert.ToDateTime throws on DBNull, so every loaded
            // header needs a dRegulateDate.
            Regulatebill bill = new Regulatebill();
            bill.BillCode = Convert.ToString(dr[cBillCode_Field]);
            bill.RegulateDate = Convert.ToDateTime(dr[dRegulateDate_Field]);
            bill.FormCode = Convert.ToString(dr[cFormCode_Field]);
            bill.VersionCode = Convert.ToString(dr[cVersionCode_Field]);
            // "all" is passed only for rows from the GetLoadBillCmd overloads, the only header
            // queries here that join the form and version columns. Any other value skips these
            // three reads.
            if (bindType == "all")
            {
                bill.FormName = DataTypeConvert.ConvertToString(dr[cFormName_Field]);
                bill.VersionName = DataTypeConvert.ConvertToString(dr[cVersionName_Field]);
                bill.MoneyUnit = DataTypeConvert.ConvertToInt32(dr[iMoneyUnit_Field]);
            }
            bill.OrganCode = Convert.ToString(dr[cOrganCode_Field]);
            bill.Organizer = Convert.ToString(dr[cOrganizer_Field]);
            bill.Submit = Convert.ToString(dr[cSubmit_Field]);
            bill.Auditor = Convert.ToString(dr[cAuditor_Field]);
            bill.AuditOpinion = Convert.ToString(dr[cAuditOpinion_Field]);
            // iType and iState are read as 16-bit values and then widened to int.
            bill.Type = (int)DataTypeConvert.ConvertToInt16(dr[iType_Field]);
            bill.State = (int)DataTypeConvert.ConvertToInt16(dr[iState_Field]);
            bill.GroupBillCode = Convert.ToString(dr[cGroupBillCode_Field]);
            bill.UpOrganCode = Convert.ToString(dr[cUpOrganCode_Field]);
            // Stamp keeps the converted tStamp text unchanged, so it can be handed back for the
            // stamp-checked delete and update statements.
            bill.Stamp = Convert.ToString(dr[tStamp_Field]);


            return bill;
        }

        /// <summary>
        /// 绑定调剂对象值
        /// </summary>
        /// <param name="dr">SQLDataReader</param>
        /// <param name="bindType">绑定类型</param>
        /// <returns>返回调剂对象</returns>
        private Regulatebills BindRegulatebills(SqlDataReader dr, string bindType)
        {
            // Maps one detail row. Callers pass "all" for the GetLoadBillsCmd overloads, which
            // join item and target names. They pass "" for the select * queries, whose rows carry
            // only BG_Regulatebills' own columns.
            Regulatebills bills = new Regulatebills();
            bills.RBId = Convert.ToString(dr[cRBId_Field]);
            bills.BillCode = Convert.ToString(dr[cBillCode_Field]);
            bills.ItemCode = Convert.ToString(dr[cItemCode_Field]);
            bills.TargetCode = Convert.ToString(dr[cTargetCode_Field]);
            if (bindType == "all")
            {
                bills.ItemName = DataTypeConvert.ConvertToString(dr[cItemName_Field]);
                bills.TargetAlias = DataTypeConvert.ConvertToString(dr[cTargetAlias_Field]);
            }
            bills.CaliberKey1 = Convert.ToString(dr[cCaliberKey1_Field]);
            bills.CaliberCode1 = Convert.ToString(dr[cCaliberCode1_Field]);
            bills.CaliberKey2 = Convert.ToString(dr[cCaliberKey2_Field]);
            bills.CaliberCode2 = Convert.ToString(dr[cCaliberCode2_Field]);
            bills.CaliberKey3 = Convert.ToString(dr[cCaliberKey3_Field]);
            bills.CaliberCode3 = Convert.ToString(dr[cCaliberCode3_Field]);
            // Period comes from the iPeriod column; on insert the same value is bound through
            // @cPeriod.
            bills.Period = (int)DataTypeConvert.ConvertToInt16(dr[iPeriod_Field]);
            bills.PeriodType = (int)DataTypeConvert.ConvertToInt16(dr[iPeriodType_Field]);
            bills.DOldValue = DataTypeConvert.ConvertToDecimal(dr[fOldValue_Field]);
            bills.DNewValue = DataTypeConvert.ConvertToDecimal(dr[fNewValue_Field]);
            bills.SOldValue = Convert.ToString(dr[cOldValue_Field]);
            bills.SNewValue = Convert.ToString(dr[cNewValue_Field]);
            bills.Reason = Convert.ToString(dr[cReason_Field]);
            // Col and Row are read through a 16-bit conversion, although the insert binds them as
            // Int.
            bills.Col = (int)DataTypeConvert.ConvertToInt16(dr[iCol_Field]);
            bills.Row = (int)DataTypeConvert.ConvertToInt16(dr[iRow_Field]);
            // FormCode goes through DataTypeConvert, unlike the other string fields, which use
            // Convert.ToString.
            bills.FormCode = DataTypeConvert.ConvertToString(dr[cFormCode_Field]);
            bills.Stamp = Convert.ToString(dr[tStamp_Field]);

            return bills;
        }

        #region "外部使用方法"

        /// <summary>
        /// 是否存在指定调剂单
        /// </summary>
        /// <param name="billcode">单据编号</param>
        /// <returns>bool</returns>
        public bool Contains(string billcode)
        {
            // Answers by running the by-code header query and checking for a first row. That query
            // has no iType filter, so a bill of any type with this code counts. The reader is
            // closed on both return paths, and finally closes the wrapper even if ExecuteReader
            // throws.
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadBillCmd(billcode).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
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
        /// 取得所有调剂单集合
        /// </summary>
        /// <returns>RegulatebillCollection调剂单节点集合</returns>
        public RegulatebillCollection GetGroupRegulatebillCollection()
        {
            // Returns every header whose iType equals strBillType, in bill-code order, bound with
            // "all" so form and version names are filled. Details are not attached, and the
            // collection is empty when no bill matches.
            Transaction.Open();
            try
            {
                RegulatebillCollection coll = new RegulatebillCollection();
                SqlDataReader dr = GetLoadBillCmd().ExecuteReader();
                while (dr.Read())
                {
                    coll.Add(BindRegulatebill(dr, "all"));
                }
                dr.Close();
                return coll;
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
        /// 取得所有调剂单集全
        /// </summary>
        /// <returns>RegulatebillsCollection调剂单节点集合</returns>
        public RegulatebillsCollection GetGroupRegulatebillsCollection()
        {
            // Returns the detail rows of all strBillType headers as one flat collection, in the
            // query's item, target, caliber and period order, without attaching them to headers.
            Transaction.Open();
            try
            {
                RegulatebillsCollection coll = new RegulatebillsCollection();
                SqlDataReader dr = GetLoadBillsCmd().ExecuteReader();
                while (dr.Read())
                {
                    Regulatebills bills = BindRegulatebills(dr, "all");
                    coll.Add(bills);
                }
                dr.Close();
                return coll;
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
        /// 取得指定调剂单
        /// </summary>
        /// <param name="billcode">单据编号</param>
        /// <returns>Regulatebill调剂单节点对象</returns>
        public Regulatebill GetGroupRegulateBillAndBills(string billcode)
        {
            // Loads one bill and attaches its details. If the header query returns several rows,
            // the last one wins. If it returns none, a new Regulatebill is returned, and any
            // detail rows with that code are still added to its Bills.
            Transaction.Open();
            try
            {
                Regulatebill bill = new Regulatebill();
                SqlDataReader dr = GetLoadBillCmd(billcode).ExecuteReader();
                while (dr.Read())
                {
                    bill = BindRegulatebill(dr, "all");
                }
                // The first reader must be closed before the second command runs. A connection
                // without multiple active result sets refuses to execute while a reader is still
                // open.
                dr.Close();
                SqlDataReader dr2 = GetLoadBillsCmd(billcode).ExecuteReader();
                while (dr2.Read())
                {
                    Regulatebills bills = BindRegulatebills(dr2, "all");
                    bill.Bills.Add(bills);
                }
                dr2.Close();

                return bill;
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
        /// (合并调剂)获取本部门之外，还可以合并调剂的单据
        /// </summary>
        /// <param name="versionCode">预算方案档案号</param>
        /// <returns>Regulatebill调剂单对象集合</returns>
        public Regulatebill GetNotUpGroupRegulateBillByVersionCode(string versionCode)
        {
            // Finds the single bill with state 5 and type strBillType for the given version. With
            // no match it returns a new Regulatebill whose fields keep their defaults, so callers
            // must check it. With two or more matches it throws "Regulate.HasMoreNotUpGroupBill".
            Transaction.Open();
            try
            {
                #region 组合SQL语句
                Regulatebill bill = new Regulatebill();
                string strSQL = this.strLoadBillCmd + " where R.cVersionCode = @cVersionCode and R.iState = 5 and R.iType = " + this.strBillType;
                //创建查询调剂单的命令对象
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSQL;
                AddStringParm(cmd, cVersionCode_Parm, versionCode);

                SqlDataReader dr = cmd.ExecuteReader();
                int count = 0;
                while (dr.Read())
                {
                    // bindType "" is required because strLoadBillCmd does not select the joined
                    // name and money-unit columns.
                    bill = BindRegulatebill(dr, "");
                    count += 1;
                }
                dr.Close();
                // The check runs only after all rows are read and the reader closed. For example,
                // two matching rows leave count at 2 and raise the AppException, which finally
                // still follows with Transaction.Close.
                if (count > 1) throw new AppException("Regulate.HasMoreNotUpGroupBill");
                return bill;
            }
            #endregion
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
        ///  获取预算调剂单集合(上报处理)
        /// </summary>
        /// <param name="versionCode">预算方案档案号</param>
        /// <returns>Regulatebill调剂单对象集合</returns>
        public RegulatebillCollection GetBillCollectionByVersionCode(string versionCode)
        {
            #region 组合SQL语句
            //筛选出已审核未上报的(iState=3)预算调剂单信息
            string strSQL = this.strLoadBillCmd + " left outer join BG_Form as F on R.cFormCode = F.cFormCode ";
            // The join to BG_Form with F.iSource = 0 in WHERE drops bills whose form row is
            // missing. The remaining filters select type 1 bills in state 3 for the version whose
            // cGroupBillCode is still '', which is the column InsertGroupRegulateBill fills. Rows
            // come back in tStamp order.
            strSQL += " where F.iSource = 0 and R.iType = 1 ";
            strSQL += " and R.iState = 3 and R.cVersionCode = @cVersionCode";
            strSQL += " and R.cGroupBillCode = '' ";
            strSQL += " order by R.tStamp";
            #endregion

            Transaction.Open();
            try
            {
                //创建查询调剂单的命令对象
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSQL;
                AddStringParm(cmd, cVersionCode_Parm, versionCode);
                //新建单据对象集合
                RegulatebillCollection coll = new RegulatebillCollection();
                //读取结果
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    coll.Add(BindRegulatebill(dr, ""));
                }
                dr.Close();
                return coll;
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
        ///  获取预算调剂单及单据的明细集合(上报处理)
        /// </summary>
        /// <param name="versionCode">预算方案档案号</param>
        /// <returns>Regulatebill调剂单对象集合</returns>
        public RegulatebillsCollection GetBillsCollectionByVersionCode(string versionCode)
        {
            #region 组合SQL语句
            //筛选出已审核未上报的(iState=3)预算调剂单信息
            string strBill = "select * from BG_Regulatebills where cBillCode in ( ";
            // Selects the details of exactly the headers GetBillCollectionByVersionCode returns,
            // using a subquery with the same filter, so the two filters must change together. Rows
            // are returned flat, and callers match them to headers by BillCode.
            strBill += " select cBillCode from BG_Regulatebill as R ";
            strBill += " left outer join BG_Form as F on R.cFormCode = F.cFormCode ";
            strBill += " where F.iSource = 0 and R.iType = 1 and R.iState = 3 and R.cVersionCode = @cVersionCode";
            strBill += " and R.cGroupBillCode = '') order by cItemCode,cTargetCode,cCaliberCode1,cCaliberCode2,cCaliberCode3,iPeriod";
            #endregion

            // The SQL text is built before Open, so only command creation and execution sit inside
            // the try.
            Transaction.Open();
            try
            {
                //创建查询调剂单的命令对象
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strBill;
                AddStringParm(cmd, cVersionCode_Parm, versionCode);
                //新建单据对象集合
                RegulatebillsCollection collBill = new RegulatebillsCollection();
                //读取结果
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    collBill.Add(BindRegulatebills(dr, ""));
                }
                dr.Close();
                return collBill;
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
        /// 获取预算调剂单及单据的明细集合(补报处理)
        /// </summary>
        /// <param name="versionCode"></param>
        /// <returns></returns>
        public RegulatebillCollection GetExtraBillAndBillsByVersionCode(string versionCode)
        {
            #region 组合SQL语句
            //筛选出已审核未上报的(iState=3)预算调剂单信息
            string strBill = this.strLoadBillCmd + " where R.iType = 1 ";
            strBill += " and R.iState = 3 and R.cVersionCode = @cVersionCode";
            // Adds two conditions to the state-3, ungrouped, type-1 filter: the bill code contains
            // an underscore and cFormCode is ''. The brackets make the underscore literal instead
            // of LIKE's one-character wildcard, so 'A_01' matches and 'A01' does not.
            strBill += " and R.cGroupBillCode = '' and R.cBillCode like '%[_]%' and R.cFormCode = ''";
            strBill += " order by R.tStamp";

            // Uses the same filter as the header query, so each detail's bill code is among the
            // headers just loaded, and the indexer lookup below can attach it.
            string strBillDetail = "select * from BG_Regulatebills where cBillCode in ( ";
            strBillDetail += " select cBillCode from BG_Regulatebill as R ";
            strBillDetail += " where R.iType = 1 and R.iState = 3 and R.cVersionCode = @cVersionCode";
            strBillDetail += " and R.cGroupBillCode = '' and R.cBillCode like '%[_]%' and R.cFormCode = ''";
            strBillDetail += " ) order by cItemCode,cTargetCode,cCaliberCode1,cCaliberCode2,cCaliberCode3,iPeriod";
            #endregion

            Transaction.Open();
            try
            {
                //创建查询调剂单的命令对象
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strBill;
                AddStringParm(cmd, cVersionCode_Parm, versionCode);
                //新建单据对象集合
                RegulatebillCollection collBill = new RegulatebillCollection();
                //读取结果
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    collBill.Add(BindRegulatebill(dr, ""));
                }
                dr.Close();
                // A second command is created only after dr is closed, for the same
                // one-open-reader reason as in GetGroupRegulateBillAndBills.
                SqlCommand cmd2 = Transaction.NewCommand();
                cmd2.CommandType = CommandType.Text;
                cmd2.CommandText = strBillDetail;
                AddStringParm(cmd2, cVersionCode_Parm, versionCode);
                SqlDataReader dr2 = cmd2.ExecuteReader();
                while (dr2.Read())
                {
                    Regulatebills bill = BindRegulatebills(dr2, "");
                    // Looks up the header by bill code through the collection's indexer and
                    // appends the detail to that header's Bills.
                    collBill[bill.BillCode].Bills.Add(bill);
                }
                dr2.Close();
                return collBill;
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
        /// 获取预算调剂单及单据的明细集合(修正上报状态)
        /// </summary>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public RegulatebillCollection GetUpBillAndBillsByUpOrganCode(string organCode)
        {
            #region 组合SQL语句
            //筛选出已审核的(iState=3或4)预算调剂单信息
            string strBill = this.strLoadBillCmd + " where R.iType = 1 ";
            // Selects type 1 bills in state 3 or 4 whose cUpOrganCode equals the organ code and
            // whose code starts with that organ code followed by an underscore. For example, organ
            // "0101" builds the pattern "0101[_]%", which matches "0101_7" but not "01010_7".
            strBill += " and (R.iState = 3 or R.iState = 4) and R.cUpOrganCode = @cOrganCode";
            strBill += " and R.cBillCode like @cOrganCode + '[_]%'";

            // Mirrors the header filter in a subquery. It has no ORDER BY, so the detail order
            // within each header is whatever the server returns.
            string strBillDetail = "select * from BG_Regulatebills where cBillCode in ( ";
            strBillDetail += " select cBillCode from BG_Regulatebill as R ";
            strBillDetail += " where R.iType = 1 and (R.iState = 3 or R.iState = 4) and ";
            strBillDetail += " R.cUpOrganCode = @cOrganCode and ";
            strBillDetail += " R.cBillCode like @cOrganCode + '[_]%')";
            #endregion

            Transaction.Open();
            try
            {
                //创建查询调剂单的命令对象
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strBill;
                // @cOrganCode appears twice in the SQL text but is added once; one parameter value
                // serves both placeholders.
                AddStringParm(cmd, cOrganCode_Parm, organCode);
                //新建单据对象集合
                RegulatebillCollection collBill = new RegulatebillCollection();
                //读取结果
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    collBill.Add(BindRegulatebill(dr, ""));
                }
                dr.Close();
                SqlCommand cmd2 = Transaction.NewCommand();
                cmd2.CommandType = CommandType.Text;
                cmd2.CommandText = strBillDetail;
                AddStringParm(cmd2, cOrganCode_Parm, organCode);
                SqlDataReader dr2 = cmd2.ExecuteReader();
                while (dr2.Read())
                {
                    Regulatebills bill = BindRegulatebills(dr2, "");
                    collBill[bill.BillCode].Bills.Add(bill);
                }
                dr2.Close();
                return collBill;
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
        ///  获取某转单下的预算调剂单(上报审核)
        /// </summary>
        /// <param name="groupBillCode">转单编码</param>
        /// <returns>Regulatebill调剂单对象集合</returns>
        public RegulatebillCollection GetBillCollectionByGroupBillCode(string groupBillCode)
        {
            // Loads the headers whose cGroupBillCode equals the given code, in tStamp order, and
            // attaches their details by bill code. It reuses the mLoadBillCmd and mLoadBillsCmd
            // fields. DeleteGroupRegulateByBillCodeAndStamp calls it to find the member bills and
            // their current stamps.
            Transaction.Open();
            try
            {
                RegulatebillCollection coll = new RegulatebillCollection();
                mLoadBillCmd = Transaction.NewCommand();
                string strSQL = strLoadBillCmd + " where R.cGroupBillCode = @cGroupBillCode order by R.tStamp";
                mLoadBillCmd.CommandType = CommandType.Text;
                mLoadBillCmd.CommandText = strSQL;
                // A null groupBillCode is sent as '', which makes this query return every bill
                // that has not been grouped.
                AddStringParm(mLoadBillCmd, cGroupBillCode_Parm, groupBillCode);
                SqlDataReader dr = mLoadBillCmd.ExecuteReader();
                while (dr.Read())
                {
                    coll.Add(BindRegulatebill(dr, ""));
                }
                dr.Close();
                mLoadBillsCmd = Transaction.NewCommand();
                strSQL = "select * from BG_Regulatebills as RB where RB.cBillCode in (";
                strSQL += " select R.cBillCode from BG_Regulatebill as R where R.cGroupBillCode = @cGroupBillCode)";
                mLoadBillsCmd.CommandType = CommandType.Text;
                mLoadBillsCmd.CommandText = strSQL;
                AddStringParm(mLoadBillsCmd, cGroupBillCode_Parm, groupBillCode);
                SqlDataReader drb = mLoadBillsCmd.ExecuteReader();
                while (drb.Read())
                {
                    Regulatebills bills = BindRegulatebills(drb, "");
                    coll[bills.BillCode].Bills.Add(bills);
                }
                drb.Close();
                return coll;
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
        /// (合并调剂)新增合并调剂单
        /// </summary>
        /// <param name="bill">合并的调剂单对象</param>
        /// <param name="billCodeList">被合并的调剂单号列表,用逗号隔开</param>
        public void InsertGroupRegulateBill(Regulatebill bill, string billCodeList)
        {
            #region 组合SQL语句
            // Inside one Serializable transaction, creates the group header through the stored
            // procedure and inserts its detail rows under the new code. It then points each listed
            // bill's cGroupBillCode at that code. Any exception rolls all of it back.
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                //新增合并调剂单
                string newBillCode = "";
                // With no detail lines, no group bill is inserted and newBillCode stays empty.
                // The update below then sets cGroupBillCode to '' on the listed bills.
                if (bill.Bills.Count > 0)
                {
                    GetInsertBillCmd(bill).ExecuteNonQuery();
                    // The new code exists only after execution, in the output parameter of the
                    // command that GetInsertBillCmd stored in mInsertBillCmd.
                    newBillCode = mInsertBillCmd.Parameters[cBillCode_Parm].Value.ToString();
                    //新增合并的调剂单明细
                    foreach (Regulatebills bills in bill.Bills)
                    {
                        // Overwrites BillCode on the caller's detail objects, so after the call
                        // they carry the new group code.
                        bills.BillCode = newBillCode;
                        // An insert reporting no affected row is treated as failure and rolls back
                        // the header and any details inserted before it.
                        if (GetInsertBillsCmd(bills).ExecuteNonQuery() <= 0)
                        {
                            throw new AppException("System.Err.Insert");
                        }
                    }
                }
                //将被合并的调剂单的合并组码修改为合并单的组码
                mUpdateBillCmd = Transaction.NewCommand();
                mUpdateBillCmd.CommandType = CommandType.Text;
                // Codes are split on commas without trimming, so "A, B" looks for " B" with its
                // leading space. An empty list yields one code, ''.
                string[] billCodes = billCodeList.Split(',');
                string strBillCodeParms = "";
                for (int i = 0; i < billCodes.Length; i++)
                {
                    if (i > 0) strBillCodeParms += ",";
                    // Builds one placeholder per code. For example, "B1,B2,B3" gives
                    // "@cBillCode0,@cBillCode1,@cBillCode2", each bound separately, so no code
                    // text is joined into the SQL.
                    strBillCodeParms += cBillCode_Parm + i;
                    AddStringParm(mUpdateBillCmd, cBillCode_Parm + i, billCodes[i]);
                }
                AddStringParm(mUpdateBillCmd, cGroupBillCode_Parm, newBillCode);
                string strSQL = " Update BG_RegulateBill set cGroupBillCode = @cGroupBillCode ";
                strSQL += " Where cBillCode in (" + strBillCodeParms + ")";
                mUpdateBillCmd.CommandText = strSQL;
                // The update passes if it matches at least one listed bill; codes that match
                // nothing are not reported. Zero matches raise "System.Err.Update", and the
                // rollback also removes the group header and details.
                if (mUpdateBillCmd.ExecuteNonQuery() <= 0)
                {
                    throw new AppException("System.Err.Update");
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                // Undoes every insert and update made so far in this call, and then the exception
                // is thrown on.
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
            #endregion
        }

        /// <summary>
        /// (合并调剂)根据单据编码和时间戳删除合并的调剂单
        /// </summary>
        /// <param name="billCode"></param>
        /// <param name="stamp"></param>
        public void DeleteGroupRegulateByBillCodeAndStamp(string billCode, string stamp)
        {
            #region 组合SQL语句
            // Deletes a group bill only if its stored tStamp still matches the given stamp, then
            // resets cGroupBillCode to '' on each member bill. A stale stamp, a missing bill, or a
            // group bill with no detail rows makes one of the deletes affect zero rows, and
            // everything rolls back.
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                mDeleteBillsCmd = Transaction.NewCommand();
                mDeleteBillsCmd.CommandType = CommandType.Text;
                // Details are found through a subquery on the header with the same code and stamp
                // checks, so a stale stamp deletes no details.
                string strSQL = " Delete from BG_RegulateBills where cBillCode in (";
                strSQL += " select cBillCode from BG_RegulateBill where cBillCode = @cBillCode ";
                // RTRIM on the same money/style-2 conversion the loads use means the stamp passed
                // in must be the Stamp text from a load.
                strSQL += " And RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp)";
                mDeleteBillsCmd.CommandText = strSQL;
                AddStringParm(mDeleteBillsCmd, cBillCode_Parm, billCode);
                AddStringParm(mDeleteBillsCmd, tStamp_Parm, stamp);
                mDeleteBillCmd = Transaction.NewCommand();
                mDeleteBillCmd.CommandType = CommandType.Text;
                string strSQL2 = " Delete from BG_RegulateBill where cBillCode = @cBillCode ";
                strSQL2 += " And RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp";
                mDeleteBillCmd.CommandText = strSQL2;
                AddStringParm(mDeleteBillCmd, cBillCode_Parm, billCode);
                AddStringParm(mDeleteBillCmd, tStamp_Parm, stamp);
                // Details go first because their delete finds them through the header row. With
                // the header already gone, the subquery would match nothing and result1 would be
                // 0.
                int result1 = mDeleteBillsCmd.ExecuteNonQuery();
                int result2 = mDeleteBillCmd.ExecuteNonQuery();
                if (result1 <= 0 || result2 <= 0)
                {
                    throw new AppException("System.Err.Delete");
                }
                //将此合并调剂单对应的调剂单的合并组码修改为""
                RegulatebillCollection collBill = GetBillCollectionByGroupBillCode(billCode);
                // Each member is reset using the stamp just loaded. If there are no members, the
                // loop is skipped and the deletes are still committed.
                foreach (Regulatebill bill in collBill)
                {
                    mUpdateBillCmd = Transaction.NewCommand();
                    mUpdateBillCmd.CommandType = CommandType.Text;
                    strSQL = " Update BG_RegulateBill set cGroupBillCode = '' ";
                    strSQL += " Where cBillCode = @cBillCode and ";
                    strSQL += "RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp";
                    mUpdateBillCmd.CommandText = strSQL;
                    AddStringParm(mUpdateBillCmd, cBillCode_Parm, bill.BillCode);
                    AddStringParm(mUpdateBillCmd, tStamp_Parm, bill.Stamp);
                    if (mUpdateBillCmd.ExecuteNonQuery() <= 0)
                    {
                        throw new AppException("System.Err.Update");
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
            #endregion
        }

        /// <summary>
        /// 批量更新调剂单的上报状态(上报处理)
        /// </summary>
        /// <param name="objDataExchange">DataExchange对象</param>
        public void UpdateGroupRegulateState(DataExchange objDataExchange)
        {
            #region 解析参数
            // The XML is parsed before Transaction.Open, so malformed content throws from LoadXml
            // without touching the database. Only the first child node of the document root is
            // read as the bill collection.
            string strCollBill = objDataExchange.ContentValueXML;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strCollBill);
            RegulatebillCollection collBill = new RegulatebillCollection();
            collBill.ReadXml(doc.DocumentElement.ChildNodes[0].OuterXml);
            #endregion
            #region 组合SQL语句
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // Sets iState to 6 on each bill whose code and stamp still match. One missing or
                // stale bill throws "System.Err.Update" and rolls back the bills already updated.
                // An empty collection commits without changes.
                foreach (Regulatebill bill in collBill)
                {
                    mUpdateBillCmd = Transaction.NewCommand();
                    mUpdateBillCmd.CommandType = CommandType.Text;
                    string strSQL = " Update BG_RegulateBill set iState = 6 ";
                    strSQL += " Where cBillCode = @cBillCode and ";
                    strSQL += "RTRIM(CONVERT(nvarchar,CONVERT(money,tStamp),2)) = @tStamp";
                    mUpdateBillCmd.CommandText = strSQL;
                    AddStringParm(mUpdateBillCmd, cBillCode_Parm, bill.BillCode);
                    AddStringParm(mUpdateBillCmd, tStamp_Parm, bill.Stamp);
                    if (mUpdateBillCmd.ExecuteNonQuery() <= 0)
                    {
                        throw new AppException("System.Err.Update");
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
            #endregion
        }

        /// <summary>
        /// 修改调剂单的审核下达(审核下达处理)
        /// </summary>
        /// <param name="bill">Regulatebill调剂单对象</param>
        public void UpdateGroupRegulateAfterAuditDown(Regulatebill bill)
        {
            #region 组合SQL语句
            // Writes the state and audit opinion for one bill, matched by code only. Unlike the
            // other updates it has no stamp check, so it overwrites whatever changed since the
            // bill was loaded.
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                mUpdateBillCmd = Transaction.NewCommand();
                mUpdateBillCmd.CommandType = CommandType.Text;
                // State is an int, so it joins the SQL text as digits: a State of 4 produces "set
                // iState = 4". The opinion and the code go in as parameters.
                string strSQL = " Update BG_RegulateBill set iState = " + bill.State;
                strSQL += ",cAuditOpinion = @cAuditOpinion";
                strSQL += " Where cBillCode = @cBillCode";
                mUpdateBillCmd.CommandText = strSQL;
                AddStringParm(mUpdateBillCmd, cAuditOpinion_Parm, bill.AuditOpinion);
                AddStringParm(mUpdateBillCmd, cBillCode_Parm, bill.BillCode);
                // Zero affected rows, meaning no bill with that code, raise "System.Err.Update"
                // and roll back.
                if (mUpdateBillCmd.ExecuteNonQuery() <= 0)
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
            #endregion
        }
        #endregion
    }
}
