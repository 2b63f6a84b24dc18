-- Budget making in the account database, the making and service jobs: the files attached to forms,
-- the rows that group sums are made from, the views of the forms' cells (every form's, the group's
-- forms'), the saves of budget, actual and text figures, the queries of a form's cells with their
-- figures, the forms' state lists, the form headers and the group exchange's procedures.
-- Tables of BG_FormBGDatas' shape that other areas make (BG_FormFactTextDatas, BG_FormListBGDatas,
-- the group forms and their figures) are not made here.
USE model
GO
-- The files attached to a form of an organ: who uploaded each and when.
CREATE TABLE BG_Accessories (
    cFormCode nvarchar(10) NOT NULL,
    cOrganCode nvarchar(18) NOT NULL,
    cFileName nvarchar(255) NOT NULL,
    cUpUserName nvarchar(20) NULL,
    dUpDate datetime NULL,
    PRIMARY KEY (cFormCode, cOrganCode, cFileName)
)
GO
-- The budget rows a group sum is made from (cVersionCode '' for actual figures), shaped as
-- BG_FormBGDatas; emptied before each sum.
CREATE TABLE BG_GroupFormDatas (
    cGFDId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NULL,
    cItemCode nvarchar(20) NOT NULL,
    cTargetCode nchar(8) NOT NULL,
    iPeriodType smallint NOT NULL DEFAULT (0),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    cVersionCode nvarchar(6) NULL,
    iRowID int NULL,
    bDynamic bit NOT NULL DEFAULT (0),
    fPeriod1 decimal(21, 8) NULL,
    fPeriod2 decimal(21, 8) NULL,
    fPeriod3 decimal(21, 8) NULL,
    fPeriod4 decimal(21, 8) NULL,
    fPeriod5 decimal(21, 8) NULL,
    fPeriod6 decimal(21, 8) NULL,
    fPeriod7 decimal(21, 8) NULL,
    fPeriod8 decimal(21, 8) NULL,
    fPeriod9 decimal(21, 8) NULL,
    fPeriod10 decimal(21, 8) NULL,
    fPeriod11 decimal(21, 8) NULL,
    fPeriod12 decimal(21, 8) NULL
)
GO
-- The cells of every form's layout (kept for every version), and the rows of the dynamic forms
-- in each version: each budget figure in numbers or text saved as a dynamic row (bDynamic) is an
-- input cell of its form, item, target and calibers in the figure's version, with no place on the
-- sheet.
CREATE VIEW BG_MKV_BudgetQueryEx AS
SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cColumnCode,
    cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput, bDynamic, cVersionCode
FROM BG_MKV_BudgetQuery
UNION ALL
SELECT cFormCode, NULL, NULL, cItemCode, NULL, iPeriodType, cTargetCode, N'',
    cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, CAST(1 AS bit), CAST(1 AS bit), cVersionCode
FROM BG_FormBGDatas WHERE bDynamic = 1
UNION ALL
SELECT cFormCode, NULL, NULL, cItemCode, NULL, iPeriodType, cTargetCode, N'',
    cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, CAST(1 AS bit), CAST(1 AS bit), cVersionCode
FROM BG_FormBGTextDatas WHERE bDynamic = 1
GO
-- The cells of the group's forms (iSource 0), as the group's queries read them: the crossings of
-- the group's layouts (BG_MKV_LayoutCell of BG_GroupFormCoordinateConstitute) as BG_MKV_BudgetQuery's,
-- with the group form's caliber keys and the group's input flags.
CREATE VIEW BG_MKV_GroupBudgetQueryEx AS
SELECT q.cFormCode, q.iRowPos, q.iColPos, q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode, q.cColumnCode,
    f.cCaliberKey1, q.cCaliberCode1, f.cCaliberKey2, q.cCaliberCode2, f.cCaliberKey3, q.cCaliberCode3,
    ISNULL(g.bInput, CAST(0 AS bit)) AS bInput, CAST(0 AS bit) AS bDynamic, CAST(NULL AS nvarchar(6)) AS cVersionCode
FROM BG_MKV_LayoutCell q INNER JOIN BG_GroupForm f ON f.cFormCode = q.cFormCode
    LEFT JOIN BG_GroupFormItemTargetGroup g ON g.cFormCode = q.cFormCode AND g.cItemCode = q.cItemCode AND g.cTargetGroup = RIGHT(q.cTargetCode, 3)
WHERE q.bGroup = 1 AND q.cItemCode <> N'' AND q.cTargetCode <> N'' AND f.iSource = 0
GO
-- The same cells, as the uploads to the group match the figures against them.
CREATE VIEW BG_MKV_GroupDataQuery AS
SELECT * FROM BG_MKV_GroupBudgetQueryEx
GO
-- Each form of each organ it is made for (BG_FormOrgan; '' as the organ of a form made once for
-- every organ) in every version, with its state there (0 not made yet) and who made, submitted and
-- audited it.
CREATE VIEW BG_MKV_FormStateList AS
SELECT DISTINCT v.cVersionCode, fo.cFormCode, f.cFormName,
    CASE WHEN f.bMakingDutyOrganSame = 1 THEN fo.cOrganCode ELSE N'' END AS cOrganCode,
    CASE WHEN f.bMakingDutyOrganSame = 1 THEN o.cOrganName ELSE N'' END AS cOrganName,
    ISNULL(d.iState, 0) AS iState, f.iFormType, d.cOrganizer, d.cSubmit, d.cAuditor
