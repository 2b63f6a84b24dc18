-- Free budget forms, their items (projects) and base formulas, in the account database: the
-- lines of the free forms (BG_Forms for the forms that take budget data, BG_QueryForms for the query
-- forms, BG_GroupForms for the group's forms), the base formulas (BG_Formula) with the default
-- calculation of the balance targets, and the procedures of the form, line, item and file
-- adapters. The forms' heads are BG_Form and BG_GroupForm (2_account.sql, 2_account_cell.sql), the
-- items BG_Item, the relations BG_ItemRelation (2_account_item.sql). Made in model, as 2_account.sql.
-- A target code is its group's three characters and a fourth: 111x opening balance, 112x
-- occurrence, 113x accumulated occurrence, 114x closing balance.
USE model
GO
-- A line of a free form that takes budget data: its direction and position, item, period, target,
-- column and three calibers (cells with no item have none).
CREATE TABLE BG_Forms (
    cFId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cItemGroup nvarchar(20) NULL,
    iDirection smallint NOT NULL DEFAULT (0),
    iPosition int NOT NULL DEFAULT (0),
    cItemCode nvarchar(20) NULL,
    iPeriod smallint NULL,
    cTargetCode nvarchar(8) NULL,
    cColumnCode nvarchar(4) NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(20) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(20) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(20) NULL
)
GO
-- A line of a free query form, shaped as BG_Forms.
CREATE TABLE BG_QueryForms (
    cFId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cItemGroup nvarchar(20) NULL,
    iDirection smallint NOT NULL DEFAULT (0),
    iPosition int NOT NULL DEFAULT (0),
    cItemCode nvarchar(20) NULL,
    iPeriod smallint NULL,
    cTargetCode nvarchar(8) NULL,
    cColumnCode nvarchar(4) NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(20) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(20) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(20) NULL
)
GO
-- A line of a group's free form, shaped as BG_Forms.
CREATE TABLE BG_GroupForms (
    cFId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cItemGroup nvarchar(20) NULL,
    iDirection smallint NOT NULL DEFAULT (0),
    iPosition int NOT NULL DEFAULT (0),
    cItemCode nvarchar(20) NULL,
    iPeriod smallint NULL,
    cTargetCode nvarchar(8) NULL,
    cColumnCode nvarchar(4) NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(20) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(20) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(20) NULL
)
GO
-- A base formula of an item's target for its caliber codes; bTypeFlag marks the formulas that relate
-- items (BG_ItemRelation). Rows are copied by position, so the table keeps these columns only.
CREATE TABLE BG_Formula (
    cFormulaId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cItemCode nvarchar(20) NOT NULL,
    cTargetCode nvarchar(8) NOT NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(50) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(50) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(50) NULL,
    cExpression nvarchar(4000) NULL,
    cClassID nvarchar(60) NULL,
    bTypeFlag bit NOT NULL DEFAULT (0)
)
GO
-- Free form heads: one form by its code, or the forms of a genre (all when ''), type (all when -1),
-- department forms only when @bDepartment is 1, and state (all when 0).
CREATE PROCEDURE BG_FormSelectCommand
    @cFormCode varchar(10),
    @cGenreCode varchar(12),
    @iFormType smallint,
    @bDepartment bit,
    @iState smallint
AS
SELECT cFormCode, cFormName, cGenreCode, cPeriod, iFormType, cDesign, cAudit, cUnit, bDepartment, iSource,
    iState, cStyle, iConsultYear, tBuildTime
FROM BG_Form
WHERE (ISNULL(@cFormCode, '') <> '' AND cFormCode = @cFormCode)
    OR (ISNULL(@cFormCode, '') = '' AND (ISNULL(@cGenreCode, '') = '' OR cGenreCode = @cGenreCode)
        AND (@iFormType = -1 OR iFormType = @iFormType) AND (@bDepartment = 0 OR bDepartment = 1)
        AND (@iState = 0 OR iState = @iState))
ORDER BY cFormCode
GO
-- A new free form head.
CREATE PROCEDURE BG_FormInsertCommand
    @cFormCode varchar(10),
    @cFormName varchar(120),
    @cGenreCode varchar(12),
    @cPeriod varchar(10),
    @iFormType smallint,
    @cDesign varchar(20),
    @cAudit varchar(20),
    @cUnit varchar(10),
    @bDepartment bit,
    @iSource smallint,
    @iState smallint,
    @cStyle ntext,
    @iConsultYear int
AS
INSERT INTO BG_Form (cFormCode, cFormName, cGenreCode, cPeriod, iFormType, cDesign, cAudit, cUnit, bDepartment, iSource, iState, cStyle, iConsultYear)
VALUES (@cFormCode, @cFormName, @cGenreCode, @cPeriod, ISNULL(@iFormType, 0), @cDesign, @cAudit, @cUnit,
    ISNULL(@bDepartment, 0), ISNULL(@iSource, 1), ISNULL(@iState, 1), @cStyle, ISNULL(@iConsultYear, 0))
GO
-- A free form head changed, by its code.
CREATE PROCEDURE BG_FormUpdateCommand
    @cFormCode varchar(10),
    @cFormName varchar(120),
    @cGenreCode varchar(12),
    @cPeriod varchar(10),
    @iFormType smallint,
    @cDesign varchar(20),
    @cAudit varchar(20),
    @cUnit varchar(10),
    @bDepartment bit,
    @iSource smallint,
    @iState smallint,
    @cStyle ntext,
    @iConsultYear int
AS
UPDATE BG_Form SET cFormName = @cFormName, cGenreCode = @cGenreCode, cPeriod = @cPeriod, iFormType = ISNULL(@iFormType, 0),
    cDesign = @cDesign, cAudit = @cAudit, cUnit = @cUnit, bDepartment = ISNULL(@bDepartment, 0), iSource = ISNULL(@iSource, 1),
    iState = ISNULL(@iState, 1), cStyle = @cStyle, iConsultYear = ISNULL(@iConsultYear, 0)
WHERE cFormCode = @cFormCode
GO
-- Deletes a free form with its lines.
CREATE PROCEDURE BG_FormDeleteCommand
    @Original_cFormCode varchar(10)
AS
DELETE FROM BG_Forms WHERE cFormCode = @Original_cFormCode
DELETE FROM BG_QueryForms WHERE cFormCode = @Original_cFormCode
DELETE FROM BG_Form WHERE cFormCode = @Original_cFormCode
GO
-- The model files of the forms (kept in BG_Form.dFile).
CREATE PROCEDURE BG_FormFileSelectCommand
AS
SELECT cFormCode, dFile FROM BG_Form ORDER BY cFormCode
GO
CREATE PROCEDURE BG_FormFileInsertCommand
    @cFormCode varchar(10),
    @dFile image
AS
UPDATE BG_Form SET dFile = @dFile WHERE cFormCode = @cFormCode
GO
CREATE PROCEDURE BG_FormFileUpdateCommand
    @cFormCode varchar(10),
    @dFile image,
    @Original_cFormCode varchar(10)
AS
UPDATE BG_Form SET dFile = @dFile WHERE cFormCode = @Original_cFormCode
GO
CREATE PROCEDURE BG_FormFileDeleteCommand
    @Original_cFormCode varchar(10)
AS
UPDATE BG_Form SET dFile = NULL WHERE cFormCode = @Original_cFormCode
GO
-- All the lines of BG_Forms, form by form in their order.
CREATE PROCEDURE BG_FormsSelectCommand
AS
SELECT * FROM BG_Forms ORDER BY cFormCode, iDirection, iPosition
GO
-- A new line (its id is new).
CREATE PROCEDURE BG_FormsInsertCommand
    @cFormCode varchar(10),
    @cItemGroup varchar(20) = NULL,
    @iDirection smallint,
    @iPosition int,
    @cItemCode varchar(20),
    @iPeriod smallint,
    @cTargetCode varchar(4),
    @cColumnCode varchar(4),
    @cCaliberKey1 varchar(20),
    @cCaliberCode1 varchar(20),
    @cCaliberKey2 varchar(20),
    @cCaliberCode2 varchar(20),
    @cCaliberKey3 varchar(20),
    @cCaliberCode3 varchar(20)
AS
INSERT INTO BG_Forms (cFormCode, cItemGroup, iDirection, iPosition, cItemCode, iPeriod, cTargetCode, cColumnCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3)
VALUES (@cFormCode, @cItemGroup, ISNULL(@iDirection, 0), ISNULL(@iPosition, 0), @cItemCode, @iPeriod, @cTargetCode, @cColumnCode, @cCaliberKey1, @cCaliberCode1, @cCaliberKey2, @cCaliberCode2, @cCaliberKey3, @cCaliberCode3)
GO
-- A line changed, found by its id.
CREATE PROCEDURE BG_FormsUpdateCommand
    @cFormCode varchar(10),
    @iDirection smallint,
    @iPosition int,
    @cItemCode varchar(20),
    @iPeriod smallint,
    @cTargetCode varchar(4),
    @cColumnCode varchar(4),
    @cCaliberKey1 varchar(20),
    @cCaliberCode1 varchar(20),
    @cCaliberKey2 varchar(20),
    @cCaliberCode2 varchar(20),
    @cCaliberKey3 varchar(20),
    @cCaliberCode3 varchar(20),
    @Original_cFId uniqueidentifier,
    @Original_cCaliberCode1 varchar(20) = NULL,
    @Original_cCaliberCode2 varchar(20) = NULL,
    @Original_cCaliberCode3 varchar(20) = NULL,
    @Original_cCaliberKey1 varchar(10) = NULL,
    @Original_cCaliberKey2 varchar(10) = NULL,
    @Original_cCaliberKey3 varchar(10) = NULL,
    @Original_cColumnCode varchar(4) = NULL,
    @Original_cFormCode varchar(10) = NULL,
    @Original_cItemCode varchar(20) = NULL,
    @Original_cTargetCode varchar(4) = NULL,
    @Original_iDirection smallint = NULL,
    @Original_iPeriod smallint = NULL,
    @Original_iPosition int = NULL
AS
UPDATE BG_Forms SET cFormCode = @cFormCode, iDirection = ISNULL(@iDirection, 0), iPosition = ISNULL(@iPosition, 0), cItemCode = @cItemCode, iPeriod = @iPeriod,
    cTargetCode = @cTargetCode, cColumnCode = @cColumnCode, cCaliberKey1 = @cCaliberKey1, cCaliberCode1 = @cCaliberCode1,
    cCaliberKey2 = @cCaliberKey2, cCaliberCode2 = @cCaliberCode2, cCaliberKey3 = @cCaliberKey3, cCaliberCode3 = @cCaliberCode3
WHERE cFId = @Original_cFId
GO
-- Deletes the lines of a form.
CREATE PROCEDURE BG_FormsDeleteCommand
    @Original_cFormCode varchar(10)
AS
DELETE FROM BG_Forms WHERE cFormCode = @Original_cFormCode
GO
-- All the lines of BG_QueryForms, form by form in their order.
CREATE PROCEDURE BG_QueryFormsSelectCommand
AS
SELECT * FROM BG_QueryForms ORDER BY cFormCode, iDirection, iPosition
GO
-- A new line (its id is new).
CREATE PROCEDURE BG_QueryFormsInsertCommand
    @cFormCode varchar(10),
    @cItemGroup varchar(20) = NULL,
    @iDirection smallint,
    @iPosition int,
    @cItemCode varchar(20),
    @iPeriod smallint,
    @cTargetCode varchar(4),
    @cColumnCode varchar(4),
    @cCaliberKey1 varchar(20),
    @cCaliberCode1 varchar(20),
    @cCaliberKey2 varchar(20),
    @cCaliberCode2 varchar(20),
    @cCaliberKey3 varchar(20),
    @cCaliberCode3 varchar(20)
AS
INSERT INTO BG_QueryForms (cFormCode, cItemGroup, iDirection, iPosition, cItemCode, iPeriod, cTargetCode, cColumnCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3)
VALUES (@cFormCode, @cItemGroup, ISNULL(@iDirection, 0), ISNULL(@iPosition, 0), @cItemCode, @iPeriod, @cTargetCode, @cColumnCode, @cCaliberKey1, @cCaliberCode1, @cCaliberKey2, @cCaliberCode2, @cCaliberKey3, @cCaliberCode3)
GO
-- A line changed, found by its id.
CREATE PROCEDURE BG_QueryFormsUpdateCommand
    @cFormCode varchar(10),
    @iDirection smallint,
    @iPosition int,
    @cItemCode varchar(20),
    @iPeriod smallint,
    @cTargetCode varchar(4),
    @cColumnCode varchar(4),
    @cCaliberKey1 varchar(20),
    @cCaliberCode1 varchar(20),
    @cCaliberKey2 varchar(20),
    @cCaliberCode2 varchar(20),
    @cCaliberKey3 varchar(20),
    @cCaliberCode3 varchar(20),
    @Original_cFId uniqueidentifier,
    @Original_cCaliberCode1 varchar(20) = NULL,
    @Original_cCaliberCode2 varchar(20) = NULL,
    @Original_cCaliberCode3 varchar(20) = NULL,
    @Original_cCaliberKey1 varchar(10) = NULL,
    @Original_cCaliberKey2 varchar(10) = NULL,
    @Original_cCaliberKey3 varchar(10) = NULL,
    @Original_cColumnCode varchar(4) = NULL,
    @Original_cFormCode varchar(10) = NULL,
    @Original_cItemCode varchar(20) = NULL,
    @Original_cTargetCode varchar(4) = NULL,
    @Original_iDirection smallint = NULL,
    @Original_iPeriod smallint = NULL,
    @Original_iPosition int = NULL
AS
UPDATE BG_QueryForms SET cFormCode = @cFormCode, iDirection = ISNULL(@iDirection, 0), iPosition = ISNULL(@iPosition, 0), cItemCode = @cItemCode, iPeriod = @iPeriod,
    cTargetCode = @cTargetCode, cColumnCode = @cColumnCode, cCaliberKey1 = @cCaliberKey1, cCaliberCode1 = @cCaliberCode1,
    cCaliberKey2 = @cCaliberKey2, cCaliberCode2 = @cCaliberCode2, cCaliberKey3 = @cCaliberKey3, cCaliberCode3 = @cCaliberCode3
WHERE cFId = @Original_cFId
GO
-- Deletes the lines of a form.
CREATE PROCEDURE BG_QueryFormsDeleteCommand
    @Original_cFormCode varchar(10)
AS
DELETE FROM BG_QueryForms WHERE cFormCode = @Original_cFormCode
GO
-- A group's free form head, by its code.
CREATE PROCEDURE BG_GroupFormSelectCommand
    @cFormCode varchar(10)
AS
SELECT cFormCode, cFormName, cGenreCode, cPeriod, iFormType, cDesign, cAudit, cUnit, bDepartment, iSource,
    iState, cStyle, iConsultYear, tBuildTime
FROM BG_GroupForm WHERE cFormCode = @cFormCode
GO
-- A group's free form head received, with its model file when one comes.
CREATE PROCEDURE BG_GroupFormInsertCommand
    @cFormCode varchar(10),
    @cFormName varchar(120),
    @cGenreCode varchar(12),
    @cPeriod varchar(10),
    @iFormType smallint,
    @cDesign varchar(20),
    @cAudit varchar(20),
    @cUnit varchar(10),
    @bDepartment bit,
    @iSource smallint,
    @iState smallint,
    @cStyle ntext,
    @iConsultYear int,
    @dFile image = NULL
AS
INSERT INTO BG_GroupForm (cFormCode, cFormName, cGenreCode, cPeriod, iFormType, cDesign, cAudit, cUnit, bDepartment, iSource, iState, cStyle, iConsultYear, dFile)
VALUES (@cFormCode, @cFormName, @cGenreCode, @cPeriod, ISNULL(@iFormType, 0), @cDesign, @cAudit, @cUnit,
    ISNULL(@bDepartment, 0), ISNULL(@iSource, 1), ISNULL(@iState, 1), @cStyle, ISNULL(@iConsultYear, 0), @dFile)
GO
CREATE PROCEDURE BG_GroupFormUpdateCommand
    @cFormCode varchar(10),
    @cFormName varchar(120),
    @cGenreCode varchar(12),
    @cPeriod varchar(10),
    @iFormType smallint,
    @cDesign varchar(20),
    @cAudit varchar(20),
    @cUnit varchar(10),
    @bDepartment bit,
    @iSource smallint,
    @iState smallint,
    @cStyle ntext,
    @iConsultYear int
AS
UPDATE BG_GroupForm SET cFormName = @cFormName, cGenreCode = @cGenreCode, cPeriod = @cPeriod, iFormType = ISNULL(@iFormType, 0),
    cDesign = @cDesign, cAudit = @cAudit, cUnit = @cUnit, bDepartment = ISNULL(@bDepartment, 0), iSource = ISNULL(@iSource, 1),
    iState = ISNULL(@iState, 1), cStyle = @cStyle, iConsultYear = ISNULL(@iConsultYear, 0)
WHERE cFormCode = @cFormCode
GO
-- Deletes a group's free form with its lines.
CREATE PROCEDURE BG_GroupFormDeleteCommand
    @Original_cFormCode varchar(10)
AS
DELETE FROM BG_GroupForms WHERE cFormCode = @Original_cFormCode
DELETE FROM BG_GroupForm WHERE cFormCode = @Original_cFormCode
GO
-- All the lines of BG_GroupForms, form by form in their order.
CREATE PROCEDURE BG_GroupFormsSelectCommand
AS
SELECT * FROM BG_GroupForms ORDER BY cFormCode, iDirection, iPosition
GO
-- A new line (its id is new).
CREATE PROCEDURE BG_GroupFormsInsertCommand
    @cFormCode varchar(10),
    @cItemGroup varchar(20) = NULL,
    @iDirection smallint,
    @iPosition int,
    @cItemCode varchar(20),
    @iPeriod smallint,
    @cTargetCode varchar(4),
    @cColumnCode varchar(4),
    @cCaliberKey1 varchar(20),
    @cCaliberCode1 varchar(20),
    @cCaliberKey2 varchar(20),
    @cCaliberCode2 varchar(20),
    @cCaliberKey3 varchar(20),
    @cCaliberCode3 varchar(20)
AS
INSERT INTO BG_GroupForms (cFormCode, cItemGroup, iDirection, iPosition, cItemCode, iPeriod, cTargetCode, cColumnCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3)
VALUES (@cFormCode, @cItemGroup, ISNULL(@iDirection, 0), ISNULL(@iPosition, 0), @cItemCode, @iPeriod, @cTargetCode, @cColumnCode, @cCaliberKey1, @cCaliberCode1, @cCaliberKey2, @cCaliberCode2, @cCaliberKey3, @cCaliberCode3)
GO
-- A group form's line is not changed in place (no line is named): its form's lines are deleted and
-- inserted again.
CREATE PROCEDURE BG_GroupFormsUpdateCommand
AS
RAISERROR (N'BG_GroupForms: a line is not updated in place; delete the form''s lines and insert them again', 16, 1)
RETURN 1
GO
-- Deletes the lines of a form.
CREATE PROCEDURE BG_GroupFormsDeleteCommand
    @Original_cFormCode varchar(10)
AS
DELETE FROM BG_GroupForms WHERE cFormCode = @Original_cFormCode
GO
-- The lines of one free form (its layout), in order.
CREATE PROCEDURE BG_FormStyleSelectCommand
    @cFormCode varchar(10)
AS
SELECT * FROM BG_Forms WHERE cFormCode = @cFormCode ORDER BY iDirection, iPosition
GO
-- The lines that name an item, with their form's name and period.
CREATE PROCEDURE BG_FormStyleSelectByItemCommand
    @cItemCode varchar(20)
AS
SELECT l.*, f.cFormName, f.cPeriod
FROM BG_Forms l INNER JOIN BG_Form f ON f.cFormCode = l.cFormCode
WHERE l.cItemCode = @cItemCode
ORDER BY l.cFormCode, l.iDirection, l.iPosition
GO
-- Items (projects): one by its code (all when ''), of a type (all when 0), last-level ones only when
-- @bEnd is 1.
CREATE PROCEDURE BG_ProjectSelectCommand
    @cItemCode nvarchar(20),
    @iItemType int,
    @bEnd bit
AS
SELECT cItemCode, cItemName, iItemType, bDepartment, bEnd, iGrade, bQuantity, bForeignCurrency, cForeignCurrency, cCaliberKey1, cCaliberKey2, cCaliberKey3, iSource
FROM BG_Item
WHERE (ISNULL(@cItemCode, N'') = N'' OR cItemCode = @cItemCode)
    AND (ISNULL(@iItemType, 0) = 0 OR iItemType = @iItemType)
    AND (ISNULL(@bEnd, 0) = 0 OR bEnd = 1)
ORDER BY cItemCode
GO
-- A new item (project).
CREATE PROCEDURE BG_ProjectInsertCommand
    @cItemCode nvarchar(20),
    @cItemName nvarchar(120),
    @iItemType int,
    @bDepartment bit,
    @bEnd bit,
    @bQuantity bit,
    @bForeignCurrency bit,
    @cForeignCurrency nvarchar(10),
    @cCaliberKey1 nvarchar(20),
    @cCaliberKey2 nvarchar(20),
    @cCaliberKey3 nvarchar(20),
    @iSource int
AS
INSERT INTO BG_Item (cItemCode, cItemName, iItemType, bDepartment, bEnd, bQuantity, bForeignCurrency, cForeignCurrency,
    cCaliberKey1, cCaliberKey2, cCaliberKey3, iSource)
VALUES (@cItemCode, @cItemName, ISNULL(@iItemType, 0), ISNULL(@bDepartment, 0), ISNULL(@bEnd, 1), ISNULL(@bQuantity, 0),
    ISNULL(@bForeignCurrency, 0), @cForeignCurrency, @cCaliberKey1, @cCaliberKey2, @cCaliberKey3, ISNULL(@iSource, 1))
GO
-- An item (project) changed, by its code.
CREATE PROCEDURE BG_ProjectUpdateCommand
    @cItemCode nvarchar(20),
    @cItemName nvarchar(120),
    @iItemType int,
    @bDepartment bit,
    @bEnd bit,
    @bQuantity bit,
    @bForeignCurrency bit,
    @cForeignCurrency nvarchar(10),
    @cCaliberKey1 nvarchar(20),
    @cCaliberKey2 nvarchar(20),
    @cCaliberKey3 nvarchar(20),
    @iSource int
AS
UPDATE BG_Item SET cItemName = @cItemName, iItemType = ISNULL(@iItemType, 0), bDepartment = ISNULL(@bDepartment, 0),
    bEnd = ISNULL(@bEnd, 1), bQuantity = ISNULL(@bQuantity, 0), bForeignCurrency = ISNULL(@bForeignCurrency, 0),
    cForeignCurrency = @cForeignCurrency, cCaliberKey1 = @cCaliberKey1, cCaliberKey2 = @cCaliberKey2,
    cCaliberKey3 = @cCaliberKey3, iSource = ISNULL(@iSource, 1)
WHERE cItemCode = @cItemCode
GO
-- Deletes an item (project); a row still pointing at it refuses the delete with its foreign key's error.
CREATE PROCEDURE BG_ProjectDeleteCommand
    @Original_cItemCode nvarchar(20)
AS
DELETE FROM BG_Item WHERE cItemCode = @Original_cItemCode
GO
-- Budget figures left without their item once formulas or items changed.
CREATE PROCEDURE BG_ClearWasteBudgetData
AS
DELETE FROM BG_FormBGDatas WHERE NOT EXISTS (SELECT * FROM BG_Item WHERE BG_Item.cItemCode = BG_FormBGDatas.cItemCode)
GO
-- One row of figures into the caller's #BudgetData (made by SELECT INTO from BG_FormBGDatas, so with
-- no defaults: the id, period type and dynamic flag are given here).
CREATE PROCEDURE BG_Expr_InsertTmpBudgetData
    @itemCode varchar(20),
    @targetCode char(4),
    @caliberKey1 varchar(20),
    @caliberCode1 varchar(50),
    @caliberKey2 varchar(20),
    @caliberCode2 varchar(50),
    @caliberKey3 varchar(20),
    @caliberCode3 varchar(50),
    @versionCode varchar(6),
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
INSERT INTO #BudgetData (cFBDId, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, bDynamic,
    fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
