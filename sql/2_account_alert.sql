-- Alerts, control objects and fetching actual figures in the account database: the items and users
-- of the alert rules (BG_Alert itself is in 2_account_updatecode.sql), the control objects (the
-- subsystems whose business the budget controls) with their names and the accounts they are started
-- for, the control data that the budget-control component keeps per account and object, and the
-- procedures that lay out the points of a form whose actual figures are fetched and copy the control
-- facts into a form's actual figures. Made in model, as 2_account.sql.
USE model
GO
-- The budget items and targets an alert rule watches.
CREATE TABLE BG_AlertItem (
    cAlertID nvarchar(36) NOT NULL,
    cItemCode nvarchar(20) NOT NULL,
    cTargetCode nvarchar(8) NOT NULL
)
GO
-- The users an alert rule alerts, one row per way (mode) it reaches them.
CREATE TABLE BG_AlertUser (
    cAlertID nvarchar(36) NOT NULL,
    cUserCode nvarchar(20) NOT NULL,
    cAlertMode nvarchar(20) NOT NULL
)
GO
-- The control objects: subsystems (two-character ids) whose business the budget controls.
CREATE TABLE BG_CtrlObject (
    cSysId nvarchar(2) NOT NULL PRIMARY KEY,
    iStyle smallint NOT NULL DEFAULT (0),
    bIsStart bit NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- The control objects' names, per language (dbo.UDF_GetLocaleID()).
CREATE TABLE BG_CtrlObject_Res (
    cSysId nvarchar(2) NOT NULL,
    cLocalID nvarchar(10) NOT NULL,
    cName nvarchar(60) NOT NULL,
    PRIMARY KEY (cSysId, cLocalID)
)
GO
-- Which control objects are started for each controlled account (BG_CtrlAccount).
CREATE TABLE BG_CtrlAccount_Detail (
    cAccountID nvarchar(36) NOT NULL,
    cSysId nvarchar(2) NOT NULL,
    bIsStart bit NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL,
    PRIMARY KEY (cAccountID, cSysId)
)
GO
-- The control data that the budget-control component keeps: what a bill of a control object (a
-- subsystem) in a controlled account has taken from an item and target in a period. Stopping the
-- object for the account clears its rows.
CREATE TABLE BG_CtrlObjectDatas (
    cAccountID nvarchar(36) NOT NULL,
    cSysId nvarchar(2) NOT NULL,
    cBillCode nvarchar(30) NOT NULL,
    cItemCode nvarchar(20) NOT NULL,
    cTargetCode nchar(8) NOT NULL,
    iPeriod smallint NOT NULL,
    fMoney decimal(28, 6) NOT NULL DEFAULT (0)
)
GO
-- The points of a form, for one organization, whose actual figures are fetched: each input cell's
-- item with every actual target of its target group that has a fact formula, the cell's caliber
-- keys and codes (the first code the organization's when the form's making organization is its duty
-- organization), the group's period type, and the expression of the fact formula set on exactly
-- those calibers ('' when none is).
CREATE PROCEDURE BG_GetFactFetchStructure
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
SELECT DISTINCT p.cItemCode, p.cTargetCode, p.cCaliberKey1, p.cCaliberCode1, p.cCaliberKey2, p.cCaliberCode2,
    p.cCaliberKey3, p.cCaliberCode3, p.iPeriodType, ISNULL(e.cExpr, N'') AS cExpr
FROM (SELECT q.cItemCode, ff.cTargetCode,
        ISNULL(q.cCaliberKey1, N'') AS cCaliberKey1,
        CASE WHEN f.bMakingDutyOrganSame = 1 THEN @organCode ELSE ISNULL(q.cCaliberCode1, N'') END AS cCaliberCode1,
        ISNULL(q.cCaliberKey2, N'') AS cCaliberKey2, ISNULL(q.cCaliberCode2, N'') AS cCaliberCode2,
        ISNULL(q.cCaliberKey3, N'') AS cCaliberKey3, ISNULL(q.cCaliberCode3, N'') AS cCaliberCode3,
        g.iPeriodType
    FROM BG_FormItemTargetGroup g
    INNER JOIN BG_Form f ON f.cFormCode = g.cFormCode
    INNER JOIN BG_MKV_BudgetQuery q ON q.cFormCode = g.cFormCode AND q.cItemCode = g.cItemCode
        AND RIGHT(q.cTargetCode, 3) = g.cTargetGroup AND q.bInput = 1
    INNER JOIN BG_FactFormula ff ON ff.cItemCode = g.cItemCode AND RIGHT(ff.cTargetCode, 3) = g.cTargetGroup
    WHERE g.cFormCode = @formCode AND g.bInput = 1) p
LEFT JOIN BG_FactFormula e ON e.cItemCode = p.cItemCode AND e.cTargetCode = p.cTargetCode
    AND ISNULL(e.cCaliberKey1, N'') = p.cCaliberKey1 AND ISNULL(e.cCaliberCode1, N'') = p.cCaliberCode1
    AND ISNULL(e.cCaliberKey2, N'') = p.cCaliberKey2 AND ISNULL(e.cCaliberCode2, N'') = p.cCaliberCode2
    AND ISNULL(e.cCaliberKey3, N'') = p.cCaliberKey3 AND ISNULL(e.cCaliberCode3, N'') = p.cCaliberCode3
GO
-- Copies into the actual figures (BG_FormFactDatas) the control facts (BG_CtrlFactDatas) of the
-- form's input items and target groups, periods @beginPeriod to @endPeriod only: the row of the same
-- item, target and calibers is updated, or a new one is added for the form (its other periods
-- empty). Returns the number of rows written.
CREATE PROCEDURE BG_FetchFromCtrlFactDatas
    @formCode nvarchar(10),
    @beginPeriod int,
    @endPeriod int
AS
SET NOCOUNT ON
DECLARE @count int
SELECT c.cItemCode, c.cTargetCode, ISNULL(c.cCaliberKey1, N'') AS cCaliberKey1, ISNULL(c.cCaliberCode1, N'') AS cCaliberCode1,
    ISNULL(c.cCaliberKey2, N'') AS cCaliberKey2, ISNULL(c.cCaliberCode2, N'') AS cCaliberCode2,
    ISNULL(c.cCaliberKey3, N'') AS cCaliberKey3, ISNULL(c.cCaliberCode3, N'') AS cCaliberCode3,
    c.fPeriod1, c.fPeriod2, c.fPeriod3, c.fPeriod4, c.fPeriod5, c.fPeriod6,
    c.fPeriod7, c.fPeriod8, c.fPeriod9, c.fPeriod10, c.fPeriod11, c.fPeriod12
INTO #facts
FROM BG_CtrlFactDatas c
WHERE EXISTS (SELECT * FROM BG_FormItemTargetGroup g WHERE g.cFormCode = @formCode AND g.bInput = 1
    AND g.cItemCode = c.cItemCode AND g.cTargetGroup = RIGHT(c.cTargetCode, 3))
UPDATE d SET
    fPeriod1 = CASE WHEN 1 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod1 ELSE d.fPeriod1 END,
    fPeriod2 = CASE WHEN 2 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod2 ELSE d.fPeriod2 END,
    fPeriod3 = CASE WHEN 3 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod3 ELSE d.fPeriod3 END,
    fPeriod4 = CASE WHEN 4 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod4 ELSE d.fPeriod4 END,
    fPeriod5 = CASE WHEN 5 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod5 ELSE d.fPeriod5 END,
    fPeriod6 = CASE WHEN 6 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod6 ELSE d.fPeriod6 END,
    fPeriod7 = CASE WHEN 7 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod7 ELSE d.fPeriod7 END,
    fPeriod8 = CASE WHEN 8 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod8 ELSE d.fPeriod8 END,
    fPeriod9 = CASE WHEN 9 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod9 ELSE d.fPeriod9 END,
    fPeriod10 = CASE WHEN 10 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod10 ELSE d.fPeriod10 END,
    fPeriod11 = CASE WHEN 11 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod11 ELSE d.fPeriod11 END,
    fPeriod12 = CASE WHEN 12 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod12 ELSE d.fPeriod12 END
FROM BG_FormFactDatas d INNER JOIN #facts c ON c.cItemCode = d.cItemCode AND c.cTargetCode = d.cTargetCode
    AND c.cCaliberKey1 = ISNULL(d.cCaliberKey1, N'') AND c.cCaliberCode1 = ISNULL(d.cCaliberCode1, N'')
    AND c.cCaliberKey2 = ISNULL(d.cCaliberKey2, N'') AND c.cCaliberCode2 = ISNULL(d.cCaliberCode2, N'')
    AND c.cCaliberKey3 = ISNULL(d.cCaliberKey3, N'') AND c.cCaliberCode3 = ISNULL(d.cCaliberCode3, N'')
SET @count = @@ROWCOUNT
INSERT INTO BG_FormFactDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2,
    cCaliberKey3, cCaliberCode3, fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6,
    fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
SELECT @formCode, c.cItemCode, c.cTargetCode, c.cCaliberKey1, c.cCaliberCode1, c.cCaliberKey2, c.cCaliberCode2,
    c.cCaliberKey3, c.cCaliberCode3,
    CASE WHEN 1 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod1 END,
    CASE WHEN 2 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod2 END,
    CASE WHEN 3 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod3 END,
    CASE WHEN 4 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod4 END,
    CASE WHEN 5 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod5 END,
    CASE WHEN 6 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod6 END,
    CASE WHEN 7 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod7 END,
    CASE WHEN 8 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod8 END,
    CASE WHEN 9 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod9 END,
    CASE WHEN 10 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod10 END,
    CASE WHEN 11 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod11 END,
    CASE WHEN 12 BETWEEN @beginPeriod AND @endPeriod THEN c.fPeriod12 END
FROM #facts c
WHERE NOT EXISTS (SELECT * FROM BG_FormFactDatas d WHERE d.cItemCode = c.cItemCode AND d.cTargetCode = c.cTargetCode
    AND ISNULL(d.cCaliberKey1, N'') = c.cCaliberKey1 AND ISNULL(d.cCaliberCode1, N'') = c.cCaliberCode1
    AND ISNULL(d.cCaliberKey2, N'') = c.cCaliberKey2 AND ISNULL(d.cCaliberCode2, N'') = c.cCaliberCode2
    AND ISNULL(d.cCaliberKey3, N'') = c.cCaliberKey3 AND ISNULL(d.cCaliberCode3, N'') = c.cCaliberCode3)
SET @count = @count + @@ROWCOUNT
DROP TABLE #facts
SELECT @count
GO