FROM BG_Version v CROSS JOIN BG_FormOrgan fo
    INNER JOIN BG_Form f ON f.cFormCode = fo.cFormCode
    LEFT JOIN BG_Organ o ON o.cOrganCode = fo.cOrganCode
    LEFT JOIN BG_FormData d ON d.cVersionCode = v.cVersionCode AND d.cFormCode = fo.cFormCode
        AND ISNULL(d.cOrganCode, N'') = CASE WHEN f.bMakingDutyOrganSame = 1 THEN fo.cOrganCode ELSE N'' END
GO
-- Saves one budget row in numbers: the row of the same item, target, calibers and version is
-- updated, or a new one is added. A version that BG_Version does not hold is refused.
CREATE PROCEDURE BG_MK_SaveBudgetData
    @itemCode nvarchar(20),
    @targetCode nchar(8),
    @caliberKey1 nvarchar(20),
    @caliberCode1 nvarchar(90),
    @caliberKey2 nvarchar(20),
    @caliberCode2 nvarchar(90),
    @caliberKey3 nvarchar(20),
    @caliberCode3 nvarchar(90),
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @periodType smallint,
    @rowID int,
    @dynamic bit,
    @period1 decimal(21, 8),
    @period2 decimal(21, 8),
    @period3 decimal(21, 8),
    @period4 decimal(21, 8),
    @period5 decimal(21, 8),
    @period6 decimal(21, 8),
    @period7 decimal(21, 8),
    @period8 decimal(21, 8),
    @period9 decimal(21, 8),
    @period10 decimal(21, 8),
    @period11 decimal(21, 8),
    @period12 decimal(21, 8)
AS
IF NOT EXISTS (SELECT * FROM BG_Version WHERE cVersionCode = @versionCode)
BEGIN
    RAISERROR (N'The row''s version is not in BG_Version.', 16, 1)
    RETURN
END
UPDATE BG_FormBGDatas SET cFormCode = @formCode, iPeriodType = ISNULL(@periodType, 0), iRowID = @rowID, bDynamic = ISNULL(@dynamic, 0),
    fPeriod1 = @period1, fPeriod2 = @period2, fPeriod3 = @period3, fPeriod4 = @period4, fPeriod5 = @period5, fPeriod6 = @period6, fPeriod7 = @period7, fPeriod8 = @period8, fPeriod9 = @period9, fPeriod10 = @period10, fPeriod11 = @period11, fPeriod12 = @period12
WHERE cItemCode = @itemCode AND cTargetCode = @targetCode AND cVersionCode = @versionCode
    AND ISNULL(cCaliberKey1, N'') = ISNULL(@caliberKey1, N'') AND ISNULL(cCaliberCode1, N'') = ISNULL(@caliberCode1, N'') AND ISNULL(cCaliberKey2, N'') = ISNULL(@caliberKey2, N'') AND ISNULL(cCaliberCode2, N'') = ISNULL(@caliberCode2, N'') AND ISNULL(cCaliberKey3, N'') = ISNULL(@caliberKey3, N'') AND ISNULL(cCaliberCode3, N'') = ISNULL(@caliberCode3, N'')
IF @@ROWCOUNT = 0
    INSERT INTO BG_FormBGDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, cFormCode, iPeriodType, iRowID, bDynamic,
        fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
    VALUES (@itemCode, @targetCode, @caliberKey1, @caliberCode1, @caliberKey2, @caliberCode2, @caliberKey3, @caliberCode3, @versionCode, @formCode, ISNULL(@periodType, 0), @rowID, ISNULL(@dynamic, 0),
        @period1, @period2, @period3, @period4, @period5, @period6, @period7, @period8, @period9, @period10, @period11, @period12)
GO
-- The same for a budget row in text.
CREATE PROCEDURE BG_MK_SaveBudgetDataText
    @itemCode nvarchar(20),
    @targetCode nchar(8),
    @caliberKey1 nvarchar(20),
    @caliberCode1 nvarchar(90),
    @caliberKey2 nvarchar(20),
    @caliberCode2 nvarchar(90),
    @caliberKey3 nvarchar(20),
    @caliberCode3 nvarchar(90),
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @periodType smallint,
    @rowID int,
    @dynamic bit,
    @period1 nvarchar(256),
    @period2 nvarchar(256),
    @period3 nvarchar(256),
    @period4 nvarchar(256),
    @period5 nvarchar(256),
    @period6 nvarchar(256),
    @period7 nvarchar(256),
    @period8 nvarchar(256),
    @period9 nvarchar(256),
    @period10 nvarchar(256),
    @period11 nvarchar(256),
    @period12 nvarchar(256)
AS
IF NOT EXISTS (SELECT * FROM BG_Version WHERE cVersionCode = @versionCode)
BEGIN
    RAISERROR (N'The row''s version is not in BG_Version.', 16, 1)
    RETURN
END
UPDATE BG_FormBGTextDatas SET cFormCode = @formCode, iPeriodType = ISNULL(@periodType, 0), iRowID = @rowID, bDynamic = ISNULL(@dynamic, 0),
    fPeriod1 = @period1, fPeriod2 = @period2, fPeriod3 = @period3, fPeriod4 = @period4, fPeriod5 = @period5, fPeriod6 = @period6, fPeriod7 = @period7, fPeriod8 = @period8, fPeriod9 = @period9, fPeriod10 = @period10, fPeriod11 = @period11, fPeriod12 = @period12
