-- Budget types (BG_Genre, in 2_account_organ.sql) and item types (BG_ItemType, in 2_account.sql):
-- the procedures that save and delete them; the heads and query conditions of custom query forms;
-- the budget system's options (BG_Information); and the procedures that clear waste budget data.
-- Made in model, as 2_account.sql.
USE model
GO
-- A new budget type, of the last grade (its parent, when it has one, is of the last grade no
-- more). A code that already exists is refused through @errinfo.
CREATE PROCEDURE BG_Genre_Insert
    @cGenreCode nvarchar(12),
    @cParentCode nvarchar(12),
    @cGenreName nvarchar(60),
    @iSource smallint,
    @errinfo nvarchar(50) OUTPUT
AS
SET @errinfo = NULL
IF EXISTS (SELECT * FROM BG_Genre WHERE cGenreCode = @cGenreCode)
BEGIN
    SET @errinfo = N'预算类型(' + @cGenreCode + N')已经存在！'
    RETURN
END
INSERT INTO BG_Genre (cGenreCode, cGenreName, bEnd, iSource) VALUES (@cGenreCode, @cGenreName, 1, @iSource)
IF ISNULL(@cParentCode, N'') <> N''
    UPDATE BG_Genre SET bEnd = 0 WHERE cGenreCode = @cParentCode
GO
-- A budget type's name and source; the count of changed rows tells the caller whether it exists.
CREATE PROCEDURE BG_Genre_Update
    @cGenreCode nvarchar(12),
    @cParentCode nvarchar(12),
    @cGenreName nvarchar(60),
    @iSource smallint
AS
UPDATE BG_Genre SET cGenreName = @cGenreName, iSource = @iSource WHERE cGenreCode = @cGenreCode
GO
-- Deletes a budget type that no form uses (one that a form uses is refused through @errinfo); its
-- parent is of the last grade again when it has no other child left.
CREATE PROCEDURE BG_Genre_Delete
    @cGenreCode nvarchar(12),
    @cParentCode nvarchar(12),
    @errinfo nvarchar(50) OUTPUT
AS
SET @errinfo = NULL
IF EXISTS (SELECT * FROM BG_Form WHERE cGenreCode = @cGenreCode)
BEGIN
    SET @errinfo = N'预算类型(' + @cGenreCode + N')已经被预算表引用！'
    RETURN
END
DELETE FROM BG_Genre WHERE cGenreCode = @cGenreCode
IF @@ROWCOUNT > 0 AND ISNULL(@cParentCode, N'') <> N''
    AND NOT EXISTS (SELECT * FROM BG_Genre WHERE cGenreCode LIKE @cParentCode + N'%' AND cGenreCode <> @cParentCode)
    UPDATE BG_Genre SET bEnd = 1 WHERE cGenreCode = @cParentCode
GO
-- A new item type, of the last grade (its parent, when it has one, is of the last grade no more).
-- A code that already exists is refused through @errinfo.
CREATE PROCEDURE BG_ItemType_Insert
    @cItemTypeCode nvarchar(18),
    @cParentCode nvarchar(18),
    @cItemTypeName nvarchar(50),
    @iSource smallint,
    @errinfo nvarchar(50) OUTPUT
AS
SET @errinfo = NULL
IF EXISTS (SELECT * FROM BG_ItemType WHERE cItemTypeCode = @cItemTypeCode)
BEGIN
    SET @errinfo = N'项目类型(' + @cItemTypeCode + N')已经存在！'
    RETURN
END
INSERT INTO BG_ItemType (cItemTypeCode, cItemTypeName, bEnd, iSource) VALUES (@cItemTypeCode, @cItemTypeName, 1, @iSource)
IF ISNULL(@cParentCode, N'') <> N''
    UPDATE BG_ItemType SET bEnd = 0 WHERE cItemTypeCode = @cParentCode
GO
-- An item type's name and source.
CREATE PROCEDURE BG_ItemType_Update
    @cItemTypeCode nvarchar(18),
    @cParentCode nvarchar(18),
    @cItemTypeName nvarchar(50),
    @iSource smallint
