-- The tests' data of formulas' parsed parts, summary-template formulas, calculation flags
-- and archive codes, in account 001's year 2024 (versions V01..V03 come from data.sql).
USE UFDATA_001_2024
GO
-- Units 0101, 0102 and 02 fill forms; 01 fills none.
INSERT INTO BG_Organ (cOrganCode, cOrganName) VALUES (N'0101', N'一分厂')
INSERT INTO BG_Organ (cOrganCode, cOrganName) VALUES (N'0102', N'二分厂')
INSERT INTO BG_Organ (cOrganCode, cOrganName) VALUES (N'02', N'销售部')
INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'F01', N'0101')
INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'F01', N'0102')
INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'F02', N'0101')
INSERT INTO BG_FormOrgan (cFormCode, cOrganCode) VALUES (N'F02', N'02')
-- V01 is calculated as a whole and for 0101, not for 0102.
INSERT INTO BG_CalcFlag (cVersionCode, cOrganCode, bCalced) VALUES (N'V01', NULL, 1)
INSERT INTO BG_CalcFlag (cVersionCode, cOrganCode, bCalced) VALUES (N'V01', N'0101', 1)
INSERT INTO BG_CalcFlag (cVersionCode, cOrganCode, bCalced) VALUES (N'V01', N'0102', 0)
-- Formula F-1 has two parsed parts.
INSERT INTO BG_BudgetFormulaParse (cPKID, iIndex, cExpr, cVersion, cItem, cTarget, cPeriodType, cPeriod, cAccount, cYear) VALUES (N'F-1', 0, N'GETBG(V01,I01)', N'V01', N'I01', N'B1300001', N'1', N'3', N'001', N'2024')
INSERT INTO BG_BudgetFormulaParse (cPKID, iIndex, cExpr, cVersion, cItem, cTarget, cPeriodType, cPeriod, cCaliberKey1, cCaliberCode1, cAccount, cYear) VALUES (N'F-1', 1, N'GETBG(V01,I02)', N'V01', N'I02', N'B1300001', N'1', N'3', N'Organ', N'0101', N'001', N'2024')
-- Summary template S1 has two formulas, S2 one.
INSERT INTO BG_SynExpr (cID, cSynCode, iCol, iRow, cExpr) VALUES ('11111111-1111-1111-1111-111111111111', N'S1', 2, 3, N'A1+B1')
INSERT INTO BG_SynExpr (cID, cSynCode, iCol, iRow, cExpr) VALUES ('22222222-2222-2222-2222-222222222222', N'S1', 2, 4, N'A2+B2')
INSERT INTO BG_SynExpr (cID, cSynCode, iCol, iRow, cExpr) VALUES ('33333333-3333-3333-3333-333333333333', N'S2', 1, 1, N'C1')
-- Archive Project: three codes of the owner unit, one general column with values for two of them.
INSERT INTO BG_Archive (cKey, cName, cSortKey, iSource) VALUES (N'Project', N'项目', NULL, 1)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'Project', N'C1', N'负责人', N'General', 0, 20, 0, 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'Project', N'P01', N'Road works', N'', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'Project', N'P02', N'Bridge', N'', N'', 0)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'Project', N'P03', N'Road lights', N'', N'', 1)
INSERT INTO BG_ArchiveColumnData (cKey, cItemCode, cColumnCode, cOrganCode, cColumnValue) VALUES (N'Project', N'P01', N'C1', N'', N'Ann')
INSERT INTO BG_ArchiveColumnData (cKey, cItemCode, cColumnCode, cOrganCode, cColumnValue) VALUES (N'Project', N'P02', N'C1', N'', N'Bob')
GO
