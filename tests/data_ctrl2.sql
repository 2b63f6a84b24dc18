-- Control rules, their facts and their archive mappings in account 001's year 2024 (the control
-- version V01 comes from data_ctrla.sql): items C2A..C2D, archives C2Dept and C2Prj, target group
-- K2G (actual targets 121..124, budget 112) and group K5G (one control target), form C2F with C2A,
-- C2B and C2C input in K2G. Rule C2A/K2G controls by C2Dept monthly (not started, facts for D1 and
-- D2, a budget for D1), rule C2B/K2G by nothing quarterly (started). Control account C2AC (which the
-- tests add, pointed at the stand-in) maps its archive "department" to C2Dept (its code DEP01 to D1)
-- and "project" to C2Prj, and its subject 660101 to C2A/K2G for department D1; its database
-- UFDATA_902_2024 gives subject 660101 the auxiliary item department, 660103 department and project,
-- and 660102 none.
USE UFDATA_001_2024
GO
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'C2A', N'C2 travel')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'C2B', N'C2 office')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'C2C', N'C2 meals')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'C2D', N'C2 spare')
INSERT INTO BG_Archive (cKey, cName, cSortKey, iSource) VALUES (N'C2Dept', N'C2部门', NULL, 1)
INSERT INTO BG_Archive (cKey, cName, cSortKey, iSource) VALUES (N'C2Prj', N'C2项目', NULL, 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'C2Dept', N'D1', N'Sales', N'', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'C2Dept', N'D2', N'Plant', N'', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'C2Prj', N'P1', N'Road', N'', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'C2Prj', N'P2', N'Bridge', N'', N'', 1)
INSERT INTO BG_TargetGroup (cGroupCode, bPeriodicity, bDefFormula, bTotal, iType, iSource) VALUES (N'K2G', 1, 0, 0, 0, 1)
INSERT INTO BG_TargetGroup (cGroupCode, bPeriodicity, bDefFormula, bTotal, iType, iSource) VALUES (N'K5G', 1, 0, 0, 0, 1)
INSERT INTO BG_TargetGroup_Res (cGroupCode, cLangID, cGroupName) VALUES (N'K2G', N'zh-CN', N'C2费用')
INSERT INTO BG_TargetGroup_Res (cGroupCode, cLangID, cGroupName) VALUES (N'K5G', N'zh-CN', N'C2控制')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'12300K2G', N'K2G')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'12100K2G', N'K2G')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'12200K2G', N'K2G')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'12400K2G', N'K2G')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'11200K2G', N'K2G')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'12500K5G', N'K5G')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName) VALUES (N'12300K2G', N'zh-CN', N'实际发生')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName) VALUES (N'12100K2G', N'zh-CN', N'实际期初')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName) VALUES (N'12200K2G', N'zh-CN', N'实际累计')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName) VALUES (N'12400K2G', N'zh-CN', N'实际实耗')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName) VALUES (N'11200K2G', N'zh-CN', N'预算累计')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName) VALUES (N'12500K5G', N'zh-CN', N'控制项')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, cDesigner, cCaliberKey1, cCaliberKey2, cCaliberKey3) VALUES (N'C2F', N'C2 form', 0, 1, N'demo', N'C2Dept', N'C2Prj', N'')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'C2F', N'C2A', N'K2G', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'C2F', N'C2B', N'K2G', 1, 0)
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'C2F', N'C2C', N'K2G', 1, 0)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'C2F', N'C2A', N'IG', N'11200K2G', N'Budget', 1)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'C2F', N'C2B', N'IG', N'11200K2G', N'Budget', 2)
INSERT INTO BG_FormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, cTargetShowName, iOrder) VALUES (N'C2F', N'C2C', N'IG', N'11200K2G', N'Budget', 3)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'C2F', N'C2Dept', N'D1', 1)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'C2F', N'C2Dept', N'D2', 2)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'C2F', N'C2Prj', N'P1', 1)
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode, iOrder) VALUES (N'C2F', N'C2Prj', N'P2', 2)
INSERT INTO BG_FormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2, cCaliberCode3, bInput) VALUES (N'C2F', N'D1', N'P1', N'', 1)
INSERT INTO BG_FormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2, cCaliberCode3, bInput) VALUES (N'C2F', N'D2', N'P1', N'', 1)
INSERT INTO BG_FormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2, cCaliberCode3, bInput) VALUES (N'C2F', N'D2', N'P2', N'', 1)
INSERT INTO BG_FormBGDatas (cFormCode, cItemCode, cTargetCode, iPeriodType, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cVersionCode, fPeriod1, fPeriod2, fPeriod3, fPeriod4, fPeriod5, fPeriod6, fPeriod7, fPeriod8, fPeriod9, fPeriod10, fPeriod11, fPeriod12)
    VALUES (N'C2F', N'C2A', N'11200K2G', 0, N'C2Dept', N'D1', N'C2Prj', N'P1', N'', N'', N'V01', 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100)
