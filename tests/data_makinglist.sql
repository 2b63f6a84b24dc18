-- The tests' list forms in account 001, year 2024: ML1 made per duty organ (caliber Organ) with
-- item ML01 on target B1300001 (numbers) and ML02 on B1370001 (text).
-- In V01 (a control version) ML1 has at 0101 a numeric row listed for January (made, order 1)
-- and February (submitted, order 2) and a text row for January (audited, order 1), and at 0102
-- one numeric row for January (made); the 0101 numeric row has its execution row and January's
-- execution list row.
USE UFDATA_001_2024
GO
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'ML01', N'List amount')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'ML02', N'List note')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, bMakingDutyOrganSame, bListForm, cCaliberKey1) VALUES (N'ML1', N'List one', 0, 1, 1, N'Organ')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'ML1', N'ML01', N'001', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'ML1', N'ML02', N'001', 1, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'ML1', N'ML01', N'ML', N'B1300001', 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'ML1', N'ML02', N'ML', N'B1370001', 2)
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1, fPeriod2) VALUES ('10000000-0000-0000-0000-000000000001', N'ML1', N'ML01', N'B1300001', 0, N'Organ', N'0101', N'', N'', N'', N'', N'V01', 10, 20)
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES ('10000000-0000-0000-0000-000000000002', N'ML1', N'ML01', N'B1300001', 0, N'Organ', N'0102', N'', N'', N'', N'', N'V01', 5)
INSERT INTO BG_FormBGTextDatas (cFBDId, cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES ('20000000-0000-0000-0000-000000000001', N'ML1', N'ML02', N'B1370001', 0, N'Organ', N'0101', N'', N'', N'', N'', N'V01', N'new hall')
INSERT INTO BG_FormListBGDatas (cFBDId, iPeriodType, iPeriod, cOrganizer, iState, bIsText, iOrder) VALUES ('10000000-0000-0000-0000-000000000001', 0, 1, N'bob', 0, 0, 1)
INSERT INTO BG_FormListBGDatas (cFBDId, iPeriodType, iPeriod, cOrganizer, cSubmitter, iState, bIsText, iOrder) VALUES ('10000000-0000-0000-0000-000000000001', 0, 2, N'bob', N'bob', 1, 0, 2)
INSERT INTO BG_FormListBGDatas (cFBDId, iPeriodType, iPeriod, cOrganizer, cSubmitter, iState, cAuditor, bIsText, iOrder) VALUES ('20000000-0000-0000-0000-000000000001', 0, 1, N'bob', N'bob', 2, N'ann', 1, 1)
INSERT INTO BG_FormListBGDatas (cFBDId, iPeriodType, iPeriod, cOrganizer, iState, bIsText, iOrder) VALUES ('10000000-0000-0000-0000-000000000002', 0, 1, N'carl', 0, 0, 1)
INSERT INTO BG_FormFactDatas (cFFDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, fPeriod1, fPeriod2) VALUES ('10000000-0000-0000-0000-000000000001', N'ML1', N'ML01', N'B2300001', N'Organ', N'0101', N'', N'', N'', N'', 8, 0)
INSERT INTO BG_FormFactListBGDatas (cFFDId, iPeriodType, iPeriod, bIsText, iOrder) VALUES ('10000000-0000-0000-0000-000000000001', 0, 1, 0, 1)
GO