VALUES (NEWID(), @itemCode, @targetCode, 0, @caliberKey1, @caliberCode1, @caliberKey2, @caliberCode2, @caliberKey3, @caliberCode3,
    @versionCode, 0, @period1, @period2, @period3, @period4, @period5, @period6, @period7, @period8, @period9, @period10, @period11, @period12)
GO
-- The default calculation of an item's balance targets ending in @sTarget4 (1, 2 or 3) from the rows
-- the caller put into #BudgetData for a version (and a first caliber code when all share one): per
-- caliber combination and period, occurrence = closing - opening when not given, opening = closing -
-- occurrence when not given, closing = opening + occurrence when not given (a missing figure counts
-- 0), accumulated occurrence = the occurrences up to the period. Returns the four targets' rows and
-- the other targets' rows as they came, each after its target group, in BG_FormBGDatas's columns.
CREATE PROCEDURE BG_Expr_CalcDefault
    @sItemCode varchar(20),
    @sVersionCode varchar(6),
    @sCaliberCode1 varchar(50),
    @sTarget4 char(1)
AS
SELECT * INTO #Rows FROM #BudgetData
WHERE cItemCode = @sItemCode AND cVersionCode = @sVersionCode AND RIGHT(RTRIM(cTargetCode), 1) = @sTarget4
    AND (ISNULL(@sCaliberCode1, '') = '' OR cCaliberCode1 = @sCaliberCode1)
