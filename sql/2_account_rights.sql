-- The account database's rights and settings: budget accounts, rights and controlled objects,
-- amount rights, the option settings of functions, the system options, and clearing data.
-- Created in model, so that every account database starts with them.
USE model
GO
-- The budget accounts an account controls: where each one is and how to reach it. tstamp is read
-- back as text and kept by the callers as the row's stamp.
CREATE TABLE BG_BudgetAccount (
    cAccountID nvarchar(36) NOT NULL PRIMARY KEY,
    cServerCode nvarchar(50) NULL,
    cDataSource nvarchar(400) NULL,
    cUserName nvarchar(20) NULL,
    cUserPassword nvarchar(40) NULL,
    cConnString nvarchar(400) NULL,
    cCtrlAccountID nvarchar(36) NULL,
    tstamp timestamp NOT NULL
)
GO
-- The rights: a tree (cSupAuthID) in display order; iDigit is an end-grade right's place in a
-- user's right string, iFlowObj the flow object the right belongs to.
CREATE TABLE BG_Auth (
    cAuthID nvarchar(20) NOT NULL PRIMARY KEY,
    cAuthName nvarchar(50) NOT NULL,
    cSupAuthID nvarchar(20) NULL,
    iOrder int NOT NULL DEFAULT (0),
    iDigit int NOT NULL DEFAULT (0),
    bEndGrade bit NOT NULL DEFAULT (0),
    iFlowObj int NOT NULL DEFAULT (0)
)
GO
-- The controlled objects: each made of up to four keys (e.g. Form, Organ), used for budget making
-- and/or budget control, in display order.
CREATE TABLE BG_AuthRelation (
    cRelAuthID uniqueidentifier NOT NULL DEFAULT (newid()) PRIMARY KEY,
    cRelAuthName nvarchar(500) NOT NULL,
    cRelAuthKey1 nvarchar(20) NULL,
    cRelAuthKey2 nvarchar(20) NULL,
    cRelAuthKey3 nvarchar(20) NULL,
    cRelAuthKey4 nvarchar(20) NULL,
    bBudgetMaking bit NOT NULL DEFAULT (0),
    bBudgetControl bit NOT NULL DEFAULT (0),
    iOrder int NOT NULL DEFAULT (0),
    iCount int NOT NULL DEFAULT (0)
)
GO
-- The option settings of each function (cFuncName), with the value chosen for each.
CREATE TABLE Bg_FunctionConsult (
    cFuncName nvarchar(50) NOT NULL,
    cConsultKey nvarchar(50) NOT NULL,
    cConsultName nvarchar(100) NULL,
    cValue nvarchar(100) NULL,
    iOrder int NOT NULL DEFAULT (0),
    CONSTRAINT PK_Bg_FunctionConsult PRIMARY KEY (cFuncName, cConsultKey)
)
GO
-- The values an option setting (cConsultKey) can take.
CREATE TABLE Bg_DefConsult (
    cConsultKey nvarchar(50) NOT NULL,
    cKey nvarchar(50) NOT NULL,
    cName nvarchar(100) NULL,
    cValue nvarchar(100) NULL,
    iOrder int NOT NULL DEFAULT (0),
    CONSTRAINT PK_Bg_DefConsult PRIMARY KEY (cConsultKey, cKey)
)
GO
-- Amount rights: the amount up to which a user, or a group (bIsGroup), may approve for a budget item.
CREATE TABLE BG_MoneyAuth (
    cAuthID uniqueidentifier NOT NULL DEFAULT (newid()) PRIMARY KEY,
    cUserCode varchar(20) NOT NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_MoneyAuth_BG_Item REFERENCES BG_Item (cItemCode),
    fMoney money NOT NULL DEFAULT (0),
    bIsGroup bit NOT NULL DEFAULT (0)
)
GO
-- The amount rights, by user and item.
CREATE PROCEDURE bg_ctrl_loadmoneyauth
AS
SET NOCOUNT ON
SELECT cAuthID, cUserCode, cItemCode, fMoney, bIsGroup
FROM BG_MoneyAuth
ORDER BY cUserCode, cItemCode
GO
-- A new amount right, under a new id. The row count goes back to the caller.
CREATE PROCEDURE BG_Ctrl_InsertMoneyAuth
    @cUserCode varchar(20),
    @cItemCode varchar(20),
    @fMoney decimal(19, 4),
    @bIsGroup bit
AS
INSERT INTO BG_MoneyAuth (cAuthID, cUserCode, cItemCode, fMoney, bIsGroup)
VALUES (newid(), @cUserCode, @cItemCode, @fMoney, @bIsGroup)
GO
-- Writes an amount right under its id: the row is changed, or, when the caller has emptied the
-- table before writing the whole set back, stored again under the same id. One row counts.
CREATE PROCEDURE BG_Ctrl_UpdateMoneyAuth
    @cAuthID uniqueidentifier,
    @cUserCode varchar(20),
    @cItemCode varchar(20),
    @fMoney decimal(19, 4),
    @bIsGroup bit
AS
UPDATE BG_MoneyAuth
SET cUserCode = @cUserCode, cItemCode = @cItemCode, fMoney = @fMoney, bIsGroup = @bIsGroup
WHERE cAuthID = @cAuthID
IF @@ROWCOUNT = 0
    INSERT INTO BG_MoneyAuth (cAuthID, cUserCode, cItemCode, fMoney, bIsGroup)
    VALUES (@cAuthID, @cUserCode, @cItemCode, @fMoney, @bIsGroup)
GO
-- Deletes one amount right; the row count (0 when it was gone already) goes back to the caller.
CREATE PROCEDURE BG_Ctrl_DeleteMoneyAuth
    @cAuthID varchar(50)
AS
DELETE FROM BG_MoneyAuth WHERE cAuthID = @cAuthID
GO
-- Clears one group of the account's data: @iType 1 the budget data of the forms, 2 their fact
-- (actual) data, 3 the control facts. A failure is not raised but handed back in @errMsg
-- ('' when the group was cleared); the callers run the groups they want one call each.
CREATE PROCEDURE BG_ClearData
    @iType int,
    @errMsg nvarchar(200) OUTPUT
AS
SET NOCOUNT ON
SET @errMsg = ''
BEGIN TRY
    IF @iType = 1
        DELETE FROM BG_FormBGDatas
    ELSE IF @iType = 2
        DELETE FROM BG_FormFactDatas
    ELSE IF @iType = 3
        DELETE FROM BG_CtrlFactDatas
END TRY
BEGIN CATCH
    SET @errMsg = ERROR_MESSAGE()
END CATCH
GO
