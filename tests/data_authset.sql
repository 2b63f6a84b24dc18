-- The rights rows and summary styles of account 001's year 2024. Rights on the controlled objects
-- of data_rights.sql (1111 Form, 2222 Form+Organ, 3333 Organ) and on an Item object (4444) that the
-- tests define themselves: bob's own rows, carl's own row, and rows of the group G02 (carl's).
-- Form AS1 is the one stored form among the codes; styles SY1 (audited) and SY2.
USE UFDATA_001_2024
GO
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, iMoneyUnit) VALUES (N'AS1', N'权限表', 0, 1, 0)
INSERT INTO BG_AuthData (cUID, cUserID, bGroup, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2, cAuthKey3, cAuthCode3, cAuthKey4, cAuthCode4, cAuths)
VALUES ('A5000000-0000-0000-0000-000000000001', N'bob', 0, '11111111-1111-1111-1111-111111111111', N'Form', N'AS1', N'', N'', N'', N'', N'', N'', N'0110000000000000')
INSERT INTO BG_AuthData (cUID, cUserID, bGroup, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2, cAuthKey3, cAuthCode3, cAuthKey4, cAuthCode4, cAuths)
VALUES ('A5000000-0000-0000-0000-000000000002', N'bob', 0, '11111111-1111-1111-1111-111111111111', N'Form', N'AS2', N'', N'', N'', N'', N'', N'', N'1000000000000000')
INSERT INTO BG_AuthData (cUID, cUserID, bGroup, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2, cAuthKey3, cAuthCode3, cAuthKey4, cAuthCode4, cAuths)
VALUES ('A5000000-0000-0000-0000-000000000003', N'G02', 1, '11111111-1111-1111-1111-111111111111', N'Form', N'AS3', N'', N'', N'', N'', N'', N'', N'0001000000000000')
INSERT INTO BG_AuthData (cUID, cUserID, bGroup, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2, cAuthKey3, cAuthCode3, cAuthKey4, cAuthCode4, cAuths)
VALUES ('A5000000-0000-0000-0000-000000000004', N'carl', 0, '11111111-1111-1111-1111-111111111111', N'Form', N'AS3', N'', N'', N'', N'', N'', N'', N'1000000000000000')
INSERT INTO BG_AuthData (cUID, cUserID, bGroup, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2, cAuthKey3, cAuthCode3, cAuthKey4, cAuthCode4, cAuths)
VALUES ('A5000000-0000-0000-0000-000000000005', N'bob', 0, '22222222-2222-2222-2222-222222222222', N'Form', N'AS1', N'Organ', N'AS01', N'', N'', N'', N'', N'1100000000000000')
INSERT INTO BG_AuthData (cUID, cUserID, bGroup, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2, cAuthKey3, cAuthCode3, cAuthKey4, cAuthCode4, cAuths)
VALUES ('A5000000-0000-0000-0000-000000000006', N'G02', 1, '22222222-2222-2222-2222-222222222222', N'Form', N'AS4', N'Organ', N'AS02', N'', N'', N'', N'', N'0100000000001000')
INSERT INTO BG_AuthData (cUID, cUserID, bGroup, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2, cAuthKey3, cAuthCode3, cAuthKey4, cAuthCode4, cAuths)
VALUES ('A5000000-0000-0000-0000-000000000007', N'bob', 0, '33333333-3333-3333-3333-333333333333', N'Organ', N'AS03', N'', N'', N'', N'', N'', N'', N'0000000000001000')
INSERT INTO BG_AuthData (cUID, cUserID, bGroup, cRelAuthID, cAuthKey1, cAuthCode1, cAuthKey2, cAuthCode2, cAuthKey3, cAuthCode3, cAuthKey4, cAuthCode4, cAuths)
VALUES ('A5000000-0000-0000-0000-000000000008', N'bob', 0, '44444444-4444-4444-4444-444444444444', N'Item', N'I01', N'', N'', N'', N'', N'', N'', N'1000000000000100')
INSERT INTO BG_SynStyle (cSynCode, cSynName, bSeason, bMonth, bAudit, iUnitCol, iUnitRow, iFile) VALUES (N'SY1', N'月度汇总', 0, 1, 1, 2, 3, 0x0102)
INSERT INTO BG_SynStyle (cSynCode, cSynName, bSeason, bMonth, bAudit, iUnitCol, iUnitRow, iFile) VALUES (N'SY2', N'季度汇总', 1, 0, 0, 1, 1, NULL)
GO
