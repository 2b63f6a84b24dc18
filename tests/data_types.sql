-- The tests' data of budget types, hypotheses and item types (each TY with TY01 and TY02 below it,
-- under a rule '222' where no other data set one), items TYI1 and TYI2 of item type TY01, the item
-- relations and item formulas on them, query form heads and a query condition, and two options of
-- the budget system; in account 001's year 2024.
USE UFDATA_001_2024
GO
IF NOT EXISTS (SELECT * FROM BG_CodeRule WHERE cObjectKey = N'Genre')
    INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule, iSource) VALUES (N'Genre', N'预算类型', N'222', 1)
IF NOT EXISTS (SELECT * FROM BG_CodeRule WHERE cObjectKey = N'Hypothesis')
    INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule, iSource) VALUES (N'Hypothesis', N'预算假设', N'222', 1)
IF NOT EXISTS (SELECT * FROM BG_CodeRule WHERE cObjectKey = N'ItemType')
    INSERT INTO BG_CodeRule (cObjectKey, cObjectName, cRule, iSource) VALUES (N'ItemType', N'项目类型', N'222', 1)
GO
INSERT INTO BG_Genre (cGenreCode, cGenreName, bEnd, iSource) VALUES (N'TY', N'TY类型', 0, 0)
INSERT INTO BG_Genre (cGenreCode, cGenreName, bEnd, iSource) VALUES (N'TY01', N'TY类型一', 1, 0)
INSERT INTO BG_Genre (cGenreCode, cGenreName, bEnd, iSource) VALUES (N'TY02', N'TY类型二', 1, 1)
INSERT INTO BG_Hypothesis (cHypCode, cHypName, bEnd, fHypValue, iSource, iHypType, cHypRemark) VALUES (N'TY', N'TY假设', 0, 0, 0, 0, NULL)
INSERT INTO BG_Hypothesis (cHypCode, cHypName, bEnd, fHypValue, iSource, iHypType, cHypRemark) VALUES (N'TY01', N'TY增长率', 1, 1.5, 0, 1, N'年增长')
INSERT INTO BG_Hypothesis (cHypCode, cHypName, bEnd, fHypValue, iSource, iHypType, cHypRemark) VALUES (N'TY02', N'TY汇率', 1, 7.25, 1, 2, NULL)
INSERT INTO BG_ItemType (cItemTypeCode, cItemTypeName, bEnd, iSource) VALUES (N'TY', N'TY项目类型', 0, 0)
INSERT INTO BG_ItemType (cItemTypeCode, cItemTypeName, bEnd, iSource) VALUES (N'TY01', N'TY收入类', 1, 0)
INSERT INTO BG_ItemType (cItemTypeCode, cItemTypeName, bEnd, iSource) VALUES (N'TY02', N'TY费用类', 1, 1)
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode) VALUES (N'TYI1', N'TY收入', N'TY01')
INSERT INTO BG_Item (cItemCode, cItemName, cItemTypeCode) VALUES (N'TYI2', N'TY成本', N'TY01')
GO
-- TYI1 and TYI2 are related through target group 001; only TYI1's 001 has a budget formula.
INSERT INTO BG_ItemRelation (iOrder, cLeftItemCode, cLeftGroupCode, cLeftOrganCode, cRightItemCode, cRightGroupCode, cRightOrganCode) VALUES (9101, N'TYI1', N'001', N'', N'TYI2', N'001', N'')
INSERT INTO BG_ItemRelation (iOrder, cLeftItemCode, cLeftGroupCode, cLeftOrganCode, cRightItemCode, cRightGroupCode, cRightOrganCode) VALUES (9102, N'TYI2', N'001', N'', N'TYI1', N'001', N'')
INSERT INTO BG_BudgetFormula (cPKID, cItemCode, cTargetCode, cExpr) VALUES (N'TYBF1', N'TYI1', N'B1300001', N'1')
-- Formula TYF1 checks TYI1 and TYI2, TYF2 checks TYI2.
INSERT INTO BG_ItemFormula (cUID, cName, cFormula, iType, cErrInfo) VALUES (N'TYF1', N'TY公式一', N'GETBG("TYI1")>GETBG("TYI2")', 1, N'TY错一')
INSERT INTO BG_ItemFormula (cUID, cName, cFormula, iType, cErrInfo) VALUES (N'TYF2', N'TY公式二', N'GETBG("TYI2")>0', 0, NULL)
INSERT INTO BG_ItemFormulaTarget (cUID, cFormulaUID, cItemCode, cTargetCode) VALUES (N'TYT1', N'TYF1', N'TYI1', N'B1300001')
INSERT INTO BG_ItemFormulaTarget (cUID, cFormulaUID, cItemCode, cTargetCode) VALUES (N'TYT2', N'TYF1', N'TYI2', N'B2300001')
INSERT INTO BG_ItemFormulaTarget (cUID, cFormulaUID, cItemCode, cTargetCode) VALUES (N'TYT3', N'TYF2', N'TYI2', N'B1300001')
GO
INSERT INTO BG_QueryFormHead (cFormCode) VALUES (N'TYQ')
INSERT INTO BG_QueryFormHead (cFormCode) VALUES (N'TYQ1')
INSERT INTO BG_QueryFormCondition (cFormCode, cVersionCode, iPeriodType, iPeriodStart, iPeriodEnd, cConditionExpression) VALUES (N'TYQ1', N'V01', 1, 2, 4, N'cItemCode=''TYI1''')
INSERT INTO BG_Information (cUID, cName, cCaption, cType, cValue, cDefault, bVisible, bEnable) VALUES (N'TY1', N'TYOption1', N'TY选项一', N'bool', N'1', N'0', 1, 1)
INSERT INTO BG_Information (cUID, cName, cCaption, cType, cValue, cDefault, bVisible, bEnable) VALUES (N'TY2', N'TYOption2', N'TY选项二', N'text', N'abc', N'', 0, 1)
GO
