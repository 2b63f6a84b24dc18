-- SQL Server stand-in (not SQL Server): master's server options as sp_configure and RECONFIGURE need
-- them (FactFetchAccess.ReleaseSqlServerMemory), made by the Engine with master. A plain table of the
-- options, shaped as sys.configurations (value set by sp_configure, value_in_use once RECONFIGURE has
-- run), and sp_configure as a plain procedure: an option is named by a unique start of its name, an
-- advanced one only while 'show advanced options' is in use. The options change nothing else.
USE master
GO
CREATE TABLE configurations (
    name nvarchar(35) NOT NULL PRIMARY KEY,
    minimum int NOT NULL,
    maximum int NOT NULL,
    value int NOT NULL,
    value_in_use int NOT NULL,
    is_advanced bit NOT NULL
)
GO
INSERT INTO configurations (name, minimum, maximum, value, value_in_use, is_advanced) VALUES (N'show advanced options', 0, 1, 0, 0, 0)
INSERT INTO configurations (name, minimum, maximum, value, value_in_use, is_advanced) VALUES (N'max server memory (MB)', 128, 2147483647, 2147483647, 2147483647, 1)
GO
CREATE PROCEDURE sp_configure
    @configname varchar(35) = NULL,
    @configvalue int = NULL
AS
SET NOCOUNT ON
DECLARE @advanced int, @name nvarchar(35), @minimum int, @maximum int, @old int
SELECT @advanced = value_in_use FROM configurations WHERE name = N'show advanced options'
SELECT name, minimum, maximum, value, value_in_use INTO #options FROM configurations
WHERE name LIKE ISNULL(@configname, N'') + N'%' AND (is_advanced = 0 OR @advanced = 1)
IF EXISTS (SELECT * FROM #options WHERE name = @configname)
    DELETE FROM #options WHERE name <> @configname
IF NOT EXISTS (SELECT * FROM #options)
BEGIN
    RAISERROR (N'The configuration option ''%s'' does not exist, or it may be an advanced option.', 16, 1, @configname)
    RETURN 1
END
IF @configvalue IS NULL
BEGIN
    SELECT name, minimum, maximum, value AS config_value, value_in_use AS run_value FROM #options ORDER BY name
    RETURN 0
END
IF (SELECT COUNT(*) FROM #options) > 1
BEGIN
    RAISERROR (N'The configuration option ''%s'' is not unique.', 16, 1, @configname)
    RETURN 1
END
IF @@TRANCOUNT > 0
BEGIN
    RAISERROR (N'CONFIG statement cannot be used inside a user transaction.', 16, 1)
    RETURN 1
END
SELECT @name = name, @minimum = minimum, @maximum = maximum, @old = value FROM #options
IF @configvalue < @minimum OR @configvalue > @maximum
BEGIN
    RAISERROR (N'''%d'' is not a valid value for configuration option ''%s''.', 16, 1, @configvalue, @name)
    RETURN 1
END
UPDATE configurations SET value = @configvalue WHERE name = @name
PRINT N'Configuration option ''' + @name + N''' changed from ' + CONVERT(nvarchar(11), @old) + N' to ' + CONVERT(nvarchar(11), @configvalue) + N'. Run the RECONFIGURE statement to install.'
RETURN 0
GO
