-- The example's data: one account (001, year 2024) with a user, a group and three versions.
USE ufsystem
GO
INSERT INTO UA_User (cUser_Id, cUser_Name, cPassword) VALUES (N'demo', N'Demo', N'secret')
INSERT INTO UA_User (cUser_Id, cUser_Name, cPassword) VALUES (N'lee', N'Lee', N'lee')
INSERT INTO UA_Group (cGroup_Id, cGroup_Name) VALUES (N'G01', N'预算编制组')
INSERT INTO UA_Role (cGroup_Id, cUser_Id) VALUES (N'G01', N'lee')
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('001', 2024, N'demo', N'Admin')
INSERT INTO UA_HoldAuth (cAcc_Id, iYear, cUser_Id, cAuth_Id) VALUES ('001', 2024, N'G01', N'BG0101')
INSERT INTO UA_Period (cAcc_Id, iYear, iId, dBegin, dEnd) VALUES ('001', 2024, 1, '2024-01-01', '2024-12-31')
GO
CREATE DATABASE UFDATA_001_2024
GO
USE UFDATA_001_2024
GO
INSERT INTO BG_Version (cVersionCode, cVersionName, iVersionState, iSource, cVersionRemark) VALUES (N'01', N'集团预算', 1, 0, N'')
INSERT INTO BG_Version (cVersionCode, cVersionName, iVersionState, iSource, cVersionRemark) VALUES (N'02', N'Draft', 0, 1, N'')
INSERT INTO BG_Version (cVersionCode, cVersionName, iVersionState, iSource, cVersionRemark) VALUES (N'03', N'Forecast', 0, 1, N'')
GO
