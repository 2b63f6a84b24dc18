/*
 * Builds T-SQL batch text as strings for reading, aggregating and deleting budget data; nothing
 * here opens a connection, so callers run the returned text and bind parameters such as @formCode,
 * @versionCode and @organCode. The analysis builders follow one pipeline: QuickViewForAnaly
 * declares @same and the table variable @BG_MKV_FormBgDatas, an INSERT fills that variable with
 * data rows, a SELECT INTO #BG_Search left-joins query cells to data through
 * Get9CalibersCondition, and HowToSumForNumberAndText adds the outer SELECT that turns each cell's
 * iPeriod into a sum of fPeriod columns built by GetAnalyPeriod. Two fields carry state between
 * calls: _BudgetDataType, which GetAnalyPeriod reads for its empty-range value, and _IsGroupQuery,
 * which is set through IsGroupQuery and read by AnalyQuerySql. The other methods return
 * self-contained upsert, select or delete batches.
 */
using System;
using System.Data.SqlClient;
using static SELSARO.U8.Budget.BO.BGEnum;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Holds two pieces of per-instance state, the current data type (starts as Number) and the
    /// group-query switch (starts false); several builders overwrite the data type field, so one
    /// instance shared across threads or interleaved calls can produce SQL for the wrong type.
    /// </summary>
    public class MakingSql
    {
        //数据类型
        private BudgetDataType _BudgetDataType = BudgetDataType.Number;
        //是否是分组查询
        private bool _IsGroupQuery = false;

        /// <summary>
        /// Nothing is initialised here beyond the field defaults; a caller that wants group ids
        /// (cGFDId) must set IsGroupQuery before calling AnalyQuerySql.
        /// </summary>
        public MakingSql()
        {
        }

        #region 增 删 该 查 字符串构建

        /// <summary>
        /// 读取QueryGrid数据的Sql的前部分，主要是处理全局变量
        /// </summary>
        /// <param name="tableName">取数列表视图名</param>
        /// <returns>Sql</returns>
        internal string ForepartQuery(string databaseName, string tableName, BudgetDataType dataType)
        {
            // Every data table name is qualified as databaseName + "..", which in T-SQL means that
            // database with its default schema, so the whole batch can run from another database;
            // the number tables are the default and are swapped for the text tables below.
            string dataFormName = databaseName + "..BG_FormBGDatas";
            string dataFormName1 = databaseName + "..BG_FormFactDatas";
            string dataFormName2 = "@BG_MKV_FormBgDatas";
            string dataIdColumn = "cFBDId";
            // The target board limits which item and target pairs are loaded: only rows of the
            // current @formCode whose target code starts with '2' are used, and only their last
            // three target characters take part in the join.
            string board = databaseName + "..BG_MKV_Target";
            // The caller's tableName is used as the source of query cells (aliased
            // BG_MKV_BudgetQueryEx), not as a data table.
            string boardName = tableName;

            _BudgetDataType = dataType;
            if (dataType == BudgetDataType.Text)
            {
                dataFormName = databaseName + "..BG_FormBGTextDatas";
                dataFormName1 = databaseName + "..BG_FormFactTextDatas";
            }

            // The INSERT groups by the data id and takes MAX of every column, so each data row
            // enters the table variable once even when it matches several board rows. Example:
            // board items 'A' and 'AB' both match data item 'AB01' through LIKE t1.cItemCode +
            // '%', giving two joined rows for one cFBDId that GROUP BY collapses into one.
            string sql = QuickViewForAnaly(_BudgetDataType);
            sql +=
@"
INSERT INTO @BG_MKV_FormBgDatas
SELECT BG_FormBgDatas." + dataIdColumn + @" cFBDId, MAX(BG_FormBgDatas.cItemCode) cItemCode, MAX(BG_FormBgDatas.cTargetCode) cTargetCode,  
	MAX(BG_FormBgDatas.cCaliberKey1) cCaliberKey1, MAX(BG_FormBgDatas.cCaliberCode1) cCaliberCode1,  
	MAX(BG_FormBgDatas.cCaliberKey2) cCaliberKey2, MAX(BG_FormBgDatas.cCaliberCode2) cCaliberCode2,  
	MAX(BG_FormBgDatas.cCaliberKey3) cCaliberKey3, MAX(BG_FormBgDatas.cCaliberCode3) cCaliberCode3,  
	MAX(BG_FormBgDatas.cVersionCode) cVersionCode, MAX(BG_FormBgDatas.fPeriod1) fPeriod1,  
	MAX(BG_FormBgDatas.fPeriod2) fPeriod2, MAX(BG_FormBgDatas.fPeriod3) fPeriod3,  
	MAX(BG_FormBgDatas.fPeriod4) fPeriod4, MAX(BG_FormBgDatas.fPeriod5) fPeriod5,  
	MAX(BG_FormBgDatas.fPeriod6) fPeriod6, MAX(BG_FormBgDatas.fPeriod7) fPeriod7,  
	MAX(BG_FormBgDatas.fPeriod8) fPeriod8, MAX(BG_FormBgDatas.fPeriod9) fPeriod9,  
	MAX(BG_FormBgDatas.fPeriod10) fPeriod10, MAX(BG_FormBgDatas.fPeriod11) fPeriod11,  
	MAX(BG_FormBgDatas.fPeriod12) fPeriod12, MAX(BG_FormBgDatas.iPeriodType) iPeriodType 
FROM (SELECT cItemCode, RIGHT(cTargetCode,3) cTargetCode, iPeriodType 
      FROM " + board + @" --一张表中用到的前期末级项目
      WHERE (cFormCode = @formCode) AND LEFT(cTargetCode,1) = N'2' 
      GROUP BY cItemCode, RIGHT(cTargetCode,3), iPeriodType) t1 INNER JOIN 
    " + dataFormName + @" BG_FormBgDatas ON BG_FormBgDatas.cItemCode LIKE t1.cItemCode + N'%' AND t1.cTargetCode = RIGHT(BG_FormBgDatas.cTargetCode,3) 
WHERE BG_FormBgDatas.cVersionCode = @versionCode 
GROUP BY BG_FormBgDatas." + dataIdColumn + @"

";

            #region 查询数据表

            // Builds one row per query cell with the matched data values and saves it into
            // #BG_Search; the cell's target code is turned back into '2' + its last seven
            // characters, so output codes look like the board codes and not like the '1'-prefixed
            // join key built below.
            sql +=
@"SELECT BG_MKV_BudgetQuery.iRowPos, BG_MKV_BudgetQuery.iColPos,  
       BG_MKV_BudgetQuery.cFormCode, BG_FormBgDatas.fPeriod1,  
       BG_FormBgDatas.fPeriod2, BG_FormBgDatas.fPeriod3,  
       BG_FormBgDatas.fPeriod4, BG_FormBgDatas.fPeriod5,  
       BG_FormBgDatas.fPeriod6, BG_FormBgDatas.fPeriod7,  
       BG_FormBgDatas.fPeriod8, BG_FormBgDatas.fPeriod9,  
       BG_FormBgDatas.fPeriod10, BG_FormBgDatas.fPeriod11,  
       BG_FormBgDatas.fPeriod12, BG_MKV_BudgetQuery.cItemCode,  
       BG_MKV_BudgetQuery.iPeriod, 
       '2' + RIGHT(BG_MKV_BudgetQuery.cTargetCode,7) cTargetCode, BG_MKV_BudgetQuery.cCaliberKey1,  
       BG_MKV_BudgetQuery.cCaliberCode1, BG_MKV_BudgetQuery.cCaliberKey2,  
       BG_MKV_BudgetQuery.cCaliberCode2, BG_MKV_BudgetQuery.cCaliberKey3,  
       BG_MKV_BudgetQuery.cCaliberCode3, BG_MKV_BudgetQuery.iPeriodType AS QueryPeriodType, 
       BG_MKV_BudgetQuery.bInput, BG_FormBgDatas.iPeriodType, BG_MKV_BudgetQuery.bDynamic
";
            sql += "INTO #BG_Search \n";
            // The cell subquery keeps only target codes starting with '2' and rewrites them to '1'
            // + the last seven characters so they equal the data table's codes in the join;
            // example: '2ABCDEFG' joins as '1ABCDEFG' and is output again as '2ABCDEFG'. When
            // @same is nonzero, caliber code 1 is replaced by @organCode and cells pass only if
            // their code is empty or starts with @organCode. Fact rows enter the union with an
            // empty version and period type '0', so they pass the version test. A fifth target
            // character of '1' joins all sub-items by prefix, '0' joins the exact item only.
            sql += @"FROM (SELECT cFormCode, iRowPos, iColPos, cItemCode, '1' + RIGHT(cTargetCode,7) AS cTargetCode, cColumnCode, 
		cCaliberKey1, CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode END AS cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, 
		iPeriod, iPeriodType, bInput, 0 bDynamic
	FROM " + boardName + @" BG_MKV_BudgetQueryEx
	WHERE (cCaliberCode1 = '' OR cCaliberCode1 LIKE CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode + N'%' END) AND
		LEFT(cTargetCode,1) = N'2'
	) BG_MKV_BudgetQuery LEFT JOIN 
" +
@"	(select cItemCode,cTargetCode,cCaliberKey1,cCaliberKey2,cCaliberKey3,cCaliberCode1,cCaliberCode2,cCaliberCode3,cVersionCode,fPeriod1,fPeriod2,fPeriod3,fPeriod4,fPeriod5,fPeriod6,fPeriod7,fPeriod8,fPeriod9,fPeriod10,fPeriod11,fPeriod12,iPeriodType from " + dataFormName2 + @"
	union all 
	select cItemCode,cTargetCode,cCaliberKey1,cCaliberKey2,cCaliberKey3,cCaliberCode1,cCaliberCode2,cCaliberCode3, N'',fPeriod1,fPeriod2,fPeriod3,fPeriod4,fPeriod5,fPeriod6,fPeriod7,fPeriod8,fPeriod9,fPeriod10,fPeriod11,fPeriod12, N'0' as iPeriodType from " + dataFormName1 + @" BG_FormFactDatas
	) as BG_FormBgDatas ON  
	        BG_MKV_BudgetQuery.cTargetCode = BG_FormBgDatas.cTargetCode AND  
	 	( BG_FormBgDatas.cItemCode like BG_MKV_BudgetQuery.cItemCode + N'%' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' OR  
	 	 BG_FormBgDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' ) --项目是否汇总
	AND (BG_FormBgDatas.cVersionCode = @versionCode OR BG_FormBgDatas.cVersionCode = N'') 
";


            sql += "	AND BG_MKV_BudgetQuery.cFormCode = @formCode \n";

            // The caliber rules are appended to the same ON clause; because the join is LEFT, a
            // cell whose calibers match no data row still produces one row with null periods,
            // which sums as nothing in the outer query.
            sql += Get9CalibersCondition(false);

            // Data type is chosen by the fourth target character: Number keeps every code whose
            // fourth character is not '7', Text keeps only those where it is '7', so one cell
            // never appears in both result sets.
            sql += "WHERE BG_MKV_BudgetQuery.cFormCode = @formCode AND ";
            if (_BudgetDataType == BudgetDataType.Number)
                sql += "SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,4,1) <> N'7' \n";
            else
                sql += "SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,4,1) = N'7' \n";
            // Full range 1 to 12 is passed for both the normal and the alternative bounds, so
            // every period branch can read any fPeriod column. The outer query groups the
            // #BG_Search rows of each cell so that several matched data rows add up (Number) or
            // reduce to one value (Text) per row and column position.
            sql += HowToSumForNumberAndText(_BudgetDataType, 1, 12, 1, 12) + 
@" , BG_MKV_BudgetQuery.cItemCode, BG_MKV_BudgetQuery.iPeriod, 
       BG_MKV_BudgetQuery.cTargetCode, BG_MKV_BudgetQuery.cCaliberCode1, BG_MKV_BudgetQuery.cCaliberCode2, BG_MKV_BudgetQuery.cCaliberCode3, 
       BG_MKV_BudgetQuery.cCaliberKey1, BG_MKV_BudgetQuery.cCaliberKey2, BG_MKV_BudgetQuery.cCaliberKey3,  
       BG_MKV_BudgetQuery.bInput, BG_MKV_BudgetQuery.bDynamic
FROM ( 
 	SELECT * 
 	FROM #BG_Search 
     ) as BG_MKV_BudgetQuery
GROUP BY BG_MKV_BudgetQuery.cItemCode, BG_MKV_BudgetQuery.cTargetCode, BG_MKV_BudgetQuery.iRowPos, BG_MKV_BudgetQuery.iColPos, BG_MKV_BudgetQuery.iPeriod, 
       BG_MKV_BudgetQuery.cFormCode, BG_MKV_BudgetQuery.cCaliberCode1, BG_MKV_BudgetQuery.cCaliberCode2,BG_MKV_BudgetQuery.cCaliberCode3,  
       BG_MKV_BudgetQuery.cCaliberKey1, BG_MKV_BudgetQuery.cCaliberKey2, BG_MKV_BudgetQuery.cCaliberKey3, BG_MKV_BudgetQuery.bInput, BG_MKV_BudgetQuery.bDynamic";

            #endregion

            // The returned batch uses @formCode, @versionCode and @organCode without declaring
            // them, so the caller must supply all three as command parameters.
            return sql;
        }

        /// <summary>
        /// 读取Group Query的sql
        /// </summary>
        /// <param name="formView">预算数据表或视图</param>
        /// <param name="functionType">函数类型</param>
        /// <param name="dataType">预算数据，可以为Number或者Text</param>
        /// <returns>Sql</returns>
        internal string GetGroupQuerySql(string formView, string functionType, BudgetDataType dataType)
        {
            // functionType selects the data source: "3" and "0" go through AnalyQuerySql, "1" and
            // "4" read budget rows only, "2" reads fact rows only, and any other value unions
            // budget and fact rows.
            string sql = "";
            // The view of group query cells; its rows supply item, target and caliber values that
            // the data rows are joined against.
            string dataFormName = "BG_MKV_GroupDataQuery";
            string dataFormName1 = "BG_FormFactDatas";

            int iFormType = 0;
            if(functionType == "4")
                iFormType = 4;

            if (functionType == "3" || functionType == "0")
            {
                // In this path formView is not used; the cell view name is passed as TempFormName,
                // so AnalyQuerySql skips building #BG_MKV_AnalyQuery, and FormType.BG selects its
                // branch that collapses duplicate cells to the smallest row position. Periods 1 to
                // 12 are passed.
                return AnalyQuerySql("BG_FormBGDatas", dataFormName, 1, 12, FormType.BG, dataType);
            }
            else
            {
                string fName = "BG_FormBGDatas";
                // An empty formView falls back to the standard budget table; only the fact table
                // below is switched for text, fName is not.
                if (formView.Length > 0) fName = formView;
                if (dataType == BudgetDataType.Text)
                    dataFormName1 = "BG_FormFactTextDatas";

                // DISTINCT keeps each data row once in #BG_UpDatas even when several group cells
                // match it; the inner join means cells without data add nothing here.
                sql = @"SELECT DISTINCT BG_FormBgDatas.*
INTO #BG_UpDatas
FROM " + dataFormName + @" BG_MKV_BudgetQuery  INNER JOIN
";
                // The fact branch for "2" fills columns that fact rows lack with placeholders
                // (blank form and version, null row id, bDynamic 0, period type 0) so every branch
                // yields the same column list for BG_FormBgDatas.*.
                if (functionType == "1" || functionType == "4")
                    sql += "	(select cFBDId,cFormCode,cItemCode,cTargetCode,cCaliberKey1,cCaliberKey2,cCaliberKey3,cCaliberCode1,cCaliberCode2,cCaliberCode3,cVersionCode,fPeriod1,fPeriod2,fPeriod3,fPeriod4,fPeriod5,fPeriod6,fPeriod7,fPeriod8,fPeriod9,fPeriod10,fPeriod11,fPeriod12,iRowID,bDynamic,iPeriodType from " + fName + @")
 as BG_FormBgDatas ON 
";
                else if (functionType == "2")
                    sql += "	(select cFFDId AS cFBDId,N' ' as cFormCode,cItemCode,cTargetCode,cCaliberKey1,cCaliberKey2,cCaliberKey3,cCaliberCode1,cCaliberCode2,cCaliberCode3, N' ' cVersionCode,fPeriod1,fPeriod2,fPeriod3,fPeriod4,fPeriod5,fPeriod6,fPeriod7,fPeriod8,fPeriod9,fPeriod10,fPeriod11,fPeriod12,null iRowID,0 bDynamic, 0 as iPeriodType from " + dataFormName1 + @" BG_FormFactDatas)
 as BG_FormBgDatas ON 
";
                else
                    sql +=
"	(select cFBDId,cFormCode,cItemCode,cTargetCode,cCaliberKey1,cCaliberKey2,cCaliberKey3,cCaliberCode1,cCaliberCode2,cCaliberCode3,cVersionCode,fPeriod1,fPeriod2,fPeriod3,fPeriod4,fPeriod5,fPeriod6,fPeriod7,fPeriod8,fPeriod9,fPeriod10,fPeriod11,fPeriod12,iRowID,bDynamic,iPeriodType from " + fName + @"
	union all 
	select cFFDId AS cFBDId,'' cFormCode,cItemCode,cTargetCode,cCaliberKey1,cCaliberKey2,cCaliberKey3,cCaliberCode1,cCaliberCode2,cCaliberCode3, N'',fPeriod1,fPeriod2,fPeriod3,fPeriod4,fPeriod5,fPeriod6,fPeriod7,fPeriod8,fPeriod9,fPeriod10,fPeriod11,fPeriod12,null iRowID,0 bDynamic, 0 as iPeriodType from " + dataFormName1 + @" BG_FormFactDatas
	) as BG_FormBgDatas ON 
";
                // For fact data the second character of both target codes is forced to '2' before
                // comparing, so the two codes need only agree on characters 1 and 3 to 8. Example:
                // 'X1YZZZZZ' and 'X2YZZZZZ' both become 'X2YZZZZZ' and match.
                if (functionType == "2")
                    sql += "LEFT(BG_FormBgDatas.cTargetCode,1) + N'2' + RIGHT(BG_FormBgDatas.cTargetCode,6) = LEFT(BG_MKV_BudgetQuery.cTargetCode,1) + N'2' + RIGHT(BG_MKV_BudgetQuery.cTargetCode,6) AND \n";
                else
                    sql += "BG_MKV_BudgetQuery.cTargetCode = BG_FormBgDatas.cTargetCode AND  \n";
                // Same item rule as the analysis query: a fifth target character of '1' on the
                // cell takes all sub-items by prefix, '0' takes only the exact item; fact rows
                // have an empty version and so pass the version test.
                sql += 
"	 	( BG_FormBgDatas.cItemCode like BG_MKV_BudgetQuery.cItemCode + N'%' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' OR  \n" +
"	 	 BG_FormBgDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' ) --项目是否汇总\n" +
"	AND (BG_FormBgDatas.cVersionCode = @versionCode OR BG_FormBgDatas.cVersionCode = N'') \n";
                if (functionType == "0")
                    sql += "	AND BG_MKV_BudgetQuery.cFormCode = @formCode \n";

                // The group variant of the caliber rules drops the fifth-character test in its
                // first block, so a prefix match on caliber slot 1 against data slot 1 is allowed
                // for exact-item cells too.
                sql += Get9CalibersCondition(true);

                string groupSql = "SELECT BG_UpDatas.*, BG_FormItemTargetGroup.cFormCode as cGroupFormCode\n";
                groupSql += "FROM #BG_UpDatas BG_UpDatas INNER JOIN BG_FormItemTargetGroup ON \n";
                groupSql += "BG_UpDatas.cItemCode = BG_FormItemTargetGroup.cItemCode AND RIGHT(BG_UpDatas.cTargetCode,3) = BG_FormItemTargetGroup.cTargetGroup AND bInput = 1 INNER JOIN\n";
                groupSql += "BG_Form ON BG_Form.cFormCode = BG_FormItemTargetGroup.cFormCode AND BG_Form.iSource = 0 AND BG_Form.iFormType = " + iFormType;

                // For numbers, rows are re-keyed from their own caliber code 1 to the group form's
                // organ code whenever the data code starts with it, and the twelve periods are
                // summed. Example: organ '01' with data codes '0101' (10) and '0102' (5) gives one
                // row with cCaliberCode1 '01' and 15. The ids are cast to nvarchar so MAX can pick
                // one, since MAX does not accept uniqueidentifier, and bDynamic is cast to int for
                // the same reason.
                if (dataType != BudgetDataType.Text)
                {
                    sql += @"
SELECT MAX(CAST(cFBDId AS nvarchar(60))) cFBDId, MAX(data.cFormCode) cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, BG_GroupFormOrgan.cOrganCode cCaliberCode1, cCaliberKey2, 
	cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, MAX(iRowID) iRowID, MAX(CAST(bDynamic AS int)) bDynamic, SUM(fPeriod1) 
	AS fPeriod1, SUM(fPeriod2) AS fPeriod2, SUM(fPeriod3) AS fPeriod3, SUM(fPeriod4) 
	AS fPeriod4, SUM(fPeriod5) AS fPeriod5, SUM(fPeriod6) AS fPeriod6, SUM(fPeriod7) 
	AS fPeriod7, SUM(fPeriod8) AS fPeriod8, SUM(fPeriod9) AS fPeriod9, SUM(fPeriod10) 
	AS fPeriod10, SUM(fPeriod11) AS fPeriod11, SUM(fPeriod12) AS fPeriod12
FROM (" + groupSql + @") as data INNER JOIN BG_GroupFormOrgan ON BG_GroupFormOrgan.cFormCode = data.cGroupFormCode AND 
	data.cCaliberCode1 LIKE BG_GroupFormOrgan.cOrganCode + N'%'
";
                    if (functionType == "0") sql += " AND BG_GroupFormOrgan.cOrganCode = @organCode\n";
                    // HAVING keeps every aggregate group whose fifth target character is '1', but
                    // an exact-item group ('0') only when it holds a single row, so exact-item
                    // values that several data rows would add together are dropped.
                    sql += @" GROUP BY cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberKey2, 
	BG_GroupFormOrgan.cOrganCode, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode
HAVING SUBSTRING(data.cTargetCode,5,1) = N'1' OR (SUBSTRING(data.cTargetCode,5,1) = N'0' AND COUNT(*)=1)";
                }
                else
                {
                    // Text values cannot be summed, so the same grouping takes MAX of each period;
                    // the HAVING rule is the same as for numbers.
                    sql += @"
SELECT MAX(CAST(cFBDId AS nvarchar(60))) cFBDId, MAX(data.cFormCode) cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, BG_GroupFormOrgan.cOrganCode cCaliberCode1, cCaliberKey2, 
	cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, MAX(iRowID) iRowID, MAX(CAST(bDynamic AS int)) bDynamic, MAX(fPeriod1) 
	AS fPeriod1, MAX(fPeriod2) AS fPeriod2, MAX(fPeriod3) AS fPeriod3, MAX(fPeriod4) 
	AS fPeriod4, MAX(fPeriod5) AS fPeriod5, MAX(fPeriod6) AS fPeriod6, MAX(fPeriod7) 
	AS fPeriod7, MAX(fPeriod8) AS fPeriod8, MAX(fPeriod9) AS fPeriod9, MAX(fPeriod10) 
	AS fPeriod10, MAX(fPeriod11) AS fPeriod11, MAX(fPeriod12) AS fPeriod12
FROM (" + groupSql + @") as data INNER JOIN BG_GroupFormOrgan ON BG_GroupFormOrgan.cFormCode = data.cGroupFormCode AND 
	data.cCaliberCode1 LIKE BG_GroupFormOrgan.cOrganCode + N'%'
";
                    sql += @" GROUP BY cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberKey2, 
	BG_GroupFormOrgan.cOrganCode, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode
HAVING SUBSTRING(data.cTargetCode,5,1) = N'1' OR (SUBSTRING(data.cTargetCode,5,1) = N'0' AND COUNT(*)=1)";
                }

                // The batch leaves #BG_UpDatas in place; its result is the final SELECT, one row
                // per item, target, period type, calibers with organ code and version.
                return sql;
            }
        }        

        /// <summary>
        /// 计算混合查询语句的1-12期间的值
        /// </summary>
        /// <returns>QuickView AND DROP TABLE</returns>
        private string QuickViewForAnaly(BudgetDataType dataType)
        {
            // Reads @same from the form and sets it to 0 when the form is missing or its flag is
            // null, so later CASE WHEN @same = 0 tests always get a definite value in the batches
            // that start with this text.
            string sql =
@"declare @same SMALLINT
set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode)
if (@same IS NULL) set @same = 0
declare @BG_MKV_FormBgDatas table(
	[cFBDId] [uniqueidentifier] NOT NULL ,
	[cItemCode] [nvarchar] (20)  NOT NULL ,
	[cTargetCode] [nchar] (8)  NOT NULL ,
	[cCaliberKey1] [nvarchar] (20)  NULL ,
	[cCaliberCode1] [nvarchar] (90)  NULL ,
	[cCaliberKey2] [nvarchar] (20)  NULL ,
	[cCaliberCode2] [nvarchar] (90)  NULL ,
	[cCaliberKey3] [nvarchar] (20)  NULL ,
	[cCaliberCode3] [nvarchar] (90)  NULL ,
	[cVersionCode] [nvarchar] (6)  NULL ,
";
            // Period columns take the data type of the source table, decimal(21,8) for numbers and
            // nvarchar(256) for text, so an INSERT from the other table type would fail to convert
            // or lose data; callers pass the same type they read from.
            if (dataType == BudgetDataType.Number)
                sql +=
@"	[fPeriod1] [decimal](21, 8) NULL ,
	[fPeriod2] [decimal](21, 8) NULL ,
	[fPeriod3] [decimal](21, 8) NULL ,
	[fPeriod4] [decimal](21, 8) NULL ,
	[fPeriod5] [decimal](21, 8) NULL ,
	[fPeriod6] [decimal](21, 8) NULL ,
	[fPeriod7] [decimal](21, 8) NULL ,
	[fPeriod8] [decimal](21, 8) NULL ,
	[fPeriod9] [decimal](21, 8) NULL ,
	[fPeriod10] [decimal](21, 8) NULL ,
	[fPeriod11] [decimal](21, 8) NULL ,
	[fPeriod12] [decimal](21, 8) NULL,
";
            else
                sql +=
@"	[fPeriod1] [nvarchar](256) NULL ,
	[fPeriod2] [nvarchar](256) NULL ,
	[fPeriod3] [nvarchar](256) NULL ,
	[fPeriod4] [nvarchar](256) NULL ,
	[fPeriod5] [nvarchar](256) NULL ,
	[fPeriod6] [nvarchar](256) NULL ,
	[fPeriod7] [nvarchar](256) NULL ,
	[fPeriod8] [nvarchar](256) NULL ,
	[fPeriod9] [nvarchar](256) NULL ,
	[fPeriod10] [nvarchar](256) NULL ,
	[fPeriod11] [nvarchar](256) NULL ,
	[fPeriod12] [nvarchar](256) NULL,
";
            // The period block ends with a comma so that iPeriodType closes the column list and
            // the table declaration.
            sql +=
@"	[iPeriodType] [smallint] NULL)
";
            // The returned text has to open the batch: @same and @BG_MKV_FormBgDatas exist only
            // within the batch that declares them, and every caller appends statements that
            // reference both.
            return sql;
        }

        /// <summary>
        /// 根据上下文分析返回基本预算数据集
        /// </summary>
        /// <param name="type">预算数据类型，是数值型还是文本型</param>
        /// <returns>sql</returns>
        internal string GetBaseBudgetData(BudgetDataType type)
        {
            // Returns two row sets joined by UNION ALL: rows whose caliber key 1 is 'Organ' with a
            // code starting with @organCode, and rows matched exactly to query cells of forms with
            // bMakingDutyOrganSame = 0 whose input-list organ starts with @organCode. The second
            // part excludes 'Organ' keys on both sides, so the two parts cannot return the same
            // row, and only that part uses DISTINCT.
            string sql;
            string formName = "BG_FormBGDatas";
            if (type != BudgetDataType.Number)
                formName = "BG_FormBGTextDatas";

            // The exact comparisons use '=', so a row or cell with a null caliber key or code
            // never matches in the second part; GetBudgetDataEx uses isnull for that case instead.
            sql = @"SELECT * FROM " + formName + @" BG_FormBGDatas 
WHERE (cCaliberKey1 = N'Organ') AND cCaliberCode1 LIKE @organCode + '%' AND cVersionCode = @versionCode
UNION ALL
SELECT DISTINCT BG_FormBgDatas.*
FROM " + formName + @" BG_FormBgDatas INNER JOIN
	BG_MKV_BudgetQueryEx BG_MKV_BudgetQuery ON 
	BG_FormBgDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND 
	BG_FormBgDatas.cTargetCode = BG_MKV_BudgetQuery.cTargetCode AND 
	BG_FormBgDatas.cCaliberKey1 = BG_MKV_BudgetQuery.cCaliberKey1 AND
	BG_FormBgDatas.cCaliberCode1 = BG_MKV_BudgetQuery.cCaliberCode1 AND
	BG_FormBgDatas.cCaliberKey2 = BG_MKV_BudgetQuery.cCaliberKey2 AND
	BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode2 AND
	BG_FormBgDatas.cCaliberKey3 = BG_MKV_BudgetQuery.cCaliberKey3 AND
	BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode3 AND
	BG_FormBgDatas.cVersionCode = @versionCode  AND (BG_MKV_BudgetQuery.cVersionCode IS NULL OR BG_MKV_BudgetQuery.cVersionCode = @versionCode)
	INNER JOIN BG_MKV_InputTableListAll ON BG_MKV_BudgetQuery.cFormCode = BG_MKV_InputTableListAll.cFormCode
WHERE bMakingDutyOrganSame = 0 AND BG_MKV_InputTableListAll.cOrganCode LIKE @organCode + '%' AND
	BG_MKV_BudgetQuery.cCaliberKey1 <> N'Organ' AND BG_FormBgDatas.cCaliberKey1 <> N'Organ'";

            return sql;
        }

        /// <summary>
        /// 获取BudgetQuery取到的预算数据，并提供维度重载功能
        /// </summary>
        /// <param name="type">预算数据类型</param>
        /// <param name="versionCode">版本编码</param>
        /// <param name="formCode">报表编码</param>
        /// <param name="organCode">制单责任部门</param>
        /// <returns>Sql</returns>
        internal string GetBudgetDataEx(BudgetDataType type, string versionCode, string formCode, string organCode)
        {
            // The SQL refers only to @versionCode, @formCode and @organCode, so the caller binds
            // those as command parameters.
            string sql = "";
            string formName = "BG_FormBGTextDatas";
            if (type == BudgetDataType.Number)
                formName = "BG_FormBGDatas";

            // @same decides how cells are read: with 0 each cell keeps its own caliber code 1;
            // otherwise the code is replaced by @organCode and only cells with an empty code or
            // one starting with @organCode remain.
            sql +=
@"declare @same SMALLINT
set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode)
SELECT DISTINCT BG_FormBgDatas.*
FROM " + formName + @" BG_FormBgDatas INNER JOIN
	(SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, cTargetCode, cColumnCode, 
		cCaliberKey1, CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode END AS cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, 
		iPeriodType, bInput, bDynamic
	FROM BG_MKV_BudgetQueryEx
	WHERE (cCaliberCode1 = '' OR cCaliberCode1 LIKE CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode + N'%' END) AND ";

            // The fourth target character again splits text ('7') from number rows, and matches
            // the table picked above.
            if (type == BudgetDataType.Number)
                sql += "SUBSTRING(cTargetCode,4,1) <> N'7'\n";
            else
                sql += "SUBSTRING(cTargetCode,4,1) = N'7'\n";

            // Every caliber pair is compared through isnull(..., N''), so a null on one side
            // equals an empty string on the other. The last line filters cells by organ only when
            // @organCode is not empty; an empty @organCode compares each cell's code with itself
            // and keeps all cells.
            sql +=
@"	) BG_MKV_BudgetQuery ON 
	BG_FormBgDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND 
	BG_FormBgDatas.cTargetCode = BG_MKV_BudgetQuery.cTargetCode AND 
	isnull(BG_FormBgDatas.cCaliberKey1, N'') = isnull(BG_MKV_BudgetQuery.cCaliberKey1, N'') AND
	isnull(BG_FormBgDatas.cCaliberCode1, N'') = isnull(BG_MKV_BudgetQuery.cCaliberCode1, N'') AND
	isnull(BG_FormBgDatas.cCaliberKey2, N'') = isnull(BG_MKV_BudgetQuery.cCaliberKey2, N'') AND
	isnull(BG_FormBgDatas.cCaliberCode2, N'') = isnull(BG_MKV_BudgetQuery.cCaliberCode2, N'') AND
	isnull(BG_FormBgDatas.cCaliberKey3, N'') = isnull(BG_MKV_BudgetQuery.cCaliberKey3, N'') AND
	isnull(BG_FormBgDatas.cCaliberCode3, N'') = isnull(BG_MKV_BudgetQuery.cCaliberCode3, N'') AND
	cVersionCode = @versionCode
WHERE BG_MKV_BudgetQuery.cFormCode = @formCode AND isnull(BG_MKV_BudgetQuery.cCaliberCode1, N'') = CASE WHEN (@organCode= N'') THEN isnull(BG_MKV_BudgetQuery.cCaliberCode1, N'') ELSE @organCode END";

            return sql;
        }

        /// <summary>
        /// 根据上下文分析返回基本预算数据集
        /// </summary>
        /// <param name="type">预算数据类型，是数值型还是文本型</param>
        /// <param name="formType">报表类型，this is used to look for what the data is to analysize</param>
        /// <returns>sql</returns>
        internal string GetBaseBudgetData(BudgetDataType type, FormType formType)
        {
            // Unlike the overload above, this one reads forms where bMakingDutyOrganSame = 1, that
            // have a non-empty cAuditor and whose iFormType equals formType; the enum's numeric
            // value is written into the text through Convert.ToInt16.
            string sql;
            string formName = "BG_FormBGDatas";
            if (type != BudgetDataType.Number)
                formName = "BG_FormBGTextDatas";

            // For cells whose caliber key 1 is 'Organ' the data code need only start with
            // @organCode; other cells need an exact code. The cell's version may be null or
            // @versionCode, while the data version must equal @versionCode.
            sql = @"SELECT DISTINCT BG_FormBgDatas.*
FROM " + formName + @" BG_FormBgDatas INNER JOIN
	BG_MKV_BudgetQueryEx BG_MKV_BudgetQuery ON 
	BG_FormBgDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND 
	BG_FormBgDatas.cTargetCode = BG_MKV_BudgetQuery.cTargetCode AND 
	BG_FormBgDatas.cCaliberKey1 = BG_MKV_BudgetQuery.cCaliberKey1 AND
	BG_FormBgDatas.cCaliberCode1 LIKE CASE WHEN BG_MKV_BudgetQuery.cCaliberKey1 = N'Organ' THEN 	@organCode + '%' 	ELSE BG_MKV_BudgetQuery.cCaliberCode1 END AND
	BG_FormBgDatas.cCaliberKey2 = BG_MKV_BudgetQuery.cCaliberKey2 AND
	BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode2 AND
	BG_FormBgDatas.cCaliberKey3 = BG_MKV_BudgetQuery.cCaliberKey3 AND
	BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode3 AND
	BG_FormBgDatas.cVersionCode = @versionCode  AND (BG_MKV_BudgetQuery.cVersionCode IS NULL OR BG_MKV_BudgetQuery.cVersionCode = @versionCode)
	INNER JOIN BG_Form ON BG_MKV_BudgetQuery.cFormCode = BG_Form.cFormCode AND BG_Form.cAuditor <> ''
WHERE BG_Form.iFormType = " + Convert.ToInt16(formType) + @" AND bMakingDutyOrganSame = 1";

            return sql;
        }
        
        /// <summary>
        /// 清除冗余数据
        /// </summary>
        /// <returns>Sql</returns>
        internal string GetClearFormDataSql()
        {
            // Deletes BG_FormData headers that no BG_FormOrgan row covers. When the form's
            // bMakingDutyOrganSame is 1 the organ row must equal the header's own organ; in every
            // other case it must have an empty organ code. Example: a form with the flag 1 and a
            // header for organ '02' is deleted once BG_FormOrgan has no '02' row for that form. No
            // parameters are needed.
            string sql = @"DELETE FROM BG_FormData
WHERE cFormDataId NOT IN
	(SELECT DISTINCT BG_FormData.cFormDataId
	FROM BG_FormData INNER JOIN
		BG_FormOrgan ON BG_FormData.cFormCode = BG_FormOrgan.cFormCode AND
		BG_FormOrgan.cOrganCode = CASE WHEN (SELECT bMakingDutyOrganSame FROM BG_Form WHERE BG_FormOrgan.cFormCode = BG_Form.cFormCode) = 1 THEN 
			BG_FormData.cOrganCode ELSE '' END
	)";
            return sql;
        }

        /// <summary>
        /// 组织机构发生变更时删除数据
        /// </summary>
        /// <returns>Sql</returns>
        internal string FormOrganDelDataSql()
        {
            // Order of steps matters. With @same = 0 the batch stops silently when the form has
            // any organ other than @organCode, and otherwise clears @organCode, because headers of
            // such forms are stored with an empty organ. Any header with iState above 1 raises
            // 'alreadysubmit' at severity 16, which reaches the caller as an exception, before
            // anything is deleted. Then the header, the input budget rows of the form (restricted
            // to caliber 1 'Organ' = @organCode when an organ is given) and its dynamic rows are
            // removed from both number and text tables.
            string sql =
@"declare @same SMALLINT
set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode)
if (@same = 0 AND (SELECT COUNT(*) FROM BG_FormOrgan WHERE cFormCode = @formCode AND cOrganCode <> @organCode) > 0) RETURN
if @same = 0
	set @organCode = ''
