-- Forms' styles and the group's forms in account 001's year 2024. Forms CLF1 (monthly), CLF2 (a
-- free list form, its list option naming items CLI1 and CLI2) and CLF3 (an input form), their styles
-- saved (not dirty); their workbooks are made by the tests.
USE UFDATA_001_2024
GO
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, bStyleDirty) VALUES (N'CLF1', N'月度表', 10, 0)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, bListForm, bStyleDirty, cStyleOption) VALUES (N'CLF2', N'自由列表', 15, 1, 0,
    N'<Style><Cols><Col><Title Type="ItemTarget" ItemCode="CLI1" /></Col><Col><Title Type="Text" ItemCode="CLI1" /></Col><Col><Title Type="ItemTarget" ItemCode="CLI2" /></Col></Cols></Style>')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, bStyleDirty) VALUES (N'CLF3', N'录入表', 0, 0)
GO
-- The group's form CLG1 (calibers Organ and the sort archive CLSort, rule '22'), also kept here as
-- a local form of the same code: item CLC1 is input on both in target group 001 (period type 2);
-- the group form takes organs 81 and 82, and combinations 81/71, 81/72 and 82/72 (82/71 taken out
-- of input).
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'CLC1', N'CL收入')
INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule, iSource) VALUES (N'CLSort', N'CL分类', N'22', 1)
INSERT INTO BG_Archive (cKey, cName, cSortKey, iSource) VALUES (N'CLSort', N'CL分类', NULL, 1)
INSERT INTO BG_Form (cFormCode, cFormName, cCaliberKey1, cCaliberKey2) VALUES (N'CLG1', N'集团收入表', N'Organ', N'CLSort')
INSERT INTO BG_FormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'CLG1', N'CLC1', N'001', 1, 2)
INSERT INTO BG_GroupForm (cFormCode, cFormName, cCaliberKey1, cCaliberKey2) VALUES (N'CLG1', N'集团收入表', N'Organ', N'CLSort')
INSERT INTO BG_GroupFormItemTargetGroup (cFormCode, cItemCode, cTargetGroup, bInput, iPeriodType) VALUES (N'CLG1', N'CLC1', N'001', 1, 2)
INSERT INTO BG_GroupFormItemTarget (cFormCode, cItemCode, cItemGroup, cTargetCode, iOrder) VALUES (N'CLG1', N'CLC1', N'G', N'B1300001', 1)
INSERT INTO BG_GroupFormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'CLGO1', N'CLG1', N'81')
INSERT INTO BG_GroupFormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'CLGO2', N'CLG1', N'82')
INSERT INTO BG_GroupFormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2) VALUES (N'CLG1', N'81', N'71')
INSERT INTO BG_GroupFormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2) VALUES (N'CLG1', N'81', N'72')
INSERT INTO BG_GroupFormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2) VALUES (N'CLG1', N'82', N'72')
INSERT INTO BG_GroupFormInputCaliber (cFormCode, cCaliberCode1, cCaliberCode2, bInput) VALUES (N'CLG1', N'82', N'71', 0)
GO
