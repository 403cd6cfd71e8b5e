CREATE TABLE [dbo].[tDb]
(
    [iDbVersion] INT NOT NULL,
    [Version] NVARCHAR(20) NULL,
    [MimerexVersion] NVARCHAR(50) NULL,
    [iDbLocaleId] INT NULL
)
