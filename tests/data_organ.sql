-- The tests' data of organizations, coding rules and custom archives, in account 001's year 2024:
-- organizations 91 (with 9101, 9102, 910201 and 9103 below it) under the Organ rule '222', the sort
-- archive TOSort (rule '22'), the archive TODept whose codes carry a sort code and an organization
-- (organization '' is the own unit 01 of data_archive.sql), and the plain archive TOPlain.
USE ufsystem
GO
INSERT INTO UA_Account (cAcc_Id, cUnitName, cIsCompanyVer) VALUES ('001', N'演示单位', N'0')
GO
USE UFDATA_001_2024
GO
INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule, iSource) VALUES (N'Organ', N'预算机构', N'222', 1)
INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule, iSource) VALUES (N'TOSort', N'TO分类', N'22', 0)
INSERT INTO GradeDef (Keyword, Codingrule) VALUES (N'department', N'22')
INSERT INTO BG_Organ (cOrganCode, cOrganName, bUpOrgan, cOrganClass, cEMail) VALUES (N'91', N'TO总部', 0, N'TO甲', N'hq@to')
INSERT INTO BG_Organ (cOrganCode, cOrganName, bUpOrgan, cOrganClass) VALUES (N'9101', N'TO一部', 1, N'TO乙')
INSERT INTO BG_Organ (cOrganCode, cOrganName, bUpOrgan, cOrganClass) VALUES (N'9102', N'TO二部', 0, N'TO乙')
INSERT INTO BG_Organ (cOrganCode, cOrganName, bUpOrgan, cOrganClass) VALUES (N'910201', N'TO二部一组', 0, N'TO乙')
INSERT INTO BG_Organ (cOrganCode, cOrganName, bUpOrgan, cOrganClass) VALUES (N'9103', N'TO三部', 0, N'TO乙')
-- bob may see 9101 himself; carl sees 910201 through his group G02.
INSERT INTO BG_UserAuth (cUserID, bIsGroup, cFormCode, cDeptCode, cAuth) VALUES (N'bob', 0, N'TOF1', N'9101', N'R')
INSERT INTO BG_UserAuth (cUserID, bIsGroup, cFormCode, cDeptCode, cAuth) VALUES (N'G02', 1, N'TOF1', N'910201', N'R')
INSERT INTO BG_Archive (cKey, cName, cSortKey, iSource) VALUES (N'TOSort', N'TO分类', NULL, 0)
INSERT INTO BG_Archive (cKey, cName, cSortKey, iSource) VALUES (N'TODept', N'TO部门项目', 'TOSort', 1)
INSERT INTO BG_Archive (cKey, cName, cSortKey, iSource) VALUES (N'TOPlain', N'TO普通', NULL, 1)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TODept', N'CD', N'编码', N'Code', 0, 20, 0, 0)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TODept', N'NM', N'名称', N'Name', 0, 50, 0, 1)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TODept', N'SC', N'分类编码', N'SortCode', 0, 20, 0, 2)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TODept', N'SN', N'分类名称', N'SortName', 0, 50, 0, 3)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TODept', N'OC', N'机构编码', N'OrganCode', 0, 20, 0, 4)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TODept', N'ON', N'机构名称', N'OrganName', 0, 50, 0, 5)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TODept', N'G1', N'负责人', N'General', 0, 20, 0, 6)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TOPlain', N'PC', N'编码', N'Code', 0, 20, 0, 0)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TOPlain', N'PN', N'名称', N'Name', 0, 50, 0, 1)
INSERT INTO BG_ArchiveColumn (cKey, cColumnCode, cColumnName, cColumnType, iDataType, iDataLength, iPrecision, iOrder) VALUES (N'TOPlain', N'PG', N'备注', N'General', 0, 50, 0, 2)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TOSort', N'10', N'TO类一', N'', N'', 0)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TOSort', N'1001', N'TO类一甲', N'', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TOSort', N'1002', N'TO类一乙', N'', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TOSort', N'20', N'TO类二', N'', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TODept', N'A1', N'项目A1', N'1001', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TODept', N'A1', N'一部的A1', N'1001', N'9101', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TODept', N'A2', N'项目A2', N'1002', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TOPlain', N'P1', N'TO普通一', N'', N'', 1)
INSERT INTO BG_ArchiveData (cKey, cItemCode, cItemName, cSortCode, cOrganCode, iSource) VALUES (N'TOPlain', N'P2', N'TO普通二', N'', N'', 2)
INSERT INTO BG_ArchiveColumnData (cKey, cItemCode, cColumnCode, cOrganCode, cColumnValue) VALUES (N'TODept', N'A1', N'G1', N'', N'Ann')
INSERT INTO BG_ArchiveColumnData (cKey, cItemCode, cColumnCode, cOrganCode, cColumnValue) VALUES (N'TODept', N'A1', N'G1', N'9101', N'Bob')
INSERT INTO BG_ArchiveColumnData (cKey, cItemCode, cColumnCode, cOrganCode, cColumnValue) VALUES (N'TOPlain', N'P1', N'PG', N'', N'first')
GO
