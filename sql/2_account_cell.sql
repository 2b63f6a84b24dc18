-- The group's budget forms in the account database (GroupFormAccess; ConstituteConvertAccess reads
-- them beside the local ones): the forms sent down by the group and their items, targets, calibers,
-- taken combinations, input combinations, hypotheses and coordinates, shaped as the local form
-- tables of 2_account.sql, 2_account_form.sql and 2_account_formx.sql (the organs of group forms are
-- BG_GroupFormOrgan, 2_account_fetch.sql). Made in model, as 2_account.sql.
USE model
GO
-- A group budget form, shaped as BG_Form.
CREATE TABLE BG_GroupForm (
    cFormCode nvarchar(10) NOT NULL PRIMARY KEY,
    cFormName nvarchar(120) NOT NULL,
    cGenreCode nvarchar(12) NULL,
    iFormType smallint NOT NULL DEFAULT (0),
    iSource smallint NOT NULL DEFAULT (0),
    iMoneyUnit smallint NOT NULL DEFAULT (0),
    cDesigner nvarchar(20) NULL,
    cAuditor nvarchar(20) NOT NULL DEFAULT (''),
    iRelativeYear smallint NOT NULL DEFAULT (0),
    bMakingDutyOrganSame bit NOT NULL DEFAULT (0),
    bDynamic bit NOT NULL DEFAULT (0),
    bListForm bit NOT NULL DEFAULT (0),
    bRowMaking bit NOT NULL DEFAULT (0),
    cCaliberKey1 nvarchar(20) NOT NULL DEFAULT (''),
    cCaliberKey2 nvarchar(20) NOT NULL DEFAULT (''),
    cCaliberKey3 nvarchar(20) NOT NULL DEFAULT (''),
    cStyleOption ntext NULL,
    dFile image NULL,
    iDynamicRefRow int NOT NULL DEFAULT (0),
    bStyleDirty bit NOT NULL DEFAULT (1),
    iStyleSource smallint NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL
)
GO
-- A budget item with one target group on a group form, as BG_FormItemTargetGroup.
CREATE TABLE BG_GroupFormItemTargetGroup (
    cFormCode nvarchar(10) NOT NULL,
    cItemCode nvarchar(50) NOT NULL,
    cTargetGroup nvarchar(10) NOT NULL,
    bInput bit NOT NULL DEFAULT (0),
    iPeriodType smallint NOT NULL,
    PRIMARY KEY (cFormCode, cItemCode, cTargetGroup)
)
GO
-- A budget item and target on a group form, in form order, as BG_FormItemTarget.
CREATE TABLE BG_GroupFormItemTarget (
    cFormCode nvarchar(10) NOT NULL,
    cItemCode nvarchar(50) NOT NULL,
    cItemGroup nvarchar(50) NULL,
    cTargetCode nvarchar(10) NOT NULL,
    cTargetShowName nvarchar(50) NULL,
    iOrder smallint NOT NULL DEFAULT (0),
    PRIMARY KEY (cFormCode, cItemCode, cTargetCode)
)
GO
-- The codes a group form uses in one caliber, as BG_FormCaliber.
CREATE TABLE BG_GroupFormCaliber (
    cFormCode nvarchar(10) NOT NULL,
    cCaliberKey nvarchar(20) NOT NULL,
    cCaliberCode nvarchar(90) NOT NULL,
    iOrder smallint NOT NULL DEFAULT (0),
    PRIMARY KEY (cFormCode, cCaliberKey, cCaliberCode)
)
GO
-- The archive columns a group form shows for one caliber, as BG_FormCaliberColumn.
CREATE TABLE BG_GroupFormCaliberColumn (
    cFormCode nvarchar(10) NOT NULL,
    cCaliberKey nvarchar(20) NOT NULL,
    cColumnName nvarchar(100) NOT NULL,
    iOrder smallint NOT NULL DEFAULT (0),
    PRIMARY KEY (cFormCode, cCaliberKey, cColumnName)
)
GO
-- The combinations of caliber codes taken out of a group form, as BG_DelFormCaliberCombination.
CREATE TABLE BG_DelGroupFormCaliberCombination (
    cFormCode nvarchar(10) NOT NULL,
    cCaliberCode1 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode2 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode3 nvarchar(90) NOT NULL DEFAULT (''),
    PRIMARY KEY (cFormCode, cCaliberCode1, cCaliberCode2, cCaliberCode3)
)
GO
-- Where each input point stands on a group form's sheet, as BG_FormCoordinateConstitute.
CREATE TABLE BG_GroupFormCoordinateConstitute (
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
-- A group form's caliber combinations and whether each takes input, as BG_FormInputCaliber.
CREATE TABLE BG_GroupFormInputCaliber (
    cRowId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cCaliberCode1 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode2 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode3 nvarchar(90) NOT NULL DEFAULT (''),
    bInput bit NOT NULL DEFAULT (1)
)
GO
-- A hypothesis placed on a group form, as BG_FormHypothesis.
CREATE TABLE BG_GroupFormHypothesis (
    cFormCode nvarchar(10) NOT NULL,
    iDirection smallint NOT NULL DEFAULT (0),
    iCol int NOT NULL DEFAULT (-1),
    iRow int NOT NULL DEFAULT (-1),
    cHypCode nvarchar(15) NOT NULL
)
GO
