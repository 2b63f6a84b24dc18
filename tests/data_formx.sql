-- Forms in account 001's year 2024 for FormAccess, DynamicConstitueAccess and FormOrganItemAccess:
-- items FX01 (parent of FX0101 and FX0102) and FX02, hypotheses FXH1 and FXH2, archive FXArc.
-- FX1: an input form with caliber Organ (codes 0201 and 0202 of data_archive.sql, 02 and 01 only in
-- cells and figures), two item groups, input combinations, a taken combination, hypotheses, layout,
-- cells (the parent code 02 beside 0201) and the items organs 0201 and 0202 show on it.
-- FX2: an analysis form from the group, audited, with a saved style, target columns, condition and
-- FXArc codes. FX3: a dynamic form of FX0102 whose organ is its making organ, with budget figures
-- of V01 (number and text) and V02 only.
USE UFDATA_001_2024
GO
-- The organs' coding rule, unless data loaded before gave it.
IF NOT EXISTS (SELECT * FROM BG_CodeRule WHERE cObjectKey = N'Organ') INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule, iSource) VALUES (N'Organ', N'预算机构', N'222', 1)
INSERT INTO BG_Item (cItemCode, cItemName, bEnd) VALUES (N'FX01', N'Fx travel', 0)
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'FX0101', N'Fx air')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'FX0102', N'Fx rail')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'FX02', N'Fx office')
INSERT INTO BG_Hypothesis (cHypCode, cHypName) VALUES (N'FXH1', N'Growth')
INSERT INTO BG_Hypothesis (cHypCode, cHypName) VALUES (N'FXH2', N'Rate')
INSERT INTO BG_Form (cFormCode, cFormName, cGenreCode, iFormType, iSource, iMoneyUnit, cDesigner, iRelativeYear, cCaliberKey1) VALUES (N'FX1', N'Fx form one', N'FXG', 0, 1, 1, N'demo', 1, N'Organ')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'FX1', N'FX0101', N'001', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'FX1', N'FX02', N'001', 1, 1)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'FX1', N'FX02', N'002', 0, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'FX1', N'FX0101', N'Cost', N'B1300001', N'Plan', 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'FX1', N'FX02', N'Cost', N'B1300001', N'Plan', 2)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'FX1', N'FX02', N'Other', N'B1200002', N'Sum', 3)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'FX1', N'Organ', N'0201', 1)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'FX1', N'Organ', N'0202', 2)
INSERT INTO BG_FormCaliberColumn (cFormCode, cCaliberKey, cColumnName, iOrder) VALUES (N'FX1', N'Organ', N'机构分类', 1)
INSERT INTO BG_DelFormCaliberCombination (cFormCode, cCaliberCode1) VALUES (N'FX1', N'0202')
INSERT INTO BG_FormInputCaliber (cFormCode, cCaliberCode1) VALUES (N'FX1', N'0201')
INSERT INTO BG_FormInputCaliber (cFormCode, cCaliberCode1) VALUES (N'FX1', N'0202')
INSERT INTO BG_FormHypothesis (cFormCode, iDirection, iCol, iRow, cHypCode) VALUES (N'FX1', 0, 2, -1, N'FXH1')
INSERT INTO BG_FormHypothesis (cFormCode, iDirection, iCol, iRow, cHypCode) VALUES (N'FX1', 2, 3, 4, N'FXH2')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, iPeriodType, iPeriod, cCaliberCode1) VALUES (N'FX1', 0, 1, N'Cost', N'FX0101', N'B1300001', 0, 1, N'0201')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, iPeriodType, iPeriod, cCaliberCode1) VALUES (N'FX1', 1, 2, N'Cost', N'FX0101', N'B1300001', 0, 2, N'0202')
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, bInput) VALUES (N'FX1', 1, 1, N'FX0101', 1, 0, N'B1300001', N'Organ', N'0201', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, bInput) VALUES (N'FX1', 2, 1, N'FX0101', 2, 0, N'B1300001', N'Organ', N'0201', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, bInput) VALUES (N'FX1', 1, 2, N'FX0101', 1, 0, N'B1300001', N'Organ', N'0202', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, bInput) VALUES (N'FX1', 3, 1, N'FX02', 1, 0, N'B1200002', N'Organ', N'0201', 0)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, bInput) VALUES (N'FX1', 4, 1, N'FX0101', 1, 0, N'B1300001', N'Organ', N'02', 1)
INSERT INTO BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cVersionCode, iRowID, fPeriod1) VALUES (N'FX1', N'FX0101', N'B1300001', 0, N'Organ', N'0202', N'V01', 1, 5)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, cAuditor, cStyleOption, dFile, iDynamicRefRow, bStyleDirty, iStyleSource) VALUES (N'FX2', N'Fx analysis', 2, 0, N'ann', N'<StyleOption><StartX>3</StartX></StyleOption>', 0x0A0B0C, 4, 0, 1)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'FX2', N'FX02', N'001', 0, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'FX2', N'FX02', N'Cost', N'B0300001', N'Sum', 1)
INSERT INTO BG_Archive (cKey, cName) VALUES (N'FXArc', N'Fx archive')
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'FX2', N'FXArc', N'S1''A1', 1)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'FX2', N'FXArc', N'A2', 2)
INSERT INTO BG_FormTargetColumn (cFormCode, cTargetColumn) VALUES (N'FX2', N'1')
INSERT INTO BG_FormTargetColumn (cFormCode, cTargetColumn) VALUES (N'FX2', N'3')
INSERT INTO BG_FormAnalysisCondition (cFormCode, cVersionCode, iPeriodType, iStartPeriod, iEndPeriod) VALUES (N'FX2', N'V01', 1, 2, 3)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, bDynamic, cCaliberKey1) VALUES (N'FX3', N'Fx dynamic', 0, 1, 1, 1, N'Organ')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'FX3', N'FX0102', N'001', 1, 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'FX3', N'FX0102', N'Cost', N'B1300001', N'Plan', 1)
INSERT INTO BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cVersionCode, iRowID, bDynamic, fPeriod1) VALUES (N'FX3', N'FX0102', N'B1300001', 1, N'Organ', N'0201', N'V01', 1, 1, 10)
INSERT INTO BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cVersionCode, iRowID, bDynamic, fPeriod1) VALUES (N'FX3', N'FX0102', N'B1300001', 1, N'Organ', N'0201', N'V01', 2, 1, 20)
INSERT INTO BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cVersionCode, iRowID, bDynamic, fPeriod1) VALUES (N'FX3', N'FX0102', N'B1300001', 1, N'Organ', N'02', N'V01', 3, 1, 30)
INSERT INTO BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cVersionCode, iRowID, bDynamic, fPeriod1) VALUES (N'FX3', N'FX0102', N'B1300001', 1, N'Organ', N'01', N'V01', 5, 1, 50)
INSERT INTO BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cVersionCode, iRowID, bDynamic, fPeriod1) VALUES (N'FX3', N'FX0102', N'B1300001', 1, N'Organ', N'0202', N'V02', 1, 1, 40)
INSERT INTO BG_FormBGTextDatas (cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cVersionCode, iRowID, bDynamic, fPeriod1) VALUES (N'FX3', N'FX0102', N'B1370001', 1, N'Organ', N'0202', N'V01', 4, 1, N'note')
INSERT INTO BG_FormOrganItem (cFormCode, cOrganCode, cItemCode, bShow) VALUES (N'FX1', N'0201', N'FX0101', 1)
INSERT INTO BG_FormOrganItem (cFormCode, cOrganCode, cItemCode, bShow) VALUES (N'FX1', N'0201', N'FX02', 0)
INSERT INTO BG_FormOrganItem (cFormCode, cOrganCode, cItemCode, bShow) VALUES (N'FX1', N'0202', N'FX02', 0)
GO
