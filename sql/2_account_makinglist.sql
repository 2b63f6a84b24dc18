-- List forms in the account database: the execution side of their rows (the budget side,
-- BG_FormListBGDatas, is in 2_account.sql) and the procedures that list, renumber and keep in
-- line the rows of list forms. An execution row takes its budget row's id and the budget target
-- with 2 as its second character.
USE model
GO
-- The execution rows of list forms: one per execution row (cFFDId of BG_FormFactDatas or
-- BG_FormFactTextDatas, bIsText telling which) and period, with the order of its budget row.
CREATE TABLE BG_FormFactListBGDatas (
    cFFDId uniqueidentifier NOT NULL,
    iPeriodType smallint NOT NULL,
    iPeriod smallint NOT NULL,
    bIsText bit NOT NULL DEFAULT (0),
    iOrder int NOT NULL DEFAULT (0),
    PRIMARY KEY (cFFDId, iPeriodType, iPeriod)
)
GO
-- The rows of a list form in a version, in list order: each row with its budget row. '' (or
-- -9999 for the numbers) leaves a filter out. A caliber given filters that caliber's key and
-- code; organizer, submitter and auditor filter the row's people; period1 to period2 its period.
-- An organ that is not end grade sees the rows of the organs under it when the form is made per
-- duty organ and no first caliber is given.
CREATE PROCEDURE BG_MK_BudgetListQuery
    @formCode nvarchar(10),
    @versionCode nvarchar(6),
    @organCode nvarchar(20),
    @caliberkey1 nvarchar(20),
    @calibercode1 nvarchar(90),
    @caliberkey2 nvarchar(20),
    @calibercode2 nvarchar(90),
    @caliberkey3 nvarchar(20),
    @calibercode3 nvarchar(90),
    @organizer nvarchar(20),
    @submitter nvarchar(20),
    @auditing nvarchar(20),
    @period1 int,
    @period2 int,
    @isEndGrade bit,
    @state int
AS
SET NOCOUNT ON
SELECT d.cFBDId, d.cFormCode, d.cItemCode, d.cTargetCode, d.iPeriodType, d.cCaliberKey1, d.cCaliberCode1,
    d.cCaliberKey2, d.cCaliberCode2, d.cCaliberKey3, d.cCaliberCode3, d.cVersionCode,
    l.iPeriod, l.cOrganizer, l.cSubmitter, l.iState, l.cAuditor, l.bIsText, l.iOrder
FROM BG_FormListBGDatas l INNER JOIN (
    SELECT cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode
    FROM BG_FormBGDatas WHERE cFormCode = @formCode AND cVersionCode = @versionCode
    UNION ALL
    SELECT cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode
    FROM BG_FormBGTextDatas WHERE cFormCode = @formCode AND cVersionCode = @versionCode
) d ON d.cFBDId = l.cFBDId
WHERE (@caliberkey1 = '' OR (d.cCaliberKey1 = @caliberkey1 AND d.cCaliberCode1 = @calibercode1))
    AND (@caliberkey2 = '' OR (d.cCaliberKey2 = @caliberkey2 AND d.cCaliberCode2 = @calibercode2))
    AND (@caliberkey3 = '' OR (d.cCaliberKey3 = @caliberkey3 AND d.cCaliberCode3 = @calibercode3))
    AND (@organizer = '' OR l.cOrganizer = @organizer)
    AND (@submitter = '' OR l.cSubmitter = @submitter)
    AND (@auditing = '' OR l.cAuditor = @auditing)
    AND (@period1 = -9999 OR l.iPeriod BETWEEN @period1 AND @period2)
    AND (@state = -9999 OR l.iState = @state)
    AND (@isEndGrade = 1 OR @caliberkey1 <> '' OR @organCode = ''
        OR NOT EXISTS (SELECT * FROM BG_Form WHERE cFormCode = @formCode AND bMakingDutyOrganSame = 1)
        OR (d.cCaliberKey1 = N'Organ' AND d.cCaliberCode1 LIKE @organCode + N'%'))
ORDER BY l.iOrder, l.iPeriod, l.bIsText, d.cItemCode, d.cTargetCode
GO
-- The execution rows of a list form in list order, each with its execution row; the calibers,
-- periods and organ filter as in BG_MK_BudgetListQuery.
CREATE PROCEDURE BG_MK_ExecBudgetListQuery
    @formCode nvarchar(10),
    @organCode nvarchar(20),
    @caliberkey1 nvarchar(20),
    @calibercode1 nvarchar(90),
    @caliberkey2 nvarchar(20),
    @calibercode2 nvarchar(90),
    @caliberkey3 nvarchar(20),
    @calibercode3 nvarchar(90),
    @isEndGrade bit,
    @period1 int,
    @period2 int