WHERE cItemCode = @itemCode AND cTargetCode = @targetCode AND cVersionCode = @versionCode
    AND ISNULL(cCaliberKey1, N'') = ISNULL(@caliberKey1, N'') AND ISNULL(cCaliberCode1, N'') = ISNULL(@caliberCode1, N'') AND ISNULL(cCaliberKey2, N'') = ISNULL(@caliberKey2, N'') AND ISNULL(cCaliberCode2, N'') = ISNULL(@caliberCode2, N'') AND ISNULL(cCaliberKey3, N'') = ISNULL(@caliberKey3, N'') AND ISNULL(cCaliberCode3, N'') = ISNULL(@caliberCode3, N'')
IF @@ROWCOUNT = 0
    INSERT INTO BG_FormBGTextDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, cFormCode, iPeriodType, iRowID, bDynamic,
        fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
    VALUES (@itemCode, @targetCode, @caliberKey1, @caliberCode1, @caliberKey2, @caliberCode2, @caliberKey3, @caliberCode3, @versionCode, @formCode, ISNULL(@periodType, 0), @rowID, ISNULL(@dynamic, 0),
        @period1, @period2, @period3, @period4, @period5, @period6, @period7, @period8, @period9, @period10, @period11, @period12)
GO
-- Saves one row of actual figures in numbers (not versioned): updated by item, target and
-- calibers, or added.
CREATE PROCEDURE BG_MK_SaveExecBudgetData
    @itemCode nvarchar(20),
    @targetCode nchar(8),
    @caliberKey1 nvarchar(20),
    @caliberCode1 nvarchar(90),
    @caliberKey2 nvarchar(20),
    @caliberCode2 nvarchar(90),
    @caliberKey3 nvarchar(20),
    @caliberCode3 nvarchar(90),
    @formCode nvarchar(20),
    @period1 decimal(21, 8),
    @period2 decimal(21, 8),
    @period3 decimal(21, 8),
    @period4 decimal(21, 8),
    @period5 decimal(21, 8),
    @period6 decimal(21, 8),
    @period7 decimal(21, 8),
    @period8 decimal(21, 8),
    @period9 decimal(21, 8),
    @period10 decimal(21, 8),
    @period11 decimal(21, 8),
    @period12 decimal(21, 8)
AS
UPDATE BG_FormFactDatas SET cFormCode = @formCode,
    fPeriod1 = @period1, fPeriod2 = @period2, fPeriod3 = @period3, fPeriod4 = @period4, fPeriod5 = @period5, fPeriod6 = @period6, fPeriod7 = @period7, fPeriod8 = @period8, fPeriod9 = @period9, fPeriod10 = @period10, fPeriod11 = @period11, fPeriod12 = @period12
WHERE cItemCode = @itemCode AND cTargetCode = @targetCode
    AND ISNULL(cCaliberKey1, N'') = ISNULL(@caliberKey1, N'') AND ISNULL(cCaliberCode1, N'') = ISNULL(@caliberCode1, N'') AND ISNULL(cCaliberKey2, N'') = ISNULL(@caliberKey2, N'') AND ISNULL(cCaliberCode2, N'') = ISNULL(@caliberCode2, N'') AND ISNULL(cCaliberKey3, N'') = ISNULL(@caliberKey3, N'') AND ISNULL(cCaliberCode3, N'') = ISNULL(@caliberCode3, N'')
IF @@ROWCOUNT = 0
    INSERT INTO BG_FormFactDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cFormCode,
        fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
    VALUES (@itemCode, @targetCode, @caliberKey1, @caliberCode1, @caliberKey2, @caliberCode2, @caliberKey3, @caliberCode3, @formCode,
        @period1, @period2, @period3, @period4, @period5, @period6, @period7, @period8, @period9, @period10, @period11, @period12)
GO
-- The same for a row of actual figures in text.
CREATE PROCEDURE BG_MK_SaveExecBudgetDataText
    @itemCode nvarchar(20),
    @targetCode nchar(8),
    @caliberKey1 nvarchar(20),
    @caliberCode1 nvarchar(90),
    @caliberKey2 nvarchar(20),
    @caliberCode2 nvarchar(90),
    @caliberKey3 nvarchar(20),
    @caliberCode3 nvarchar(90),
    @formCode nvarchar(20),
    @period1 nvarchar(256),
    @period2 nvarchar(256),
    @period3 nvarchar(256),
    @period4 nvarchar(256),
    @period5 nvarchar(256),
    @period6 nvarchar(256),
    @period7 nvarchar(256),
    @period8 nvarchar(256),
    @period9 nvarchar(256),
    @period10 nvarchar(256),
    @period11 nvarchar(256),
    @period12 nvarchar(256)
AS
UPDATE BG_FormFactTextDatas SET cFormCode = @formCode,
    fPeriod1 = @period1, fPeriod2 = @period2, fPeriod3 = @period3, fPeriod4 = @period4, fPeriod5 = @period5, fPeriod6 = @period6, fPeriod7 = @period7, fPeriod8 = @period8, fPeriod9 = @period9, fPeriod10 = @period10, fPeriod11 = @period11, fPeriod12 = @period12