SELECT cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode,
    MAX(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN 1 ELSE 0 END) AS hQC,
    MAX(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN 1 ELSE 0 END) AS hFS,
    MAX(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN 1 ELSE 0 END) AS hQM,
    SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod1 END) AS qc1, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod2 END) AS qc2, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod3 END) AS qc3, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod4 END) AS qc4, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod5 END) AS qc5, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod6 END) AS qc6, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod7 END) AS qc7, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod8 END) AS qc8, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod9 END) AS qc9, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod10 END) AS qc10, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod11 END) AS qc11, SUM(CASE WHEN LEFT(cTargetCode, 3) = '111' THEN fPeriod12 END) AS qc12,
    SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod1 END) AS fs1, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod2 END) AS fs2, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod3 END) AS fs3, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod4 END) AS fs4, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod5 END) AS fs5, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod6 END) AS fs6, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod7 END) AS fs7, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod8 END) AS fs8, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod9 END) AS fs9, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod10 END) AS fs10, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod11 END) AS fs11, SUM(CASE WHEN LEFT(cTargetCode, 3) = '112' THEN fPeriod12 END) AS fs12,
    SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod1 END) AS qm1, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod2 END) AS qm2, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod3 END) AS qm3, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod4 END) AS qm4, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod5 END) AS qm5, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod6 END) AS qm6, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod7 END) AS qm7, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod8 END) AS qm8, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod9 END) AS qm9, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod10 END) AS qm10, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod11 END) AS qm11, SUM(CASE WHEN LEFT(cTargetCode, 3) = '114' THEN fPeriod12 END) AS qm12
