-- The account database (UFDATA_<account>_<year>). Created in model, so that every account
-- database made with CREATE DATABASE starts with these tables and procedures.
USE model
GO
CREATE TABLE BG_Version (
    cVersionCode nvarchar(20) NOT NULL PRIMARY KEY,
    cVersionName nvarchar(50) NOT NULL,
    iVersionState smallint NOT NULL DEFAULT (0),
    iSource smallint NOT NULL DEFAULT (1),
    cVersionRemark nvarchar(255) NULL DEFAULT ('')
)
GO
-- The groups that hold rights in the account and year, each with 'Admin' when it holds the
-- administrator's right and '' otherwise.
CREATE PROCEDURE BG_SelectGroup
    @AccID varchar(3),
    @iYear int
AS
SET NOCOUNT ON
SELECT g.cGroup_Id AS cGroup_ID, g.cGroup_Name AS cGroup_Name,
    CASE WHEN EXISTS (SELECT * FROM ufsystem.dbo.UA_HoldAuth a
                      WHERE a.cUser_Id = g.cGroup_Id AND a.cAcc_Id = @AccID AND a.iYear = @iYear
                        AND a.cAuth_Id = 'Admin')
         THEN 'Admin' ELSE '' END AS cAuth_ID
FROM ufsystem.dbo.UA_Group g
WHERE EXISTS (SELECT * FROM ufsystem.dbo.UA_HoldAuth h
              WHERE h.cUser_Id = g.cGroup_Id AND h.cAcc_Id = @AccID AND h.iYear = @iYear)
