-- The tests' workflow rights, conditions, keywords, objects and entries in account 001, year
-- 2024, with the coding rules that grade them (none for WF_Entity). The entries stand at the
-- activities of data_workflow.sql: E01 at A01 (ann), E0101 at A0101 (carl, from A01 bob), E02
-- at A02 (ann).
USE UFDATA_001_2024
GO
INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule) VALUES (N'WF_Auth', N'流程权限', N'222')
INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule) VALUES (N'WF_Condition', N'流程条件', N'22')
INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule) VALUES (N'WF_Keyword', N'流程关键字', N'52')
INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule) VALUES (N'WF_Object', N'流程对象', N'22')
INSERT INTO BG_WF_Auth (cAuthID, cAuthName, cSupAuthID, iOrder, iDigit, bEndGrade) VALUES (N'BG', N'预算', N'', 1, 2, 0)
INSERT INTO BG_WF_Auth (cAuthID, cAuthName, cSupAuthID, iOrder, iDigit, bEndGrade) VALUES (N'BG01', N'审批', N'BG', 3, 4, 0)
INSERT INTO BG_WF_Auth (cAuthID, cAuthName, cSupAuthID, iOrder, iDigit, bEndGrade) VALUES (N'BG0101', N'审核', N'BG01', 2, 6, 1)
INSERT INTO BG_WF_Condition (cConditionID, cConditionName, cAssemblyName, cClassName, cMethod, cParams, bShow) VALUES (N'C1', N'Amount', N'Budget.Rules', N'Budget.Rules.Amount', N'Over', N'1000', 1)
INSERT INTO BG_WF_Condition (cConditionID, cConditionName, cAssemblyName, cClassName, cMethod, cParams, bShow) VALUES (N'C101', N'Big amount', N'Budget.Rules', N'Budget.Rules.Amount', N'Over', NULL, 0)
INSERT INTO BG_WF_Condition (cConditionID, cConditionName, cAssemblyName, cClassName, cMethod) VALUES (N'C2', N'Account', N'Budget.Rules', N'Budget.Rules.Organ', N'IsOrgan')
INSERT INTO BG_WF_Keyword (cKey, cName, cTable, cCodeField, cNameField, bIsDynamicCreate) VALUES (N'Organ', N'部门', N'BG_Organ', N'cOrganCode', N'cOrganName', 0)
INSERT INTO BG_WF_Keyword (cKey, cName, cTable, cCodeField, cNameField, bIsDynamicCreate) VALUES (N'Organ01', N'分厂', N'BG_Organ', N'cOrganCode', N'cOrganName', 1)
INSERT INTO BG_WF_Keyword (cKey, cName, cTable, cCodeField, cNameField) VALUES (N'Items', N'项目', N'BG_Item', N'cItemCode', N'cItemName')
INSERT INTO BG_WF_Object (cObjID, cObjName, cCreateMode, bStart) VALUES (N'BG', N'预算', 1, 1)
INSERT INTO BG_WF_Object (cObjID, cObjName, cCreateMode, bStart) VALUES (N'RG', N'调整', 2, 0)
INSERT INTO BG_WF_Object (cObjID, cObjName, cCreateMode, bStart) VALUES (N'BG01', N'编制', 0, 0)
INSERT INTO BG_WF_Entity (cPKID, cTaskID, cDataKey, cCurActPKID, cCurUserID, cKey1, cCode1, cKey2, cCode2, cKey3, cCode3, iState) VALUES (N'E01', N'T1', N'V01|01|F1', N'A01', N'ann', N'Version', N'V01', N'Organ', N'01', N'Form', N'F1', 1)
INSERT INTO BG_WF_Entity (cPKID, cTaskID, cDataKey, bIsJoin, cCurActPKID, cCurUserID, cSrcActPKID, cSrcUserID, cKey1, cCode1, cKey2, cCode2, cKey3, cCode3, iState) VALUES (N'E0101', N'T1', N'V01|02|F1', 1, N'A0101', N'carl', N'A01', N'bob', N'Version', N'V01', N'Organ', N'02', N'Form', N'F1', 2)
INSERT INTO BG_WF_Entity (cPKID, cTaskID, cDataKey, cCurActPKID, cCurUserID, cKey4, cCode4) VALUES (N'E02', N'T2', N'R001', N'A02', N'ann', N'Regulate', N'R001')
GO