IF (SELECT COUNT(*) FROM BG_FormData WHERE iState > 1 AND cFormCode = @formCode AND cOrganCode = @organCode) > 0
BEGIN
	RAISERROR ('alreadysubmit', 16, 1)
	RETURN
END
DELETE FROM BG_FormData
WHERE (cFormCode = @formCode) AND (cOrganCode = @organCode)
IF (@organCode <> '')
BEGIN
	DELETE FROM BG_FormBGDatas WHERE cFBDId IN (
		SELECT cFBDId FROM BG_FormBGDatas INNER JOIN BG_MKV_Target ON BG_MKV_Target.cItemCode = BG_FormBGDatas.cItemCode AND
			BG_MKV_Target.cTargetGroup = RIGHT(BG_FormBGDatas.cTargetCode,3)
		WHERE BG_MKV_Target.bInput = 1 AND BG_MKV_Target.cFormCode = @formCode AND cCaliberKey1= 'Organ' AND cCaliberCode1 = @organCode
	)
	DELETE FROM BG_FormBGTextDatas WHERE cFBDId IN (
		SELECT cFBDId FROM BG_FormBGTextDatas INNER JOIN BG_MKV_Target ON BG_MKV_Target.cItemCode = BG_FormBGTextDatas.cItemCode AND
		BG_MKV_Target.cTargetGroup = RIGHT(BG_FormBGTextDatas.cTargetCode,3)
		WHERE BG_MKV_Target.bInput = 1 AND BG_MKV_Target.cFormCode = @formCode AND cCaliberKey1= 'Organ' AND cCaliberCode1 = @organCode
	)
	DELETE FROM BG_FormBGDatas WHERE cFormCode = @formCode AND cCaliberKey1= 'Organ' AND cCaliberCode1 = @organCode AND bDynamic = 1
	DELETE FROM BG_FormBGTextDatas WHERE cFormCode = @formCode AND cCaliberKey1= 'Organ' AND cCaliberCode1 = @organCode AND bDynamic = 1
