-- Control rules' reports and the controlled accounts' subjects: the auxiliary accounting items of
-- an account database's subjects, which a control rule's subject mappings are checked against when
-- the database is a controlled one, and the report query that sets a control rule's actual figures
-- beside the budget of the version control works on. Made in model, as 2_account.sql.
USE model
GO
-- The auxiliary accounting items of the subjects: one row per subject and item, named by the
-- archive key word that archive mappings give as the control archive (e.g. Dept).
CREATE TABLE AccSubjectAssistant (
    cSubjectCode nvarchar(15) NOT NULL,
    cKeyWord nvarchar(20) NOT NULL,
    PRIMARY KEY (cSubjectCode, cKeyWord)
)
GO
-- The control facts of an item in a target group, each beside its budget: Expr1-12 sum, per period,
-- the budget rows of the control version (BG_CtrlVersion) for the item and the items under it, for
-- the budget target of the fact's target (its second character 1 in place of 2) and for codes under
-- each of the fact's caliber codes, whatever slot holds the key; designPeriod is the period type the
-- budget was drawn up in (NULL where there is no budget).
CREATE FUNCTION BG_CtrlReportQuery (@cItemCode nvarchar(20), @cTargetGroup nvarchar(3))
RETURNS TABLE
AS
RETURN
SELECT f.cRowID, f.cItemCode, f.cTargetCode, f.cCaliberKey1, f.cCaliberCode1, f.cCaliberKey2, f.cCaliberCode2,
    f.cCaliberKey3, f.cCaliberCode3, f.cPeriod,
    f.fPeriod1, f.fPeriod2, f.fPeriod3, f.fPeriod4, f.fPeriod5, f.fPeriod6,
    f.fPeriod7, f.fPeriod8, f.fPeriod9, f.fPeriod10, f.fPeriod11, f.fPeriod12,
    SUM(b.fPeriod1) AS Expr1, SUM(b.fPeriod2) AS Expr2, SUM(b.fPeriod3) AS Expr3, SUM(b.fPeriod4) AS Expr4,
    SUM(b.fPeriod5) AS Expr5, SUM(b.fPeriod6) AS Expr6, SUM(b.fPeriod7) AS Expr7, SUM(b.fPeriod8) AS Expr8,
    SUM(b.fPeriod9) AS Expr9, SUM(b.fPeriod10) AS Expr10, SUM(b.fPeriod11) AS Expr11, SUM(b.fPeriod12) AS Expr12,
    i.cItemName, CONVERT(nvarchar(2), MIN(b.iPeriodType)) AS designPeriod
FROM BG_CtrlFactDatas f
INNER JOIN BG_Item i ON i.cItemCode = f.cItemCode
LEFT JOIN BG_FormBGDatas b ON b.cVersionCode IN (SELECT cVersionCode FROM BG_CtrlVersion)
    AND b.cItemCode LIKE f.cItemCode + N'%'
    AND b.cTargetCode = LEFT(f.cTargetCode, 1) + N'1' + SUBSTRING(f.cTargetCode, 3, 6)
    AND (ISNULL(f.cCaliberKey1, N'') = N''
        OR (b.cCaliberKey1 = f.cCaliberKey1 AND b.cCaliberCode1 LIKE f.cCaliberCode1 + N'%')
        OR (b.cCaliberKey2 = f.cCaliberKey1 AND b.cCaliberCode2 LIKE f.cCaliberCode1 + N'%')
        OR (b.cCaliberKey3 = f.cCaliberKey1 AND b.cCaliberCode3 LIKE f.cCaliberCode1 + N'%'))
    AND (ISNULL(f.cCaliberKey2, N'') = N''
        OR (b.cCaliberKey1 = f.cCaliberKey2 AND b.cCaliberCode1 LIKE f.cCaliberCode2 + N'%')
        OR (b.cCaliberKey2 = f.cCaliberKey2 AND b.cCaliberCode2 LIKE f.cCaliberCode2 + N'%')
        OR (b.cCaliberKey3 = f.cCaliberKey2 AND b.cCaliberCode3 LIKE f.cCaliberCode2 + N'%'))
    AND (ISNULL(f.cCaliberKey3, N'') = N''
        OR (b.cCaliberKey1 = f.cCaliberKey3 AND b.cCaliberCode1 LIKE f.cCaliberCode3 + N'%')
        OR (b.cCaliberKey2 = f.cCaliberKey3 AND b.cCaliberCode2 LIKE f.cCaliberCode3 + N'%')
        OR (b.cCaliberKey3 = f.cCaliberKey3 AND b.cCaliberCode3 LIKE f.cCaliberCode3 + N'%'))
WHERE f.cItemCode = @cItemCode AND RIGHT(f.cTargetCode, 3) = @cTargetGroup
GROUP BY f.cRowID, f.cItemCode, f.cTargetCode, f.cCaliberKey1, f.cCaliberCode1, f.cCaliberKey2, f.cCaliberCode2,
    f.cCaliberKey3, f.cCaliberCode3, f.cPeriod,
    f.fPeriod1, f.fPeriod2, f.fPeriod3, f.fPeriod4, f.fPeriod5, f.fPeriod6,
    f.fPeriod7, f.fPeriod8, f.fPeriod9, f.fPeriod10, f.fPeriod11, f.fPeriod12, i.cItemName
GO
