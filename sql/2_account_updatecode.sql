-- Code changes carried through the account database (UpdateCodeFactory's classes): the function that
-- escapes LIKE's wildcards, the formula tables whose text names codes, and the tables of other areas
-- that hold archive, item and organ codes and are not made elsewhere yet. Made in model, as
-- 2_account.sql.
USE model
GO
-- A text made to be matched literally by LIKE: [ % and _ each put in brackets, [ first so that the
-- brackets added for % and _ are not escaped again.
CREATE FUNCTION dbo.BPM_BM_SpecialChar(@Text nvarchar(4000))
RETURNS nvarchar(4000)
AS
BEGIN
    RETURN replace(replace(replace(@Text, N'[', N'[[]'), N'%', N'[%]'), N'_', N'[_]')
END
GO
-- Alerts: a formula (cExpr) whose result is shown to users.
CREATE TABLE BG_Alert (
    cAlertID nvarchar(36) NOT NULL PRIMARY KEY,
    iOrder int NOT NULL DEFAULT (0),
    cExpr nvarchar(4000) NULL,
    cMessage nvarchar(500) NULL,
    cAlertMode nvarchar(20) NULL,
    cUserCode nvarchar(20) NULL,
    bRealTime bit NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- Named item formulas (cFormula).
CREATE TABLE BG_ItemFormula (
    cUID nvarchar(36) NOT NULL PRIMARY KEY,
    cName nvarchar(50) NOT NULL,
    cFormula nvarchar(3000) NULL,
    iType int NOT NULL DEFAULT (0),
    cErrInfo nvarchar(200) NULL,
    tStampe timestamp NOT NULL
)
GO
-- The effects of adjustment bills, as BG_RegulateBills holds the bills' lines.
CREATE TABLE BG_RegulateEffect (
    cRBId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cBillCode nvarchar(22) NOT NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT BG_Item_BG_RegulateEffect_FK REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    iPeriodType smallint NOT NULL DEFAULT (0),
    iPeriod smallint NOT NULL DEFAULT (0),
    fOldValue money NULL,
    fNewValue money NULL,
    cOldValue nvarchar(256) NULL,
    cNewValue nvarchar(256) NULL,
    cReason nvarchar(1000) NULL,
    iCol int NULL,
    iRow int NULL,
    cFormCode nvarchar(10) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The group forms' budget figures, numbers and texts, as BG_FormBGDatas and BG_FormBGTextDatas
-- (their key cGFDId, as the group's queries read it): one row per item, target, calibers and
-- version (IX_...), of a known item and version; a version's figures go with it.
CREATE TABLE BG_GroupFormBGDatas (
    cGFDId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_GroupFormBGDatas_BG_Item REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL,
    iPeriodType smallint NOT NULL DEFAULT (0),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    cVersionCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_GroupFormBGDatas_BG_Version REFERENCES BG_Version (cVersionCode) ON DELETE CASCADE,
    iRowID int NULL,
    bDynamic bit NOT NULL DEFAULT (0),
    fPeriod1 decimal(21, 8) NULL, fPeriod2 decimal(21, 8) NULL, fPeriod3 decimal(21, 8) NULL,
    fPeriod4 decimal(21, 8) NULL, fPeriod5 decimal(21, 8) NULL, fPeriod6 decimal(21, 8) NULL,
    fPeriod7 decimal(21, 8) NULL, fPeriod8 decimal(21, 8) NULL, fPeriod9 decimal(21, 8) NULL,
    fPeriod10 decimal(21, 8) NULL, fPeriod11 decimal(21, 8) NULL, fPeriod12 decimal(21, 8) NULL,
    CONSTRAINT IX_BG_GroupFormBGDatas UNIQUE (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode)
)
GO
CREATE TABLE BG_GroupFormBGTextDatas (
    cGFDId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_GroupFormBGTextDatas_BG_Item REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL,
    iPeriodType smallint NOT NULL DEFAULT (0),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    cVersionCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_GroupFormBGTextDatas_BG_Version REFERENCES BG_Version (cVersionCode) ON DELETE CASCADE,
    iRowID int NULL,
    bDynamic bit NOT NULL DEFAULT (0),
    fPeriod1 nvarchar(256) NULL, fPeriod2 nvarchar(256) NULL, fPeriod3 nvarchar(256) NULL,
    fPeriod4 nvarchar(256) NULL, fPeriod5 nvarchar(256) NULL, fPeriod6 nvarchar(256) NULL,
    fPeriod7 nvarchar(256) NULL, fPeriod8 nvarchar(256) NULL, fPeriod9 nvarchar(256) NULL,
    fPeriod10 nvarchar(256) NULL, fPeriod11 nvarchar(256) NULL, fPeriod12 nvarchar(256) NULL,
    CONSTRAINT IX_BG_GroupFormBGTextDatas UNIQUE (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode)
)
GO
CREATE VIEW BG_V_FormInputCaliber AS
SELECT a.cRowId, a.cFormCode, b.cCaliberKey1, a.cCaliberCode1, b.cCaliberKey2, a.cCaliberCode2,
    b.cCaliberKey3, a.cCaliberCode3, a.bInput
FROM BG_FormInputCaliber a INNER JOIN BG_Form b ON b.cFormCode = a.cFormCode
GO
-- Which budget archive (cBudgetArchiveKey) a control archive (cCtrlArchiveKey) of an account is
-- mapped to; BG_CtrlContradistinguish_Detail holds the codes.
CREATE TABLE BG_CtrlContradistinguish_Master (
    cID uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cAccountID nvarchar(36) NOT NULL,
    cCtrlArchiveKey nvarchar(20) NOT NULL,
    cBudgetArchiveKey nvarchar(20) NOT NULL,
    tStamp timestamp NOT NULL
)
GO
