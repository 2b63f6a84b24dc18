-- The making service's data in account 001, year 2024 (codes MS...): items MSI1-MSI3; the budget
-- form MS1 (made per organ, audited by ann) and MS2 (one for every organ), the group's form MSG,
-- the goal form MSA, the execution form MSX, the analysis form MSN and the dynamic form MSD; their
-- cells, budget, text and actual figures of the organs 0201 and 0202 in V02 and V03, the forms'
-- states there, a list row, the group's state of MSG in V01 and the group's input groups. No state
-- is kept in V01 and no form organ is added, since other areas count every one of them.
USE UFDATA_001_2024
GO
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'MSI1', N'材料费')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'MSI2', N'人工费')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'MSI3', N'运费')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, cAuditor, cCaliberKey1) VALUES (N'MS1', N'材料预算表', 0, 1, 1, N'ann', N'Organ')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, cCaliberKey1) VALUES (N'MS2', N'公共预算表', 0, 1, 0, N'Organ')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, cAuditor, cCaliberKey1) VALUES (N'MSG', N'集团材料表', 0, 0, 1, N'ann', N'Organ')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, cAuditor, cCaliberKey1) VALUES (N'MSA', N'目标表', 4, 0, 1, N'ann', N'Organ')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame) VALUES (N'MSX', N'执行表', 1, 0, 1)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame) VALUES (N'MSN', N'材料分析表', 2, 1, 0)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, bMakingDutyOrganSame, bDynamic, bListForm) VALUES (N'MSD', N'运费动态表', 0, 1, 1, 1, 0)
INSERT INTO BG_GroupFormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MSG', N'MSI1', N'001', 1, 0)
INSERT INTO BG_GroupFormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MSA', N'MSI2', N'001', 1, 0)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MS1', 1, 1, N'MSI1', 1, 0, N'11100001', N'Organ', N'02', N'', N'', N'', N'', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MS1', 1, 2, N'MSI1', 1, 0, N'11170002', N'Organ', N'02', N'', N'', N'', N'', 0)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MSA', 1, 1, N'MSI2', 1, 0, N'11100001', N'Organ', N'02', N'', N'', N'', N'', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, bInput) VALUES (N'MSX', 1, 1, N'MSI1', 1, 0, N'11100001', N'Organ', N'0201', N'', N'', N'', N'', 1)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, bInput) VALUES (N'MSN', 1, 1, N'MSI1', 0, 0, N'11100001', N'Organ', N'02', N'', N'', 0)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, bInput) VALUES (N'MSN', 1, 2, N'『SUM』', 1, 0, N'11100001', N'Organ', N'02', N'', N'', 0)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, bInput) VALUES (N'MSN', 2, 1, N'MSI1', 1, 0, N'11100001', N'Organ', N'02', N'Dept', N'『SUM』', 0)
INSERT INTO BG_MKV_BudgetQuery (cFormCode, iRowPos, iColPos, cItemCode, iPeriod, iPeriodType, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, bInput) VALUES (N'MSN', 2, 2, N'MSI1', 2, 0, N'11100001', N'Organ', N'02', N'', N'', 0)
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1, fPeriod2, fPeriod4) VALUES ('D5000000-0000-0000-0000-000000000001', N'MS1', N'MSI1', N'11100001', 0, N'Organ', N'0201', N'', N'', N'', N'', N'V03', 10, 20, 40)
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES ('D5000000-0000-0000-0000-000000000002', N'MS1', N'MSI1', N'11100001', 0, N'Organ', N'0202', N'', N'', N'', N'', N'V03', 5)
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES ('D5000000-0000-0000-0000-000000000003', N'MSA', N'MSI2', N'11100001', 0, N'Organ', N'0201', N'', N'', N'', N'', N'V03', 7)
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, bDynamic, fPeriod1) VALUES ('D5000000-0000-0000-0000-000000000004', N'MSD', N'MSI3', N'11100001', 0, N'Organ', N'0201', N'', N'', N'', N'', N'V02', 1, 1)
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, bDynamic, fPeriod1) VALUES ('D5000000-0000-0000-0000-000000000005', N'MSD', N'MSI3', N'11100001', 0, N'Organ', N'0202', N'', N'', N'', N'', N'V02', 1, 2)
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, bDynamic, fPeriod1) VALUES ('D5000000-0000-0000-0000-000000000006', N'MSD', N'MSI3', N'11100001', 0, N'Organ', N'0201', N'', N'', N'', N'', N'V03', 1, 3)
INSERT INTO BG_FormBGTextDatas (cFBDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1, fPeriod3) VALUES ('E5000000-0000-0000-0000-000000000001', N'MS1', N'MSI1', N'11170002', N'Organ', N'0201', N'', N'', N'', N'', N'V03', N'钢材', N'铝材')
INSERT INTO BG_FormListBGDatas (cFBDId, iPeriodType, iPeriod, cOrganizer, iState, bIsText, iOrder) VALUES ('D5000000-0000-0000-0000-000000000001', 0, 1, N'bob', 1, 0, 1)
INSERT INTO BG_FormFactDatas (cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, fPeriod1) VALUES ('F5000000-0000-0000-0000-000000000001', N'MSX', N'MSI1', N'12100001', N'Organ', N'0201', N'', N'', N'', N'', 8)
INSERT INTO BG_FormFactDatas (cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, fPeriod1) VALUES ('F5000000-0000-0000-0000-000000000002', N'MSX', N'MSI1', N'12100001', N'Organ', N'0202', N'', N'', N'', N'', 4)
INSERT INTO BG_FormFactDatas (cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, fPeriod1) VALUES ('F5000000-0000-0000-0000-000000000003', N'MSD', N'MSI3', N'12100001', N'Organ', N'0201', N'', N'', N'', N'', 6)
INSERT INTO BG_FormFactDatas (cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, fPeriod1) VALUES ('F5000000-0000-0000-0000-000000000004', N'MSD', N'MSI3', N'12100001', N'Organ', N'0202', N'', N'', N'', N'', 9)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MS1', N'V03', N'0201', N'bob', N'bob', N'ann', 3, 1, 0)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MS1', N'V03', N'0202', N'carl', N'carl', N'ann', 4, 1, 0)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, iState, iSource, iFormType) VALUES (N'MS1', N'V02', N'0201', N'bob', 1, 1, 0)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, iState, iSource, iFormType) VALUES (N'MS2', N'V02', N'', N'bob', 1, 1, 0)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MSA', N'V03', N'0201', N'bob', N'bob', N'ann', 3, 0, 4)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MSA', N'V03', N'0202', N'carl', N'carl', N'ann', 4, 0, 4)
INSERT INTO BG_GroupFormData (cFormCode, cVersionCode, cOrganCode, cAuditor, iState) VALUES (N'MSG', N'V01', N'0201', N'dave', 3)
GO
