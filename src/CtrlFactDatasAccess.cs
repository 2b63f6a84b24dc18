/*
 * Reads and writes rows of the BG_CtrlFactDatas table and builds XML views of them for a fact-data
 * grid and a control report. Each row holds an item code, an eight-character target code, up to
 * three caliber key/code pairs, a period code and twelve period amounts. Every SqlCommand comes
 * from the TransactionWrapper given to the constructor. Read methods bracket their work in
 * Transaction.Open and Close, while Update and Delete also begin a serializable transaction and
 * then commit or roll back. Update first runs ValidityData, which compares each object's tStamp
 * text with the stored one to choose between insert and update, or to reject the save.
 * GetCtrlReportData runs a report query per item, filters rows by the user's rights, and passes
 * each row through AddItemByDataRow, AddValueByPeriodCount, CalcDefault and CheckAuth before
 * serialising it.
 */
using System;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using System.Collections;
using System.Text;
using System.Xml;
using SELSARO.U8.Budget.SystemFramework.Utility;
using System.Data.SqlClient;
using System.Data;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Derives from AccessBase, which supplies Transaction and GetLoginData(). Every command below
	/// is created through Transaction.NewCommand on the wrapper passed to the constructor. Several
	/// Hashtables are filled lazily during the life of one instance, so repeated lookups of caliber
	/// names, control modes and average-function flags hit the database only once per instance.
	/// </summary>
	public class CtrlFactDatasAccess: AccessBase
	{
		/// <summary>
		/// Parameter names used by the SQL text below. The same name is added to several commands,
		/// so a name changed here must still match the @ placeholder in every statement that uses
		/// it.
		/// </summary>
		private const string cRowID_Parm="@cRowID";
		private const string cItemCode_Parm="@cItemCode";
		private const string cTargetCode_Parm="@cTargetCode";
		private const string cTargetGroup_Parm="@cTargetGroup";
		private const string cFormCode_Parm="@cFormCode";
		private const string cCaliberKey1_Parm="@cCaliberKey1";
		private const string cCaliberCode1_Parm="@cCaliberCode1";
		private const string cCaliberKey2_Parm="@cCaliberKey2";
		private const string cCaliberCode2_Parm="@cCaliberCode2";
		private const string cCaliberKey3_Parm="@cCaliberKey3";
		private const string cCaliberCode3_Parm="@cCaliberCode3";
		private const string cPeriod_Parm="@cPeriod";
		private const string fPeriod1_Parm="@fPeriod1";
		private const string fPeriod2_Parm="@fPeriod2";
		private const string fPeriod3_Parm="@fPeriod3";
		private const string fPeriod4_Parm="@fPeriod4";
		private const string fPeriod5_Parm="@fPeriod5";
		private const string fPeriod6_Parm="@fPeriod6";
		private const string fPeriod7_Parm="@fPeriod7";
		private const string fPeriod8_Parm="@fPeriod8";
		private const string fPeriod9_Parm="@fPeriod9";
		private const string fPeriod10_Parm="@fPeriod10";
		private const string fPeriod11_Parm="@fPeriod11";
		private const string fPeriod12_Parm="@fPeriod12";
		/// <summary>
		/// Column names read back from data readers and DataRows. tStamp is the alias that the load
		/// queries give to the converted timestamp column, so only readers from those queries can
		/// supply it.
		/// </summary>
		private const string cRowID_Field="cRowID";
		private const string cItemCode_Field="cItemCode";
		private const string cTargetCode_Field="cTargetCode";
		private const string cCaliberKey1_Field="cCaliberKey1";
		private const string cCaliberCode1_Field="cCaliberCode1";
		private const string cCaliberKey2_Field="cCaliberKey2";
		private const string cCaliberCode2_Field="cCaliberCode2";
		private const string cCaliberKey3_Field="cCaliberKey3";
		private const string cCaliberCode3_Field="cCaliberCode3";
		private const string cPeriod_Field="cPeriod";
		private const string fPeriod1_Field="fPeriod1";
		private const string fPeriod2_Field="fPeriod2";
		private const string fPeriod3_Field="fPeriod3";
		private const string fPeriod4_Field="fPeriod4";
		private const string fPeriod5_Field="fPeriod5";
		private const string fPeriod6_Field="fPeriod6";
		private const string fPeriod7_Field="fPeriod7";
		private const string fPeriod8_Field="fPeriod8";
		private const string fPeriod9_Field="fPeriod9";
		private const string fPeriod10_Field="fPeriod10";
		private const string fPeriod11_Field="fPeriod11";
		private const string fPeriod12_Field="fPeriod12";
		private const string tStamp_Field="tStamp";

		/// <summary>
		/// Holds the last report query built by GetQueryCmd. It is replaced on every call and never
		/// reused.
		/// </summary>
		private SqlCommand mCmd;
		/// <summary>
		/// Shared by GetCtrlModeCmd and GetCtrlAverageFunctionCmd. Each call replaces it and the
		/// caller executes it at once, so neither method depends on what the other left here.
		/// </summary>
		private SqlCommand mCtrlModeCmd;
		/// <summary>
		/// Cache of iCtrlMode text keyed by item code + '#' + target code, filled by GetCtrlMode. A
		/// lookup that finds no rule stores "1".
		/// </summary>
		private Hashtable hashItemCtrlMode;
		/// <summary>
		/// Cache of iAverageFunction text keyed by item code + '#' + target group, filled by
		/// GetCtrlAverageFunction with the same "1" default.
		/// </summary>
		private Hashtable hashItemAverageFunction;
		/// <summary>
		/// Maps a caliber type key to its display name. It is loaded once in the constructor and
		/// read by GetCaliberTypeName.
		/// </summary>
		private Hashtable hashCaliberType;
		/// <summary>
		/// Caliber code name cache keyed by type + '#' + code, filled on demand by
		/// GetCaliberCodeName.
		/// </summary>
		private Hashtable hashCaliberCode;

		/// <summary>
		/// Cached load commands. Each getter builds its command on first use, sets parameter values
		/// on every call, and returns the same instance afterwards unless the transaction test in
		/// its first line forces a rebuild.
		/// </summary>
		private SqlCommand mLoadCmd;
		private SqlCommand mLoadByRowIDCmd;
		private SqlCommand mLoadByItemCodeTargetGroupCmd;
		private SqlCommand mLoadByCaliberTypeCaliberCodeCmd;
		private SqlCommand mLoadByCaliberTypeCaliberCodeEmptyCmd;
		/// <summary>
		/// Loads the whole table ordered by cRowID. GetCtrlFactDatass() uses it, and through that
		/// method ValidityData uses it when more than one object is saved.
		/// </summary>
		private SqlCommand GetLoadCmd()
		{
			// Because && binds tighter than ||, the command is rebuilt in two cases: it was never
			// built, or it was built with no transaction and the wrapper now has a SQL
			// transaction. Otherwise the cached instance is returned as it is, so reads made after
			// Update or Delete begins run on a command created under that transaction.
			if(mLoadCmd == null || mLoadCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				mLoadCmd=Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;
				string loadSql="select ";
				loadSql +="cRowID,";
				loadSql +="cItemCode,";
				loadSql +="cTargetCode,";
				loadSql +="cCaliberKey1,";
				loadSql +="cCaliberCode1,";
				loadSql +="cCaliberKey2,";
				loadSql +="cCaliberCode2,";
				loadSql +="cCaliberKey3,";
				loadSql +="cCaliberCode3,";
				loadSql +="cPeriod,";
				loadSql +="fPeriod1,";
				loadSql +="fPeriod2,";
				loadSql +="fPeriod3,";
				loadSql +="fPeriod4,";
				loadSql +="fPeriod5,";
				loadSql +="fPeriod6,";
				loadSql +="fPeriod7,";
				loadSql +="fPeriod8,";
				loadSql +="fPeriod9,";
				loadSql +="fPeriod10,";
				loadSql +="fPeriod11,";
				loadSql +="fPeriod12,";
				// tstamp is cast to money and then to nvarchar with style 2, so the row version
				// comes back as text in the tStamp column. ValidityData compares that text with
				// each object's Stamp.
				loadSql +="CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
				// Every column line ends in a comma. Remove drops the last one before the FROM
				// clause is appended, so a column line can be added or removed above and the SQL
				// stays valid.
				loadSql=loadSql.Remove(loadSql.Length - 1,1) + " from BG_CtrlFactDatas order by cRowID";
				mLoadCmd.CommandText = loadSql;
				
			}
			return mLoadCmd;
		}

		/// <summary>
		/// Load by row id, used by GetCtrlFactDatas, by Contains and, for a single object, by
		/// ValidityData. The parameter value is reset on every call even when the cached command is
		/// reused, so the returned command always targets the rowid just given.
		/// </summary>
		private SqlCommand GetLoadCmd(string rowid)
		{
			if(mLoadByRowIDCmd == null || mLoadByRowIDCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				string loadSql="select ";
				loadSql +="cRowID,";
				loadSql +="cItemCode,";
				loadSql +="cTargetCode,";
				loadSql +="cCaliberKey1,";
				loadSql +="cCaliberCode1,";
				loadSql +="cCaliberKey2,";
				loadSql +="cCaliberCode2,";
				loadSql +="cCaliberKey3,";
				loadSql +="cCaliberCode3,";
				loadSql +="cPeriod,";
				loadSql +="fPeriod1,";
				loadSql +="fPeriod2,";
				loadSql +="fPeriod3,";
				loadSql +="fPeriod4,";
				loadSql +="fPeriod5,";
				loadSql +="fPeriod6,";
				loadSql +="fPeriod7,";
				loadSql +="fPeriod8,";
				loadSql +="fPeriod9,";
				loadSql +="fPeriod10,";
				loadSql +="fPeriod11,";
				loadSql +="fPeriod12,";
				loadSql +="CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
				loadSql=loadSql.Remove(loadSql.Length - 1,1) + " from BG_CtrlFactDatas where cRowID=@cRowID order by cRowID";
				mLoadByRowIDCmd=Transaction.NewCommand();
				mLoadByRowIDCmd.CommandType = CommandType.Text;
				mLoadByRowIDCmd.CommandText = loadSql;
				mLoadByRowIDCmd.Parameters.Add(cRowID_Parm,SqlDbType.NVarChar,36);
			}
			mLoadByRowIDCmd.Parameters[cRowID_Parm].Value=rowid;
			return mLoadByRowIDCmd;
		}

		/// <summary>
		/// Load for one item and target group, ordered by the six caliber columns so that rows
		/// sharing a caliber combination come out next to each other.
		/// </summary>
		private SqlCommand GetLoadCmd(string cItemCode,string cTargetGroup)
		{
			if(mLoadByItemCodeTargetGroupCmd == null || mLoadByItemCodeTargetGroupCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				string loadSql="select ";
				loadSql +="cRowID,";
				loadSql +="cItemCode,";
				loadSql +="cTargetCode,";
				loadSql +="cCaliberKey1,";
				loadSql +="cCaliberCode1,";
				loadSql +="cCaliberKey2,";
				loadSql +="cCaliberCode2,";
				loadSql +="cCaliberKey3,";
				loadSql +="cCaliberCode3,";
				loadSql +="cPeriod,";
				loadSql +="fPeriod1,";
				loadSql +="fPeriod2,";
				loadSql +="fPeriod3,";
				loadSql +="fPeriod4,";
				loadSql +="fPeriod5,";
				loadSql +="fPeriod6,";
				loadSql +="fPeriod7,";
				loadSql +="fPeriod8,";
				loadSql +="fPeriod9,";
				loadSql +="fPeriod10,";
				loadSql +="fPeriod11,";
				loadSql +="fPeriod12,";
				loadSql +="CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp,";
				// The LIKE pattern is '%' followed by the group code, so it matches target codes
				// that end with the group. For an eight-character target code and a
				// three-character group this is the same test as comparing the last three
				// characters, which other methods read with Substring(5,3).
				loadSql=loadSql.Remove(loadSql.Length - 1,1) + " from BG_CtrlFactDatas where cItemCode=@cItemCode and cTargetCode like '%'+@cTargetCode+'' order by cCaliberKey1,cCaliberCode1,cCaliberKey2,cCaliberCode2,cCaliberKey3,cCaliberCode3";
				mLoadByItemCodeTargetGroupCmd=Transaction.NewCommand();
				mLoadByItemCodeTargetGroupCmd.CommandType = CommandType.Text;
				mLoadByItemCodeTargetGroupCmd.CommandText = loadSql;
				mLoadByItemCodeTargetGroupCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,20);
				// The group parameter is sized to three characters, the length that Substring(5,3)
				// takes from target codes elsewhere.
				mLoadByItemCodeTargetGroupCmd.Parameters.Add(cTargetCode_Parm,SqlDbType.NVarChar,3);
			}
			mLoadByItemCodeTargetGroupCmd.Parameters[cItemCode_Parm].Value=cItemCode;
			mLoadByItemCodeTargetGroupCmd.Parameters[cTargetCode_Parm].Value=cTargetGroup;
			return mLoadByItemCodeTargetGroupCmd;
		}

		/// <summary>
		/// Returns the distinct item codes that have a row in the given target group whose caliber
		/// pairs include the given key and code in any of the three slots. The two caliber
		/// parameters are compared against all three slot pairs.
		/// </summary>
		private SqlCommand GetLoadByCaliberTypeCaliberCodeCmd(string cCaliberType,string cCaliberCode,string cTargetGroup)
		{
			if(mLoadByCaliberTypeCaliberCodeCmd == null || mLoadByCaliberTypeCaliberCodeCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				string sSql="select distinct ";
				sSql +="cItemCode,";
				// SUBSTRING is 1-based, so SUBSTRING(cTargetCode,6,3) reads the same characters as
				// C# Substring(5,3): positions 6 to 8 of the target code, the group part.
				sSql=sSql.Remove(sSql.Length - 1,1) + " from BG_CtrlFactDatas where SUBSTRING(cTargetCode,6,3)  = @cTargetGroup and ((cCaliberKey1=@cCaliberKey1 and cCaliberCode1=@cCaliberCode1) or (cCaliberKey2=@cCaliberKey1 and cCaliberCode2=@cCaliberCode1) or(cCaliberKey3=@cCaliberKey1 and cCaliberCode3=@cCaliberCode1))";
				mLoadByCaliberTypeCaliberCodeCmd=Transaction.NewCommand();
				mLoadByCaliberTypeCaliberCodeCmd.CommandType = CommandType.Text;
				mLoadByCaliberTypeCaliberCodeCmd.CommandText = sSql;
				mLoadByCaliberTypeCaliberCodeCmd.Parameters.Add(cCaliberKey1_Parm,SqlDbType.NVarChar,20);
				mLoadByCaliberTypeCaliberCodeCmd.Parameters.Add(cCaliberCode1_Parm,SqlDbType.NVarChar,50);
				mLoadByCaliberTypeCaliberCodeCmd.Parameters.Add(cTargetGroup_Parm,SqlDbType.NVarChar);
			}
			mLoadByCaliberTypeCaliberCodeCmd.Parameters[cCaliberKey1_Parm].Value=cCaliberType;
			mLoadByCaliberTypeCaliberCodeCmd.Parameters[cCaliberCode1_Parm].Value=cCaliberCode;
			mLoadByCaliberTypeCaliberCodeCmd.Parameters[cTargetGroup_Parm].Value=cTargetGroup;
			return mLoadByCaliberTypeCaliberCodeCmd;
		}

		/// <summary>
		/// Used by GetItemsByCaliber when both key and code are empty. The three pairs are joined
		/// with AND, so a row passes only when every slot holds the given key and code; with empty
		/// parameters that means rows with no caliber at all. Under SQL comparison rules a NULL
		/// column does not equal '', so such rows match only when they store empty strings.
		/// </summary>
		private SqlCommand GetLoadByCaliberTypeCaliberCodeEmptyCmd(string cCaliberType,string cCaliberCode,string cTargetGroup)
		{
			if(mLoadByCaliberTypeCaliberCodeEmptyCmd == null || mLoadByCaliberTypeCaliberCodeEmptyCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				string sSql="select distinct ";
				sSql +="cItemCode,";
				sSql=sSql.Remove(sSql.Length - 1,1) + " from BG_CtrlFactDatas where SUBSTRING(cTargetCode,6,3)  = @cTargetGroup and ((cCaliberKey1=@cCaliberKey1 and cCaliberCode1=@cCaliberCode1) and (cCaliberKey2=@cCaliberKey1 and cCaliberCode2=@cCaliberCode1) and(cCaliberKey3=@cCaliberKey1 and cCaliberCode3=@cCaliberCode1))";
				mLoadByCaliberTypeCaliberCodeEmptyCmd=Transaction.NewCommand();
				mLoadByCaliberTypeCaliberCodeEmptyCmd.CommandType = CommandType.Text;
				mLoadByCaliberTypeCaliberCodeEmptyCmd.CommandText = sSql;
				mLoadByCaliberTypeCaliberCodeEmptyCmd.Parameters.Add(cCaliberKey1_Parm,SqlDbType.NVarChar,20);
				mLoadByCaliberTypeCaliberCodeEmptyCmd.Parameters.Add(cCaliberCode1_Parm,SqlDbType.NVarChar,50);
				mLoadByCaliberTypeCaliberCodeEmptyCmd.Parameters.Add(cTargetGroup_Parm,SqlDbType.NVarChar);
			}
			mLoadByCaliberTypeCaliberCodeEmptyCmd.Parameters[cCaliberKey1_Parm].Value=cCaliberType;
			mLoadByCaliberTypeCaliberCodeEmptyCmd.Parameters[cCaliberCode1_Parm].Value=cCaliberCode;
			mLoadByCaliberTypeCaliberCodeEmptyCmd.Parameters[cTargetGroup_Parm].Value=cTargetGroup;
			return mLoadByCaliberTypeCaliberCodeEmptyCmd;
		}

		/// <summary>
		/// Insert used by Update for objects whose Stamp is empty. cRowID is not in the column
		/// list, so the stored row takes whatever value the table supplies for it.
		/// </summary>
		private SqlCommand GetInsertCmd()
		{
			if(mInsertCmd == null || mInsertCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				mInsertCmd=Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;
				string insertSql="insert into BG_CtrlFactDatas(";
				insertSql +="cItemCode,";
				insertSql +="cTargetCode,";
				insertSql +="cCaliberKey1,";
				insertSql +="cCaliberCode1,";
				insertSql +="cCaliberKey2,";
				insertSql +="cCaliberCode2,";
				insertSql +="cCaliberKey3,";
				insertSql +="cCaliberCode3,";
				insertSql +="cPeriod,";
				insertSql +="fPeriod1,";
				insertSql +="fPeriod2,";
				insertSql +="fPeriod3,";
				insertSql +="fPeriod4,";
				insertSql +="fPeriod5,";
				insertSql +="fPeriod6,";
				insertSql +="fPeriod7,";
				insertSql +="fPeriod8,";
				insertSql +="fPeriod9,";
				insertSql +="fPeriod10,";
				insertSql +="fPeriod11,";
				insertSql +="fPeriod12,";
				insertSql =insertSql.Remove(insertSql.Length - 1,1) + ") values(";
				insertSql +="@cItemCode,";
				insertSql +="@cTargetCode,";
				insertSql +="@cCaliberKey1,";
				insertSql +="@cCaliberCode1,";
				insertSql +="@cCaliberKey2,";
				insertSql +="@cCaliberCode2,";
				insertSql +="@cCaliberKey3,";
				insertSql +="@cCaliberCode3,";
				insertSql +="@cPeriod,";
				insertSql +="@fPeriod1,";
				insertSql +="@fPeriod2,";
				insertSql +="@fPeriod3,";
				insertSql +="@fPeriod4,";
				insertSql +="@fPeriod5,";
				insertSql +="@fPeriod6,";
				insertSql +="@fPeriod7,";
				insertSql +="@fPeriod8,";
				insertSql +="@fPeriod9,";
				insertSql +="@fPeriod10,";
				insertSql +="@fPeriod11,";
				insertSql +="@fPeriod12,";
				insertSql=insertSql.Remove(insertSql.Length - 1,1) + ")";
				mInsertCmd.CommandText = insertSql;
				mInsertCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,20);
				// The target code is fixed-width nchar(8), the width that the Substring(2,1) and
				// Substring(5,3) reads elsewhere rely on.
				mInsertCmd.Parameters.Add(cTargetCode_Parm,SqlDbType.NChar,8);
				mInsertCmd.Parameters.Add(cCaliberKey1_Parm,SqlDbType.NVarChar,20);
				mInsertCmd.Parameters.Add(cCaliberCode1_Parm,SqlDbType.NVarChar,50);
				mInsertCmd.Parameters.Add(cCaliberKey2_Parm,SqlDbType.NVarChar,20);
				mInsertCmd.Parameters.Add(cCaliberCode2_Parm,SqlDbType.NVarChar,50);
				mInsertCmd.Parameters.Add(cCaliberKey3_Parm,SqlDbType.NVarChar,20);
				mInsertCmd.Parameters.Add(cCaliberCode3_Parm,SqlDbType.NVarChar,50);
				mInsertCmd.Parameters.Add(cPeriod_Parm,SqlDbType.NVarChar,2);
				mInsertCmd.Parameters.Add(fPeriod1_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod2_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod3_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod4_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod5_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod6_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod7_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod8_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod9_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod10_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod11_Parm,SqlDbType.Decimal);
				mInsertCmd.Parameters.Add(fPeriod12_Parm,SqlDbType.Decimal);
			}
			return mInsertCmd;
		}
		private SqlCommand mInsertCmd;

		private SqlCommand mDeleteByItemCodeTargetGroupCmd;
		/// <summary>
		/// Delete for one item and target group. It uses the same ends-with LIKE test as the
		/// two-argument GetLoadCmd, so it removes exactly the rows that load would return.
		/// </summary>
		private SqlCommand GetDeleteCmd()
		{
			if(mDeleteByItemCodeTargetGroupCmd == null || mDeleteByItemCodeTargetGroupCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				mDeleteByItemCodeTargetGroupCmd=Transaction.NewCommand();
				mDeleteByItemCodeTargetGroupCmd.CommandType = CommandType.Text;
				mDeleteByItemCodeTargetGroupCmd.CommandText = "Delete from BG_CtrlFactDatas where cItemCode=@cItemCode and cTargetCode like '%'+@cTargetCode+''";	
				mDeleteByItemCodeTargetGroupCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,20);
				mDeleteByItemCodeTargetGroupCmd.Parameters.Add(cTargetCode_Parm,SqlDbType.NVarChar,3);
			}
			return mDeleteByItemCodeTargetGroupCmd;
		}

		private SqlCommand mUpdateCmd;
		/// <summary>
		/// Rewrites every column of the row with the given cRowID. The statement does not test
		/// tStamp itself; the stamp comparison is done beforehand in ValidityData, inside the
		/// serializable transaction that Update opens.
		/// </summary>
		private SqlCommand GetUpdateCmd()
		{
			if(mUpdateCmd == null || mUpdateCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				mUpdateCmd=Transaction.NewCommand();
				mUpdateCmd.CommandType = CommandType.Text;
				string updateSql="UPdate BG_CtrlFactDatas set ";
				updateSql +="cItemCode=@cItemCode,";
				updateSql +="cTargetCode=@cTargetCode,";
				updateSql +="cCaliberKey1=@cCaliberKey1,";
				updateSql +="cCaliberCode1=@cCaliberCode1,";
				updateSql +="cCaliberKey2=@cCaliberKey2,";
				updateSql +="cCaliberCode2=@cCaliberCode2,";
				updateSql +="cCaliberKey3=@cCaliberKey3,";
				updateSql +="cCaliberCode3=@cCaliberCode3,";
				updateSql +="cPeriod=@cPeriod,";
				updateSql +="fPeriod1=@fPeriod1,";
				updateSql +="fPeriod2=@fPeriod2,";
				updateSql +="fPeriod3=@fPeriod3,";
				updateSql +="fPeriod4=@fPeriod4,";
				updateSql +="fPeriod5=@fPeriod5,";
				updateSql +="fPeriod6=@fPeriod6,";
				updateSql +="fPeriod7=@fPeriod7,";
				updateSql +="fPeriod8=@fPeriod8,";
				updateSql +="fPeriod9=@fPeriod9,";
				updateSql +="fPeriod10=@fPeriod10,";
				updateSql +="fPeriod11=@fPeriod11,";
				updateSql +="fPeriod12=@fPeriod12,";
				updateSql =updateSql.Remove(updateSql.Length - 1,1) + " where cRowID=@cRowID";
				mUpdateCmd.CommandText = updateSql;
				mUpdateCmd.Parameters.Add(cRowID_Parm,SqlDbType.NVarChar,36);
				mUpdateCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,20);
				mUpdateCmd.Parameters.Add(cTargetCode_Parm,SqlDbType.NChar,8);
				mUpdateCmd.Parameters.Add(cCaliberKey1_Parm,SqlDbType.NVarChar,20);
				mUpdateCmd.Parameters.Add(cCaliberCode1_Parm,SqlDbType.NVarChar,50);
				mUpdateCmd.Parameters.Add(cCaliberKey2_Parm,SqlDbType.NVarChar,20);
				mUpdateCmd.Parameters.Add(cCaliberCode2_Parm,SqlDbType.NVarChar,50);
				mUpdateCmd.Parameters.Add(cCaliberKey3_Parm,SqlDbType.NVarChar,20);
				mUpdateCmd.Parameters.Add(cCaliberCode3_Parm,SqlDbType.NVarChar,50);
				mUpdateCmd.Parameters.Add(cPeriod_Parm,SqlDbType.NVarChar,2);
				mUpdateCmd.Parameters.Add(fPeriod1_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod2_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod3_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod4_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod5_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod6_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod7_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod8_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod9_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod10_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod11_Parm,SqlDbType.Decimal);
				mUpdateCmd.Parameters.Add(fPeriod12_Parm,SqlDbType.Decimal);
			}
			return mUpdateCmd;
		}
		/// <summary>
		/// Loads all caliber archives once to fill hashCaliberType, so constructing an instance
		/// runs a query through the given wrapper. Hashtable.Add throws if two archives share a
		/// key. GetFactDataFromDB creates a second instance, which repeats this load.
		/// </summary>
		public CtrlFactDatasAccess(LoginData objLogin,TransactionWrapper objTrans):
			base(objLogin,objTrans)
		{
			hashItemCtrlMode=new Hashtable();
			hashCaliberType=new Hashtable();
			hashCaliberCode=new Hashtable();
			hashItemAverageFunction=new Hashtable();
			ArchiveCollection csExist= new CaliberArchiveAccessFactory(GetLoginData(),Transaction).GetArchives();
			foreach(Archive loadData in csExist)
			{
				hashCaliberType.Add(loadData.Key,loadData.Name);
			}
		}

		/// <summary>
		/// Maps the current reader row to a CtrlFactDatas. The reader must come from one of the
		/// load commands because it reads the tStamp alias. Convert.ToString turns a database NULL
		/// into an empty string, while Convert.ToDecimal on a NULL amount throws an
		/// InvalidCastException.
		/// </summary>
		public CtrlFactDatas BindCtrlFactDatas(SqlDataReader dr)
		{
			CtrlFactDatas obj = new CtrlFactDatas();
			obj.RowID=Convert.ToString(dr[cRowID_Field]);
			obj.ItemCode=Convert.ToString(dr[cItemCode_Field]);
			obj.TargetCode=Convert.ToString(dr[cTargetCode_Field]);
			obj.CaliberKey1=Convert.ToString(dr[cCaliberKey1_Field]);
			obj.CaliberCode1=Convert.ToString(dr[cCaliberCode1_Field]);
			obj.CaliberKey2=Convert.ToString(dr[cCaliberKey2_Field]);
			obj.CaliberCode2=Convert.ToString(dr[cCaliberCode2_Field]);
			obj.CaliberKey3=Convert.ToString(dr[cCaliberKey3_Field]);
			obj.CaliberCode3=Convert.ToString(dr[cCaliberCode3_Field]);
			obj.Period=Convert.ToString(dr[cPeriod_Field]);
			obj.Period1=Convert.ToDecimal(dr[fPeriod1_Field]);
			obj.Period2=Convert.ToDecimal(dr[fPeriod2_Field]);
			obj.Period3=Convert.ToDecimal(dr[fPeriod3_Field]);
			obj.Period4=Convert.ToDecimal(dr[fPeriod4_Field]);
			obj.Period5=Convert.ToDecimal(dr[fPeriod5_Field]);
			obj.Period6=Convert.ToDecimal(dr[fPeriod6_Field]);
			obj.Period7=Convert.ToDecimal(dr[fPeriod7_Field]);
			obj.Period8=Convert.ToDecimal(dr[fPeriod8_Field]);
			obj.Period9=Convert.ToDecimal(dr[fPeriod9_Field]);
			obj.Period10=Convert.ToDecimal(dr[fPeriod10_Field]);
			obj.Period11=Convert.ToDecimal(dr[fPeriod11_Field]);
			obj.Period12=Convert.ToDecimal(dr[fPeriod12_Field]);
			obj.Stamp=Convert.ToString(dr[tStamp_Field]);
			return obj;
		}

		/// <summary>
		/// Returns the row with the given id, or null when there is none. The reader is closed on
		/// both paths before Transaction.Close runs in finally.
		/// </summary>
		public CtrlFactDatas GetCtrlFactDatas(string rowid)
		{
			Transaction.Open();
			try
			{
				SqlDataReader dr=GetLoadCmd(rowid).ExecuteReader();
				if(dr.Read())
				{
					CtrlFactDatas rtnObj = BindCtrlFactDatas(dr);
					dr.Close();
					return rtnObj;
				}
				else
				{
					dr.Close();
					return null;
				}
			}
			catch(AppException appEx)
			{
				throw appEx;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Returns all rows of an item whose target code ends with the group, in caliber order. The
		/// collection is empty when no row matches.
		/// </summary>
		public CtrlFactDatasCollection GetCtrlFactDatass(string cItemCode,string cTargetGroup)
		{
			Transaction.Open();
			try
			{
				CtrlFactDatasCollection rtnObjs = new CtrlFactDatasCollection();
				SqlDataReader dr=GetLoadCmd(cItemCode,cTargetGroup).ExecuteReader();
				while(dr.Read())
				{
					rtnObjs.Add(BindCtrlFactDatas(dr));
				}
				dr.Close();
				return rtnObjs;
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
		/// Returns the distinct item codes, as strings, for a target group and a caliber key and
		/// code. Both values empty selects the all-slots-empty query. When only one of them is
		/// empty, the call goes through the any-slot query with an empty string for the other half.
		/// </summary>
		public ArrayList GetItemsByCaliber(string cCaliberKey,string cCaliberCode,string cTargetGroup)
		{
			Transaction.Open();
			try
			{
				ArrayList rtnObjs = new ArrayList();
				SqlDataReader dr;
				if(cCaliberKey=="" && cCaliberCode=="")
				{
					dr=GetLoadByCaliberTypeCaliberCodeEmptyCmd(cCaliberKey,cCaliberCode,cTargetGroup).ExecuteReader();
				}
				else
				{
					dr=GetLoadByCaliberTypeCaliberCodeCmd(cCaliberKey,cCaliberCode,cTargetGroup).ExecuteReader();
				}
				
				while(dr.Read())
				{
					rtnObjs.Add(Convert.ToString(dr[cItemCode_Field]));
				}
				dr.Close();
				return rtnObjs;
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
		/// Runs the same query as GetCtrlFactDatas, but only tests whether a row exists.
		/// </summary>
		public bool Contains(string rowid)
		{
			Transaction.Open();
			try
			{
				SqlDataReader dr=GetLoadCmd(rowid).ExecuteReader();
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
			catch(AppException appEx)
			{
				throw appEx;
			}
			finally
			{
				Transaction.Close();
			}
		}
		
		/// <summary>
		/// Loads the whole table. ValidityData relies on this when several objects are saved at
		/// once.
		/// </summary>
		public CtrlFactDatasCollection GetCtrlFactDatass()
		{
			Transaction.Open();
			try
			{
				CtrlFactDatasCollection rtnObjs = new CtrlFactDatasCollection();
				SqlDataReader dr=GetLoadCmd().ExecuteReader();
				while(dr.Read())
				{
					rtnObjs.Add(BindCtrlFactDatas(dr));
				}
				dr.Close();
				return rtnObjs;
			}
			catch(AppException appEx)
			{
				throw appEx;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Concurrency check run by Update before any write; it throws AppException to reject the
		/// save and returns true otherwise. It loads the stored rows, only the one by RowID for a
		/// single object and the whole table otherwise, then walks the objects. An empty Stamp
		/// means a new row and fails if that RowID already exists. A non-empty Stamp fails if the
		/// stored tStamp text differs, and is cleared when the row is gone.
		/// </summary>
		private bool ValidityData(CtrlFactDatasCollection objs)
		{
			CtrlFactDatasCollection csExist= new CtrlFactDatasCollection();
			if(objs.Count==1)
			{
				foreach(CtrlFactDatas obj in objs)
				{
					CtrlFactDatas loadData = GetCtrlFactDatas(obj.RowID);
					if(loadData!=null)csExist.Add(loadData);
				}
			}
			else
			{
				csExist = GetCtrlFactDatass();
			}
			foreach(CtrlFactDatas obj in objs)
			{
				// An empty Stamp marks an object that was not read from the table. A stored row
				// with the same RowID makes the save fail with System.Err.Insert.
				if(obj.Stamp.ToString()=="")
				{
					if(csExist.Contains(obj.RowID))
					{
						throw new AppException("System.Err.Insert");
					}
				}
				else
				{
					if(csExist.Contains(obj.RowID))
					{
						// The stored row is found by RowID. If its current tStamp text is no
						// longer the one the object was read with, the save is refused with
						// System.Err.Update.
						if(obj.Stamp != csExist[obj.RowID].Stamp)
						{
							throw new AppException("System.Err.Update");
						}
					}
					else
					{
						// The row no longer exists. Clearing Stamp sends the object down Update's
						// insert branch, since an update by a RowID that is not there would change
						// no row.
						obj.Stamp="";
					}
					
				}
			}
			return true;
		}

		/// <summary>
		/// Saves a collection in one serializable transaction: validation first, then an UPDATE by
		/// cRowID for objects with a Stamp and an INSERT for those without, then commit. Any
		/// exception rolls back every write, including the ones already executed for earlier
		/// objects, and is rethrown.
		/// </summary>
		public void Update(CtrlFactDatasCollection objs)
		{
			Transaction.Open();
			// Begin must follow Open. The command getters below then see an existing SQL
			// transaction and rebuild any command that was cached without one.
			Transaction.Begin(IsolationLevel.Serializable);
			
			try
			{
				// Must run before the loop, because it can clear Stamp on objects whose row has
				// vanished, and that changes the branch taken below.
				ValidityData(objs);
				foreach(CtrlFactDatas obj in objs)
				{
					if(obj.Stamp != "")
					{
						// Each parameter is set through GetUpdateCmd(). This relies on the getter
						// returning the same command instance on every call inside this loop, so
						// that all values end up on the command that ExecuteNonQuery runs.
						GetUpdateCmd().Parameters[cRowID_Parm].Value=obj.RowID;
						GetUpdateCmd().Parameters[cItemCode_Parm].Value=obj.ItemCode;
						GetUpdateCmd().Parameters[cTargetCode_Parm].Value=obj.TargetCode;
						GetUpdateCmd().Parameters[cCaliberKey1_Parm].Value=obj.CaliberKey1;
						GetUpdateCmd().Parameters[cCaliberCode1_Parm].Value=obj.CaliberCode1;
						GetUpdateCmd().Parameters[cCaliberKey2_Parm].Value=obj.CaliberKey2;
						GetUpdateCmd().Parameters[cCaliberCode2_Parm].Value=obj.CaliberCode2;
						GetUpdateCmd().Parameters[cCaliberKey3_Parm].Value=obj.CaliberKey3;
						GetUpdateCmd().Parameters[cCaliberCode3_Parm].Value=obj.CaliberCode3;
						GetUpdateCmd().Parameters[cPeriod_Parm].Value=obj.Period;
						GetUpdateCmd().Parameters[fPeriod1_Parm].Value=obj.Period1;
						GetUpdateCmd().Parameters[fPeriod2_Parm].Value=obj.Period2;
						GetUpdateCmd().Parameters[fPeriod3_Parm].Value=obj.Period3;
						GetUpdateCmd().Parameters[fPeriod4_Parm].Value=obj.Period4;
						GetUpdateCmd().Parameters[fPeriod5_Parm].Value=obj.Period5;
						GetUpdateCmd().Parameters[fPeriod6_Parm].Value=obj.Period6;
						GetUpdateCmd().Parameters[fPeriod7_Parm].Value=obj.Period7;
						GetUpdateCmd().Parameters[fPeriod8_Parm].Value=obj.Period8;
						GetUpdateCmd().Parameters[fPeriod9_Parm].Value=obj.Period9;
						GetUpdateCmd().Parameters[fPeriod10_Parm].Value=obj.Period10;
						GetUpdateCmd().Parameters[fPeriod11_Parm].Value=obj.Period11;
						GetUpdateCmd().Parameters[fPeriod12_Parm].Value=obj.Period12;
						GetUpdateCmd().ExecuteNonQuery();
					}
					else
					{
						// RowID is not passed to the insert; the new row gets its id from the
						// table.
						GetInsertCmd().Parameters[cItemCode_Parm].Value=obj.ItemCode;
						GetInsertCmd().Parameters[cTargetCode_Parm].Value=obj.TargetCode;
						GetInsertCmd().Parameters[cCaliberKey1_Parm].Value=obj.CaliberKey1;
						GetInsertCmd().Parameters[cCaliberCode1_Parm].Value=obj.CaliberCode1;
						GetInsertCmd().Parameters[cCaliberKey2_Parm].Value=obj.CaliberKey2;
						GetInsertCmd().Parameters[cCaliberCode2_Parm].Value=obj.CaliberCode2;
						GetInsertCmd().Parameters[cCaliberKey3_Parm].Value=obj.CaliberKey3;
						GetInsertCmd().Parameters[cCaliberCode3_Parm].Value=obj.CaliberCode3;
						GetInsertCmd().Parameters[cPeriod_Parm].Value=obj.Period;
						GetInsertCmd().Parameters[fPeriod1_Parm].Value=obj.Period1;
						GetInsertCmd().Parameters[fPeriod2_Parm].Value=obj.Period2;
						GetInsertCmd().Parameters[fPeriod3_Parm].Value=obj.Period3;
						GetInsertCmd().Parameters[fPeriod4_Parm].Value=obj.Period4;
						GetInsertCmd().Parameters[fPeriod5_Parm].Value=obj.Period5;
						GetInsertCmd().Parameters[fPeriod6_Parm].Value=obj.Period6;
						GetInsertCmd().Parameters[fPeriod7_Parm].Value=obj.Period7;
						GetInsertCmd().Parameters[fPeriod8_Parm].Value=obj.Period8;
						GetInsertCmd().Parameters[fPeriod9_Parm].Value=obj.Period9;
						GetInsertCmd().Parameters[fPeriod10_Parm].Value=obj.Period10;
						GetInsertCmd().Parameters[fPeriod11_Parm].Value=obj.Period11;
						GetInsertCmd().Parameters[fPeriod12_Parm].Value=obj.Period12;
						GetInsertCmd().ExecuteNonQuery();
					}
				}
				// Commit is reached only when every object was written without an exception.
				Transaction.Commit();
			}

			catch(Exception ex)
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
		/// Removes all rows of an item whose target code ends with the group, in its own
		/// serializable transaction. An AppException is rolled back before it is rethrown, and
		/// Close runs in finally in every case.
		/// </summary>
		public void Delete(string cItemCode,string cTargetGroup)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			
			try
			{
				GetDeleteCmd().Parameters[cItemCode_Parm].Value=cItemCode;
				GetDeleteCmd().Parameters[cTargetCode_Parm].Value=cTargetGroup;
				GetDeleteCmd().ExecuteNonQuery();
				Transaction.Commit();
			}
			catch(AppException appEx)
			{
				Transaction.RollBack();
				throw appEx;
			}
			finally
			{
				Transaction.Close();
			}
		}
		/// <summary>
		/// Builds the fact-data grid XML for one item and target group. An item that cannot be
		/// found is reported as a returned string starting with "Err:", whereas an absent control
		/// rule or an empty fact set throws, so callers must handle both forms. The rows are loaded
		/// through a new CtrlFactDatasAccess on the same transaction, which reruns that class's
		/// constructor.
		/// </summary>
		public string GetFactDataFromDB(string cItemCode,string cTargetGroup)
		{
			try
			{
				string sItemName;
				Item objItem = new ItemAccess(GetLoginData(),Transaction).GetItem(cItemCode);
				if(objItem==null)
				{
					return "Err:当前项目不存在！";
				}
				sItemName = objItem.ItemName;
				CtrlRulesMaster objCtrlRulesMaster = new CtrlRulesMasterAccess(GetLoginData(),Transaction).GetCtrlRulesMaster(cItemCode,cTargetGroup);
				if(objCtrlRulesMaster==null)
				{
					throw new Exception("当前项目的控制规则不存在!");
				}
				CtrlFactDatasCollection objCtrlFactDatasCollection = 
				new CtrlFactDatasAccess(GetLoginData(),Transaction).GetCtrlFactDatass 
				(cItemCode,cTargetGroup);
				return GetCtrlFactDatasCellStructure(cItemCode,cTargetGroup,sItemName,objCtrlRulesMaster,objCtrlFactDatasCollection).GetXml();
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns the twelve amounts as boxed decimals in month order, with index 0 holding
		/// Period1, so callers can loop over k = 0 to 11.
		/// </summary>
		public ArrayList GetCtrlFactDatasPeriodList(CtrlFactDatas objCtrlFactDatas)
		{
			ArrayList tList = new ArrayList();
			tList.Add(objCtrlFactDatas.Period1);
			tList.Add(objCtrlFactDatas.Period2);
			tList.Add(objCtrlFactDatas.Period3);
			tList.Add(objCtrlFactDatas.Period4);
			tList.Add(objCtrlFactDatas.Period5);
			tList.Add(objCtrlFactDatas.Period6);
			tList.Add(objCtrlFactDatas.Period7);
			tList.Add(objCtrlFactDatas.Period8);
			tList.Add(objCtrlFactDatas.Period9);
			tList.Add(objCtrlFactDatas.Period10);
			tList.Add(objCtrlFactDatas.Period11);
			tList.Add(objCtrlFactDatas.Period12);
			return tList;	
		}
		/// <summary>
		/// Turns the flat fact rows of one item and group into a grid. The header comes from the
		/// first row and from the rule master. Then there is one detail per distinct caliber
		/// combination, with up to four target columns filled from the rows that share that
		/// combination. Caliber code names and target names are resolved along the way, and any
		/// failed lookup throws.
		/// </summary>
		private CtrlFactDatasCellStructure GetCtrlFactDatasCellStructure(string cItemCode,string cTargetGroup,string cItemName,CtrlRulesMaster objCtrlRulesMaster,CtrlFactDatasCollection objCtrlFactDatasCollection)
		{
			try
			{
				// p starts as "0" but is always replaced, since an empty collection throws just
				// below.
				string p="0";
				CtrlFactDatas rtnObjHead = null;//取得表头和表体基本信息
				if(objCtrlFactDatasCollection.Count>0)
				{
					// The period code and the caliber keys of the header come from the first row
					// only; the other rows' period codes and keys are not consulted for the
					// header.
					p=objCtrlFactDatasCollection[0].Period;
					rtnObjHead = objCtrlFactDatasCollection[0];
				}
				else
				{
					throw new Exception("没有找到该控制规则对应的实际数表！");
				}
				
				CtrlFactDatasCellStructure rtnObj = new CtrlFactDatasCellStructure();
				// GetTheSameCaliberKey returns caliber keys as strings. The full archive list is
				// fetched only when there is at least one key, and acKey then holds the archives
				// for those keys in the same order.
				ArrayList alTheSameCaliberKey = new FormAccess(GetLoginData(),Transaction).GetTheSameCaliberKey(cItemCode,cTargetGroup);//查询这个控制方面是否存在口径项目控制，返回
				ArchiveCollection acKey = new ArchiveCollection();
				ArchiveCollection acKeyAll= new ArchiveCollection();
				
				if(alTheSameCaliberKey.Count>0)
				{
					CaliberArchiveAccessFactory access = new CaliberArchiveAccessFactory(GetLoginData(),Transaction);
					acKeyAll = access.GetArchives();
				}
				
				foreach(string str in alTheSameCaliberKey)
				{
					acKey.Add(acKeyAll[str]);
				}
				
				rtnObj.ItemCode=objCtrlRulesMaster.ItemCode;//取得表头信息
				rtnObj.ItemName=cItemName;
				rtnObj.Period= Convert.ToInt32(p);
				rtnObj.AverageFunction=objCtrlRulesMaster.AverageFunction;
				rtnObj.TargetGroup=objCtrlRulesMaster.TargetGroup;
				rtnObj.StartCtrl=objCtrlRulesMaster.StartCtrl;
				rtnObj.CaliberCode1=rtnObjHead.CaliberKey1;
				rtnObj.CaliberCode2=rtnObjHead.CaliberKey2;
				rtnObj.CaliberCode3=rtnObjHead.CaliberKey3;
					
				// Header names: each of the first row's three keys is searched for among acKey. A
				// key that is empty or not found leaves its name as "".
				string[] arrTmp1 = {rtnObjHead.CaliberKey1,rtnObjHead.CaliberKey2,rtnObjHead.CaliberKey3};	//口径项目得名字
				string[] arrTmp2 = {"","",""};
				for(int i=0;i<3;i++)
				{
					if(arrTmp1[i]!="")
					{
						for(int j=0;j<acKey.Count;j++)
						{
							if(arrTmp1[i]==((Archive)acKey.Values[j]).Key)
							{
								arrTmp2[i]=((Archive)acKey.Values[j]).Name;
								break;
							}
						}
					}
				}
				rtnObj.CaliberCode1Name=arrTmp2[0];
				rtnObj.CaliberCode2Name=arrTmp2[1];
				rtnObj.CaliberCode3Name=arrTmp2[2];
					
				CtrlFactDatasCellDetailCollection rtnObjsDetails = new CtrlFactDatasCellDetailCollection();
				int iRowCount=0;
					
				// The detail count depends on the character at index 2 of the first row's target
				// code. For anything but '5' the count is the number of rows divided by four, so
				// 12 rows give 3 details and 10 rows give 2 by integer division. For '5' every
				// fact row becomes its own detail.
				if(objCtrlFactDatasCollection.Count>0)
				{
					foreach(CtrlFactDatas obj in objCtrlFactDatasCollection)
					{
						if(obj.TargetCode.Substring(2,1)!="5")
						{
							iRowCount=objCtrlFactDatasCollection.Count/4;
						}
						else
						{
							iRowCount=objCtrlFactDatasCollection.Count;
						}
						// The loop body always breaks on its first pass, so only element 0 is
						// examined.
						break;
					}
				}
				else
				{
					throw new Exception("没有找到该控制规则对应的实际数表！");
				}
				// hshTmp1 records the caliber combinations already given a detail. hshTmp2 caches
				// a CaliberItemCollection per caliber key across all details. hshTmp3 maps the
				// target codes of the group to their names.
				Hashtable hshTmp1 = new Hashtable();
				Hashtable hshTmp2 = new Hashtable();
				Hashtable hshTmp3 = new Hashtable();
					
				// The group's targets are indexed by code. A group without a Targets list throws
				// here, and a target code not in the list throws later, when its name is needed.
				TargetGroup tgTmp = new TargetAccess(GetLoginData(),Transaction).GetTargetGroup(cTargetGroup);
				if(tgTmp.Targets!=null)
				{
					foreach(BudgetTarget bt in tgTmp.Targets)
					{
						hshTmp3.Add(bt.Code,bt.Name);
					}
				}
				else
				{
					throw new Exception("没有找到该该指标组的明细项！");
				}
					
				// Each pass builds one detail. It scans the fact rows, claims the first caliber
				// combination not yet in hshTmp1, then copies every row with that combination into
				// the next of up to four target slots. If every combination is already claimed,
				// the detail is still added with only ItemCode, Period and RowID set.
				for(int i=0;i<iRowCount;i++)//循环得到表体部分 
				{
					CtrlFactDatasCellDetail obj = new CtrlFactDatasCellDetail();
					obj.ItemCode=objCtrlRulesMaster.ItemCode;
					// Period on the detail is the count that SystemFunction.GetPeriodCount returns
					// for the header's period code.
					obj.Period=SystemFunction.GetPeriodCount(Convert.ToInt32(p));
					obj.RowID=i.ToString();				
					bool bKeyChosen=false;
					bool bCalibersFilled=false;
					int iBegin=1;
					// The key joins the six caliber values with '#'. For example, key A, code 01
					// and empty second and third pairs give "A#01####". rTmp below uses the same
					// layout, so the two strings compare equal for matching rows.
					StringBuilder rKey=new StringBuilder();
					foreach(CtrlFactDatas obj1 in objCtrlFactDatasCollection)
					{
						StringBuilder rTmp=new StringBuilder();
						if(!bKeyChosen)
						{
							rKey.Append(obj1.CaliberKey1+"#").Append(obj1.CaliberCode1+"#");
							rKey.Append(obj1.CaliberKey2+"#").Append(obj1.CaliberCode2+"#");
							rKey.Append(obj1.CaliberKey3+"#").Append(obj1.CaliberCode3);
							// A combination already claimed by an earlier detail is skipped, and
							// rKey is reset so the next row's combination can be tried.
							if(hshTmp1.Contains(rKey.ToString()))
							{
								rKey=new StringBuilder();
								continue;
							}
							else
							{
								hshTmp1.Add(rKey.ToString(),"");
								bKeyChosen=true;
							}
						}
						rTmp.Append(obj1.CaliberKey1+"#").Append(obj1.CaliberCode1+"#");
						rTmp.Append(obj1.CaliberKey2+"#").Append(obj1.CaliberCode2+"#");
						rTmp.Append(obj1.CaliberKey3+"#").Append(obj1.CaliberCode3);
						if(rKey.ToString()==rTmp.ToString())
						{
							// Caliber keys, codes and names are copied from the first matching row
							// only; later rows of the same combination contribute target values
							// alone.
							if(!bCalibersFilled)
							{
								obj.CaliberCode1=obj1.CaliberCode1;
								obj.CaliberKey1=obj1.CaliberKey1;
								if(obj1.CaliberKey1!="" && obj1.CaliberCode1!="")
								{
									// The name comes from the cached CaliberItemCollection for
									// this key when there is one. Otherwise the caliber access for
									// the key loads the whole collection, which is then cached in
									// hshTmp2. An access that cannot be created, or a code not in
									// the collection, throws.
									if(hshTmp2.Contains(obj1.CaliberKey1))
									{
										if(((CaliberItemCollection)hshTmp2[obj1.CaliberKey1]).Contain(obj1.CaliberCode1))
										{

											obj.CaliberCode1Name=((CaliberItemCollection)hshTmp2[obj1.CaliberKey1])[obj1.CaliberCode1].CaliberName;
										}
										else
										{
											throw new Exception("获得口径明细内容参照出错！");
										}
									}
									else
									{
										ICaliberArchiveAccess caliberAccess = new CaliberArchiveAccessFactory(GetLoginData(),Transaction).GetCaliberAccessInstance(obj1.CaliberKey1);
										if(caliberAccess==null)
										{
											throw new Exception("获得口径类型参照出错！");
										}
										CaliberItemCollection tColl= caliberAccess.GetCaliberItems(obj1.CaliberKey1);
										if(tColl.Contain(obj1.CaliberCode1))
										{
											obj.CaliberCode1Name=tColl[obj1.CaliberCode1].CaliberName;
										}
										else
										{
											throw new Exception("获得口径明细内容参照出错！");
										}
										hshTmp2.Add(obj1.CaliberKey1,tColl);
									}
									
								}
								
									
								// The second slot uses the same lookup and cache as the first.
								obj.CaliberCode2=obj1.CaliberCode2;
								obj.CaliberKey2=obj1.CaliberKey2;
								if(obj1.CaliberKey2!="" && obj1.CaliberCode2!="")
								{
									if(hshTmp2.Contains(obj1.CaliberKey2))
									{
										if(((CaliberItemCollection)hshTmp2[obj1.CaliberKey2]).Contain(obj1.CaliberCode2))
										{

											obj.CaliberCode2Name=((CaliberItemCollection)hshTmp2[obj1.CaliberKey2])[obj1.CaliberCode2].CaliberName;
										}
										else
										{
											throw new Exception("获得口径明细内容参照出错！");
										}
									}
									else
									{
										ICaliberArchiveAccess caliberAccess = new CaliberArchiveAccessFactory(GetLoginData(),Transaction).GetCaliberAccessInstance(obj1.CaliberKey2);
										if(caliberAccess==null)
										{
											throw new Exception("获得口径类型参照出错！");
										}
										CaliberItemCollection tColl= caliberAccess.GetCaliberItems(obj1.CaliberKey2);
										if(tColl.Contain(obj1.CaliberCode2))
										{
											obj.CaliberCode2Name=tColl[obj1.CaliberCode2].CaliberName;
										}
										else
										{
											throw new Exception("获得口径明细内容参照出错！");
										}
										hshTmp2.Add(obj1.CaliberKey2,tColl);
									}
									
								}
								
								// The third slot uses the same lookup and cache as the first two.
								obj.CaliberCode3=obj1.CaliberCode3;
								obj.CaliberKey3=obj1.CaliberKey3;
								if(obj1.CaliberKey3!="" && obj1.CaliberCode3!="")
								{
									if(hshTmp2.Contains(obj1.CaliberKey3))
									{
										if(((CaliberItemCollection)hshTmp2[obj1.CaliberKey3]).Contain(obj1.CaliberCode3))
										{

											obj.CaliberCode3Name=((CaliberItemCollection)hshTmp2[obj1.CaliberKey3])[obj1.CaliberCode3].CaliberName;
										}
										else
										{
											throw new Exception("获得口径明细内容参照出错！");
										}
									}
									else
									{
										ICaliberArchiveAccess caliberAccess = new CaliberArchiveAccessFactory(GetLoginData(),Transaction).GetCaliberAccessInstance(obj1.CaliberKey3);
										if(caliberAccess==null)
										{
											throw new Exception("获得口径类型参照出错！");
										}
										CaliberItemCollection tColl= caliberAccess.GetCaliberItems(obj1.CaliberKey3);
										if(tColl.Contain(obj1.CaliberCode3))
										{
											obj.CaliberCode3Name=tColl[obj1.CaliberCode3].CaliberName;
										}
										else
										{
											throw new Exception("获得口径明细内容参照出错！");
										}
										hshTmp2.Add(obj1.CaliberKey3,tColl);
									}
									
								}
								bCalibersFilled=true;
							}
							// iBegin counts the rows matched so far for this detail. The first row
							// fills TargetCode1, dValue1 and TargetCode1Name in all twelve period
							// entries, the second row fills the "2" fields, and so on. A fifth row
							// with the same combination throws.
							ArrayList tList = GetCtrlFactDatasPeriodList(obj1);
							switch(iBegin)
							{
								case 1:
									// k runs from 0 to 11 over the PeriodList entries, pairing
									// entry k with tList[k], the amount of month k+1.
									for(int k=0;k<12;k++)
									{
										((CtrlFactDatasTargetGroup)obj.PeriodList[k]).TargetCode1=obj1.TargetCode;
										((CtrlFactDatasTargetGroup)obj.PeriodList[k]).dValue1=Convert.ToDecimal(tList[k]);
										// The target name must be in hshTmp3, the targets of the
										// requested group; otherwise this throws.
										if(hshTmp3.Contains(obj1.TargetCode))
										{
											((CtrlFactDatasTargetGroup)obj.PeriodList[k]).TargetCode1Name=Convert.ToString(hshTmp3[obj1.TargetCode]);
										}
										else
										{
											throw new Exception("获得指标明细项名称出错！");
										}
									}
									iBegin ++;
									break;
								case 2:
									for(int k=0;k<12;k++)
									{
										((CtrlFactDatasTargetGroup)obj.PeriodList[k]).TargetCode2=obj1.TargetCode;
										((CtrlFactDatasTargetGroup)obj.PeriodList[k]).dValue2=Convert.ToDecimal(tList[k]);
										if(hshTmp3.Contains(obj1.TargetCode))
										{
											((CtrlFactDatasTargetGroup)obj.PeriodList[k]).TargetCode2Name=Convert.ToString(hshTmp3[obj1.TargetCode]);
										}
										else
										{
											throw new Exception("获得指标明细项名称出错！");
										}
									}
									iBegin ++;
									break;
								case 3:
									for(int k=0;k<12;k++)
									{
										((CtrlFactDatasTargetGroup)obj.PeriodList[k]).TargetCode3=obj1.TargetCode;
										((CtrlFactDatasTargetGroup)obj.PeriodList[k]).dValue3=Convert.ToDecimal(tList[k]);
										if(hshTmp3.Contains(obj1.TargetCode))
										{
											((CtrlFactDatasTargetGroup)obj.PeriodList[k]).TargetCode3Name=Convert.ToString(hshTmp3[obj1.TargetCode]);
										}
										else
										{
											throw new Exception("获得指标明细项名称出错！");
										}
									}
									iBegin ++;
									break;
								case 4:
									for(int k=0;k<12;k++)
									{
										((CtrlFactDatasTargetGroup)obj.PeriodList[k]).TargetCode4=obj1.TargetCode;
										((CtrlFactDatasTargetGroup)obj.PeriodList[k]).dValue4=Convert.ToDecimal(tList[k]);
										if(hshTmp3.Contains(obj1.TargetCode))
										{
											((CtrlFactDatasTargetGroup)obj.PeriodList[k]).TargetCode4Name=Convert.ToString(hshTmp3[obj1.TargetCode]);
										}
										else
										{
											throw new Exception("获得指标明细项名称出错！");
										}
									}
									iBegin ++;
									break;
								default:
									throw new Exception("当前指标组的指标个数超标!");

							}
						}
						else
						{
							continue;
						}
					}
					// The detail is added even when no combination was left to claim.
					rtnObjsDetails.Add(obj);
				}
				rtnObj.CtrlFactDatasCellDetails=rtnObjsDetails;
				return rtnObj;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Builds the control report XML for several items. The condition XML must have a root with
		/// cCaliberKey, cCaliberCode and cTargetGroup children, plus one cItemCode child per item;
		/// SelectSingleNode returns null for an absent child, so reading its InnerText then throws.
		/// The output is a &lt;root&gt; element holding one &lt;items&gt; element per item that has
		/// a started rule and at least one reported row.
		/// </summary>
		public string GetCtrlReportData(string sConsitionXml)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(sConsitionXml);
				string sCaliberKey =xmlDoc.DocumentElement.SelectSingleNode("cCaliberKey").InnerText;
				string sCaliberCode =xmlDoc.DocumentElement.SelectSingleNode("cCaliberCode").InnerText;
				string sGroupCode = xmlDoc.DocumentElement.SelectSingleNode("cTargetGroup").InnerText;
				// cItemCode_Field doubles as the XPath name of the item elements.
				XmlNodeList xlTmp = xmlDoc.DocumentElement.SelectNodes(cItemCode_Field);//获得要查询的项目列表
				// hashTmp is reused as the condition table for each GetModuleAuth call below, and
				// is cleared before each use.
				Hashtable hashTmp = new Hashtable();
				
				XmlDocument rtnXmlDoc = new XmlDocument();
				rtnXmlDoc.LoadXml("<root></root>");
				XmlElement rtnXmlElement = rtnXmlDoc.DocumentElement;
                bool fAdmin = true;
                // The current user is looked up by UserID in the full user list. Administrators
                // skip the per-organ filtering of rows below.
                User currentUser = new UserAccess(GetLoginData(), Transaction).GetUsers()[GetLoginData().UserID];
                fAdmin = currentUser.IsAdmin;
				for(int i=0;i<xlTmp.Count;i++)
				{
					XmlElement xeRow1 =rtnXmlDoc.CreateElement("items");
					XmlNode xNode;
					int iCount=0 ;
					string sItemCode="";
					sItemCode = xlTmp[i].InnerText;
					
					// Items with no rule for the group, or with a rule that is not started, are
					// skipped and produce no <items> element.
					CtrlRulesMaster objCtrlRulesMaster= new CtrlRulesMasterAccess(GetLoginData(),Transaction).GetCtrlRulesMaster(sItemCode,sGroupCode);
					int PeriodCount=0;
					if(objCtrlRulesMaster==null)
					{
						continue;
					}
					else
					{
						if(!objCtrlRulesMaster.StartCtrl)
						{
							continue;
						}
						
						// GetQueryCmd returns a new command each time, so each item runs its own
						// query into a fresh DataTable.
						SqlDataAdapter adp =new SqlDataAdapter(GetQueryCmd(sItemCode,sCaliberKey,sCaliberCode,sGroupCode));
						DataTable dt = new DataTable();
						adp.Fill(dt);
                        if (!fAdmin)
                        {
                            // OldCount lets the check after filtering tell an empty result apart
                            // from one emptied by missing rights.
                            int OldCount = dt.Rows.Count;
                            //查询授权
                            AuthSetAccess objAuthSetAccess = new AuthSetAccess(GetLoginData(), Transaction);
                            try
                            {
                                Hashtable hshAuth = new Hashtable();
                                // Only rows whose first caliber key is the literal "Organ" are
                                // checked, with their first caliber code taken as the organ.
                                // Delete only marks a row; marked rows stay in dt.Rows until
                                // AcceptChanges below removes them.
                                for (int DataCount = (dt.Rows.Count - 1); DataCount >= 0; DataCount--)
                                {
                                    if (dt.Rows[DataCount][cCaliberKey1_Field].ToString() == "Organ")
                                    {
                                        string sOrgan = dt.Rows[DataCount][cCaliberCode1_Field].ToString();
                                        hashTmp.Clear();
                                        hashTmp.Add("Item", sItemCode);
                                        hashTmp.Add("Organ", sOrgan);
                                        // hshAuth caches the ModuleAuth for each item and organ
                                        // pair, joined with an apostrophe, so an organ repeated
                                        // over several rows is looked up only once.
                                        string sAuthKey = sItemCode + "'" + sOrgan;
                                        if (hshAuth.Contains(sAuthKey))
                                        {
                                            if (!((ModuleAuth)hshAuth[sAuthKey]).IsControlQuery)
                                            {

                                                dt.Rows[DataCount].Delete();
                                            }
                                            continue;
                                        }

                                        ModuleAuth objModuleAuth = objAuthSetAccess.GetModuleAuth(hashTmp);
                                        hshAuth.Add(sAuthKey, objModuleAuth);
                                        if (!objModuleAuth.IsControlQuery)
                                            dt.Rows[DataCount].Delete();
                                    }
                                }
                                hshAuth.Clear();
                            }
                            finally
                            {
                                if (objAuthSetAccess != null)
                                    objAuthSetAccess.Dispose();
                            }
                            
                            // After AcceptChanges the deleted rows are gone from dt.Rows. If rows
                            // existed and none remain, every row was an organ row the user may not
                            // query, and an AppException with code 0 is thrown.
                            dt.AcceptChanges();
                            if (OldCount > 0 && dt.Rows.Count == 0) //如果原始数据存在，并且权限过滤后数据不存在
                                throw new AppException("在查询的控制报告中，您没有相应的预算项目+机构权限。", 0);
                        }
						
						// htCheckIsDeatil holds the item and caliber text, joined with
						// apostrophes, of each combination already turned into a report row, so
						// each combination yields one <Row> even when several target rows share
						// it. rAdd makes the header nodes of <items> appear only once per item.
						Hashtable htCheckIsDeatil = new Hashtable();
						bool rAdd=false;
						foreach(DataRow row in dt.Rows)//遍历表中的项目
						{
							string sTargetCode = (string)row[cTargetCode_Field];
							// First branch: target codes whose character at index 2 is neither '5'
							// nor '1' start a report row. Rows with '1' never start one
							// themselves; they are picked up by the inner loop below together with
							// the '2' rows of the same combination.
							if(sTargetCode.Substring(2,1)!="5" && sTargetCode.Substring(2,1)!="1")//如果是控制口径项目
							{
								string tmp=(string)row[cItemCode_Field]+"'"+row[cCaliberKey1_Field]+"'"+row[cCaliberCode1_Field]+"'"+row[cCaliberKey2_Field]+"'"+row[cCaliberCode2_Field]+"'"+row[cCaliberKey3_Field]+"'"+row[cCaliberCode3_Field]+"'";
								if(!htCheckIsDeatil.Contains(tmp))
								{
									iCount++;
									htCheckIsDeatil.Add(tmp,tmp);
									CtrlReportCellDetail obj = new CtrlReportCellDetail();
									obj.ItemCode =(string)row[cItemCode_Field];
									obj.ItemName =(string)row["cItemName"];
									obj.CaliberKey1=row[cCaliberKey1_Field].ToString();
									obj.CaliberCode1=row[cCaliberCode1_Field].ToString();
									obj.CaliberKey2=row[cCaliberKey2_Field].ToString();
									obj.CaliberCode2=row[cCaliberCode2_Field].ToString();
									obj.CaliberKey3=row[cCaliberKey3_Field].ToString();
									obj.CaliberCode3=row[cCaliberCode3_Field].ToString();
									// The caliber the report was queried by is removed from the
									// shown slots, and the others shift left; the comparison
									// ignores case. Example: with query key "" and slots (A,a1),
									// ("",""), (B,b1), the first test fails, the second matches
									// the empty key and moves B into slot 2, giving (A,a1),
									// (B,b1), ("","").
									if( sCaliberKey.ToUpper()==obj.CaliberKey1.ToUpper())
									{
										obj.CaliberKey1=obj.CaliberKey2;
										obj.CaliberCode1=obj.CaliberCode2;
										obj.CaliberKey2=obj.CaliberKey3;
										obj.CaliberCode2=obj.CaliberCode3;
										obj.CaliberKey3="";
										obj.CaliberCode3="";
									}
									if(sCaliberKey.ToUpper()==obj.CaliberKey2.ToUpper())
									{
										obj.CaliberKey2=obj.CaliberKey3;
										obj.CaliberCode2=obj.CaliberCode3;
										obj.CaliberKey3="";
										obj.CaliberCode3="";
									}
									if(sCaliberKey.ToUpper()==obj.CaliberKey3.ToUpper())
									{
										obj.CaliberKey3="";
										obj.CaliberCode3="";
									}
									// If slot 1 is still empty, slot 2 moves up into it. Only
									// slots 1 and 2 are used from here on, for names, header nodes
									// and rights checks.
									if(obj.CaliberKey1=="")
									{
										obj.CaliberKey1=obj.CaliberKey2;
										obj.CaliberCode1=obj.CaliberCode2;
										obj.CaliberKey2="";
										obj.CaliberCode2="";
									}
									if(obj.CaliberCode1!="")
									{
										obj.CaliberCode1Name=GetCaliberCodeName(obj.CaliberKey1,obj.CaliberCode1);
									}
									if(obj.CaliberCode2!="")
									{
										obj.CaliberCode2Name=GetCaliberCodeName(obj.CaliberKey2,obj.CaliberCode2);
									}

									// cPeriod codes map to period counts: "0" gives 12, "1" gives
									// 4, and "2" and "3" give 1. Any other code throws.
									// PeriodCount feeds the TotalDataRowCount below.
									if((string)row[cPeriod_Field]=="0")
									{
										PeriodCount=12;
										obj.Period = 12;
										obj.PeriodType="0";
									}
									else if((string)row[cPeriod_Field]=="1")
									{
										PeriodCount=4;
										obj.Period = 4;
										obj.PeriodType="1";

									}
									else if((string)row[cPeriod_Field]=="2")
									{
										PeriodCount=1;
										obj.Period = 1;
										obj.PeriodType="2";

									}
									else if((string)row[cPeriod_Field]=="3")
									{
										PeriodCount=1;
										obj.Period = 1;
										obj.PeriodType="3";

									}
									else
									{
										throw new Exception("项目编号为"+(string)row[cItemCode_Field]+"的周期类型不正确！");
									}

									// Second pass over all rows. Every '1' or '2' row with the
									// same item and caliber text fills its target slot of this
									// report row through AddItemByDataRow. The first such row of
									// the item also writes the header nodes of <items>.
									foreach(DataRow row1 in dt.Rows)//重新遍历项目得到控制指标
									{
										string sTargetCode1 = (string)row1[cTargetCode_Field];
										if(sTargetCode1.Substring(2,1)!="5" && (sTargetCode1.Substring(2,1)=="1" || sTargetCode1.Substring(2,1)=="2"))
										{
											string tmp2=(string)row1[cItemCode_Field]+"'"+row1[cCaliberKey1_Field]+"'"+row1[cCaliberCode1_Field]+"'"+row1[cCaliberKey2_Field]+"'"+row1[cCaliberCode2_Field]+"'"+row1[cCaliberKey3_Field]+"'"+row1[cCaliberCode3_Field]+"'";
											if(tmp==tmp2)
											{
												if(!rAdd)
												{
													sItemCode = (string)row1[cItemCode_Field];
													// The period is read again from the matching row.
													// For codes "2" and "3" only PeriodType is set here,
													// which leaves obj.Period at the 1 set above.
													if((string)row1[cPeriod_Field]=="0")
													{
														PeriodCount=12;
														obj.Period = 12;
														obj.PeriodType="0";
									
													}
													else if((string)row1[cPeriod_Field]=="1")
													{
														PeriodCount=4;
														obj.Period = 4;
														obj.PeriodType="1";

													}
													else if((string)row1[cPeriod_Field]=="2")
													{
														PeriodCount=1;
														obj.PeriodType="2";

													}
													else if((string)row1[cPeriod_Field]=="3")
													{
														PeriodCount=1;
														obj.PeriodType="3";

													}
													else
													{
														throw new Exception("项目编号为"+(string)row1[cItemCode_Field]+"的周期类型不正确！");
													}
													if(obj.CaliberKey1!="")
													{
														xNode=rtnXmlDoc.CreateElement("CaliberKey1");
														xNode.InnerText = GetCaliberTypeName(obj.CaliberKey1);
														xeRow1.AppendChild(xNode);
														xNode = null;
													}
													else
													{
														xNode=rtnXmlDoc.CreateElement("CaliberKey1");
														xNode.InnerText = "";
														xeRow1.AppendChild(xNode);
														xNode = null;
													}
													if(obj.CaliberKey2!="")
													{
														xNode=rtnXmlDoc.CreateElement("CaliberKey2");
														xNode.InnerText = GetCaliberTypeName(obj.CaliberKey2);
														xeRow1.AppendChild(xNode);
														xNode = null;
													}
													else
													{
														xNode=rtnXmlDoc.CreateElement("CaliberKey2");
														xNode.InnerText ="";
														xeRow1.AppendChild(xNode);
														xNode = null;
													}

													xNode=rtnXmlDoc.CreateElement("ItemCode");
													xNode.InnerText = sItemCode;
													xeRow1.AppendChild(xNode);
													xNode = null;

													xNode=rtnXmlDoc.CreateElement("ItemName");
													xNode.InnerText = obj.ItemName;
													xeRow1.AppendChild(xNode);
													xNode = null;

							
													// TargetRelation is "true" when the header was
													// written from this branch and "false" when the '5'
													// branch wrote it first.
													xNode=rtnXmlDoc.CreateElement("TargetRelation");
													xNode.InnerText ="true";
													xeRow1.AppendChild(xNode);
													xNode = null;

													xNode=rtnXmlDoc.CreateElement("TargetGroupName");
													// The group name is looked up with positions 5 to 7
													// of the matching row's target code.
													xNode.InnerText =new TargetAccess(GetLoginData(),Transaction).GetTargetGroup(sTargetCode1.Substring(5,3)).Name;
													xeRow1.AppendChild(xNode);
													xNode = null;

								
													xNode=rtnXmlDoc.CreateElement("PeriodCount");
													xNode.InnerText = PeriodCount.ToString();
													xeRow1.AppendChild(xNode);
													xNode = null;

													xNode=rtnXmlDoc.CreateElement("PeriodType");
													xNode.InnerText = obj.PeriodType;
													xeRow1.AppendChild(xNode);
													xNode = null;
							
													rAdd=true;
												}
												// Called for every matching row, including the one
												// that wrote the header.
												AddItemByDataRow(row1,obj,sCaliberKey);
											}
										}
									}
									// CalcDefault derives the carried, cumulative and total slots
									// from the values just filled. The '5' branch below does not
									// call it.
									CalcDefault(obj);	//计算缺省值
									xNode=rtnXmlDoc.CreateElement("Row");
                                    // CheckAuth may hide the fact values of this row, so it must
                                    // run before GetXml serialises the row.
                                    CheckAuth(sItemCode, sCaliberKey, sCaliberCode, obj);								//RowAuth
					
									xNode.InnerXml = obj.GetXml();
									xeRow1.AppendChild(xNode);
									xNode = null;
								}
							}
							// Second branch: each '5' target code starts a row of its own, and
							// only '5' rows of the same combination are merged into it. Their
							// values land in slot 1 of each period entry.
							if(sTargetCode.Substring(2,1)=="5")//如果是控制向
							{
								string tmp=(string)row[cItemCode_Field]+"'"+row[cCaliberKey1_Field]+"'"+row[cCaliberCode1_Field]+"'"+row[cCaliberKey2_Field]+"'"+row[cCaliberCode2_Field]+"'"+row[cCaliberKey3_Field]+"'"+row[cCaliberCode3_Field]+"'";
								if(!htCheckIsDeatil.Contains(tmp))
								{
									iCount++;
									htCheckIsDeatil.Add(tmp,tmp);
									CtrlReportCellDetail obj = new CtrlReportCellDetail();
									obj.ItemCode =(string)row[cItemCode_Field];
									obj.ItemName =(string)row["cItemName"];
									obj.CaliberKey1=row[cCaliberKey1_Field].ToString();
									obj.CaliberCode1=row[cCaliberCode1_Field].ToString();
									obj.CaliberKey2=row[cCaliberKey2_Field].ToString();
									obj.CaliberCode2=row[cCaliberCode2_Field].ToString();
									obj.CaliberKey3=row[cCaliberKey3_Field].ToString();
									obj.CaliberCode3=row[cCaliberCode3_Field].ToString();
									if( sCaliberKey.ToUpper()==obj.CaliberKey1.ToUpper())
									{
										obj.CaliberKey1=obj.CaliberKey2;
										obj.CaliberCode1=obj.CaliberCode2;
										obj.CaliberKey2=obj.CaliberKey3;
										obj.CaliberCode2=obj.CaliberCode3;
										obj.CaliberKey3="";
										obj.CaliberCode3="";
									}
									if(sCaliberKey.ToUpper()==obj.CaliberKey2.ToUpper())
									{
										obj.CaliberKey2=obj.CaliberKey3;
										obj.CaliberCode2=obj.CaliberCode3;
										obj.CaliberKey3="";
										obj.CaliberCode3="";
									}
									if(sCaliberKey.ToUpper()==obj.CaliberKey3.ToUpper())
									{
										obj.CaliberKey3="";
										obj.CaliberCode3="";
									}
									if(obj.CaliberKey1=="")
									{
										obj.CaliberKey1=obj.CaliberKey2;
										obj.CaliberCode1=obj.CaliberCode2;
										obj.CaliberKey2="";
										obj.CaliberCode2="";
									}
									if(obj.CaliberCode1!="")
									{
										obj.CaliberCode1Name=GetCaliberCodeName(obj.CaliberKey1,obj.CaliberCode1);
									}
									if(obj.CaliberCode2!="")
									{
										obj.CaliberCode2Name=GetCaliberCodeName(obj.CaliberKey2,obj.CaliberCode2);
									}
									if((string)row[cPeriod_Field]=="0")
									{
										PeriodCount=12;
										obj.Period = 12;
										obj.PeriodType="0";
									}
									else if((string)row[cPeriod_Field]=="1")
									{
										PeriodCount=4;
										obj.Period = 4;
										obj.PeriodType="1";

									}
									else if((string)row[cPeriod_Field]=="2")
									{
										PeriodCount=1;
										obj.Period = 1;
										obj.PeriodType="2";

									}
									else if((string)row[cPeriod_Field]=="3")
									{
										PeriodCount=1;
										obj.Period = 1;
										obj.PeriodType="3";

									}
									else
									{
										throw new Exception("项目编号为"+(string)row[cItemCode_Field]+"的周期类型不正确！");
									}

									// Unlike the first branch, only '5' rows are gathered here.
									foreach(DataRow row1 in dt.Rows)
									{
										string sTargetCode1 = (string)row1[cTargetCode_Field];
										if(sTargetCode1.Substring(2,1)=="5")//如果是控制向
										{
											string tmp2=(string)row1[cItemCode_Field]+"'"+row1[cCaliberKey1_Field]+"'"+row1[cCaliberCode1_Field]+"'"+row1[cCaliberKey2_Field]+"'"+row1[cCaliberCode2_Field]+"'"+row1[cCaliberKey3_Field]+"'"+row1[cCaliberCode3_Field]+"'";
											if(tmp==tmp2)
											{
												if(!rAdd)
												{
													sItemCode = (string)row1[cItemCode_Field];
													if((string)row1[cPeriod_Field]=="0")
													{
														PeriodCount=12;
														obj.Period = 12;
														obj.PeriodType="0";


													}
													else if((string)row1[cPeriod_Field]=="1")
													{
														PeriodCount=4;
														obj.Period = 4;
														obj.PeriodType="1";


													}
													else if((string)row1[cPeriod_Field]=="2")
													{
														PeriodCount=1;

														obj.PeriodType="2";


													}
													else if((string)row1[cPeriod_Field]=="3")
													{
														PeriodCount=1;

														obj.PeriodType="3";


													}
													else
													{
														throw new Exception("项目编号为"+(string)row1[cItemCode_Field]+"的周期类型不正确！");
													}
													if(obj.CaliberKey1!="")
													{
														xNode=rtnXmlDoc.CreateElement("CaliberKey1");
														xNode.InnerText = GetCaliberTypeName(obj.CaliberKey1);
														xeRow1.AppendChild(xNode);
														xNode = null;
													}
													else
													{
														xNode=rtnXmlDoc.CreateElement("CaliberKey1");
														xNode.InnerText = "";
														xeRow1.AppendChild(xNode);
														xNode = null;
													}
													if(obj.CaliberKey2!="")
													{
														xNode=rtnXmlDoc.CreateElement("CaliberKey2");
														xNode.InnerText = GetCaliberTypeName(obj.CaliberKey2);
														xeRow1.AppendChild(xNode);
														xNode = null;
													}
													else
													{
														xNode=rtnXmlDoc.CreateElement("CaliberKey2");
														xNode.InnerText ="";
														xeRow1.AppendChild(xNode);
														xNode = null;
													}
													xNode=rtnXmlDoc.CreateElement("ItemCode");
													xNode.InnerText = sItemCode;
													xeRow1.AppendChild(xNode);
													xNode = null;

													xNode=rtnXmlDoc.CreateElement("ItemName");
													xNode.InnerText = obj.ItemName;
													xeRow1.AppendChild(xNode);
													xNode = null;

							
													xNode=rtnXmlDoc.CreateElement("TargetRelation");
													xNode.InnerText ="false";
													xeRow1.AppendChild(xNode);
													xNode = null;

													xNode=rtnXmlDoc.CreateElement("TargetGroupName");
													xNode.InnerText =new TargetAccess(GetLoginData(),Transaction).GetTargetGroup(sTargetCode1.Substring(5,3)).Name;
													xeRow1.AppendChild(xNode);
													xNode = null;

													xNode=rtnXmlDoc.CreateElement("PeriodCount");
													xNode.InnerText = PeriodCount.ToString();
													xeRow1.AppendChild(xNode);
													xNode = null;

													xNode=rtnXmlDoc.CreateElement("PeriodType");
													xNode.InnerText = obj.PeriodType;
													xeRow1.AppendChild(xNode);
													xNode = null;
							
													rAdd=true;
												}
												AddItemByDataRow(row1,obj,sCaliberKey);
											}
										}
									}
									// The row is serialised without running CalcDefault, so it
									// carries only the slots that AddValueByPeriodCount and
									// CheckAuth set.
									xNode=rtnXmlDoc.CreateElement("Row");
                                    CheckAuth(sItemCode, sCaliberKey, sCaliberCode, obj);								//RowAuth
					
									xNode.InnerXml= obj.GetXml();
									xeRow1.AppendChild(xNode);
									xNode = null;
								}
							}
						}
						// Items with no reported row get no <items> element. Example: 5 rows with
						// PeriodCount 4 give 5*4+3 = 23. PeriodCount holds whatever the last
						// handled row set.
						if(iCount>=1)
						{
							xNode=rtnXmlDoc.CreateElement("TotalDataRowCount");
							iCount=iCount*PeriodCount;
							xNode.InnerXml=(iCount+3).ToString();//加3是因为控制报告会增加TD1,TD2和TD3格式，所以要加上这些行数后，报表才会有滚动条
							xeRow1.AppendChild(xNode);
							xNode = null;
					



							rtnXmlElement.AppendChild(xeRow1);
						}
					}
				}

				return rtnXmlDoc.InnerXml;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Fills the four value slots of periods 1 to 12. For every period after the first, slot 0
		/// is the previous period's slot 3; slot 3 is slot 0 plus slot 1; and slot 2 is the running
		/// total of slot 1. Example: slot 0 of period 1 is 100 and slot 1 holds 10 then 20. Period
		/// 1 gives slot 3 = 110 and slot 2 = 10; period 2 gets slot 0 = 110, slot 3 = 130 and slot
		/// 2 = 30. Budget and fact values are handled alike.
		/// </summary>
		public void CalcDefault(CtrlReportCellDetail objCtrlReportCellDetail)
		{
			for(int i=1;i<13;i++)
			{
				// Period 1 keeps the slot 0 value that AddValueByPeriodCount set.
				if(i!=1)
				{
					objCtrlReportCellDetail[i][0].dBudgetValue=
						objCtrlReportCellDetail[i-1][3].dBudgetValue;
					objCtrlReportCellDetail[i][0].dFactValue=
						objCtrlReportCellDetail[i-1][3].dFactValue;
				}

				// All twelve periods are processed whatever the row's period count, so for
				// quarterly or single-period rows the months in between carry totals forward with
				// a slot 1 of whatever their entries hold.
				objCtrlReportCellDetail[i][3].dBudgetValue=objCtrlReportCellDetail[i][0].dBudgetValue+objCtrlReportCellDetail[i][1].dBudgetValue;
				objCtrlReportCellDetail[i][3].dFactValue=objCtrlReportCellDetail[i][0].dFactValue+objCtrlReportCellDetail[i][1].dFactValue;
			
				if(i==1)
				{
					objCtrlReportCellDetail[i][2].dBudgetValue=objCtrlReportCellDetail[i][1].dBudgetValue;
					objCtrlReportCellDetail[i][2].dFactValue=objCtrlReportCellDetail[i][1].dFactValue;
				}
				else
				{
					objCtrlReportCellDetail[i][2].dBudgetValue=objCtrlReportCellDetail[i][1].dBudgetValue+objCtrlReportCellDetail[i-1][2].dBudgetValue;
					objCtrlReportCellDetail[i][2].dFactValue=objCtrlReportCellDetail[i][1].dFactValue+objCtrlReportCellDetail[i-1][2].dFactValue;
				}
			}
		}
		/// <summary>
		/// Dispatches on PeriodType: "2" and "3" fill one period, "1" fills four and "0" fills
		/// twelve. Any other type leaves the report row untouched.
		/// </summary>
		private void AddItemByDataRow(DataRow row,CtrlReportCellDetail obj,
			string cCaliberKey)
		{
			switch (obj.PeriodType)
			{
				case "3":
					AddValueByPeriodCount(1,row,obj);
					break;
				case "2":
					AddValueByPeriodCount(1,row,obj);
					break;
				case "1":
					AddValueByPeriodCount(4,row,obj);
					break;
				case "0":
					AddValueByPeriodCount(12,row,obj);
					break;
				default :
					break;
			}
		}

		/// <summary>
		/// Builds a fresh report query for one item, one group and an optional caliber filter over
		/// the table function BG_CtrlReportQuery. It returns the fact columns, Expr1 to Expr12,
		/// cItemName and designPeriod. Each Expr is rounded to decimal(13,2) unless the last
		/// character of the target code is '2' or '5'.
		/// </summary>
		private SqlCommand GetQueryCmd(string cItemCodes,string sCaliberKey1,string sCaliberCode1,string cTargetGroup)
		{
			string sSql ="";
			// The caliber filter passes rows that hold the key and code in any slot, with NULL
			// treated as ''. When both parameters are empty, the last OR lets every row of the
			// item and group pass.
			sSql +="select  cItemCode,cTargetCode,cCaliberKey1,cCaliberCode1   "+
                "  ,cCaliberKey2,cCaliberCode2   "+
                "  ,cCaliberKey3,cCaliberCode3   "+
                "  ,cPeriod   "+
                "  ,fPeriod1,fPeriod2,fPeriod3   "+
                "  ,fPeriod4,fPeriod5,fPeriod6   "+
                "  ,fPeriod7,fPeriod8,fPeriod9   "+
				"  ,fPeriod10,fPeriod11,fPeriod12   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr1 as decimal(13,2)) else Expr1 end ) Expr1   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr2 as decimal(13,2)) else Expr2 end ) Expr2   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr3 as decimal(13,2)) else Expr3 end ) Expr3   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr4 as decimal(13,2)) else Expr4 end ) Expr4   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr5 as decimal(13,2)) else Expr5 end ) Expr5   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr6 as decimal(13,2)) else Expr6 end ) Expr6   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr7 as decimal(13,2)) else Expr7 end ) Expr7   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr8 as decimal(13,2)) else Expr8 end ) Expr8   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr9 as decimal(13,2)) else Expr9 end ) Expr9   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr10 as decimal(13,2)) else Expr10 end ) Expr10   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr11 as decimal(13,2)) else Expr11 end ) Expr11   "+
				"  ,(case when right(cTargetCode,1)<>'2' and right(cTargetCode,1)<>'5' then cast(Expr12 as decimal(13,2)) else Expr12 end ) Expr12   "+
				"  ,cItemName,designPeriod"+
				"  from BG_CtrlReportQuery(@cItemCode,@cTargetGroup) "+
				"  where cItemCode = (@cItemCode) and cTargetCode like '%'+@cTargetGroup"+
				" and    "+
				"  ( "+
				"  (isnull(cCaliberKey1,'') = @cCaliberKey1 AND isnull(cCaliberCode1,'') = @cCaliberCode1) "+
				" OR (isnull(cCaliberKey2,'') = @cCaliberKey1 AND isnull(cCaliberCode2,'') = @cCaliberCode1) "+
				" OR (isnull(cCaliberKey3,'') = @cCaliberKey1 AND isnull(cCaliberCode3,'') = @cCaliberCode1) "+
				" OR (@cCaliberKey1='' and @cCaliberCode1='') "+
				"  )";
			
			mCmd = Transaction.NewCommand();
			mCmd.CommandType = CommandType.Text;
			// 21600 seconds, that is six hours, are allowed for the report function to run.
			mCmd.CommandTimeout=21600;
			mCmd.CommandText = sSql;
			mCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar).Value=cItemCodes;
			mCmd.Parameters.Add(cTargetGroup_Parm,SqlDbType.NVarChar).Value=cTargetGroup;
			mCmd.Parameters.Add(cCaliberKey1_Parm,SqlDbType.NVarChar).Value=sCaliberKey1;
			mCmd.Parameters.Add(cCaliberCode1_Parm,SqlDbType.NVarChar).Value=sCaliberCode1;
			return mCmd;
		}
		
		/// <summary>
		/// Joins the rule master and detail on cID to fetch iCtrlMode for an item and one target
		/// code. A new command is built on every call.
		/// </summary>
		private SqlCommand GetCtrlModeCmd(string cItemCodes,string cTargetCode)
		{
			string sSql ="select  BG_CtrlRulesMaster.cID,BG_CtrlRulesDetail.iCtrlMode "+
				" from BG_CtrlRulesMaster,BG_CtrlRulesDetail where BG_CtrlRulesMaster.cItemCode = @cItemCode "+
				"AND  BG_CtrlRulesMaster.cID = BG_CtrlRulesDetail.cID AND "+
				"  BG_CtrlRulesDetail.cTargetCode =@cTargetCode";
			
			mCtrlModeCmd = Transaction.NewCommand();
			mCtrlModeCmd.CommandType = CommandType.Text;
			mCtrlModeCmd.CommandText = sSql;
			mCtrlModeCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar).Value=cItemCodes;
			mCtrlModeCmd.Parameters.Add(cTargetCode_Parm,SqlDbType.NVarChar).Value=cTargetCode;
			return mCtrlModeCmd;
		}
		
		/// <summary>
		/// Fetches iAverageFunction from the rule master for an item and group. The command is also
		/// stored in mCtrlModeCmd.
		/// </summary>
		private SqlCommand GetCtrlAverageFunctionCmd(string cItemCodes,string cTargetGroup)
		{
			string sSql ="select  BG_CtrlRulesMaster.cID,BG_CtrlRulesMaster.iAverageFunction "+
				" from BG_CtrlRulesMaster where BG_CtrlRulesMaster.cItemCode = @cItemCode "+
				" AND   BG_CtrlRulesMaster.cTargetGroup =@cTargetGroup";
			
			mCtrlModeCmd = Transaction.NewCommand();
			mCtrlModeCmd.CommandType = CommandType.Text;
			mCtrlModeCmd.CommandText = sSql;
			mCtrlModeCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar).Value=cItemCodes;
			mCtrlModeCmd.Parameters.Add(cTargetGroup_Parm,SqlDbType.NVarChar).Value=cTargetGroup;
			return mCtrlModeCmd;
		}

		/// <summary>
		/// Returns iCtrlMode as text for an item and target code, cached under "item#target"; item
		/// I01 and target T1, for example, give the key "I01#T1". A cache hit opens no connection.
		/// When no rule row exists, "1" is cached and returned. Failures are rethrown as a new
		/// Exception carrying the item code and the original message.
		/// </summary>
		private string GetCtrlMode(string cItemCodes,string cTargetCode)
		{
			if(hashItemCtrlMode.Contains(cItemCodes+"#"+cTargetCode))
			{
				return (string)hashItemCtrlMode[cItemCodes+"#"+cTargetCode];
			}
			else
			{
				Transaction.Open();
				try
				{
					SqlDataReader dr = GetCtrlModeCmd(cItemCodes,cTargetCode).ExecuteReader();
					if(dr.Read())
					{
						string sRtnTmp = Convert.ToString(dr["iCtrlMode"]);
						hashItemCtrlMode.Add(cItemCodes+"#"+cTargetCode,sRtnTmp);
						dr.Close();
						return sRtnTmp;
					}
					else
					{
						dr.Close();
						hashItemCtrlMode.Add(cItemCodes+"#"+cTargetCode,"1");
						return "1";
					}
					
				}
				catch(Exception ex)
				{
					throw new Exception("项目编号为"+cItemCodes+"的控制方式获取失败！("+ex.Message+")");
				}
				finally
				{
					Transaction.Close();
				}
					
			}
		}

		/// <summary>
		/// Uses the same caching scheme, keyed by item and group. AddValueByPeriodCount treats "1",
		/// which is also the default when no rule is found, as an even split of the budget.
		/// </summary>
		private string GetCtrlAverageFunction(string cItemCodes,string cTargetGroup)
		{
			if(hashItemAverageFunction.Contains(cItemCodes+"#"+cTargetGroup))
			{
				return (string)hashItemAverageFunction[cItemCodes+"#"+cTargetGroup];
			}
			else
			{
				Transaction.Open();
				try
				{
					SqlDataReader dr = GetCtrlAverageFunctionCmd(cItemCodes,cTargetGroup).ExecuteReader();
					if(dr.Read())
					{
						string sRtnTmp = Convert.ToString(dr["iAverageFunction"]);
						hashItemAverageFunction.Add(cItemCodes+"#"+cTargetGroup,sRtnTmp);
						dr.Close();
						return sRtnTmp;
					}
					else
					{
						dr.Close();
						hashItemAverageFunction.Add(cItemCodes+"#"+cTargetGroup,"1");
						return "1";
					}
					
				}
				catch(Exception ex)
				{
					throw new Exception("项目编号为"+cItemCodes+"的发生额平均法获取失败！("+ex.Message+")");
				}
				finally
				{
					Transaction.Close();
				}
					
			}
		}

		/// <summary>
		/// Returns the input period type of an item in a group, or 0 when FormAccess finds no
		/// entry.
		/// </summary>
		private int GetPeriodTypeByItemCode(string sItemCode,string sTargetGroup)
		{
			ItemTargetGroup itg =  new FormAccess(GetLoginData(),Transaction).GetInputItemTargetGroup(sItemCode,sTargetGroup);
			if(itg==null)
			{
				return 0;
			}
			else
			{
				return (int)itg.PeriodType;
			}
		}

        /// <summary>
        /// Asks AuthSetAccess for the rights on the item, the queried caliber and the row's first
        /// two remaining calibers. Without the control-query right, it sets FactShowAuth to false
        /// on target slots 1 to 3 of every period the row shows. Hashtable.Add throws if two of
        /// these keys are equal.
        /// </summary>
        private void CheckAuth(string cItemCode,string cSelectKey1, string cSelectCode1, CtrlReportCellDetail obj)
		{
			try
			{
				AuthSetAccess objAuthSetAccess = new AuthSetAccess(GetLoginData(),Transaction);
				Hashtable hashTmp = new Hashtable();
				hashTmp.Add("Item",cItemCode);
                if (cSelectKey1 != "")
                {
                    hashTmp.Add(cSelectKey1, cSelectCode1);
                }
				if(obj.CaliberKey1!="")
				{
					hashTmp.Add(obj.CaliberKey1,obj.CaliberCode1);
				}
				if(obj.CaliberKey2!="")
				{
					hashTmp.Add(obj.CaliberKey2,obj.CaliberCode2);
				}
				ModuleAuth objModuleAuth = objAuthSetAccess.GetModuleAuth(hashTmp);
				if(!objModuleAuth.IsControlQuery)
				{
					// Period entries are spaced 12/Period apart, starting at 1. Period 12 covers
					// entries 1 to 12, Period 4 covers 1, 4, 7 and 10, and Period 1 covers only
					// entry 1; these are the same entries AddValueByPeriodCount fills.
					for(int i=1;i<=obj.Period;i++)
					{
						CtrlReportTargetGroup objCtrlReportTargetGroup = 
							(CtrlReportTargetGroup)obj.PeriodList[12/obj.Period*(i-1)+1];
						for(int j=1;j<=3;j++)
						{
							((CtrlReport)objCtrlReportTargetGroup.TargetCodeList[j]).FactShowAuth=false;
						}

					}

				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Fills the period entries of one report row from one DataRow. Fact values come from
		/// fPeriodN, and budget values from ExprN, shaped by the row's designPeriod and, for some
		/// target types, spread over the periods that remain. The character at index 2 of the
		/// target code picks the slot: '5' goes to slot 1, and any other digit d goes to slot d-1,
		/// so '1' lands in slot 0 and '2' in slot 1.
		/// </summary>
		private void AddValueByPeriodCount(int iPeriodCount,DataRow row,CtrlReportCellDetail obj)
		{
			string sTargetCode = (string)row[cTargetCode_Field];
			string sTargetGroup="";
			int iPeriod;
			decimal fTmp;
			int iDesignPeriod;
			// An empty designPeriod counts as 0 and writes 0 into Expr1 to Expr12 of the DataRow
			// itself, so every budget value read below is 0.
			if(row["designPeriod"].ToString()=="")
			{
				iDesignPeriod=0;
				for(int DataCount=1;DataCount<13;DataCount++)
				{
					row["Expr"+DataCount.ToString()]=0;
				}
			}
			else
			{
				iDesignPeriod=Convert.ToInt32((string)row["designPeriod"]);
			}
			// Positions 5 to 7 give the group used for the average-function lookup; position 2
			// gives the target type.
			sTargetGroup=sTargetCode.Substring(5,3);
			sTargetCode=sTargetCode.Substring(2,1);
			switch(iPeriodCount)
			{
				// Single period: the fact is fPeriod1. Design 2 or 3 takes Expr1. Design 1 sums
				// Expr1, Expr4, Expr7 and Expr10, and design 0 sums all twelve, both for types '5'
				// and '2'. Type '1' always takes Expr1. Everything lands in period entry 1.
				case 1:
					CtrlReport objCtrlReport = new CtrlReport();
					objCtrlReport.dFactValue=DataTypeConvert.ConvertToDecimal(row[fPeriod1_Field]);
					switch(iDesignPeriod)
					{
						case 2:
						case 3:
							objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr1"]);
							break;
						case 1:
							switch(sTargetCode)
							{
								case "1":
									objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr1"]);
									break;
								case "5":
								case "2":
									objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr1"])+
										DataTypeConvert.ConvertToDecimal(row["Expr4"])+
										DataTypeConvert.ConvertToDecimal(row["Expr7"])+
										DataTypeConvert.ConvertToDecimal(row["Expr10"]);
									break;
								default:
									break;
							}
							break;
						case 0:
							switch(sTargetCode)
							{
								case "1":
									objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr1"]);
									break;
								case "5":
								case "2":
									objCtrlReport.dBudgetValue=0;
									for(int DataCount=1;DataCount<=12;DataCount++)
									{
										objCtrlReport.dBudgetValue+=DataTypeConvert.ConvertToDecimal(row["Expr"+DataCount.ToString().Trim()]);
									}
									break;
								default:
									break;
							}
							break;
						default:
							break;
					}
					if(sTargetCode=="5")
					{
						((CtrlReportTargetGroup)obj.PeriodList[1]).TargetCodeList[1]=objCtrlReport;
					}
					else
					{
						((CtrlReportTargetGroup)obj.PeriodList[1]).TargetCodeList[Convert.ToInt32(sTargetCode)-1]=objCtrlReport;
					}
					break;
				// Four periods: period i reads the fact of month 3i-2, that is months 1, 4, 7 and
				// 10, and stores into entry 3i-2. fTmp accumulates those facts, the current one
				// included.
				case 4:
					fTmp=0;
					for(int i=1;i<=iPeriodCount;i++)
					{
						objCtrlReport = new CtrlReport();
						objCtrlReport.dFactValue=DataTypeConvert.ConvertToDecimal(row["fPeriod"+Convert.ToString(i*3-2)]);
						fTmp+=objCtrlReport.dFactValue;
						switch(iDesignPeriod)
						{
							case 2:
							case 3:
								switch(sTargetCode)
								{
									case "1":
										// Type '1' fills period 1 only; the other periods keep the
										// budget value a new CtrlReport starts with.
										if(i==1)
										{
											objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr1"]);
										}
										break;
									case "5":
									case "2":
										decimal dcount = DataTypeConvert.ConvertToDecimal(row["Expr1"]);
										// With function "1" the budget is split evenly. Otherwise
										// each period gets what remains of Expr1 after the earlier
										// periods' facts, divided by the periods left. Example
										// with Expr1 = 400 and facts 150, 50 and 120: period 1
										// gets 100, period 2 gets (400-150)/3 = 83.33..., period 3
										// gets (400-200)/2 = 100, and period 4 gets 400-320 = 80.
										if(GetCtrlAverageFunction(obj.ItemCode,sTargetGroup)=="1")
										{
											objCtrlReport.dBudgetValue=dcount/4;
										}
										else
										{
											switch(i)
											{
												case 1:
													objCtrlReport.dBudgetValue=dcount/4;
													break;
												case 2:
													objCtrlReport.dBudgetValue=(dcount-fTmp+objCtrlReport.dFactValue)/3;
													break;
												case 3:
													objCtrlReport.dBudgetValue=(dcount-fTmp+objCtrlReport.dFactValue)/2;
													break;
												case 4:
													objCtrlReport.dBudgetValue=(dcount-fTmp+objCtrlReport.dFactValue);
													break;
											}
										}
										break;
									default:
										break;
								}
								break;
							case 1:
								// Design 1 reads the quarter values Expr1, Expr4, Expr7 and Expr10
								// directly.
								objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr"+Convert.ToString(i*3-2).Trim()]);
								break;
							case 0:
								switch(sTargetCode)
								{
									case "1":
										if(i==1)
										{
											objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr1"]);
										}
										break;
									case "5":
									case "2":
										// Design 0 sums the three months of the quarter; period 2,
										// for example, adds Expr4, Expr5 and Expr6.
										objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr"+Convert.ToString(i*3-2).Trim()])+DataTypeConvert.ConvertToDecimal(row["Expr"+Convert.ToString(i*3-1).Trim()])+DataTypeConvert.ConvertToDecimal(row["Expr"+Convert.ToString(i*3).Trim()]);
										break;
									default:
										break;
								}
								break;
							default:
								break;
						}
						if(sTargetCode=="5")
						{
							((CtrlReportTargetGroup)obj.PeriodList[i*3-2]).TargetCodeList[1]=objCtrlReport;
						}
						else
						{
							((CtrlReportTargetGroup)obj.PeriodList[i*3-2]).TargetCodeList[Convert.ToInt32(sTargetCode)-1]=objCtrlReport;
						}
	
						
					}
					break;
				// Twelve periods: month i reads fPeriod i and stores into entry i. fTmp is the
				// year-to-date fact total and fSplitAfter the quarter-to-date total, both
				// including month i. fSplitAfter restarts at months 1, 4, 7 and 10.
				case 12:
					fTmp=0;
					decimal fSplitAfter =0;
					for(int i=1;i<=iPeriodCount;i++)
					{
				
						objCtrlReport = new CtrlReport();
						objCtrlReport.dFactValue=DataTypeConvert.ConvertToDecimal(row["fPeriod"+Convert.ToString(i)]);
						fTmp+=objCtrlReport.dFactValue;
						if(i==1 || i==4 || i==7 || i==10)
						{
							fSplitAfter=objCtrlReport.dFactValue;
						}
						else
						{
							fSplitAfter += objCtrlReport.dFactValue;
						}
						switch(iDesignPeriod)
						{
							case 2:
							case 3:
								decimal dcount = DataTypeConvert.ConvertToDecimal(row["Expr1"]);
								switch(sTargetCode)
								{
									case "1":
										break;
									case "5":
									case "2":
										// The yearly budget Expr1 is spread over the months,
										// evenly with function "1" and otherwise as remaining
										// budget over remaining months. Example with 1200 and
										// facts 100 and 140: month 1 gets 100, month 2 gets
										// (1200-100)/11 = 100, and month 3 gets (1200-240)/10 =
										// 96.
										if(GetCtrlAverageFunction(obj.ItemCode,sTargetGroup)=="1")
										{
											objCtrlReport.dBudgetValue=dcount/12;
										}
										else
										{
											if(i>1)
											{
												objCtrlReport.dBudgetValue=(dcount-fTmp+objCtrlReport.dFactValue)/(12-(i-1));
											}
											else
											{
												objCtrlReport.dBudgetValue=dcount/12;
											}
										}
										break;
									default:
										break;
								}
								// For type '1' only month 1 receives Expr1.
								if(sTargetCode=="1" && i==1)
								{
									objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr1"]);
								}
								break;
							case 1:
								// dcount was declared in the case 2/3 section; a switch block is
								// one scope, so it is only reassigned here. iPeriod is the first
								// month of the quarter that holds month i, and dcount is that
								// quarter's budget.
								dcount=0;
								iPeriod =0;
								if(i>=1 && i<4)
								{
									dcount=DataTypeConvert.ConvertToDecimal(row["Expr1"]);
									iPeriod=1;
								}
								if(i>=4 && i<7)
								{
									dcount=DataTypeConvert.ConvertToDecimal(row["Expr4"]);
									iPeriod=4;
								}
								if(i>=7 && i<10)
								{
									dcount=DataTypeConvert.ConvertToDecimal(row["Expr7"]);
									iPeriod=7;
								}
								if(i>=10 && i<=12)
								{
									dcount=DataTypeConvert.ConvertToDecimal(row["Expr10"]);
									iPeriod=10;
								}
								switch(sTargetCode)
								{
									case "1":
										break;
									case "5":
									case "2":
										// The quarter budget is spread over its months, evenly
										// with function "1" and otherwise as what is left after
										// the quarter's earlier facts, over the months left.
										// Example with 300 and facts 120 and 80 in months 4 and 5:
										// month 4 gets 100, month 5 gets (300-120)/2 = 90, and
										// month 6 gets (300-200)/1 = 100.
										if(GetCtrlAverageFunction(obj.ItemCode,sTargetGroup)=="1")
										{
											objCtrlReport.dBudgetValue=dcount/3;
										}
										else
										{
											if(i>iPeriod)
											{
												objCtrlReport.dBudgetValue=(dcount-fSplitAfter+objCtrlReport.dFactValue)/(3-(i-iPeriod));
											}
											else
											{
												objCtrlReport.dBudgetValue=dcount/3;
											}
										}
										break;
									default:
										break;
								}
								if(sTargetCode=="1" && i==1)
								{
									objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr1"]);
								}
								break;
							case 0:
								// Design 0 takes each month's ExprN directly.
								objCtrlReport.dBudgetValue=DataTypeConvert.ConvertToDecimal(row["Expr"+Convert.ToString(i)]);
								break;
							default:
								break;
						}
						if(sTargetCode=="5")
						{
							((CtrlReportTargetGroup)obj.PeriodList[i]).TargetCodeList[1]=objCtrlReport;
						}
						else
						{
							((CtrlReportTargetGroup)obj.PeriodList[i]).TargetCodeList[Convert.ToInt32(sTargetCode)-1]=objCtrlReport;
						}
	
					}
					break;
			}
		}

		// 得到口径類型名稱
		private string GetCaliberTypeName(string CaliberType)
		{
			// Served only from hashCaliberType, which the constructor fills. A key not found there
			// throws instead of querying again.
			if(hashCaliberType.Contains(CaliberType))
			{
				return (string)hashCaliberType[CaliberType];
			}
			else
			{
				throw new Exception("在基础档案中无法找到对应的口径类型！");
			}
		}
		// 得到口径類型明細内容代碼名稱
		private string GetCaliberCodeName(string CaliberType,string CaliberCode)
		{
			// The key is type + '#' + code, so type A and code 01 give "A#01". On a cache miss the
			// whole item collection of the type is loaded, but only the requested code's name is
			// cached, so another code of the same type loads the collection again.
			if(hashCaliberCode.Contains(CaliberType+"#"+CaliberCode))
			{
				return (string)hashCaliberCode[CaliberType+"#"+CaliberCode];
			}
			else
			{
				ICaliberArchiveAccess caliberAccess = new CaliberArchiveAccessFactory(GetLoginData(),Transaction).GetCaliberAccessInstance(CaliberType);
				if(caliberAccess==null)
				{
					throw new Exception("获得口径类型参照出错！");
				}
				CaliberItemCollection rtnList= caliberAccess.GetCaliberItems(CaliberType);
				if(rtnList.Contain(CaliberCode))
				{
					hashCaliberCode.Add(CaliberType+"#"+CaliberCode,rtnList[CaliberCode].CaliberName);
					return rtnList[CaliberCode].CaliberName;
				}
				else
				{
					throw new Exception("获得口径明细内容参照出错！");
				}
				
			}
		}

		/// <summary>
		/// Takes a budget form code and reads the structure that the form's data implies for ruled
		/// items. It flags item and group pairs whose caliber layout disagrees with the stored fact
		/// rows, then re-saves the fact structure of every other rule through ControlRuleAddAccess.
		/// It returns "" when nothing was flagged, and otherwise an "Err:" message listing the
		/// flagged keys.
		/// </summary>
		public string GetFactDatasForListForm(string sFormCode)
		{
			try
			{
                Hashtable objHashErrorItemCode = new Hashtable();//此处用来存放在预算表掉用该函数进行结构检测的时候，如果发现在当前的数据库不存在的组合。
				Hashtable objHashNowDataBase = new Hashtable();//此处用来存放当前数据库掉用GetFormBGDatasStructure函数后的实际数表结构，提升执行速度。
				Hashtable objNewCtrlFactDatas = new Hashtable();//此处用来存放发现新增加的维之间的组合在实际数表中不存在的重建数据。
				CtrlFactDatasCollection objFormBGDatasStructure = GetFormBGDatasStructure(sFormCode);//从预算数表中获得结构
				// Passing false as the last argument skips the prefix check that applies when a
				// new rule is added.
				CheckCtrlFactDatasStructure(objFormBGDatasStructure,objHashNowDataBase,objHashErrorItemCode,objNewCtrlFactDatas,false);//用来检测当前数据库是否存在预算数表中的结构
				ReSaveAllCtrlFactDataByFormCode(sFormCode,objHashErrorItemCode);
				if(objHashErrorItemCode.Count<=0)
				{
					return "";
				}

				string sErrorKeys="";
				foreach(string s in objHashErrorItemCode.Keys)
				{
					sErrorKeys+=s+";";
				}
				return "Err:在把该预算表新增的记录加入到控制实际数结构中时发生口径类型或者口径明细不匹配的情况，请重新保存下列组合 "+sErrorKeys+" 的控制规则来刷新控制实际数结构！";
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
        /// <summary>
        /// Compares each source row with the stored rows of its item in three steps. Step one flags
        /// the item and group when the first stored row of another group uses a different set of
        /// caliber keys. Step two runs only when bDetailCheckForAddNewCtrlRule is true, and flags
        /// the pair when a stored code in the same group extends the source code. Step three
        /// collects, in objNewCtrlFactDatas, the source rows that no stored row covers.
        /// objHashNowDataBase caches the stored rows per item for every call that shares it.
        /// </summary>
        public void CheckCtrlFactDatasStructure(CtrlFactDatasCollection objSource, Hashtable objHashNowDataBase, Hashtable objHashErrorItemCode, Hashtable objNewCtrlFactDatas, bool bDetailCheckForAddNewCtrlRule)
		{
			foreach(CtrlFactDatas obj in objSource)
			{
				// The same key text is built in ReSaveAllCtrlFactDataByFormCode from the rule
				// master's TargetGroup; both must stay identical for the skip there to work.
				string sItemCodeTargetGroup="预算项目编码:"+obj.ItemCode+"指标组编码:"+obj.TargetCode.Substring(5,3)+";";
				if(!objHashErrorItemCode.Contains(sItemCodeTargetGroup))
				{
					CtrlFactDatasCollection objFormBGDatasStructureByItemCode = new CtrlFactDatasCollection();
					if(objHashNowDataBase.Contains(obj.ItemCode))
					{
						objFormBGDatasStructureByItemCode = (CtrlFactDatasCollection)objHashNowDataBase[obj.ItemCode];
					}
					else
					{
						objFormBGDatasStructureByItemCode = GetFormBGDatasStructureByItemCode(obj.ItemCode);
						objHashNowDataBase.Add(obj.ItemCode,objFormBGDatasStructureByItemCode);
					}
					bool fGo = false;
                    foreach (CtrlFactDatas objBG in objFormBGDatasStructureByItemCode)
                    {
                        // Because of the break below, only the first stored row whose group
                        // differs from the source's is compared. The two tests check that each key
                        // of one row appears among the other row's three keys, so order does not
                        // matter. Keys (A,B,"") against (B,A,"") pass; against (A,C,"") they fail
                        // because B is absent.
                        if (obj.TargetCode.Substring(5, 3) != objBG.TargetCode.Substring(5, 3))
                        {
                            bool fKeysInBG = (obj.CaliberKey1 == objBG.CaliberKey1 || obj.CaliberKey1 == objBG.CaliberKey2 || obj.CaliberKey1 == objBG.CaliberKey3)
                                && (obj.CaliberKey2 == objBG.CaliberKey1 || obj.CaliberKey2 == objBG.CaliberKey2 || obj.CaliberKey2 == objBG.CaliberKey3)
                                && (obj.CaliberKey3 == objBG.CaliberKey1 || obj.CaliberKey3 == objBG.CaliberKey2 || obj.CaliberKey3 == objBG.CaliberKey3);
                            bool fKeysInObj = (objBG.CaliberKey1 == obj.CaliberKey1 || objBG.CaliberKey1 == obj.CaliberKey2 || objBG.CaliberKey1 == obj.CaliberKey3)
                                && (objBG.CaliberKey2 == obj.CaliberKey1 || objBG.CaliberKey2 == obj.CaliberKey2 || objBG.CaliberKey2 == obj.CaliberKey3)
                                && (objBG.CaliberKey3 == obj.CaliberKey1 || objBG.CaliberKey3 == obj.CaliberKey2 || objBG.CaliberKey3 == obj.CaliberKey3);
                            if (!fKeysInBG || !fKeysInObj)		//口径类型组合不一致
                            {
                                objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                fGo = true;
                            }
                            break;
                        }
                    }
					foreach(CtrlFactDatas objBG in objFormBGDatasStructureByItemCode)
					{
                        // Each of the nine key pairings is tested. When the keys are equal and the
                        // groups are the same, a stored code that starts with the source code but
                        // is longer flags the pair and stops the scan. Source 01 against stored
                        // 0101 is such a case.
                        if (bDetailCheckForAddNewCtrlRule)
                        {
                            if (!fGo)
                            {
                                //这四个同时为真时(1对应2对应3对应)，则返回false，四个各自相反时返回true。
                                if ((obj.CaliberKey1 == objBG.CaliberKey1 && objBG.CaliberCode1.IndexOf(obj.CaliberCode1, 0) == 0 && objBG.CaliberCode1 != obj.CaliberCode1)//1对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同	
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }
                                if ((obj.CaliberKey1 == objBG.CaliberKey2 && objBG.CaliberCode2.IndexOf(obj.CaliberCode1, 0) == 0 && objBG.CaliberCode2 != obj.CaliberCode1)//2对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同	
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }
                                if ((obj.CaliberKey1 == objBG.CaliberKey3 && objBG.CaliberCode3.IndexOf(obj.CaliberCode1, 0) == 0 && objBG.CaliberCode3 != obj.CaliberCode1)//3对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }

                                if ((obj.CaliberKey2 == objBG.CaliberKey1 && objBG.CaliberCode1.IndexOf(obj.CaliberCode2, 0) == 0 && objBG.CaliberCode1 != obj.CaliberCode2)//1对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同	
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }
                                if ((obj.CaliberKey2 == objBG.CaliberKey2 && objBG.CaliberCode2.IndexOf(obj.CaliberCode2, 0) == 0 && objBG.CaliberCode2 != obj.CaliberCode2)//2对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同	
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }
                                if ((obj.CaliberKey2 == objBG.CaliberKey3 && objBG.CaliberCode3.IndexOf(obj.CaliberCode2, 0) == 0 && objBG.CaliberCode3 != obj.CaliberCode2)//3对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }

                                if ((obj.CaliberKey3 == objBG.CaliberKey1 && objBG.CaliberCode1.IndexOf(obj.CaliberCode3, 0) == 0 && objBG.CaliberCode1 != obj.CaliberCode3)//1对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同	
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }
                                if ((obj.CaliberKey3 == objBG.CaliberKey2 && objBG.CaliberCode2.IndexOf(obj.CaliberCode3, 0) == 0 && objBG.CaliberCode2 != obj.CaliberCode3)//2对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同	
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }
                                if ((obj.CaliberKey3 == objBG.CaliberKey3 && objBG.CaliberCode3.IndexOf(obj.CaliberCode3, 0) == 0 && objBG.CaliberCode3 != obj.CaliberCode3)//3对应不完全相同
                                    && (obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//3对应完全相同
                                {
                                    objHashErrorItemCode.Add(sItemCodeTargetGroup, sItemCodeTargetGroup);
                                    fGo = true;
                                    break;
                                }
                            }
						}
					}

                    // Step three: a stored row in the same group covers the source when every
                    // source slot finds a stored slot with the same key whose code is a prefix of
                    // the source code; stored A/01, for example, covers source A/0102.
                    // String.IndexOf returns 0 for an empty search string, so an empty stored code
                    // counts as a prefix of any code.
                    if (!fGo)
                    {
                        bool fSame = true;
                        foreach (CtrlFactDatas objBG in objFormBGDatasStructureByItemCode)
                        {
                            if (((obj.CaliberKey1 == objBG.CaliberKey1 && obj.CaliberCode1.IndexOf(objBG.CaliberCode1, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3))//相同的
                                || (obj.CaliberKey1 == objBG.CaliberKey2 && obj.CaliberCode1.IndexOf(objBG.CaliberCode2, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3))//相同的
                                || (obj.CaliberKey1 == objBG.CaliberKey3 && obj.CaliberCode1.IndexOf(objBG.CaliberCode3, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//相同的
                                && ((obj.CaliberKey2 == objBG.CaliberKey1 && obj.CaliberCode2.IndexOf(objBG.CaliberCode1, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3))//相同的
                                || (obj.CaliberKey2 == objBG.CaliberKey2 && obj.CaliberCode2.IndexOf(objBG.CaliberCode2, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3))//相同的
                                || (obj.CaliberKey2 == objBG.CaliberKey3 && obj.CaliberCode2.IndexOf(objBG.CaliberCode3, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3)))//相同的
                                && ((obj.CaliberKey3 == objBG.CaliberKey1 && obj.CaliberCode3.IndexOf(objBG.CaliberCode1, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3))//相同的
                                || (obj.CaliberKey3 == objBG.CaliberKey2 && obj.CaliberCode3.IndexOf(objBG.CaliberCode2, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3))//相同的
                                || (obj.CaliberKey3 == objBG.CaliberKey3 && obj.CaliberCode3.IndexOf(objBG.CaliberCode3, 0) == 0 && obj.TargetCode.Substring(5, 3) == objBG.TargetCode.Substring(5, 3))) //相同的
                                )
                            {
                                fSame = false;
                                break;
                            }
                        }
                        if (fSame)
                        {
                            // An uncovered row is rearranged into the stored key order and kept
                            // only once per item, group and caliber text.
                            CtrlFactDatas objNewCtrlFactData = ChangeCaliberKey(obj, objFormBGDatasStructureByItemCode);
                            string sTmpKey = objNewCtrlFactData.ItemCode + "#" + objNewCtrlFactData.TargetCode.Substring(5, 3) + "#"
                                + objNewCtrlFactData.CaliberKey1 + "#" + objNewCtrlFactData.CaliberCode1 + "#" + objNewCtrlFactData.CaliberKey2
                                + "#" + objNewCtrlFactData.CaliberCode2 + "#" + objNewCtrlFactData.CaliberKey3 + "#" + objNewCtrlFactData.CaliberCode3;
                            if (!objNewCtrlFactDatas.Contains(sTmpKey))
                            {
                                objNewCtrlFactDatas.Add(sTmpKey, objNewCtrlFactData);
                            }
                        }
                    }
				}
            }
        }
		//进行CaliberKey1,CaliberKey2,CaliberKey3的重整工作，但将重整后的与原来不同的放入返回对象里。
		public CtrlFactDatas ChangeCaliberKey(CtrlFactDatas obj,CtrlFactDatasCollection objNowCtrlFactDatas)
		{
			// Each source key is copied, together with its code, into the slot where the first
			// stored row holds the same key. Later matches overwrite earlier ones, and a key that
			// matches no slot is dropped. Example: source (B,b1), (A,a1), ("","") against stored
			// keys A, B and "" gives (A,a1), (B,b1), ("",""). With no stored rows, the source
			// object itself is returned.
			CtrlFactDatas objChange = new CtrlFactDatas();
			CtrlFactDatas objStand = new CtrlFactDatas();
			if(objNowCtrlFactDatas.Count>0)
			{
				objStand = objNowCtrlFactDatas[0];
                objChange.ItemCode = obj.ItemCode;
                objChange.TargetCode = obj.TargetCode;
                objChange.Period = obj.Period;
                objChange.RowID = obj.RowID;
                objChange.Period1 = obj.Period1;
                objChange.Period2 = obj.Period2;
                objChange.Period3 = obj.Period3;
                objChange.Period4 = obj.Period4;
                objChange.Period5 = obj.Period5;
                objChange.Period6 = obj.Period6;
                objChange.Period7 = obj.Period7;
                objChange.Period8 = obj.Period8;
                objChange.Period9 = obj.Period9;
                objChange.Period10 = obj.Period10;
                objChange.Period11 = obj.Period11;
                objChange.Period12 = obj.Period12;
                objChange.Stamp = obj.Stamp;

				if(obj.CaliberKey1 == objStand.CaliberKey1)
				{
					objChange.CaliberKey1 = obj.CaliberKey1;
					objChange.CaliberCode1 = obj.CaliberCode1;
				}
				if(obj.CaliberKey1 == objStand.CaliberKey2)
				{
					objChange.CaliberKey2 = obj.CaliberKey1;
					objChange.CaliberCode2 = obj.CaliberCode1;
				}
				if(obj.CaliberKey1 == objStand.CaliberKey3)
				{
					objChange.CaliberKey3 = obj.CaliberKey1;
					objChange.CaliberCode3 = obj.CaliberCode1;
				}

				if(obj.CaliberKey2 == objStand.CaliberKey1)
				{
					objChange.CaliberKey1 = obj.CaliberKey2;
					objChange.CaliberCode1 = obj.CaliberCode2;
				}
				if(obj.CaliberKey2 == objStand.CaliberKey2)
				{
					objChange.CaliberKey2 = obj.CaliberKey2;
					objChange.CaliberCode2 = obj.CaliberCode2;
				}
				if(obj.CaliberKey2 == objStand.CaliberKey3)
				{
					objChange.CaliberKey3 = obj.CaliberKey2;
					objChange.CaliberCode3 = obj.CaliberCode2;
				}

				if(obj.CaliberKey3 == objStand.CaliberKey1)
				{
					objChange.CaliberKey1 = obj.CaliberKey3;
					objChange.CaliberCode1 = obj.CaliberCode3;
				}
				if(obj.CaliberKey3 == objStand.CaliberKey2)
				{
					objChange.CaliberKey2 = obj.CaliberKey3;
					objChange.CaliberCode2 = obj.CaliberCode3;
				}
				if(obj.CaliberKey3 == objStand.CaliberKey3)
				{
					objChange.CaliberKey3 = obj.CaliberKey3;
					objChange.CaliberCode3 = obj.CaliberCode3;
				}

				return objChange;
			}
			else
			{
				return obj;
			}
		}
		/// <summary>
		/// Reads, for one budget form, the distinct target and caliber layouts of form data whose
		/// item code starts with a ruled item code and whose target code ends with that rule's
		/// group. ItemCode is the rule master's item code, Period holds the smallest detail
		/// iPeriod, and RowID is only a 1-based sequence number.
		/// </summary>
		private  CtrlFactDatasCollection GetFormBGDatasStructure(string sFormCode)
		{
			Transaction.Open();
			try
			{
				SqlCommand cmd = Transaction.NewCommand();
				// The version subquery is compared with =, so BG_CtrlVersion must yield a single
				// row; SQL Server raises an error when a subquery used this way returns more than
				// one value.
				cmd.CommandText = 
					"select distinct "+
					"a.cItemCode,b.cTargetCode,b.cCaliberKey1,b.cCaliberCode1,b.cCaliberKey2,b.cCaliberCode2,b.cCaliberKey3,b.cCaliberCode3,min(c.iPeriod) iPeriodType "+
					"from dbo.BG_CtrlRulesMaster a inner join dbo.BG_FormBGDatas b on b.cItemCode like a.cItemCode + '%' and right(b.cTargetCode,3)=a.cTargetGroup "+
					"and b.cVersionCode =(SELECT cVersionCode FROM BG_CtrlVersion) "+
					"and b.cFormCode=@cFormCode "+
					"inner join BG_CtrlRulesDetail c on a.cid = c.cid "+
					"group by a.cItemCode,b.cTargetCode,b.cCaliberKey1,b.cCaliberCode1,b.cCaliberKey2,b.cCaliberCode2,b.cCaliberKey3,b.cCaliberCode3"
					;
				cmd.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar).Value=sFormCode;
				CtrlFactDatasCollection csLoad = new CtrlFactDatasCollection();
				SqlDataReader dr =cmd.ExecuteReader();
				int iTmp = 0;
				while(dr.Read())
				{
					iTmp++;
					CtrlFactDatas objLoad = new CtrlFactDatas();
					objLoad.RowID=iTmp.ToString();
					objLoad.ItemCode=dr[cItemCode_Field].ToString();
					objLoad.TargetCode=dr[cTargetCode_Field].ToString();
					objLoad.CaliberKey1=dr[cCaliberKey1_Field].ToString();
					objLoad.CaliberCode1=dr[cCaliberCode1_Field].ToString();
					objLoad.CaliberKey2=dr[cCaliberKey2_Field].ToString();
					objLoad.CaliberCode2=dr[cCaliberCode2_Field].ToString();
					objLoad.CaliberKey3=dr[cCaliberKey3_Field].ToString();
					objLoad.CaliberCode3=dr[cCaliberCode3_Field].ToString();
					objLoad.Period=dr["iPeriodType"].ToString();
					csLoad.Add(objLoad);
				}
				dr.Close();
				return csLoad;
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
		/// Loads the stored fact rows of exactly one item code for the structure checks, without
		/// the period amounts or the stamp.
		/// </summary>
		public  CtrlFactDatasCollection GetFormBGDatasStructureByItemCode(string sItemCode)
		{
			Transaction.Open();
			try
			{
				SqlCommand cmd = Transaction.NewCommand();
				cmd.CommandText = 
					"select * "+
					"from dbo.BG_CtrlFactDatas a "+
					"where a.cItemCode = @cItemCode"
					;
				cmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar).Value=sItemCode;
				CtrlFactDatasCollection csLoad = new CtrlFactDatasCollection();
				SqlDataReader dr =cmd.ExecuteReader();
				while(dr.Read())
				{
					CtrlFactDatas objLoad = new CtrlFactDatas();
					objLoad.RowID=dr[cRowID_Field].ToString();
					objLoad.ItemCode=dr[cItemCode_Field].ToString();
					objLoad.TargetCode=dr[cTargetCode_Field].ToString();
					objLoad.CaliberKey1=dr[cCaliberKey1_Field].ToString();
					objLoad.CaliberCode1=dr[cCaliberCode1_Field].ToString();
					objLoad.CaliberKey2=dr[cCaliberKey2_Field].ToString();
					objLoad.CaliberCode2=dr[cCaliberCode2_Field].ToString();
					objLoad.CaliberKey3=dr[cCaliberKey3_Field].ToString();
					objLoad.CaliberCode3=dr[cCaliberCode3_Field].ToString();
					objLoad.Period=dr[cPeriod_Field].ToString();
					csLoad.Add(objLoad);
				}
				dr.Close();
				return csLoad;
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
		/// Re-saves the fact structure of every control rule of every input item of a form, using
		/// the smaller period that ControlRuleAddAccess derives from the rule's details.
		/// </summary>
		public void ReSaveAllCtrlFactDataByFormCode(string sFormCode)
		{
			try
			{
				ArrayList alItems = new FormAccess(GetLoginData(),Transaction).GetInputItemByFormCode(sFormCode);
				ControlRuleAddAccess objControlRuleAddAccess = new ControlRuleAddAccess(GetLoginData(),Transaction);
				foreach(string sItemCode in alItems)
				{
					CtrlRulesMasterCollection objCtrlRulesMasterCollection = 
						new CtrlRulesMasterAccess(GetLoginData(),Transaction).GetCtrlRulesMaster(sItemCode);
					foreach(CtrlRulesMaster objCtrlRulesMaster in objCtrlRulesMasterCollection)
					{
						if(objCtrlRulesMaster!=null)
						{
							CtrlRulesDetailCollection objCtrlRulesDetailCollection = 
								new CtrlRulesDetailAccess(GetLoginData(),Transaction).GetCtrlRulesDetails(objCtrlRulesMaster.ID);

							string sTmp = objControlRuleAddAccess.GetSmallerPeriod(objCtrlRulesDetailCollection);

							objControlRuleAddAccess.SaveCtrlFactDatas(objCtrlRulesMaster,sTmp);
						}
					}
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Does the same as the public overload, but skips the rules whose item and group key is in
		/// objHashErrorItemCode.
		/// </summary>
		private void ReSaveAllCtrlFactDataByFormCode(string sFormCode,Hashtable objHashErrorItemCode)
		{
			try
			{
				ArrayList alItems = new FormAccess(GetLoginData(),Transaction).GetInputItemByFormCode(sFormCode);
				ControlRuleAddAccess objControlRuleAddAccess = new ControlRuleAddAccess(GetLoginData(),Transaction);
				foreach(string sItemCode in alItems)
				{
					CtrlRulesMasterCollection objCtrlRulesMasterCollection = 
						new CtrlRulesMasterAccess(GetLoginData(),Transaction).GetCtrlRulesMaster(sItemCode);
					foreach(CtrlRulesMaster objCtrlRulesMaster in objCtrlRulesMasterCollection)
					{
						if(objCtrlRulesMaster!=null)
						{
							string sItemCodeTargetGroup="预算项目编码:"+objCtrlRulesMaster.ItemCode+"指标组编码:"+objCtrlRulesMaster.TargetGroup+";";
							if(!objHashErrorItemCode.ContainsKey(sItemCodeTargetGroup))
							{
								CtrlRulesDetailCollection objCtrlRulesDetailCollection = 
									new CtrlRulesDetailAccess(GetLoginData(),Transaction).GetCtrlRulesDetails(objCtrlRulesMaster.ID);

								string sTmp = objControlRuleAddAccess.GetSmallerPeriod(objCtrlRulesDetailCollection);

								objControlRuleAddAccess.SaveCtrlFactDatas(objCtrlRulesMaster,sTmp);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Reports as a string whether the form's control rules allow a change. It returns "true"
		/// when the form has no input items or none of them has a rule master. It returns "false"
		/// when rules exist but none of them is started for a group the form uses for that item,
		/// and a message when one is. The scan stops before the next item once a started rule is
		/// found.
		/// </summary>
		public string CheckOrganCaliberForChange(string sFormCode)
		{
			try
			{
				ArrayList alItems = new FormAccess(GetLoginData(),Transaction).GetInputItemByFormCode(sFormCode);
				if(alItems.Count<=0)
				{
					return "true";
				}
				bool fLoad=false;
				bool fHasEffectedMaster=false;

				foreach(string sItemCode in alItems)
				{
					if(fLoad)
					{
						break;
					}
					CtrlRulesMasterCollection objCtrlRulesMasterCollection = 
						new CtrlRulesMasterAccess(GetLoginData(),Transaction).GetCtrlRulesMaster(sItemCode);
				
					// The target groups come back as XML, with each child node's text holding one
					// group code.
					string sTargetGroupCode = new FormAccess(GetLoginData(),Transaction).GetTargetGroupCodeRef(sItemCode,sFormCode); 
					ArrayList alTmpTargetGroupCode = new ArrayList();					
					XmlDocument objXmlDocumentTmp = new XmlDocument();
					objXmlDocumentTmp.LoadXml(sTargetGroupCode);
					XmlElement objXmlElementTmp = objXmlDocumentTmp.DocumentElement;
					foreach(XmlNode xn in objXmlElementTmp.ChildNodes)
					{
						alTmpTargetGroupCode.Add(xn.InnerText);
					}
					foreach(CtrlRulesMaster objCtrlRulesMaster in objCtrlRulesMasterCollection)
					{
						if(objCtrlRulesMaster!=null)
						{
							fHasEffectedMaster=true;
							if(objCtrlRulesMaster.StartCtrl)//如果控制规则启用
							{
								for(int jj=0;jj<alTmpTargetGroupCode.Count;jj++)
								{
									if(Convert.ToString(alTmpTargetGroupCode[jj])==objCtrlRulesMaster.TargetGroup)
									{
										fLoad = true;//说明控制规则启用
										break;
									}
								}
							}
						}
					}
				}
				if(fHasEffectedMaster)//存在生效的控制规则
				{
					if(fLoad)//存在启用的控制规则，则插入的时候，预算数表不允许控制报告将此规则对应的指标组修改掉
					{
						return "编号为"+sFormCode+"的预算表对应的控制规则已经启动，不允许修改！";
					}
					else
					{
						return "false";
					}
				}
				else
				{
					return "true";
				}
			}
			catch(Exception ex)
			{ 
				throw ex;
			}
		}
	}
}
