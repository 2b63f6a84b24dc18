-- Budget forms in account 001's year 2024: items FM01 and FM02, and form FM1 (caliber Organ, codes
-- 0101 and 0102) with FM01 and FM02 input in target group 001 and FM02 not input in group 002.
USE UFDATA_001_2024
GO
INSERT INTO BG_Item (cItemCode) VALUES (N'FM01')
INSERT INTO BG_Item (cItemCode) VALUES (N'FM02')
INSERT INTO BG_Form (cFormCode, cFormName, cGenreCode, iFormType, iSource, iMoneyUnit, cDesigner, iRelativeYear, bMakingDutyOrganSame, bDynamic, bListForm, bRowMaking, cCaliberKey1, cCaliberKey2, cCaliberKey3) VALUES (N'FM1', N'Form one', N'G1', 0, 1, 0, N'demo', 0, 0, 0, 0, 0, N'Organ', N'', N'')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'FM1', N'FM01', N'001', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'FM1', N'FM02', N'001', 1, 1)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'FM1', N'FM02', N'002', 0, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'FM1', N'FM01', N'IG', N'B1001', N'Plan', 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'FM1', N'FM02', N'IG', N'B1001', N'Plan', 2)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'FM1', N'FM02', N'IG', N'B1002', N'Other', 3)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'FM1', N'Organ', N'0101', 1)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'FM1', N'Organ', N'0102', 2)
GO
