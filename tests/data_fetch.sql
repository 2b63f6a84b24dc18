-- Fetching in account 001's year 2024: plan FP01 (monthly, items I01 and I02) whose job is enabled, plan
-- FP02 whose job is gone, plan FP03 (daily, no items) whose job is disabled; two fetch logs; one mail setting; group form G01's organizations; forms F01
-- and F02 with their formulas (FF0101 is FF01's child).
USE UFDATA_001_2024
GO
INSERT INTO BG_FetchJobs (cPlanID, cJobID, cPlanName, iBeginPeriod, iEndPeriod, iFrequency, iSpace, iLocation, cUserName, dPlanDate, dStartup) VALUES (N'FP01', 'F0000000-0000-0000-0000-000000000001', N'月度抓取', 1, 3, 2, 1, 5, N'demo', '2024-01-10', '2024-02-05 08:30:00')
INSERT INTO BG_FetchJobs (cPlanID, cJobID, cPlanName, iBeginPeriod, iEndPeriod, iFrequency, iSpace, iLocation, cUserName, dPlanDate, dStartup) VALUES (N'FP02', NULL, N'年度抓取', 1, 12, 3, 12, 8, N'demo', '2024-01-11', '2024-12-31 22:00:00')
INSERT INTO BG_FetchJobs (cPlanID, cJobID, cPlanName, iBeginPeriod, iEndPeriod, iFrequency, iSpace, iLocation, cUserName, dPlanDate, dStartup) VALUES (N'FP03', 'F0000000-0000-0000-0000-000000000003', N'每日抓取', 1, 1, 0, 1, 0, N'demo', '2024-01-12', '2024-01-13 06:00:00')
INSERT INTO BG_FetchJobsItem (cPlanID, cItemCode) VALUES (N'FP01', N'I01')
INSERT INTO BG_FetchJobsItem (cPlanID, cItemCode) VALUES (N'FP01', N'I02')
INSERT INTO BG_FetchLog (cFLId, dFetchDate, iBeginPeriod, iEndPeriod, iCheckOutPeriod, cResult) VALUES ('F1000000-0000-0000-0000-000000000001', '2024-02-01 09:00:00', 1, 1, 1, N'成功')
INSERT INTO BG_FetchLog (cFLId, dFetchDate, iBeginPeriod, iEndPeriod, iCheckOutPeriod, cResult) VALUES ('F1000000-0000-0000-0000-000000000002', '2024-03-01 09:00:00', 1, 2, 2, N'失败')
INSERT INTO BG_DataDeliverMail (cID, cMailServer, cPort, cUserName, cPassWord) VALUES (N'M1', N'smtp.example.com', 25, N'bg', N'pw')
INSERT INTO BG_GroupFormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'GFO1', N'G01', N'01')
INSERT INTO BG_GroupFormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'GFO2', N'G01', N'0101')
INSERT INTO BG_GroupFormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'GFO3', N'G01', N'02')
INSERT INTO BG_GroupFormOrgan (cPKID, cFormCode, cOrganCode) VALUES (N'GFO4', N'G02', N'01')
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, iMoneyUnit) VALUES (N'F01', N'F01', 0, 1, 0)
INSERT INTO BG_Form (cFormCode, cFormName, iFormType, iSource, iMoneyUnit) VALUES (N'F02', N'F02', 0, 1, 0)
INSERT INTO BG_FormFormula (UID, cFormCode, iType, cErrInfo, cFormula) VALUES (N'FF01', N'F01', 1, N'合计不符', N'A1=B1+C1')
INSERT INTO BG_FormFormula (UID, cFormCode, iType, cErrInfo, cFormula) VALUES (N'FF0101', N'F01', 2, N'', N'A2>=0')
INSERT INTO BG_FormFormula (UID, cFormCode, iType, cErrInfo, cFormula) VALUES (N'FF02', N'F02', 1, N'超支', N'B3<=C3')
GO
USE msdb
GO
IF NOT EXISTS (SELECT * FROM syscategories WHERE name = N'[Uncategorized (Local)]')
    EXECUTE sp_add_category @name = N'[Uncategorized (Local)]'
DECLARE @JobID uniqueidentifier
SELECT @JobID = 'F0000000-0000-0000-0000-000000000001'
EXECUTE sp_add_job @job_id = @JobID OUTPUT, @job_name = N'BGFetch_001_2024_FP01', @category_name = N'[Uncategorized (Local)]', @enabled = 1
EXECUTE sp_add_jobstep @job_id = @JobID, @step_id = 1, @step_name = N'月度抓取', @command = N' fetch FP01', @subsystem = N'ActiveScripting'
EXECUTE sp_add_jobschedule @job_id = @JobID, @name = N'月度抓取', @freq_type = 16, @freq_interval = 5, @freq_recurrence_factor = 1, @active_start_date = 20240205, @active_start_time = 83000
EXECUTE sp_add_jobserver @job_id = @JobID, @server_name = N'(local)'
SELECT @JobID = 'F0000000-0000-0000-0000-000000000003'
EXECUTE sp_add_job @job_id = @JobID OUTPUT, @job_name = N'BGFetch_001_2024_FP03', @category_name = N'[Uncategorized (Local)]', @enabled = 0
GO
