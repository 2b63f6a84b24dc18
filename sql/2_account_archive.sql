-- The account's standard archives that budgets take their calibers from (departments, persons,
-- customers, vendors, inventory and their classes, units, currencies, project classes), the
-- caliber types that list them, the group's archive mappings, the account's subjects and the
-- currencies' fixed exchange rates. Created in model, like 2_account.sql.
-- A project class (a row of fitem, say '00') keeps its projects in fitemss<class> and its sorts in
-- fitemss<class>class; those two tables are made when the class is made, so they are not here.
USE model
GO
-- The archives that budgets may use: bSort for graded sort archives, bCaliber for the ones that
-- can be calibers; cArchKey is the archive's name in the group's mappings (GrpArchCode.cArchName).
CREATE TABLE BG_CaliberType (
    cCaliberKey nvarchar(30) NOT NULL PRIMARY KEY,
    cCaliberName nvarchar(60) NOT NULL,
    bSort bit NOT NULL DEFAULT (0),
    bCaliber bit NOT NULL DEFAULT (1),
    cArchKey nvarchar(60) NULL
)
GO
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'Department', N'部门', 1, 1, N'Department')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'Person', N'职员', 0, 1, N'Person')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'CustomerSort', N'客户分类', 1, 1, N'CustomerClass')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'Customer', N'客户', 0, 1, N'Customer')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'VendorSort', N'供应商分类', 1, 1, N'VendorClass')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'Vendor', N'供应商', 0, 1, N'Vendor')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'InventorySort', N'存货分类', 1, 1, N'InventoryClass')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'Inventory', N'存货', 0, 1, N'Inventory')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'EntityUnit', N'单位', 0, 1, N'Department')
INSERT INTO BG_CaliberType (cCaliberKey, cCaliberName, bSort, bCaliber, cArchKey) VALUES (N'ForeignCurrency', N'币种', 0, 0, N'ForeignCurrency')
GO
CREATE TABLE Department (
    cDepCode nvarchar(12) NOT NULL PRIMARY KEY,
    cDepName nvarchar(60) NOT NULL,
    iDepGrade tinyint NOT NULL DEFAULT (1),
    bDepEnd bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE Person (
    cPersonCode nvarchar(20) NOT NULL PRIMARY KEY,
    cPersonName nvarchar(40) NOT NULL,
    cDepCode nvarchar(12) NULL
)
GO
CREATE TABLE CustomerClass (
    cCCCode nvarchar(12) NOT NULL PRIMARY KEY,
    cCCName nvarchar(60) NOT NULL,
    iCCGrade tinyint NOT NULL DEFAULT (1),
    bCCEnd bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE Customer (
    cCusCode nvarchar(20) NOT NULL PRIMARY KEY,
    cCusName nvarchar(98) NOT NULL,
    cCCCode nvarchar(12) NULL
)
GO
CREATE TABLE VendorClass (
    cVCCode nvarchar(12) NOT NULL PRIMARY KEY,
    cVCName nvarchar(60) NOT NULL,
    iVCGrade tinyint NOT NULL DEFAULT (1),
    bVCEnd bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE Vendor (
    cVenCode nvarchar(20) NOT NULL PRIMARY KEY,
    cVenName nvarchar(98) NOT NULL,
    cVCCode nvarchar(12) NULL
)
GO
CREATE TABLE InventoryClass (
    cInvCCode nvarchar(12) NOT NULL PRIMARY KEY,
    cInvCName nvarchar(60) NOT NULL,
    iInvCGrade tinyint NOT NULL DEFAULT (1),
    bInvCEnd bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE Inventory (
    cInvCode nvarchar(20) NOT NULL PRIMARY KEY,
    cInvName nvarchar(60) NOT NULL,
    cInvCCode nvarchar(12) NULL
)
GO
-- The account's units.
CREATE TABLE Company (
    cComCode nvarchar(20) NOT NULL PRIMARY KEY,
    cComName nvarchar(100) NOT NULL,
    cComAbbName nvarchar(60) NULL,
    cAppSrvName nvarchar(60) NULL,
    cUID nvarchar(40) NULL,
    cPWD nvarchar(40) NULL,
    cAccId nvarchar(3) NULL,
    bSeal bit NOT NULL DEFAULT (0),
    bGetData bit NOT NULL DEFAULT (0),
    cComMemo nvarchar(255) NULL,
    cComEmail nvarchar(100) NULL
)
GO
-- Currencies: idec is the number of decimal places of their rates; iotherused -1 marks one out of use.
CREATE TABLE ForeignCurrency (
    cexch_name nvarchar(60) NOT NULL PRIMARY KEY,
    cexch_code nvarchar(8) NOT NULL,
    bcal bit NOT NULL DEFAULT (0),
    idec tinyint NOT NULL DEFAULT (2),
    nerror float NULL,
    iotherused int NOT NULL DEFAULT (0)
)
GO
-- Exchange rates: itype 4 holds the fixed rate of a month (iperiod, also written into cdate).
CREATE TABLE exch (
    cexch_name nvarchar(60) NOT NULL,
    itype tinyint NOT NULL,
    iperiod tinyint NULL,
    cdate nvarchar(10) NULL,
    nflat float NULL
)
GO
-- The account's subjects and the auxiliary archives each one is kept by (cass_item: a project class).
CREATE TABLE code (
    ccode nvarchar(40) NOT NULL PRIMARY KEY,
    ccode_name nvarchar(100) NOT NULL,
    bperson bit NOT NULL DEFAULT (0),
    bcus bit NOT NULL DEFAULT (0),
    bsup bit NOT NULL DEFAULT (0),
    bdept bit NOT NULL DEFAULT (0),
    bitem bit NOT NULL DEFAULT (0),
    cass_item nvarchar(2) NULL
)
GO
-- Project classes.
CREATE TABLE fitem (
    citem_class nvarchar(2) NOT NULL PRIMARY KEY,
    citem_name nvarchar(60) NOT NULL
)
GO
-- The group's archive mappings: each archive (GrpArchCode; 'Fitem' for project classes,
-- 'fitemss<class>' and 'fitemss<class>class' for a class's projects and sorts) maps a group code
-- (cParentCode) to this account's codes (cChildCode).
CREATE TABLE GrpArchCode (
    ArchID int NOT NULL PRIMARY KEY,
    cArchName nvarchar(60) NOT NULL
)
GO
CREATE TABLE GrpArchContrapose (
    ArchID int NOT NULL,
    cParentCode nvarchar(60) NOT NULL,
    cChildCode nvarchar(60) NOT NULL
)
GO