AS
UPDATE BG_ItemType SET cItemTypeName = @cItemTypeName, iSource = @iSource WHERE cItemTypeCode = @cItemTypeCode
GO
-- Deletes an item type that no item has (one that an item has is refused through @errinfo); its
-- parent is of the last grade again when it has no other child left.
CREATE PROCEDURE BG_ItemType_Delete
    @cItemTypeCode nvarchar(18),
    @cParentCode nvarchar(18),
    @errinfo nvarchar(50) OUTPUT
AS
SET @errinfo = NULL
IF EXISTS (SELECT * FROM BG_Item WHERE cItemTypeCode = @cItemTypeCode)
BEGIN
    SET @errinfo = N'项目类型(' + @cItemTypeCode + N')已经被预算项目引用！'
    RETURN
END
DELETE FROM BG_ItemType WHERE cItemTypeCode = @cItemTypeCode
IF @@ROWCOUNT > 0 AND ISNULL(@cParentCode, N'') <> N''
    AND NOT EXISTS (SELECT * FROM BG_ItemType WHERE cItemTypeCode LIKE @cParentCode + N'%' AND cItemTypeCode <> @cParentCode)
    UPDATE BG_ItemType SET bEnd = 1 WHERE cItemTypeCode = @cParentCode
GO
-- The heads of custom query forms, coded by level (a child's code starts with its parent's).
CREATE TABLE BG_QueryFormHead (
    cFormCode nvarchar(10) NOT NULL PRIMARY KEY
)
GO
-- The query condition of a custom query form (iFormType 5), one row per form: the version it
-- reads, the period type (BGEnum.PeriodType), the first and last period, and the condition.
CREATE TABLE BG_QueryFormCondition (
    cFormCode nvarchar(10) NOT NULL PRIMARY KEY,
    cVersionCode nvarchar(6) NULL,
    iPeriodType smallint NOT NULL DEFAULT (0),
    iPeriodStart smallint NOT NULL DEFAULT (1),
    iPeriodEnd smallint NOT NULL DEFAULT (1),
    cConditionExpression nvarchar(1000) NULL
)
GO
-- The options of the budget system, by id: whether each is shown and may be changed. tStamp is
-- read as text to see whether the row changed.
CREATE TABLE BG_Information (
    cUID nvarchar(18) NOT NULL PRIMARY KEY,
    cName nvarchar(50) NOT NULL,
    cCaption nvarchar(50) NULL,
    cType nvarchar(50) NULL,
    cValue nvarchar(100) NULL,
    cDefault nvarchar(100) NULL,
    bVisible bit NOT NULL DEFAULT (1),
    bEnable bit NOT NULL DEFAULT (1),
    tStamp timestamp NOT NULL
)
GO
-- Clears the budget and actual figures whose item no longer exists, and the budget figures of
-- versions that no longer exist.
CREATE PROCEDURE BG_AppClearWasteBudgetData
AS
DELETE FROM BG_FormBGDatas WHERE cItemCode NOT IN (SELECT cItemCode FROM BG_Item)
    OR cVersionCode NOT IN (SELECT cVersionCode FROM BG_Version)
DELETE FROM BG_FormBGTextDatas WHERE cItemCode NOT IN (SELECT cItemCode FROM BG_Item)
    OR cVersionCode NOT IN (SELECT cVersionCode FROM BG_Version)
DELETE FROM BG_FormFactDatas WHERE cItemCode NOT IN (SELECT cItemCode FROM BG_Item)
DELETE FROM BG_FormFactTextDatas WHERE cItemCode NOT IN (SELECT cItemCode FROM BG_Item)
GO
-- Clears the rows of list forms whose budget or actual figure no longer exists.
CREATE PROCEDURE BG_ClearWasteListBudgetData
AS
DELETE FROM BG_FormListBGDatas WHERE cFBDId NOT IN (SELECT cFBDId FROM BG_FormBGDatas)
    AND cFBDId NOT IN (SELECT cFBDId FROM BG_FormBGTextDatas)
DELETE FROM BG_FormFactListBGDatas WHERE cFFDId NOT IN (SELECT cFFDId FROM BG_FormFactDatas)
    AND cFFDId NOT IN (SELECT cFFDId FROM BG_FormFactTextDatas)
GO
