-- Budget making in the account database: the forms, the cells and item/target groups of their
-- layouts, the budget, actual and text figures, the forms' states per version and organ (made,
-- submitted, audited, released) with the group's states, audit snapshots, and the hypothesis
-- values kept at submit; the procedures that audit, submit and release forms.
-- Form states (iState): 1 made (saved), 2 submitted, 3 audited, 4 released.
USE model
GO
-- The targets of each form with their group, input flag and period type.
CREATE VIEW BG_MKV_Target AS
SELECT t.cFormCode, t.cItemCode, t.cTargetCode, g.cTargetGroup, g.bInput, g.iPeriodType
FROM BG_FormItemTarget t INNER JOIN BG_FormItemTargetGroup g
    ON g.cFormCode = t.cFormCode AND g.cItemCode = t.cItemCode AND g.cTargetGroup = RIGHT(t.cTargetCode, 3)
GO
-- The headers of the forms' layouts as the designer saves them: the account's own (bGroup 0,
-- BG_FormCoordinateConstitute) beside the group's (bGroup 1, BG_GroupFormCoordinateConstitute).
CREATE VIEW BG_MKV_LayoutHeader AS
SELECT CAST(0 AS bit) AS bGroup, * FROM BG_FormCoordinateConstitute
UNION ALL
SELECT CAST(1 AS bit), * FROM BG_GroupFormCoordinateConstitute
GO
-- The cells of each layout: a row header (iDirection 0) at iRowPos crossed with a column header
-- (iDirection 1) at iColPos of the same form and item group, each part (item, target, target
-- column, period with its type, caliber codes) from the header that gives it ('' or NULL where a
-- header leaves it out). A header with no header of its group across gives no cell; where both
-- give a part, only a crossing that gives it alike is a cell; one that names no period is period 1
-- of type 0.
CREATE VIEW BG_MKV_LayoutCell AS
SELECT r.bGroup, r.cFormCode, r.iPosition AS iRowPos, c.iPosition AS iColPos,
    CASE WHEN r.cItemCode = N'' THEN c.cItemCode ELSE r.cItemCode END AS cItemCode,
    CASE WHEN r.cTargetCode = N'' THEN c.cTargetCode ELSE r.cTargetCode END AS cTargetCode,
    CASE WHEN r.cColumnCode = N'' THEN c.cColumnCode ELSE r.cColumnCode END AS cColumnCode,
    CASE WHEN r.iPeriod IS NULL THEN ISNULL(c.iPeriod, 1) ELSE r.iPeriod END AS iPeriod,
    CASE WHEN r.iPeriod IS NULL THEN ISNULL(c.iPeriodType, 0) ELSE r.iPeriodType END AS iPeriodType,
    CASE WHEN r.cCaliberCode1 = N'' THEN c.cCaliberCode1 ELSE r.cCaliberCode1 END AS cCaliberCode1,
    CASE WHEN r.cCaliberCode2 = N'' THEN c.cCaliberCode2 ELSE r.cCaliberCode2 END AS cCaliberCode2,
    CASE WHEN r.cCaliberCode3 = N'' THEN c.cCaliberCode3 ELSE r.cCaliberCode3 END AS cCaliberCode3
FROM BG_MKV_LayoutHeader r INNER JOIN BG_MKV_LayoutHeader c
    ON c.bGroup = r.bGroup AND c.cFormCode = r.cFormCode AND c.cItemGroup = r.cItemGroup AND c.iDirection = 1
WHERE r.iDirection = 0
    AND (r.cItemCode = N'' OR c.cItemCode = N'' OR r.cItemCode = c.cItemCode)
    AND (r.cTargetCode = N'' OR c.cTargetCode = N'' OR r.cTargetCode = c.cTargetCode)
    AND (r.cColumnCode = N'' OR c.cColumnCode = N'' OR r.cColumnCode = c.cColumnCode)
    AND (r.iPeriod IS NULL OR c.iPeriod IS NULL OR r.iPeriod = c.iPeriod AND r.iPeriodType = c.iPeriodType)
    AND (r.cCaliberCode1 = N'' OR c.cCaliberCode1 = N'' OR r.cCaliberCode1 = c.cCaliberCode1)
    AND (r.cCaliberCode2 = N'' OR c.cCaliberCode2 = N'' OR r.cCaliberCode2 = c.cCaliberCode2)
    AND (r.cCaliberCode3 = N'' OR c.cCaliberCode3 = N'' OR r.cCaliberCode3 = c.cCaliberCode3)
GO
-- The cells of each form's layout (BG_MKV_LayoutCell of BG_FormCoordinateConstitute, as the
-- designer saves it) that name an item and a target. The caliber keys are the form's; bInput is
-- the input flag of the cell's item and target group (the target's last three characters); these
-- cells are kept for every version and not dynamic.
CREATE VIEW BG_MKV_BudgetQuery AS
SELECT q.cFormCode, q.iRowPos, q.iColPos, q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode, q.cColumnCode,
    f.cCaliberKey1, q.cCaliberCode1, f.cCaliberKey2, q.cCaliberCode2, f.cCaliberKey3, q.cCaliberCode3,
    ISNULL(g.bInput, CAST(0 AS bit)) AS bInput, CAST(0 AS bit) AS bDynamic, CAST(NULL AS nvarchar(6)) AS cVersionCode
