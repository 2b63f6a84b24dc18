-- Control rules' parts in account 001's year 2024: two controlled databases, reviewers of items CA01
-- and CA02 (CA01 has a rule on target 00001G01, CA02 none), two archive mappings, the version in force.
USE UFDATA_001_2024
GO
INSERT INTO BG_CtrlAccount (cAccountID, cServerCode, cDataSource, cUserName, cUserPassword, cConnString, IsGroupVer) VALUES (N'A1', N'srv1', N'UFDATA_002_2024', N'sa', N'', N'Data Source=srv1;Initial Catalog=UFDATA_002_2024', 0)
INSERT INTO BG_CtrlAccount (cAccountID, cServerCode, cDataSource, cUserName, cUserPassword, cConnString, IsGroupVer) VALUES (N'A101', N'srv2', N'UFDATA_003_2024', N'u3', N'p3', N'Data Source=srv2;Initial Catalog=UFDATA_003_2024', 1)
INSERT INTO BG_Item (cItemCode, cItemName) VALUES (N'CA01', N'CA费用')
INSERT INTO BG_CtrlRulesMaster (cID, cItemCode) VALUES ('C7A10000-0000-0000-0000-000000000001', N'CA01')
INSERT INTO BG_CtrlRulesDetail (cID, cSequenceNum, iPeriod, cTargetCode, iCtrlType, iCtrlMode) VALUES ('C7A10000-0000-0000-0000-000000000001', 1, 1, N'00001G01', 0, 0)
INSERT INTO BG_CtrlInfoPass (cID, cItemCode, cTargetCode, cOrganCode, cUserID, bGroup, bEmail, bNote, bPortal, cWaitAuditInfo, cAuditInfo, iAssignMode) VALUES ('C7A10000-0000-0000-0000-0000000000A1', N'CA01', N'00001G01', N'O1', N'ann', 0, 1, 0, 1, N'waiting', N'passed', 1)
INSERT INTO BG_CtrlInfoPass (cID, cItemCode, cTargetCode, cOrganCode, cUserID, bGroup, bEmail, bNote, bPortal, cWaitAuditInfo, cAuditInfo, iAssignMode) VALUES ('C7A10000-0000-0000-0000-0000000000A2', N'CA01', N'00002G01', N'O2', N'G02', 1, 0, 1, 0, NULL, NULL, 2)
INSERT INTO BG_CtrlInfoPass (cID, cItemCode, cTargetCode, cOrganCode, cUserID, bGroup, bEmail, bNote, bPortal, cWaitAuditInfo, cAuditInfo, iAssignMode) VALUES ('C7A10000-0000-0000-0000-0000000000A3', N'CA01', N'00003G02', N'O1', N'bob', 0, 0, 0, 0, N'', N'', 0)
INSERT INTO BG_CtrlInfoPass (cID, cItemCode, cTargetCode, cOrganCode, cUserID, bGroup, bEmail, bNote, bPortal, cWaitAuditInfo, cAuditInfo, iAssignMode) VALUES ('C7A10000-0000-0000-0000-0000000000A4', N'CA02', N'00001G01', N'O1', N'ann', 0, 0, 0, 0, N'', N'', 0)
INSERT INTO BG_CtrlContradistinguish_Detail (cID, cCtrlArchiveCode, cBudgetArchiveCode) VALUES ('C7A10000-0000-0000-0000-0000000000D1', N'C100', N'B1')
INSERT INTO BG_CtrlContradistinguish_Detail (cID, cCtrlArchiveCode, cBudgetArchiveCode) VALUES ('C7A10000-0000-0000-0000-0000000000D1', N'C200', N'B1')
INSERT INTO BG_CtrlContradistinguish_Detail (cID, cCtrlArchiveCode, cBudgetArchiveCode) VALUES ('C7A10000-0000-0000-0000-0000000000D1', N'C300', N'B2')
INSERT INTO BG_CtrlContradistinguish_Detail (cID, cCtrlArchiveCode, cBudgetArchiveCode) VALUES ('C7A10000-0000-0000-0000-0000000000D2', N'C100', N'B3')
INSERT INTO BG_CtrlVersion (cVersionCode) VALUES (N'V01')
GO