INTO #Calc
FROM #Rows WHERE LEFT(cTargetCode, 3) IN ('111', '112', '113', '114')
GROUP BY cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode
UPDATE #Calc SET
    fs1 = CASE WHEN hFS = 1 THEN ISNULL(fs1, 0) WHEN hQM = 1 THEN ISNULL(qm1, 0) - ISNULL(qc1, 0) ELSE 0 END,
    fs2 = CASE WHEN hFS = 1 THEN ISNULL(fs2, 0) WHEN hQM = 1 THEN ISNULL(qm2, 0) - ISNULL(qc2, 0) ELSE 0 END,
    fs3 = CASE WHEN hFS = 1 THEN ISNULL(fs3, 0) WHEN hQM = 1 THEN ISNULL(qm3, 0) - ISNULL(qc3, 0) ELSE 0 END,
    fs4 = CASE WHEN hFS = 1 THEN ISNULL(fs4, 0) WHEN hQM = 1 THEN ISNULL(qm4, 0) - ISNULL(qc4, 0) ELSE 0 END,
    fs5 = CASE WHEN hFS = 1 THEN ISNULL(fs5, 0) WHEN hQM = 1 THEN ISNULL(qm5, 0) - ISNULL(qc5, 0) ELSE 0 END,
    fs6 = CASE WHEN hFS = 1 THEN ISNULL(fs6, 0) WHEN hQM = 1 THEN ISNULL(qm6, 0) - ISNULL(qc6, 0) ELSE 0 END,
    fs7 = CASE WHEN hFS = 1 THEN ISNULL(fs7, 0) WHEN hQM = 1 THEN ISNULL(qm7, 0) - ISNULL(qc7, 0) ELSE 0 END,
    fs8 = CASE WHEN hFS = 1 THEN ISNULL(fs8, 0) WHEN hQM = 1 THEN ISNULL(qm8, 0) - ISNULL(qc8, 0) ELSE 0 END,
    fs9 = CASE WHEN hFS = 1 THEN ISNULL(fs9, 0) WHEN hQM = 1 THEN ISNULL(qm9, 0) - ISNULL(qc9, 0) ELSE 0 END,
    fs10 = CASE WHEN hFS = 1 THEN ISNULL(fs10, 0) WHEN hQM = 1 THEN ISNULL(qm10, 0) - ISNULL(qc10, 0) ELSE 0 END,
    fs11 = CASE WHEN hFS = 1 THEN ISNULL(fs11, 0) WHEN hQM = 1 THEN ISNULL(qm11, 0) - ISNULL(qc11, 0) ELSE 0 END,
    fs12 = CASE WHEN hFS = 1 THEN ISNULL(fs12, 0) WHEN hQM = 1 THEN ISNULL(qm12, 0) - ISNULL(qc12, 0) ELSE 0 END