WHERE cItemCode = @itemCode AND cTargetCode = @targetCode
    AND ISNULL(cCaliberKey1, N'') = ISNULL(@caliberKey1, N'') AND ISNULL(cCaliberCode1, N'') = ISNULL(@caliberCode1, N'') AND ISNULL(cCaliberKey2, N'') = ISNULL(@caliberKey2, N'') AND ISNULL(cCaliberCode2, N'') = ISNULL(@caliberCode2, N'') AND ISNULL(cCaliberKey3, N'') = ISNULL(@caliberKey3, N'') AND ISNULL(cCaliberCode3, N'') = ISNULL(@caliberCode3, N'')
IF @@ROWCOUNT = 0
    INSERT INTO BG_FormFactTextDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cFormCode,
        fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
    VALUES (@itemCode, @targetCode, @caliberKey1, @caliberCode1, @caliberKey2, @caliberCode2, @caliberKey3, @caliberCode3, @formCode,
        @period1, @period2, @period3, @period4, @period5, @period6, @period7, @period8, @period9, @period10, @period11, @period12)
GO
-- A form's number cells in a version with their budget figure (the value of the cell's period); a
-- form made by each organ (bMakingDutyOrganSame) shows the organ's figures, its first caliber being
-- the organ.
CREATE PROCEDURE BG_MK_BudgetQuery1
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
DECLARE @same bit
SET @same = ISNULL((SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode), 0)
SELECT q.iRowPos, q.iColPos, q.cFormCode, CASE q.iPeriod WHEN 1 THEN d.fPeriod1 WHEN 2 THEN d.fPeriod2 WHEN 3 THEN d.fPeriod3 WHEN 4 THEN d.fPeriod4 WHEN 5 THEN d.fPeriod5 WHEN 6 THEN d.fPeriod6 WHEN 7 THEN d.fPeriod7 WHEN 8 THEN d.fPeriod8 WHEN 9 THEN d.fPeriod9 WHEN 10 THEN d.fPeriod10 WHEN 11 THEN d.fPeriod11 WHEN 12 THEN d.fPeriod12 END AS fPeriod,
    q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode, q.cColumnCode, q.cCaliberKey1, q.cCaliberCode1,
    q.cCaliberKey2, q.cCaliberCode2, q.cCaliberKey3, q.cCaliberCode3, q.bInput, q.bDynamic
FROM (SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cColumnCode,
        cCaliberKey1, CASE WHEN @same = 1 THEN @organCode ELSE cCaliberCode1 END AS cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput, bDynamic
    FROM BG_MKV_BudgetQueryEx
    WHERE cFormCode = @formCode AND SUBSTRING(cTargetCode, 4, 1) <> N'7'
        AND (cVersionCode IS NULL OR cVersionCode = @versionCode)) q
    LEFT JOIN BG_FormBGDatas d ON d.cVersionCode = @versionCode AND d.cItemCode = q.cItemCode AND d.cTargetCode = q.cTargetCode
        AND ISNULL(d.cCaliberKey1, N'') = ISNULL(q.cCaliberKey1, N'')
        AND ISNULL(d.cCaliberCode1, N'') = ISNULL(q.cCaliberCode1, N'')
        AND ISNULL(d.cCaliberKey2, N'') = ISNULL(q.cCaliberKey2, N'')
        AND ISNULL(d.cCaliberCode2, N'') = ISNULL(q.cCaliberCode2, N'')
        AND ISNULL(d.cCaliberKey3, N'') = ISNULL(q.cCaliberKey3, N'')
        AND ISNULL(d.cCaliberCode3, N'') = ISNULL(q.cCaliberCode3, N'')
ORDER BY q.iRowPos, q.iColPos
GO
-- The same for the form's text cells.
CREATE PROCEDURE BG_MK_BudgetQuery3
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
DECLARE @same bit
SET @same = ISNULL((SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode), 0)
SELECT q.iRowPos, q.iColPos, q.cFormCode, CASE q.iPeriod WHEN 1 THEN d.fPeriod1 WHEN 2 THEN d.fPeriod2 WHEN 3 THEN d.fPeriod3 WHEN 4 THEN d.fPeriod4 WHEN 5 THEN d.fPeriod5 WHEN 6 THEN d.fPeriod6 WHEN 7 THEN d.fPeriod7 WHEN 8 THEN d.fPeriod8 WHEN 9 THEN d.fPeriod9 WHEN 10 THEN d.fPeriod10 WHEN 11 THEN d.fPeriod11 WHEN 12 THEN d.fPeriod12 END AS fPeriod,
    q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode, q.cColumnCode, q.cCaliberKey1, q.cCaliberCode1,
    q.cCaliberKey2, q.cCaliberCode2, q.cCaliberKey3, q.cCaliberCode3, q.bInput, q.bDynamic
FROM (SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cColumnCode,
        cCaliberKey1, CASE WHEN @same = 1 THEN @organCode ELSE cCaliberCode1 END AS cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput, bDynamic
    FROM BG_MKV_BudgetQueryEx
    WHERE cFormCode = @formCode AND SUBSTRING(cTargetCode, 4, 1) = N'7'
        AND (cVersionCode IS NULL OR cVersionCode = @versionCode)) q
    LEFT JOIN BG_FormBGTextDatas d ON d.cVersionCode = @versionCode AND d.cItemCode = q.cItemCode AND d.cTargetCode = q.cTargetCode
        AND ISNULL(d.cCaliberKey1, N'') = ISNULL(q.cCaliberKey1, N'')
        AND ISNULL(d.cCaliberCode1, N'') = ISNULL(q.cCaliberCode1, N'')
        AND ISNULL(d.cCaliberKey2, N'') = ISNULL(q.cCaliberKey2, N'')
        AND ISNULL(d.cCaliberCode2, N'') = ISNULL(q.cCaliberCode2, N'')
        AND ISNULL(d.cCaliberKey3, N'') = ISNULL(q.cCaliberKey3, N'')
        AND ISNULL(d.cCaliberCode3, N'') = ISNULL(q.cCaliberCode3, N'')
