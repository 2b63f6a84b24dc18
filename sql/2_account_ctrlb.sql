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
-- In a control account, the subject that an item and target group are checked against; one
-- subject maps to one item per account and target group.
CREATE TABLE BG_SubjectContradistinguish_Master (
    cID uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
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
