-- The making jobs' forms in account 001, year 2024: MX01 made by each organ (0201, 0202) with
-- budget cells of item I01 (target 11100001 in periods 1 and 2, text target 11170002) and actual
-- cells (12100001 in period 3, text 12170002); MX02 made once for every organ, its cells kept for
-- organ 01 (I02's target 11100001, and 21100001 preset from it); MX03 a goal form sent down by the
-- group, made by each organ: audited at both organs in V02, at 0201 only in V03 (made at 0202),
-- with the group's figures of V02 and V03; MX04 a dynamic form whose row is project P0101.
-- Calibers left empty are ''. The states of MX01 and MX02 the tests make inside transactions they
-- roll back, and so the organs that draw up the forms (BG_FormOrgan), which other areas' tests
-- count.
USE UFDATA_001_2024
GO
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, cCaliberKey1) VALUES (N'MX01', N'编制甲表', 0, 1, 1, N'Organ')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, cCaliberKey1) VALUES (N'MX02', N'编制乙表', 0, 1, 0, N'Organ')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, cCaliberKey1) VALUES (N'MX03', N'目标表', 4, 0, 1, N'Organ')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, bDynamic, cCaliberKey1, cCaliberKey2) VALUES (N'MX04', N'项目动态表', 0, 1, 1, 1, N'Organ', N'Project')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX01', N'I01', N'001', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX01', N'I01', N'002', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX02', N'I02', N'001', 1, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX01', N'I01', N'I01', N'11100001', 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX01', N'I01', N'I01', N'11170002', 2)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX02', N'I02', N'I02', N'11100001', 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX02', N'I02', N'I02', N'21100001', 2)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX01', 1, 1, N'I01', 1, 0, N'11100001', N'Organ', N'', N'', N'', N'', N'', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX01', 1, 2, N'I01', 2, 0, N'11100001', N'Organ', N'', N'', N'', N'', N'', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX01', 2, 1, N'I01', 1, 0, N'11170002', N'Organ', N'', N'', N'', N'', N'', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX01', 3, 1, N'I01', 3, 0, N'12100001', N'Organ', N'', N'', N'', N'', N'', 0)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX01', 4, 1, N'I01', 1, 0, N'12170002', N'Organ', N'', N'', N'', N'', N'', 0)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX02', 1, 1, N'I02', 1, 0, N'11100001', N'Organ', N'01', N'', N'', N'', N'', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX02', 2, 1, N'I02', 1, 0, N'21100001', N'Organ', N'01', N'', N'', N'', N'', 0)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MX03', N'V02', N'0201', N'bob', N'bob', N'ann', 3, 0, 4)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MX03', N'V02', N'0202', N'bob', N'bob', N'ann', 3, 0, 4)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MX03', N'V03', N'0201', N'bob', N'bob', N'ann', 3, 0, 4)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, iState, iSource, iFormType) VALUES (N'MX03', N'V03', N'0202', N'carl', 1, 0, 4)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX03', N'I01', N'001', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX03', N'I01', N'002', 1, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX03', N'I01', N'I01', N'11100001', 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX03', N'I01', N'I01', N'11170002', 2)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX03', 1, 1, N'I01', 1, 0, N'11100001', N'Organ', N'', N'', N'', N'', N'', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MX03', 2, 1, N'I01', 1, 0, N'11170002', N'Organ', N'', N'', N'', N'', N'', 1)
INSERT INTO BG_GroupFormBGDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES (N'MX03', N'I01', N'11100001', N'Organ', N'0201', N'', N'', N'', N'', N'V02', 60)
INSERT INTO BG_GroupFormBGDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES (N'MX03', N'I01', N'11100001', N'Organ', N'0202', N'', N'', N'', N'', N'V02', 70)
INSERT INTO BG_GroupFormBGDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES (N'MX03', N'I01', N'11100001', N'Organ', N'0201', N'', N'', N'', N'', N'V03', 80)
INSERT INTO BG_GroupFormBGTextDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES (N'MX03', N'I01', N'11170002', N'Organ', N'0201', N'', N'', N'', N'', N'V02', N'目标')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX04', N'I01', N'001', 1, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX04', N'I01', N'I01', N'11100001', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput, bDynamic) VALUES (N'MX04', 1, 1, N'I01', 1, 0, N'11100001', N'Organ', N'', N'Project', N'P0101', N'', N'', 1, 1)
GO