AS
SET NOCOUNT ON
SELECT x.cFFDId, x.cFormCode, x.cItemCode, x.cTargetCode, x.cCaliberKey1, x.cCaliberCode1,
    x.cCaliberKey2, x.cCaliberCode2, x.cCaliberKey3, x.cCaliberCode3,
    l.iPeriodType, l.iPeriod, l.bIsText, l.iOrder
FROM BG_FormFactListBGDatas l INNER JOIN (
    SELECT cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3
    FROM BG_FormFactDatas WHERE cFormCode = @formCode
    UNION ALL
    SELECT cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3
    FROM BG_FormFactTextDatas WHERE cFormCode = @formCode
) x ON x.cFFDId = l.cFFDId
WHERE (@caliberkey1 = '' OR (x.cCaliberKey1 = @caliberkey1 AND x.cCaliberCode1 = @calibercode1))
    AND (@caliberkey2 = '' OR (x.cCaliberKey2 = @caliberkey2 AND x.cCaliberCode2 = @calibercode2))
    AND (@caliberkey3 = '' OR (x.cCaliberKey3 = @caliberkey3 AND x.cCaliberCode3 = @calibercode3))
    AND (@period1 = -9999 OR l.iPeriod BETWEEN @period1 AND @period2)
    AND (@isEndGrade = 1 OR @caliberkey1 <> '' OR @organCode = ''
        OR NOT EXISTS (SELECT * FROM BG_Form WHERE cFormCode = @formCode AND bMakingDutyOrganSame = 1)
        OR (x.cCaliberKey1 = N'Organ' AND x.cCaliberCode1 LIKE @organCode + N'%'))
ORDER BY l.iOrder, l.iPeriod, l.bIsText, x.cItemCode, x.cTargetCode
GO
-- Brings a list form's execution data in line after rows of its list were deleted: execution
-- list rows whose execution row is gone go, then the form's execution rows (of the organ, when
-- the form is made per duty organ) that have no list row left.
CREATE PROCEDURE BG_GetFactDatasForListForm
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
DECLARE @same bit
SELECT @same = bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode
IF @same IS NULL SET @same = 0
DELETE FROM BG_FormFactListBGDatas WHERE cFFDId NOT IN (SELECT cFFDId FROM BG_FormFactDatas
    UNION SELECT cFFDId FROM BG_FormFactTextDatas)
DELETE FROM BG_FormFactDatas WHERE cFormCode = @formCode
    AND (@same = 0 OR (cCaliberKey1 = N'Organ' AND cCaliberCode1 = @organCode))
    AND cFFDId NOT IN (SELECT cFFDId FROM BG_FormFactListBGDatas)
DELETE FROM BG_FormFactTextDatas WHERE cFormCode = @formCode
    AND (@same = 0 OR (cCaliberKey1 = N'Organ' AND cCaliberCode1 = @organCode))
    AND cFFDId NOT IN (SELECT cFFDId FROM BG_FormFactListBGDatas)
GO
-- Clears repeated lines in a list form's version (of the organ, when the form is made per duty
-- organ): the rows of one line (same three caliber codes and period) get one order, each line
-- its own, numbered from 1 in the lines' present order; execution rows with the same id follow.
CREATE PROCEDURE BG_UpdateListFormRowID
    @formCode nvarchar(10),
    @organCode nvarchar(20),
    @versionCode nvarchar(6)
AS
SET NOCOUNT ON
DECLARE @same bit
SELECT @same = bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode
IF @same IS NULL SET @same = 0
CREATE TABLE #rows (cFBDId uniqueidentifier NOT NULL, iPeriodType smallint NOT NULL, iPeriod smallint NOT NULL,
    iOrder int NOT NULL, cLine nvarchar(300) NOT NULL)
INSERT INTO #rows (cFBDId, iPeriodType, iPeriod, iOrder, cLine)
SELECT l.cFBDId, l.iPeriodType, l.iPeriod, l.iOrder,
    ISNULL(d.cCaliberCode1, N'') + N'<>' + ISNULL(d.cCaliberCode2, N'') + N'<>' + ISNULL(d.cCaliberCode3, N'')
        + N'<>' + CONVERT(nvarchar(6), l.iPeriod)
