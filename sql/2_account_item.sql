-- Budget items in the account database: saving and deleting items (BG_Item and BG_ItemType are in
-- 2_account.sql), the formulas of their budget, actual and reference figures, the relations between
-- items, and the items and targets of inter-table audit formulas. Made in model, as 2_account.sql.
USE model
GO
-- A new item, last-level unless items under it were saved before it in the same batch (its parent,
-- when it has one, is last-level no more). A code that already exists is refused through @errinfo.
CREATE PROCEDURE BG_Item_Insert
    @cItemCode nvarchar(20),
    @cParentCode nvarchar(20),
    @cItemName nvarchar(120),
    @cItemTypeCode nvarchar(18),
    @iSource smallint,
    @errinfo nvarchar(50) OUTPUT
AS
SET @errinfo = NULL
IF EXISTS (SELECT * FROM BG_Item WHERE cItemCode = @cItemCode)
BEGIN
    SET @errinfo = N'预算项目(' + @cItemCode + N')已经存在！'
    RETURN
END
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode, bEnd, iSource)
VALUES (@cItemCode, @cItemName, @cItemTypeCode,
    CASE WHEN EXISTS (SELECT * FROM BG_Item WHERE cItemCode LIKE @cItemCode + N'%') THEN 0 ELSE 1 END, @iSource)
IF ISNULL(@cParentCode, N'') <> N''
    UPDATE BG_Item SET bEnd = 0 WHERE cItemCode = @cParentCode
GO
-- An item's name, source and type; the count of changed rows tells the caller whether it exists.
CREATE PROCEDURE BG_Item_Update
    @cItemCode nvarchar(20),
    @cParentCode nvarchar(20),
    @cItemName nvarchar(120),
    @iSource smallint,
    @cItemTypeCode nvarchar(18)
AS
UPDATE BG_Item SET cItemName = @cItemName, iSource = @iSource, cItemTypeCode = @cItemTypeCode
WHERE cItemCode = @cItemCode
GO
-- Deletes an item (a row still pointing at it refuses the delete with its foreign key's error);
-- its parent becomes last-level again when it has no other child left.
CREATE PROCEDURE BG_Item_Delete
    @cItemCode nvarchar(20),
    @cParentCode nvarchar(20),
    @errinfo nvarchar(50) OUTPUT
AS
SET @errinfo = NULL
DELETE FROM BG_Item WHERE cItemCode = @cItemCode
IF @@ROWCOUNT > 0 AND ISNULL(@cParentCode, N'') <> N''
    AND NOT EXISTS (SELECT * FROM BG_Item WHERE cItemCode LIKE @cParentCode + N'%' AND cItemCode <> @cParentCode)
    UPDATE BG_Item SET bEnd = 1 WHERE cItemCode = @cParentCode
GO
-- The formulas of budget figures: one per item, target and caliber codes, for a period; cPKID is
-- a NEWID() as text (the key of its parsed parts in BG_BudgetFormulaParse).
CREATE TABLE BG_BudgetFormula (
    cPKID nvarchar(36) NOT NULL PRIMARY KEY,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_BudgetFormula_BG_Item REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL CONSTRAINT FK_BG_BudgetFormula_BG_Target REFERENCES BG_Target (cTargetCode),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(120) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(120) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(120) NULL,
    iPeriod int NOT NULL DEFAULT (0),
    cExpr nvarchar(4000) NULL,
    cTmpTableName nvarchar(50) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The formulas of actual figures, as those of budget figures without period and work table.
CREATE TABLE BG_FactFormula (
    cPKID nvarchar(36) NOT NULL PRIMARY KEY,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_FactFormula_BG_Item REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL CONSTRAINT FK_BG_FactFormula_BG_Target REFERENCES BG_Target (cTargetCode),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(120) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(120) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(120) NULL,
    cExpr nvarchar(4000) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The formulas of reference figures, as those of actual figures.
CREATE TABLE BG_RefFormula (
    cPKID nvarchar(36) NOT NULL PRIMARY KEY,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_RefFormula_BG_Item REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL CONSTRAINT FK_BG_RefFormula_BG_Target REFERENCES BG_Target (cTargetCode),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(120) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(120) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(120) NULL,
    cExpr nvarchar(4000) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The items of custom query forms, by item code; an item code change rebuilds its key on BG_Item.
CREATE TABLE BG_QueryFormItem (
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_QueryFormItem_BG_Item REFERENCES BG_Item (cItemCode)
)
GO
-- Relations between two items (each with a target group and a unit), in order.
CREATE TABLE BG_ItemRelation (
    iOrder int NOT NULL,
    cLeftItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_ItemRelation_BG_Item REFERENCES BG_Item (cItemCode),
    cLeftGroupCode nchar(3) NULL,
    cLeftOrganCode nvarchar(18) NULL,
    cRightItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_ItemRelation_BG_Item1 REFERENCES BG_Item (cItemCode),
    cRightGroupCode nchar(3) NULL,
    cRightOrganCode nvarchar(18) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The items and targets that an inter-table audit formula (cFormulaUID) checks, one row each.
CREATE TABLE BG_ItemFormulaTarget (
    cUID nvarchar(50) NOT NULL PRIMARY KEY,
    cFormulaUID nvarchar(36) NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_ItemFormulaTarget_BG_Item REFERENCES BG_Item (cItemCode),
    cTargetCode nvarchar(20) NOT NULL,
    tStamp timestamp NOT NULL
)
GO