FROM BG_MKV_LayoutCell q INNER JOIN BG_Form f ON f.cFormCode = q.cFormCode
    LEFT JOIN BG_FormItemTargetGroup g ON g.cFormCode = q.cFormCode AND g.cItemCode = q.cItemCode AND g.cTargetGroup = RIGHT(q.cTargetCode, 3)
WHERE q.bGroup = 0 AND q.cItemCode <> N'' AND q.cTargetCode <> N''
GO
-- The cells of the analysis forms and audit tables (iFormType 2 and 3).
CREATE VIEW BG_MKV_AnalyQuery AS
SELECT q.* FROM BG_MKV_BudgetQuery q INNER JOIN BG_Form f ON f.cFormCode = q.cFormCode
WHERE f.iFormType IN (2, 3)
GO
-- The budget figures in text (targets whose fourth character is 7), shaped as BG_FormBGDatas.
CREATE TABLE BG_FormBGTextDatas (
    cFBDId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NULL,
    cItemCode nvarchar(20) NOT NULL CONSTRAINT BG_Item_BG_FormBgTextDatas_FK REFERENCES BG_Item (cItemCode),
    cTargetCode nchar(8) NOT NULL CONSTRAINT BG_Target_BG_FormBgTextDatas_FK REFERENCES BG_Target (cTargetCode),
    iPeriodType smallint NOT NULL DEFAULT (0),
    cCaliberKey1 nvarchar(20) NULL,
    cCaliberCode1 nvarchar(90) NULL,
    cCaliberKey2 nvarchar(20) NULL,
    cCaliberCode2 nvarchar(90) NULL,
    cCaliberKey3 nvarchar(20) NULL,
    cCaliberCode3 nvarchar(90) NULL,
    cVersionCode nvarchar(6) NOT NULL,
    iRowID int NULL,
    bDynamic bit NOT NULL DEFAULT (0),
    fPeriod1 nvarchar(256) NULL, fPeriod2 nvarchar(256) NULL, fPeriod3 nvarchar(256) NULL,
    fPeriod4 nvarchar(256) NULL, fPeriod5 nvarchar(256) NULL, fPeriod6 nvarchar(256) NULL,
    fPeriod7 nvarchar(256) NULL, fPeriod8 nvarchar(256) NULL, fPeriod9 nvarchar(256) NULL,
    fPeriod10 nvarchar(256) NULL, fPeriod11 nvarchar(256) NULL, fPeriod12 nvarchar(256) NULL
)
GO
-- The state of a form in a version for an organ ('' when the form is one for every organ): who
-- made, submitted and audited it, when it was audited, the auditor's opinion, and when it was
-- last made (saved).
CREATE TABLE BG_FormData (
    cFormDataId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cVersionCode nvarchar(6) NOT NULL,
    cOrganCode nvarchar(20) NULL,
    cOrganizer nvarchar(20) NULL,
    cSubmit nvarchar(20) NULL,
    cAuditor nvarchar(20) NULL,
    cAuditOpinion nvarchar(255) NULL,
    iSource smallint NULL,
    iState smallint NOT NULL DEFAULT (1),
    iFormType smallint NOT NULL DEFAULT (0),
    dAuditDate datetime NULL,
    dMakingDate datetime NULL DEFAULT (GETDATE())
)
GO
-- The group's states of its forms, shaped as BG_FormData, in versions that exist (a version's
-- states go with it).
CREATE TABLE BG_GroupFormData (
    cFormDataId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cVersionCode nvarchar(20) NOT NULL CONSTRAINT FK_BG_GroupFormData_BG_Version REFERENCES BG_Version (cVersionCode) ON DELETE CASCADE,
    cOrganCode nvarchar(20) NULL,
    cOrganizer nvarchar(20) NULL,
    cSubmit nvarchar(20) NULL,
    cAuditor nvarchar(20) NULL,
    cAuditOpinion nvarchar(255) NULL,
    iSource smallint NULL,
    iState smallint NOT NULL DEFAULT (1),
    iFormType smallint NOT NULL DEFAULT (0),
    dAuditDate datetime NULL
)
GO
-- Every form an organ makes, with its state in each version and the organ's name.
CREATE VIEW BG_MKV_InputTableListAll AS
SELECT d.cFormCode, f.cFormName, d.cVersionCode, d.cOrganCode, o.cOrganName, d.iState, f.iFormType, f.bMakingDutyOrganSame
FROM BG_FormData d INNER JOIN BG_Form f ON f.cFormCode = d.cFormCode
    LEFT JOIN BG_Organ o ON o.cOrganCode = d.cOrganCode
