-- The coding rules of the objects with graded codes, the grades of the account's own archives, the
-- budget's classes of forms (genres), the users' rights on organizations and forms, and the keys of
-- the graded archives; made in model, as 2_account.sql. At the end, in the system database, the
-- accounts themselves.
USE model
GO
-- The coding rule of each object whose codes are graded (Organ, Item, ItemType, Genre, Hypothesis,
-- and the budget's own archives by their key): one digit per grade, the length of that grade's
-- part of a code ('142222': 1, then 4, 2, 2, 2 and 2 more characters). tStamp is read as text to
-- see whether the row changed.
CREATE TABLE BG_CodeRule (
    cObjectKey nvarchar(40) NOT NULL PRIMARY KEY,
    cObjectName nvarchar(120) NULL,
    cRule nvarchar(80) NOT NULL DEFAULT (''),
    iSource smallint NOT NULL DEFAULT (1),
    tStamp timestamp NOT NULL
)
GO
-- The grades of the account's own archives, by the archive's keyword ('department', ...): the
-- lengths of the grades' parts of a code, one digit per grade.
CREATE TABLE GradeDef (
    Keyword nvarchar(50) NOT NULL PRIMARY KEY,
    Codingrule nvarchar(30) NOT NULL DEFAULT ('')
)
GO
-- The budget's classes of forms, graded by the Genre coding rule; bEnd marks a class of the last
-- grade.
CREATE TABLE BG_Genre (
    cGenreCode nvarchar(12) NOT NULL PRIMARY KEY,
    cGenreName nvarchar(60) NOT NULL,
    bEnd bit NOT NULL DEFAULT (1),
    iSource smallint NOT NULL DEFAULT (1),
    tStamp timestamp NOT NULL
)
GO
-- What a user or a group (bIsGroup) may do (cAuth) on a form of an organization (cDeptCode, the
-- organization's code).
CREATE TABLE BG_UserAuth (
    cUID nvarchar(36) NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cUserID nvarchar(20) NOT NULL,
    bIsGroup bit NOT NULL DEFAULT (0),
    cFormCode nvarchar(10) NULL,
    cDeptCode nvarchar(18) NULL,
    cAuth nvarchar(50) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The keys of the archives whose codes are graded, so that a code stands for the codes below it:
-- the organizations, and the budget's own archives that have a coding rule and no sort archive.
CREATE VIEW BG_MKV_Archive AS
SELECT r.cObjectKey FROM BG_CodeRule r
WHERE r.cObjectKey = N'Organ'
   OR r.cObjectKey IN (SELECT a.cKey FROM BG_Archive a WHERE ISNULL(a.cSortKey, '') = '')
GO
-- The hypothesis values of the group's forms, as BG_FormHypothesisValue holds those of the account's
-- own forms; renumbering organizations or hypotheses rebuilds its keys to them.
CREATE TABLE BG_GroupFormHypothesisValue (
    cID uniqueidentifier NOT NULL PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cHypCode nvarchar(15) NOT NULL,
    cOrganCode nvarchar(20) NOT NULL,
    cVersionCode nvarchar(6) NOT NULL,
    fHypValue float NOT NULL
)
GO
USE ufsystem
GO
-- The accounts: the unit's name, and cIsCompanyVer '0' for an account whose departments keep
-- their own grades ('1' for a company's account).
CREATE TABLE UA_Account (
    cAcc_Id char(3) NOT NULL PRIMARY KEY,
    cUnitName nvarchar(40) NULL,
    cIsCompanyVer nchar(1) NOT NULL DEFAULT ('0')
)
GO
