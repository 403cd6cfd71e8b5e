CREATE TABLE [dbo].[tblKind]
(
    [intKindId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [intKindCode] INT NOT NULL
)