END
ELSE
BEGIN
	DELETE FROM BG_FormBGDatas WHERE cFBDId IN (
		SELECT cFBDId FROM BG_FormBGDatas INNER JOIN BG_MKV_Target ON BG_MKV_Target.cItemCode = BG_FormBGDatas.cItemCode AND
			BG_MKV_Target.cTargetGroup = RIGHT(BG_FormBGDatas.cTargetCode,3)
		WHERE BG_MKV_Target.bInput = 1 AND BG_MKV_Target.cFormCode = @formCode
	)
	DELETE FROM BG_FormBGTextDatas WHERE cFBDId IN (
		SELECT cFBDId FROM BG_FormBGTextDatas INNER JOIN BG_MKV_Target ON BG_MKV_Target.cItemCode = BG_FormBGTextDatas.cItemCode AND
		BG_MKV_Target.cTargetGroup = RIGHT(BG_FormBGTextDatas.cTargetCode,3)
		WHERE BG_MKV_Target.bInput = 1 AND BG_MKV_Target.cFormCode = @formCode
	)
	DELETE FROM BG_FormBGDatas WHERE cFormCode = @formCode AND bDynamic = 1
	DELETE FROM BG_FormBGTextDatas WHERE cFormCode = @formCode AND bDynamic = 1
END";
            return sql;
        }

        /// <summary>
        /// 返回获取预算数据语句
        /// </summary>
        /// <returns></returns>
        internal string GetBudgetDataSqlByConstitute()
        {
            // The fourth character of @targetCode picks the table, '7' for text and anything else
            // for numbers, and returns the single stored row for the full key; '=' comparisons
            // mean a null caliber parameter never matches.
            string sql =
@"IF SUBSTRING(@targetCode,4,1) = N'7'
SELECT *
FROM BG_FormBGTextDatas
WHERE cItemCode = @itemCode AND cTargetCode = @targetCode AND cCaliberKey1 = @caliberKey1 AND cCaliberCode1 = @caliberCode1 AND cCaliberKey2 = @caliberKey2 AND 
	cCaliberCode2 = @caliberCode2 AND cCaliberKey3 = @caliberKey3 AND cCaliberCode3 = @caliberCode3 AND cVersionCode = @versionCode
ELSE
SELECT *
FROM BG_FormBGDatas
WHERE cItemCode = @itemCode AND cTargetCode = @targetCode AND cCaliberKey1 = @caliberKey1 AND cCaliberCode1 = @caliberCode1 AND cCaliberKey2 = @caliberKey2 AND 
	cCaliberCode2 = @caliberCode2 AND cCaliberKey3 = @caliberKey3 AND cCaliberCode3 = @caliberCode3 AND cVersionCode = @versionCode";
            return sql;
        }

        /// <summary>
        /// 清除冗余数据
        /// </summary>
        /// <returns>Sql</returns>
        internal string DelGroupDataSql()
        {
            // The join key is item code + a single quote + the last three target characters, the
            // quote keeping the two parts apart; the number and text group tables are cleared the
            // same way for input target groups of forms with iFormType = @type and the given
            // @versionCode.
            string sql =
@"DELETE FROM BG_GroupFormBGDatas
WHERE cGFDId IN 
(SELECT DISTINCT BG_GroupFormBGDatas.cGFDId 
FROM BG_GroupFormBGDatas INNER JOIN 
	BG_GroupFormItemTargetGroup ON  
	BG_GroupFormBGDatas.cItemCode + N'''' + RIGHT(BG_GroupFormBGDatas.cTargetCode,3) = BG_GroupFormItemTargetGroup.cItemCode + N'''' + BG_GroupFormItemTargetGroup.cTargetGroup
	AND BG_GroupFormItemTargetGroup.bInput = 1 INNER JOIN BG_Form ON BG_Form.cFormCode = BG_GroupFormItemTargetGroup.cFormCode
WHERE BG_Form.iFormType = @type and cVersionCode = @versionCode) 
DELETE FROM BG_GroupFormBGTextDatas 
WHERE cGFDId IN 
(SELECT DISTINCT BG_GroupFormBGTextDatas.cGFDId 
FROM BG_GroupFormBGTextDatas INNER JOIN 
	BG_GroupFormItemTargetGroup ON  
	BG_GroupFormBGTextDatas.cItemCode + N'''' + RIGHT(BG_GroupFormBGTextDatas.cTargetCode,3) = BG_GroupFormItemTargetGroup.cItemCode + N'''' + BG_GroupFormItemTargetGroup.cTargetGroup
	AND BG_GroupFormItemTargetGroup.bInput = 1 INNER JOIN BG_Form ON BG_Form.cFormCode = BG_GroupFormItemTargetGroup.cFormCode
WHERE BG_Form.iFormType = @type and cVersionCode = @versionCode)";
            return sql;
        }

        /// <summary>
        /// 清除派生数据引擎动态报表中的冗余数据 以列数据为行数据来看
        /// </summary>
        /// <param name="dataType">预算数据类型，可以为Number或者Text</param>
        /// <returns>Sql</returns>
        internal string ClearDynamicWasteDataSql(BudgetDataType dataType)
        {
            // Removes budget rows that sit at a coarser caliber level than a query cell of the
            // same dynamic form; the table name follows dataType so the row types match the table
            // variable declared below.
            string formName = "BG_FormBGDatas";
            if (dataType == BudgetDataType.Text)
                formName = "BG_FormBGTextDatas";

            // Must come first: the IF below tests @same and both branches insert into the table
            // variable declared there.
            string sql = QuickViewForAnaly(dataType);
            // Both branches load data of @versionCode for the form's input leaf items; the second
            // (@same nonzero) also needs an 'Organ' caliber in any slot starting with @organCode.
            // The self-join on BG_MKV_Target ignores target positions 3 and 4, takes input rows
            // whose item starts with a form item, and keeps codes with second character '1'. A
            // loaded row is deleted when a cell with equal item, last three target characters and
            // keys has a longer code beginning with the row's code; example: row '01', cell
            // '0101'. Slot 2 or 3 is tested only when earlier slots agree (slot 1 may differ if
            // @same = 1), and codes with a quote are skipped.
            sql += 
@"IF (@same = 0) 
INSERT INTO @BG_MKV_FormBgDatas
SELECT BG_FormBgDatas.cFBDId, MAX(BG_FormBgDatas.cItemCode) cItemCode, MAX(BG_FormBgDatas.cTargetCode) cTargetCode,  
	MAX(BG_FormBgDatas.cCaliberKey1) cCaliberKey1, MAX(BG_FormBgDatas.cCaliberCode1) cCaliberCode1,  
	MAX(BG_FormBgDatas.cCaliberKey2) cCaliberKey2, MAX(BG_FormBgDatas.cCaliberCode2) cCaliberCode2,  
	MAX(BG_FormBgDatas.cCaliberKey3) cCaliberKey3, MAX(BG_FormBgDatas.cCaliberCode3) cCaliberCode3,  
	MAX(BG_FormBgDatas.cVersionCode) cVersionCode, MAX(BG_FormBgDatas.fPeriod1) fPeriod1,  
	MAX(BG_FormBgDatas.fPeriod2) fPeriod2, MAX(BG_FormBgDatas.fPeriod3) fPeriod3,  
	MAX(BG_FormBgDatas.fPeriod4) fPeriod4, MAX(BG_FormBgDatas.fPeriod5) fPeriod5,  
	MAX(BG_FormBgDatas.fPeriod6) fPeriod6, MAX(BG_FormBgDatas.fPeriod7) fPeriod7,  
	MAX(BG_FormBgDatas.fPeriod8) fPeriod8, MAX(BG_FormBgDatas.fPeriod9) fPeriod9,  
	MAX(BG_FormBgDatas.fPeriod10) fPeriod10, MAX(BG_FormBgDatas.fPeriod11) fPeriod11,  
	MAX(BG_FormBgDatas.fPeriod12) fPeriod12, MAX(t1.iPeriodType) iPeriodType 
FROM (SELECT cItemCode, RIGHT(cTargetCode,3) cTargetCode, iPeriodType 
	FROM ( --一张表中用到的输入点末级项目
		SELECT DISTINCT b.cFormCode, b.cItemCode, a.cTargetCode, b.iPeriodType, b.bInput 
		FROM BG_MKV_Target a INNER JOIN BG_MKV_Target b ON 
			LEFT(a.cTargetCode, 2) + RIGHT(a.cTargetCode, 4) = LEFT(b.cTargetCode, 2) + RIGHT(b.cTargetCode, 4) 
		WHERE (a.cFormCode = @formCode) AND (b.bInput = 1) AND (b.cItemCode LIKE a.cItemCode + N'%') 
	) BG_MKV_ItemPeriod 
	WHERE SUBSTRING(BG_MKV_ItemPeriod.cTargetCode,2,1) = N'1' 
	GROUP BY cItemCode, RIGHT(cTargetCode,3), iPeriodType) t1 INNER JOIN 
	" + formName + @" BG_FormBgDatas ON BG_FormBgDatas.cItemCode = t1.cItemCode AND t1.cTargetCode = RIGHT(BG_FormBgDatas.cTargetCode,3) 
WHERE BG_FormBgDatas.cVersionCode = @versionCode 
GROUP BY BG_FormBgDatas.cFBDId 
ELSE 
INSERT INTO @BG_MKV_FormBgDatas
SELECT BG_FormBgDatas.cFBDId, MAX(BG_FormBgDatas.cItemCode) cItemCode, MAX(BG_FormBgDatas.cTargetCode) cTargetCode,  
	MAX(BG_FormBgDatas.cCaliberKey1) cCaliberKey1, MAX(BG_FormBgDatas.cCaliberCode1) cCaliberCode1,  
	MAX(BG_FormBgDatas.cCaliberKey2) cCaliberKey2, MAX(BG_FormBgDatas.cCaliberCode2) cCaliberCode2,  
	MAX(BG_FormBgDatas.cCaliberKey3) cCaliberKey3, MAX(BG_FormBgDatas.cCaliberCode3) cCaliberCode3,  
	MAX(BG_FormBgDatas.cVersionCode) cVersionCode, MAX(BG_FormBgDatas.fPeriod1) fPeriod1,  
	MAX(BG_FormBgDatas.fPeriod2) fPeriod2, MAX(BG_FormBgDatas.fPeriod3) fPeriod3,  
	MAX(BG_FormBgDatas.fPeriod4) fPeriod4, MAX(BG_FormBgDatas.fPeriod5) fPeriod5,  
	MAX(BG_FormBgDatas.fPeriod6) fPeriod6, MAX(BG_FormBgDatas.fPeriod7) fPeriod7,  
	MAX(BG_FormBgDatas.fPeriod8) fPeriod8, MAX(BG_FormBgDatas.fPeriod9) fPeriod9,  
	MAX(BG_FormBgDatas.fPeriod10) fPeriod10, MAX(BG_FormBgDatas.fPeriod11) fPeriod11,  
	MAX(BG_FormBgDatas.fPeriod12) fPeriod12, MAX(t1.iPeriodType) iPeriodType 
FROM (SELECT cItemCode, RIGHT(cTargetCode,3) cTargetCode, iPeriodType 
	FROM ( --一张表中用到的输入点末级项目
		SELECT DISTINCT b.cFormCode, b.cItemCode, a.cTargetCode, b.iPeriodType, b.bInput 
		FROM BG_MKV_Target a INNER JOIN BG_MKV_Target b ON 
		LEFT(a.cTargetCode, 2) + RIGHT(a.cTargetCode, 4) = LEFT(b.cTargetCode, 2) + RIGHT(b.cTargetCode, 4) 
		WHERE (a.cFormCode = @formCode) AND (b.bInput = 1) AND (b.cItemCode LIKE a.cItemCode + N'%') 
		) BG_MKV_ItemPeriod 
	WHERE SUBSTRING(BG_MKV_ItemPeriod.cTargetCode,2,1) = N'1' 
	GROUP BY cItemCode, RIGHT(cTargetCode,3), iPeriodType) t1 INNER JOIN 
	" + formName + @" BG_FormBgDatas ON BG_FormBgDatas.cItemCode = t1.cItemCode AND t1.cTargetCode = RIGHT(BG_FormBgDatas.cTargetCode,3) 
WHERE BG_FormBgDatas.cVersionCode = @versionCode AND ( 
	(cCaliberKey1 = N'Organ') AND BG_FormBgDatas.cCaliberCode1 LIKE @organCode + N'%' OR 
	(cCaliberKey2 = N'Organ') AND BG_FormBgDatas.cCaliberCode2 LIKE @organCode + N'%' OR 
	(cCaliberKey3 = N'Organ') AND BG_FormBgDatas.cCaliberCode3 LIKE @organCode + N'%') 
GROUP BY BG_FormBgDatas.cFBDId 
DELETE FROM " + formName + @" WHERE cFBDId IN 
(SELECT A.cFBDId FROM @BG_MKV_FormBgDatas A INNER JOIN 
		(SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, cTargetCode, cColumnCode, 
			cCaliberKey1, CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode END AS cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, 
			iPeriodType, bInput, bDynamic
		FROM BG_MKV_BudgetQueryEx
		WHERE (cCaliberCode1 = '' OR cCaliberCode1 LIKE CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode + N'%' END) AND
				(cVersionCode IS NULL OR cVersionCode = @versionCode) AND cFormcode = @formCode
		) B ON 
A.cItemCode = B.cItemCode AND right(A.cTargetCode,3) = right(B.cTargetCode,3) AND 
A.cCaliberKey1 = B.cCaliberKey1 AND A.cCaliberKey2 = B.cCaliberKey2 AND A.cCaliberKey3 = B.cCaliberKey3 
AND (
			(B.cCaliberKey1 = A.cCaliberKey1 AND B.cCaliberKey1 IN (SELECT cObjectKey FROM BG_MKV_Archive) AND B.cCaliberCode1 <> A.cCaliberCode1 AND B.cCaliberCode1 LIKE dbo.BPM_BM_SpecialChar(A.cCaliberCode1) + '%') AND CHARINDEX('''',A.cCaliberCode1) = 0
			OR
			(B.cCaliberKey1 = A.cCaliberKey1 AND (B.cCaliberCode1 = A.cCaliberCode1 OR @same = 1) AND B.cCaliberKey2 = A.cCaliberKey2 AND B.cCaliberKey2 IN (SELECT cObjectKey FROM BG_MKV_Archive) AND B.cCaliberCode2 <> A.cCaliberCode2 AND B.cCaliberCode2 LIKE dbo.BPM_BM_SpecialChar(A.cCaliberCode2) + '%') AND CHARINDEX('''',A.cCaliberCode2) = 0
			OR
			(B.cCaliberKey1 = A.cCaliberKey1 AND (B.cCaliberCode1 = A.cCaliberCode1 OR @same = 1) AND B.cCaliberKey2 = A.cCaliberKey2 AND B.cCaliberCode2 = A.cCaliberCode2 AND B.cCaliberKey3 = A.cCaliberKey3 AND B.cCaliberKey3 IN (SELECT cObjectKey FROM BG_MKV_Archive) AND B.cCaliberCode3 <> A.cCaliberCode3 AND B.cCaliberCode3 LIKE dbo.BPM_BM_SpecialChar(A.cCaliberCode3) + '%') AND CHARINDEX('''',A.cCaliberCode3) = 0
			)
)";

            return sql;
        }

        /// <summary>
        /// 清除派生数据引擎动态报表中的冗余数据 以数据单元为单数单位来看
        /// </summary>
        /// <param name="dataType">预算数据类型，可以为Number或者Text</param>
        /// <returns>Sql</returns>
        internal string ClearDynamicWasteDataSql(BudgetDataType dataType, string tableName, string ListTableName)
        {
            // Same rule as the overload above, applied to a caller-named table whose ids are
            // cFFDId and whose cells are read from that same table; there is no version column, so
            // versions are written as '' and not filtered.
            string sql = QuickViewForAnaly(dataType);
            // Matching ids are gathered in #GUID before anything is deleted, so the deletes from
            // tableName and from ListTableName use the same id set; ids in cFFDId must convert to
            // the table variable's uniqueidentifier column.
            sql +=
@"IF (@same = 0) 
INSERT INTO @BG_MKV_FormBgDatas
SELECT BG_FormBgDatas.cFFDId cFBDId, MAX(BG_FormBgDatas.cItemCode) cItemCode, MAX(BG_FormBgDatas.cTargetCode) cTargetCode,  
	MAX(BG_FormBgDatas.cCaliberKey1) cCaliberKey1, MAX(BG_FormBgDatas.cCaliberCode1) cCaliberCode1,  
	MAX(BG_FormBgDatas.cCaliberKey2) cCaliberKey2, MAX(BG_FormBgDatas.cCaliberCode2) cCaliberCode2,  
	MAX(BG_FormBgDatas.cCaliberKey3) cCaliberKey3, MAX(BG_FormBgDatas.cCaliberCode3) cCaliberCode3,  
	'', MAX(BG_FormBgDatas.fPeriod1) fPeriod1,  
	MAX(BG_FormBgDatas.fPeriod2) fPeriod2, MAX(BG_FormBgDatas.fPeriod3) fPeriod3,  
	MAX(BG_FormBgDatas.fPeriod4) fPeriod4, MAX(BG_FormBgDatas.fPeriod5) fPeriod5,  
	MAX(BG_FormBgDatas.fPeriod6) fPeriod6, MAX(BG_FormBgDatas.fPeriod7) fPeriod7,  
	MAX(BG_FormBgDatas.fPeriod8) fPeriod8, MAX(BG_FormBgDatas.fPeriod9) fPeriod9,  
	MAX(BG_FormBgDatas.fPeriod10) fPeriod10, MAX(BG_FormBgDatas.fPeriod11) fPeriod11,  
	MAX(BG_FormBgDatas.fPeriod12) fPeriod12, MAX(t1.iPeriodType) iPeriodType 
FROM (SELECT cItemCode, RIGHT(cTargetCode,3) cTargetCode, iPeriodType 
	FROM ( --一张表中用到的输入点末级项目
		SELECT DISTINCT b.cFormCode, b.cItemCode, a.cTargetCode, b.iPeriodType, b.bInput 
		FROM BG_MKV_Target a INNER JOIN BG_MKV_Target b ON 
			LEFT(a.cTargetCode, 2) + RIGHT(a.cTargetCode, 4) = LEFT(b.cTargetCode, 2) + RIGHT(b.cTargetCode, 4) 
		WHERE (a.cFormCode = @formCode) AND (b.bInput = 1) AND (b.cItemCode LIKE a.cItemCode + N'%') 
	) BG_MKV_ItemPeriod 
	WHERE SUBSTRING(BG_MKV_ItemPeriod.cTargetCode,2,1) = N'1' 
	GROUP BY cItemCode, RIGHT(cTargetCode,3), iPeriodType) t1 INNER JOIN 
	" + tableName + @" BG_FormBgDatas ON BG_FormBgDatas.cItemCode = t1.cItemCode AND t1.cTargetCode = RIGHT(BG_FormBgDatas.cTargetCode,3) 
GROUP BY BG_FormBgDatas.cFFDId 
ELSE 
INSERT INTO @BG_MKV_FormBgDatas
SELECT BG_FormBgDatas.cFFDId cFBDId, MAX(BG_FormBgDatas.cItemCode) cItemCode, MAX(BG_FormBgDatas.cTargetCode) cTargetCode,  
	MAX(BG_FormBgDatas.cCaliberKey1) cCaliberKey1, MAX(BG_FormBgDatas.cCaliberCode1) cCaliberCode1,  
	MAX(BG_FormBgDatas.cCaliberKey2) cCaliberKey2, MAX(BG_FormBgDatas.cCaliberCode2) cCaliberCode2,  
	MAX(BG_FormBgDatas.cCaliberKey3) cCaliberKey3, MAX(BG_FormBgDatas.cCaliberCode3) cCaliberCode3,  
	'', MAX(BG_FormBgDatas.fPeriod1) fPeriod1,  
	MAX(BG_FormBgDatas.fPeriod2) fPeriod2, MAX(BG_FormBgDatas.fPeriod3) fPeriod3,  
	MAX(BG_FormBgDatas.fPeriod4) fPeriod4, MAX(BG_FormBgDatas.fPeriod5) fPeriod5,  
	MAX(BG_FormBgDatas.fPeriod6) fPeriod6, MAX(BG_FormBgDatas.fPeriod7) fPeriod7,  
	MAX(BG_FormBgDatas.fPeriod8) fPeriod8, MAX(BG_FormBgDatas.fPeriod9) fPeriod9,  
	MAX(BG_FormBgDatas.fPeriod10) fPeriod10, MAX(BG_FormBgDatas.fPeriod11) fPeriod11,  
	MAX(BG_FormBgDatas.fPeriod12) fPeriod12, MAX(t1.iPeriodType) iPeriodType 
FROM (SELECT cItemCode, RIGHT(cTargetCode,3) cTargetCode, iPeriodType 
	FROM ( --一张表中用到的输入点末级项目
		SELECT DISTINCT b.cFormCode, b.cItemCode, a.cTargetCode, b.iPeriodType, b.bInput 
		FROM BG_MKV_Target a INNER JOIN BG_MKV_Target b ON 
		LEFT(a.cTargetCode, 2) + RIGHT(a.cTargetCode, 4) = LEFT(b.cTargetCode, 2) + RIGHT(b.cTargetCode, 4) 
		WHERE (a.cFormCode = @formCode) AND (b.bInput = 1) AND (b.cItemCode LIKE a.cItemCode + N'%') 
		) BG_MKV_ItemPeriod 
	WHERE SUBSTRING(BG_MKV_ItemPeriod.cTargetCode,2,1) = N'1' 
	GROUP BY cItemCode, RIGHT(cTargetCode,3), iPeriodType) t1 INNER JOIN 
	" + tableName + @" BG_FormBgDatas ON BG_FormBgDatas.cItemCode = t1.cItemCode AND t1.cTargetCode = RIGHT(BG_FormBgDatas.cTargetCode,3) 
WHERE ( 
	(cCaliberKey1 = N'Organ') AND BG_FormBgDatas.cCaliberCode1 LIKE @organCode + N'%' OR 
	(cCaliberKey2 = N'Organ') AND BG_FormBgDatas.cCaliberCode2 LIKE @organCode + N'%' OR 
	(cCaliberKey3 = N'Organ') AND BG_FormBgDatas.cCaliberCode3 LIKE @organCode + N'%') 
GROUP BY BG_FormBgDatas.cFFDId 
SELECT A.cFBDId INTO #GUID FROM @BG_MKV_FormBgDatas A INNER JOIN 
		(SELECT cFormCode, cItemCode, cTargetCode, 
			cCaliberKey1, CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode END AS cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, 
			0 iPeriodType, 1 bInput, 1 bDynamic
		FROM " + tableName + @"
		WHERE (cCaliberCode1 = '' OR cCaliberCode1 LIKE CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode + N'%' END) AND
				cFormcode = @formCode
		) B ON 
A.cItemCode = B.cItemCode AND right(A.cTargetCode,3) = right(B.cTargetCode,3) AND 
A.cCaliberKey1 = B.cCaliberKey1 AND A.cCaliberKey2 = B.cCaliberKey2 AND A.cCaliberKey3 = B.cCaliberKey3 
AND (
			(B.cCaliberKey1 = A.cCaliberKey1 AND B.cCaliberKey1 IN (SELECT cObjectKey FROM BG_MKV_Archive) AND B.cCaliberCode1 <> A.cCaliberCode1 AND B.cCaliberCode1 LIKE dbo.BPM_BM_SpecialChar(A.cCaliberCode1) + '%') AND CHARINDEX('''',A.cCaliberCode1) = 0
			OR
			(B.cCaliberKey1 = A.cCaliberKey1 AND (B.cCaliberCode1 = A.cCaliberCode1 OR @same = 1) AND B.cCaliberKey2 = A.cCaliberKey2 AND B.cCaliberKey2 IN (SELECT cObjectKey FROM BG_MKV_Archive) AND B.cCaliberCode2 <> A.cCaliberCode2 AND B.cCaliberCode2 LIKE dbo.BPM_BM_SpecialChar(A.cCaliberCode2) + '%') AND CHARINDEX('''',A.cCaliberCode2) = 0
			OR
			(B.cCaliberKey1 = A.cCaliberKey1 AND (B.cCaliberCode1 = A.cCaliberCode1 OR @same = 1) AND B.cCaliberKey2 = A.cCaliberKey2 AND B.cCaliberCode2 = A.cCaliberCode2 AND B.cCaliberKey3 = A.cCaliberKey3 AND B.cCaliberKey3 IN (SELECT cObjectKey FROM BG_MKV_Archive) AND B.cCaliberCode3 <> A.cCaliberCode3 AND B.cCaliberCode3 LIKE dbo.BPM_BM_SpecialChar(A.cCaliberCode3) + '%') AND CHARINDEX('''',A.cCaliberCode3) = 0
			)

DELETE FROM " + tableName + @" WHERE cFFDId IN 
(SELECT cFBDId FROM #GUID)DELETE FROM " + ListTableName + @" WHERE cFFDId IN 
(SELECT cFBDId FROM #GUID)";

            return sql;
        }

        /// <summary>
        /// 返回获取报表数据的SQL
        /// </summary>
        /// <returns>Sql</returns>
        internal string GetFormDataSql()
        {
            string sql = "";

            // Upserts the form header: when no row exists for form, version and organ it inserts
            // one with iState 1 and the form's iSource; otherwise it resets the existing row to
            // iState 1, clears submitter, auditor and audit opinion, and refreshes organizer and
            // source. Parameters @organizer and @formType are needed besides the three keys.
            sql = 
@"declare @source smallint
set @source= (select iSource from BG_Form where cFormCode = @formCode)
IF (SELECT COUNT(*)
FROM BG_FormData
WHERE cFormCode = @formCode AND cVersionCode = @versionCode AND 
		cOrganCode = @organCode) = 0
BEGIN
INSERT INTO BG_FormData(cFormCode, cVersionCode, cOrganCode, cOrganizer, iState, iSource, iFormType)
VALUES (@formCode, @versionCode, @organCode, @organizer, 1, @source, @formType) 
END
ELSE
UPDATE BG_FormData
SET cOrganizer = @organizer, cSubmit = null, cAuditor = null, cAuditOpinion = null, iSource = @source, iState = 1
WHERE cVersionCode = @versionCode AND isnull(cOrganCode, '') 
		= @organCode AND cFormCode = @formCode";
            return sql;
        }

        /// <summary>
        /// 混合查询获取报表数据的SQL
        /// </summary>
        /// <param name="dataFormName">预算数据表</param>
        /// <param name="iSMonth">开始期间</param>
        /// <param name="iEMonth">结束期间</param>
        /// <param name="TempFormName">备份的取数单元列表</param>
        /// <param name="type">报表类型</param>
        /// <returns>Sql</returns>
        internal string AnalyQuerySql(string dataFormName, string TempFormName, int iSMonth, int iEMonth, FormType type, BudgetDataType dataType)
        {
            // The copies give a second period window used only for cells whose iPeriod is 1 with
            // QueryPeriodType 2; FormType.QJ widens that window to 1..12 while the main window
            // keeps the caller's bounds.
            int iSMonthTmp = iSMonth;
            int iEMonthTmp = iEMonth;

            string dataFormName1 = "BG_FormFactDatas";
            string dataFormName2 = "@BG_MKV_FormBgDatas";
            string dataIdColumn = "cFBDId";
            string board = "#BG_MKV_Target";
            string quickView = "";
            // When no cell table is given, the form's rows of BG_MKV_AnalyQuery for this data type
            // are copied into #BG_MKV_AnalyQuery and that copy becomes the cell source.
            if (TempFormName.Length == 0)
            {
                quickView = @"select * into #BG_MKV_AnalyQuery from BG_MKV_AnalyQuery where cFormCode = @formCode
";
                if (dataType == BudgetDataType.Number)
                {
                    quickView += "	AND SUBSTRING(cTargetCode,4,1) <> N'7'\n";
                }
                else
                {
                    quickView += "	AND SUBSTRING(cTargetCode,4,1) = N'7'\n";
                }
                TempFormName = "#BG_MKV_AnalyQuery";
            }

            // Stored on the instance for the WHERE tests below and for GetAnalyPeriod.
            _BudgetDataType = dataType;
            if (dataType == BudgetDataType.Text)
            {
                dataFormName1 = "BG_FormFactTextDatas";
            }
            if (_IsGroupQuery)
            {
                dataFormName1 = "";
            }
            if (type == FormType.QJ)
            {
                iSMonthTmp = 1; iEMonthTmp = 12;
            }

            if (_IsGroupQuery)
            {
                // Group data tables key their rows by cGFDId, so the id column in the INSERT and
                // GROUP BY follows the mode.
                dataIdColumn = "cGFDId";
            }

            if (type == FormType.DynamicForm) board = TempFormName;

            // Statement order: declarations, optional cell copy, #BG_MKV_Target, #t1,
            // table-variable INSERT, #BG_FormBgDatas, #BG_Search, final SELECT, then drops; each
            // step reads tables made by the one before it.
            string sql = QuickViewForAnaly(_BudgetDataType);
            sql += quickView;
            sql +=
@"
select * into #BG_MKV_Target from BG_MKV_Target where cFormCode = @formCode 
";
            if (dataType == BudgetDataType.Number) 
                sql += " AND SUBSTRING(cTargetCode,4,1) <> N'7' \n";
            else
                sql += " AND SUBSTRING(cTargetCode,4,1) = N'7' \n";

            // #t1 lists input leaf items reachable from the board: board row a and target row b
            // must agree on the first character and the last five characters of the target code, b
            // must be an input, and b's item must start with a's item. Example: a item 'A1' pulls
            // b items 'A101' and 'A102'. Only the last three target characters are kept.
            sql += @"SELECT cItemCode, RIGHT(cTargetCode,3) cTargetCode, iPeriodType into #t1 
      FROM ( --一张表中用到的输入点末级项目 
  SELECT DISTINCT b.cFormCode, b.cItemCode, a.cTargetCode, b.iPeriodType, b.bInput  
  FROM " + board + @" a INNER JOIN BG_MKV_Target b ON  
   LEFT(a.cTargetCode, 1) + RIGHT(a.cTargetCode, 5) = LEFT(b.cTargetCode, 1) + RIGHT(b.cTargetCode, 5)
  WHERE (a.cFormCode = @formCode) AND (b.bInput = 1) AND (b.cItemCode LIKE a.cItemCode + N'%')
    ) BG_MKV_ItemPeriod  
      GROUP BY cItemCode, RIGHT(cTargetCode,3), iPeriodType 
";
            // Loads the data table into the table variable, one row per id through GROUP BY with
            // MAX, using an item prefix match against #t1; the data-type test below is added to
            // the ON clause of this join.
            sql += @"
INSERT INTO " + dataFormName2 + @"
SELECT BG_FormBgDatas." + dataIdColumn + @" cFBDId, MAX(BG_FormBgDatas.cItemCode) cItemCode, MAX(BG_FormBgDatas.cTargetCode) cTargetCode,  
	MAX(BG_FormBgDatas.cCaliberKey1) cCaliberKey1, MAX(BG_FormBgDatas.cCaliberCode1) cCaliberCode1,  
	MAX(BG_FormBgDatas.cCaliberKey2) cCaliberKey2, MAX(BG_FormBgDatas.cCaliberCode2) cCaliberCode2,  
	MAX(BG_FormBgDatas.cCaliberKey3) cCaliberKey3, MAX(BG_FormBgDatas.cCaliberCode3) cCaliberCode3,  
	MAX(BG_FormBgDatas.cVersionCode) cVersionCode, MAX(BG_FormBgDatas.fPeriod1) fPeriod1,  
	MAX(BG_FormBgDatas.fPeriod2) fPeriod2, MAX(BG_FormBgDatas.fPeriod3) fPeriod3,  
	MAX(BG_FormBgDatas.fPeriod4) fPeriod4, MAX(BG_FormBgDatas.fPeriod5) fPeriod5,  
	MAX(BG_FormBgDatas.fPeriod6) fPeriod6, MAX(BG_FormBgDatas.fPeriod7) fPeriod7,  
	MAX(BG_FormBgDatas.fPeriod8) fPeriod8, MAX(BG_FormBgDatas.fPeriod9) fPeriod9,  
	MAX(BG_FormBgDatas.fPeriod10) fPeriod10, MAX(BG_FormBgDatas.fPeriod11) fPeriod11,  
	MAX(BG_FormBgDatas.fPeriod12) fPeriod12, MAX(BG_FormBgDatas.iPeriodType) iPeriodType 
FROM #t1 t1 INNER JOIN 
    " + dataFormName + @" BG_FormBgDatas ON BG_FormBgDatas.cItemCode LIKE t1.cItemCode + '%' AND t1.cTargetCode = RIGHT(BG_FormBgDatas.cTargetCode,3) 
";
            if (dataType == BudgetDataType.Number)
            {
                sql += " and SUBSTRING(BG_FormBgDatas.cTargetCode,4,1) <> N'7' \n";
            }
            else
            {
                sql += " and SUBSTRING(BG_FormBgDatas.cTargetCode,4,1) = N'7' \n";
            }
            sql += @"WHERE BG_FormBgDatas.cVersionCode = @versionCode 
GROUP BY BG_FormBgDatas." + dataIdColumn + "\n";

            // #BG_FormBgDatas combines loaded budget rows with fact rows so the cell join sees
            // both; fact rows carry an empty version and period type '0'.
            sql += @"select * into #BG_FormBgDatas from (  
select cItemCode,cTargetCode,cCaliberKey1,cCaliberKey2,cCaliberKey3,cCaliberCode1,  
cCaliberCode2,cCaliberCode3,cVersionCode,fPeriod1,fPeriod2,fPeriod3,fPeriod4,fPeriod5  
,fPeriod6,fPeriod7,fPeriod8,fPeriod9,fPeriod10,fPeriod11,fPeriod12,iPeriodType   
from " + dataFormName2 + "\n";

            #region 记账部门编制综合情况表取预算依据
            // Fact rows are limited to items for which some BG_Item code is a prefix of a #t1 item
            // (CHARINDEX = 1 means the match starts at the first character) and to last-three
            // target characters present in #t1.
            if (!_IsGroupQuery)
            {
                sql += " union all\n" +
@"select cItemCode,cTargetCode,cCaliberKey1,cCaliberKey2,cCaliberKey3,cCaliberCode1,cCaliberCode2,  
cCaliberCode3, N'' cVersionCode,fPeriod1,fPeriod2,fPeriod3,fPeriod4,  
fPeriod5,fPeriod6,fPeriod7,fPeriod8,fPeriod9,fPeriod10,  
fPeriod11,fPeriod12, N'0' as iPeriodType   
from " + dataFormName1 + @" BG_FormFactDatas   
where cItemCode in (   
select distinct b.cItemCode from #t1 a,BG_Item b where charindex(b.cItemCode,a.cItemCode)=1)  
and right(cTargetCode,3) in (select distinct cTargetCode from #t1)  
";
            }
            
            #endregion

            // Closes the derived table of the SELECT INTO; T-SQL requires the alias even though it
            // is never referenced.
            sql += " ) ttttt \n";

            sql += 
@"SELECT BG_MKV_BudgetQuery.iRowPos, BG_MKV_BudgetQuery.iColPos,  
       BG_MKV_BudgetQuery.cFormCode, BG_FormBgDatas.fPeriod1,  
       BG_FormBgDatas.fPeriod2, BG_FormBgDatas.fPeriod3,  
       BG_FormBgDatas.fPeriod4, BG_FormBgDatas.fPeriod5,  
       BG_FormBgDatas.fPeriod6, BG_FormBgDatas.fPeriod7,  
       BG_FormBgDatas.fPeriod8, BG_FormBgDatas.fPeriod9,  
       BG_FormBgDatas.fPeriod10, BG_FormBgDatas.fPeriod11,  
       BG_FormBgDatas.fPeriod12, BG_MKV_BudgetQuery.cItemCode,  
       BG_MKV_BudgetQuery.iPeriod, 
       BG_MKV_BudgetQuery.cTargetCode, BG_MKV_BudgetQuery.cCaliberKey1,  
       BG_MKV_BudgetQuery.cCaliberCode1, BG_MKV_BudgetQuery.cCaliberKey2,  
       BG_MKV_BudgetQuery.cCaliberCode2, BG_MKV_BudgetQuery.cCaliberKey3,  
       BG_MKV_BudgetQuery.cCaliberCode3, BG_MKV_BudgetQuery.iPeriodType AS QueryPeriodType, 
       BG_MKV_BudgetQuery.bInput, BG_FormBgDatas.iPeriodType, BG_MKV_BudgetQuery.bDynamic
";
            sql += "INTO #BG_Search \n";
            // For BG forms cells are grouped on every column except the row position and keep
            // MIN(iRowPos), so two cells that differ only in row collapse into one and are counted
            // once; other form types read the cell table as it is.
            if (type == FormType.BG)
            {
                sql += @"FROM (SELECT cFormCode, MIN(iRowPos) iRowPos, iColPos, cItemCode, cTargetCode, cColumnCode, 
				cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, 
				iPeriod, iPeriodType, bInput, bDynamic 
			FROM (
				SELECT cFormCode, iRowPos, iColPos, cItemCode, cTargetCode, cColumnCode, 
					cCaliberKey1, CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode END AS cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, 
					iPeriod, iPeriodType, bInput, bDynamic 
				FROM " + TempFormName + @" BG_MKV_BudgetQueryEx
				WHERE (cCaliberCode1 = '' OR cCaliberCode1 LIKE CASE WHEN @same = 0 THEN cCaliberCode1 ELSE @organCode + N'%' END) AND ";
                if (_BudgetDataType == BudgetDataType.Number)
                    sql += "SUBSTRING(cTargetCode,4,1) <> N'7' AND\n";
                else
                    sql += "SUBSTRING(cTargetCode,4,1) = N'7' AND\n";
                // Cells with a null version apply to every version, others only to @versionCode.
                sql += @"					(cVersionCode IS NULL OR cVersionCode = @versionCode)
			) A
			GROUP BY cFormCode, iColPos, cItemCode, cTargetCode, cColumnCode, 
				cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, 
				iPeriod, iPeriodType, bInput, bDynamic
	) BG_MKV_BudgetQuery LEFT JOIN 
";
            }
            else
                sql += "FROM " + TempFormName + @" BG_MKV_BudgetQuery LEFT JOIN 
";

            // Same item rule as elsewhere: fifth target character '1' joins sub-items by prefix,
            // '0' the exact item; an empty data version (fact rows) always passes.
            sql +=
@"	#BG_FormBgDatas as BG_FormBgDatas ON  
	        BG_MKV_BudgetQuery.cTargetCode = BG_FormBgDatas.cTargetCode AND  
	 	( BG_FormBgDatas.cItemCode like BG_MKV_BudgetQuery.cItemCode + N'%' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' OR  
	 	 BG_FormBgDatas.cItemCode = BG_MKV_BudgetQuery.cItemCode AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' ) --项目是否汇总
	AND (BG_FormBgDatas.cVersionCode = @versionCode OR BG_FormBgDatas.cVersionCode = N'') 
";

            sql += "	AND BG_MKV_BudgetQuery.cFormCode = @formCode \n";

            // Non-group caliber rules, appended to the LEFT JOIN so unmatched cells still appear
            // with null periods.
            sql += Get9CalibersCondition(false);

            sql += "WHERE BG_MKV_BudgetQuery.cFormCode = @formCode AND ";
            if (_BudgetDataType == BudgetDataType.Number)
                sql += "SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,4,1) <> N'7' \n";
            else
                sql += "SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,4,1) = N'7' \n";
            // Both windows are passed on: iSMonth/iEMonth for most branches and the copies for the
            // iPeriod 1, QueryPeriodType 2 branch.
            sql += HowToSumForNumberAndText(_BudgetDataType, iSMonth, iEMonth, iSMonthTmp, iEMonthTmp) + 
@" , BG_MKV_BudgetQuery.cItemCode, BG_MKV_BudgetQuery.iPeriod, 
       BG_MKV_BudgetQuery.cTargetCode, BG_MKV_BudgetQuery.cCaliberCode1, BG_MKV_BudgetQuery.cCaliberCode2, BG_MKV_BudgetQuery.cCaliberCode3, 
       BG_MKV_BudgetQuery.cCaliberKey1, BG_MKV_BudgetQuery.cCaliberKey2, BG_MKV_BudgetQuery.cCaliberKey3,  
       BG_MKV_BudgetQuery.bInput, BG_MKV_BudgetQuery.bDynamic
FROM  #BG_Search 
      as BG_MKV_BudgetQuery
GROUP BY BG_MKV_BudgetQuery.cItemCode, BG_MKV_BudgetQuery.cTargetCode, BG_MKV_BudgetQuery.iRowPos, BG_MKV_BudgetQuery.iColPos, BG_MKV_BudgetQuery.iPeriod, 
       BG_MKV_BudgetQuery.cFormCode, BG_MKV_BudgetQuery.cCaliberCode1, BG_MKV_BudgetQuery.cCaliberCode2,BG_MKV_BudgetQuery.cCaliberCode3,  
       BG_MKV_BudgetQuery.cCaliberKey1, BG_MKV_BudgetQuery.cCaliberKey2, BG_MKV_BudgetQuery.cCaliberKey3, BG_MKV_BudgetQuery.bInput, BG_MKV_BudgetQuery.bDynamic 
";
            // Temporary tables are dropped at the end because SELECT INTO fails when the table
            // already exists, so running this batch again on the same connection would otherwise
            // break.
            sql +=
@"drop table #BG_Search 
drop table #BG_FormBgDatas 
drop table #BG_MKV_Target 
drop table #t1 
";
            return sql;
        }

        /// <summary>
        /// Adust BG_FormFactDatas
        /// </summary>
        internal string AdjustExecDataForDynamicSql()
        {
            // Copies into #a the fact rows whose item + quote + last three target characters occur
            // among @oldVersion budget rows of dynamic non-list forms, then deletes those copies'
            // originals that have no row in @newVersion of the same forms with equal item, last
            // three target characters and all six caliber values.
            string sql =
@"SELECT *
INTO #a
FROM BG_FormFactDatas
WHERE cItemCode + '''' + RIGHT(cTargetCode, 3) IN
		(SELECT cItemCode + '''' + RIGHT(cTargetCode, 3)
	FROM dbo.BG_FormBGDatas
	WHERE (cVersionCode = @oldVersion) AND (cFormCode IN
			(SELECT cFormCode
			FROM dbo.BG_Form
			WHERE (bDynamic = 1) AND (bListForm = 0))))

delete from BG_FormFactDatas where cFFDId in
(
SELECT cFFDId
FROM #a
WHERE (cFFDId NOT IN
		(SELECT a.cFFDId
	FROM #a a INNER JOIN
			(SELECT *
			FROM dbo.BG_FormBGDatas
			WHERE (cVersionCode = @newVersion) AND (cFormCode IN
					(SELECT cFormCode
					FROM dbo.BG_Form
					WHERE (bDynamic = 1) AND (bListForm = 0)))) b ON 
		a.cItemCode = b.cItemCode AND RIGHT(a.cTargetCode, 3) = RIGHT(b.cTargetCode, 3) AND a.cCaliberKey1 = b.cCaliberKey1 AND 
		a.cCaliberCode1 = b.cCaliberCode1 AND a.cCaliberKey2 = b.cCaliberKey2 AND a.cCaliberCode2 = b.cCaliberCode2 AND
		a.cCaliberKey3 = b.cCaliberKey3 AND a.cCaliberCode3 = b.cCaliberCode3))
)";
            return sql;
        }

        #endregion

        #region 成员

        /// <summary>
        /// Write-only switch read by AnalyQuerySql (and by GetGroupQuerySql's "3"/"0" path through
        /// it); it stays set for later calls on the same instance until changed.
        /// </summary>
        internal bool IsGroupQuery
        {
            set
            {
                _IsGroupQuery = value;
            }
        }
        #endregion
        #region 私有方法

        /// <summary>
        /// 返回开始和结束期间，中间只能使用"+"相连
        /// </summary>
        /// <param name="iSMonth">开始期间</param>
        /// <param name="iEMonth">结束期间</param>
        /// <param name="s">开始位置</param>
        /// <param name="e">结束位置</param>
        /// <returns></returns>
        private string GetAnalyPeriod(int iSMonth, int iEMonth, int s, int e)
        {
            // Emits the sum of fPeriod columns i for i in the intersection of [iSMonth, iEMonth]
            // and [s, e]; the loop skips i below s and stops past e. Example: iSMonth 1, iEMonth
            // 12, s 4, e 6 gives 'BG_MKV_BudgetQuery.fPeriod4 + BG_MKV_BudgetQuery.fPeriod5 +
            // BG_MKV_BudgetQuery.fPeriod6'. For text the same '+' joins nvarchar values, which
            // T-SQL concatenates.
            string res = "";
            string expr = "";
            for (int i = iSMonth; i <= iEMonth; i++)
            {
                if (i < s) continue;
                if (i > e) break;

                res += "+ BG_MKV_BudgetQuery.fPeriod" + i.ToString() + " ";
            }
            // Substring(1) drops the leading '+'. An empty intersection, e.g. window 7..12 with s
            // 1, e 3, yields a literal instead: 0 for numbers and '' for text, so the CASE branch
            // still returns a value of the right type; the choice depends on _BudgetDataType being
            // set first.
            if (_BudgetDataType == BudgetDataType.Number) expr = (res.Length == 0) ? "0 " : res.Substring(1) + " ";
            else expr = (res.Length == 0) ? "'' " : res.Substring(1) + " ";
            return expr;
        }

        /// <summary>
        /// 三口径下面的9种取数关系（例：_BudgetDataType.cCaliberCode1为NULL和''时，是根取关系）
        /// </summary>
        /// <param name="isGroup">是否为集团取数</param>
        /// <returns></returns>
        private string Get9CalibersCondition(bool isGroup)
        {
            // For each of the cell's three caliber slots one of four alternatives must hold: it
            // matches data slot 1, 2 or 3 with the same key, or the cell key is empty and the
            // fifth target character is '1'. Three cell slots times three data slots give the nine
            // combinations. A match is a prefix match (data code starts with the cell code passed
            // through dbo.BPM_BM_SpecialChar, or an exact match when the cell code contains a
            // quote) for keys in BG_MKV_Archive with fifth character '1', and otherwise an exact
            // code match.
            string sql =
@"	AND ( --三个口径的九种组合
	( --BG_MKV_BudgetQuery.cCaliberCode1的三种情况
	(
		BG_MKV_BudgetQuery.cCaliberKey1 = BG_FormBgDatas.cCaliberKey1 AND  
		(
		(BG_FormBgDatas.cCaliberCode1 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode1) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode1) = 0 OR
			BG_FormBgDatas.cCaliberCode1 = BG_MKV_BudgetQuery.cCaliberCode1 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode1) > 0
";
            // Only the first block, cell slot 1 against data slot 1, depends on isGroup: the group
            // variant drops the fifth-character test there, so prefix matching applies whatever
            // the item rule.
            if (isGroup)
                sql += "		) AND\n";
            else
                sql += "		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND\n";

            // Example for one block: key in BG_MKV_Archive, cell code '01', data code '0102'. With
            // fifth character '1' the prefix match passes; with '0' only the exact branch applies
            // and '01' differs from '0102', so the block fails. For a key not in BG_MKV_Archive
            // the codes must be equal.
            sql +=
@"		BG_MKV_BudgetQuery.cCaliberKey1 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode1 = BG_MKV_BudgetQuery.cCaliberCode1 AND
		(
			BG_MKV_BudgetQuery.cCaliberKey1 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey1 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR 
	( 
		BG_MKV_BudgetQuery.cCaliberKey1 = BG_FormBgDatas.cCaliberKey2 AND  
		(
		(BG_FormBgDatas.cCaliberCode2 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode1) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode1) = 0 OR
			BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode1 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode1) > 0
		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND
		BG_MKV_BudgetQuery.cCaliberKey1 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode1 AND
		(
			BG_MKV_BudgetQuery.cCaliberKey1 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey1 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR 
	( 
		BG_MKV_BudgetQuery.cCaliberKey1 = BG_FormBgDatas.cCaliberKey3 AND  
		(
		(BG_FormBgDatas.cCaliberCode3 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode1) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode1) = 0 OR
			BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode1 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode1) > 0
		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND
		BG_MKV_BudgetQuery.cCaliberKey1 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode1 AND 
		(
			BG_MKV_BudgetQuery.cCaliberKey1 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey1 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR  BG_MKV_BudgetQuery.cCaliberKey1 = N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1'
	) 
	AND ( 
	( --BG_MKV_BudgetQuery.cCaliberCode2的三种情况
	(     
		BG_MKV_BudgetQuery.cCaliberKey2 = BG_FormBgDatas.cCaliberKey1 AND  
		(
		(BG_FormBgDatas.cCaliberCode1 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode2) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode2) = 0 OR
			BG_FormBgDatas.cCaliberCode1 = BG_MKV_BudgetQuery.cCaliberCode2 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode2) > 0
		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND
		BG_MKV_BudgetQuery.cCaliberKey2 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode1 = BG_MKV_BudgetQuery.cCaliberCode2 AND
		(
			BG_MKV_BudgetQuery.cCaliberKey2 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey2 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR 
	( 
		BG_MKV_BudgetQuery.cCaliberKey2 = BG_FormBgDatas.cCaliberKey2 AND  
		(
		(BG_FormBgDatas.cCaliberCode2 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode2) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode2) = 0 OR
			BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode2 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode2) > 0
		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND
		BG_MKV_BudgetQuery.cCaliberKey2 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode2 AND
		(
			BG_MKV_BudgetQuery.cCaliberKey2 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey2 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR 
	( 
		BG_MKV_BudgetQuery.cCaliberKey2 = BG_FormBgDatas.cCaliberKey3 AND  
		(
		(BG_FormBgDatas.cCaliberCode3 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode2) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode2) = 0 OR
			BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode2 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode2) > 0
		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND
		BG_MKV_BudgetQuery.cCaliberKey2 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode2 AND
		(
			BG_MKV_BudgetQuery.cCaliberKey2 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey2 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR  BG_MKV_BudgetQuery.cCaliberKey2 = N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' 
	)	)
	AND ( 
	( --BG_MKV_BudgetQuery.cCaliberCode3的三种情况
	(
		BG_MKV_BudgetQuery.cCaliberKey3 = BG_FormBgDatas.cCaliberKey1 AND  
		(
		(BG_FormBgDatas.cCaliberCode1 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode3) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode3) = 0 OR
			BG_FormBgDatas.cCaliberCode1 = BG_MKV_BudgetQuery.cCaliberCode3 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode3) > 0
		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND
		BG_MKV_BudgetQuery.cCaliberKey3 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode1 = BG_MKV_BudgetQuery.cCaliberCode3 AND
		(
			BG_MKV_BudgetQuery.cCaliberKey3 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey3 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR 
	( 
		BG_MKV_BudgetQuery.cCaliberKey3 = BG_FormBgDatas.cCaliberKey2 AND  
		(
		(BG_FormBgDatas.cCaliberCode2 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode3) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode3) = 0 OR
			BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode3 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode3) > 0
		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND
		BG_MKV_BudgetQuery.cCaliberKey3 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode2 = BG_MKV_BudgetQuery.cCaliberCode3 AND
		(
			BG_MKV_BudgetQuery.cCaliberKey3 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey3 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR 
	( 
		BG_MKV_BudgetQuery.cCaliberKey3 = BG_FormBgDatas.cCaliberKey3 AND  
		(
		(BG_FormBgDatas.cCaliberCode3 LIKE dbo.BPM_BM_SpecialChar(BG_MKV_BudgetQuery.cCaliberCode3) + N'%' AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode3) = 0 OR
			BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode3 AND CHARINDEX('''',BG_MKV_BudgetQuery.cCaliberCode3) > 0
		) AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' AND
		BG_MKV_BudgetQuery.cCaliberKey3 IN (SELECT cObjectKey FROM BG_MKV_Archive)--段落1end
		OR
		BG_FormBgDatas.cCaliberCode3 = BG_MKV_BudgetQuery.cCaliberCode3 AND
		(
			BG_MKV_BudgetQuery.cCaliberKey3 NOT IN (SELECT cObjectKey FROM BG_MKV_Archive)
			OR
			BG_MKV_BudgetQuery.cCaliberKey3 <> N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' 
		)--段落2end
		) 
	) 
	OR  BG_MKV_BudgetQuery.cCaliberKey3 = N'' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1' 
	)	)
	) 
";
            return sql;
        }

        /// <summary>
        /// 当是行数据还是列数据的时候的取数规则不同
        /// </summary>
        /// <param name="dataType">数据类型</param>
        /// <returns>Sql</returns>
        private string HowToSumForNumberAndText(BudgetDataType dataType, int iSMonth, int iEMonth, int iSMonthTmp, int iEMonthTmp)
        {
            // Returns the outer SELECT for the grouped #BG_Search rows: one fPeriod value per
            // cell, chosen by nested CASE on the cell's iPeriod, QueryPeriodType, the target
            // code's second, third and fifth characters and the data row's iPeriodType.
            string sql = "";
            // Set before any GetAnalyPeriod call below, because that method reads the field to
            // choose 0 or '' for an empty column range.
            _BudgetDataType = dataType;
            // Numbers use SUM so several matched data rows add up; inner CASEs without ELSE yield
            // NULL, which SUM ignores. Example: iPeriod 2, QueryPeriodType 1, second character
            // '1', iPeriodType 0, third '2', fifth '1' takes GetAnalyPeriod(iSMonth, iEMonth, 4,
            // 6), i.e. fPeriod4 + fPeriod5 + fPeriod6 for window 1..12; with third '3' it takes
            // fPeriod6 alone.
            if (dataType == BudgetDataType.Number)
            {
                // iPeriod 5, 6, 8, 9, 11 and 12 read their own column, except when characters 2 to
                // 3 are '12', the fifth is '0' and iPeriodType is not 0: then column 4, 7 or 10 is
                // read for iPeriodType 1 and column 1 otherwise. Example: iPeriod 8, iPeriodType 1
                // reads fPeriod7. An iPeriod outside 1..12 gives 0.
                sql =
"SELECT BG_MKV_BudgetQuery.iRowPos, BG_MKV_BudgetQuery.iColPos, BG_MKV_BudgetQuery.cFormCode,  \n SUM( \n CASE BG_MKV_BudgetQuery.iPeriod\n WHEN 1 THEN CASE QueryPeriodType\n \tWHEN 1 THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE \n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 3) +
"\n \t\t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
"\n \t\t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 3) +
"\n \t\t\t\t\tEND \n \t\t\tELSE \n \t\t\t\tCASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\tELSE 0 END \n \t\t\tEND \n \t\tWHEN '2' THEN CASE \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 3) +
"\n \t\t\t\t\t\t\tELSE 0 \n \t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tWHEN 2 THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 12) +
"\n \t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 12, 12) +
"\n \t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 12) +
"\n \t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 10, 10) +
"\n \t\t\t\t\tEND \n \t\t\tELSE CASE WHEN ((SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'1') AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\tWHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'4' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,4,1)= N'5') THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 12, 12) +
"\n \t\t\t\tELSE " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 12) +
"\n \t\t\t\tEND \n \t\t\tEND \n \t\tWHEN '2' THEN CASE \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 12) +
"\n \t\t\t\t\t\t\t\tELSE 0 \n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tWHEN 3 THEN \n\t\tCASE WHEN iPeriodType = 3\n \t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\tELSE 0 END \n \tELSE \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE WHEN iPeriodType = 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" ELSE 0 END \n \t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE CASE WHEN iPeriodType = 0\n \t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\tELSE 0 END \n \t\tEND \n \tEND \n WHEN 2 THEN CASE WHEN (QueryPeriodType = 1) THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"\n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 6) +
"\n \t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"\n \t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 6, 6) +
"\n \t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"\n \t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 4, 6) +
"\n \t\t\t\t\tEND \n \t\t\tELSE \n \t\t\t\tCASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\tELSE 0 END \n \t\t\tEND \n \t\tWHEN '2' THEN CASE \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"\n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 6) +
"\n \t\t\t\t\t\t\t\tELSE 0 \n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 6, 6) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tELSE \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 2, 2) +
" ELSE 0 END \n \t\t\t\tELSE CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 2, 2) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 2, 2) +
"\n \t\t\tELSE 0 END \n \t\tEND \n \tEND \n WHEN 3 THEN CASE WHEN (QueryPeriodType = 1) THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE \n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 9) +
"\n \t\t\t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\t\t\t\t\t\t\tEND \n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 9, 9) +
"\n \t\t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 7, 9) +
"\n \t\t\t\t\tEND \n \t\t\tELSE \n \t\t\t\tCASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\tELSE 0 END \n \t\t\tEND \n \t\tWHEN '2' THEN CASE \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 9) +
"\n \t\t\t\t\t\t\t\tELSE 0 \n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 9, 9) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tELSE \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
" ELSE 0 END \n \t\t\t\tELSE CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
"\n \t\t\tELSE 0 END \n \t\tEND \n \tEND \n WHEN 4 THEN CASE WHEN (QueryPeriodType = 1) THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE \n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 12) +
"\n \t\t\t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\t\t\t\t\t\t\tEND \n \t\t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 10, 12) +
"\n \t\t\t\t\tEND \n \t\t\tELSE \n \t\t\t\tCASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\tELSE 0 END \n \t\t\tEND \n \t\tWHEN '2' THEN CASE \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '5' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 12) +
"\n \t\t\t\t\t\t\t\tELSE 0 \n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '3' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) = '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tELSE \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" ELSE 0 END \n \t\t\t\tELSE CASE iPeriodType WHEN 2 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"\n \t\t\tELSE 0 END \n \t\tEND \n \tEND \n WHEN 5 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 5, 5) +
" \n \t\tEND \n WHEN 6 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 6, 6) +
" \n \t\tEND \n WHEN 7 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
" ELSE 0 END \n \t\t\t\tELSE CASE iPeriodType WHEN 2 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"   \n \t\t\tELSE 0 END \n \t\tEND \n WHEN 8 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 8, 8) +
"\n \t\tEND \n WHEN 9 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 9, 9) +
"\n \t\tEND \n WHEN 10 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
" ELSE 0 END \n \t\t\t\tELSE CASE iPeriodType WHEN 2 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\tELSE 0 END \n \t\tEND \n WHEN 11 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 11, 11) +
"\n \t\tEND \n WHEN 12 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\tEND \n ELSE 0  \n END) AS fPeriod \n";
            }
            else
            {
                // Text uses MAX over the same CASE tree, so of several matched rows the greatest
                // string wins; the fallback literal is '' and the third-character tests are
                // written as separate WHEN values rather than OR pairs.
                sql =
"SELECT BG_MKV_BudgetQuery.iRowPos, BG_MKV_BudgetQuery.iColPos, BG_MKV_BudgetQuery.cFormCode,  \n MAX( \n CASE BG_MKV_BudgetQuery.iPeriod\n WHEN 1 THEN CASE QueryPeriodType\n \tWHEN 1 THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN  " + GetAnalyPeriod(iSMonth, iEMonth, 1, 3) +
"\n \t\t\t\t\t\t\t\tELSE  " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
"\n \t\t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
"\n \t\t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 3) +
"\n \t\t\t\t\tEND \n \t\t\tELSE \n \t\t\t\tCASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\tELSE '' END \n \t\t\tEND \n \t\tWHEN '2' THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" \n \t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 3) +
"\n \t\t\t\t\t\t\tELSE '' \n \t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
"   \n \t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tWHEN 2 THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 12) +
"\n \t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 12, 12) +
"\n \t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 12, 12) +
"\n \t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 12) +
"\n \t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
"\n \t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 10, 10) +
" \n \t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 10, 10) +
"   \n \t\t\t\t\tEND \n \t\t\tELSE CASE WHEN ((SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' OR SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'1') AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 1) +
" \n \t\t\t\tWHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'4' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,4,1)= N'5') THEN " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 12, 12) +
"\n \t\t\t\tELSE " + GetAnalyPeriod(iSMonthTmp, iEMonthTmp, 1, 12) +
"\n \t\t\t\tEND \n \t\t\tEND \n \t\tWHEN '2' THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 12) +
"\n \t\t\t\t\t\t\t\tELSE '' \n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tELSE \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" ELSE '' END \n \t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tWHEN '5' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\tELSE '' END \n \t\tEND \n \tEND \n WHEN 2 THEN CASE WHEN (QueryPeriodType = 1) THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"\n \t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 6) +
"\n \t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"   \n \t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 6, 6) +
"\n \t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 6, 6) +
"\n \t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" \n \t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 4, 6) +
"\n \t\t\t\t\tEND \n \t\t\tELSE \n \t\t\t\tCASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\tELSE '' END \n \t\t\tEND \n \t\tWHEN '2' THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"\n \t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 6) +
"   \n \t\t\t\t\t\t\t\tELSE '' \n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 6, 6) +
"\n \t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 6, 6) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tELSE \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 2, 2) +
" ELSE '' END \n \t\t\t\tELSE CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 2, 2) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 2, 2) +
"\n \t\t\tELSE '' END \n \t\tEND \n \tEND \n WHEN 3 THEN CASE WHEN (QueryPeriodType = 1) THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 9) +
"   \n \t\t\t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\t\t\t\t\t\t\tEND \n \t\t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 9, 9) +
"\n \t\t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 9, 9) +
"\n \t\t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 7, 9) +
"\n \t\t\t\t\tEND \n \t\t\tELSE \n \t\t\t\tCASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\tTHEN  " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\tELSE '' END \n \t\t\tEND \n \t\tWHEN '2' THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 9) +
"\n \t\t\t\t\t\t\t\tELSE '' \n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 9, 9) +
"\n \t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 9, 9) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tELSE \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
" ELSE '' END \n \t\t\t\tELSE CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 3, 3) +
"\n \t\t\tELSE '' END \n \t\tEND \n \tEND \n WHEN 4 THEN CASE WHEN (QueryPeriodType = 1) THEN \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,1) \n \t\tWHEN '1' THEN \n \t\t\tCASE iPeriodType \n \t\t\tWHEN 0 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 12) +
"\n \t\t\t\t\t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\t\t\t\t\t\t\tEND \n \t\t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\t\tEND \n \t\t\tWHEN 1 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\t\t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 10, 12) +
"\n \t\t\t\t\tEND \n \t\t\tELSE \n \t\t\t\tCASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1)= N'2' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0') \n \t\t\t\t\tTHEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
"\n \t\t\t\tELSE '' END \n \t\t\tEND \n \t\tWHEN '2' THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\t\t\t\tWHEN '1' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\t\t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\t\t\t\t\tTHEN  " + GetAnalyPeriod(iSMonth, iEMonth, 10, 12) +
"   \n \t\t\t\t\t\t\t\tELSE '' \n \t\t\t\t\t\t\t\tEND \n \t\t\t\t\tWHEN '3' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\tWHEN '4' THEN " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\t\t\t\tEND \n \t\tEND \n \tELSE \n \t\tCASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN  " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" ELSE '' END \n \t\t\t\tELSE CASE iPeriodType WHEN 2 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
"\n \t\t\tELSE '' END \n \t\tEND \n \tEND \n  \n WHEN 5 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 5, 5) +
" \n \t\tEND \n  \n WHEN 6 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 4, 4) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 6, 6) +
" \n \t\tEND \n WHEN 7 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
" ELSE '' END \n \t\t\t\tELSE CASE iPeriodType WHEN 2 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
"\n \t\t\tELSE '' END \n \t\tEND \n WHEN 8 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 8, 8) +
"\n \t\tEND \n WHEN 9 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 7, 7) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 9, 9) +
" \n \t\tEND \n WHEN 10 THEN CASE SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,3,1) \n \t\tWHEN '2' THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'1') \n \t\t\t\tTHEN CASE iPeriodType WHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
" ELSE '' END \n \t\t\t\tELSE CASE iPeriodType WHEN 2 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
" END \n \t\t\t\tEND \n \t\tELSE CASE iPeriodType  \n \t\t\tWHEN 0 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
"\n \t\t\tELSE '' END \n \t\tEND \n WHEN 11 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 11, 11) +
" \n \t\tEND \n WHEN 12 THEN CASE WHEN (SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,2,2) = N'12' AND SUBSTRING(BG_MKV_BudgetQuery.cTargetCode,5,1) = N'0' AND iPeriodType <> 0) \n \t\tTHEN CASE WHEN iPeriodType = 1 THEN " + GetAnalyPeriod(iSMonth, iEMonth, 10, 10) +
" ELSE " + GetAnalyPeriod(iSMonth, iEMonth, 1, 1) +
" END \n \t\tELSE " + GetAnalyPeriod(iSMonth, iEMonth, 12, 12) +
"\n \t\tEND \n ELSE ''  \n END) AS fPeriod \n";
            }
            // The string begins with SELECT and ends after the fPeriod alias, so callers append
            // the remaining columns, FROM and GROUP BY, as both analysis builders do.
            return sql;
        }
        #endregion
    }
}
