-- The account database's parsed parts of budget formulas, the formulas of summary templates, the
-- calculation flags of versions and units, and the codes of archives with their column values.
-- Made in model, as 2_account.sql.
USE model
GO
-- The language the names of targets and target groups are read in.
-- The codes of an archive. The owner organization's codes are stored with cOrganCode ''.
CREATE TABLE BG_ArchiveData (
    cKey nvarchar(40) NOT NULL,
    cItemCode nvarchar(100) NOT NULL,
    cItemName nvarchar(200) NOT NULL,
    cSortCode nvarchar(50) NULL,
    cOrganCode nvarchar(18) NOT NULL DEFAULT (''),
    iSource smallint NOT NULL DEFAULT (1),
    CONSTRAINT PK_BG_ARCHIVEDATA PRIMARY KEY (cKey, cItemCode, cOrganCode),
    CONSTRAINT FK_BG_ARCHI_REFERENCE_BG_ARCHI_1 FOREIGN KEY (cKey) REFERENCES BG_Archive (cKey)
)
GO
-- The value of one column of an archive for one code of one organization.
CREATE TABLE BG_ArchiveColumnData (
    cKey nvarchar(40) NOT NULL,
    cItemCode nvarchar(100) NOT NULL,
    cColumnCode nvarchar(100) NOT NULL,
    cOrganCode nvarchar(18) NOT NULL DEFAULT (''),
    cColumnValue nvarchar(200) NULL,
    PRIMARY KEY (cKey, cItemCode, cOrganCode, cColumnCode)
)
GO
-- The parsed parts of a budget formula (cPKID), in formula order (iIndex).
CREATE TABLE BG_BudgetFormulaParse (
    cPKID nvarchar(36) NOT NULL,
    iIndex int NOT NULL,
    cExpr nvarchar(400) NULL,
    cVersion nvarchar(50) NULL,
    cItem nvarchar(50) NULL,
    cTarget nvarchar(50) NULL,
    cPeriodType nvarchar(50) NULL,
    cPeriod nvarchar(50) NULL,
    cCaliberKey1 nvarchar(50) NULL,
    cCaliberCode1 nvarchar(120) NULL,
    cCaliberKey2 nvarchar(50) NULL,
    cCaliberCode2 nvarchar(120) NULL,
    cCaliberKey3 nvarchar(50) NULL,
    cCaliberCode3 nvarchar(120) NULL,
    cAccount nvarchar(50) NULL,
    cYear nvarchar(50) NULL,
    tStamp timestamp NOT NULL,
    PRIMARY KEY (cPKID, iIndex),
    CONSTRAINT FK_BG_BudgetFormulaParse_BG_Item FOREIGN KEY (cItem) REFERENCES BG_Item (cItemCode)
)
GO
-- The formula of one cell (iCol, iRow) of a summary template (cSynCode).
CREATE TABLE BG_SynExpr (
    cID uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cSynCode nvarchar(20) NOT NULL,
    iCol int NOT NULL,
    iRow int NOT NULL,
    cExpr nvarchar(3000) NULL,
    tStamp timestamp NOT NULL
)
GO
-- Whether a unit's figures in a version have been calculated; the row with a null cOrganCode
-- stands for the version as a whole.
CREATE TABLE BG_CalcFlag (
    cVersionCode nvarchar(20) NOT NULL,
    cOrganCode nvarchar(18) NULL,
    bCalced bit NOT NULL DEFAULT (0)
)
GO
