-- Stands in for the CTI server's database (UCserver) on Microsoft SQL Server: only the tables and
-- columns that the parser service reads through its CTI connection. It holds no rows.

CREATE TABLE [dbo].[Device] (
    [ShortName] nvarchar(50) NOT NULL PRIMARY KEY,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[Company] (
    [displayname] nvarchar(255) NULL,
    [settings] nvarchar(max) NULL
)
GO
