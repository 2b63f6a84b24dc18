-- Adjustment bills of an organisation (iType 1) in the account database: adding a bill under the
-- next number, and changing a bill's header while its stamp is the one read. The bills, their
-- lines and effects are the tables of 2_account_groupbg.sql and 2_account_updatecode.sql.
USE model
GO
-- Adds a bill under the next number of the bills numbered by digits alone (ten digits), and gives
-- back that code and the new row's stamp as the reads show it.
CREATE PROCEDURE BG_Regulate_InsertBill
    @cBillCode nvarchar(22) OUTPUT,
    @dRegulateDate datetime,
    @cFormCode nvarchar(10),
    @cVersionCode nvarchar(6),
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
-- Changes a bill's header when its stamp is still @tStamp, and gives back the new stamp; a bill
-- changed since (or gone) is left as it is, and @tStamp comes back as it was sent.
CREATE PROCEDURE BG_Regulate_UpdateBill
    @cBillCode nvarchar(22),
    @dRegulateDate datetime,
    @cFormCode nvarchar(10),
    @cVersionCode nvarchar(6),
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
UPDATE BG_RegulateBill SET dRegulateDate = @dRegulateDate, cFormCode = @cFormCode,
    cVersionCode = @cVersionCode, cOrganCode = @cOrganCode, cOrganizer = @cOrganizer, cSubmit = @cSubmit,
    cAuditor = @cAuditor, cAuditOpinion = @cAuditOpinion, iType = @iType, iState = @iState,
    cGroupBillCode = @cGroupBillCode, cUpOrganCode = @cUpOrganCode
WHERE cBillCode = @cBillCode AND RTRIM(CONVERT(nvarchar, CONVERT(money, tStamp), 2)) = @tStamp
IF @@ROWCOUNT > 0
    SELECT @tStamp = CONVERT(nvarchar, CONVERT(money, tStamp), 2) FROM BG_RegulateBill WHERE cBillCode = @cBillCode
GO