UPDATE #Calc SET
    qc1 = CASE WHEN hQC = 1 THEN ISNULL(qc1, 0) WHEN hQM = 1 THEN ISNULL(qm1, 0) - fs1 ELSE 0 END,
    qc2 = CASE WHEN hQC = 1 THEN ISNULL(qc2, 0) WHEN hQM = 1 THEN ISNULL(qm2, 0) - fs2 ELSE 0 END,
    qc3 = CASE WHEN hQC = 1 THEN ISNULL(qc3, 0) WHEN hQM = 1 THEN ISNULL(qm3, 0) - fs3 ELSE 0 END,
    qc4 = CASE WHEN hQC = 1 THEN ISNULL(qc4, 0) WHEN hQM = 1 THEN ISNULL(qm4, 0) - fs4 ELSE 0 END,
    qc5 = CASE WHEN hQC = 1 THEN ISNULL(qc5, 0) WHEN hQM = 1 THEN ISNULL(qm5, 0) - fs5 ELSE 0 END,
    qc6 = CASE WHEN hQC = 1 THEN ISNULL(qc6, 0) WHEN hQM = 1 THEN ISNULL(qm6, 0) - fs6 ELSE 0 END,
    qc7 = CASE WHEN hQC = 1 THEN ISNULL(qc7, 0) WHEN hQM = 1 THEN ISNULL(qm7, 0) - fs7 ELSE 0 END,
    qc8 = CASE WHEN hQC = 1 THEN ISNULL(qc8, 0) WHEN hQM = 1 THEN ISNULL(qm8, 0) - fs8 ELSE 0 END,
    qc9 = CASE WHEN hQC = 1 THEN ISNULL(qc9, 0) WHEN hQM = 1 THEN ISNULL(qm9, 0) - fs9 ELSE 0 END,
    qc10 = CASE WHEN hQC = 1 THEN ISNULL(qc10, 0) WHEN hQM = 1 THEN ISNULL(qm10, 0) - fs10 ELSE 0 END,
    qc11 = CASE WHEN hQC = 1 THEN ISNULL(qc11, 0) WHEN hQM = 1 THEN ISNULL(qm11, 0) - fs11 ELSE 0 END,
    qc12 = CASE WHEN hQC = 1 THEN ISNULL(qc12, 0) WHEN hQM = 1 THEN ISNULL(qm12, 0) - fs12 ELSE 0 END
