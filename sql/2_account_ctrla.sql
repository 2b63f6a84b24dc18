-- Control rules' parts in the account database: the controlled accounting databases, the reviewers of
-- what control holds back, the control/budget archive mappings' pairs, and the version control works on.
USE model
GO
-- Controlled accounting databases; a new row gets its id here, as the insert leaves it out.
CREATE TABLE BG_CtrlAccount (
    cAccountID nvarchar(36) NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cServerCode nvarchar(50) NULL,
    cDataSource nvarchar(400) NULL,
    cUserName nvarchar(20) NULL,
    cUserPassword nvarchar(40) NULL,
    cConnString nvarchar(400) NULL,
    IsGroupVer bit NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- Who reviews, for one budget item and target, what a control rule holds back.
CREATE TABLE BG_CtrlInfoPass (
    cID uniqueidentifier NOT NULL PRIMARY KEY,
    cItemCode nvarchar(20) NOT NULL,
    cTargetCode nchar(8) NOT NULL,
    cOrganCode nvarchar(18) NULL,
    cUserID nvarchar(20) NULL,
    bGroup bit NOT NULL DEFAULT (0),
    bEmail bit NOT NULL DEFAULT (0),
    bNote bit NOT NULL DEFAULT (0),
    bPortal bit NOT NULL DEFAULT (0),
    cWaitAuditInfo nvarchar(255) NULL,
    cAuditInfo nvarchar(255) NULL,
    iAssignMode smallint NOT NULL DEFAULT (0)
)
GO
-- The pairs of a control/budget archive mapping (cID is the mapping's id).
CREATE TABLE BG_CtrlContradistinguish_Detail (
    cID uniqueidentifier NOT NULL,
    cCtrlArchiveCode nvarchar(90) NOT NULL,
    cBudgetArchiveCode nvarchar(90) NOT NULL,
    tStamp timestamp NOT NULL,
    PRIMARY KEY (cID, cCtrlArchiveCode, cBudgetArchiveCode)
)
GO
-- The budget version that control works on.
CREATE TABLE BG_CtrlVersion (
    cVersionCode nvarchar(20) NOT NULL PRIMARY KEY,
    tStamp timestamp NOT NULL
)
GO
