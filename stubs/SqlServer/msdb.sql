-- SQL Server stand-in (not SQL Server): msdb as SQL Server Agent's jobs need it, made by the Engine when
-- its data folder has no msdb yet. Plain tables and procedures with only the columns and parameters the
-- library's SQL uses (FetchJobAccess: categories, jobs, their steps, schedules and servers); jobs are
-- recorded here, never run.
USE msdb
GO
CREATE TABLE syscategories (
    category_id int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    name sysname NOT NULL UNIQUE
)
GO
CREATE TABLE sysjobs (
    job_id uniqueidentifier NOT NULL PRIMARY KEY,
    name sysname NOT NULL UNIQUE,
    enabled tinyint NOT NULL,
    description nvarchar(512) NULL,
    start_step_id int NOT NULL,
    category_id int NOT NULL,
    notify_level_eventlog int NOT NULL,
    notify_level_email int NOT NULL,
    notify_level_netsend int NOT NULL,
    notify_level_page int NOT NULL,
    delete_level int NOT NULL
)
GO
CREATE TABLE sysjobsteps (
    job_id uniqueidentifier NOT NULL,
    step_id int NOT NULL,
    step_name sysname NOT NULL,
    subsystem nvarchar(40) NOT NULL,
    command nvarchar(max) NULL,
    database_name sysname NULL,
    on_success_action tinyint NOT NULL,
    on_fail_action tinyint NOT NULL,
    PRIMARY KEY (job_id, step_id)
)
GO
CREATE TABLE sysschedules (
    schedule_id int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    name sysname NOT NULL,
    enabled int NOT NULL,
    freq_type int NOT NULL,
    freq_interval int NOT NULL,
    freq_subday_type int NOT NULL,
    freq_subday_interval int NOT NULL,
    freq_relative_interval int NOT NULL,
    freq_recurrence_factor int NOT NULL,
    active_start_date int NOT NULL,
    active_end_date int NOT NULL,
    active_start_time int NOT NULL,
    active_end_time int NOT NULL
)
GO
CREATE TABLE sysjobschedules (
    schedule_id int NOT NULL,
    job_id uniqueidentifier NOT NULL
)
GO
CREATE TABLE sysjobservers (
    job_id uniqueidentifier NOT NULL,
    server_id int NOT NULL
)
GO
CREATE PROCEDURE sp_add_category
    @name sysname
AS
SET NOCOUNT ON
IF EXISTS (SELECT * FROM syscategories WHERE name = @name)
BEGIN
    RAISERROR (N'The specified @name (''%s'') already exists.', 16, 1, @name)
    RETURN 1
END
INSERT INTO syscategories (name) VALUES (@name)
RETURN 0
GO
-- A new job (no steps yet) in an existing category; its id comes back in @job_id.
CREATE PROCEDURE sp_add_job
    @job_name sysname,
    @enabled tinyint = 1,
    @description nvarchar(512) = NULL,
    @category_name sysname = NULL,
    @owner_login_name sysname = NULL,
    @notify_level_eventlog int = 2,
    @notify_level_email int = 0,
    @notify_level_netsend int = 0,
    @notify_level_page int = 0,
    @delete_level int = 0,
    @job_id uniqueidentifier = NULL OUTPUT
AS
SET NOCOUNT ON
DECLARE @category_id int
IF EXISTS (SELECT * FROM sysjobs WHERE name = @job_name)
BEGIN
    RAISERROR (N'The specified @job_name (''%s'') already exists.', 16, 1, @job_name)
    RETURN 1
END
SELECT @category_id = category_id FROM syscategories WHERE name = @category_name
IF @category_id IS NULL
BEGIN
    RAISERROR (N'The specified @category_name (''%s'') does not exist.', 16, 1, @category_name)
    RETURN 1
END
IF @job_id IS NULL
    SELECT @job_id = NEWID()
INSERT INTO sysjobs (job_id, name, enabled, description, start_step_id, category_id, notify_level_eventlog,
    notify_level_email, notify_level_netsend, notify_level_page, delete_level)
VALUES (@job_id, @job_name, @enabled, @description, 1, @category_id, @notify_level_eventlog,
    @notify_level_email, @notify_level_netsend, @notify_level_page, @delete_level)
RETURN 0
GO
CREATE PROCEDURE sp_add_jobstep
    @job_id uniqueidentifier,
    @step_id int,
    @step_name sysname,
    @subsystem nvarchar(40) = N'TSQL',
    @command nvarchar(max) = NULL,
    @database_name sysname = NULL,
    @server sysname = NULL,
    @database_user_name sysname = NULL,
    @cmdexec_success_code int = 0,
    @flags int = 0,
    @retry_attempts int = 0,
    @retry_interval int = 0,
    @output_file_name nvarchar(200) = NULL,
    @on_success_step_id int = 0,
    @on_success_action tinyint = 1,
    @on_fail_step_id int = 0,
    @on_fail_action tinyint = 2
