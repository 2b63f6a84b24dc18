-- The control-rule parts of account 001/2024: two caliber groups with their combinations, the
-- lines of two rules, subject mappings in two control accounts, and actual-spending rows.
USE UFDATA_001_2024
GO
INSERT INTO BG_CtrlRulesCaliberGroup_Master (cCode, cName, cCaliberKey1, cCaliberKey2, cCaliberKey3) VALUES (N'CG01', N'部门项目组', N'Dept', N'Project', N'')
INSERT INTO BG_CtrlRulesCaliberGroup_Master (cCode, cName, cCaliberKey1, cCaliberKey2, cCaliberKey3) VALUES (N'CG02', N'Projects', N'Project', NULL, NULL)
INSERT INTO BG_CtrlRulesCaliberGroup_Detail (cCode, cCaliberCode1, cCaliberCode2, cCaliberCode3) VALUES (N'CG01', N'D01', N'P01', NULL)
INSERT INTO BG_CtrlRulesCaliberGroup_Detail (cCode, cCaliberCode1, cCaliberCode2, cCaliberCode3) VALUES (N'CG01', N'D02', N'P01', NULL)
INSERT INTO BG_CtrlRulesCaliberGroup_Detail (cCode, cCaliberCode1, cCaliberCode2, cCaliberCode3) VALUES (N'CG02', N'P02', NULL, NULL)
INSERT INTO BG_CtrlRulesDetail (cID, cSequenceNum, iPeriod, cTargetCode, iCtrlType, cCtrlSign, fCtrlPoint, iCtrlMode, cCaliberGroupCode) VALUES (N'RULE-A', 1, 3, N'T0100001', 1, N'>', 0.8, 0, N'CG01')
INSERT INTO BG_CtrlRulesDetail (cID, cSequenceNum, iPeriod, cTargetCode, iCtrlType, cCtrlSign, fCtrlPoint, iCtrlMode, cCaliberGroupCode) VALUES (N'RULE-B', 1, 1, N'T0100001', 0, N'>=', 1, 1, NULL)
INSERT INTO BG_CtrlRulesDetail (cID, cSequenceNum, iPeriod, cTargetCode, iCtrlType, cCtrlSign, fCtrlPoint, iCtrlMode, cCaliberGroupCode) VALUES (N'RULE-B', 2, 2, N'T0200001', 0, N'>', 1.2, 1, N'CG02')
INSERT INTO BG_SubjectContradistinguish_Master (cAccountID, cItemCode, cTargetGroup, cSubjectCode, cCaliberType1, cCaliberCode1, iCtrlDirection, cExplain) VALUES (N'A1', N'I01', N'001', N'1001', N'Dept', N'D01', 1, N'cash')
INSERT INTO BG_SubjectContradistinguish_Master (cAccountID, cItemCode, cTargetGroup, cSubjectCode, iCtrlDirection, cExplain) VALUES (N'A1', N'I01', N'001', N'100201', 0, NULL)
INSERT INTO BG_SubjectContradistinguish_Master (cAccountID, cItemCode, cTargetGroup, cSubjectCode, iCtrlDirection, cExplain) VALUES (N'A1', N'I02', N'001', N'2201', 1, N'wages')
INSERT INTO BG_SubjectContradistinguish_Master (cAccountID, cItemCode, cTargetGroup, cSubjectCode, iCtrlDirection, cExplain) VALUES (N'A2', N'I01', N'001', N'1001', 1, N'cash')
INSERT INTO BG_CtrlFactDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cPeriod, fPeriod1) VALUES (N'I01', N'T0100001', N'Dept', N'D01', N'1', 100)
INSERT INTO BG_CtrlFactDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cPeriod) VALUES (N'I0101', N'T0100001', N'Dept', N'D02', N'Project', N'P01', N'3')
INSERT INTO BG_CtrlFactDatas (cItemCode, cTargetCode, cPeriod) VALUES (N'I01', N'T0200001', N'1')
INSERT INTO BG_CtrlFactDatas (cItemCode, cTargetCode, cPeriod) VALUES (N'I02', N'T0100001', N'1')
GO