INSERT INTO BG_CtrlRulesMaster (cID, cItemCode, cTargetGroup, iAverageFunction, cCaliberKey1, cCaliberKey2, cCaliberKey3, bStartCtrl) VALUES ('C2000000-0000-0000-0000-00000000000A', N'C2A', N'K2G', 1, N'C2Dept', N'', N'', 0)
INSERT INTO BG_CtrlRulesMaster (cID, cItemCode, cTargetGroup, iAverageFunction, cCaliberKey1, cCaliberKey2, cCaliberKey3, bStartCtrl) VALUES ('C2000000-0000-0000-0000-00000000000B', N'C2B', N'K2G', 1, N'', N'', N'', 1)
INSERT INTO BG_CtrlRulesDetail (cID, cSequenceNum, iPeriod, cTargetCode, iCtrlType, cCtrlSign, fCtrlPoint, iCtrlMode, cCaliberGroupCode) VALUES (N'c2000000-0000-0000-0000-00000000000a', 1, 0, N'12300K2G', 0, N'>', 1, 1, N'')
INSERT INTO BG_CtrlRulesDetail (cID, cSequenceNum, iPeriod, cTargetCode, iCtrlType, cCtrlSign, fCtrlPoint, iCtrlMode, cCaliberGroupCode) VALUES (N'c2000000-0000-0000-0000-00000000000b', 1, 1, N'12300K2G', 0, N'>', 1, 1, N'')
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod2, fPeriod3) VALUES (N'C2-A1', N'C2A', N'12100K2G', N'C2Dept', N'D1', N'', N'', N'', N'', N'0', 0, 0, 0)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod2, fPeriod3) VALUES (N'C2-A2', N'C2A', N'12200K2G', N'C2Dept', N'D1', N'', N'', N'', N'', N'0', 10, 20, 30)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod2, fPeriod3) VALUES (N'C2-A3', N'C2A', N'12300K2G', N'C2Dept', N'D1', N'', N'', N'', N'', N'0', 1, 2, 3)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod2, fPeriod3) VALUES (N'C2-A4', N'C2A', N'12400K2G', N'C2Dept', N'D1', N'', N'', N'', N'', N'0', 0, 0, 0)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod2, fPeriod3) VALUES (N'C2-A5', N'C2A', N'12100K2G', N'C2Dept', N'D2', N'', N'', N'', N'', N'0', 0, 0, 0)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod2, fPeriod3) VALUES (N'C2-A6', N'C2A', N'12200K2G', N'C2Dept', N'D2', N'', N'', N'', N'', N'0', 0, 0, 0)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod2, fPeriod3) VALUES (N'C2-A7', N'C2A', N'12300K2G', N'C2Dept', N'D2', N'', N'', N'', N'', N'0', 5, 0, 0)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod2, fPeriod3) VALUES (N'C2-A8', N'C2A', N'12400K2G', N'C2Dept', N'D2', N'', N'', N'', N'', N'0', 0, 0, 0)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod4) VALUES (N'C2-B1', N'C2B', N'12100K2G', N'', N'', N'', N'', N'', N'', N'1', 0, 0)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod4) VALUES (N'C2-B2', N'C2B', N'12200K2G', N'', N'', N'', N'', N'', N'', N'1', 15, 25)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod4) VALUES (N'C2-B3', N'C2B', N'12300K2G', N'', N'', N'', N'', N'', N'', N'1', 40, 60)
INSERT INTO BG_CtrlFactDatas (cRowID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cPeriod, fPeriod1, fPeriod4) VALUES (N'C2-B4', N'C2B', N'12400K2G', N'', N'', N'', N'', N'', N'', N'1', 0, 0)
INSERT INTO BG_CtrlContradistinguish_Master (cID, cAccountID, cCtrlArchiveKey, cBudgetArchiveKey) VALUES ('C2000000-0000-0000-0000-0000000000C1', N'C2AC', N'department', N'C2Dept')
INSERT INTO BG_CtrlContradistinguish_Master (cID, cAccountID, cCtrlArchiveKey, cBudgetArchiveKey) VALUES ('C2000000-0000-0000-0000-0000000000C2', N'C2AC', N'project', N'C2Prj')
INSERT INTO BG_SubjectContradistinguish_Master (cAccountID, cItemCode, cTargetGroup, cSubjectCode, cCaliberType1, cCaliberCode1, iCtrlDirection, cExplain) VALUES (N'C2AC', N'C2A', N'K2G', N'660101', N'C2Dept', N'D1', 1, N'travel')
INSERT INTO BG_CtrlContradistinguish_Detail (cID, cCtrlArchiveCode, cBudgetArchiveCode) VALUES ('C2000000-0000-0000-0000-0000000000C1', N'DEP01', N'D1')
GO
CREATE DATABASE UFDATA_902_2024
GO
USE UFDATA_902_2024
GO
INSERT INTO AccSubjectAssistant (cSubjectCode, cKeyWord) VALUES (N'660101', N'department')
INSERT INTO AccSubjectAssistant (cSubjectCode, cKeyWord) VALUES (N'660103', N'department')
INSERT INTO AccSubjectAssistant (cSubjectCode, cKeyWord) VALUES (N'660103', N'project')
GO
