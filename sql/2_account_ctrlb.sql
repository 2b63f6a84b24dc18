-- The account database's control-rule parts: caliber groups (master and detail), rule details,
-- subject mappings, and the actual-spending rows read by item and target. Created in model, so
-- that every account database made with CREATE DATABASE starts with them. Each tStamp is the
-- row's timestamp, which the access classes read as text to see whether a row changed.
USE model
GO
CREATE TABLE BG_CtrlRulesCaliberGroup_Master (
    cCode nvarchar(20) NOT NULL PRIMARY KEY,
    cName nvarchar(50) NOT NULL,
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    tStamp timestamp NOT NULL
)
GO
-- A caliber group's combinations of caliber codes: several rows per group code.
CREATE TABLE BG_CtrlRulesCaliberGroup_Detail (
    cCode nvarchar(20) NOT NULL,
    cCaliberCode1 nvarchar(50) NULL,
    cCaliberCode2 nvarchar(50) NULL,
    cCaliberCode3 nvarchar(50) NULL,
    tStamp timestamp NOT NULL
)
GO
-- shared: BG_CtrlRulesDetail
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
-- In a control account, the subject that an item and target group are checked against; one
-- subject maps to one item per account and target group.
CREATE TABLE BG_SubjectContradistinguish_Master (
    cID nvarchar(36) NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cAccountID nvarchar(36) NOT NULL,
    cItemCode nvarchar(20) NOT NULL,
    cTargetGroup nchar(3) NOT NULL,
    cSubjectCode nvarchar(15) NOT NULL,
    cCaliberType1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberType2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberType3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    iCtrlDirection smallint NOT NULL,
    cExplain nvarchar(200) NULL,
    tStamp timestamp NOT NULL,
    UNIQUE (cAccountID, cTargetGroup, cSubjectCode)
)
GO
-- shared: BG_CtrlFactDatas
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