ORDER BY q.iRowPos, q.iColPos
GO
-- A form's number cells in the execution stage with their actual figure, for the cells of the
-- periods up to @period (later periods have none yet).
CREATE PROCEDURE BG_MK_BudgetQuery2
    @formCode nvarchar(10),
    @organCode nvarchar(20),
    @period int
AS
SET NOCOUNT ON
DECLARE @same bit
SET @same = ISNULL((SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode), 0)
SELECT q.iRowPos, q.iColPos, q.cFormCode, CASE WHEN q.iPeriod <= @period THEN CASE q.iPeriod WHEN 1 THEN d.fPeriod1 WHEN 2 THEN d.fPeriod2 WHEN 3 THEN d.fPeriod3 WHEN 4 THEN d.fPeriod4 WHEN 5 THEN d.fPeriod5 WHEN 6 THEN d.fPeriod6 WHEN 7 THEN d.fPeriod7 WHEN 8 THEN d.fPeriod8 WHEN 9 THEN d.fPeriod9 WHEN 10 THEN d.fPeriod10 WHEN 11 THEN d.fPeriod11 WHEN 12 THEN d.fPeriod12 END END AS fPeriod,
    q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode, q.cColumnCode, q.cCaliberKey1, q.cCaliberCode1,
    q.cCaliberKey2, q.cCaliberCode2, q.cCaliberKey3, q.cCaliberCode3, q.bInput, q.bDynamic
FROM (SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cColumnCode,
        cCaliberKey1, CASE WHEN @same = 1 THEN @organCode ELSE cCaliberCode1 END AS cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput, bDynamic
    FROM BG_MKV_BudgetQueryEx
    WHERE cFormCode = @formCode AND SUBSTRING(cTargetCode, 4, 1) <> N'7') q
    LEFT JOIN BG_FormFactDatas d ON d.cItemCode = q.cItemCode AND d.cTargetCode = q.cTargetCode
        AND ISNULL(d.cCaliberKey1, N'') = ISNULL(q.cCaliberKey1, N'')
        AND ISNULL(d.cCaliberCode1, N'') = ISNULL(q.cCaliberCode1, N'')
        AND ISNULL(d.cCaliberKey2, N'') = ISNULL(q.cCaliberKey2, N'')
        AND ISNULL(d.cCaliberCode2, N'') = ISNULL(q.cCaliberCode2, N'')
        AND ISNULL(d.cCaliberKey3, N'') = ISNULL(q.cCaliberKey3, N'')
        AND ISNULL(d.cCaliberCode3, N'') = ISNULL(q.cCaliberCode3, N'')
ORDER BY q.iRowPos, q.iColPos
GO
-- The same for the form's text cells.
CREATE PROCEDURE BG_MK_BudgetQuery4
    @formCode nvarchar(10),
    @organCode nvarchar(20),
    @period int
AS
SET NOCOUNT ON
DECLARE @same bit
SET @same = ISNULL((SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode), 0)
SELECT q.iRowPos, q.iColPos, q.cFormCode, CASE WHEN q.iPeriod <= @period THEN CASE q.iPeriod WHEN 1 THEN d.fPeriod1 WHEN 2 THEN d.fPeriod2 WHEN 3 THEN d.fPeriod3 WHEN 4 THEN d.fPeriod4 WHEN 5 THEN d.fPeriod5 WHEN 6 THEN d.fPeriod6 WHEN 7 THEN d.fPeriod7 WHEN 8 THEN d.fPeriod8 WHEN 9 THEN d.fPeriod9 WHEN 10 THEN d.fPeriod10 WHEN 11 THEN d.fPeriod11 WHEN 12 THEN d.fPeriod12 END END AS fPeriod,
    q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode, q.cColumnCode, q.cCaliberKey1, q.cCaliberCode1,
    q.cCaliberKey2, q.cCaliberCode2, q.cCaliberKey3, q.cCaliberCode3, q.bInput, q.bDynamic
FROM (SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cColumnCode,
        cCaliberKey1, CASE WHEN @same = 1 THEN @organCode ELSE cCaliberCode1 END AS cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput, bDynamic
    FROM BG_MKV_BudgetQueryEx
    WHERE cFormCode = @formCode AND SUBSTRING(cTargetCode, 4, 1) = N'7') q
    LEFT JOIN BG_FormFactTextDatas d ON d.cItemCode = q.cItemCode AND d.cTargetCode = q.cTargetCode
        AND ISNULL(d.cCaliberKey1, N'') = ISNULL(q.cCaliberKey1, N'')
        AND ISNULL(d.cCaliberCode1, N'') = ISNULL(q.cCaliberCode1, N'')
        AND ISNULL(d.cCaliberKey2, N'') = ISNULL(q.cCaliberKey2, N'')
        AND ISNULL(d.cCaliberCode2, N'') = ISNULL(q.cCaliberCode2, N'')
        AND ISNULL(d.cCaliberKey3, N'') = ISNULL(q.cCaliberKey3, N'')
        AND ISNULL(d.cCaliberCode3, N'') = ISNULL(q.cCaliberCode3, N'')
