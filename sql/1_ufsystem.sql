-- The system database: users, groups and their rights, and the periods (years) of each account.
CREATE DATABASE ufsystem
GO
USE ufsystem
GO
CREATE TABLE UA_User (
    cUser_Id nvarchar(20) NOT NULL PRIMARY KEY,
    cUser_Name nvarchar(40) NOT NULL,
    cPassword nvarchar(255) NULL
)
GO
-- Groups of users; a group holds rights like a user, under its id in UA_HoldAuth.cUser_Id.
CREATE TABLE UA_Group (
    cGroup_Id nvarchar(20) NOT NULL PRIMARY KEY,
    cGroup_Name nvarchar(40) NOT NULL
)
GO
-- Which user is in which group.
CREATE TABLE UA_Role (
    cGroup_Id nvarchar(20) NOT NULL,
    cUser_Id nvarchar(20) NOT NULL,
    CONSTRAINT PK_UA_Role PRIMARY KEY (cGroup_Id, cUser_Id)
)
GO
-- The rights a user or a group holds in an account and year ('Admin' is the administrator's).
CREATE TABLE UA_HoldAuth (
    cAcc_Id char(3) NOT NULL,
    iYear smallint NOT NULL,
    cUser_Id nvarchar(20) NOT NULL,
    cAuth_Id nvarchar(50) NOT NULL,
    CONSTRAINT PK_UA_HoldAuth PRIMARY KEY (cAcc_Id, iYear, cUser_Id, cAuth_Id)
)
GO
-- The periods of each account's years; an account's year exists when it has periods here.
CREATE TABLE UA_Period (
    cAcc_Id char(3) NOT NULL,
    iYear smallint NOT NULL,
    iId tinyint NOT NULL,
    dBegin datetime NULL,
    dEnd datetime NULL,
    CONSTRAINT PK_UA_Period PRIMARY KEY (cAcc_Id, iYear, iId)
)
GO
