-- Free forms, their items (projects) and base formulas (BgFormAccess, ProjectAccess, FormulaAccess):
-- items BF1 (parent of BF101, BF102) and BF2; form BFF1 (department, audited, with a zipped style of
-- two item cells) with lines on BF101 and BF2 for department BFD1, query form BFF2 (designed) with a
-- line on BF102, group form BFF3 (a Person caliber in its cells) and group form BFF4 on BF2 for
-- BFD2; base formulas of BF101 and BF102, and BF101's target 1141 related to BF102's 1121.
USE UFDATA_001_2024
GO
INSERT INTO BG_Item (cItemCode, cItemName, bEnd, iSource, iItemType) VALUES (N'BF1', N'BF收入', 0, 1, 1)
INSERT INTO BG_Item (cItemCode, cItemName, bEnd, iSource, iItemType, bDepartment, cCaliberKey1, cCaliberKey2) VALUES (N'BF101', N'BF内销', 1, 1, 1, 1, N'Project', N'Customer')
INSERT INTO BG_Item (cItemCode, cItemName, bEnd, iSource, iItemType) VALUES (N'BF102', N'BF外销', 1, 1, 1)
INSERT INTO BG_Item (cItemCode, cItemName, bEnd, iSource, iItemType, bQuantity) VALUES (N'BF2', N'BF费用', 1, 0, 2, 1)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, cDesign, cPeriod, cAudit, cUnit, bDepartment, iState, cCaliberKey1, cStyle, iConsultYear)
VALUES (N'BFF1', N'BF部门预算', 0, 1, N'demo', N'M', N'demo', N'元', 1, 2, N'Department',
    N'H4sIAAAAAAACA7MJLqnMSbWzcU7NyVHITLFVcnIzNDBUUshLzE0FcZ62tb6c0qCkj6LCCCH/YsvO51NWgOT1ISYBAMPD2SdRAAAA', 2023)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, cDesign, cPeriod, cUnit, bDepartment, iState) VALUES (N'BFF2', N'BF查询表', 1, 1, N'demo', N'Q', N'万元', 0, 1)
INSERT INTO BG_Form (cFormCode, cFormName, iSource, cPeriod, bDepartment, iState, cCaliberKey1, cCaliberKey2) VALUES (N'BFF3', N'BF人员表', 0, N'M', 1, 2, N'Department', N'Person')
INSERT INTO BG_Form (cFormCode, cFormName, iSource, cPeriod, bDepartment, iState, cCaliberKey1) VALUES (N'BFF4', N'BF集团费用', 0, N'Y', 1, 2, N'Department')
INSERT INTO BG_Forms (cFormCode, iDirection, iPosition, cItemCode, iPeriod, cTargetCode, cCaliberKey1, cCaliberCode1) VALUES (N'BFF1', 0, 1, N'BF101', 1, N'1121', N'Department', N'BFD1')
INSERT INTO BG_Forms (cFormCode, iDirection, iPosition, cItemCode, iPeriod, cTargetCode, cCaliberKey1, cCaliberCode1) VALUES (N'BFF1', 0, 2, N'BF2', 1, N'1141', N'Department', N'BFD1')
INSERT INTO BG_Forms (cFormCode, iDirection, iPosition, cItemCode, iPeriod, cTargetCode, cCaliberKey1, cCaliberCode1) VALUES (N'BFF4', 0, 1, N'BF2', 1, N'1141', N'Department', N'BFD2')
INSERT INTO BG_QueryForms (cFormCode, iDirection, iPosition, cItemCode, iPeriod, cTargetCode) VALUES (N'BFF2', 0, 1, N'BF102', 1, N'1121')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode1) VALUES (N'BFF1', 0, 1, N'A', N'BF101', N'1121', N'BFD1')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup) VALUES (N'BFF1', 1, 1, N'A')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode1, cCaliberCode2) VALUES (N'BFF3', 0, 1, N'A', N'BF102', N'1121', N'BFD1', N'BFP1')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup) VALUES (N'BFF3', 1, 1, N'A')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup, cItemCode, cTargetCode, cCaliberCode1) VALUES (N'BFF4', 0, 1, N'A', N'BF2', N'1141', N'BFD2')
INSERT INTO BG_FormCoordinateConstitute (cFormCode, iDirection, iPosition, cItemGroup) VALUES (N'BFF4', 1, 1, N'A')
INSERT INTO BG_TargetGroup (cGroupCode) VALUES (N'BFG')
INSERT INTO BG_Target (cTargetCode, cGroupCode, cLatitudeName3, cLatitudeName4) VALUES (N'1121', N'BFG', N'BF本期', N'发生')
INSERT INTO BG_Target (cTargetCode, cGroupCode, cLatitudeName3, cLatitudeName4) VALUES (N'1141', N'BFG', N'BF期末', N'余额')
INSERT INTO BG_Formula (cItemCode, cTargetCode, cCaliberKey1, cCaliberCode1, cExpression, cClassID, bTypeFlag) VALUES (N'BF101', N'1121', N'Department', N'0101', N'BF101*2', N'C1', 0)
INSERT INTO BG_Formula (cItemCode, cTargetCode, cExpression, bTypeFlag) VALUES (N'BF101', N'1141', N'BF102', 1)
INSERT INTO BG_Formula (cItemCode, cTargetCode, cExpression, bTypeFlag) VALUES (N'BF102', N'1121', N'BF102/2', 1)
INSERT INTO BG_ItemRelation (iOrder, cSourceItem, cRelationItem, cSourceTarget, cRelationTarget) VALUES (1, N'BF101', N'BF102', N'1141', N'1121')
GO
