-- Group exchange in account 001, year 2024: exchange logs of organisations GB1 (operation types 1
-- and 2) and GB2; forms, items and target names (target GBT00001 in two languages); adjustment
-- bills of versions V01 and V02 with their lines: own bills (iType 1) GB01..GB05, group bills
-- (iType 2) GB90 (not reported yet, merging GB05) and GB91 (reported, no lines), a bill sent late
-- (02_0001), and bills of the lower organisations of 01 (01_0001..01_0003, 010004).
USE UFDATA_001_2024
GO
INSERT INTO BG_MutualLog (cGLId, cOrganCode, cLoginDate, dOperateDate, cEmail, cOpType, cOperater, cNowToken) VALUES ('6B000000-0000-0000-0000-000000000001', N'GB1', N'2024-01-01', '2024-01-01 10:00:00', N'gb1@x', N'1', N'ann', N'N1')
INSERT INTO BG_MutualLog (cGLId, cOrganCode, cLoginDate, dOperateDate, cEmail, cOpType, cOperater, cNowToken) VALUES ('6B000000-0000-0000-0000-000000000002', N'GB1', N'2024-02-01', '2024-02-01 10:00:00', N'gb1@x', N'1', N'ann', N'N2')
INSERT INTO BG_MutualLog (cGLId, cOrganCode, cLoginDate, dOperateDate, cEmail, cOpType, cOperater, cNowToken) VALUES ('6B000000-0000-0000-0000-000000000003', N'GB1', N'2024-03-01', '2024-03-01 10:00:00', N'gb1@x', N'1', N'bob', N'N3')
INSERT INTO BG_MutualLog (cGLId, cOrganCode, cLoginDate, dOperateDate, cEmail, cOpType, cOperater, cNowToken) VALUES ('6B000000-0000-0000-0000-000000000004', N'GB1', N'2024-01-15', '2024-01-15 10:00:00', N'gb1@x', N'2', N'ann', N'M1')
INSERT INTO BG_MutualLog (cGLId, cOrganCode, cLoginDate, dOperateDate, cEmail, cOpType, cOperater, cNowToken) VALUES ('6B000000-0000-0000-0000-000000000005', N'GB2', N'2024-01-20', '2024-01-20 10:00:00', N'gb2@x', N'1', N'bob', N'K1')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iMoneyUnit, iSource) VALUES (N'GBF1', N'集团调剂表', 0, 2, 0)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iMoneyUnit, iSource) VALUES (N'GBF2', N'Own form', 0, 1, 1)
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'GBI1', N'收入')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'GBI2', N'Costs')
INSERT INTO BG_TargetGroup (cGroupCode) VALUES (N'GB0')
INSERT INTO BG_TargetGroup_Res (cGroupCode, cLangID, cGroupName) VALUES (N'GB0', N'zh-CN', N'调剂指标')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'GBT00001', N'GB0')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'GBT00002', N'GB0')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'GBT00001', N'zh-CN', N'金额', N'金额')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'GBT00001', N'en-US', N'Amount', N'Amount')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'GBT00002', N'zh-CN', N'数量', N'数量')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'GB01', '2024-03-01', N'GBF1', N'V01', N'0101', N'ann', N'ann', N'bob', N'', 1, 3, N'', N'01')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'GB02', '2024-03-02', N'GBF1', N'V01', N'0102', N'carl', N'carl', N'bob', N'', 1, 3, N'', N'01')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'GB03', '2024-03-03', N'GBF2', N'V01', N'0101', N'ann', N'ann', N'bob', N'', 1, 3, N'', N'01')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'GB04', '2024-03-04', N'GBF1', N'V01', N'0101', N'ann', N'', N'', N'', 1, 2, N'', N'01')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'GB05', '2024-02-05', N'GBF1', N'V01', N'0102', N'carl', N'carl', N'bob', N'', 1, 3, N'GB90', N'01')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'GB90', '2024-02-10', N'GBF1', N'V01', N'01', N'demo', N'demo', N'', N'', 2, 5, N'', N'')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'GB91', '2024-01-10', N'', N'V02', N'01', N'demo', N'demo', N'dave', N'fine', 2, 6, N'', N'')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'02_0001', '2024-03-05', N'', N'V01', N'02', N'dave', N'dave', N'dave', N'', 1, 3, N'', N'')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'01_0001', '2024-03-06', N'GBF1', N'V02', N'0103', N'ann', N'ann', N'bob', N'', 1, 3, N'', N'01')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'01_0002', '2024-03-07', N'GBF1', N'V02', N'0104', N'ann', N'ann', N'bob', N'', 1, 4, N'', N'01')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'01_0003', '2024-03-08', N'GBF1', N'V02', N'0104', N'ann', N'', N'', N'', 1, 2, N'', N'01')
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer, cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode) VALUES (N'010004', '2024-03-09', N'GBF1', N'V02', N'0104', N'ann', N'ann', N'bob', N'', 1, 3, N'', N'01')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'GB01', N'GBI1', N'GBT00001', N'Organ', N'0101', 1, 1, 100, 120, N'', N'', N'more sales', 3, 4, N'GBF1')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'GB01', N'GBI2', N'GBT00002', N'Organ', N'0101', 1, 2, 50, 40, N'', N'', N'less', 4, 5, N'GBF1')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'GB02', N'GBI1', N'GBT00001', N'Organ', N'0102', 1, 3, 10, 15, N'', N'', N'', 5, 4, N'GBF1')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'GB05', N'GBI1', N'GBT00001', N'Organ', N'0102', 1, 1, 7, 9, N'', N'', N'', 3, 6, N'GBF1')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'GB90', N'GBI1', N'GBT00001', N'Organ', N'01', 1, 1, 7, 9, N'', N'', N'merged', 3, 6, N'GBF1')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'02_0001', N'GBI2', N'GBT00002', N'Organ', N'02', 1, 4, NULL, NULL, N'a', N'b', N'late', 2, 2, N'')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'01_0001', N'GBI1', N'GBT00001', N'Organ', N'0103', 1, 1, 1, 2, N'', N'', N'', 3, 4, N'GBF1')
INSERT INTO BG_RegulateBills (cBillCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, iPeriodType, iPeriod, fOldValue, fNewValue, cOldValue, cNewValue, cReason, iCol, iRow, cFormCode) VALUES (N'01_0002', N'GBI2', N'GBT00002', N'Organ', N'0104', 1, 2, 3, 4, N'', N'', N'', 4, 5, N'GBF1')
GO
