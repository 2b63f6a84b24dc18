-- Workflow tables of the account database: tasks with their keys and activity menu keys,
-- activities with their actors, conditions and definitions, and the rights and keys of
-- workflow objects. Every row carries a timestamp (tStamp), which the code reads as text.
USE model
GO
-- A workflow task on an object type (cObjID).
CREATE TABLE BG_WF_Task (
    cTaskID nvarchar(36) NOT NULL PRIMARY KEY,
    cTaskName nvarchar(50) NOT NULL,
    cObjID nvarchar(10) NOT NULL,
    bIsStart bit NOT NULL DEFAULT (0),
    dStartTime datetime NULL,
    tStamp timestamp NOT NULL
)
GO
-- The keys of a task, each with the code it takes.
CREATE TABLE BG_WF_TaskKey (
    cTaskID nvarchar(36) NOT NULL,
    cKey nvarchar(20) NOT NULL,
    cCode nvarchar(90) NULL,
    cView nvarchar(1000) NULL,
    tStamp timestamp NOT NULL,
    CONSTRAINT PK_BG_WF_TaskKey PRIMARY KEY (cTaskID, cKey)
)
GO
-- The menu keys of a task's activities, in menu order (iIndex).
CREATE TABLE BG_WF_ActivityKey (
    cTaskID nvarchar(36) NOT NULL,
    cKey nvarchar(20) NOT NULL,
    cView nvarchar(1000) NULL,
    bIsMustKey bit NOT NULL DEFAULT (0),
    bIsDynamicCreate bit NOT NULL DEFAULT (0),
    iIndex int NOT NULL DEFAULT (0),
    tStamp timestamp NOT NULL,
    CONSTRAINT PK_BG_WF_ActivityKey PRIMARY KEY (cTaskID, cKey)
)
GO
-- The activities (steps) of a task. A task with activities cannot be deleted.
CREATE TABLE BG_WF_Activity (
    cActPKID nvarchar(36) NOT NULL PRIMARY KEY,
    cTaskID nvarchar(36) NOT NULL,
    iProIndex int NOT NULL DEFAULT (0),
    cProName nvarchar(20) NULL,
    tStamp timestamp NOT NULL,
    CONSTRAINT FK_BG_WF_Activity_BG_WF_Task FOREIGN KEY (cTaskID) REFERENCES BG_WF_Task (cTaskID)
)
GO
-- The users who act on an activity.
CREATE TABLE BG_WF_ActivityActor (
    cActPKID nvarchar(36) NOT NULL,
    cUserID nvarchar(20) NOT NULL,
    tStamp timestamp NOT NULL,
    CONSTRAINT PK_BG_WF_ActivityActor PRIMARY KEY (cActPKID, cUserID)
)
GO
-- The conditions of an activity.
CREATE TABLE BG_WF_ActivityCondition (
    cActPKID nvarchar(36) NOT NULL,
    cConditionID nvarchar(10) NOT NULL,
    tStamp timestamp NOT NULL,
    CONSTRAINT PK_BG_WF_ActivityCondition PRIMARY KEY (cActPKID, cConditionID)
)
GO
-- What an activity gives one user: up to four object keys, each with the code it takes, and a right.
CREATE TABLE BG_WF_ActivityDefine (
    cPKID nvarchar(36) NOT NULL PRIMARY KEY,
    cActPKID nvarchar(36) NOT NULL,
    cUserID nvarchar(20) NULL,
    cKey1 nvarchar(20) NULL,
    cCode1 nvarchar(90) NULL,
    cKey2 nvarchar(20) NULL,
    cCode2 nvarchar(90) NULL,
    cKey3 nvarchar(20) NULL,
    cCode3 nvarchar(90) NULL,
    cKey4 nvarchar(20) NULL,
    cCode4 nvarchar(90) NULL,
    cAuthString nvarchar(20) NULL,
    tStamp timestamp NOT NULL
)
GO
-- The rights of a workflow object.
CREATE TABLE BG_WF_ObjectAuth (
    cObjID nvarchar(10) NOT NULL,
    cAuthID nvarchar(6) NOT NULL,
    tStamp timestamp NOT NULL,
    CONSTRAINT PK_BG_WF_ObjectAuth PRIMARY KEY (cObjID, cAuthID)
)
GO
-- The keys of a workflow object, numbered by the database in the order they are stored.
CREATE TABLE BG_WF_ObjectKey (
    cObjID nvarchar(10) NOT NULL,
    cKey nvarchar(20) NOT NULL,
    iIndex int IDENTITY(1,1) NOT NULL,
    tStamp timestamp NOT NULL,
    CONSTRAINT PK_BG_WF_ObjectKey PRIMARY KEY (cObjID, cKey)
)
GO