ORDER BY g.cGroup_Id
GO
-- Tables and objects that several areas of the account database use.
-- The account's options, by subsystem (cSysID) and name.
CREATE TABLE AccInformation (
    cSysID nvarchar(2) NOT NULL,
    cID nvarchar(20) NOT NULL,
    cName nvarchar(50) NOT NULL,
    cCaption nvarchar(100) NULL,
    cType nvarchar(20) NULL,
    cValue nvarchar(255) NULL,
    cDefault nvarchar(255) NULL,
    pubufts timestamp NOT NULL
)
GO
-- The budget bodies: bOwner marks this account's own body, bParent the body above it.
CREATE TABLE BG_Organ (
    cOrganCode nvarchar(20) NOT NULL PRIMARY KEY,
    cOrganName nvarchar(100) NOT NULL,
    cEMail nvarchar(30) NULL,
    cServer nvarchar(50) NULL,
    cMark nvarchar(200) NULL,
    cTel nvarchar(50) NULL,
    bOwner bit NOT NULL DEFAULT (0),
    bParent bit NOT NULL DEFAULT (0),
    bUpOrgan bit NOT NULL DEFAULT (0),
    bAuditAuth bit NOT NULL DEFAULT (0),
    cYear nchar(8) NULL,
    iSource smallint NOT NULL DEFAULT (1),
    cOrganClass nvarchar(20) NULL,
    cDataSource nvarchar(400) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The item types that budget items belong to (an item's type is its parent's type).
CREATE TABLE BG_ItemType (
    cItemTypeCode nvarchar(18) NOT NULL PRIMARY KEY,
    cItemTypeName nvarchar(50) NOT NULL,
    bEnd bit NOT NULL DEFAULT (1),
    iSource smallint NOT NULL DEFAULT (1),
    tStamp timestamp NOT NULL
)
GO
-- The budget items, coded by level (a child's code starts with its parent's): bEnd marks a
-- last-level item, iSource where it comes from (0 the group, 1 the account's own).
CREATE TABLE BG_Item (
    cItemCode nvarchar(20) NOT NULL PRIMARY KEY,
    cItemName nvarchar(100) NULL,
    cItemTypeCode nvarchar(18) NULL CONSTRAINT FK_BG_Item_BG_ItemType REFERENCES BG_ItemType (cItemTypeCode),
    bEnd bit NOT NULL DEFAULT (1),
    iSource smallint NOT NULL DEFAULT (1),
    tStamp timestamp NOT NULL
)
GO
-- The target groups and targets that forms, figures, formulas and bills name.
CREATE TABLE BG_TargetGroup (
    cGroupCode nvarchar(20) NOT NULL PRIMARY KEY,
    bPeriodicity bit NOT NULL DEFAULT (0),
    bDefFormula bit NOT NULL DEFAULT (0),
    bTotal bit NOT NULL DEFAULT (0),
    iType int NOT NULL DEFAULT (0),
    iSource smallint NOT NULL DEFAULT (1),
    tStamp timestamp NOT NULL
)
GO
-- A target group's name in each language; a name is used once in a language.
CREATE TABLE BG_TargetGroup_Res (
    cGroupCode nvarchar(20) NOT NULL,
    cLangID nvarchar(10) NOT NULL,
    cGroupName nvarchar(100) NOT NULL,
    PRIMARY KEY (cGroupCode, cLangID),
    CONSTRAINT IX_BG_TargetGroup_Res UNIQUE (cLangID, cGroupName),
    CONSTRAINT FK_BG_TargetGroup_Res_BG_TargetGroup FOREIGN KEY (cGroupCode) REFERENCES BG_TargetGroup (cGroupCode)
)
GO
-- A target belongs to one group (the last three characters of its code are the group's).
CREATE TABLE BG_Target (
    cTargetCode nchar(8) NOT NULL PRIMARY KEY,
    cGroupCode nvarchar(20) NOT NULL,
    CONSTRAINT FK_BG_Target_BG_TargetGroup FOREIGN KEY (cGroupCode) REFERENCES BG_TargetGroup (cGroupCode)
)
GO
CREATE TABLE BG_Target_Res (
    cTargetCode nchar(8) NOT NULL,
    cLangID nvarchar(10) NOT NULL,
    cTargetName nvarchar(100) NOT NULL,
    cTargetAlias nvarchar(100) NULL,
    PRIMARY KEY (cTargetCode, cLangID),
    CONSTRAINT FK_BG_Target_Res_BG_Target FOREIGN KEY (cTargetCode) REFERENCES BG_Target (cTargetCode)
)
GO
-- A control rule: the budget item and target group it controls (one rule each), how a period's
-- budget is spread (iAverageFunction, 1 an even split), up to three caliber keys it controls by
-- ('' where not used) and whether control is started.
CREATE TABLE BG_CtrlRulesMaster (
    cID uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_CtrlRulesMaster_BG_Item REFERENCES BG_Item (cItemCode),
    cTargetGroup nchar(3) NOT NULL DEFAULT (''),
    iAverageFunction smallint NOT NULL DEFAULT (1),
    cCaliberKey1 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberKey2 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberKey3 nvarchar(90) NOT NULL DEFAULT (''),
    bStartCtrl bit NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- The lines of a control rule (cID is the rule's ID in BG_CtrlRulesMaster), one per sequence number.
CREATE TABLE BG_CtrlRulesDetail (
    cID nvarchar(36) NOT NULL,
    cSequenceNum int NOT NULL,
    iPeriod int NOT NULL,
    cTargetCode nchar(8) NOT NULL,
    iCtrlType smallint NOT NULL,
    cCtrlSign nvarchar(10) NULL,
    fCtrlPoint float NOT NULL DEFAULT (0),
    iCtrlMode smallint NOT NULL,
    cCaliberGroupCode nvarchar(20) NULL,
    tStamp timestamp NOT NULL,
    PRIMARY KEY (cID, cSequenceNum)
)
GO
-- The actual figures that control rules check, per item, target, caliber codes and period type,
-- with one amount per period.
CREATE TABLE BG_CtrlFactDatas (
    cRowID nvarchar(36) NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cItemCode nvarchar(20) NOT NULL,
    cTargetCode nchar(8) NOT NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(50) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(50) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(50) NULL,
    cPeriod nvarchar(2) NULL,
    fPeriod1 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod2 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod3 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod4 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod5 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod6 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod7 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod8 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod9 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod10 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod11 decimal(28, 6) NOT NULL DEFAULT (0),
    fPeriod12 decimal(28, 6) NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- The budget figures: one row per item, target, calibers and version, with twelve period values.
CREATE TABLE BG_FormBGDatas (
    cFBDId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT BG_Item_BG_FormBgDatas_FK REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL CONSTRAINT BG_Target_BG_FormBgDatas_FK REFERENCES BG_Target (cTargetCode),
    iPeriodType smallint NOT NULL DEFAULT (0),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    cVersionCode nvarchar(6) NOT NULL,
    iRowID int NULL,
    bDynamic bit NOT NULL DEFAULT (0),
    fPeriod1 decimal(21, 8) NULL, fPeriod2 decimal(21, 8) NULL, fPeriod3 decimal(21, 8) NULL,
    fPeriod4 decimal(21, 8) NULL, fPeriod5 decimal(21, 8) NULL, fPeriod6 decimal(21, 8) NULL,
    fPeriod7 decimal(21, 8) NULL, fPeriod8 decimal(21, 8) NULL, fPeriod9 decimal(21, 8) NULL,
    fPeriod10 decimal(21, 8) NULL, fPeriod11 decimal(21, 8) NULL, fPeriod12 decimal(21, 8) NULL
)
GO
-- The actual figures (not versioned): one row per item, target and calibers.
CREATE TABLE BG_FormFactDatas (
    cFFDId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(20) NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT BG_Item_BG_FormFactDatas_FK REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    fPeriod1 decimal(21, 8) NULL, fPeriod2 decimal(21, 8) NULL, fPeriod3 decimal(21, 8) NULL,
    fPeriod4 decimal(21, 8) NULL, fPeriod5 decimal(21, 8) NULL, fPeriod6 decimal(21, 8) NULL,
    fPeriod7 decimal(21, 8) NULL, fPeriod8 decimal(21, 8) NULL, fPeriod9 decimal(21, 8) NULL,
    fPeriod10 decimal(21, 8) NULL, fPeriod11 decimal(21, 8) NULL, fPeriod12 decimal(21, 8) NULL
)
GO
CREATE FUNCTION dbo.UDF_GetLocaleID()
RETURNS nvarchar(10)
AS
BEGIN
    RETURN N'zh-CN'
END
GO
CREATE TABLE BG_Archive (
    cKey nvarchar(40) NOT NULL PRIMARY KEY,
    cName nvarchar(200) NOT NULL,
    cSortKey varchar(20) NULL,
    iSource smallint NOT NULL DEFAULT (1),
    cTimeStamp timestamp NOT NULL
)
GO
CREATE TABLE BG_ArchiveColumn (
    cKey nvarchar(40) NOT NULL,
    cColumnCode nvarchar(100) NOT NULL,
    cColumnName nvarchar(200) NOT NULL,
    cColumnType nvarchar(10) NULL,
    iDataType smallint NOT NULL DEFAULT (0),
    iDataLength smallint NOT NULL DEFAULT (0),
    iPrecision smallint NOT NULL DEFAULT (0),
    iOrder smallint NOT NULL DEFAULT (0),
    PRIMARY KEY (cKey, cColumnCode)
)
GO
-- The budget items that control rules use.
-- A budget form. Caliber keys left empty are stored as ''. tStamp is read as text to see whether
-- the row changed; a new form has no saved style yet, so its style is dirty.
CREATE TABLE BG_Form (
    cFormCode nvarchar(10) NOT NULL PRIMARY KEY,
    cFormName nvarchar(120) NOT NULL,
    cGenreCode nvarchar(12) NULL,
    iFormType smallint NOT NULL DEFAULT (0),
    iSource smallint NOT NULL DEFAULT (1),
    iMoneyUnit smallint NOT NULL DEFAULT (0),
    cDesigner nvarchar(20) NULL,
    cAuditor nvarchar(20) NOT NULL DEFAULT (''),
    iRelativeYear smallint NOT NULL DEFAULT (0),
    bMakingDutyOrganSame bit NOT NULL DEFAULT (0),
    bDynamic bit NOT NULL DEFAULT (0),
    bListForm bit NOT NULL DEFAULT (0),
    bRowMaking bit NOT NULL DEFAULT (0),
    cCaliberKey1 nvarchar(20) NOT NULL DEFAULT (''),
    cCaliberKey2 nvarchar(20) NOT NULL DEFAULT (''),
    cCaliberKey3 nvarchar(20) NOT NULL DEFAULT (''),
    cStyleOption ntext NULL,
    dFile image NULL,
    iDynamicRefRow int NOT NULL DEFAULT (0),
    bStyleDirty bit NOT NULL DEFAULT (1),
    iStyleSource smallint NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- The organizations that draw up each form; an organization named here cannot be deleted. cPKID
-- is the pair's own key, by which the pairs are read and deleted one by one.
CREATE TABLE BG_FormOrgan (
    cPKID nvarchar(36) NOT NULL DEFAULT (NEWID()) UNIQUE,
    cFormCode nvarchar(10) NOT NULL CONSTRAINT FK_BG_FormOrgan_BG_Form REFERENCES BG_Form (cFormCode),
    cOrganCode nvarchar(20) NOT NULL,
    PRIMARY KEY (cFormCode, cOrganCode),
    CONSTRAINT FK_BG_FormOrgan_BG_Organ FOREIGN KEY (cOrganCode) REFERENCES BG_Organ (cOrganCode)
)
GO
CREATE VIEW BG_V_CtrlItem as select distinct b.cItemCode,b.cItemName from BG_CtrlRulesMaster a inner join BG_Item b on b.cItemCode = a.cItemCode
GO
-- The actual figures in text (targets whose fourth character is 7), shaped as BG_FormFactDatas.
CREATE TABLE BG_FormFactTextDatas (
    cFFDId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(20) NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT BG_Item_BG_FormFactTextDatas_FK REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    fPeriod1 nvarchar(256) NULL, fPeriod2 nvarchar(256) NULL, fPeriod3 nvarchar(256) NULL,
    fPeriod4 nvarchar(256) NULL, fPeriod5 nvarchar(256) NULL, fPeriod6 nvarchar(256) NULL,
    fPeriod7 nvarchar(256) NULL, fPeriod8 nvarchar(256) NULL, fPeriod9 nvarchar(256) NULL,
    fPeriod10 nvarchar(256) NULL, fPeriod11 nvarchar(256) NULL, fPeriod12 nvarchar(256) NULL
)
GO
-- The rows of list forms: one per budget row (cFBDId of BG_FormBGDatas or BG_FormBGTextDatas,
-- bIsText telling which) and period, with who made, submitted and audited it, its state (0 being
-- made, 1 submitted, 2 audited) and its place in the list (rows of one line share iOrder).
CREATE TABLE BG_FormListBGDatas (
    cFBDId uniqueidentifier NOT NULL,
    iPeriodType smallint NOT NULL,
    iPeriod smallint NOT NULL,
    cOrganizer nvarchar(20) NULL,
    cSubmitter nvarchar(20) NULL,
    iState smallint NOT NULL DEFAULT (0),
    cAuditor nvarchar(20) NULL,
    bIsText bit NOT NULL DEFAULT (0),
    iOrder int NOT NULL DEFAULT (0),
    PRIMARY KEY (cFBDId, iPeriodType, iPeriod)
)
GO
