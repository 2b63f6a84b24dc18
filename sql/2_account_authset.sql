-- The account database's right rows of users and groups on controlled objects, and the summary
-- styles. Made in model, as 2_account.sql.
USE model
GO
-- The rights a user, or a group (bGroup), holds on one controlled object (cRelAuthID, a row of
-- BG_AuthRelation) for up to four keyed codes (cAuthKeyN, e.g. Form, Organ; '' where unused).
-- cAuths holds one '0'/'1' per end-grade right of BG_Auth, at the right's iDigit. The row's id is
-- supplied here, as the callers insert without it.
CREATE TABLE BG_AuthData (
    cUID uniqueidentifier NOT NULL DEFAULT (newid()) PRIMARY KEY,
    cUserID nvarchar(20) NOT NULL,
    bGroup bit NOT NULL DEFAULT (0),
    cRelAuthID uniqueidentifier NOT NULL,
    cAuthKey1 nvarchar(20) NULL,
    cAuthCode1 nvarchar(90) NULL,
    cAuthKey2 nvarchar(20) NULL,
    cAuthCode2 nvarchar(90) NULL,
    cAuthKey3 nvarchar(20) NULL,
    cAuthCode3 nvarchar(90) NULL,
    cAuthKey4 nvarchar(20) NULL,
    cAuthCode4 nvarchar(90) NULL,
    cAuths nvarchar(20) NOT NULL DEFAULT ('')
)
GO
-- The summary styles: code and name, whether they sum by season and by month, whether audited,
-- the unit column and row, and the style file. Their cell formulas are in BG_SynExpr. tStamp is
-- read back as text and kept by the callers as the row's stamp.
CREATE TABLE BG_SynStyle (
    cSynCode nvarchar(20) NOT NULL PRIMARY KEY,
    cSynName nvarchar(50) NOT NULL,
    bSeason bit NOT NULL DEFAULT (0),
    bMonth bit NOT NULL DEFAULT (0),
    bAudit bit NOT NULL DEFAULT (0),
    iUnitCol int NOT NULL DEFAULT (0),
    iUnitRow int NOT NULL DEFAULT (0),
    iFile image NULL,
    tStamp timestamp NOT NULL
)
GO
