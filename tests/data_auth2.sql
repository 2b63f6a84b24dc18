-- User authorizations, forms' organizations and adjustment bills in account 001, year 2024:
-- organizations A2 > A201 > A20101 and A202; forms A2F1 (input), A2F2 (input list form) and A2F3
-- (analysis), whose organizations the tests give them inside their transactions, as other areas
-- list every form's organizations; authorizations of bob, carl and carl's group G02 (A2U11 lies
-- below A2U1 by its key); items A2I1, A2I2 with fact formulas, targets A2T00001 (in two languages)
-- and A2T00002; bills of version V03: A2B1 (state 2, two lines), A2B2 (audited, one line, two
-- effects).
USE UFDATA_001_2024
GO
INSERT INTO BG_Organ (cOrganCode, cOrganName, cEMail, bUpOrgan, cYear, iSource) VALUES (N'A2', N'A2总部', N'a2@x', 0, N'2024', 0)
INSERT INTO BG_Organ (cOrganCode, cOrganName) VALUES (N'A201', N'A2一部')
INSERT INTO BG_Organ (cOrganCode, cOrganName) VALUES (N'A20101', N'A2一部一组')
INSERT INTO BG_Organ (cOrganCode, cOrganName) VALUES (N'A202', N'A2二部')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iMoneyUnit, cDesigner, iRelativeYear, cCaliberKey1, cCaliberKey3) VALUES (N'A2F1', N'A2收入表', 0, 2, N'ann', 1, N'Organ', N'A2K')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, bListForm, bMakingDutyOrganSame) VALUES (N'A2F2', N'A2 list', 4, 1, 1)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType) VALUES (N'A2F3', N'A2 analysis', 2)
INSERT INTO BG_UserAuth (cUID, cUserID, bIsGroup, cFormCode, cDeptCode, cAuth) VALUES (N'A2U1', N'bob', 0, N'A2F1', N'A201', N'1100000000001')
INSERT INTO BG_UserAuth (cUID, cUserID, bIsGroup, cFormCode, cDeptCode, cAuth) VALUES (N'A2U11', N'bob', 0, N'A2F2', N'A202', N'0110000000000')
INSERT INTO BG_UserAuth (cUID, cUserID, bIsGroup, cFormCode, cDeptCode, cAuth) VALUES (N'A2U2', N'G02', 1, N'A2F1', N'A20101', N'0011')
INSERT INTO BG_UserAuth (cUID, cUserID, bIsGroup, cFormCode, cDeptCode, cAuth) VALUES (N'A2U3', N'carl', 0, N'A2F1', N'A20101', N'1000')
INSERT INTO BG_UserAuth (cUID, cUserID, bIsGroup, cFormCode, cDeptCode, cAuth) VALUES (N'A2U4', N'carl', 0, N'A2F2', N'A201', N'0100')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'A2I1', N'A2收入')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'A2I2', N'A2 costs')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'A2F1', N'A2I1', N'001', 1, 1)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'A2F2', N'A2I2', N'002', 1, 1)
INSERT INTO BG_TargetGroup (cGroupCode) VALUES (N'A20')
INSERT INTO BG_TargetGroup_Res (cGroupCode, cLangID, cGroupName) VALUES (N'A20', N'zh-CN', N'A2指标')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'A2T00001', N'A20')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'A2T00002', N'A20')
INSERT INTO BG_FactFormula (cPKID, cItemCode, cTargetCode) VALUES (N'A2FF1', N'A2I1', N'A2T00001')
INSERT INTO BG_FactFormula (cPKID, cItemCode, cTargetCode) VALUES (N'A2FF2', N'A2I2', N'A2T00002')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'A2T00001', N'zh-CN', N'A2金额', N'金额')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'A2T00001', N'en-US', N'A2 amount', N'Amount')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'A2T00002', N'zh-CN', N'A2数量', N'数量')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'A2B1', '2024-04-01', N'A2F1', N'V03', N'A201', N'bob', N'bob', N'', N'', 1, 2, N'', N'A2')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'A2B2', '2024-05-01', N'A2F1', N'V03', N'A201', N'bob', N'bob', N'ann', N'ok', 1, 3, N'', N'A2')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, iPeriodType, iPeriod, fOldValue, fNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'A2B1', N'A2I1', N'A2T00001', N'Organ', N'A201', N'', N'', N'', N'', 1, 1, 100, 130, N'more', 3, 2, N'A2F1')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, iPeriodType, iPeriod, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'A2B1', N'A2I2', N'A2T00002', N'Organ', N'A201', N'', N'', N'', N'', 1, 2, N'low', N'high', N'', 2, 5, N'A2F1')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, iPeriodType, iPeriod, fOldValue, fNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'A2B2', N'A2I1', N'A2T00001', N'Organ', N'A201', N'', N'', N'', N'', 1, 1, 130, 150, N'again', 3, 2, N'A2F1')
INSERT INTO BG_RegulateEffect (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, iCol, iRow, cFormCode) VALUES (N'A2B2', N'A2I1', N'A2T00001', N'Organ', N'A201', 1, 1, 130, 150, 3, 2, N'A2F1')
INSERT INTO BG_RegulateEffect (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, iCol, iRow, cFormCode) VALUES (N'A2B2', N'A2I1', N'A2T00001', N'Organ', N'A2', 1, 1, 900, 920, 3, 2, N'A2F1')
GO