FROM BG_FormListBGDatas l INNER JOIN (
    SELECT cFBDId, cCaliberKey1, cCaliberCode1, cCaliberCode2, cCaliberCode3
    FROM BG_FormBGDatas WHERE cFormCode = @formCode AND cVersionCode = @versionCode
    UNION ALL
    SELECT cFBDId, cCaliberKey1, cCaliberCode1, cCaliberCode2, cCaliberCode3
    FROM BG_FormBGTextDatas WHERE cFormCode = @formCode AND cVersionCode = @versionCode
) d ON d.cFBDId = l.cFBDId
WHERE @same = 0 OR (d.cCaliberKey1 = N'Organ' AND d.cCaliberCode1 = @organCode)
-- A line's place is its lowest order; lines on the same place keep the order of their text.
CREATE TABLE #lines (iNew int IDENTITY(1, 1) NOT NULL, cLine nvarchar(300) NOT NULL)
INSERT INTO #lines (cLine)
SELECT cLine FROM #rows GROUP BY cLine ORDER BY MIN(iOrder), cLine
UPDATE BG_FormListBGDatas SET iOrder = (SELECT n.iNew FROM #rows r INNER JOIN #lines n ON n.cLine = r.cLine
    WHERE r.cFBDId = BG_FormListBGDatas.cFBDId AND r.iPeriodType = BG_FormListBGDatas.iPeriodType
        AND r.iPeriod = BG_FormListBGDatas.iPeriod)
WHERE EXISTS (SELECT * FROM #rows r WHERE r.cFBDId = BG_FormListBGDatas.cFBDId
    AND r.iPeriodType = BG_FormListBGDatas.iPeriodType AND r.iPeriod = BG_FormListBGDatas.iPeriod)
UPDATE BG_FormFactListBGDatas SET iOrder = (SELECT n.iNew FROM #rows r INNER JOIN #lines n ON n.cLine = r.cLine
    WHERE r.cFBDId = BG_FormFactListBGDatas.cFFDId AND r.iPeriodType = BG_FormFactListBGDatas.iPeriodType
        AND r.iPeriod = BG_FormFactListBGDatas.iPeriod)
WHERE EXISTS (SELECT * FROM #rows r WHERE r.cFBDId = BG_FormFactListBGDatas.cFFDId
    AND r.iPeriodType = BG_FormFactListBGDatas.iPeriodType AND r.iPeriod = BG_FormFactListBGDatas.iPeriod)
