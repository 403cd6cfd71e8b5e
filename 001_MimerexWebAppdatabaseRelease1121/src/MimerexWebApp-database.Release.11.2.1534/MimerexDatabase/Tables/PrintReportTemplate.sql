CREATE TABLE [dbo].[PrintReportTemplate]
(
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL,
    [LastModified] DATETIME NOT NULL,
    [LastModifiedByPersonId] INT NOT NULL REFERENCES [dbo].[tPerson] ([iPersonId]),
    [PrintReportTemplateTypeId] INT NULL,
    [WidthMm] INT NULL,
    [HeightMm] INT NULL,
    [MarginLeftMm] INT NULL,
    [MarginRightMm] INT NULL,
    [MarginTopMm] INT NULL,
    [MarginBottomMm] INT NULL,
    [ShowPageNumbers] BIT NOT NULL DEFAULT 0,
    [PageOrientation] BIT NOT NULL DEFAULT 0,
    [AssetCodeTypeId] SMALLINT NULL,
    [BarcodeSourcePropKindId] INT NULL REFERENCES [dbo].[tblKind] ([intKindId])
)
