-- The account database (UFDATA_<account>_<year>). Created in model, so that every account
-- database made with CREATE DATABASE starts with these tables and procedures.
USE model
GO
CREATE TABLE BG_Version (
    cVersionCode nvarchar(20) NOT NULL PRIMARY KEY,
    cVersionName nvarchar(50) NOT NULL,
    iVersionState smallint NOT NULL DEFAULT (0),
    iSource smallint NOT NULL DEFAULT (1),
    cVersionRemark nvarchar(255) NULL DEFAULT ('')
)
GO
-- The groups that hold rights in the account and year, each with 'Admin' when it holds the
-- administrator's right and '' otherwise.
CREATE PROCEDURE BG_SelectGroup
    @AccID varchar(3),
    @iYear int
AS
SET NOCOUNT ON
SELECT g.cGroup_Id AS cGroup_ID, g.cGroup_Name AS cGroup_Name,
    CASE WHEN EXISTS (SELECT * FROM ufsystem.dbo.UA_HoldAuth a
                      WHERE a.cUser_Id = g.cGroup_Id AND a.cAcc_Id = @AccID AND a.iYear = @iYear
                        AND a.cAuth_Id = 'Admin')
         THEN 'Admin' ELSE '' END AS cAuth_ID
FROM ufsystem.dbo.UA_Group g
WHERE EXISTS (SELECT * FROM ufsystem.dbo.UA_HoldAuth h
              WHERE h.cUser_Id = g.cGroup_Id AND h.cAcc_Id = @AccID AND h.iYear = @iYear)
ORDER BY g.cGroup_Id
GO
