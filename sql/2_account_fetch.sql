-- Fetching and delivering in the account database: the fetch plans that SQL Server Agent jobs run, with
-- the items they fetch, the fetch logs, the mail settings data exchange delivers through, the organizations
-- each group form applies to, and the formulas of budget forms. Made in model, as 2_account.sql.
USE model
GO
-- A fetch plan; cJobID is the id of its job in msdb.
CREATE TABLE BG_FetchJobs (
    cPlanID nvarchar(36) NOT NULL PRIMARY KEY,
    cJobID uniqueidentifier NULL,
    cPlanName nvarchar(50) NOT NULL,
    iBeginPeriod smallint NOT NULL,
    iEndPeriod smallint NOT NULL,
    iFrequency smallint NOT NULL,
    iSpace smallint NOT NULL,
    iLocation smallint NOT NULL,
    cUserName nvarchar(20) NULL,
    dPlanDate datetime NULL,
    dStartup datetime NULL,
    tStamp timestamp NOT NULL
)
GO
-- The items a fetch plan fetches.
CREATE TABLE BG_FetchJobsItem (
    cPlanID nvarchar(36) NOT NULL,
    cItemCode nvarchar(20) NOT NULL,
    PRIMARY KEY (cPlanID, cItemCode)
)
GO
-- One fetch: when it ran, the periods fetched, the period checked out and what came of it.
CREATE TABLE BG_FetchLog (
    cFLId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    dFetchDate datetime NOT NULL,
    iBeginPeriod smallint NOT NULL,
    iEndPeriod smallint NOT NULL,
    iCheckOutPeriod smallint NOT NULL,
    cResult nvarchar(600) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The mail server data exchange delivers through; a new row gets its id here, as the insert leaves it out.
CREATE TABLE BG_DataDeliverMail (
    cID nvarchar(36) NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cMailServer nvarchar(100) NULL,
    cPort int NULL,
    cUserName nvarchar(100) NULL,
    cPassWord nvarchar(100) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The organizations each group form applies to.
CREATE TABLE BG_GroupFormOrgan (
    cPKID nvarchar(36) NOT NULL PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cOrganCode nvarchar(18) NOT NULL
)
GO
-- The formulas of a budget form, each with the message shown when it does not hold.
CREATE TABLE BG_FormFormula (
    UID nvarchar(36) NOT NULL PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    iType int NOT NULL DEFAULT (0),
    cErrInfo nvarchar(50) NULL,
    cFormula nvarchar(3000) NULL,
    tStamp timestamp NOT NULL,
    CONSTRAINT FK_BG_FormFormula_BG_Form FOREIGN KEY (cFormCode) REFERENCES BG_Form (cFormCode)
)
GO