UPDATE #Calc SET
    qm1 = CASE WHEN hQM = 1 THEN ISNULL(qm1, 0) ELSE qc1 + fs1 END,
    qm2 = CASE WHEN hQM = 1 THEN ISNULL(qm2, 0) ELSE qc2 + fs2 END,
    qm3 = CASE WHEN hQM = 1 THEN ISNULL(qm3, 0) ELSE qc3 + fs3 END,
    qm4 = CASE WHEN hQM = 1 THEN ISNULL(qm4, 0) ELSE qc4 + fs4 END,
    qm5 = CASE WHEN hQM = 1 THEN ISNULL(qm5, 0) ELSE qc5 + fs5 END,
    qm6 = CASE WHEN hQM = 1 THEN ISNULL(qm6, 0) ELSE qc6 + fs6 END,
    qm7 = CASE WHEN hQM = 1 THEN ISNULL(qm7, 0) ELSE qc7 + fs7 END,
    qm8 = CASE WHEN hQM = 1 THEN ISNULL(qm8, 0) ELSE qc8 + fs8 END,
    qm9 = CASE WHEN hQM = 1 THEN ISNULL(qm9, 0) ELSE qc9 + fs9 END,
    qm10 = CASE WHEN hQM = 1 THEN ISNULL(qm10, 0) ELSE qc10 + fs10 END,
    qm11 = CASE WHEN hQM = 1 THEN ISNULL(qm11, 0) ELSE qc11 + fs11 END,
    qm12 = CASE WHEN hQM = 1 THEN ISNULL(qm12, 0) ELSE qc12 + fs12 END
