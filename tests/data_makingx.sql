-- The making jobs' forms in account 001, year 2024: MX01 made by each organ (0201, 0202) with
-- budget cells of item I01 (target 11100001 in periods 1 and 2, text target 11170002) and actual
-- cells (12100001 in period 3, text 12170002); MX02 made once for every organ, its cells kept for
-- organ 01 (I02's target 11100001, and 21100001 preset from it); MX03 a goal form sent down by the
-- group, made by each organ: audited at both organs in V02, at 0201 only in V03 (made at 0202),
-- with the group's figures of V02 and V03; MX04 a dynamic form whose row is project P0101. Each
-- form's cells come from its layout (rows give item and target, columns the period; a column stands
-- in one item group per period it gives); MX03's is the group's too. The states of MX01 and MX02
-- the tests make inside transactions they roll back, and so the organs that draw up the forms
-- (BG_FormOrgan), which other areas' tests count.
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
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX01', 0, 1, N'A', N'I01', N'11100001')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX01', 0, 2, N'A', N'I01', N'11170002')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX01', 0, 4, N'A', N'I01', N'12170002')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'MX01', 1, 1, N'A', 0, 1)
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX01', 0, 1, N'B', N'I01', N'11100001')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'MX01', 1, 2, N'B', 0, 2)
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX01', 0, 3, N'C', N'I01', N'12100001')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'MX01', 1, 1, N'C', 0, 3)
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode1) VALUES (N'MX02', 0, 1, N'A', N'I02', N'11100001', N'01')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode1) VALUES (N'MX02', 0, 2, N'A', N'I02', N'21100001', N'01')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'MX02', 1, 1, N'A', 0, 1)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MX03', N'V02', N'0201', N'bob', N'bob', N'ann', 3, 0, 4)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MX03', N'V02', N'0202', N'bob', N'bob', N'ann', 3, 0, 4)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, iState, iSource, iFormType) VALUES (N'MX03', N'V03', N'0201', N'bob', N'bob', N'ann', 3, 0, 4)
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode, cOrganizer, iState, iSource, iFormType) VALUES (N'MX03', N'V03', N'0202', N'carl', 1, 0, 4)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX03', N'I01', N'001', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX03', N'I01', N'002', 1, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX03', N'I01', N'I01', N'11100001', 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX03', N'I01', N'I01', N'11170002', 2)
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX03', 0, 1, N'A', N'I01', N'11100001')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX03', 0, 2, N'A', N'I01', N'11170002')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'MX03', 1, 1, N'A', 0, 1)
INSERT INTO BG_GroupFormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX03', 0, 1, N'A', N'I01', N'11100001')
INSERT INTO BG_GroupFormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode) VALUES (N'MX03', 0, 2, N'A', N'I01', N'11170002')
INSERT INTO BG_GroupFormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'MX03', 1, 1, N'A', 0, 1)
INSERT INTO BG_GroupForm (cFormCode, cFormName, iFormType, bMakingDutyOrganSame, cCaliberKey1) VALUES (N'MX03', N'目标表', 4, 1, N'Organ')
INSERT INTO BG_GroupFormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX03', N'I01', N'001', 1, 0)
INSERT INTO BG_GroupFormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX03', N'I01', N'002', 1, 0)
INSERT INTO BG_GroupFormBGDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES (N'MX03', N'I01', N'11100001', N'Organ', N'0201', N'', N'', N'', N'', N'V02', 60)
INSERT INTO BG_GroupFormBGDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES (N'MX03', N'I01', N'11100001', N'Organ', N'0202', N'', N'', N'', N'', N'V02', 70)
INSERT INTO BG_GroupFormBGDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES (N'MX03', N'I01', N'11100001', N'Organ', N'0201', N'', N'', N'', N'', N'V03', 80)
INSERT INTO BG_GroupFormBGTextDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1) VALUES (N'MX03', N'I01', N'11170002', N'Organ', N'0201', N'', N'', N'', N'', N'V02', N'目标')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'MX04', N'I01', N'001', 1, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'MX04', N'I01', N'I01', N'11100001', 1)
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode2) VALUES (N'MX04', 0, 1, N'A', N'I01', N'11100001', N'P0101')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'MX04', 1, 1, N'A', 0, 1)
GO
