-- Codes to rename in account 001's year 2024: archive UCArch's codes UCA1 and UCA2, organs UCO1 and
-- UCO2, items UCI1 and UCI2, hypothesis UCH1; each held in formulas' text and in data rows, and UCA1
-- also under the key Organ, where renaming UCArch's codes must leave it.
USE UFDATA_001_2024
GO
INSERT INTO BG_Item (cItemCode) VALUES (N'UCI1')
INSERT INTO BG_Item (cItemCode) VALUES (N'UCI2')
-- The item code UCI1 is renamed to, already kept among the items, as the formulas' items must be.
INSERT INTO BG_Item (cItemCode) VALUES (N'UCI7')
INSERT INTO BG_Form (cFormCode, cFormName, cCaliberKey1, cCaliberKey2) VALUES (N'UCF1', N'改码表一', N'UCArch', N'Organ')
INSERT INTO BG_Form (cFormCode, cFormName, cCaliberKey1) VALUES (N'UCF2', N'改码表二', N'Organ')
GO
INSERT INTO BG_BudgetFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cExpr)
    VALUES (N'UCBF1', N'UCI1', N'B1300001', N'UCArch', N'UCA1', N'Organ', N'UCA1', N'GETBG("V01","UCI1","B1300001","1","3","UCArch","UCA1")+YSKZSJS("UCI1","B1300001")')
INSERT INTO BG_BudgetFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey3, cCaliberCode3, cExpr)
    VALUES (N'UCBF2', N'UCI2', N'B1300001', N'Organ', N'UCO1', N'UCArch', N'UCA2', N'ROUND(GETBG(预算版本号,"UCI1","B1300001"),2)*SUM("UCI1")')
INSERT INTO BG_FactFormula (cPKID, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cExpr)
    VALUES (N'UCFF1', N'UCI1', N'B1300001', N'UCArch', N'UCA2', N'YSKZSJS("UCI2","B1300001","UCArch","UCA2")')
INSERT INTO BG_Alert (cAlertID, cExpr) VALUES (N'UCAL1', N'IF(GETBG("V01","UCI2","B1300001","1","3","UCArch","UCA2")>YSJSV("UCH1"),1,0)')
INSERT INTO BG_ItemFormula (cUID, cName, cFormula) VALUES (N'UCIF1', N'UC公式', N'YSJSV("UCH1")+GETBG("V01","UCI1","B1300001","1","3","Organ","UCA1")')
GO
INSERT INTO BG_FormBGDatas (cFBDId, cFormCode, cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cCaliberKey2, cCaliberCode2, cVersionCode)
    VALUES ('0C000000-0000-0000-0000-000000000001', N'UCF1', N'UCI2', N'B1300001', N'UCArch', N'UCA2', N'Organ', N'UCO1', N'UCV1')
INSERT INTO BG_AuthData (cUID, cUserID, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2) VALUES ('0C000000-0000-0000-0000-000000000002', N'demo', '0C000000-0000-0000-0000-0000000000A1', N'Item', N'UCI1', N'UCArch', N'UCA1')
INSERT INTO BG_FormCaliber (cFormCode, cCaliberKey, cCaliberCode) VALUES (N'UCF1', N'UCArch', N'UCA1')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cCaliberCode1, cCaliberCode2) VALUES (N'UCF1', 0, 1, N'G1', N'UCI1', N'UCA2', N'UCO1')
INSERT INTO BG_FormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2) VALUES (N'UCF1', N'UCA1', N'UCO2')
INSERT INTO BG_CtrlContradistinguish_Master (cID, cAccountID, cCtrlArchiveKey, cBudgetArchiveKey) VALUES ('0C000000-0000-0000-0000-000000000003', N'001', N'Dept', N'UCArch')
INSERT INTO BG_CtrlContradistinguish_Detail (cID, cCtrlArchiveCode, cBudgetArchiveCode) VALUES ('0C000000-0000-0000-0000-000000000003', N'D01', N'UCA2')
INSERT INTO BG_FormData (cFormCode, cVersionCode, cOrganCode) VALUES (N'UCF2', N'UCV1', N'UCO1')
INSERT INTO BG_MutualLog (cOrganCode, cOpType) VALUES (N'UCO2', N'改码')
INSERT INTO BG_ItemRelation (iOrder, cLeftItemCode, cLeftOrganCode, cRightItemCode, cRightOrganCode) VALUES (9001, N'UCI1', N'UCO1', N'UCI1', N'UCO1')
INSERT INTO BG_SubjectContradistinguish_Master (cAccountID, cItemCode, cTargetGroup, cSubjectCode, cCaliberType1, cCaliberCode1, iCtrlDirection)
    VALUES (N'UC', N'UCI1', N'001', N'UC6601', N'UCArch', N'UCA1', 0)
GO