AS
SET NOCOUNT ON
IF NOT EXISTS (SELECT * FROM sysjobs WHERE job_id = @job_id)
BEGIN
    RAISERROR (N'The specified @job_id does not exist.', 16, 1)
    RETURN 1
END
INSERT INTO sysjobsteps (job_id, step_id, step_name, subsystem, command, database_name, on_success_action, on_fail_action)
VALUES (@job_id, @step_id, @step_name, @subsystem, @command, @database_name, @on_success_action, @on_fail_action)
RETURN 0
GO
-- Changes what is given (NULL leaves it as it is) of the job given by its id.
CREATE PROCEDURE sp_update_job
    @job_id uniqueidentifier = NULL,
    @enabled tinyint = NULL,
    @start_step_id int = NULL
AS
SET NOCOUNT ON
IF @job_id IS NULL
BEGIN
    RAISERROR (N'Supply either @job_id or @job_name to identify the job.', 16, 1)
    RETURN 1
END
UPDATE sysjobs SET enabled = ISNULL(@enabled, enabled), start_step_id = ISNULL(@start_step_id, start_step_id)
WHERE job_id = @job_id
IF @@ROWCOUNT = 0
BEGIN
    RAISERROR (N'The specified @job_id does not exist.', 16, 1)
    RETURN 1
END
RETURN 0
GO
CREATE PROCEDURE sp_add_jobschedule
    @job_id uniqueidentifier,
    @name sysname,
    @enabled tinyint = 1,
    @freq_type int = 1,
    @freq_interval int = 0,
    @freq_subday_type int = 0,
    @freq_subday_interval int = 0,
    @freq_relative_interval int = 0,
    @freq_recurrence_factor int = 0,
    @active_start_date int = NULL,
    @active_end_date int = 99991231,
    @active_start_time int = 0,
    @active_end_time int = 235959
AS
SET NOCOUNT ON
IF NOT EXISTS (SELECT * FROM sysjobs WHERE job_id = @job_id)
BEGIN
    RAISERROR (N'The specified @job_id does not exist.', 16, 1)
    RETURN 1
END
INSERT INTO sysschedules (name, enabled, freq_type, freq_interval, freq_subday_type, freq_subday_interval,
    freq_relative_interval, freq_recurrence_factor, active_start_date, active_end_date, active_start_time, active_end_time)
VALUES (@name, @enabled, @freq_type, @freq_interval, @freq_subday_type, @freq_subday_interval,
    @freq_relative_interval, @freq_recurrence_factor, ISNULL(@active_start_date, CONVERT(int, CONVERT(varchar(8), GETDATE(), 112))),
    @active_end_date, @active_start_time, @active_end_time)
INSERT INTO sysjobschedules (schedule_id, job_id) VALUES (SCOPE_IDENTITY(), @job_id)
RETURN 0
GO
-- The only server here is the local one (server_id 0).
CREATE PROCEDURE sp_add_jobserver
    @job_id uniqueidentifier,
    @server_name sysname = N'(local)'
AS
SET NOCOUNT ON
IF NOT EXISTS (SELECT * FROM sysjobs WHERE job_id = @job_id)
BEGIN
    RAISERROR (N'The specified @job_id does not exist.', 16, 1)
    RETURN 1
END
INSERT INTO sysjobservers (job_id, server_id) VALUES (@job_id, 0)
RETURN 0
GO
-- Drops the job with its steps, its schedules and its servers.
CREATE PROCEDURE sp_delete_job
    @job_name sysname
AS
SET NOCOUNT ON
DECLARE @job_id uniqueidentifier
SELECT @job_id = job_id FROM sysjobs WHERE name = @job_name
IF @job_id IS NULL
BEGIN
    RAISERROR (N'The specified @job_name (''%s'') does not exist.', 16, 1, @job_name)
    RETURN 1
END
DELETE FROM sysschedules WHERE schedule_id IN (SELECT schedule_id FROM sysjobschedules WHERE job_id = @job_id)
DELETE FROM sysjobschedules WHERE job_id = @job_id
DELETE FROM sysjobsteps WHERE job_id = @job_id
DELETE FROM sysjobservers WHERE job_id = @job_id
DELETE FROM sysjobs WHERE job_id = @job_id
RETURN 0
GO
