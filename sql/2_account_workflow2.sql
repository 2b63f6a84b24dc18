-- More workflow tables of the account database: the workflow rights, conditions, keywords and
-- objects, each graded by its coding rule (BG_CodeRule), and the business entries that go
-- through a task's activities. Every row carries a timestamp (tStamp), which the code reads as text.
USE model
GO
-- A workflow right: its name, the right above it, its place in the list and its digits.
CREATE TABLE BG_WF_Auth (
    cAuthID nvarchar(6) NOT NULL PRIMARY KEY,
    cAuthName nvarchar(20) NOT NULL,
    cSupAuthID nvarchar(10) NULL,
    iOrder int NOT NULL DEFAULT (0),
    iDigit int NOT NULL DEFAULT (0),
    bEndGrade bit NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- A workflow condition: the assembly, class and method that test it, with its parameters;
-- bShow marks a condition that is shown (a new one is).
CREATE TABLE BG_WF_Condition (
    cConditionID nvarchar(10) NOT NULL PRIMARY KEY,
    cConditionName nvarchar(20) NOT NULL,
    cAssemblyName nvarchar(100) NULL,
    cClassName nvarchar(100) NULL,
    cMethod nvarchar(50) NULL,
    cParams nvarchar(200) NULL,
    bShow bit NOT NULL DEFAULT (1),
    tStamp timestamp NOT NULL
)
GO
-- A workflow keyword: the table its codes come from, with that table's code and name fields.
CREATE TABLE BG_WF_Keyword (
    cKey nvarchar(20) NOT NULL PRIMARY KEY,
    cName nvarchar(20) NOT NULL,
    cTable nvarchar(50) NULL,
    cCodeField nvarchar(20) NULL,
    cNameField nvarchar(20) NULL,
    bIsDynamicCreate bit NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- A workflow object (the type of business a task runs on), how its entries are created and
-- whether it is started.
CREATE TABLE BG_WF_Object (
    cObjID nvarchar(10) NOT NULL PRIMARY KEY,
    cObjName nvarchar(20) NOT NULL,
    cCreateMode smallint NOT NULL DEFAULT (0),
    bStart bit NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- A business entry in a task (cDataKey, one per task): the activity and user it stands at now and
-- those it came from, up to four object keys each with the code it takes, and its state. An entry
-- moved in from a staging table gets a new key.
CREATE TABLE BG_WF_Entity (
    cPKID nvarchar(36) NOT NULL PRIMARY KEY DEFAULT (newid()),
    cTaskID nvarchar(36) NOT NULL,
    cDataKey nvarchar(90) NOT NULL,
    bIsJoin bit NOT NULL DEFAULT (0),
    cCurActPKID nvarchar(36) NULL,
    cCurUserID nvarchar(20) NULL,
    cSrcActPKID nvarchar(36) NULL,
    cSrcUserID nvarchar(20) NULL,
    cKey1 nvarchar(20) NULL,
    cCode1 nvarchar(90) NULL,
    cKey2 nvarchar(20) NULL,
    cCode2 nvarchar(90) NULL,
    cKey3 nvarchar(20) NULL,
    cCode3 nvarchar(90) NULL,
    cKey4 nvarchar(20) NULL,
    cCode4 nvarchar(90) NULL,
    iState smallint NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
