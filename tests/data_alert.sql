-- Alerts, control objects and fetching actual figures in account 001's year 2024 (codes AL..): two
-- alert rules with their items and users; control objects L1 and L2 named in two languages and L3
-- without a name, started or not for control account AL1, with the control data they left; form
-- ALF1 with item AL01 (target group L01, quarters) in two input cells by project and a shown cell
-- of AL02 in its layout, fact formulas on organizations AL1 and AL101, the control rule of AL01 and
-- L01 with its control facts beside one actual row. The forms' organizations come in the tests' own
-- transactions only, as other areas list those of every form. UFDATA_AL1_2024 and UFDATA_AL2_2024
-- are controlled databases, as sql/ makes them.
USE UFDATA_001_2024
GO
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'AL01', N'AL差旅费')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'AL02', N'AL办公费')
INSERT INTO BG_TargetGroup (cGroupCode) VALUES (N'L01')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'AL100L01', N'L01')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'AL200L01', N'L01')
INSERT INTO BG_Alert (cAlertID, iOrder, cMessage, cExpr, bRealTime) VALUES (N'AL-1', 1, N'AL over budget', N'GETBG("AL01")>100', 1)
INSERT INTO BG_Alert (cAlertID, iOrder, cMessage, cExpr, bRealTime) VALUES (N'AL-2', 2, N'AL low', N'GETBG("AL02")<5', 0)
INSERT INTO BG_AlertItem (cAlertID, cItemCode, cTargetCode) VALUES (N'AL-1', N'AL01', N'AL100L01')
INSERT INTO BG_AlertItem (cAlertID, cItemCode, cTargetCode) VALUES (N'AL-1', N'AL02', N'AL100L01')
INSERT INTO BG_AlertItem (cAlertID, cItemCode, cTargetCode) VALUES (N'AL-2', N'AL0', N'AL100L01')
INSERT INTO BG_AlertUser (cAlertID, cUserCode, cAlertMode) VALUES (N'AL-1', N'ann', N'Mail')
INSERT INTO BG_AlertUser (cAlertID, cUserCode, cAlertMode) VALUES (N'AL-1', N'ann', N'Note')
INSERT INTO BG_AlertUser (cAlertID, cUserCode, cAlertMode) VALUES (N'AL-1', N'ALnobody', N'Mail')
INSERT INTO BG_AlertUser (cAlertID, cUserCode, cAlertMode) VALUES (N'AL-2', N'bob', N'Portal')
INSERT INTO BG_CtrlObject (cSysId, iStyle, bIsStart) VALUES (N'L1', 1, 0)
INSERT INTO BG_CtrlObject (cSysId, iStyle, bIsStart) VALUES (N'L2', 2, 0)
INSERT INTO BG_CtrlObject (cSysId, iStyle, bIsStart) VALUES (N'L3', 3, 0)
INSERT INTO BG_CtrlObject_Res (cSysId, cLocalID, cName) VALUES (N'L1', N'zh-CN', N'AL总账')
INSERT INTO BG_CtrlObject_Res (cSysId, cLocalID, cName) VALUES (N'L2', N'zh-CN', N'AL应付')
INSERT INTO BG_CtrlObject_Res (cSysId, cLocalID, cName) VALUES (N'L2', N'en-US', N'AL payables')
INSERT INTO BG_CtrlAccount_Detail (cAccountID, cSysId, bIsStart) VALUES (N'AL1', N'L1', 1)
INSERT INTO BG_CtrlAccount_Detail (cAccountID, cSysId, bIsStart) VALUES (N'AL1', N'L2', 0)
INSERT INTO BG_CtrlObjectDatas (cAccountID, cSysId, cBillCode, cItemCode, cTargetCode, iPeriod, fMoney) VALUES (N'AL1', N'L1', N'ALB1', N'AL01', N'AL200L01', 1, 10)
INSERT INTO BG_CtrlObjectDatas (cAccountID, cSysId, cBillCode, cItemCode, cTargetCode, iPeriod, fMoney) VALUES (N'al1', N'L1', N'ALB2', N'AL01', N'AL200L01', 2, 20)
INSERT INTO BG_CtrlObjectDatas (cAccountID, cSysId, cBillCode, cItemCode, cTargetCode, iPeriod, fMoney) VALUES (N'AL1', N'L2', N'ALB3', N'AL01', N'AL200L01', 1, 30)
INSERT INTO BG_CtrlObjectDatas (cAccountID, cSysId, cBillCode, cItemCode, cTargetCode, iPeriod, fMoney) VALUES (N'AL2', N'L1', N'ALB4', N'AL01', N'AL200L01', 1, 40)
INSERT INTO BG_Organ (cOrganCode, cOrganName) VALUES (N'AL1', N'AL总部')
INSERT INTO BG_Organ (cOrganCode, cOrganName) VALUES (N'AL101', N'AL一部')
INSERT INTO BG_Form (cFormCode, cFormName, bMakingDutyOrganSame, cCaliberKey1, cCaliberKey2) VALUES (N'ALF1', N'AL费用表', 1, N'Organ', N'ALPrj')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'ALF1', N'AL01', N'L01', 1, 1)
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode2) VALUES (N'ALF1', 0, 1, N'A', N'AL01', N'AL100L01', N'P1')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode2) VALUES (N'ALF1', 0, 2, N'A', N'AL01', N'AL100L01', N'P2')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode2) VALUES (N'ALF1', 0, 3, N'A', N'AL02', N'AL100L01', N'P3')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'ALF1', 1, 1, N'A', 1, 1)
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode2) VALUES (N'ALF1', 0, 1, N'B', N'AL01', N'AL100L01', N'P1')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, iPeriodType, iPeriod) VALUES (N'ALF1', 1, 2, N'B', 1, 2)
INSERT INTO BG_FactFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cExpr) VALUES (N'AL-FA', N'AL01', N'AL200L01', N'Organ', N'AL1', N'ALPrj', N'P1', N'', N'', N'FACT(1)')
INSERT INTO BG_FactFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cExpr) VALUES (N'AL-FB', N'AL01', N'AL200L01', N'Organ', N'AL1', N'ALPrj', N'P2', N'', N'', N'FACT(2)')
INSERT INTO BG_FactFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cCaliberKey3, cCaliberCode3, cExpr) VALUES (N'AL-FC', N'AL01', N'AL200L01', N'Organ', N'AL101', N'ALPrj', N'P', N'', N'', N'FACT(3)')
INSERT INTO BG_CtrlRulesMaster (cID, cItemCode, cTargetGroup) VALUES ('A1000000-0000-0000-0000-0000000000A1', N'AL01', N'L01')
INSERT INTO BG_CtrlFactDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, fPeriod1, fPeriod2, fPeriod3) VALUES (N'AL01', N'AL200L01', N'Organ', N'AL101', N'ALPrj', N'P1', 10, 20, 30)
INSERT INTO BG_CtrlFactDatas (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, fPeriod1, fPeriod2, fPeriod3) VALUES (N'AL01', N'AL200L01', N'Organ', N'AL1', N'ALPrj', N'P2', 1, 2, 3)
INSERT INTO BG_FormFactDatas (cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, fPeriod1, fPeriod3) VALUES (N'ALF1', N'AL01', N'AL200L01', N'Organ', N'AL101', N'ALPrj', N'P1', 5, 7)
GO
CREATE DATABASE UFDATA_AL1_2024
GO
CREATE DATABASE UFDATA_AL2_2024
GO
