-- Budget items and their formulas in account 001's year 2024 (codes starting with Q): item Q1 with
-- last-level Q101 and Q102, Q2 (from the group), Q3 (used nowhere), Q4 and Q5; formulas of budget,
-- actual and reference figures on Q101 and Q102; the items and targets of audit formulas QF1 and
-- QF2; Q101 (group 001) and Q5 (group 002) input points of form QF1; Q2 related to Q4 and used by a
-- right.
USE UFDATA_001_2024
GO
INSERT INTO BG_ItemType (cItemTypeCode, cItemTypeName) VALUES (N'QT1', N'Q收入')
INSERT INTO BG_ItemType (cItemTypeCode, cItemTypeName) VALUES (N'QT2', N'Q费用')
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode, bEnd, iSource) VALUES (N'Q1', N'Q销售', N'QT1', 0, 1)
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode, bEnd, iSource) VALUES (N'Q101', N'Q内销', N'QT1', 1, 1)
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode, bEnd, iSource) VALUES (N'Q102', N'Q外销', N'QT1', 1, 1)
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode, bEnd, iSource) VALUES (N'Q2', N'Q管理费', N'QT2', 1, 0)
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode, bEnd, iSource) VALUES (N'Q3', N'Q其他', N'QT1', 1, 1)
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode, bEnd, iSource) VALUES (N'Q4', N'Q关联', N'QT1', 1, 1)
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode, bEnd, iSource) VALUES (N'Q5', N'Q录入', N'QT1', 1, 1)
INSERT INTO BG_BudgetFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, iPeriod, cExpr, cTmpTableName) VALUES (N'QB1', N'Q101', N'B1300001', N'Organ', N'0101', N'', N'', 3, N'GETBG(V01,I01)', N'')
INSERT INTO BG_BudgetFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, iPeriod, cExpr, cTmpTableName) VALUES (N'QB2', N'Q101', N'B1200002', N'Organ', N'0102', N'Project', N'P01', 0, N'1+2', N'')
INSERT INTO BG_BudgetFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriod, cExpr, cTmpTableName) VALUES (N'QB3', N'Q102', N'B1300001', N'Organ', N'0101', 1, N'GETBG(V01,I02)', N'')
INSERT INTO BG_FactFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cExpr) VALUES (N'QA1', N'Q101', N'B2300001', N'Organ', N'0102', N'GETFACT(1)')
INSERT INTO BG_FactFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cExpr) VALUES (N'QA2', N'Q102', N'B2300001', N'Organ', N'0101', N'Project', N'P02', N'GETFACT(2)')
INSERT INTO BG_RefFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cExpr) VALUES (N'QR1', N'Q102', N'L1300001', N'Project', N'P02', N'GETREF(1)')
INSERT INTO BG_RefFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cExpr) VALUES (N'QR2', N'Q101', N'B1300001', N'Organ', N'0101', N'GETREF(2)')
INSERT INTO BG_ItemRelation (iOrder, cLeftItemCode, cRightItemCode) VALUES (1, N'Q2', N'Q4')
INSERT INTO BG_ItemFormulaTarget (cUID, cFormulaUID, cItemCode, cTargetCode) VALUES (N'QU1', N'QF1', N'Q101', N'B1300001')
INSERT INTO BG_ItemFormulaTarget (cUID, cFormulaUID, cItemCode, cTargetCode) VALUES (N'QU2', N'QF1', N'Q102', N'B1200002')
INSERT INTO BG_ItemFormulaTarget (cUID, cFormulaUID, cItemCode, cTargetCode) VALUES (N'QU21', N'QF2', N'Q101', N'B2300001')
INSERT INTO BG_Form (cFormCode, cFormName, cGenreCode, cDesigner, cCaliberKey1) VALUES (N'QF1', N'Q收入表', N'G1', N'demo', N'Organ')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'QF1', N'Q101', N'001', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'QF1', N'Q5', N'002', 1, 0)
INSERT INTO BG_AuthData (cUserID, cRelAuthID, cAuthKey1, cAuthCode1, cAuths) VALUES (N'QUSER', '99999999-0000-0000-0000-000000000001', N'Item', N'Q2', N'1')
GO
