-- The tests' data: two accounts (001 with the years 2024 and 2025, 002 with 2024), users and
-- groups with rights in them, and the budget versions of account 001's year 2024.
USE ufsystem
GO
INSERT INTO UA_User (cUser_Id, cUser_Name, cPassword) VALUES (N'demo', N'演示', N'secret')
INSERT INTO UA_User (cUser_Id, cUser_Name, cPassword) VALUES (N'ann', N'Ann', N'a')
INSERT INTO UA_User (cUser_Id, cUser_Name, cPassword) VALUES (N'bob', N'Bob', N'b')
INSERT INTO UA_User (cUser_Id, cUser_Name, cPassword) VALUES (N'carl', N'Carl', N'c')
INSERT INTO UA_User (cUser_Id, cUser_Name, cPassword) VALUES (N'dave', N'Dave', N'd')
INSERT INTO UA_Group (cGroup_Id, cGroup_Name) VALUES (N'G01', N'预算管理组')
INSERT INTO UA_Group (cGroup_Id, cGroup_Name) VALUES (N'G02', N'编制组')
INSERT INTO UA_Group (cGroup_Id, cGroup_Name) VALUES (N'G03', N'Readers')
INSERT INTO UA_Role (cGroup_Id, cUser_Id) VALUES (N'G01', N'ann')
INSERT INTO UA_Role (cGroup_Id, cUser_Id) VALUES (N'G02', N'carl')
INSERT INTO UA_Role (cGroup_Id, cUser_Id) VALUES (N'G03', N'ann')
-- 001/2024: demo is administrator himself, ann through G01; bob holds a right himself, carl through G02.
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('001', 2024, N'demo', N'Admin')
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('001', 2024, N'G01', N'Admin')
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('001', 2024, N'bob', N'BG0101')
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('001', 2024, N'G02', N'BG0102')
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('001', 2024, N'G02', N'BG0103')
-- 002/2024: dave is administrator; ann reads through G03. 001/2025: bob only.
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('002', 2024, N'dave', N'Admin')
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('002', 2024, N'G03', N'BG0101')
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('001', 2025, N'bob', N'Admin')
INSERT INTO UA_Period (cAcc_Id, iYear, iId, dBegin, dEnd) VALUES ('001', 2024, 1, '2024-01-01', '2024-01-31')
INSERT INTO UA_Period (cAcc_Id, iYear, iId, dBegin, dEnd) VALUES ('001', 2024, 2, '2024-02-01', '2024-02-29')
INSERT INTO UA_Period (cAcc_Id, iYear, iId, dBegin, dEnd) VALUES ('001', 2025, 1, '2025-01-01', '2025-01-31')
INSERT INTO UA_Period (cAcc_Id, iYear, iId, dBegin, dEnd) VALUES ('002', 2024, 1, '2024-01-01', '2024-01-31')
GO
CREATE DATABASE UFDATA_001_2024
GO
USE UFDATA_001_2024
GO
INSERT INTO BG_Version (cVersionCode, cVersionName, iVersionState, iSource, cVersionRemark) VALUES (N'V01', N'集团版本', 1, 0, N'from the group')
INSERT INTO BG_Version (cVersionCode, cVersionName, iVersionState, iSource, cVersionRemark) VALUES (N'V02', N'Draft', 0, 1, NULL)
INSERT INTO BG_Version (cVersionCode, cVersionName, iVersionState, iSource, cVersionRemark) VALUES (N'V03', N'Plan B', 0, 1, N'second plan')
-- Budget items that several areas' rows use.
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'I01', N'差旅费')
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'I02', N'办公费')
-- Target groups 001 (from the group) and 002 (custom), with names in two languages.
INSERT INTO BG_TargetGroup (cGroupCode, bPeriodicity, bDefFormula, bTotal, iType, iSource) VALUES (N'001', 1, 0, 1, 2, 0)
INSERT INTO BG_TargetGroup (cGroupCode, bPeriodicity, bDefFormula, bTotal, iType, iSource) VALUES (N'002', 0, 1, 0, 1, 1)
INSERT INTO BG_TargetGroup_Res (cGroupCode, cLangID, cGroupName) VALUES (N'001', N'zh-CN', N'收入')
INSERT INTO BG_TargetGroup_Res (cGroupCode, cLangID, cGroupName) VALUES (N'001', N'en-US', N'Income')
INSERT INTO BG_TargetGroup_Res (cGroupCode, cLangID, cGroupName) VALUES (N'002', N'zh-CN', N'费用')
INSERT INTO BG_TargetGroup_Res (cGroupCode, cLangID, cGroupName) VALUES (N'002', N'en-US', N'Expense')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'B1300001', N'001')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'B2300001', N'001')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'L1300001', N'001')
INSERT INTO BG_Target (cTargetCode, cGroupCode) VALUES (N'B1200002', N'002')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'B1300001', N'zh-CN', N'本期预算发生额', N'预算额')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'B1300001', N'en-US', N'Budget amount', N'Budget')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'B2300001', N'zh-CN', N'本期实际发生额', NULL)
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'L1300001', N'zh-CN', N'累计预算发生额', N'累计')
INSERT INTO BG_Target_Res (cTargetCode, cLangID, cTargetName, cTargetAlias) VALUES (N'B1200002', N'zh-CN', N'本期预算累计值', N'')
GO