SELECT '111' AS cTargetGroup, CONVERT(nvarchar(36), NEWID()) AS cFBDId, CONVERT(nvarchar(10), NULL) AS cFormCode,
    @sItemCode AS cItemCode, '111' + @sTarget4 AS cTargetCode, CONVERT(smallint, 0) AS iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3,
    cVersionCode, CONVERT(int, NULL) AS iRowID, CONVERT(bit, 0) AS bDynamic,
    qc1 AS fPeriod1, qc2 AS fPeriod2, qc3 AS fPeriod3, qc4 AS fPeriod4, qc5 AS fPeriod5, qc6 AS fPeriod6, qc7 AS fPeriod7, qc8 AS fPeriod8, qc9 AS fPeriod9, qc10 AS fPeriod10, qc11 AS fPeriod11, qc12 AS fPeriod12
FROM #Calc
UNION ALL
SELECT '112' AS cTargetGroup, CONVERT(nvarchar(36), NEWID()) AS cFBDId, CONVERT(nvarchar(10), NULL) AS cFormCode,
    @sItemCode AS cItemCode, '112' + @sTarget4 AS cTargetCode, CONVERT(smallint, 0) AS iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3,
    cVersionCode, CONVERT(int, NULL) AS iRowID, CONVERT(bit, 0) AS bDynamic,
    fs1 AS fPeriod1, fs2 AS fPeriod2, fs3 AS fPeriod3, fs4 AS fPeriod4, fs5 AS fPeriod5, fs6 AS fPeriod6, fs7 AS fPeriod7, fs8 AS fPeriod8, fs9 AS fPeriod9, fs10 AS fPeriod10, fs11 AS fPeriod11, fs12 AS fPeriod12
