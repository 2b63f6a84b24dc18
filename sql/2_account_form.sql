-- Budget forms in the account database: the form definitions, their items with target groups and
-- targets, the codes and columns of their calibers, the caliber combinations taken out, and the
-- coordinates of their input points. Made in model, as 2_account.sql.
USE model
GO
-- A budget item with one target group (the last three characters of its targets' codes) on a form:
-- its period type and whether it is an input point.
CREATE TABLE BG_FormItemTargetGroup (
    cFormCode nvarchar(10) NOT NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_FormItemTargetGroup_BG_Item REFERENCES BG_Item (cItemCode),
    cTargetGroup nvarchar(20) NOT NULL CONSTRAINT FK_BG_FormItemTargetGroup_BG_TargetGroup REFERENCES BG_TargetGroup (cGroupCode),
    bInput bit NOT NULL DEFAULT (0),
    iPeriodType smallint NOT NULL,
    PRIMARY KEY (cFormCode, cItemCode, cTargetGroup)
)
GO
-- A budget item and target on a form, in form order (iOrder), with its item group and shown name.
CREATE TABLE BG_FormItemTarget (
    cFormCode nvarchar(10) NOT NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_FormItemTarget_BG_Item REFERENCES BG_Item (cItemCode),
    cItemGroup nvarchar(50) NULL,
    cTargetCode nvarchar(10) NOT NULL,
    cTargetShowName nvarchar(50) NULL,
    iOrder smallint NOT NULL DEFAULT (0),
    PRIMARY KEY (cFormCode, cItemCode, cTargetCode)
)
GO
-- The codes a form uses in one caliber, in order within the caliber.
CREATE TABLE BG_FormCaliber (
    cFormCode nvarchar(10) NOT NULL,
    cCaliberKey nvarchar(20) NOT NULL,
    cCaliberCode nvarchar(90) NOT NULL,
    iOrder smallint NOT NULL DEFAULT (0),
    PRIMARY KEY (cFormCode, cCaliberKey, cCaliberCode)
)
GO
-- The archive columns a form shows for one caliber, in order within the caliber.
CREATE TABLE BG_FormCaliberColumn (
    cFormCode nvarchar(10) NOT NULL,
    cCaliberKey nvarchar(20) NOT NULL,
    cColumnName nvarchar(100) NOT NULL,
    iOrder smallint NOT NULL DEFAULT (0),
    PRIMARY KEY (cFormCode, cCaliberKey, cColumnName)
)
GO
-- The combinations of caliber codes taken out of a form; codes of calibers the form lacks are ''.
CREATE TABLE BG_DelFormCaliberCombination (
    cFormCode nvarchar(10) NOT NULL,
    cCaliberCode1 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode2 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode3 nvarchar(90) NOT NULL DEFAULT (''),
    PRIMARY KEY (cFormCode, cCaliberCode1, cCaliberCode2, cCaliberCode3)
)
GO
-- Where each input point (item, target, target column, period and caliber codes) stands on a
-- form's sheet: the direction and position of its row or column.
CREATE TABLE BG_FormCoordinateConstitute (
    cFormCode nvarchar(10) NOT NULL,
    iDirection smallint NULL,
    iPosition int NULL,
    cItemGroup nvarchar(20) NULL,
    cItemCode nvarchar(20) NOT NULL DEFAULT (''),
    cTargetCode nvarchar(20) NOT NULL DEFAULT (''),
    cColumnCode nvarchar(20) NOT NULL DEFAULT (''),
    iPeriodType smallint NULL,
    iPeriod smallint NULL,
    cCaliberCode1 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode2 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode3 nvarchar(90) NOT NULL DEFAULT ('')
)
GO
