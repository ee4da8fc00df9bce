-- The call-recording application database, as T-SQL for Microsoft SQL Server: the tables and the
-- stored procedure that the compliance application, the player and the parser service use.
-- It holds no rows. Run it into an empty database named belreren.

CREATE TABLE [dbo].[tbl_login] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [name] nvarchar(50) NULL,
    [pass] nvarchar(100) NULL,
    [allextn] int NULL,
    [usertype] int NULL,
    [date_created] datetime NULL,
    [time_created] int NULL,
    [invalid_attempts] int NULL,
    [date_of_invalid_attempt] datetime NULL,
    [time_of_invalid_attempt] int NULL
)
GO

CREATE TABLE [dbo].[tbl_connections] (
    [connections_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [pc_name] nvarchar(100) NULL,
    [lastupdate] datetime NULL,
    [product_type] int NULL
)
GO

CREATE TABLE [dbo].[tbl_system] (
    [field] nvarchar(50) NOT NULL PRIMARY KEY,
    [value] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[tbl_ComplianceAudit] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [Action] nvarchar(255) NULL,
    [Audit_Group] int NULL,
    [AuditParameter] nvarchar(255) NULL,
    [ParameterValue] nvarchar(max) NULL,
    [Action_Date] datetime NULL
)
GO

CREATE TABLE [dbo].[tbl_ddi] (
    [gpno] int NULL,
    [ddi] nvarchar(50) NOT NULL PRIMARY KEY,
    [ddiname] nvarchar(100) NULL,
    [IsWhitelisted] bit NULL
)
GO

CREATE TABLE [dbo].[tbl_ExcludedCli] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Excluded_cli] nvarchar(50) NULL
)
GO

CREATE TABLE [dbo].[tbl_extensions] (
    [extno] int NOT NULL PRIMARY KEY,
    [username] nvarchar(100) NULL,
    [email] nvarchar(255) NULL,
    [on_dnd] int NULL,
    [cc_id] int NULL,
    [dept_id] int NULL,
    [div_id] int NULL,
    [site_id] int NULL,
    [current_call_id] int NULL,
    [activecalls] int NULL,
    [tapistatus] int NULL,
    [tapitime] datetime NULL,
    [tapicli] nvarchar(50) NULL,
    [tapiio] nvarchar(10) NULL,
    [tapiddi] nvarchar(50) NULL,
    [trunk_id] int NULL,
    [avg_daily_hr] time NULL,
    [starttime] time NULL,
    [extn_type] int NULL,
    [ext_msg] int NULL,
    [pass] nvarchar(50) NULL,
    [gain] int NULL,
    [rental] int NULL,
    [isdisabled] int NULL
)
GO