FROM #Calc
UNION ALL
SELECT '113' AS cTargetGroup, CONVERT(nvarchar(36), NEWID()) AS cFBDId, CONVERT(nvarchar(10), NULL) AS cFormCode,
    @sItemCode AS cItemCode, '113' + @sTarget4 AS cTargetCode, CONVERT(smallint, 0) AS iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3,
    cVersionCode, CONVERT(int, NULL) AS iRowID, CONVERT(bit, 0) AS bDynamic,
    fs1 AS fPeriod1, fs1+fs2 AS fPeriod2, fs1+fs2+fs3 AS fPeriod3, fs1+fs2+fs3+fs4 AS fPeriod4, fs1+fs2+fs3+fs4+fs5 AS fPeriod5, fs1+fs2+fs3+fs4+fs5+fs6 AS fPeriod6, fs1+fs2+fs3+fs4+fs5+fs6+fs7 AS fPeriod7, fs1+fs2+fs3+fs4+fs5+fs6+fs7+fs8 AS fPeriod8, fs1+fs2+fs3+fs4+fs5+fs6+fs7+fs8+fs9 AS fPeriod9, fs1+fs2+fs3+fs4+fs5+fs6+fs7+fs8+fs9+fs10 AS fPeriod10, fs1+fs2+fs3+fs4+fs5+fs6+fs7+fs8+fs9+fs10+fs11 AS fPeriod11, fs1+fs2+fs3+fs4+fs5+fs6+fs7+fs8+fs9+fs10+fs11+fs12 AS fPeriod12
FROM #Calc
UNION ALL
SELECT '114' AS cTargetGroup, CONVERT(nvarchar(36), NEWID()) AS cFBDId, CONVERT(nvarchar(10), NULL) AS cFormCode,
    @sItemCode AS cItemCode, '114' + @sTarget4 AS cTargetCode, CONVERT(smallint, 0) AS iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3,
    cVersionCode, CONVERT(int, NULL) AS iRowID, CONVERT(bit, 0) AS bDynamic,
    qm1 AS fPeriod1, qm2 AS fPeriod2, qm3 AS fPeriod3, qm4 AS fPeriod4, qm5 AS fPeriod5, qm6 AS fPeriod6, qm7 AS fPeriod7, qm8 AS fPeriod8, qm9 AS fPeriod9, qm10 AS fPeriod10, qm11 AS fPeriod11, qm12 AS fPeriod12
FROM #Calc
UNION ALL
SELECT LEFT(cTargetCode, 3), CONVERT(nvarchar(36), cFBDId), cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3,
    cVersionCode, iRowID, bDynamic, fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12
FROM #Rows WHERE LEFT(cTargetCode, 3) NOT IN ('111', '112', '113', '114')
ORDER BY cTargetCode, cCaliberCode1, cCaliberCode2, cCaliberCode3
GO
