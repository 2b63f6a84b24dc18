-- The archives' data of account 001, year 2024: customers and inventory are sorted, vendors not;
-- departments 01 (own budget body) and 0201 (the body above) are budget bodies; project class 00
-- with its sorts and projects; the group's mappings and the group's archives it has received
-- (<table>_ContraRef); currencies and their fixed rates.
USE UFDATA_001_2024
GO
INSERT INTO AccInformation (cSysID, cID, cName, cValue) VALUES (N'AA', N'1', N'bCustClass', N'True')
INSERT INTO AccInformation (cSysID, cID, cName, cValue) VALUES (N'AA', N'2', N'bGoodClass', N'true')
INSERT INTO AccInformation (cSysID, cID, cName, cValue) VALUES (N'AA', N'3', N'bProvClass', N'False')
INSERT INTO Department (cDepCode, cDepName, iDepGrade, bDepEnd) VALUES (N'01', N'管理部', 1, 0)
INSERT INTO Department (cDepCode, cDepName, iDepGrade, bDepEnd) VALUES (N'0101', N'财务科', 2, 1)
INSERT INTO Department (cDepCode, cDepName, iDepGrade, bDepEnd) VALUES (N'0102', N'人事科', 2, 1)
INSERT INTO Department (cDepCode, cDepName, iDepGrade, bDepEnd) VALUES (N'02', N'销售部', 1, 0)
INSERT INTO Department (cDepCode, cDepName, iDepGrade, bDepEnd) VALUES (N'0201', N'销售一组', 2, 1)
INSERT INTO Department (cDepCode, cDepName, iDepGrade, bDepEnd) VALUES (N'0202', N'销售二组', 2, 1)
INSERT INTO BG_Organ (cOrganCode, cOrganName, bOwner, bParent) VALUES (N'01', N'管理部', 1, 0)
INSERT INTO BG_Organ (cOrganCode, cOrganName, bOwner, bParent) VALUES (N'0201', N'销售一组', 0, 1)
INSERT INTO BG_Organ (cOrganCode, cOrganName, bOwner, bParent) VALUES (N'0202', N'销售二组', 0, 0)
INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES (N'P001', N'张三', N'0101')
INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES (N'P002', N'李四', N'0201')
INSERT INTO CustomerClass (cCCCode, cCCName, iCCGrade, bCCEnd) VALUES (N'01', N'批发', 1, 0)
INSERT INTO CustomerClass (cCCCode, cCCName, iCCGrade, bCCEnd) VALUES (N'0101', N'华东批发', 2, 1)
INSERT INTO CustomerClass (cCCCode, cCCName, iCCGrade, bCCEnd) VALUES (N'02', N'零售', 1, 1)
INSERT INTO Customer (cCusCode, cCusName, cCCCode) VALUES (N'C001', N'华东商贸', N'0101')
INSERT INTO Customer (cCusCode, cCusName, cCCCode) VALUES (N'C002', N'街角小店', N'02')
INSERT INTO Customer (cCusCode, cCusName, cCCCode) VALUES (N'C003', N'华东百货', N'0101')
INSERT INTO VendorClass (cVCCode, cVCName) VALUES (N'01', N'原料')
INSERT INTO Vendor (cVenCode, cVenName, cVCCode) VALUES (N'V001', N'钢厂', N'01')
INSERT INTO InventoryClass (cInvCCode, cInvCName) VALUES (N'01', N'成品')
INSERT INTO Inventory (cInvCode, cInvName, cInvCCode) VALUES (N'I001', N'螺栓', N'01')
INSERT INTO Company (cComCode, cComName, cComAbbName, cAccId, bSeal, bGetData) VALUES (N'001', N'总公司', N'总部', N'001', 0, 1)
INSERT INTO Company (cComCode, cComName, cComAbbName, cAccId, bSeal, bGetData) VALUES (N'002', N'分公司', N'分部', N'002', 1, 0)
INSERT INTO ForeignCurrency (cexch_name, cexch_code, bcal, idec, nerror, iotherused) VALUES (N'美元', N'USD', 1, 2, 0.01, 0)
INSERT INTO ForeignCurrency (cexch_name, cexch_code, bcal, idec, nerror, iotherused) VALUES (N'欧元', N'EUR', 1, 4, 0.001, 0)
INSERT INTO ForeignCurrency (cexch_name, cexch_code, bcal, idec, nerror, iotherused) VALUES (N'港币', N'HKD', 0, 2, NULL, -1)
INSERT INTO exch (cexch_name, itype, iperiod, cdate, nflat) VALUES (N'美元', 4, 1, N'1', 7.126)
INSERT INTO exch (cexch_name, itype, iperiod, cdate, nflat) VALUES (N'美元', 4, 2, N'2', 7.1)
INSERT INTO exch (cexch_name, itype, iperiod, cdate, nflat) VALUES (N'美元', 1, 1, N'2024-01-05', 7.2)
INSERT INTO exch (cexch_name, itype, iperiod, cdate, nflat) VALUES (N'欧元', 4, 1, N'1', 7.81234)
INSERT INTO code (ccode, ccode_name, bdept, bcus) VALUES (N'1122', N'应收账款', 1, 1)
INSERT INTO code (ccode, ccode_name, bperson, bitem, cass_item) VALUES (N'5001', N'研发支出', 1, 1, N'00')
INSERT INTO fitem (citem_class, citem_name) VALUES (N'00', N'研发项目')
INSERT INTO fitem (citem_class, citem_name) VALUES (N'01', N'基建项目')
GO
CREATE TABLE fitemss00class (
    citemccode nvarchar(12) NOT NULL PRIMARY KEY,
    citemcname nvarchar(60) NOT NULL,
    bitemcend bit NOT NULL DEFAULT (1)
)
GO
CREATE TABLE fitemss00 (
    citemcode nvarchar(20) NOT NULL PRIMARY KEY,
    citemname nvarchar(60) NOT NULL,
    citemccode nvarchar(12) NOT NULL
)
GO
INSERT INTO fitemss00class (citemccode, citemcname, bitemcend) VALUES (N'1', N'研发类', 0)
INSERT INTO fitemss00class (citemccode, citemcname, bitemcend) VALUES (N'101', N'新品', 1)
INSERT INTO fitemss00class (citemccode, citemcname, bitemcend) VALUES (N'102', N'改良', 1)
INSERT INTO fitemss00 (citemcode, citemname, citemccode) VALUES (N'A01', N'新品研发', N'101')
INSERT INTO fitemss00 (citemcode, citemname, citemccode) VALUES (N'A02', N'工艺改良', N'102')
INSERT INTO GrpArchCode (ArchID, cArchName) VALUES (1, N'Department')
INSERT INTO GrpArchCode (ArchID, cArchName) VALUES (2, N'ForeignCurrency')
INSERT INTO GrpArchCode (ArchID, cArchName) VALUES (3, N'Fitem')
INSERT INTO GrpArchCode (ArchID, cArchName) VALUES (4, N'fitemss00')
INSERT INTO GrpArchCode (ArchID, cArchName) VALUES (5, N'fitemss00class')
INSERT INTO GrpArchCode (ArchID, cArchName) VALUES (6, N'Customer')
-- Group department G1 maps to two end departments; G2 maps to 02 and, through G21, to 0201 below it.
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (1, N'G1', N'0101')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (1, N'G1', N'0102')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (1, N'G2', N'02')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (1, N'G21', N'0201')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (2, N'USD', N'美元')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (3, N'00', N'00')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (4, N'GA', N'A01')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (5, N'G1', N'101')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (5, N'G1', N'102')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (6, N'GC', N'C001')
INSERT INTO GrpArchContrapose (ArchID, cParentCode, cChildCode) VALUES (6, N'GC', N'C003')
GO
CREATE TABLE Department_ContraRef (cDepCode nvarchar(12) NOT NULL PRIMARY KEY, cDepName nvarchar(60) NOT NULL)
GO
CREATE TABLE fitemss00_ContraRef (citemcode nvarchar(20) NOT NULL PRIMARY KEY, citemname nvarchar(60) NOT NULL, citemccode nvarchar(12) NOT NULL)
GO
CREATE TABLE fitemss00class_ContraRef (citemccode nvarchar(12) NOT NULL PRIMARY KEY, citemcname nvarchar(60) NOT NULL)
GO
INSERT INTO Department_ContraRef (cDepCode, cDepName) VALUES (N'G1', N'集团职能')
INSERT INTO Department_ContraRef (cDepCode, cDepName) VALUES (N'G2', N'集团销售')
INSERT INTO fitemss00_ContraRef (citemcode, citemname, citemccode) VALUES (N'GA', N'集团研发', N'G1')
INSERT INTO fitemss00class_ContraRef (citemccode, citemcname) VALUES (N'G1', N'集团研发类')
GO
