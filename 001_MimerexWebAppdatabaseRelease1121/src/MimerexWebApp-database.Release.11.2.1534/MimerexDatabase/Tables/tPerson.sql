CREATE TABLE [dbo].[tPerson]
(
    [iPersonId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [bPersonSystem] BIT NOT NULL DEFAULT 0
)