ORDER BY q.iRowPos, q.iColPos
GO
-- A form's cells in a version with their figures, numbers (as text) and texts together, to be read
-- only.
CREATE PROCEDURE BG_MK_QueryForm
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
DECLARE @same bit
SET @same = ISNULL((SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode), 0)
SELECT q.iRowPos, q.iColPos, q.cFormCode, CONVERT(nvarchar(256), CASE q.iPeriod WHEN 1 THEN d.fPeriod1 WHEN 2 THEN d.fPeriod2 WHEN 3 THEN d.fPeriod3 WHEN 4 THEN d.fPeriod4 WHEN 5 THEN d.fPeriod5 WHEN 6 THEN d.fPeriod6 WHEN 7 THEN d.fPeriod7 WHEN 8 THEN d.fPeriod8 WHEN 9 THEN d.fPeriod9 WHEN 10 THEN d.fPeriod10 WHEN 11 THEN d.fPeriod11 WHEN 12 THEN d.fPeriod12 END) AS fPeriod,
    q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode, q.cColumnCode, q.cCaliberKey1, q.cCaliberCode1,
    q.cCaliberKey2, q.cCaliberCode2, q.cCaliberKey3, q.cCaliberCode3, q.bInput, q.bDynamic
FROM (SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cColumnCode,
        cCaliberKey1, CASE WHEN @same = 1 THEN @organCode ELSE cCaliberCode1 END AS cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput, bDynamic
    FROM BG_MKV_BudgetQueryEx
    WHERE cFormCode = @formCode AND SUBSTRING(cTargetCode, 4, 1) <> N'7'
        AND (cVersionCode IS NULL OR cVersionCode = @versionCode)) q
    LEFT JOIN BG_FormBGDatas d ON d.cVersionCode = @versionCode AND d.cItemCode = q.cItemCode AND d.cTargetCode = q.cTargetCode
        AND ISNULL(d.cCaliberKey1, N'') = ISNULL(q.cCaliberKey1, N'')
        AND ISNULL(d.cCaliberCode1, N'') = ISNULL(q.cCaliberCode1, N'')
        AND ISNULL(d.cCaliberKey2, N'') = ISNULL(q.cCaliberKey2, N'')
        AND ISNULL(d.cCaliberCode2, N'') = ISNULL(q.cCaliberCode2, N'')
        AND ISNULL(d.cCaliberKey3, N'') = ISNULL(q.cCaliberKey3, N'')
        AND ISNULL(d.cCaliberCode3, N'') = ISNULL(q.cCaliberCode3, N'')
UNION ALL
SELECT q.iRowPos, q.iColPos, q.cFormCode, CASE q.iPeriod WHEN 1 THEN d.fPeriod1 WHEN 2 THEN d.fPeriod2 WHEN 3 THEN d.fPeriod3 WHEN 4 THEN d.fPeriod4 WHEN 5 THEN d.fPeriod5 WHEN 6 THEN d.fPeriod6 WHEN 7 THEN d.fPeriod7 WHEN 8 THEN d.fPeriod8 WHEN 9 THEN d.fPeriod9 WHEN 10 THEN d.fPeriod10 WHEN 11 THEN d.fPeriod11 WHEN 12 THEN d.fPeriod12 END AS fPeriod,
    q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode, q.cColumnCode, q.cCaliberKey1, q.cCaliberCode1,
    q.cCaliberKey2, q.cCaliberCode2, q.cCaliberKey3, q.cCaliberCode3, q.bInput, q.bDynamic
FROM (SELECT cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cColumnCode,
        cCaliberKey1, CASE WHEN @same = 1 THEN @organCode ELSE cCaliberCode1 END AS cCaliberCode1,
        cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput, bDynamic
    FROM BG_MKV_BudgetQueryEx
    WHERE cFormCode = @formCode AND SUBSTRING(cTargetCode, 4, 1) = N'7'
        AND (cVersionCode IS NULL OR cVersionCode = @versionCode)) q
    LEFT JOIN BG_FormBGTextDatas d ON d.cVersionCode = @versionCode AND d.cItemCode = q.cItemCode AND d.cTargetCode = q.cTargetCode
        AND ISNULL(d.cCaliberKey1, N'') = ISNULL(q.cCaliberKey1, N'')
        AND ISNULL(d.cCaliberCode1, N'') = ISNULL(q.cCaliberCode1, N'')
        AND ISNULL(d.cCaliberKey2, N'') = ISNULL(q.cCaliberKey2, N'')
        AND ISNULL(d.cCaliberCode2, N'') = ISNULL(q.cCaliberCode2, N'')
        AND ISNULL(d.cCaliberKey3, N'') = ISNULL(q.cCaliberKey3, N'')
        AND ISNULL(d.cCaliberCode3, N'') = ISNULL(q.cCaliberCode3, N'')
GO
-- Drops the shared work table of the cell queries when one is left behind.
CREATE PROCEDURE BG_MK_DeleteTmpBG_MKV_BudgetQueryEx
AS
IF OBJECT_ID(N'tempdb..##BG_MKV_BudgetQuery') IS NOT NULL
    DROP TABLE ##BG_MKV_BudgetQuery
