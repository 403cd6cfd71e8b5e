CREATE TABLE [dbo].[tDocument]
(
    [iDocumentId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [sDocument] NVARCHAR(255) NOT NULL,
    [sDocumentContentType] NVARCHAR(255) NULL,
    [oDocument] VARBINARY(MAX) NULL,
    [PrintReportTemplateId] INT NULL REFERENCES [dbo].[PrintReportTemplate] ([id])
)