GO
-- Snapshots of a form's data taken at audit, one per moment (dDate).
CREATE TABLE BG_HistoryData (
    cFormCode nvarchar(10) NOT NULL,
    cVersionCode nvarchar(6) NOT NULL,
    cOrganCode varchar(20) NOT NULL,
    dDate datetime NOT NULL,
    dOldData image NULL
)
GO
-- The hypothesis values a form of an organ was submitted with in a version.
CREATE TABLE BG_FormHypothesisValue (
    cID uniqueidentifier NOT NULL PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cHypCode nvarchar(15) NOT NULL,
    cOrganCode nvarchar(20) NOT NULL,
    cVersionCode nvarchar(6) NOT NULL,
    fHypValue float NOT NULL
)
GO
-- A form's audit state, auditor ('' or NULL before audit) and audit time as text ('' before audit).
CREATE PROCEDURE BG_MK_GetAuditingInfo
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
SELECT iState, cAuditor, ISNULL(CONVERT(varchar(19), dAuditDate, 120), '') AS dAuditDate
FROM BG_FormData
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, '') = ISNULL(@organCode, '')
GO
-- The same for a form of the group.
CREATE PROCEDURE BG_MK_GetGroupAuditingInfo
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
SELECT iState, cAuditor, ISNULL(CONVERT(varchar(19), dAuditDate, 120), '') AS dAuditDate
FROM BG_GroupFormData
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, '') = ISNULL(@organCode, '')
GO
-- Audits a submitted form; no row changes when it is not submitted.
CREATE PROCEDURE BG_MK_Auditing
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20),
    @auditor nvarchar(20)
AS
UPDATE BG_FormData SET iState = 3, cAuditor = @auditor, dAuditDate = GETDATE()
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, '') = ISNULL(@organCode, '')
    AND iState = 2
GO
-- Keeps the auditor's opinion of a submitted or audited form.
CREATE PROCEDURE BG_MK_AuditOpinion
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20),
    @auditOpinion nvarchar(255)
AS
UPDATE BG_FormData SET cAuditOpinion = @auditOpinion
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, '') = ISNULL(@organCode, '')
    AND iState >= 2
GO
-- Takes an audited form back to submitted.
CREATE PROCEDURE BG_MK_AuditingCancel
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
UPDATE BG_FormData SET iState = 2, cAuditor = NULL, dAuditDate = NULL
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, '') = ISNULL(@organCode, '')
    AND iState = 3
GO
-- The forms of a version that wait for audit (submitted), of the organs whose code starts with
-- @organCode (all organs when it is NULL).
CREATE PROCEDURE BG_MK_BatchAuditingList
    @versionCode nvarchar(6),
    @organCode nvarchar(20)
AS
SET NOCOUNT ON
SELECT DISTINCT d.cFormCode, f.cFormName, f.iSource
FROM BG_FormData d INNER JOIN BG_Form f ON f.cFormCode = d.cFormCode
WHERE d.cVersionCode = @versionCode AND d.iState = 2
    AND (@organCode IS NULL OR ISNULL(d.cOrganCode, '') LIKE @organCode + '%')
ORDER BY d.cFormCode
GO
-- What stops a version's forms of a type from being released: each form not audited yet, as
-- its organ, the form's name and its code.
CREATE PROCEDURE BG_MK_ReleaseCheck
    @versionCode nvarchar(6),
    @formType int
AS
SET NOCOUNT ON
SELECT d.cOrganCode, f.cFormName, d.cFormCode
FROM BG_FormData d INNER JOIN BG_Form f ON f.cFormCode = d.cFormCode
WHERE d.cVersionCode = @versionCode AND d.iFormType = @formType AND d.iState < 3
ORDER BY d.cOrganCode, d.cFormCode
GO
-- Releases a version's audited forms of a type for execution.
CREATE PROCEDURE BG_MK_ReleaseBudget
    @versionCode nvarchar(6),
    @formType int
AS
UPDATE BG_FormData SET iState = 4
WHERE cVersionCode = @versionCode AND iFormType = @formType AND iState = 3
GO
-- Takes a version's released forms of a type back to audited.
CREATE PROCEDURE BG_MK_ReleaseCancel
    @versionCode nvarchar(6),
    @formType int
AS
UPDATE BG_FormData SET iState = 3
WHERE cVersionCode = @versionCode AND iFormType = @formType AND iState = 4
GO
-- Submits a made form, recording who submitted it.
CREATE PROCEDURE BG_MK_SubmitBudget
    @versionCode nvarchar(6),
    @submit nvarchar(20),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
UPDATE BG_FormData SET iState = 2, cSubmit = @submit
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, '') = ISNULL(@organCode, '')
    AND iState = 1
GO
-- Takes a submitted form back to made.
CREATE PROCEDURE BG_MK_SubmitCancel
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20)
AS
UPDATE BG_FormData SET iState = 1, cSubmit = NULL
WHERE cVersionCode = @versionCode AND cFormCode = @formCode AND ISNULL(cOrganCode, '') = ISNULL(@organCode, '')
    AND iState = 2
GO