GO
-- The state list of a version: each form of each organ with its state.
CREATE PROCEDURE BG_MK_TableStateListAll
    @versionCode nvarchar(6)
AS
SET NOCOUNT ON
SELECT cFormCode, cFormName, cVersionCode, cOrganCode, cOrganName, iState, iFormType, cOrganizer, cSubmit, cAuditor
FROM BG_MKV_FormStateList
WHERE cVersionCode = @versionCode
ORDER BY cFormCode, cOrganCode
GO
-- The forms of a version in a state, of one form ('' every form) and of the organs whose code
-- starts with @organCode ('' every organ).
CREATE PROCEDURE BG_MK_TableStateListEx
    @versionCode nvarchar(6),
    @iState smallint,
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
SELECT cFormCode, cFormName, cVersionCode, cOrganCode, cOrganName, iState, iFormType, cOrganizer, cSubmit, cAuditor
FROM BG_MKV_FormStateList
WHERE cVersionCode = @versionCode AND iState = @iState
    AND (@formCode = N'' OR cFormCode = @formCode)
    AND (@organCode = N'' OR cOrganCode LIKE @organCode + N'%')
ORDER BY cFormCode, cOrganCode
GO
-- The versions that hold forms of a type, with their state.
CREATE PROCEDURE BG_MK_VersionStateList
    @formType int
AS
SET NOCOUNT ON
SELECT v.cVersionCode, v.cVersionName, v.iVersionState, v.iSource, v.cVersionRemark
FROM BG_Version v
WHERE EXISTS (SELECT * FROM BG_FormData d WHERE d.cVersionCode = v.cVersionCode AND d.iFormType = @formType)
ORDER BY v.cVersionCode
GO
-- A form's header in a version for an organ ('' for a form made once for every organ): who made it,
-- when (yyyy-mm-dd), and the header's third value, which nothing keeps here ('').
CREATE PROCEDURE BG_MK_GetFormHeadInfo
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
IF ISNULL((SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode), 0) = 0
    SET @organCode = N''
SELECT cOrganizer, ISNULL(CONVERT(varchar(10), dMakingDate, 120), '') AS dMakingDate, N'' AS cHeadValue
FROM BG_FormData
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, N'') = @organCode
GO
-- The budget rows in numbers of one cell of a form (item and target), in every version, of the
-- organ given as first caliber ('' any organ).
CREATE PROCEDURE BG_MK_GetSingleRowData
    @formCode nvarchar(10),
    @targetCode nchar(8),
    @itemCode nvarchar(20),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
SELECT * FROM BG_FormBGDatas
WHERE cFormCode = @formCode AND cItemCode = @itemCode AND cTargetCode = @targetCode
    AND (ISNULL(@organCode, N'') = N'' OR cCaliberCode1 = @organCode)
GO
-- The same in text.
CREATE PROCEDURE BG_MK_GetSingleRowDataText
    @formCode nvarchar(10),
    @targetCode nchar(8),
    @itemCode nvarchar(20),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
SELECT * FROM BG_FormBGTextDatas
WHERE cFormCode = @formCode AND cItemCode = @itemCode AND cTargetCode = @targetCode
    AND (ISNULL(@organCode, N'') = N'' OR cCaliberCode1 = @organCode)
GO
-- Deletes a form's budget figures in numbers, in every version.
CREATE PROCEDURE BG_MK_DelBudgetData
    @formCode nvarchar(10)
AS
DELETE FROM BG_FormBGDatas WHERE cFormCode = @formCode
GO
-- Records that an organizer made (saved) a form in a version for an organ ('' for a form made once
-- for every organ): the form is made again (state 1, submitter, auditor and opinion cleared).
CREATE PROCEDURE BG_MK_Making
    @versionCode nvarchar(6),
    @organizer nvarchar(20),
    @formCode nvarchar(10),
    @organCode nvarchar(20),
    @formType int
AS
DECLARE @same bit
DECLARE @source smallint
SELECT @same = bMakingDutyOrganSame, @source = iSource FROM BG_Form WHERE cFormCode = @formCode
IF ISNULL(@same, 0) = 0
    SET @organCode = N''
UPDATE BG_FormData SET cOrganizer = @organizer, cSubmit = NULL, cAuditor = NULL, cAuditOpinion = NULL,
    iSource = @source, iState = 1, dMakingDate = GETDATE()
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, N'') = @organCode
IF @@ROWCOUNT = 0
    INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, iSource, iState, iFormType, dMakingDate)
    VALUES (@formCode, @versionCode, @organCode, @organizer, @source, 1, @formType, GETDATE())
GO
-- The states of a version's forms of a type that the group sent down (iSource 0), to be sent up
-- for audit.
CREATE PROCEDURE BG_MK_BudgetAuditingUp
    @versionCode nvarchar(6),
    @type smallint
AS
SET NOCOUNT ON
SELECT d.cFormCode, f.cFormName, d.cVersionCode, d.cOrganCode, d.cOrganizer, d.cSubmit, d.cAuditor,
    d.cAuditOpinion, f.iSource, d.iState, d.iFormType
