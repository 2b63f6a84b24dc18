-- Group exchange in the account database: the log of exchanges with other organisations (with the
-- tokens they carry), and the adjustment bills with their lines, of which the group bills (iType 2)
-- merge audited bills (iType 1) of one version; with the forms, items, target names and locale
-- that the bills' reads join.
USE model
GO
-- One row per exchange: the organisation, what was done (cOpType) and when, the files and versions
-- sent, and the token the exchange was started with (cNowToken) or was last given (cNewToken).
CREATE TABLE BG_MutualLog (
    cGLId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cOrganCode nvarchar(18) NOT NULL,
    cLoginDate nvarchar(30) NULL,
    dOperateDate datetime NOT NULL DEFAULT (GETDATE()),
    cEmail nvarchar(100) NULL,
    cOpType nvarchar(50) NOT NULL,
    iAuditAuth smallint NULL,
    FilesName nvarchar(100) NULL,
    cVersion nvarchar(700) NULL,
    cOperater nvarchar(20) NULL,
    cNote ntext NULL,
    cNowToken nvarchar(50) NULL,
    cNewToken nvarchar(50) NULL
)
GO
-- Adjustment bills: iType 1 an organisation's own bill, 2 a group bill that merges bills of type 1
-- (which then hold its code in cGroupBillCode); iState 3 audited, 4 (lower organisations' bills)
-- audited above, 5 a group bill not reported yet, 6 reported.
CREATE TABLE BG_RegulateBill (
    cBillCode nvarchar(22) NOT NULL PRIMARY KEY,
    dRegulateDate datetime NOT NULL,
    cFormCode nvarchar(10) NOT NULL DEFAULT (''),
    cVersionCode nvarchar(20) NOT NULL,
    cOrganCode nvarchar(20) NOT NULL DEFAULT (''),
    cOrganizer nvarchar(20) NULL,
    cSubmit nvarchar(20) NULL,
    cAuditor nvarchar(20) NULL,
    cAuditOpinion nvarchar(1000) NULL,
    iType smallint NOT NULL,
    iState smallint NOT NULL DEFAULT (0),
    cGroupBillCode nvarchar(22) NOT NULL DEFAULT (''),
    cUpOrganCode nvarchar(18) NOT NULL DEFAULT (''),
    tStamp timestamp NOT NULL
)
GO
-- The lines of a bill: the cell of a form (item, target, caliber codes, period; column and row)
-- with its old and new amount (or text) and the reason.
CREATE TABLE BG_RegulateBills (
    cRBId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cBillCode nvarchar(22) NOT NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT BG_Item_BG_RegulateBills_FK REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL CONSTRAINT BG_Target_BG_RegulateBills_FK REFERENCES BG_Target (cTargetCode),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    iPeriodType smallint NOT NULL DEFAULT (0),
    iPeriod smallint NOT NULL DEFAULT (0),
    fOldValue money NULL,
    fNewValue money NULL,
    cOldValue nvarchar(256) NULL,
    cNewValue nvarchar(256) NULL,
    cReason nvarchar(1000) NULL,
    iCol int NULL,
    iRow int NULL,
    cFormCode nvarchar(10) NULL,
    tStamp timestamp NOT NULL
)
GO
-- Adds a log row with its own id and the current time as its operate date.
CREATE PROCEDURE BG_GP_InsertMutualLog
    @cOrganCode nvarchar(18),
    @cLoginDate nvarchar(30),
    @cEmail nvarchar(100),
    @cOpType nvarchar(50),
    @iAuditAuth smallint,
    @FilesName nvarchar(100),
    @version nvarchar(700),
    @operater nvarchar(20),
    @note ntext,
    @nowToken nvarchar(50)
AS
INSERT INTO BG_MutualLog (cGLId, cOrganCode, cLoginDate, dOperateDate, cEmail, cOpType, iAuditAuth,
    FilesName, cVersion, cOperater, cNote, cNowToken)
VALUES (NEWID(), @cOrganCode, @cLoginDate, GETDATE(), @cEmail, @cOpType, @iAuditAuth,
    @FilesName, @version, @operater, @note, @nowToken)
GO
-- The logs of the organisations in a comma-separated list of codes, by organisation, oldest first.
CREATE PROCEDURE BG_GP_GetMutualLogList
    @OrgCodeList nvarchar(4000)
AS
SET NOCOUNT ON
SELECT * FROM BG_MutualLog
WHERE CHARINDEX(N',' + cOrganCode + N',', N',' + @OrgCodeList + N',') > 0
ORDER BY cOrganCode, dOperateDate
GO
-- An organisation's last log of one operation type (none when it has none).
CREATE PROCEDURE BG_GP_GetLastDate
    @cOpType nvarchar(50),
    @cOrganCode nvarchar(18)
AS
SET NOCOUNT ON
SELECT TOP 1 * FROM BG_MutualLog
WHERE cOpType = @cOpType AND cOrganCode = @cOrganCode
ORDER BY dOperateDate DESC
GO
-- Adds a group bill under the next number of the bills numbered by digits alone (ten digits), and
-- gives back that code and the new row's stamp as the reads show it.
CREATE PROCEDURE BG_Regulate_InsertGroupBill
    @cBillCode nvarchar(22) OUTPUT,
    @dRegulateDate datetime,
    @cFormCode nvarchar(10),
    @cVersionCode nvarchar(20),
    @cOrganCode nvarchar(20),
    @cOrganizer nvarchar(20),
    @cSubmit nvarchar(20),
    @cAuditor nvarchar(20),
    @cAuditOpinion nvarchar(1000),
    @iType smallint,
    @iState smallint,
    @cGroupBillCode nvarchar(22),
    @cUpOrganCode nvarchar(18),
    @tStamp varchar(40) OUTPUT
AS
SET NOCOUNT ON
DECLARE @iLast bigint
SELECT @iLast = MAX(CASE WHEN cBillCode NOT LIKE '%[^0-9]%' THEN CAST(cBillCode AS bigint) END)
FROM BG_RegulateBill
SET @cBillCode = RIGHT('0000000000' + CAST(ISNULL(@iLast, 0) + 1 AS varchar(20)), 10)
INSERT INTO BG_RegulateBill (cBillCode, dRegulateDate, cFormCode, cVersionCode, cOrganCode, cOrganizer,
    cSubmit, cAuditor, cAuditOpinion, iType, iState, cGroupBillCode, cUpOrganCode)
VALUES (@cBillCode, @dRegulateDate, @cFormCode, @cVersionCode, @cOrganCode, @cOrganizer,
    @cSubmit, @cAuditor, @cAuditOpinion, @iType, @iState, @cGroupBillCode, @cUpOrganCode)
SELECT @tStamp = CONVERT(nvarchar, CONVERT(money, tStamp), 2) FROM BG_RegulateBill WHERE cBillCode = @cBillCode
GO
