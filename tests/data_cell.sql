-- Forms' styles and the group's forms in account 001's year 2024. Forms CLF1 (monthly), CLF2 (a
-- free list form, its list option naming items CLI1 and CLI2) and CLF3 (an input form), their styles
-- saved (not dirty); their workbooks are made by the tests.
USE UFDATA_001_2024
GO
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, bStyleDirty) VALUES (N'CLF1', N'月度表', 10, 0)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, bListForm, bStyleDirty, cStyleOption) VALUES (N'CLF2', N'自由列表', 15, 1, 0,
    N'<Style><Cols><Col><Title Type="ItemTarget" ItemCode="CLI1" /></Col><Col><Title Type="Text" ItemCode="CLI1" /></Col><Col><Title Type="ItemTarget" ItemCode="CLI2" /></Col></Cols></Style>')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, bStyleDirty) VALUES (N'CLF3', N'录入表', 0, 0)
GO
