/*
Post-deployment script: the rows the program needs, added where missing
*/
IF NOT EXISTS (SELECT 1 FROM [dbo].[tDb])
    INSERT [dbo].[tDb] ([iDbVersion]) VALUES (100);

-- system person, author of the templates that the deploy loads
IF NOT EXISTS (SELECT 1 FROM [dbo].[tPerson] WHERE [bPersonSystem] = 1)
    INSERT [dbo].[tPerson] ([bPersonSystem]) VALUES (1);

-- serial number kind (AmodpKindType.cSerialNoAmodp), barcode source of the tag templates
IF NOT EXISTS (SELECT 1 FROM [dbo].[tblKind] WHERE [intKindCode] = 1)
    INSERT [dbo].[tblKind] ([intKindCode]) VALUES (1);
