-- Budget forms in the account database, beside 2_account_form.sql: the caliber combinations that
-- take input, the hypotheses placed on forms, the target columns and condition of analysis forms,
-- the items each organization makes on a form, the view of input points with their forms' caliber
-- keys, and the procedure that reads where a form's cells stand. Made in model, as 2_account.sql.
USE model
GO
-- A form's caliber combinations ('' for a caliber the form lacks); bInput is cleared on a
-- combination that another of the same form extends.
CREATE TABLE BG_FormInputCaliber (
    cRowId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cCaliberCode1 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode2 nvarchar(90) NOT NULL DEFAULT (''),
    cCaliberCode3 nvarchar(90) NOT NULL DEFAULT (''),
    bInput bit NOT NULL DEFAULT (1)
)
GO
-- The budget hypotheses (assumed values) that forms and their figures refer to.
CREATE TABLE BG_Hypothesis (
    cHypCode nvarchar(15) NOT NULL PRIMARY KEY,
    cHypName nvarchar(60) NOT NULL,
    bEnd bit NOT NULL DEFAULT (1),
    fHypValue float NOT NULL DEFAULT (0),
    iSource smallint NOT NULL DEFAULT (1),
    iHypType smallint NOT NULL DEFAULT (0),
    cHypRemark nvarchar(200) NULL,
    tStamp timestamp NOT NULL
)
GO
-- A hypothesis placed on a form: by row (iRow -1), by column (iCol -1) or on a cell; iDirection
-- is the number of BGEnum.HypothesisDimension.
CREATE TABLE BG_FormHypothesis (
    cFormCode nvarchar(10) NOT NULL,
    iDirection smallint NOT NULL DEFAULT (0),
    iCol int NOT NULL DEFAULT (-1),
    iRow int NOT NULL DEFAULT (-1),
    cHypCode nvarchar(15) NOT NULL CONSTRAINT FK_BG_FormHypothesis_BG_Hypothesis REFERENCES BG_Hypothesis (cHypCode)
)
GO
-- The target columns an analysis form shows: "1" budget, "2" actual, "3" difference, "4"
-- difference rate, "5" completion rate.
CREATE TABLE BG_FormTargetColumn (
    cFormCode nvarchar(10) NOT NULL,
    cTargetColumn nvarchar(10) NOT NULL,
    PRIMARY KEY (cFormCode, cTargetColumn)
)
GO
-- The condition of an analysis form: the version compared, the period type and the first and
-- last period.
CREATE TABLE BG_FormAnalysisCondition (
    cFormCode nvarchar(10) NOT NULL PRIMARY KEY,
    cVersionCode nvarchar(10) NULL,
    iPeriodType smallint NOT NULL DEFAULT (0),
    iStartPeriod smallint NOT NULL DEFAULT (1),
    iEndPeriod smallint NOT NULL DEFAULT (12)
)
GO
-- The budget items of a form that an organization makes, and whether each is shown.
CREATE TABLE BG_FormOrganItem (
    cPKID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cFormCode nvarchar(10) NOT NULL,
    cOrganCode nvarchar(18) NOT NULL,
    cItemCode nvarchar(20) NOT NULL,
    bShow bit NOT NULL DEFAULT (1)
)
GO
-- The items with their target groups on every form, with the form's caliber keys ('' for none).
CREATE VIEW BG_V_GetSameKeys AS
SELECT g.cFormCode, g.cItemCode, g.cTargetGroup, g.bInput, g.iPeriodType, f.cCaliberKey1, f.cCaliberKey2, f.cCaliberKey3
FROM BG_FormItemTargetGroup g INNER JOIN BG_Form f ON f.cFormCode = g.cFormCode
GO
-- Where the cells of a form stand in a version for an organ (the cells of its layout, those of
-- the version or of every version), only the input cells when @input is 1; when the form's
-- making organization is its duty organization, the first caliber's code is the organ asked for;
-- each cell names the version asked for, as the budget figures' keys end with it.
CREATE PROCEDURE BG_GetCoordinateConstitute
    @versionCode nvarchar(6),
    @formCode nvarchar(10),
    @organCode nvarchar(20),
    @input bit
AS
SET NOCOUNT ON
SELECT q.iRowPos, q.iColPos, q.cFormCode, q.cItemCode, q.iPeriod, q.iPeriodType, q.cTargetCode,
    ISNULL(q.cColumnCode, '') AS cColumnCode,
    ISNULL(q.cCaliberKey1, '') AS cCaliberKey1,
    CASE WHEN f.bMakingDutyOrganSame = 1 THEN ISNULL(@organCode, '') ELSE ISNULL(q.cCaliberCode1, '') END AS cCaliberCode1,
    ISNULL(q.cCaliberKey2, '') AS cCaliberKey2, ISNULL(q.cCaliberCode2, '') AS cCaliberCode2,
    ISNULL(q.cCaliberKey3, '') AS cCaliberKey3, ISNULL(q.cCaliberCode3, '') AS cCaliberCode3,
    q.bInput, q.bDynamic, @versionCode AS cVersionCode
FROM BG_MKV_BudgetQuery q INNER JOIN BG_Form f ON f.cFormCode = q.cFormCode
WHERE q.cFormCode = @formCode AND (q.cVersionCode = @versionCode OR q.cVersionCode IS NULL)
    AND (@input = 0 OR q.bInput = 1)
ORDER BY q.iRowPos, q.iColPos
GO