CREATE TABLE [dbo].[tbl_departments] (
    [dept_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [department] nvarchar(100) NULL,
    [Record_OutboundCall] bit NULL,
    [Record_InboundCall] bit NULL
)
GO

CREATE TABLE [dbo].[tbl_RecordingPolicy] (
    [Record_PolicyId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Record_OutboundCall] bit NULL,
    [Record_IncomingCall] bit NULL
)
GO

CREATE TABLE [dbo].[tblvrcalls] (
    [record_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [calldate] date NULL,
    [calltime] int NULL,
    [destcli] nvarchar(50) NULL,
    [callercli] nvarchar(50) NULL,
    [trunk] nvarchar(50) NULL,
    [duration] int NULL,
    [direction] nvarchar(5) NULL,
    [deviceid] int NULL,
    [service] nvarchar(50) NULL,
    [vrfilename] nvarchar(255) NULL,
    [callrecordid] nvarchar(100) NULL,
    [part] int NULL,
    [extno] int NULL,
    [calltag] nvarchar(100) NULL,
    [agent_id] int NULL,
    [call_result_id] int NULL,
    [hidecall] int NULL,
    [custom_result_id] int NULL,
    [flag_id] int NULL,
    [is_eval] int NULL,
    [smdr_call_id] int NULL,
    [Record_reason] nvarchar(255) NULL,
    [StatusId] int NULL,
    [AuditGpID] int NULL,
    [pause] bit NULL,
    [onDemand] bit NULL
)
GO

CREATE TABLE [dbo].[tmsdata] (
    [record_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [extno] int NULL,
    [calldate] datetime NOT NULL,
    [calltime] int NULL,
    [destcli] nvarchar(50) NULL,
    [trunk_id] int NULL,
    [port] nvarchar(50) NULL,
    [porttype] nvarchar(50) NULL,
    [site_id] int NULL,
    [ringtime] int NULL,
    [account] nvarchar(50) NULL,
    [call_cost] real NULL,
    [duration] int NULL,
    [carrier] int NULL,
    [direction] nvarchar(5) NULL,
    [unanswer] nvarchar(5) NULL,
    [transfer] nvarchar(5) NULL,
    [vpn] nvarchar(5) NULL,
    [calldist] nvarchar(50) NULL,
    [acc_code] nvarchar(50) NULL,
    [std_code] nvarchar(50) NULL,
    [destination] nvarchar(100) NULL,
    [pin] int NULL,
    [m1] nvarchar(50) NULL,
    [call_id] int NULL,
    [group_no] int NULL,
    [licenced] int NULL,
    [calltag] nvarchar(100) NULL,
    [call_result_id] smallint NULL,
    [hidecall] smallint NULL,
    [custom_result_id] smallint NULL,
    [flag_id] smallint NULL,
    [is_eval] smallint NULL,
    [diallerdataid] int NULL,
    [StatusId] int NULL,
    [Status_reason] nvarchar(255) NULL,
    [AuditGpID] int NULL
)
GO

CREATE TABLE [dbo].[rawdata] (
    [callid] int NULL,
    [extno] int NULL,
    [calldate] datetime NULL,
    [calltime] int NULL,
    [destcli] nvarchar(50) NULL,
    [port] nvarchar(50) NULL,
    [trunk] int NULL,
    [duration] int NULL,
    [direction] nvarchar(5) NULL,
    [RAWdirection] nvarchar(5) NULL
)
GO

CREATE TABLE [dbo].[tbl_trunk] (
    [trunk_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [vr_deviceid] int NULL,
    [vr_trunk] nvarchar(50) NULL
)
GO

CREATE TABLE [dbo].[tbl_trunkstatus] (
    [trunk] nvarchar(50) NULL,
    [vrbox] nvarchar(50) NULL,
    [status] int NULL,
    [direction] nvarchar(5) NULL,
    [cli] nvarchar(50) NULL,
    [ddi] nvarchar(50) NULL,
    [duration] int NULL
)
GO

CREATE TABLE [dbo].[tbl_ddistatus] (
    [ddi] nvarchar(50) NULL,
    [status] int NULL
)
GO

CREATE TABLE [dbo].[dialercurrentcalls] (
    [calldate] datetime NULL
)
GO

CREATE TABLE [dbo].[tbl_customer_contact] (
    [contact_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [customer_id] int NULL,
    [contactname] nvarchar(255) NULL,
    [job_title] nvarchar(100) NULL,
    [contact_number] nvarchar(50) NULL,
    [mobile] nvarchar(50) NULL
)
GO

CREATE TABLE [dbo].[tbl_notes_category] (
    [category_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [description] nvarchar(100) NULL
)
GO

CREATE TABLE [dbo].[tblvrnotes] (
    [note_id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [call_id] int NULL,
    [user_id] int NULL,
    [filename] nvarchar(255) NULL,
    [note] nvarchar(max) NULL,
    [category_id] int NULL,
    [note_date] datetime NULL,
    [note_position] int NULL,
    [note_num] int NULL,
    [note_caption] nvarchar(100) NULL
)
GO

-- Returns the recording status of a call; the first rule that holds wins:
-- 11 no extension (unless the unallocated-call policy is being applied), 4 the CLI is excluded,
-- 5 the DDI is whitelisted, 6 the extension's department does not record this direction,
-- 7 the recording policy does not record this direction, otherwise 1.
CREATE PROCEDURE [dbo].[IsRecordCall]
    @Extno nvarchar(50),
    @Ddi nvarchar(50),
    @Cli nvarchar(50),
    @CallDir nvarchar(5),
    @is_unallocated_policy int
AS
SELECT CASE
    WHEN COALESCE(@Extno, '') = '' AND @is_unallocated_policy = 0 THEN 11
    WHEN EXISTS (SELECT 1 FROM [dbo].[tbl_ExcludedCli] WHERE [Excluded_cli] = @Cli) THEN 4
    WHEN EXISTS (SELECT 1 FROM [dbo].[tbl_ddi] WHERE [ddi] = @Ddi AND [IsWhitelisted] = 1) THEN 5
    WHEN EXISTS (SELECT 1 FROM [dbo].[tbl_extensions] e
                 INNER JOIN [dbo].[tbl_departments] d ON d.[dept_id] = e.[dept_id]
                 WHERE CONVERT(nvarchar(50), e.[extno]) = @Extno
                   AND ((@CallDir = 'I' AND COALESCE(d.[Record_InboundCall], 1) = 0)
                     OR (@CallDir = 'O' AND COALESCE(d.[Record_OutboundCall], 1) = 0))) THEN 6
    WHEN EXISTS (SELECT 1 FROM [dbo].[tbl_RecordingPolicy]
                 WHERE (@CallDir = 'I' AND COALESCE([Record_IncomingCall], 1) = 0)
                    OR (@CallDir = 'O' AND COALESCE([Record_OutboundCall], 1) = 0)) THEN 7
    ELSE 1
END AS [status]
GO