FROM BG_FormData d INNER JOIN BG_Form f ON f.cFormCode = d.cFormCode
WHERE d.cVersionCode = @versionCode AND f.iSource = 0 AND f.iFormType = @type
ORDER BY d.cFormCode, d.cOrganCode
GO
-- Keeps one state row the group sent (BG_GroupFormData), with the form's source and type.
CREATE PROCEDURE BG_MK_BudgetAuditingImport
    @formCode nvarchar(10),
    @versionCode nvarchar(6),
    @organCode nvarchar(18),
    @organizer nvarchar(20),
    @submit nvarchar(20),
    @auditor nvarchar(20),
    @auditOpinion nvarchar(1000),
    @state smallint
AS
INSERT INTO BG_GroupFormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iSource, iState, iFormType)
VALUES (@formCode, @versionCode, @organCode, @organizer, @submit, @auditor, @auditOpinion,
    (SELECT iSource FROM BG_Form WHERE cFormCode = @formCode), @state,
    ISNULL((SELECT iFormType FROM BG_Form WHERE cFormCode = @formCode), 0))
GO
-- Adds one budget row to those a group sum is made from.
CREATE PROCEDURE BG_MK_SaveGroupBudgetData
    @itemCode nvarchar(20),
    @targetCode nchar(8),
    @caliberKey1 nvarchar(20),
    @caliberCode1 nvarchar(90),
    @caliberKey2 nvarchar(20),
    @caliberCode2 nvarchar(90),
    @caliberKey3 nvarchar(20),
    @caliberCode3 nvarchar(90),
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @periodType smallint,
    @rowID int,
    @dynamic bit,
    @period1 decimal(21, 8),
    @period2 decimal(21, 8),
    @period3 decimal(21, 8),
    @period4 decimal(21, 8),
    @period5 decimal(21, 8),
    @period6 decimal(21, 8),
    @period7 decimal(21, 8),
    @period8 decimal(21, 8),
    @period9 decimal(21, 8),
    @period10 decimal(21, 8),
    @period11 decimal(21, 8),
    @period12 decimal(21, 8)
AS
INSERT INTO BG_GroupFormDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2,
    cCaliberKey3, cCaliberCode3, cVersionCode, cFormCode, iPeriodType, iRowID, bDynamic,
    fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
VALUES (@itemCode, @targetCode, @caliberKey1, @caliberCode1, @caliberKey2, @caliberCode2,
    @caliberKey3, @caliberCode3, @versionCode, @formCode, ISNULL(@periodType, 0), @rowID, ISNULL(@dynamic, 0),
    @period1, @period2, @period3, @period4, @period5, @period6, @period7, @period8, @period9, @period10, @period11, @period12)
GO
-- The group sum of the rows saved for it: one row per form, item, target, period type, calibers
-- and version, its periods added up.
CREATE PROCEDURE BG_MK_GroupBudgetUp
AS
SET NOCOUNT ON
SELECT MAX(CAST(cGFDId AS nvarchar(36))) AS cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType,
    cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode,
    MAX(iRowID) AS iRowID, CAST(MAX(CAST(bDynamic AS int)) AS bit) AS bDynamic,
    SUM(fPeriod1) AS fPeriod1,
    SUM(fPeriod2) AS fPeriod2,
    SUM(fPeriod3) AS fPeriod3,
    SUM(fPeriod4) AS fPeriod4,
    SUM(fPeriod5) AS fPeriod5,
    SUM(fPeriod6) AS fPeriod6,
    SUM(fPeriod7) AS fPeriod7,
    SUM(fPeriod8) AS fPeriod8,
    SUM(fPeriod9) AS fPeriod9,
    SUM(fPeriod10) AS fPeriod10,
    SUM(fPeriod11) AS fPeriod11,
    SUM(fPeriod12) AS fPeriod12
FROM BG_GroupFormDatas
GROUP BY cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2,
    cCaliberKey3, cCaliberCode3, cVersionCode
GO
-- The actual figures in numbers to be sent up to the group: the figures of every first caliber
-- (entity unit) added up by item, target and the other two calibers, the first caliber left for
-- the caller to fill, shaped as BG_FormBGDatas (no version).
CREATE PROCEDURE BG_MK_GroupExecData
AS
SET NOCOUNT ON
SELECT MAX(CAST(cFFDId AS nvarchar(36))) AS cFBDId, MAX(cFormCode) AS cFormCode, cItemCode, cTargetCode,
    CAST(0 AS smallint) AS iPeriodType, CAST(NULL AS nvarchar(20)) AS cCaliberKey1, CAST(NULL AS nvarchar(90)) AS cCaliberCode1,
    cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, N'' AS cVersionCode, CAST(NULL AS int) AS iRowID,
    CAST(0 AS bit) AS bDynamic,
    SUM(fPeriod1) AS fPeriod1,
    SUM(fPeriod2) AS fPeriod2,
    SUM(fPeriod3) AS fPeriod3,
    SUM(fPeriod4) AS fPeriod4,
    SUM(fPeriod5) AS fPeriod5,
    SUM(fPeriod6) AS fPeriod6,
    SUM(fPeriod7) AS fPeriod7,
    SUM(fPeriod8) AS fPeriod8,
    SUM(fPeriod9) AS fPeriod9,
    SUM(fPeriod10) AS fPeriod10,
    SUM(fPeriod11) AS fPeriod11,
    SUM(fPeriod12) AS fPeriod12
FROM BG_FormFactDatas
GROUP BY cItemCode, cTargetCode, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3
GO