DROP TABLE #lines
DROP TABLE #rows
GO
-- Gives the list forms' budget rows of a version that has become the control version their
-- execution side, as saving a list form under a control version does: an execution row (the
-- budget row's id, the execution target, figures 0 or '') for each budget row whose execution
-- target exists and that has none yet, and an execution list row for each list row that lacks one.
CREATE PROCEDURE BG_AdjustExecDatasForListForms
    @VersionCode nvarchar(6)
AS
INSERT INTO BG_FormFactDatas (cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1,
    cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, fPeriod1, fPeriod2, fPeriod3, fPeriod4,
    fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
SELECT d.cFBDId, d.cFormCode, d.cItemCode, LEFT(d.cTargetCode, 1) + N'2' + SUBSTRING(d.cTargetCode, 3, 6),
    d.cCaliberKey1, d.cCaliberCode1, d.cCaliberKey2, d.cCaliberCode2, d.cCaliberKey3, d.cCaliberCode3,
    0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0
FROM BG_FormBGDatas d INNER JOIN BG_Form f ON f.cFormCode = d.cFormCode AND f.bListForm = 1
WHERE d.cVersionCode = @VersionCode
    AND EXISTS (SELECT * FROM BG_Target WHERE cTargetCode = LEFT(d.cTargetCode, 1) + N'2' + SUBSTRING(d.cTargetCode, 3, 6))
    AND NOT EXISTS (SELECT * FROM BG_FormFactDatas x WHERE x.cItemCode = d.cItemCode
        AND x.cTargetCode = LEFT(d.cTargetCode, 1) + N'2' + SUBSTRING(d.cTargetCode, 3, 6)
        AND ISNULL(x.cCaliberKey1, N'') = ISNULL(d.cCaliberKey1, N'') AND ISNULL(x.cCaliberCode1, N'') = ISNULL(d.cCaliberCode1, N'')
        AND ISNULL(x.cCaliberKey2, N'') = ISNULL(d.cCaliberKey2, N'') AND ISNULL(x.cCaliberCode2, N'') = ISNULL(d.cCaliberCode2, N'')
        AND ISNULL(x.cCaliberKey3, N'') = ISNULL(d.cCaliberKey3, N'') AND ISNULL(x.cCaliberCode3, N'') = ISNULL(d.cCaliberCode3, N''))
INSERT INTO BG_FormFactTextDatas (cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1,
    cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, fPeriod1, fPeriod2, fPeriod3, fPeriod4,
    fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
SELECT d.cFBDId, d.cFormCode, d.cItemCode, LEFT(d.cTargetCode, 1) + N'2' + SUBSTRING(d.cTargetCode, 3, 6),
    d.cCaliberKey1, d.cCaliberCode1, d.cCaliberKey2, d.cCaliberCode2, d.cCaliberKey3, d.cCaliberCode3,
    N'', N'', N'', N'', N'', N'', N'', N'', N'', N'', N'', N''
FROM BG_FormBGTextDatas d INNER JOIN BG_Form f ON f.cFormCode = d.cFormCode AND f.bListForm = 1
WHERE d.cVersionCode = @VersionCode
    AND EXISTS (SELECT * FROM BG_Target WHERE cTargetCode = LEFT(d.cTargetCode, 1) + N'2' + SUBSTRING(d.cTargetCode, 3, 6))
    AND NOT EXISTS (SELECT * FROM BG_FormFactTextDatas x WHERE x.cItemCode = d.cItemCode
        AND x.cTargetCode = LEFT(d.cTargetCode, 1) + N'2' + SUBSTRING(d.cTargetCode, 3, 6)
        AND ISNULL(x.cCaliberKey1, N'') = ISNULL(d.cCaliberKey1, N'') AND ISNULL(x.cCaliberCode1, N'') = ISNULL(d.cCaliberCode1, N'')
        AND ISNULL(x.cCaliberKey2, N'') = ISNULL(d.cCaliberKey2, N'') AND ISNULL(x.cCaliberCode2, N'') = ISNULL(d.cCaliberCode2, N'')
        AND ISNULL(x.cCaliberKey3, N'') = ISNULL(d.cCaliberKey3, N'') AND ISNULL(x.cCaliberCode3, N'') = ISNULL(d.cCaliberCode3, N''))
-- The execution list rows, found through the execution row of the same item, target and calibers.
INSERT INTO BG_FormFactListBGDatas (cFFDId, iPeriodType, iPeriod, bIsText, iOrder)
SELECT x.cFFDId, l.iPeriodType, l.iPeriod, l.bIsText, l.iOrder
FROM BG_FormListBGDatas l
    INNER JOIN BG_FormBGDatas d ON d.cFBDId = l.cFBDId
    INNER JOIN BG_Form f ON f.cFormCode = d.cFormCode AND f.bListForm = 1
    INNER JOIN BG_FormFactDatas x ON x.cItemCode = d.cItemCode
        AND x.cTargetCode = LEFT(d.cTargetCode, 1) + N'2' + SUBSTRING(d.cTargetCode, 3, 6)
        AND ISNULL(x.cCaliberKey1, N'') = ISNULL(d.cCaliberKey1, N'') AND ISNULL(x.cCaliberCode1, N'') = ISNULL(d.cCaliberCode1, N'')
        AND ISNULL(x.cCaliberKey2, N'') = ISNULL(d.cCaliberKey2, N'') AND ISNULL(x.cCaliberCode2, N'') = ISNULL(d.cCaliberCode2, N'')
        AND ISNULL(x.cCaliberKey3, N'') = ISNULL(d.cCaliberKey3, N'') AND ISNULL(x.cCaliberCode3, N'') = ISNULL(d.cCaliberCode3, N'')
WHERE d.cVersionCode = @VersionCode
    AND NOT EXISTS (SELECT * FROM BG_FormFactListBGDatas y WHERE y.cFFDId = x.cFFDId
        AND y.iPeriodType = l.iPeriodType AND y.iPeriod = l.iPeriod)
INSERT INTO BG_FormFactListBGDatas (cFFDId, iPeriodType, iPeriod, bIsText, iOrder)
SELECT x.cFFDId, l.iPeriodType, l.iPeriod, l.bIsText, l.iOrder
FROM BG_FormListBGDatas l
    INNER JOIN BG_FormBGTextDatas d ON d.cFBDId = l.cFBDId
    INNER JOIN BG_Form f ON f.cFormCode = d.cFormCode AND f.bListForm = 1
    INNER JOIN BG_FormFactTextDatas x ON x.cItemCode = d.cItemCode
        AND x.cTargetCode = LEFT(d.cTargetCode, 1) + N'2' + SUBSTRING(d.cTargetCode, 3, 6)
        AND ISNULL(x.cCaliberKey1, N'') = ISNULL(d.cCaliberKey1, N'') AND ISNULL(x.cCaliberCode1, N'') = ISNULL(d.cCaliberCode1, N'')
        AND ISNULL(x.cCaliberKey2, N'') = ISNULL(d.cCaliberKey2, N'') AND ISNULL(x.cCaliberCode2, N'') = ISNULL(d.cCaliberCode2, N'')
        AND ISNULL(x.cCaliberKey3, N'') = ISNULL(d.cCaliberKey3, N'') AND ISNULL(x.cCaliberCode3, N'') = ISNULL(d.cCaliberCode3, N'')
WHERE d.cVersionCode = @VersionCode
    AND NOT EXISTS (SELECT * FROM BG_FormFactListBGDatas y WHERE y.cFFDId = x.cFFDId
        AND y.iPeriodType = l.iPeriodType AND y.iPeriod = l.iPeriod)
GO
